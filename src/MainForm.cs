/*
 * Builds the main window of a desktop tool that copies browser and mail program profile folders
 * into ZIP archives and writes such archives back into a chosen profile folder. The constructor
 * assembles a header, a mode tab row, per-category profile lists beside backup option cards or
 * restore source cards, a target folder row, a log and an action card. SelectMainTab and
 * SelectRestoreTab set the flags restoreMode, emailTabActive and restoreEmailTabActive, and
 * UpdateActionTexts derives the visible cards, highlighted tabs and hint texts from them. Backup
 * and restore both run their file work in Task.Run and report through a
 * Progress<BackupProgressInfo> created on the UI thread, so the bars, hints and log are only
 * touched there. Archives written here hold each profile file under a "profile/" entry prefix plus
 * a backup_info.txt of "key: value" lines, which InspectRestoreZip and ValidateRestoreSelection
 * read back before any restore writes to disk.
 */
using System.Diagnostics;
using System.IO.Compression;

namespace FirefoxLibreBackup;

/// <summary>
/// The controls are created once as fields so the event handlers, UpdateActionTexts and SetUiBusy
/// can reach them. The panels marked null! are assigned in the constructor before SelectMainTab
/// first reads them.
/// </summary>
public sealed class MainForm : Form
{
    /// <summary>
    /// Each list holds BrowserProfile items from LoadProfiles. StartBackup picks the list by
    /// emailTabActive and StartRestore picks it by restoreEmailTabActive, reading SelectedItem in
    /// both cases.
    /// </summary>
    private readonly ListBox profileList = new();
    private readonly ListBox emailProfileList = new();
    private readonly TextBox targetBox = new();
    private readonly Button browseButton = new();
    private readonly Button refreshButton = new();
    private readonly Button backupButton = new();
    private readonly Button infoButton = new();
    private readonly Button agbButton = new();
    private readonly Button langDeButton = new();
    private readonly Label langSeparator = new();
    private readonly Button langEnButton = new();
    private readonly Button internetTabButton = new();
    private readonly Button emailTabButton = new();
    /// <summary>
    /// Assigned in the constructor from CreateCard. UpdateActionTexts hides it in restore mode,
    /// because restore takes its source from the ZIP box and not from this folder.
    /// </summary>
    private Panel targetFolderPanel = null!;
    private readonly Panel tabContentHost = new();
    private Panel internetContent = null!;
    private Panel emailContent = null!;
    private Panel internetOptionsPanel = null!;
    private Panel emailOptionsPanel = null!;
    private Panel internetRestorePanel = null!;
    private Panel emailRestorePanel = null!;
    /// <summary>
    /// Backup-side category flag. ApplyProfileCategory also sets it, so choosing a restore tab
    /// changes it too.
    /// </summary>
    private bool emailTabActive = false;
    /// <summary>
    /// True while a restore tab is chosen. UpdateActionTexts uses it to switch between the backup
    /// and the restore cards, hints and action panels.
    /// </summary>
    private bool restoreMode = false;
    private readonly ProgressBar progress = new();
    private readonly TextBox logBox = new();
    private readonly Label actionHint = new();
    private readonly Label actionFooter = new();
    private readonly Button restoreInternetTabButton = new();
    private readonly Button restoreEmailTabButton = new();
    /// <summary>
    /// Starts true, but the constructor's SelectMainTab(false) sets it to false before the window
    /// is shown. From then on it mirrors the category of the last chosen tab.
    /// </summary>
    private bool restoreEmailTabActive = true;
    /// <summary>
    /// Each category has its own read-only path box. ActiveRestoreZipBox returns the one for
    /// restoreEmailTabActive.
    /// </summary>
    private readonly TextBox internetRestoreZipBox = new();
    private readonly TextBox emailRestoreZipBox = new();
    private readonly Button internetRestoreBrowseButton = new();
    private readonly Button emailRestoreBrowseButton = new();
    private readonly Button restoreButton = new();
    private readonly Label restoreHint = new();
    private readonly ProgressBar restoreProgress = new();
    private readonly Label restoreActionHint = new();
    private readonly Label actionModeTitle = new();
    private readonly Panel actionHost = new();
    private readonly Panel backupActionPanel = new();
    private readonly Panel restoreActionPanel = new();

    /// <summary>
    /// The initial German texts double as lookup keys. ApplyLanguageToOpenForm sets the label of
    /// every box again from these same strings through WelvinexLang.T. CreateOptionsGrid later
    /// overrides AutoSize to false.
    /// </summary>
    private readonly CheckBox cbBookmarks = new() { Text = "Lesezeichen und Chronik", Checked = true, AutoSize = true };
    private readonly CheckBox cbPasswords = new() { Text = "Passwortdaten", Checked = true, AutoSize = true };
    private readonly CheckBox cbCookies = new() { Text = "Cookies", Checked = true, AutoSize = true };
    private readonly CheckBox cbExtensions = new() { Text = "Erweiterungen", Checked = true, AutoSize = true };
    private readonly CheckBox cbSettings = new() { Text = "Einstellungen", Checked = true, AutoSize = true };
    private readonly CheckBox cbCertificates = new() { Text = "Zertifikate", Checked = true, AutoSize = true };
    private readonly CheckBox cbSessions = new() { Text = "Sitzungen", Checked = true, AutoSize = true };
    /// <summary>
    /// Unchecked by default. Checking it disables the seven selective boxes through
    /// SetSelectiveEnabled, and BuildFileList then takes every file of the profile.
    /// </summary>
    private readonly CheckBox cbFullProfile = new() { Text = "Komplettes Profil sichern", AutoSize = true };
    /// <summary>
    /// Read by CreateBackup. When checked, ShouldSkip filters out cache folders, lock files and
    /// .tmp files, including in full-profile mode.
    /// </summary>
    private readonly CheckBox cbExcludeCache = new() { Text = "Cache und Sperrdateien ausschließen", Checked = true, AutoSize = true };

