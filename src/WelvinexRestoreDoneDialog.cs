namespace FirefoxLibreBackup;

/// <summary>
/// Shown after a restore: the restore is finished, which profile it went into, and where the safety
/// backup of that profile lies.
/// </summary>
public sealed class WelvinexRestoreDoneDialog : WelvinexDialog
{
    public WelvinexRestoreDoneDialog(string profile, string safetyBackupPath)
        : base("Restore abgeschlossen", "Das Zielprofil wurde aus dem ZIP Archiv wiederhergestellt.", new Size(760, 330))
    {
        AddLine("Profil", profile);
        AddLine("Sicherheitsbackup", safetyBackupPath);
        AcceptButton = AddButton("Schließen", Close);
    }
}
