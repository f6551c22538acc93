namespace FirefoxLibreBackup;

/// <summary>
/// Asks before a restore writes anything: what the archive holds, the target profile, and where the
/// safety backup will be written. Confirmed is true only after "Restore starten"; "Abbrechen" and
/// closing the window leave it false.
/// </summary>
public sealed class WelvinexRestoreConfirmDialog : WelvinexDialog
{
    public bool Confirmed { get; private set; }

    public WelvinexRestoreConfirmDialog(RestoreZipInspection info, BrowserProfile profile, string safetyBackupPath)
        : base("Restore bestätigen", "Bitte prüfen, was wiederhergestellt wird.", new Size(820, 640))
    {
        AddHeading("Backup Archiv");
        AddLine("ZIP Datei", info.ZipPath);
        AddLine("Typ", info.BackupType);
        AddLine("Programm", info.ProfileProgram);
        AddLine("Profil", info.ProfileName);
        AddLine("Datum", info.BackupDate);
        AddLine("Dateien", info.FileCount.ToString());
        AddLine("Größe", info.TotalBytes < 1024 ? $"{info.TotalBytes} Bytes"
            : info.TotalBytes < 1024 * 1024 ? $"{info.TotalBytes / 1024.0:0.0} KB"
            : $"{info.TotalBytes / (1024.0 * 1024.0):0.0} MB");
        AddHeading("Zielprofil");
        AddLine("Programm", profile.Browser);
        AddLine("Profil", profile.Name);
        AddLine("Ordner", profile.Path);
        AddHeading("Sicherheitsbackup");
        AddLine("ZIP Datei", safetyBackupPath);
        AddText("Dateien des Zielprofils, die auch im Backup liegen, werden überschrieben.");

        AddButton("Restore starten", () =>
        {
            Confirmed = true;
            Close();
        });
        CancelButton = AddButton("Abbrechen", Close);
    }
}
