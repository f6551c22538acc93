using System.IO.Compression;
using System.Reflection;
using System.Runtime.ExceptionServices;
using FirefoxLibreBackup;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FirefoxLibreBackup.Tests;

/// <summary>
/// Runs each test with a fresh temporary home: ApplicationData and LocalApplicationData point into
/// it (Mono reads XDG_CONFIG_HOME and XDG_DATA_HOME on each call), and MainForm is built as the
/// program builds it. Its private parts are reached by name.
/// </summary>
public abstract class FormTestBase : IDisposable
{
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "welvinex-test-" + Guid.NewGuid().ToString("N"));
    private readonly List<Form> forms = new();

    protected FormTestBase()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
        Directory.CreateDirectory(Path.Combine(Home, "out"));
    }

    /// <summary>
    /// Makes a profile folder under ApplicationData ("config") or LocalApplicationData ("data"), each
    /// file holding its own name.
    /// </summary>
    protected string Profile(string root, string folder, params string[] files)
    {
        string path = Path.Combine(Home, root, folder);
        Directory.CreateDirectory(path);
        foreach (string file in files)
        {
            string full = Path.Combine(path, file);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, file);
        }
        return path;
    }

    protected string Out(string name) => Path.Combine(Home, "out", name);

    protected MainForm NewForm()
    {
        var form = new MainForm();
        forms.Add(form);
        form.Show();
        return form;
    }

    protected static T Field<T>(MainForm form, string name) =>
        (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

    protected static BrowserProfile Listed(MainForm form, string list, string shown) =>
        Field<ListBox>(form, list).Items.Cast<BrowserProfile>().Single(p => p.ToString() == shown);

    /// <summary>
    /// Calls a private method of MainForm; static ones take a null form. An exception that the
    /// method throws comes out as it is.
    /// </summary>
    protected static object? Call(MainForm? form, string name, params object[] args)
    {
        try
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!.Invoke(form, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
            throw;
        }
    }

    protected static void Backup(MainForm form, BrowserProfile profile, string zipPath) =>
        Call(form, "CreateBackup", profile, zipPath, new Progress<BackupProgressInfo>());

    protected static string[] Entries(string zipPath)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        return archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
    }

    protected static string ReadEntry(string zipPath, string entry)
    {
        using var archive = ZipFile.OpenRead(zipPath);
        using var reader = new StreamReader(archive.GetEntry(entry)!.Open());
        return reader.ReadToEnd();
    }

    protected static IEnumerable<Control> Tree(Control control) =>
        new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Tree));

    protected static void Click(Control root, string text) =>
        Tree(root).OfType<Button>().First(b => b.Text == text).PerformClick();

    public void Dispose()
    {
        foreach (var form in forms)
            form.Dispose();
        WelvinexLang.Set("DE");
        Directory.Delete(Home, true);
    }
}
