namespace FirefoxLibreBackup;

/// <summary>
/// One progress report of a backup or restore. Current counts the files processed so far.
/// </summary>
public sealed class BackupProgressInfo
{
    public int Current { get; set; }
    public int Total { get; set; }
    public string CurrentFile { get; set; } = string.Empty;
    public string LogMessage { get; set; } = string.Empty;
}
