namespace FirefoxLibreBackup;

/// <summary>
/// What InspectRestoreZip read from a backup archive: the backup_info.txt fields and the count and
/// size of its profile files.
/// </summary>
public sealed class RestoreZipInspection
{
    public string ZipPath { get; set; } = string.Empty;
    public string BackupType { get; set; } = string.Empty;
    public string ProfileProgram { get; set; } = string.Empty;
    public string ProfileName { get; set; } = string.Empty;
    public string BackupDate { get; set; } = string.Empty;
    public int FileCount { get; set; }
    public long TotalBytes { get; set; }
    public bool HasBackupInfo { get; set; }
}
