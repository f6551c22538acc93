namespace FirefoxLibreBackup;

/// <summary>
/// The program's colours: a dark green theme with gold accents. Text, Muted, Gold and PaleGold are
/// read on Background, Header and Card; DarkText is read on Cream and on Gold.
/// </summary>
public static class WelvinexTheme
{
    public static readonly Color Background = Color.FromArgb(16, 36, 16);
    public static readonly Color Header = Color.FromArgb(8, 22, 8);
    public static readonly Color Card = Color.FromArgb(24, 50, 24);
    public static readonly Color Gold = Color.FromArgb(212, 175, 55);
    public static readonly Color PaleGold = Color.FromArgb(240, 222, 160);
    public static readonly Color Text = Color.FromArgb(236, 232, 214);
    public static readonly Color Muted = Color.FromArgb(168, 176, 150);
    public static readonly Color Cream = Color.FromArgb(250, 246, 232);
    public static readonly Color DarkText = Color.FromArgb(20, 28, 20);
}
