/*
 * Runs a restore and its checks directly through the form's private static methods: inspecting the
 * ZIP, validating it against the chosen tab and target, writing the safety backup and restoring.
 * Invalid archives must be refused by validation before any folder is created. The confirmation
 * dialog is checked for the paths and size it shows and for the one button that confirms.
 */
using System.IO.Compression;

namespace FirefoxLibreBackup.Tests;

public sealed class RestoreTests : FormTestBase
{
    [Theory]
    [InlineData("Mozilla/Firefox/Profiles/abc.default", "profileList", "Firefox - abc.default", false, "prefs.js|places.sqlite|bookmarkbackups/b.jsonlz4")]
    [InlineData("Thunderbird/Profiles/xyz.default", "emailProfileList", "Thunderbird - xyz.default", true, "prefs.js|abook.sqlite|Mail/Local Folders/Inbox")]
    public void ABackupRestoredIntoItsProfileBringsChangedFilesBackAndKeepsTheOthers(string folder, string list, string shown, bool email, string files)
    {
        // A backup is made, then prefs.js is changed and an unrelated file is added, so the
        // restore can show both overwriting and keeping.
        string path = Profile("config", folder, files.Split('|'));
        var form = NewForm();
        var profile = Listed(form, list, shown);
        string zip = Out("backup.zip");
        Backup(form, profile, zip);
        File.WriteAllText(Path.Combine(path, "prefs.js"), "changed");
        File.WriteAllText(Path.Combine(path, "extra.txt"), "extra");

        var info = (RestoreZipInspection)Call(null, "InspectRestoreZip", zip)!;
        Call(null, "ValidateRestoreSelection", info, profile, email);
        // The safety backup covers the whole current profile. That is the 3 seeded files plus
        // extra.txt, which makes 4.
        Assert.Equal(4, Call(null, "CreateFullProfileSafetyBackup", profile, Out("safety.zip")));
        var result = (RestoreResult)Call(null, "RestoreBackup", profile, zip, new Progress<BackupProgressInfo>())!;

        // FileCount counts only the profile entries, 3, and leaves out backup_info.txt.
        Assert.Equal((profile.Browser, profile.Name, 3), (info.ProfileProgram, info.ProfileName, info.FileCount));
        Assert.Equal((3, 3), (result.RestoredFiles, result.ExpectedFiles));
        // The assertion expects the restored prefs.js to hold its seeded content, which equals its
        // file name, replacing "changed".
        Assert.Equal("prefs.js", File.ReadAllText(Path.Combine(path, "prefs.js")));
        // The restore writes the archive's files but removes nothing. A file that the backup does
        // not hold stays in place.
        Assert.Equal("extra", File.ReadAllText(Path.Combine(path, "extra.txt")));
        // The safety backup was taken before the restore, so it still holds the changed version.
        Assert.Equal("changed", ReadEntry(Out("safety.zip"), "profile/prefs.js"));
    }

    [Theory]
    [InlineData("profile/prefs.js=x", "keine backup_info.txt")]
    [InlineData("backup_info.txt=Typ: Internet\nProfilprogramm: Firefox", "keinen Profilordner")]
    [InlineData("profile/prefs.js=x|backup_info.txt=Typ: E-Mail\nProfilprogramm: Thunderbird", "vom Typ 'E-Mail'")]
    [InlineData("profile/prefs.js=x|backup_info.txt=Typ: Internet\nProfilprogramm: Thunderbird", "stammt von 'Thunderbird'")]
    [InlineData("profile/prefs.js=x|profile/../x=x|backup_info.txt=Typ: Internet\nProfilprogramm: Firefox", "unsicheren Pfad")]
    public void AnArchiveThatDoesNotFitTheInternetTabIsRefusedBeforeAnythingIsWritten(string entries, string message)
    {
        string zip = Out("bad.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (string[] entry in entries.Split('|').Select(e => e.Split('=')))
            {
                using var writer = new StreamWriter(archive.CreateEntry(entry[0]).Open());
                writer.Write(entry[1]);
            }
        }
        // The target path is never created, so the test can check afterwards that validation wrote
        // nothing.
        var target = new BrowserProfile { Category = "Internet", Browser = "Firefox", Name = "abc.default", Path = Out("target") };

        // Validation is run on the Internet tab, since the last argument is false.
        var error = Assert.Throws<InvalidOperationException>(() =>
            Call(null, "ValidateRestoreSelection", Call(null, "InspectRestoreZip", zip)!, target, false));

        Assert.Contains(message, error.Message);
        Assert.False(Directory.Exists(target.Path));
    }

    [Theory]
    [InlineData("Mozilla/Firefox/Profiles/abc.default", "Internet", "Firefox", false)]
    [InlineData("Thunderbird/Profiles/xyz.default", "E-Mail", "Thunderbird", true)]
    public void ASafetyBackupLeavesOutCacheAndLocksAndIsAcceptedOnTheTabOfItsProgram(string folder, string category, string browser, bool email)
    {
        // Besides prefs.js, the profile holds a cache file and a lock file, which the safety
        // backup must drop.
        string path = Profile("config", folder, "prefs.js", "cache2/entries/c", "parent.lock");
        var profile = new BrowserProfile { Category = category, Browser = browser, Name = Path.GetFileName(path), Path = path };

        // Only prefs.js is written, so the method returns 1.
        Assert.Equal(1, Call(null, "CreateFullProfileSafetyBackup", profile, Out("safety.zip")));
        var info = (RestoreZipInspection)Call(null, "InspectRestoreZip", Out("safety.zip"))!;
        // The safety backup carries its own backup type, yet it must pass validation on the tab of
        // its category without throwing.
        Call(null, "ValidateRestoreSelection", info, profile, email);

        Assert.Equal("Sicherheitsbackup vor Restore", info.BackupType);
        Assert.Equal(new[] { "backup_info.txt", "profile/prefs.js" }, Entries(Out("safety.zip")));
    }

    [Fact]
    public void TheConfirmDialogShowsTheTargetAndSafetyBackupAndConfirmsOnlyThroughItsConfirmButton()
    {
        // TotalBytes 2048 is exactly 2 KB, and the dialog is expected to show it as "2.0 KB".
        var info = new RestoreZipInspection { ZipPath = Out("b.zip"), BackupType = "Internet", ProfileProgram = "Firefox", ProfileName = "abc.default", FileCount = 3, TotalBytes = 2048 };
        var profile = new BrowserProfile { Category = "Internet", Browser = "Firefox", Name = "abc.default", Path = Out("abc.default") };

        using (var dialog = new WelvinexRestoreConfirmDialog(info, profile, Out("safety.zip")))
        {
            dialog.Show();
            var texts = Tree(dialog).Select(c => c.Text).ToList();
            Assert.Contains(Out("b.zip"), texts);
            Assert.Contains(Out("abc.default"), texts);
            Assert.Contains(Out("safety.zip"), texts);
            // Commas are swapped for points so that the size matches under cultures that use a
            // decimal comma.
            Assert.Contains("2.0 KB", texts.Select(t => t.Replace(',', '.')));
            // Cancelling must hide the dialog and leave Confirmed false.
            Click(dialog, "Abbrechen");
            Assert.False(dialog.Confirmed);
            Assert.False(dialog.Visible);
        }

        using (var dialog = new WelvinexRestoreConfirmDialog(info, profile, Out("safety.zip")))
        {
            dialog.Show();
            Click(dialog, "Restore starten");
            Assert.True(dialog.Confirmed);
        }
    }
}
