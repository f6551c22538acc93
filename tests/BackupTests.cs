/*
 * Builds profile folders on disk, opens the main form and checks four things: profile discovery
 * and its refresh, the ZIP contents a backup writes under the default and complete-profile
 * options, and the detection of a running program. The tests drive the form through its private
 * fields and methods, which the shared base class looks up by name, so renaming a field or method
 * breaks them. Each backup ends with a listing of the archive entries or a read of
 * backup_info.txt.
 */
using System.Diagnostics;

namespace FirefoxLibreBackup.Tests;

public sealed class BackupTests : FormTestBase
{
    [Fact]
    public void StartListsEveryProfileRootSortedAndRefreshReadsTheDiskAgain()
    {
        // The order of creation here is deliberately not the expected order. For example,
        // "b.default" is created before "a.default" but must be listed after it.
        Profile("config", "Mozilla/Firefox/Profiles/b.default");
        Profile("config", "Mozilla/Firefox/Profiles/a.default");
        Profile("config", "LibreWolf/Profiles/w.default");
        Profile("config", "LibreFox/Profiles/r.default");
        // This profile lives under the data root rather than the config root, yet it must still
        // appear in the list. Both roots are therefore scanned.
        Profile("data", "LibreFox/Profiles/l.default");
        Profile("config", "Thunderbird/Profiles/t.default");
        Profile("config", "Betterbird/Profiles/roaming");
        Profile("data", "Betterbird/Profiles/local");

        var form = NewForm();

        // Internet profiles are shown as "program - folder" and sorted by that text. The three
        // profiles in the mail program folders must land only in the e-mail list.
        Assert.Equal(new[] { "Firefox - a.default", "Firefox - b.default", "LibreFox - l.default", "LibreFox - r.default", "LibreWolf - w.default" },
            Field<ListBox>(form, "profileList").Items.Cast<object>().Select(p => p.ToString()));
        Assert.Equal(new[] { "Betterbird - local", "Betterbird - roaming", "Thunderbird - t.default" },
            Field<ListBox>(form, "emailProfileList").Items.Cast<object>().Select(p => p.ToString()));
        // The log line reports the counts of both lists: 5 Internet profiles and 3 e-mail
        // profiles.
        Assert.Contains("Internet: 5 Profil(e) gefunden. E-Mail: 3 Profil(e) gefunden.", Field<TextBox>(form, "logBox").Text);

        // Adding a folder after the form has started, then clicking refresh, must raise the e-mail
        // count from 3 to 4. Refresh therefore rescans the disk rather than reusing the first
        // result.
        Profile("config", "Thunderbird/Profiles/new.default");
        Field<Button>(form, "refreshButton").PerformClick();
        Assert.Equal(4, Field<ListBox>(form, "emailProfileList").Items.Count);
    }

    [Theory]
    [InlineData("Mozilla/Firefox/Profiles/abc.default", "profileList", "Firefox - abc.default", "Internet",
        "places.sqlite|bookmarkbackups/b.jsonlz4|logins.json|cookies.sqlite|extensions/x.xpi|prefs.js|cert9.db|sessionstore-backups/recovery.jsonlz4",
        "storage/site.sqlite|times.json|cache2/entries/c")]
    [InlineData("Thunderbird/Profiles/xyz.default", "emailProfileList", "Thunderbird - xyz.default", "E-Mail",
        "Mail/Local Folders/Inbox|ImapMail/imap.example/INBOX|logins.json|abook.sqlite|calendar-data/local.sqlite|extensions/x.xpi|prefs.js|cert9.db|cookies.sqlite",
        "global-messages-db.sqlite|session.json|places.sqlite")]
    public void BackupWithTheDefaultOptionsHoldsThePickedFilesAndTheInfo(string folder, string list, string shown, string category, string picked, string left)
    {
        // The profile receives both the files the default options should pick and the files they
        // should leave out, so the test checks exclusion as well as inclusion.
        Profile("config", folder, picked.Split('|').Concat(left.Split('|')).ToArray());
        var form = NewForm();
        var profile = Listed(form, list, shown);
        string zip = Out("backup.zip");

        Backup(form, profile, zip);

        // Only the picked files may appear, each under the "profile/" prefix, plus
        // backup_info.txt. The expected names are ordered ordinally before they are compared with
        // the archive listing.
        Assert.Equal(picked.Split('|').Select(f => "profile/" + f).Append("backup_info.txt").OrderBy(n => n, StringComparer.Ordinal), Entries(zip));
        string info = ReadEntry(zip, "backup_info.txt");
        // Each info line ends in "\n", so a value that is merely a prefix of a longer value would
        // not match here.
        Assert.Contains($"Typ: {category}\n", info);
        Assert.Contains($"Profilprogramm: {profile.Browser}\n", info);
        Assert.Contains($"Profil: {profile.Name}\n", info);
    }

