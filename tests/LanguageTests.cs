/*
 * Switches the main window and the restore confirmation dialog from German to English and back,
 * comparing the texts of all non-text-box controls position by position. Only the names listed
 * below, plus any per-call values, may read the same in both languages.
 */
namespace FirefoxLibreBackup.Tests;

public sealed class LanguageTests : FormTestBase
{
    /// <summary>
    /// Names that read the same in both languages.
    /// </summary>
    private static readonly string[] Names = { "WELVINEX Backup", "WELVINEX BACKUP", "WELVINEX RESTORE", "Info", "DE", "|", "EN", "Internet", "E-Mail", "Cookies" };

    /// <summary>
    /// The texts of every control but the text boxes, which hold paths and the log.
    /// </summary>
    private static List<string> Texts(Control root) =>
        Tree(root).Where(c => c is not TextBoxBase).Select(c => c.Text).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();

    /// <summary>
    /// The texts are paired by index, so the control tree must yield the same controls in the same
    /// order before and after the switch. Any text that stays unchanged must be a known shared
    /// name.
    /// </summary>
    private static void AssertAllEnglish(List<string> german, Control root, params string[] values)
    {
        var english = Texts(root);
        Assert.Equal(german.Count, english.Count);
        Assert.Subset(new HashSet<string>(Names.Concat(values)), new HashSet<string>(german.Where((t, i) => english[i] == t)));
    }

    [Fact]
    public void EnSwitchesTheWholeWindowInBothModesAndDeBringsTheGermanTextsBack()
    {
        var form = NewForm();
        var enButton = Field<Button>(form, "langEnButton");
        // Requires the restore title label to sit to the right of the EN button.
        Assert.True(Tree(form).OfType<Label>().Single(l => l.Text == "WELVINEX RESTORE").Left > enButton.Right);
        Field<Button>(form, "restoreEmailTabButton").PerformClick();
        var germanRestore = Texts(form);
        Field<Button>(form, "internetTabButton").PerformClick();
        var germanBackup = Texts(form);
        // This dialog is built while the language is still German, so its texts serve as the
        // German reference for the dialog built after the switch.
        using var germanDialog = new WelvinexRestoreConfirmDialog(new RestoreZipInspection(), new BrowserProfile(), "");

        enButton.PerformClick();
        AssertAllEnglish(germanBackup, form);
        Assert.Contains("Create ZIP backup", Texts(form));
        Field<Button>(form, "restoreEmailTabButton").PerformClick();
        AssertAllEnglish(germanRestore, form);
        Assert.Equal("Start restore", Field<Label>(form, "actionModeTitle").Text);
        using (var dialog = new WelvinexRestoreConfirmDialog(new RestoreZipInspection(), new BrowserProfile(), ""))
            AssertAllEnglish(Texts(germanDialog), dialog, "0", "0 Bytes");

        Field<Button>(form, "internetTabButton").PerformClick();
        Field<Button>(form, "langDeButton").PerformClick();
        // After the switch back to German, the backup tab must match its original texts exactly,
        // which proves that every translated text maps back.
        Assert.Equal(germanBackup, Texts(form));
    }
}
