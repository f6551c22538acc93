/*
 * Clicks the four tab buttons and checks which content and panels each one shows, and which
 * restore ZIP box the form treats as active. It also checks that a title font file beside the
 * program yields usable fonts when the form starts.
 */
namespace FirefoxLibreBackup.Tests;

public sealed class TabTests : FormTestBase
{
    [Fact]
    public void EachTabShowsTheProfileListOfItsCategoryWithTheCardsOfItsMode()
    {
        var form = NewForm();
        bool Shown(string field) => Field<Control>(form, field).Visible;

        // The form starts on the Internet backup tab, with its options and backup action shown and
        // the restore panel hidden.
        Assert.Equal((true, false, true, false, true), (Shown("internetContent"), Shown("emailContent"), Shown("internetOptionsPanel"), Shown("internetRestorePanel"), Shown("backupActionPanel")));

        Field<Button>(form, "emailTabButton").PerformClick();
        Assert.Equal((false, true, true, true), (Shown("internetContent"), Shown("emailContent"), Shown("emailOptionsPanel"), Shown("targetFolderPanel")));

        Field<Button>(form, "restoreInternetTabButton").PerformClick();
        Assert.Equal((true, false, true, false, true, false), (Shown("internetContent"), Shown("emailContent"), Shown("internetRestorePanel"), Shown("internetOptionsPanel"), Shown("restoreActionPanel"), Shown("targetFolderPanel")));
        // On a restore tab, ActiveRestoreZipBox must return the ZIP box of that tab's category.
        Assert.Same(Field<TextBox>(form, "internetRestoreZipBox"), Call(form, "ActiveRestoreZipBox"));

        Field<Button>(form, "restoreEmailTabButton").PerformClick();
        Assert.Equal((false, true, true, false), (Shown("internetContent"), Shown("emailContent"), Shown("emailRestorePanel"), Shown("backupActionPanel")));
        Assert.Same(Field<TextBox>(form, "emailRestoreZipBox"), Call(form, "ActiveRestoreZipBox"));
    }

    [Fact]
    public void StartMakesDrawableTitleFontsWithACinzelFileBesideTheProgram()
    {
        string fonts = Path.Combine(AppContext.BaseDirectory, "Fonts");
        Directory.CreateDirectory(fonts);
        // Places a serif font under the title font file name in the Fonts folder of the program's
        // base directory, overwriting any file already there.
        File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf", Path.Combine(fonts, "Cinzel-Regular.ttf"), true);
        try
        {
            Assert.True(Field<Button>(NewForm(), "agbButton").Font.Height > 0);
        }
        finally
        {
            // Deleting the folder in finally means later tests start without the font file.
            Directory.Delete(fonts, true);
        }
    }
}
