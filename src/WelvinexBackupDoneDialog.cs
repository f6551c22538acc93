namespace FirefoxLibreBackup;

/// <summary>
/// Shown after a backup: the backup is finished, and where its ZIP lies.
/// </summary>
public sealed class WelvinexBackupDoneDialog : WelvinexDialog
{
    public WelvinexBackupDoneDialog(string zipPath)
        : base("Backup abgeschlossen", "Die ZIP Datei wurde erfolgreich erstellt.", new Size(760, 300))
    {
        AddLine("ZIP Datei", zipPath);
        AcceptButton = AddButton("Schließen", Close);
    }
}
