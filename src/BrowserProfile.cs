namespace FirefoxLibreBackup;

/// <summary>
/// One profile folder found under a program's profile root. Category is "Internet" or "E-Mail".
/// </summary>
public sealed class BrowserProfile
{
    public string Category { get; set; } = string.Empty;
    public string Browser { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// What the profile lists show, written like the log lines: "Firefox - abc.default".
    /// </summary>
    public override string ToString() => $"{Browser} - {Name}";
}