    /// <summary>
    /// This mail set mirrors the browser set one-for-one in grid position, so both option cards
    /// share the same 2-column layout.
    /// </summary>
    private readonly CheckBox cbMailMessages = new() { Text = "E-Mails und Konten", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailPasswords = new() { Text = "Passwortdaten", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailAddressBooks = new() { Text = "Adressbücher und Kalender", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailExtensions = new() { Text = "Erweiterungen", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailSettings = new() { Text = "Einstellungen", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailCertificates = new() { Text = "Zertifikate", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailCookies = new() { Text = "Cookies", Checked = true, AutoSize = true };
    private readonly CheckBox cbMailFullProfile = new() { Text = "Komplettes Profil sichern", AutoSize = true };
    private readonly CheckBox cbMailExcludeCache = new() { Text = "Cache und Sperrdateien ausschließen", Checked = true, AutoSize = true };

    /// <summary>
    /// The build order matters. Fonts load before any AppFonts call. The action panels exist before
    /// their card is created. SelectMainTab runs only after every panel it toggles is assigned.
    /// LoadProfiles writes into the already configured log, and ApplyLanguageToOpenForm comes last
    /// so it reaches every control.
    /// </summary>
    public MainForm()
    {
        // Must run before the first AppFonts.Ui or AppFonts.Cinzel call, which happens when Font
        // is set below.
        AppFonts.Load();
        Text = "WELVINEX Backup";

        // The window icon is taken from the executable. Any failure is swallowed, and the form
        // keeps its default icon.
        try
        {
            Icon? appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            if (appIcon is not null)
                Icon = appIcon;
        }
        catch
        {
        }

        StartPosition = FormStartPosition.CenterScreen;
        // The minimum size keeps room for the fixed-height rows of the main grid: 104 px of header
        // plus 46, 264 and 128 px of rows plus padding.
        MinimumSize = new Size(1080, 880);
        Size = new Size(1120, 900);
        Font = AppFonts.Ui(10F);
        BackColor = WelvinexTheme.Background;

        var root = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            BackColor = WelvinexTheme.Background
        };
        // The header row has a fixed height of 104 px. The second row takes all the remaining
        // height for the main grid.
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 104));
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        Controls.Add(root);

        var header = new Panel
        {
            Dock = DockStyle.Fill,
            Height = 104,
            BackColor = WelvinexTheme.Header,
            Padding = new Padding(30, 18, 30, 18)
        };
        var title = new Label
        {
            Text = "WELVINEX BACKUP",
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(23F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(30, 18)
        };
        var subtitle = new Label
        {
            Text = "Profilordner wählen, Sicherungsumfang festlegen und als ZIP Archiv speichern",
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10.5F),
            AutoSize = true,
            Location = new Point(33, 66)
        };
        // The restore title and subtitle get no Location here. LayoutHeader right-aligns them on
        // every resize.
        var restoreTitle = new Label
        {
            Text = "WELVINEX RESTORE",
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(23F, FontStyle.Bold),
            AutoSize = true
        };
        var restoreSubtitle = new Label
        {
            Text = "Profilordner aus ZIP Archiv wiederherstellen",
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10.5F),
            AutoSize = true
        };
        // All header buttons share StyleHeaderButton. UpdateLanguageButtons later restyles DE and
        // EN as tab buttons, so the active language shows filled.
        agbButton.Text = "AGB";
        agbButton.Size = new Size(118, 38);
        StyleHeaderButton(agbButton);
        agbButton.Click += (_, _) => ShowAgb();
        infoButton.Text = "Info";
        infoButton.Size = new Size(118, 38);
        StyleHeaderButton(infoButton);
        infoButton.Click += (_, _) => ShowImpressum();
        langDeButton.Text = "DE";
        langDeButton.Size = new Size(46, 38);
        StyleHeaderButton(langDeButton);
        langDeButton.Click += (_, _) => SetLanguage("DE");
        langSeparator.Text = "|";
        langSeparator.ForeColor = WelvinexTheme.Gold;
        langSeparator.Font = AppFonts.Cinzel(14F, FontStyle.Bold);
        langSeparator.TextAlign = ContentAlignment.MiddleCenter;
        langSeparator.Size = new Size(18, 38);
        langEnButton.Text = "EN";
        langEnButton.Size = new Size(46, 38);
        StyleHeaderButton(langEnButton);
        langEnButton.Click += (_, _) => SetLanguage("EN");
        header.Controls.Add(title);
        header.Controls.Add(subtitle);
        header.Controls.Add(restoreTitle);
        header.Controls.Add(restoreSubtitle);
        header.Controls.Add(agbButton);
        header.Controls.Add(infoButton);
        header.Controls.Add(langDeButton);
        header.Controls.Add(langSeparator);
        header.Controls.Add(langEnButton);
        // Lays out the header relative to its horizontal centre. AGB and Info sit 6 px either side
        // of the centre, and the language buttons follow to the right of Info.
        void LayoutHeader()
        {
            // The centre is at least 360 px. Example: width 1104 gives centre 552, so AGB spans
            // 428–546, Info 558–676, DE 692–738, the separator 740–758 and EN 760–806.
            int center = Math.Max(360, header.ClientSize.Width / 2);
            agbButton.Location = new Point(center - agbButton.Width - 6, 22);
            infoButton.Location = new Point(center + 6, 22);
            langDeButton.Location = new Point(infoButton.Right + 16, 22);
            langSeparator.Location = new Point(langDeButton.Right + 2, 22);
            langEnButton.Location = new Point(langSeparator.Right + 2, 22);
            // The restore title is right-aligned 34 px from the edge, but never further left than
            // centre + 266, so it stays right of the language buttons, which end at centre + 254.
            restoreTitle.Location = new Point(Math.Max(center + 266, header.ClientSize.Width - restoreTitle.Width - 34), 18);
            restoreSubtitle.Location = new Point(Math.Max(center + 266, header.ClientSize.Width - restoreSubtitle.Width - 34), 66);
        }
        // Re-runs the layout on each resize. The direct call below positions everything once
        // before the first resize event.
        header.Resize += (_, _) => LayoutHeader();
        LayoutHeader();
        root.Controls.Add(header, 0, 0);

        // Rows hold the mode tabs (46 px), the profile area (264 px), the target folder card (128
        // px) and the log and action cards (rest). Only the last row uses the 47/53 split, because
        // the first three rows span both columns.
        var main = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(28, 22, 28, 26),
            ColumnCount = 2,
            RowCount = 4,
            BackColor = WelvinexTheme.Background
        };
        main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 47));
        main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 53));
        main.RowStyles.Add(new RowStyle(SizeType.Absolute, 46));
        main.RowStyles.Add(new RowStyle(SizeType.Absolute, 264));
        main.RowStyles.Add(new RowStyle(SizeType.Absolute, 128));
        main.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        root.Controls.Add(main, 0, 1);

        // Both lists get identical styling. IntegralHeight false inside StyleProfileList lets a
        // docked list fill its cell exactly, without snapping to whole item heights.
        StyleProfileList(profileList);
        StyleProfileList(emailProfileList);
        refreshButton.Text = "Profile neu suchen";
        refreshButton.Height = 42;
        refreshButton.Dock = DockStyle.Fill;
        StyleSecondaryButton(refreshButton);
        // Both refresh buttons call the same LoadProfiles, which rescans and refills the browser
        // and the mail list together.
        refreshButton.Click += (_, _) => LoadProfiles();
        var internetLeft = CreateCard("Gefundene Internet Profile", profileList, refreshButton);
        var emailRefreshButton = new Button
        {
            Text = "Profile neu suchen",
            Height = 42,
            Dock = DockStyle.Fill
        };
        StyleSecondaryButton(emailRefreshButton);
        emailRefreshButton.Click += (_, _) => LoadProfiles();
        var emailLeft = CreateCard("Gefundene E-Mail Profile", emailProfileList, emailRefreshButton);

        // Nine boxes fill a 2-column, 5-row grid. The ninth box, "exclude cache", lands alone in
        // the left cell of the last row.
        internetOptionsPanel = CreateCard("Sicherungsumfang", CreateOptionsGrid(
            cbBookmarks, cbPasswords, cbCookies, cbExtensions, cbSettings, cbCertificates, cbSessions, cbFullProfile, cbExcludeCache));
        // The handler passes the inverted Checked state, so a checked full-profile box disables
        // the selective boxes. The exclude-cache box stays enabled.
        cbFullProfile.CheckedChanged += (_, _) => SetSelectiveEnabled(!cbFullProfile.Checked, false);
        internetRestorePanel = CreateRestoreSourceCard("Internet");
        // The options card and the restore card share one host. Only their Visible flags change
        // between modes.
        var internetRight = CreateModeRightHost(internetOptionsPanel, internetRestorePanel);
        emailOptionsPanel = CreateCard("Sicherungsumfang", CreateOptionsGrid(
            cbMailMessages, cbMailPasswords, cbMailAddressBooks, cbMailExtensions, cbMailSettings, cbMailCertificates, cbMailCookies, cbMailFullProfile, cbMailExcludeCache));
        cbMailFullProfile.CheckedChanged += (_, _) => SetSelectiveEnabled(!cbMailFullProfile.Checked, true);
        emailRestorePanel = CreateRestoreSourceCard("E-Mail");
        var emailRight = CreateModeRightHost(emailOptionsPanel, emailRestorePanel);

        // The tab row and the profile area span both columns so the tabs line up above the two
        // profile halves.
        var mainTabsRow = CreateModeTabsRow();
        main.SetColumnSpan(mainTabsRow, 2);
        main.Controls.Add(mainTabsRow, 0, 0);

        var tabbedProfiles = CreateTabbedProfileArea(
            internetLeft, internetRight,
            emailLeft, emailRight);
        main.SetColumnSpan(tabbedProfiles, 2);
        main.Controls.Add(tabbedProfiles, 0, 1);

        var targetRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            Padding = new Padding(2, 2, 2, 2)
        };
        targetRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        targetRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 138));
        targetRow.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
        targetBox.Dock = DockStyle.Fill;
        targetBox.Margin = new Padding(0, 0, 8, 0);
        targetBox.Font = AppFonts.Ui(10F);
        targetBox.BackColor = WelvinexTheme.Cream;
        targetBox.ForeColor = WelvinexTheme.DarkText;
        // Defaults to the desktop folder. StartBackup checks that the folder still exists at the
        // moment of the backup.
        targetBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        browseButton.Text = "Auswählen";
        browseButton.Dock = DockStyle.Fill;
        browseButton.Margin = new Padding(0, 0, 0, 0);
        browseButton.Height = 34;
        StyleSecondaryButton(browseButton);
        browseButton.Click += (_, _) => ChooseTarget();
        targetRow.Controls.Add(targetBox, 0, 0);
        targetRow.Controls.Add(browseButton, 1, 0);
        // The title is passed through WelvinexLang.T at creation. TranslateControlTree later
        // passes it through T again when the language changes.
        targetFolderPanel = CreateCard(WelvinexLang.T("Zielordner"), targetRow);
        main.SetColumnSpan(targetFolderPanel, 2);
        main.Controls.Add(targetFolderPanel, 0, 2);

        // The log is read-only and only grows, through Log, which appends one timestamped line per
        // call.
        logBox.Multiline = true;
        logBox.ReadOnly = true;
        logBox.ScrollBars = ScrollBars.Vertical;
        logBox.BorderStyle = BorderStyle.FixedSingle;
        logBox.BackColor = Color.FromArgb(10, 26, 10);
        logBox.ForeColor = WelvinexTheme.Text;
        logBox.Dock = DockStyle.Fill;
        logBox.Font = new Font("Consolas", 9.5F);
        var logPanel = CreateCard("Protokoll", logBox);
        main.Controls.Add(logPanel, 0, 3);

        // Must run before CreateActionModeCard, because it fills actionHost with the two stacked
        // action panels that the card wraps.
        BuildActionPanels();
        var actionPanel = CreateActionModeCard(actionModeTitle, actionHost);
        main.Controls.Add(actionPanel, 1, 3);

        // Starts in backup mode on the browser category. This also sets restoreEmailTabActive to
        // false and hides the restore cards.
        SelectMainTab(false);

        // Fills both profile lists and selects the first entry of each, so a backup can start
        // without a manual selection.
        LoadProfiles();
        ApplyLanguageToOpenForm();
    }

    /// <summary>
    /// Switches the language, retranslates the whole control tree, then lets UpdateActionTexts
    /// rewrite the mode-dependent hints from their German keys.
    /// </summary>
    private void SetLanguage(string language)
    {
        WelvinexLang.Set(language);
        ApplyLanguageToOpenForm();
        UpdateActionTexts();
    }

    /// <summary>
    /// TranslateControlTree translates whatever text each control shows at that moment. The check
    /// boxes are then set again from their German source strings, so their labels do not depend on
    /// the text they showed before.
    /// </summary>
    private void ApplyLanguageToOpenForm()
    {
        UpdateLanguageButtons();
        TranslateControlTree(this);
        cbBookmarks.Text = WelvinexLang.T("Lesezeichen und Chronik");
        cbPasswords.Text = WelvinexLang.T("Passwortdaten");
        cbCookies.Text = WelvinexLang.T("Cookies");
        cbExtensions.Text = WelvinexLang.T("Erweiterungen");
        cbSettings.Text = WelvinexLang.T("Einstellungen");
        cbCertificates.Text = WelvinexLang.T("Zertifikate");
        cbSessions.Text = WelvinexLang.T("Sitzungen");
        cbFullProfile.Text = WelvinexLang.T("Komplettes Profil sichern");
        cbExcludeCache.Text = WelvinexLang.T("Cache und Sperrdateien ausschließen");
        cbMailMessages.Text = WelvinexLang.T("E-Mails und Konten");
        cbMailPasswords.Text = WelvinexLang.T("Passwortdaten");
        cbMailAddressBooks.Text = WelvinexLang.T("Adressbücher und Kalender");
        cbMailExtensions.Text = WelvinexLang.T("Erweiterungen");
        cbMailSettings.Text = WelvinexLang.T("Einstellungen");
        cbMailCertificates.Text = WelvinexLang.T("Zertifikate");
        cbMailCookies.Text = WelvinexLang.T("Cookies");
        cbMailFullProfile.Text = WelvinexLang.T("Komplettes Profil sichern");
        cbMailExcludeCache.Text = WelvinexLang.T("Cache und Sperrdateien ausschließen");
    }

    private void UpdateLanguageButtons()
    {
        // The language buttons reuse the tab style, so only the button matching
        // WelvinexLang.Current is drawn filled.
        StyleMainTabButton(langDeButton, WelvinexLang.Current == "DE");
        StyleMainTabButton(langEnButton, WelvinexLang.Current == "EN");
    }



    /// <summary>
    /// Walks the control tree depth-first and passes every non-blank Text through WelvinexLang.T.
    /// Controls without text, such as grids and panels, are visited for their children only.
    /// </summary>
    private static void TranslateControlTree(Control control)
    {
        if (!string.IsNullOrWhiteSpace(control.Text))
            control.Text = WelvinexLang.T(control.Text);
        foreach (Control child in control.Controls)
            TranslateControlTree(child);
    }

    private static void StyleProfileList(ListBox listBox)
    {
        listBox.BorderStyle = BorderStyle.FixedSingle;
        listBox.BackColor = WelvinexTheme.Cream;
        listBox.IntegralHeight = false;
        listBox.Font = AppFonts.Ui(10F);
        listBox.ForeColor = WelvinexTheme.DarkText;
        listBox.Dock = DockStyle.Fill;
    }

    /// <summary>
    /// Places the boxes row by row in two columns. Box i goes to column i % 2 and row i / 2, so i =
    /// 7 lands in column 1 of row 3 and i = 8 in column 0 of row 4. Five rows of 32 px hold up to
    /// ten boxes.
    /// </summary>
    private static TableLayoutPanel CreateOptionsGrid(params CheckBox[] optionChecks)
    {
        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 5,
            Padding = new Padding(2, 6, 2, 2),
            BackColor = WelvinexTheme.Card
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        for (int r = 0; r < 5; r++)
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));

        for (int i = 0; i < optionChecks.Length; i++)
        {
            var check = optionChecks[i];
            // AutoSize is switched off here, overriding the field initializers, so Dock.Fill can
            // stretch each box over its whole cell.
            check.AutoSize = false;
            check.Dock = DockStyle.Fill;
            check.Margin = new Padding(4, 2, 4, 2);
            check.Padding = new Padding(0, 0, 0, 0);
            check.TextAlign = ContentAlignment.MiddleLeft;
            check.Font = AppFonts.Ui(10F);
            check.ForeColor = WelvinexTheme.Text;
            check.BackColor = WelvinexTheme.Card;
            grid.Controls.Add(check, i % 2, i / 2);
        }

        return grid;
    }

    /// <summary>
    /// Docks both cards over each other in one panel. The backup card is raised to the front and
    /// the restore card starts hidden, matching backup mode until UpdateActionTexts flips the
    /// Visible flags.
    /// </summary>
    private static Panel CreateModeRightHost(Control backupPanel, Control restorePanel)
    {
        var host = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(0),
            Margin = new Padding(8)
        };
        backupPanel.Dock = DockStyle.Fill;
        restorePanel.Dock = DockStyle.Fill;
        backupPanel.Margin = Padding.Empty;
        restorePanel.Margin = Padding.Empty;
        host.Controls.Add(backupPanel);
        host.Controls.Add(restorePanel);
        backupPanel.BringToFront();
        restorePanel.Visible = false;
        return host;
    }

    /// <summary>
    /// Builds the restore source card for one category. "E-Mail" selects the mail path box and
    /// browse button, and any other string selects the browser ones. Rows hold the caption (30 px),
    /// the path row (42 px), a 14 px spacer, the step hints (64 px) and the footer (rest).
    /// </summary>
    private Panel CreateRestoreSourceCard(string category)
    {
        var restoreGrid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 5,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(2, 4, 2, 0)
        };
        restoreGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        restoreGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
        restoreGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 14));
        restoreGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 64));
        restoreGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var sourceLabel = new Label
        {
            Text = "Backup ZIP Archiv",
            Dock = DockStyle.Fill,
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(10F, FontStyle.Bold),
            Padding = new Padding(0, 4, 0, 0)
        };
        var pathRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0)
        };
        pathRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        pathRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 126));
        // The card reuses the field text box instead of creating one, so ActiveRestoreZipBox and
        // StartRestore read the same control the user sees.
        var restoreZipBox = category == "E-Mail" ? emailRestoreZipBox : internetRestoreZipBox;
        restoreZipBox.Dock = DockStyle.Fill;
        // Read-only, so a path only arrives through the file dialog in ChooseRestoreZip, which
        // checks that the file exists.
        restoreZipBox.ReadOnly = true;
        restoreZipBox.BackColor = WelvinexTheme.Cream;
        restoreZipBox.ForeColor = WelvinexTheme.DarkText;
        restoreZipBox.Font = AppFonts.Ui(9F);
        restoreZipBox.Margin = new Padding(0, 4, 8, 4);
        var restoreZipButton = category == "E-Mail" ? emailRestoreBrowseButton : internetRestoreBrowseButton;
        restoreZipButton.Text = "ZIP wählen";
        restoreZipButton.Dock = DockStyle.Fill;
        restoreZipButton.Margin = new Padding(0, 4, 0, 4);
        StyleSecondaryButton(restoreZipButton);
        // ChooseRestoreZip writes into the box of the active restore category, not of this card.
        // Only the active category's card is visible, so the two match.
        restoreZipButton.Click += (_, _) => ChooseRestoreZip();
        pathRow.Controls.Add(restoreZipBox, 0, 0);
        pathRow.Controls.Add(restoreZipButton, 1, 0);

        string hintText = category == "E-Mail"
            ? "1. Backup ZIP wählen.\n2. Links das Thunderbird oder Betterbird Zielprofil markieren.\n3. Unten Restore starten."
            : "1. Backup ZIP wählen.\n2. Links das Firefox, LibreWolf oder LibreFox Zielprofil markieren.\n3. Unten Restore starten.";
        var restoreHintLabel = new Label
        {
            Text = hintText,
            Dock = DockStyle.Fill,
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(9.4F),
            Padding = new Padding(0, 4, 0, 0)
        };
        var restoreFooter = new Label
        {
            Text = "Vor dem Überschreiben erstellt WELVINEX Backup automatisch ein Sicherheitsbackup des aktuellen Zielprofils.",
            Dock = DockStyle.Fill,
            ForeColor = WelvinexTheme.Muted,
            Font = AppFonts.Ui(8.8F),
            Padding = new Padding(0, 4, 0, 0)
        };
        restoreGrid.Controls.Add(sourceLabel, 0, 0);
        restoreGrid.Controls.Add(pathRow, 0, 1);
        // An empty label fills the 14 px spacer row in the card colour.
        restoreGrid.Controls.Add(new Label { Dock = DockStyle.Fill, BackColor = WelvinexTheme.Card }, 0, 2);
        restoreGrid.Controls.Add(restoreHintLabel, 0, 3);
        restoreGrid.Controls.Add(restoreFooter, 0, 4);
        return CreateCard("Restore Quelle", restoreGrid);
    }

    /// <summary>
    /// Puts the browser grid and the mail grid into one host. ApplyProfileCategory shows one and
    /// hides the other, so both lists and cards keep their state across tab switches.
    /// </summary>
    private Panel CreateTabbedProfileArea(Control internetLeft, Control internetRight, Control emailLeft, Control emailRight)
    {
        var root = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(0, 0, 0, 0)
        };

        tabContentHost.Dock = DockStyle.Fill;
        tabContentHost.BackColor = WelvinexTheme.Background;
        tabContentHost.Padding = new Padding(0, 0, 0, 0);
        tabContentHost.Margin = new Padding(0, 0, 0, 0);

        internetContent = CreateProfileGrid(internetLeft, internetRight);
        emailContent = CreateProfileGrid(emailLeft, emailRight);

        tabContentHost.Controls.Add(internetContent);
        tabContentHost.Controls.Add(emailContent);

        root.Controls.Add(tabContentHost);
        return root;
    }

    /// <summary>
    /// Builds one row with the backup tabs on the left half and the restore tabs on the right half.
    /// Both pairs use fixed 128×36 buttons without wrapping.
    /// </summary>
    private TableLayoutPanel CreateModeTabsRow()
    {
        var row = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(0),
            Margin = new Padding(0)
        };
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        row.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var backupTabs = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(8, 0, 0, 0),
            Margin = new Padding(0),
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false
        };
        emailTabButton.Text = "E-Mail";
        internetTabButton.Text = "Internet";
        emailTabButton.Size = new Size(128, 36);
        internetTabButton.Size = new Size(128, 36);
        emailTabButton.Margin = new Padding(0, 4, 0, 2);
        internetTabButton.Margin = new Padding(8, 4, 0, 2);
        emailTabButton.Click += (_, _) => SelectMainTab(true);
        internetTabButton.Click += (_, _) => SelectMainTab(false);
        backupTabs.Controls.Add(emailTabButton);
        backupTabs.Controls.Add(internetTabButton);

        // RightToLeft flow puts the first added button, Internet, at the right edge and E-Mail to
        // its left. The 8 px left margin of E-Mail then separates the two.
        var restoreTabs = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(0, 0, 8, 0),
            Margin = new Padding(0),
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false
        };
        restoreInternetTabButton.Text = "Internet";
        restoreEmailTabButton.Text = "E-Mail";
        restoreInternetTabButton.Size = new Size(128, 36);
        restoreEmailTabButton.Size = new Size(128, 36);
        restoreInternetTabButton.Margin = new Padding(0, 4, 0, 2);
        restoreEmailTabButton.Margin = new Padding(8, 4, 0, 2);
        // Restore tabs switch to restore mode; the backup tabs above call SelectMainTab and leave
        // it.
        restoreInternetTabButton.Click += (_, _) => SelectRestoreTab(false);
        restoreEmailTabButton.Click += (_, _) => SelectRestoreTab(true);
        restoreTabs.Controls.Add(restoreInternetTabButton);
        restoreTabs.Controls.Add(restoreEmailTabButton);

        row.Controls.Add(backupTabs, 0, 0);
        row.Controls.Add(restoreTabs, 1, 0);
        return row;
    }

    /// <summary>
    /// Two equal columns: the profile list card on the left and the options or restore host on the
    /// right.
    /// </summary>
    private static Panel CreateProfileGrid(Control left, Control right)
    {
        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            BackColor = WelvinexTheme.Background,
            Padding = new Padding(0),
            Margin = new Padding(0)
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        grid.Controls.Add(left, 0, 0);
        grid.Controls.Add(right, 1, 0);
        return grid;
    }

    /// <summary>
    /// Leaves restore mode and picks a category. restoreEmailTabActive is set to the same value, so
    /// both category flags agree after any backup tab click.
    /// </summary>
    private void SelectMainTab(bool email)
    {
        restoreMode = false;
        emailTabActive = email;
        restoreEmailTabActive = email;
        ApplyProfileCategory(email);
        UpdateActionTexts();
    }

    /// <summary>
    /// Shows the profile grid of the chosen category and hides the other. Because emailTabActive is
    /// also set here, a restore tab click also changes which list StartBackup would later read.
    /// </summary>
    private void ApplyProfileCategory(bool email)
    {
        emailTabActive = email;
        if (internetContent is not null) internetContent.Visible = !email;
        if (emailContent is not null) emailContent.Visible = email;
        internetTabButton.BringToFront();
        emailTabButton.BringToFront();
    }

    /// <summary>
    /// Active buttons are drawn gold with dark text and a 2 px border. Inactive ones use the header
    /// colour with gold text and a 1 px border. The same style serves the mode tabs and the
    /// language buttons.
    /// </summary>
    private static void StyleMainTabButton(Button button, bool active)
    {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = active ? 2 : 1;
        button.FlatAppearance.BorderColor = WelvinexTheme.Gold;
        button.Font = AppFonts.Cinzel(10F, FontStyle.Bold);
        button.Cursor = Cursors.Hand;
        button.BackColor = active ? WelvinexTheme.Gold : WelvinexTheme.Header;
        button.ForeColor = active ? WelvinexTheme.DarkText : WelvinexTheme.Gold;
    }

    /// <summary>
    /// Renders the mode state. It highlights at most one of the four tab buttons, swaps the action
    /// panels, the target card and the option or restore cards, then rewrites the titles and hints.
    /// Call it after every change to restoreMode, emailTabActive or restoreEmailTabActive.
    /// </summary>
    private void UpdateActionTexts()
    {
        UpdateLanguageButtons();
        // Backup tabs are only highlighted outside restore mode and restore tabs only inside it,
        // so exactly one of the four shows as active.
        StyleMainTabButton(emailTabButton, !restoreMode && emailTabActive);
        StyleMainTabButton(internetTabButton, !restoreMode && !emailTabActive);
        StyleMainTabButton(restoreEmailTabButton, restoreMode && restoreEmailTabActive);
        StyleMainTabButton(restoreInternetTabButton, restoreMode && !restoreEmailTabActive);
        backupActionPanel.Visible = !restoreMode;
        restoreActionPanel.Visible = restoreMode;
        if (targetFolderPanel is not null) targetFolderPanel.Visible = !restoreMode;
        if (internetOptionsPanel is not null) internetOptionsPanel.Visible = !restoreMode;
        if (emailOptionsPanel is not null) emailOptionsPanel.Visible = !restoreMode;
        if (internetRestorePanel is not null) internetRestorePanel.Visible = restoreMode;
        if (emailRestorePanel is not null) emailRestorePanel.Visible = restoreMode;
        if (restoreMode)
        {
            // Both restore cards are raised, but each sits in a different category grid, and only
            // one grid is visible at a time.
            internetRestorePanel?.BringToFront();
            emailRestorePanel?.BringToFront();
        }
        else
        {
            internetOptionsPanel?.BringToFront();
            emailOptionsPanel?.BringToFront();
        }
        // actionModeTitle is the caption label passed to CreateActionModeCard, so this one
        // assignment retitles the action card.
        actionModeTitle.Text = restoreMode ? WelvinexLang.T("Restore starten") : WelvinexLang.T("Backup starten");
        if (restoreMode)
        {
            if (restoreEmailTabActive)
            {
                restoreActionHint.Text = WelvinexLang.T("E-Mail Profil wiederherstellen: Wähle ein ZIP Backup und links das Zielprofil. Thunderbird und Betterbird müssen vorher geschlossen sein.");
                restoreHint.Text = WelvinexLang.T("Vor dem Überschreiben erstellt WELVINEX Backup automatisch ein Sicherheitsbackup des aktuellen Zielprofils.");
            }
            else
            {
                restoreActionHint.Text = WelvinexLang.T("Internet Profil wiederherstellen: Wähle ein ZIP Backup und links das Zielprofil. Firefox, LibreWolf und LibreFox müssen vorher geschlossen sein.");
                restoreHint.Text = WelvinexLang.T("Vor dem Überschreiben erstellt WELVINEX Backup automatisch ein Sicherheitsbackup des aktuellen Zielprofils.");
            }
            // In restore mode the backup hints are left as they are. The next switch to a backup
            // tab rewrites them.
            return;
        }

        if (emailTabActive)
        {
            actionHint.Text = WelvinexLang.T("E-Mail Profile sichern: Thunderbird und Betterbird sollten vor dem Backup geschlossen sein. WELVINEX Backup beendet keine Programme von selbst.");
            actionFooter.Text = WelvinexLang.T("Gesichert werden Mailordner, Konten, Adressbücher, Kalender, Erweiterungen und Einstellungen je nach Auswahl.");
        }
        else
        {
            actionHint.Text = WelvinexLang.T("Internet Profile sichern: Firefox, LibreWolf und LibreFox sollten vor dem Backup geschlossen sein. WELVINEX Backup beendet keine Programme von selbst.");
            actionFooter.Text = WelvinexLang.T("Gesichert werden Lesezeichen, Chronik, Passwörter, Cookies, Erweiterungen und Einstellungen je nach Auswahl.");
        }
    }

    /// <summary>
    /// Builds the two action panels that share actionHost. Each is a 4-row stack: button (58 px),
    /// progress bar (28 px), hint, and a muted footer. The restore hint row is 92 px instead of 86.
    /// UpdateActionTexts sets which panel is visible.
    /// </summary>
    private void BuildActionPanels()
    {
        actionHost.Dock = DockStyle.Fill;
        actionHost.BackColor = WelvinexTheme.Card;
        actionHost.Padding = new Padding(4);

        var backupStack = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0)
        };
        backupStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
        backupStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        backupStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 86));
        backupStack.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        // The button texts are translated once here, with the language active at start-up. A later
        // language change reaches them through TranslateControlTree.
        backupButton.Text = WelvinexLang.T("ZIP Backup erstellen");
        backupButton.Dock = DockStyle.Fill;
        backupButton.Height = 52;
        StylePrimaryButton(backupButton);
        // StartBackup is async void, so the click returns at once and SetUiBusy keeps a second
        // click out while it runs.
        backupButton.Click += (_, _) => StartBackup();

        progress.Dock = DockStyle.Fill;
        progress.Height = 22;
        actionHint.Dock = DockStyle.Fill;
        actionHint.ForeColor = WelvinexTheme.Text;
        actionHint.Font = AppFonts.Ui(9.5F);
        actionHint.Padding = new Padding(2, 8, 2, 2);
        actionFooter.Dock = DockStyle.Fill;
        actionFooter.ForeColor = WelvinexTheme.Muted;
        actionFooter.Font = AppFonts.Ui(8.8F);
        actionFooter.Padding = new Padding(2, 2, 2, 0);

        backupStack.Controls.Add(backupButton, 0, 0);
        backupStack.Controls.Add(progress, 0, 1);
        backupStack.Controls.Add(actionHint, 0, 2);
        backupStack.Controls.Add(actionFooter, 0, 3);
        backupActionPanel.Dock = DockStyle.Fill;
        backupActionPanel.BackColor = WelvinexTheme.Card;
        backupActionPanel.Controls.Add(backupStack);

        var restoreStack = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0)
        };
        restoreStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
        restoreStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        restoreStack.RowStyles.Add(new RowStyle(SizeType.Absolute, 92));
        restoreStack.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        restoreButton.Text = WelvinexLang.T("Restore starten");
        restoreButton.Dock = DockStyle.Fill;
        restoreButton.Height = 52;
        StylePrimaryButton(restoreButton);
        restoreButton.Click += (_, _) => StartRestore();

        restoreProgress.Dock = DockStyle.Fill;
        restoreProgress.Height = 22;
        restoreActionHint.Dock = DockStyle.Fill;
        restoreActionHint.ForeColor = WelvinexTheme.Text;
        restoreActionHint.Font = AppFonts.Ui(9.5F);
        restoreActionHint.Padding = new Padding(2, 8, 2, 2);
        restoreHint.Dock = DockStyle.Fill;
        restoreHint.ForeColor = WelvinexTheme.Muted;
        restoreHint.Font = AppFonts.Ui(8.8F);
        restoreHint.Padding = new Padding(2, 8, 2, 0);

        restoreStack.Controls.Add(restoreButton, 0, 0);
        restoreStack.Controls.Add(restoreProgress, 0, 1);
        restoreStack.Controls.Add(restoreActionHint, 0, 2);
        restoreStack.Controls.Add(restoreHint, 0, 3);
        restoreActionPanel.Dock = DockStyle.Fill;
        restoreActionPanel.BackColor = WelvinexTheme.Card;
        restoreActionPanel.Controls.Add(restoreStack);

        actionHost.Controls.Add(backupActionPanel);
        actionHost.Controls.Add(restoreActionPanel);
    }

    /// <summary>
    /// Like CreateCard, but it takes the caption label from the caller, so UpdateActionTexts can
    /// change the title later through actionModeTitle.
    /// </summary>
    private static Panel CreateActionModeCard(Label titleLabel, Control content)
    {
        var card = new WelvinexCard { Dock = DockStyle.Fill };
        var inner = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            BackColor = WelvinexTheme.Card
        };
        inner.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        inner.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        titleLabel.Dock = DockStyle.Fill;
        titleLabel.Font = AppFonts.Cinzel(11.5F, FontStyle.Bold);
        titleLabel.ForeColor = WelvinexTheme.Gold;
        titleLabel.Padding = new Padding(2, 2, 0, 0);
        content.Margin = new Padding(2, 2, 2, 4);
        inner.Controls.Add(titleLabel, 0, 0);
        inner.Controls.Add(content, 0, 1);
        card.Controls.Add(inner);
        return card;
    }

    /// <summary>
    /// Wraps content in a themed card with a 36 px title row, a filling content row and, when a
    /// footer is given, a 50 px footer row. The row count grows from 2 to 3 only in that case.
    /// </summary>
    private static Panel CreateCard(string title, Control content, Control? footer = null)
    {
        var card = new WelvinexCard { Dock = DockStyle.Fill };
        var inner = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = footer is null ? 2 : 3,
            BackColor = WelvinexTheme.Card
        };
        inner.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        inner.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        if (footer is not null)
            inner.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
        var titleLabel = new Label
        {
            Text = title,
            Dock = DockStyle.Fill,
            Font = AppFonts.Cinzel(11.5F, FontStyle.Bold),
            ForeColor = WelvinexTheme.Gold,
            Padding = new Padding(2, 2, 0, 0)
        };
        content.Margin = new Padding(2, 2, 2, 4);
        if (footer is not null)
            footer.Margin = new Padding(2, 8, 2, 0);
        inner.Controls.Add(titleLabel, 0, 0);
        inner.Controls.Add(content, 0, 1);
        if (footer is not null)
            inner.Controls.Add(footer, 0, 2);
        card.Controls.Add(inner);
        return card;
    }

    private static void StyleHeaderButton(Button button)
    {
        button.BackColor = WelvinexTheme.Header;
        button.ForeColor = WelvinexTheme.Gold;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = WelvinexTheme.Gold;
        button.FlatAppearance.BorderSize = 1;
        button.Font = AppFonts.Cinzel(10F, FontStyle.Bold);
        button.Cursor = Cursors.Hand;
    }

    /// <summary>
    /// Shows the terms dialog modally. A scrolling panel holds an auto-sized top-down flow of
    /// sections. Wrapped label heights need a known width, so LayoutAgbContent sizes them once the
    /// dialog is shown and again on every resize. The using block disposes the dialog after
    /// ShowDialog returns.
    /// </summary>
    private void ShowAgb()
    {
        using var dialog = new Form
        {
            Text = "WELVINEX Backup AGB",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ClientSize = new Size(860, 680),
            BackColor = WelvinexTheme.Background,
            Font = AppFonts.Ui(10F)
        };

        var titlePanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 86,
            BackColor = WelvinexTheme.Header,
            Padding = new Padding(28, 14, 28, 14)
        };
        var title = new Label
        {
            Text = "AGB",
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(20F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(30, 12)
        };
        var subtitle = new Label
        {
            Text = "Haftungsausschluss und Nutzungshinweise",
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10.5F),
            AutoSize = true,
            Location = new Point(31, 54)
        };
        titlePanel.Controls.Add(title);
        titlePanel.Controls.Add(subtitle);

        var contentPanel = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(28, 16, 28, 16),
            BackColor = WelvinexTheme.Background
        };

        var card = new WelvinexCard
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(24, 18, 24, 18)
        };

        var cardLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0)
        };
        cardLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        cardLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));

        var scroll = new Panel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0, 0, 12, 0)
        };
        // The flow panel sits at (0,0) inside the AutoScroll panel. Its height, set by
        // LayoutAgbContent, defines the scroll range.
        var content = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0),
            Margin = new Padding(0),
            Location = new Point(0, 0)
        };
        scroll.Controls.Add(content);
        var closeButton = new Button
        {
            Text = "Schließen",
            Size = new Size(160, 40),
            Dock = DockStyle.Right
        };
        StylePrimaryButton(closeButton);
        closeButton.Click += (_, _) => dialog.Close();

        var buttonPanel = new Panel { Dock = DockStyle.Fill, BackColor = WelvinexTheme.Card, Padding = new Padding(0, 14, 0, 0) };
        buttonPanel.Controls.Add(closeButton);

        content.Controls.Add(CreateAgbIntro("WELVINEX Backup", "Sicherungsprogramm für Firefox, LibreWolf, LibreFox, Thunderbird und Betterbird Profile"));
        content.Controls.Add(CreateAgbSection("1. Allgemeines", "WELVINEX Backup wird kostenlos bereitgestellt. Die Nutzung erfolgt auf eigene Verantwortung. Das Programm dient dazu, ausgewählte Profilordner zu lesen und daraus Sicherungsarchive zu erstellen."));
        content.Controls.Add(CreateAgbSection("2. Keine Gewähr für Vollständigkeit und Wiederherstellbarkeit", "Der Autor übernimmt keine Gewähr dafür, dass Sicherungen vollständig, fehlerfrei oder in jeder Systemumgebung wiederherstellbar sind. Dies gilt insbesondere für Profile, die während der Sicherung von Firefox, LibreWolf, LibreFox, Thunderbird, Betterbird oder anderen Prozessen geöffnet oder gesperrt sind."));
        content.Controls.Add(CreateAgbSection("3. Eigenverantwortliche Datensicherung", "Der Nutzer ist selbst dafür verantwortlich, vor der Verwendung von WELVINEX Backup eigene unabhängige Sicherungskopien wichtiger Daten anzulegen. WELVINEX Backup ersetzt keine vollständige und regelmäßig geprüfte Datensicherungsstrategie."));
        content.Controls.Add(CreateAgbSection("4. Keine Garantie der Funktionsfähigkeit", "WELVINEX Backup wird im Ist Zustand bereitgestellt. Eine Garantie für Fehlerfreiheit, dauerhafte Verfügbarkeit, Kompatibilität mit allen Systemkonfigurationen oder Eignung für einen bestimmten Zweck wird nicht übernommen."));
        content.Controls.Add(CreateAgbSection("5. Haftungsbeschränkung", "Die Haftung des Autors ist, soweit gesetzlich zulässig, ausgeschlossen oder beschränkt. Unberührt bleibt die Haftung für Schäden aus der Verletzung des Lebens, des Körpers oder der Gesundheit sowie für Schäden, die auf Vorsatz oder grober Fahrlässigkeit beruhen."));
        content.Controls.Add(CreateAgbSection("6. Datenverlust und Folgeschäden", "Für Datenverlust, Datenbeschädigung, fehlerhafte Sicherungen, fehlerhafte Wiederherstellungen oder sonstige Folgeschäden haftet der Autor nur im gesetzlich zwingend vorgeschriebenen Umfang."));
        content.Controls.Add(CreateAgbSection("7. Open Source Komponenten", "Soweit WELVINEX Backup Open Source Bibliotheken oder Komponenten Dritter verwendet, gelten zusätzlich deren jeweilige Lizenzbedingungen."));
        content.Controls.Add(CreateAgbSection("8. Anwendbares Recht", "Es gilt das Recht der Bundesrepublik Deutschland. Zwingende Verbraucherschutzvorschriften bleiben unberührt."));

        // Resizing the scroll panel re-measures every section, so wrapped text keeps fitting the
        // new width.
        scroll.Resize += (_, _) => LayoutAgbContent(scroll, content);
        // Sizes the sections only after the dialog is shown, when the scroll panel has its final
        // client width. The two PerformLayout calls then apply the new heights to the flow and
        // scroll range at once.
        dialog.Shown += (_, _) =>
        {
            LayoutAgbContent(scroll, content);
            content.PerformLayout();
            scroll.PerformLayout();
            closeButton.Focus();
        };

        cardLayout.Controls.Add(scroll, 0, 0);
        cardLayout.Controls.Add(buttonPanel, 0, 1);
        card.Controls.Add(cardLayout);
        contentPanel.Controls.Add(card);

        dialog.Controls.Add(contentPanel);
        // The filling content panel is added before the top-docked title panel, so the title
        // claims its 86 px strip and the content takes the rest.
        dialog.Controls.Add(titlePanel);
        dialog.ShowDialog(this);
    }

    /// <summary>
    /// Sets one width for all sections: the scroll width minus the scroll bar and 18 px, but at
    /// least 720. Example: a 780 px client with a 17 px bar gives 745, so each block is 741 px wide
    /// and ResizeAgbBlock gets 733. Layout is suspended while blocks change, and the content height
    /// becomes its preferred height plus 10.
    /// </summary>
    private static void LayoutAgbContent(Panel scroll, FlowLayoutPanel content)
    {
        int width = Math.Max(720, scroll.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 18);
        content.SuspendLayout();
        content.Width = width;
        foreach (Control c in content.Controls)
        {
            c.Width = width - 4;
            ResizeAgbBlock(c, c.Width - 8);
        }
        content.ResumeLayout(true);
        content.Height = content.PreferredSize.Height + 10;
    }

    /// <summary>
    /// The intro block keeps its text label in Tag, so ResizeAgbBlock can find and re-measure it.
    /// The text label is added before the heading so that, as top-docked controls, the heading ends
    /// up above it.
    /// </summary>
    private static Panel CreateAgbIntro(string heading, string text)
    {
        var panel = new Panel
        {
            Height = 78,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0, 0, 0, 14),
            Margin = new Padding(0, 0, 0, 10),
            TabStop = false
        };
        var headingLabel = new Label
        {
            Text = heading,
            Dock = DockStyle.Top,
            Height = 34,
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(17F, FontStyle.Bold),
            TabStop = false
        };
        var textLabel = new Label
        {
            Text = text,
            Dock = DockStyle.Top,
            AutoSize = false,
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10.5F),
            Padding = new Padding(0, 4, 0, 0),
            TabStop = false
        };
        panel.Tag = textLabel;
        panel.Controls.Add(textLabel);
        panel.Controls.Add(headingLabel);
        return panel;
    }

    /// <summary>
    /// Same structure as the intro, with a smaller heading. MinimumSize keeps a section at least 72
    /// px high even when the measured text is short.
    /// </summary>
    private static Panel CreateAgbSection(string heading, string text)
    {
        var panel = new Panel
        {
            AutoSize = false,
            Height = 96,
            MinimumSize = new Size(300, 72),
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0, 0, 0, 12),
            Margin = new Padding(0, 0, 0, 12),
            TabStop = false
        };
        var headingLabel = new Label
        {
            Text = heading,
            AutoSize = false,
            Dock = DockStyle.Top,
            Height = 26,
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(10F, FontStyle.Bold),
            TabStop = false
        };
        var textLabel = new Label
        {
            Text = text,
            AutoSize = false,
            Dock = DockStyle.Top,
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10F),
            Padding = new Padding(0, 4, 0, 0),
            TabStop = false
        };
        panel.Tag = textLabel;
        panel.Controls.Add(textLabel);
        panel.Controls.Add(headingLabel);
        return panel;
    }

    /// <summary>
    /// Recomputes the height of one block from its wrapped text. Blocks without a Label in Tag are
    /// left unchanged.
    /// </summary>
    private static void ResizeAgbBlock(Control block, int width)
    {
        if (block.Tag is not Label textLabel)
            return;

        // The text width is the block width minus its horizontal padding, but at least 360, so
        // very narrow layouts still measure readable lines.
        int textWidth = Math.Max(360, width - block.Padding.Horizontal);
        textLabel.Width = textWidth;
        // A MaximumSize height of 0 leaves the height unbounded, while the width cap keeps the
        // label wrapping at textWidth.
        textLabel.MaximumSize = new Size(textWidth, 0);
        Size proposed = new(textWidth, int.MaxValue);
        TextFormatFlags flags = TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
        // Measures word-wrapped text within the fixed width and an unlimited height. The flags
        // mimic text box wrapping, so the result matches how the label breaks its lines.
        Size measured = TextRenderer.MeasureText(textLabel.Text, textLabel.Font, proposed, flags);
        textLabel.Height = measured.Height + textLabel.Padding.Vertical + 8;

        int otherHeight = 0;
        foreach (Control child in block.Controls)
        {
            if (child != textLabel)
                otherHeight += child.Height;
        }

        // The block height is the other children plus the label plus the vertical padding plus 8.
        // Example for a section: heading 26, measured text 60 → label 60+4+8 = 72, block
        // 26+72+12+8 = 118.
        block.Height = otherHeight + textLabel.Height + block.Padding.Vertical + 8;
    }

    /// <summary>
    /// Shows the legal notice dialog modally. A 4-row table holds three text sections of fixed
    /// height and a button host that fills the rest.
    /// </summary>
    private void ShowImpressum()
    {
        using var dialog = new Form
        {
            Text = "WELVINEX Backup Impressum",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ClientSize = new Size(700, 560),
            BackColor = WelvinexTheme.Background,
            Font = AppFonts.Ui(10F)
        };

        var titlePanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 86,
            BackColor = WelvinexTheme.Header,
            Padding = new Padding(30, 14, 30, 14)
        };
        var title = new Label
        {
            Text = "Impressum",
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(20F, FontStyle.Bold),
            AutoSize = true,
            Location = new Point(30, 12)
        };
        var subtitle = new Label
        {
            Text = "Angaben gemäß § 5 TMG",
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(10.5F),
            AutoSize = true,
            Location = new Point(32, 52)
        };
        titlePanel.Controls.Add(title);
        titlePanel.Controls.Add(subtitle);

        var contentPanel = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(28, 16, 28, 16),
            BackColor = WelvinexTheme.Background
        };

        var card = new WelvinexCard
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(26, 18, 26, 18)
        };

        var content = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
            BackColor = WelvinexTheme.Card
        };
        // Rows 0–2 have fixed heights sized to their text. Row 3 takes the remaining height and
        // holds the close button.
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 102));
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 116));
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
        content.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        content.Controls.Add(CreateImpressumSection("Ladungsfähige Anschrift nach § 5 TMG", "Max Mustermann\nBeispielweg 1\n12345 Musterstadt"), 0, 0);
        content.Controls.Add(CreateImpressumSection("Kontakt", "Telefon/Fax: 01234/567890\nWhatsApp: 01234 - 567890\nE-Mail: kontakt@beispiel.example\nE-Mail: info@beispiel.example\nWebseite: https://www.beispiel.example"), 0, 1);
        content.Controls.Add(CreateImpressumSection("Kleinunternehmer gemäß § 19 UStG", "Als Kleinunternehmer bin ich von der Umsatzsteuer befreit."), 0, 2);
        var closeButton = new Button
        {
            Text = "Schließen",
            Size = new Size(160, 40),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right
        };
        StylePrimaryButton(closeButton);
        closeButton.Click += (_, _) => dialog.Close();
        var buttonHost = new Panel { Dock = DockStyle.Fill, BackColor = WelvinexTheme.Card, Padding = new Padding(0, 10, 0, 0) };
        // Keeps the close button in the bottom-right corner of its host on every resize.
        buttonHost.Resize += (_, _) =>
        {
            closeButton.Location = new Point(
                buttonHost.ClientSize.Width - closeButton.Width,
                buttonHost.ClientSize.Height - closeButton.Height);
        };
        buttonHost.Controls.Add(closeButton);
        content.Controls.Add(buttonHost, 0, 3);

        card.Controls.Add(content);
        contentPanel.Controls.Add(card);

        dialog.Controls.Add(contentPanel);
        dialog.Controls.Add(titlePanel);
        dialog.Shown += (_, _) =>
        {
            closeButton.Focus();
        };
        dialog.ShowDialog(this);
    }

    /// <summary>
    /// Each section is a 24 px heading row over a filling text row. The text keeps its own line
    /// breaks and is aligned to the top left.
    /// </summary>
    private static Panel CreateImpressumSection(string heading, string text)
    {
        var wrapper = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = WelvinexTheme.Card,
            Padding = new Padding(0, 0, 0, 4),
            TabStop = false
        };

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            BackColor = WelvinexTheme.Card,
            TabStop = false
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var headingLabel = new Label
        {
            Text = heading,
            Dock = DockStyle.Fill,
            ForeColor = WelvinexTheme.Gold,
            Font = AppFonts.Cinzel(10F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft,
            TabStop = false
        };
        var textLabel = new Label
        {
            Text = text,
            Dock = DockStyle.Fill,
            ForeColor = WelvinexTheme.Text,
            Font = AppFonts.Ui(9.75F),
            TextAlign = ContentAlignment.TopLeft,
            TabStop = false
        };

        layout.Controls.Add(headingLabel, 0, 0);
        layout.Controls.Add(textLabel, 0, 1);
        wrapper.Controls.Add(layout);
        return wrapper;
    }

    /// <summary>
    /// Public wrapper so other dialog classes can apply the same primary button style without
    /// access to the private method.
    /// </summary>
    public static void StylePrimaryButtonForDialogs(Button button)
    {
        StylePrimaryButton(button);
    }

    /// <summary>
    /// Primary buttons use pale gold text and a 2 px gold border. Secondary buttons below use gold
    /// text, a 1 px border and a slightly smaller font.
    /// </summary>
    private static void StylePrimaryButton(Button button)
    {
        button.BackColor = WelvinexTheme.Header;
        button.ForeColor = WelvinexTheme.PaleGold;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = WelvinexTheme.Gold;
        button.FlatAppearance.BorderSize = 2;
        button.Font = AppFonts.Cinzel(10F, FontStyle.Bold);
        button.Cursor = Cursors.Hand;
    }

    private static void StyleSecondaryButton(Button button)
    {
        button.BackColor = WelvinexTheme.Header;
        button.ForeColor = WelvinexTheme.Gold;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = WelvinexTheme.Gold;
        button.FlatAppearance.BorderSize = 1;
        button.Font = AppFonts.Cinzel(9.5F, FontStyle.Bold);
        button.Cursor = Cursors.Hand;
    }

    /// <summary>
    /// Enables or disables only the seven item boxes of one category; exclude cache and full
    /// profile stay enabled. Checked states are kept, and BuildFileList ignores them while full
    /// profile is on.
    /// </summary>
    private void SetSelectiveEnabled(bool enabled, bool email)
    {
        var controls = email
            ? new[] { cbMailMessages, cbMailPasswords, cbMailAddressBooks, cbMailExtensions, cbMailSettings, cbMailCertificates, cbMailCookies }
            : new[] { cbBookmarks, cbPasswords, cbCookies, cbExtensions, cbSettings, cbCertificates, cbSessions };
        foreach (var c in controls) c.Enabled = enabled;
    }

    /// <summary>
    /// Clears and refills both lists from disk, selects the first entry of each non-empty list and
    /// logs both counts. Any earlier selection is dropped.
    /// </summary>
    private void LoadProfiles()
    {
        profileList.Items.Clear();
        emailProfileList.Items.Clear();
        foreach (var p in FindInternetProfiles()) profileList.Items.Add(p);
        foreach (var p in FindEmailProfiles()) emailProfileList.Items.Add(p);
        if (profileList.Items.Count > 0) profileList.SelectedIndex = 0;
        if (emailProfileList.Items.Count > 0) emailProfileList.SelectedIndex = 0;
        Log($"Internet: {profileList.Items.Count} Profil(e) gefunden. E-Mail: {emailProfileList.Items.Count} Profil(e) gefunden.");
    }

    /// <summary>
    /// Treats every direct subfolder of each known profile root under the roaming and local
    /// application data folders as a profile. Missing roots add nothing, and the result is sorted
    /// by program name, then folder name.
    /// </summary>
    private static List<BrowserProfile> FindInternetProfiles()
    {
        var result = new List<BrowserProfile>();
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        AddProfiles(result, "Internet", "Firefox", Path.Combine(appData, "Mozilla", "Firefox", "Profiles"));
        AddProfiles(result, "Internet", "LibreWolf", Path.Combine(appData, "LibreWolf", "Profiles"));
        AddProfiles(result, "Internet", "LibreFox", Path.Combine(appData, "LibreFox", "Profiles"));
        // This program is searched under both the roaming and the local data folder. A profile
        // folder present in both shows up twice, with different paths.
        AddProfiles(result, "Internet", "LibreFox", Path.Combine(localAppData, "LibreFox", "Profiles"));

        return result.OrderBy(p => p.Browser).ThenBy(p => p.Name).ToList();
    }

    /// <summary>
    /// Same scan as FindInternetProfiles for the two mail programs, tagged with the category
    /// "E-Mail" that CreateBackup and ValidateRestoreSelection compare against.
    /// </summary>
    private static List<BrowserProfile> FindEmailProfiles()
    {
        var result = new List<BrowserProfile>();
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        AddProfiles(result, "E-Mail", "Thunderbird", Path.Combine(appData, "Thunderbird", "Profiles"));
        AddProfiles(result, "E-Mail", "Betterbird", Path.Combine(appData, "Betterbird", "Profiles"));
        AddProfiles(result, "E-Mail", "Betterbird", Path.Combine(localAppData, "Betterbird", "Profiles"));

        return result.OrderBy(p => p.Browser).ThenBy(p => p.Name).ToList();
    }

    /// <summary>
    /// Adds one BrowserProfile per immediate subdirectory, without checking what the folder
    /// contains. The folder name becomes Name and the full path becomes Path.
    /// </summary>
    private static void AddProfiles(List<BrowserProfile> result, string category, string browser, string root)
    {
        if (!Directory.Exists(root)) return;
        foreach (var dir in Directory.GetDirectories(root))
        {
            result.Add(new BrowserProfile
            {
                Category = category,
                Browser = browser,
                Name = Path.GetFileName(dir),
                Path = dir
            });
        }
    }

    /// <summary>
    /// Opens the folder picker at the current target if that folder exists. Cancelling leaves the
    /// text box unchanged.
    /// </summary>
    private void ChooseTarget()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = WelvinexLang.T("Zielordner für das Backup auswählen"),
        };
        if (Directory.Exists(targetBox.Text)) dialog.SelectedPath = targetBox.Text;
        if (dialog.ShowDialog(this) == DialogResult.OK) targetBox.Text = dialog.SelectedPath;
    }

    /// <summary>
    /// Runs one backup of the selected profile. It validates the selection, target folder and
    /// running programs, switches the UI to busy, then runs CreateBackup on a worker thread.
    /// Progress and log lines come back through the reporter, and the finally block re-enables the
    /// UI on every path.
    /// </summary>
    private async void StartBackup()
    {
        // The list is chosen by emailTabActive, the same flag CreateBackup indirectly relies on
        // through profile.Category.
        object? selectedItem = emailTabActive ? emailProfileList.SelectedItem : profileList.SelectedItem;
        if (selectedItem is not BrowserProfile profile)
        {
            MessageBox.Show(this, WelvinexLang.T("Bitte ein Profil auswählen."), WelvinexLang.T("Kein Profil"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (!Directory.Exists(targetBox.Text))
        {
            MessageBox.Show(this, WelvinexLang.T("Der Zielordner existiert nicht."), WelvinexLang.T("Zielordner"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // A running program only triggers a warning here. Yes continues the backup, any other
        // answer cancels it.
        if (ProfileApplicationIsRunning(profile))
        {
            var running = MessageBox.Show(this, WelvinexLang.Current == "EN" ? profile.Browser + " is still running. The backup may be incomplete. Continue anyway?" : profile.Browser + " läuft noch. Ein Backup kann unvollständig sein. Trotzdem fortfahren?",
                WelvinexLang.T("Programm läuft"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (running != DialogResult.Yes) return;
        }

        SetUiBusy(true);
        // Maximum 1 is a placeholder until the first report from CreateBackup brings the real file
        // count.
        progress.Style = ProgressBarStyle.Blocks;
        progress.Minimum = 0;
        progress.Value = 0;
        progress.Maximum = 1;
        // The mode hints are saved so the finally block can put them back when the run ends
        // without a final status text.
        string oldHint = actionHint.Text;
        string oldFooter = actionFooter.Text;

        try
        {
            actionHint.Text = "Backup wird vorbereitet. Dateien werden gezählt ...";
            actionFooter.Text = "Bitte warten. Bei großen Thunderbird Profilen kann das einige Minuten dauern.";
            Log($"Backup vorbereitet: {profile.Browser} - {profile.Name}");
            // The name has the form <program>_<profile folder>_Backup_<yyyy-MM-dd_HH-mm-ss>.zip.
            // The time uses hyphens, and SanitizeFileName replaces any other invalid character in
            // the program or folder name.
            string zipName = $"{profile.Browser}_{profile.Name}_Backup_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip";
            string zipPath = Path.Combine(targetBox.Text, SanitizeFileName(zipName));

            // Created on the UI thread, so every callback runs there. The bar maximum is at least
            // 1 and the value is clamped into range. Example: Current 37 of Total 150 gives 24.67,
            // which rounds to 25 %.
            var progressReporter = new Progress<BackupProgressInfo>(info =>
            {
                int max = Math.Max(1, info.Total);
                if (progress.Maximum != max)
                    progress.Maximum = max;
                progress.Value = Math.Min(Math.Max(0, info.Current), progress.Maximum);

                if (info.Total > 0)
                {
                    int percent = (int)Math.Round(info.Current * 100.0 / info.Total);
                    actionHint.Text = $"Backup läuft: {info.Current} von {info.Total} Dateien gesichert ({percent} %).";
                    if (!string.IsNullOrWhiteSpace(info.CurrentFile))
                        actionFooter.Text = "Aktuelle Datei: " + TruncateMiddle(info.CurrentFile, 86);
                }

                if (!string.IsNullOrWhiteSpace(info.LogMessage))
                    Log(info.LogMessage);
            });

            // Only the file work runs in the task; all UI changes arrive through the reporter
            // callbacks.
            await Task.Run(() => CreateBackup(profile, zipPath, progressReporter));
            progress.Value = progress.Maximum;
            actionHint.Text = "Backup abgeschlossen.";
            actionFooter.Text = "Die ZIP Datei wurde erfolgreich erstellt.";
            Log($"Backup erstellt: {zipPath}");
            // The done dialog gets the archive path. Its return exits through finally, which
            // leaves the success text in place.
            using var doneDialog = new WelvinexBackupDoneDialog(zipPath);
            doneDialog.ShowDialog(this);
            return;
        }
        catch (Exception ex)
        {
            Log($"Fehler: {ex.Message}");
            MessageBox.Show(this, ex.Message, WelvinexLang.T("Fehler beim Backup"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            actionHint.Text = "Backup wurde abgebrochen.";
            actionFooter.Text = ex.Message;
        }
        finally
        {
            SetUiBusy(false);
            // Keeps the final success or abort text visible; any other text is replaced by the
            // hints saved before the run.
            if (actionHint.Text != "Backup abgeschlossen." && actionHint.Text != "Backup wurde abgebrochen.")
            {
                actionHint.Text = oldHint;
                actionFooter.Text = oldFooter;
            }
        }
    }

    /// <summary>
    /// Enters restore mode for one category and shows that category's profile grid, whose list then
    /// provides the restore target.
    /// </summary>
    private void SelectRestoreTab(bool email)
    {
        restoreMode = true;
        restoreEmailTabActive = email;
        ApplyProfileCategory(email);
        UpdateActionTexts();
    }

    /// <summary>
    /// Picks the restore path box of the active restore category; ChooseRestoreZip writes to it and
    /// StartRestore reads from it.
    /// </summary>
    private TextBox ActiveRestoreZipBox() => restoreEmailTabActive ? emailRestoreZipBox : internetRestoreZipBox;

    /// <summary>
    /// Lets the user pick one existing file, starting in the backup target folder if it exists.
    /// Cancelling leaves the box unchanged.
    /// </summary>
    private void ChooseRestoreZip()
    {
        using var dialog = new OpenFileDialog
        {
            Title = WelvinexLang.T("WELVINEX Backup ZIP auswählen"),
            Filter = "ZIP Archive (*.zip)|*.zip|Alle Dateien (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false
        };
        if (Directory.Exists(targetBox.Text)) dialog.InitialDirectory = targetBox.Text;
        if (dialog.ShowDialog(this) == DialogResult.OK)
            ActiveRestoreZipBox().Text = dialog.FileName;
    }

    /// <summary>
    /// Restores an archive into the selected profile folder. It checks the selection, the file and
    /// the running programs, inspects and validates the archive, asks for confirmation, then writes
    /// a full safety archive of the target before extracting. Every check that fails returns before
    /// anything is written.
    /// </summary>
    private async void StartRestore()
    {
        object? selectedItem = restoreEmailTabActive ? emailProfileList.SelectedItem : profileList.SelectedItem;
        if (selectedItem is not BrowserProfile profile)
        {
            MessageBox.Show(this, WelvinexLang.T("Bitte ein Zielprofil auswählen."), WelvinexLang.T("Kein Zielprofil"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        string zipPath = ActiveRestoreZipBox().Text.Trim();
        if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
        {
            MessageBox.Show(this, WelvinexLang.T("Bitte zuerst ein WELVINEX Backup ZIP auswählen."), WelvinexLang.T("Kein ZIP Archiv"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Unlike backup, a running program blocks the restore outright, with no option to
        // continue.
        if (ProfileApplicationIsRunning(profile))
        {
            MessageBox.Show(this, WelvinexLang.Current == "EN" ? profile.Browser + " is still running. Please close it before restore." : profile.Browser + " läuft noch. Bitte das Programm vor dem Restore schließen.",
                WelvinexLang.T("Programm läuft"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Inspection reads only the archive. Validation compares it against the chosen category
        // and target. Either one throwing ends the run with a warning before the confirmation
        // dialog.
        RestoreZipInspection info;
        try
        {
            info = InspectRestoreZip(zipPath);
            ValidateRestoreSelection(info, profile, restoreEmailTabActive);
        }
        catch (Exception ex)
        {
            Log("Restore Vorprüfung fehlgeschlagen: " + ex.Message);
            MessageBox.Show(this, ex.Message, WelvinexLang.T("Restore Vorprüfung"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The safety archive goes to the backup target folder if that exists. Otherwise it goes
        // next to the chosen ZIP, and the application folder is the last fallback.
        string zipDir = string.IsNullOrWhiteSpace(targetBox.Text) || !Directory.Exists(targetBox.Text)
            ? Path.GetDirectoryName(zipPath) ?? AppContext.BaseDirectory
            : targetBox.Text;
        string safetyBackupPath = Path.Combine(zipDir, SanitizeFileName($"Restore_PreBackup_{profile.Browser}_{profile.Name}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip"));

        // Returning on a missing confirmation happens before SetUiBusy, so nothing needs
        // resetting.
        using (var confirmDialog = new WelvinexRestoreConfirmDialog(info, profile, safetyBackupPath))
        {
            confirmDialog.ShowDialog(this);
            if (!confirmDialog.Confirmed)
                return;
        }

        SetUiBusy(true);
        string oldHint = restoreActionHint.Text;
        string oldFooter = restoreHint.Text;
        try
        {
            restoreProgress.Style = ProgressBarStyle.Blocks;
            restoreProgress.Minimum = 0;
            restoreProgress.Value = 0;
            // Seeded from the inspected file count. RestoreBackup applies the same entry filter,
            // so its first report sets the same maximum.
            restoreProgress.Maximum = Math.Max(1, info.FileCount);
            restoreActionHint.Text = "Restore wird vorbereitet. Sicherheitsbackup wird erstellt ...";
            restoreHint.Text = "Bitte warten. Große Thunderbird Profile können mehrere Minuten benötigen.";
            Log($"Restore Vorprüfung OK: {info.BackupType} - {info.ProfileProgram} - {info.FileCount} Datei(en)");
            Log("Restore vorbereitet: " + profile.Browser + " - " + profile.Name);

            var progressReporter = new Progress<BackupProgressInfo>(info =>
            {
                int max = Math.Max(1, info.Total);
                if (restoreProgress.Maximum != max)
                    restoreProgress.Maximum = max;
                restoreProgress.Value = Math.Min(Math.Max(0, info.Current), restoreProgress.Maximum);

                if (info.Total > 0)
                {
                    int percent = (int)Math.Round(info.Current * 100.0 / info.Total);
                    restoreActionHint.Text = $"Restore läuft: {info.Current} von {info.Total} Dateien verarbeitet ({percent} %).";
                    if (!string.IsNullOrWhiteSpace(info.CurrentFile))
                        restoreHint.Text = "Aktuelle Datei: " + TruncateMiddle(info.CurrentFile, 86);
                }

                if (!string.IsNullOrWhiteSpace(info.LogMessage))
                    Log(info.LogMessage);
            });

            // Runs the safety backup and the restore in one worker task. The restore starts only
            // after the safety archive exists, is non-empty and holds at least one profile file,
            // so a failed safety backup leaves the target untouched.
            RestoreResult restoreResult = await Task.Run(() =>
            {
                int safetyFileCount = CreateFullProfileSafetyBackup(profile, safetyBackupPath);
                if (!File.Exists(safetyBackupPath) || new FileInfo(safetyBackupPath).Length == 0)
                    throw new InvalidOperationException("Das Sicherheitsbackup konnte nicht erstellt werden. Der Restore wurde nicht gestartet.");
                if (safetyFileCount <= 0)
                    throw new InvalidOperationException("Das Sicherheitsbackup enthält keine Profildateien. Der Restore wurde nicht gestartet.");

                RestoreResult result = RestoreBackup(profile, zipPath, progressReporter);
                if (result.RestoredFiles <= 0)
                    throw new InvalidOperationException("Aus dem ZIP Archiv wurde keine Datei wiederhergestellt. Bitte das Backup prüfen.");
                // An entry whose relative path is blank is passed over by RestoreBackup and makes
                // RestoredFiles fall short of ExpectedFiles, which ends up here.
                if (result.RestoredFiles != result.ExpectedFiles)
                    throw new InvalidOperationException($"Restore unvollständig: {result.RestoredFiles} von {result.ExpectedFiles} Dateien wurden verarbeitet.");

                return result;
            });
            restoreProgress.Value = restoreProgress.Maximum;
            restoreActionHint.Text = "Restore abgeschlossen.";
            restoreHint.Text = $"Das Zielprofil wurde aus dem ZIP Archiv wiederhergestellt. {restoreResult.RestoredFiles} Datei(en) wurden verarbeitet.";
            Log("Restore abgeschlossen: " + profile.Browser + " - " + profile.Name);
            Log("Wiederhergestellte Dateien: " + restoreResult.RestoredFiles);
            Log("Sicherheitsbackup erstellt: " + safetyBackupPath);
            // The done dialog shows the target profile text and the safety archive path, so the
            // user knows where the pre-restore state is kept.
            using (var doneDialog = new WelvinexRestoreDoneDialog(profile.ToString(), safetyBackupPath))
                doneDialog.ShowDialog(this);
        }
        catch (Exception ex)
        {
            Log("Restore Fehler: " + ex.Message);
            MessageBox.Show(this, ex.Message, WelvinexLang.T("Fehler beim Restore"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            restoreActionHint.Text = "Restore wurde abgebrochen.";
            // The footer mentions the safety archive only when that file exists at the time of the
            // failure.
            restoreHint.Text = ex.Message + (File.Exists(safetyBackupPath) ? " Das Sicherheitsbackup liegt im Zielordner." : " Es wurde nicht in das Zielprofil geschrieben, wenn das Sicherheitsbackup fehlgeschlagen ist.");
        }
        finally
        {
            SetUiBusy(false);
            if (restoreActionHint.Text != "Restore abgeschlossen." && restoreActionHint.Text != "Restore wurde abgebrochen.")
            {
                restoreActionHint.Text = oldHint;
                restoreHint.Text = oldFooter;
            }
        }
    }

    /// <summary>
    /// Disables the action, browse, refresh and tab buttons while a run is active and enables them
    /// again afterwards. Only the controls listed here change.
    /// </summary>
    private void SetUiBusy(bool busy)
    {
        backupButton.Enabled = !busy;
        restoreButton.Enabled = !busy;
        browseButton.Enabled = !busy;
        internetRestoreBrowseButton.Enabled = !busy;
        emailRestoreBrowseButton.Enabled = !busy;
        refreshButton.Enabled = !busy;
        internetTabButton.Enabled = !busy;
        emailTabButton.Enabled = !busy;
        restoreInternetTabButton.Enabled = !busy;
        restoreEmailTabButton.Enabled = !busy;
    }

    /// <summary>
    /// Zips every file of the profile, minus those ShouldSkip rejects (regardless of the
    /// exclude-cache box), into a new archive at zipPath. Locked or access-denied files are counted
    /// as skipped. Returns the number of files added, which StartRestore requires to be above zero.
    /// </summary>
    private static int CreateFullProfileSafetyBackup(BrowserProfile profile, string zipPath)
    {
        // An archive already at this path is deleted first, because ZipArchiveMode.Create needs a
        // new file.
        if (File.Exists(zipPath)) File.Delete(zipPath);
        Directory.CreateDirectory(Path.GetDirectoryName(zipPath) ?? AppContext.BaseDirectory);

        using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create, System.Text.Encoding.UTF8);
        var files = Directory.GetFiles(profile.Path, "*", SearchOption.AllDirectories)
            .Where(file => !ShouldSkip(file))
            .ToList();
        int added = 0;
        int skipped = 0;
        foreach (var file in files)
        {
            // Example: profile folder D:\p and file D:\p\sub\a.db give "sub/a.db" and the entry
            // "profile/sub/a.db", the layout RestoreBackup expects.
            string rel = Path.GetRelativePath(profile.Path, file).Replace('\\', '/');
            string entryName = "profile/" + rel;
            try
            {
                archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
                added++;
            }
            catch (IOException)
            {
                skipped++;
            }
            catch (UnauthorizedAccessException)
            {
                skipped++;
            }
        }

        // The info file is written after all file entries. Its Typ line contains
        // "Sicherheitsbackup", which ValidateRestoreSelection accepts for either category, so this
        // archive can itself be restored later.
        var entry = archive.CreateEntry("backup_info.txt");
        using var writer = new StreamWriter(entry.Open(), System.Text.Encoding.UTF8);
        writer.Write(
$"Programm: WELVINEX Backup\nTyp: Sicherheitsbackup vor Restore\nProfilprogramm: {profile.Browser}\nProfil: {profile.Name}\nPfad: {profile.Path}\nDatum: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nGesicherte Dateien: {added}\nÜbersprungene Dateien: {skipped}\n");
        return added;
    }

    /// <summary>
    /// Extracts every file entry under "profile/" into the profile folder, overwriting existing
    /// files. Files in the target that the archive lacks are left in place. Reports a total first,
    /// then one step per extracted file, and returns both counts for StartRestore to compare.
    /// </summary>
    private static RestoreResult RestoreBackup(BrowserProfile profile, string zipPath, IProgress<BackupProgressInfo> progressReporter)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        // Directory entries have an empty Name, and the prefix test is case-insensitive, so
        // "Profile/x" also counts.
        var entries = archive.Entries
            .Where(e => !string.IsNullOrEmpty(e.Name)) // Ordner werden über Dateien erzeugt
            .Where(e => e.FullName.StartsWith("profile/", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // An archive without profile files throws before anything is written.
        if (entries.Count == 0)
            throw new InvalidOperationException("Das ZIP Archiv enthält keinen Ordner 'profile'. Es sieht nicht wie ein WELVINEX Backup Archiv aus.");

        progressReporter.Report(new BackupProgressInfo { Current = 0, Total = entries.Count, LogMessage = $"{entries.Count} Datei(en) werden wiederhergestellt." });

        int index = 0;
        foreach (var entry in entries)
        {
            // Strips the 8-character "profile/" prefix and turns the zip separators into the
            // platform separator. Example: "profile/sub/a.db" becomes "sub\a.db" on Windows.
            string rel = entry.FullName.Substring("profile/".Length).Replace('/', Path.DirectorySeparatorChar);
            if (string.IsNullOrWhiteSpace(rel)) continue;

            string target = Path.GetFullPath(Path.Combine(profile.Path, rel));
            string root = Path.GetFullPath(profile.Path);
            // The trailing separator keeps a sibling folder from passing the prefix test. Example:
            // root D:\p becomes D:\p\, so D:\p2\x is rejected.
            if (!root.EndsWith(Path.DirectorySeparatorChar)) root += Path.DirectorySeparatorChar;
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Unsicherer Pfad im ZIP Archiv: " + rel);

            // Parent folders are created from each file's path, since directory entries were
            // filtered out.
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, true);
            index++;
            progressReporter.Report(new BackupProgressInfo { Current = index, Total = entries.Count, CurrentFile = rel });
        }

        return new RestoreResult
        {
            RestoredFiles = index,
            ExpectedFiles = entries.Count
        };
    }

    /// <summary>
    /// Reads the archive without extracting. It counts the profile file entries, checks each
    /// relative path against a temporary root using only path arithmetic, and parses
    /// backup_info.txt into a case-insensitive key map. Missing keys become "Unbekannt".
    /// </summary>
    private static RestoreZipInspection InspectRestoreZip(string zipPath)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        var profileEntries = archive.Entries
            .Where(e => !string.IsNullOrEmpty(e.Name))
            .Where(e => e.FullName.StartsWith("profile/", StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (profileEntries.Count == 0)
            throw new InvalidOperationException("Das ZIP Archiv enthält keinen Profilordner. Bitte ein WELVINEX Backup ZIP auswählen.");

        foreach (var entry in profileEntries)
        {
            string rel = entry.FullName.Substring("profile/".Length).Replace('/', Path.DirectorySeparatorChar);
            // Blank relative paths are rejected here, so an archive that passes inspection has no
            // entry that RestoreBackup would pass over.
            if (string.IsNullOrWhiteSpace(rel))
                throw new InvalidOperationException("Das ZIP Archiv enthält einen ungültigen Profilpfad.");

            // The check root is only combined and resolved as a path; nothing is created under it.
            string checkRoot = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "WELVINEX_Restore_Path_Check"));
            if (!checkRoot.EndsWith(Path.DirectorySeparatorChar)) checkRoot += Path.DirectorySeparatorChar;
            // The same containment rule as in RestoreBackup, applied to a neutral root, so unsafe
            // paths are rejected before the target profile is known.
            if (!Path.GetFullPath(Path.Combine(checkRoot, rel)).StartsWith(checkRoot, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Das ZIP Archiv enthält einen unsicheren Pfad: " + rel);
        }

        var infoEntry = archive.GetEntry("backup_info.txt");
        var info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (infoEntry is not null)
        {
            using var reader = new StreamReader(infoEntry.Open(), System.Text.Encoding.UTF8);
            // Carriage returns are removed first, so files with either line-ending style split
            // into the same lines.
            foreach (string line in reader.ReadToEnd().Replace("\r", "").Split('\n'))
            {
                int colon = line.IndexOf(':');
                // Lines without a colon, or starting with one, are ignored. Only the first colon
                // splits, so "Pfad: D:\p" gives key "Pfad" and value "D:\p".
                if (colon <= 0) continue;
                string key = line[..colon].Trim();
                string value = line[(colon + 1)..].Trim();
                // The first occurrence of a key wins; later duplicates are ignored.
                if (!info.ContainsKey(key)) info.Add(key, value);
            }
        }

        return new RestoreZipInspection
        {
            ZipPath = zipPath,
            BackupType = info.TryGetValue("Typ", out var type) ? type : "Unbekannt",
            ProfileProgram = info.TryGetValue("Profilprogramm", out var program) ? program : "Unbekannt",
            ProfileName = info.TryGetValue("Profil", out var name) ? name : "Unbekannt",
            BackupDate = info.TryGetValue("Datum", out var date) ? date : "Unbekannt",
            FileCount = profileEntries.Count,
            TotalBytes = profileEntries.Sum(e => e.Length),
            HasBackupInfo = infoEntry is not null
        };
    }

    /// <summary>
    /// Applies the restore rules in order, each throwing with its own message. The info file must
    /// be present and the archive must hold files. The type must contain "Sicherheitsbackup" or
    /// equal the active category name. The source program must be in the allowed set for that
    /// category. The target must belong to the same category.
    /// </summary>
    private static void ValidateRestoreSelection(RestoreZipInspection info, BrowserProfile targetProfile, bool restoreEmail)
    {
        if (!info.HasBackupInfo)
            throw new InvalidOperationException("Das ZIP Archiv enthält keine backup_info.txt. Aus Sicherheitsgründen wird der Restore abgebrochen.");
        if (info.FileCount <= 0)
            throw new InvalidOperationException("Das ZIP Archiv enthält keine wiederherstellbaren Profildateien.");

        string categoryName = restoreEmail ? "E-Mail" : "Internet";
        bool isSafetyBackup = info.BackupType.Contains("Sicherheitsbackup", StringComparison.OrdinalIgnoreCase);
        // A regular backup's Typ line holds its category, so a browser archive fails under the
        // mail tab and the reverse.
        if (!isSafetyBackup && !info.BackupType.Equals(categoryName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Das Backup ist vom Typ '{info.BackupType}'. Für diesen Restore Bereich wird aber '{categoryName}' erwartet.");

        string[] allowedMail = { "Thunderbird", "Betterbird" };
        string[] allowedInternet = { "Firefox", "LibreWolf", "LibreFox" };
        // Program names are compared case-insensitively against the two mail names or the three
        // browser names, depending on the restore tab.
        if (!(restoreEmail ? allowedMail : allowedInternet).Contains(info.ProfileProgram, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Das Backup stammt von '{info.ProfileProgram}'. Das passt nicht zum gewählten Restore Bereich '{categoryName}'.");

        if (!targetProfile.Category.Equals(categoryName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Das gewählte Zielprofil gehört zu '{targetProfile.Category}'. Erwartet wird '{categoryName}'.");

        // Passes when the target program equals the source program or is any allowed program of
        // the category, so restoring between programs of the same category is accepted.
        if (!targetProfile.Browser.Equals(info.ProfileProgram, StringComparison.OrdinalIgnoreCase)
            && !((restoreEmail ? allowedMail : allowedInternet).Contains(targetProfile.Browser, StringComparer.OrdinalIgnoreCase)))
            throw new InvalidOperationException("Das Backup passt nicht zum ausgewählten Zielprofil.");
    }

    /// <summary>
    /// Reports whether any process of the profile's category is running, whichever of its programs
    /// owns the target profile. Mail profiles check two names, browser profiles three.
    /// </summary>
    private static bool ProfileApplicationIsRunning(BrowserProfile profile)
    {
        var names = profile.Category == "E-Mail"
            ? new[] { "thunderbird", "betterbird" }
            : new[] { "firefox", "librewolf", "librefox" };
        return names.Any(name => Process.GetProcessesByName(name).Length > 0);
    }

    /// <summary>
    /// Writes the backup archive. The file list comes from BuildFileList and is deduplicated
    /// case-insensitively, reduced to files that still exist, and filtered by ShouldSkip when
    /// exclude cache is checked. Then each file is added under "profile/", and backup_info.txt
    /// comes last.
    /// </summary>
    private void CreateBackup(BrowserProfile profile, string zipPath, IProgress<BackupProgressInfo> progressReporter)
    {
        if (File.Exists(zipPath)) File.Delete(zipPath);

        // Reads the check box for the profile's category directly from the form.
        bool excludeCache = profile.Category == "E-Mail" ? cbMailExcludeCache.Checked : cbExcludeCache.Checked;
        var files = BuildFileList(profile)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(File.Exists)
            .Where(file => !excludeCache || !ShouldSkip(file))
            .ToList();
        // The first report carries the real total, replacing the placeholder maximum of 1 that
        // StartBackup set.
        progressReporter.Report(new BackupProgressInfo { Current = 0, Total = files.Count, LogMessage = $"{files.Count} Datei(en) werden gesichert." });

        using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create, System.Text.Encoding.UTF8);

        int index = 0;
        foreach (var file in files)
        {
            string rel = Path.GetRelativePath(profile.Path, file).Replace('\\', '/');
            string entryName = "profile/" + rel;
            try
            {
                // A file that is locked or denied is skipped with a log line instead of stopping
                // the backup.
                archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
            }
            catch (IOException)
            {
                progressReporter.Report(new BackupProgressInfo { Current = index, Total = files.Count, CurrentFile = rel, LogMessage = "Übersprungen wegen Dateisperre: " + rel });
            }
            catch (UnauthorizedAccessException)
            {
                progressReporter.Report(new BackupProgressInfo { Current = index, Total = files.Count, CurrentFile = rel, LogMessage = "Übersprungen wegen fehlender Rechte: " + rel });
            }

            // index advances for every file, added or skipped, so the bar reaches Total and the
            // "Gesicherte Dateien" line counts processed files.
            index++;
            progressReporter.Report(new BackupProgressInfo { Current = index, Total = files.Count, CurrentFile = rel });
        }

        // The Typ line holds the profile category. ValidateRestoreSelection later compares it with
        // the restore tab, and InspectRestoreZip reads it back as BackupType.
        var entry = archive.CreateEntry("backup_info.txt");
        using var writer = new StreamWriter(entry.Open(), System.Text.Encoding.UTF8);
        writer.Write(
$"Programm: WELVINEX Backup\nTyp: {profile.Category}\nProfilprogramm: {profile.Browser}\nProfil: {profile.Name}\nPfad: {profile.Path}\nDatum: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nComputer: {Environment.MachineName}\nBenutzer: {Environment.UserName}\nGesicherte Dateien: {index}\n");
    }

    /// <summary>
    /// Returns every file of the profile when full profile is checked. Otherwise it returns only
    /// the files and folders named for each checked item box. Names that are missing in the profile
    /// are skipped silently, so the list can be empty.
    /// </summary>
    private List<string> BuildFileList(BrowserProfile profile)
    {
        string root = profile.Path;
        bool mail = profile.Category == "E-Mail";

        bool full = mail ? cbMailFullProfile.Checked : cbFullProfile.Checked;
        if (full)
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).ToList();

        var files = new List<string>();

        // Both helpers resolve names relative to the profile root and append to the shared list.
        // AddDir takes every file below the folder, recursively.
        void AddFile(string name)
        {
            string path = Path.Combine(root, name);
            if (File.Exists(path)) files.Add(path);
        }

        void AddDir(string name)
        {
            string path = Path.Combine(root, name);
            if (Directory.Exists(path))
                files.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
        }

        if (!mail)
        {
            // Each checked box adds its fixed set of names. The same file can come from two boxes,
            // and CreateBackup's Distinct removes such duplicates.
            if (cbBookmarks.Checked) { AddFile("places.sqlite"); AddDir("bookmarkbackups"); }
            if (cbPasswords.Checked) { AddFile("logins.json"); AddFile("key4.db"); AddFile("key3.db"); }
            if (cbCookies.Checked) { AddFile("cookies.sqlite"); }
            if (cbExtensions.Checked) { AddDir("extensions"); AddFile("extensions.json"); AddFile("extension-preferences.json"); }
            if (cbSettings.Checked) { AddFile("prefs.js"); AddFile("user.js"); AddFile("handlers.json"); AddFile("search.json.mozlz4"); AddFile("permissions.sqlite"); }
            if (cbCertificates.Checked) { AddFile("cert9.db"); AddFile("cert8.db"); AddFile("pkcs11.txt"); }
            if (cbSessions.Checked) { AddDir("sessionstore-backups"); }
        }
        else
        {
            if (cbMailMessages.Checked) { AddDir("Mail"); AddDir("ImapMail"); AddFile("panacea.dat"); AddFile("folderTree.json"); }
            if (cbMailPasswords.Checked) { AddFile("logins.json"); AddFile("key4.db"); AddFile("key3.db"); }
            if (cbMailAddressBooks.Checked) { AddFile("abook.sqlite"); AddFile("history.sqlite"); AddFile("abook.mab"); AddFile("history.mab"); AddDir("calendar-data"); }
            if (cbMailExtensions.Checked) { AddDir("extensions"); AddFile("extensions.json"); AddFile("extension-preferences.json"); }
            if (cbMailSettings.Checked) { AddFile("prefs.js"); AddFile("user.js"); AddFile("handlers.json"); AddFile("permissions.sqlite"); AddFile("training.dat"); }
            if (cbMailCertificates.Checked) { AddFile("cert9.db"); AddFile("cert8.db"); AddFile("pkcs11.txt"); }
            if (cbMailCookies.Checked) { AddFile("cookies.sqlite"); }
        }

        return files;
    }

    /// <summary>
    /// Returns true for cache and crash data and for lock or temp files. A path matches when any
    /// segment equals a listed folder name, case-insensitively, so ".../cache2/entries/x" is
    /// skipped. Segments above the profile folder are checked as well.
    /// </summary>
    private static bool ShouldSkip(string file)
    {
        string[] parts = file.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        var skipDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "cache2", "startupCache", "jumpListCache", "shader-cache", "thumbnails",
            "OfflineCache", "Cache", "minidumps", "crashes"
        };
        if (parts.Any(p => skipDirs.Contains(p))) return true;
        string name = Path.GetFileName(file);
        return name.Equals("parent.lock", StringComparison.OrdinalIgnoreCase)
            || name.Equals("lock", StringComparison.OrdinalIgnoreCase)
            || name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replaces each character that is invalid in a file name with '_', so "a:b" becomes "a_b".
    /// Only suitable for a single name, since path separators are replaced too.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name;
    }

    /// <summary>
    /// Shortens text to maxLength by keeping its head and tail around "...". Example: 86 gives a
    /// 41-character head and a 42-character tail, 41 + 3 + 42 = 86. Text that already fits, and
    /// empty or null text, is returned unchanged. Below 10 characters only the head is kept.
    /// </summary>
    private static string TruncateMiddle(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text;
        if (maxLength < 10)
            return text.Substring(0, Math.Min(text.Length, maxLength));

        int sideLength = (maxLength - 3) / 2;
        int rightLength = maxLength - 3 - sideLength;
        return text[..sideLength] + "..." + text[^rightLength..];
    }
    /// <summary>
    /// Appends one line prefixed with the local time as HH:mm:ss. It is called from UI-thread
    /// handlers and from Progress callbacks, which also run on the UI thread.
    /// </summary>
    private void Log(string text)
    {
        logBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {text}{Environment.NewLine}");
    }
}