    [Fact]
    public void CompleteProfileGreysTheSingleOptionsAndTheCacheBoxDecidesOnCacheAndLockFiles()
    {
        // Of these seven files, the cache folders, the two lock files and the .tmp file count as
        // cache or lock files. Only prefs.js and storage/site.sqlite survive when exclusion is on.
        Profile("config", "Mozilla/Firefox/Profiles/abc.default",
            "prefs.js", "storage/site.sqlite", "cache2/entries/c", "startupCache/s.bin", "parent.lock", "lock", "upload.tmp");
        var form = NewForm();
        var profile = Listed(form, "profileList", "Firefox - abc.default");

        Field<CheckBox>(form, "cbFullProfile").Checked = true;
        Assert.False(Field<CheckBox>(form, "cbBookmarks").Enabled);
        Assert.False(Field<CheckBox>(form, "cbSessions").Enabled);
        Assert.True(Field<CheckBox>(form, "cbExcludeCache").Enabled);
        // The complete-profile option greys out the single-item options, but the cache option and
        // the mail-message option stay enabled.
        Assert.True(Field<CheckBox>(form, "cbMailMessages").Enabled);

        Backup(form, profile, Out("without-cache.zip"));
        Assert.Equal(new[] { "backup_info.txt", "profile/prefs.js", "profile/storage/site.sqlite" }, Entries(Out("without-cache.zip")));

        Field<CheckBox>(form, "cbExcludeCache").Checked = false;
        Backup(form, profile, Out("with-cache.zip"));
        // With exclusion off, all 7 files plus backup_info.txt give 8 entries.
        Assert.Equal(8, Entries(Out("with-cache.zip")).Length);

        Field<CheckBox>(form, "cbFullProfile").Checked = false;
        Assert.True(Field<CheckBox>(form, "cbBookmarks").Enabled);
    }

    [Fact]
    public void ARunningProgramIsFoundByTheProcessNamesOfItsCategory()
    {
        // Copies a sleep binary under a process name of the Internet category and keeps it alive
        // for 30 seconds.
        string fakeFirefox = Out("firefox");
        File.Copy("/bin/sleep", fakeFirefox);
        using var running = Process.Start(fakeFirefox, "30")!;
        try
        {
            // The pause gives the new process time to show up in the process list before the check
            // runs.
            Thread.Sleep(300);
            // The profile names a different Internet program, yet the check reports true.
            // Detection uses the process names of the whole category, not the program named in the
            // profile.
            Assert.True((bool)Call(null, "ProfileApplicationIsRunning", new BrowserProfile { Category = "Internet", Browser = "LibreWolf" })!);
            Assert.False((bool)Call(null, "ProfileApplicationIsRunning", new BrowserProfile { Category = "E-Mail", Browser = "Thunderbird" })!);
        }
        finally
        {
            // Killing the process in finally means it never outlives a failed assertion.
            running.Kill();
        }
    }
}
