/*
 * Translates interface texts between German and English through one hand-written table whose
 * reverse is built once when the class is first used. All callers share a single Current language,
 * which only Set changes. T picks the lookup direction from Current. Because the reverse table is
 * keyed by the English texts, switching back to German works by passing each control's present
 * English text through T again. Any text that neither table holds passes through unchanged, so
 * callers can pass every text without checking it first.
 */
namespace FirefoxLibreBackup;

/// <summary>
/// The program's two languages. Texts are keyed by their German wording; T gives the English text
/// while "EN" is set, and while "DE" is set it turns an English text back into its German one.
/// Texts that the table does not hold, such as paths and log lines, come back unchanged.
/// </summary>
public static class WelvinexLang
{
    /// <summary>
    /// Keys must match the German text exactly, including case, punctuation and embedded "\n" line
    /// breaks, since lookups use the default ordinal string comparer. A German text missing here,
    /// or spelled even slightly differently, stays German in English mode. Every English value must
    /// also be unique; otherwise the inversion below fails.
    /// </summary>
    private static readonly Dictionary<string, string> English = new()
    {
        // Main window
        ["Profilordner wählen, Sicherungsumfang festlegen und als ZIP Archiv speichern"] = "Choose a profile folder, set the backup scope and save it as a ZIP archive",
        ["Profilordner aus ZIP Archiv wiederherstellen"] = "Restore a profile folder from a ZIP archive",
        ["AGB"] = "Terms",
        ["Profile neu suchen"] = "Search profiles again",
        ["Gefundene Internet Profile"] = "Internet profiles found",
        ["Gefundene E-Mail Profile"] = "E-mail profiles found",
        ["Sicherungsumfang"] = "Backup scope",
        ["Lesezeichen und Chronik"] = "Bookmarks and history",
        ["Passwortdaten"] = "Password data",
        ["Erweiterungen"] = "Extensions",
        ["Einstellungen"] = "Settings",
        ["Zertifikate"] = "Certificates",
        ["Sitzungen"] = "Sessions",
        ["Komplettes Profil sichern"] = "Back up the complete profile",
        ["Cache und Sperrdateien ausschließen"] = "Exclude cache and lock files",
        ["E-Mails und Konten"] = "E-mails and accounts",
        ["Adressbücher und Kalender"] = "Address books and calendars",
        ["Backup ZIP Archiv"] = "Backup ZIP archive",
        ["ZIP wählen"] = "Choose ZIP",
        ["1. Backup ZIP wählen.\n2. Links das Thunderbird oder Betterbird Zielprofil markieren.\n3. Unten Restore starten."] = "1. Choose a backup ZIP.\n2. Select the Thunderbird or Betterbird target profile on the left.\n3. Start the restore below.",
        ["1. Backup ZIP wählen.\n2. Links das Firefox, LibreWolf oder LibreFox Zielprofil markieren.\n3. Unten Restore starten."] = "1. Choose a backup ZIP.\n2. Select the Firefox, LibreWolf or LibreFox target profile on the left.\n3. Start the restore below.",
        ["Vor dem Überschreiben erstellt WELVINEX Backup automatisch ein Sicherheitsbackup des aktuellen Zielprofils."] = "Before anything is overwritten, WELVINEX Backup automatically creates a safety backup of the current target profile.",
        ["Restore Quelle"] = "Restore source",
        ["Auswählen"] = "Browse",
        ["Zielordner"] = "Target folder",
        ["Protokoll"] = "Log",
        ["ZIP Backup erstellen"] = "Create ZIP backup",
        ["Backup starten"] = "Start backup",
        ["Restore starten"] = "Start restore",
        ["E-Mail Profile sichern: Thunderbird und Betterbird sollten vor dem Backup geschlossen sein. WELVINEX Backup beendet keine Programme von selbst."] = "Back up e-mail profiles: Thunderbird and Betterbird should be closed before the backup. WELVINEX Backup does not close any program by itself.",
        ["Gesichert werden Mailordner, Konten, Adressbücher, Kalender, Erweiterungen und Einstellungen je nach Auswahl."] = "Mail folders, accounts, address books, calendars, extensions and settings are saved as selected.",
        ["Internet Profile sichern: Firefox, LibreWolf und LibreFox sollten vor dem Backup geschlossen sein. WELVINEX Backup beendet keine Programme von selbst."] = "Back up Internet profiles: Firefox, LibreWolf and LibreFox should be closed before the backup. WELVINEX Backup does not close any program by itself.",
        ["Gesichert werden Lesezeichen, Chronik, Passwörter, Cookies, Erweiterungen und Einstellungen je nach Auswahl."] = "Bookmarks, history, passwords, cookies, extensions and settings are saved as selected.",
        ["E-Mail Profil wiederherstellen: Wähle ein ZIP Backup und links das Zielprofil. Thunderbird und Betterbird müssen vorher geschlossen sein."] = "Restore an e-mail profile: choose a ZIP backup and the target profile on the left. Thunderbird and Betterbird must be closed first.",
        ["Internet Profil wiederherstellen: Wähle ein ZIP Backup und links das Zielprofil. Firefox, LibreWolf und LibreFox müssen vorher geschlossen sein."] = "Restore an Internet profile: choose a ZIP backup and the target profile on the left. Firefox, LibreWolf and LibreFox must be closed first.",

        // Message boxes and file dialogs
        ["Bitte ein Profil auswählen."] = "Please select a profile.",
        ["Kein Profil"] = "No profile",
        ["Der Zielordner existiert nicht."] = "The target folder does not exist.",
        ["Programm läuft"] = "Program running",
        ["Fehler beim Backup"] = "Backup error",
        ["Bitte ein Zielprofil auswählen."] = "Please select a target profile.",
        ["Kein Zielprofil"] = "No target profile",
        ["Bitte zuerst ein WELVINEX Backup ZIP auswählen."] = "Please choose a WELVINEX backup ZIP first.",
        ["Kein ZIP Archiv"] = "No ZIP archive",
        ["Restore Vorprüfung"] = "Restore pre-check",
        ["Fehler beim Restore"] = "Restore error",
        ["Zielordner für das Backup auswählen"] = "Choose the target folder for the backup",
        ["WELVINEX Backup ZIP auswählen"] = "Choose a WELVINEX backup ZIP",

        // Backup done, restore confirmation and restore done dialogs
        ["Backup abgeschlossen"] = "Backup finished",
        ["Die ZIP Datei wurde erfolgreich erstellt."] = "The ZIP file was created successfully.",
        ["ZIP Datei"] = "ZIP file",
        ["Schließen"] = "Close",
        ["Restore bestätigen"] = "Confirm restore",
        ["Bitte prüfen, was wiederhergestellt wird."] = "Please check what will be restored.",
        ["Backup Archiv"] = "Backup archive",
        ["Typ"] = "Type",
        ["Programm"] = "Program",
        ["Profil"] = "Profile",
        ["Datum"] = "Date",
        ["Dateien"] = "Files",
        ["Größe"] = "Size",
        ["Zielprofil"] = "Target profile",
        ["Ordner"] = "Folder",
        ["Sicherheitsbackup"] = "Safety backup",
        ["Dateien des Zielprofils, die auch im Backup liegen, werden überschrieben."] = "Files of the target profile that the backup also holds will be overwritten.",
        ["Abbrechen"] = "Cancel",
        ["Restore abgeschlossen"] = "Restore finished",
        ["Das Zielprofil wurde aus dem ZIP Archiv wiederhergestellt."] = "The target profile was restored from the ZIP archive."
    };

    /// <summary>
    /// Inverts the table so that English texts map back to their German keys. ToDictionary throws
    /// on a duplicate key, so two German entries sharing one English value would make the class
    /// fail to load and break every call to T. Being derived rather than written out, this table
    /// never drifts out of step with the one above.
    /// </summary>
    private static readonly Dictionary<string, string> German = English.ToDictionary(pair => pair.Value, pair => pair.Key);

    /// <summary>
    /// "DE" or "EN". The program starts in German.
    /// </summary>
    public static string Current { get; private set; } = "DE";

    /// <summary>
    /// Takes any string. Only the exact, case-sensitive "EN" selects English; any other value makes
    /// T use the English-to-German direction, just as "DE" does.
    /// </summary>
    public static void Set(string language) => Current = language;

    /// <summary>
    /// In English mode, T("Abbrechen") returns "Cancel". After Set("DE"), T("Cancel") returns
    /// "Abbrechen", while T("Abbrechen") returns "Abbrechen" unchanged because German texts are not
    /// keys of the reverse table. T is therefore idempotent within one language, and calling it
    /// again on texts that are already translated does no harm.
    /// </summary>
    public static string T(string text) => (Current == "EN" ? English : German).TryGetValue(text, out string? translated) ? translated : text;
}
