using System.Drawing.Text;

namespace FirefoxLibreBackup;

/// <summary>
/// The program's two fonts: Segoe UI for text, and Cinzel for titles and buttons. The Cinzel font
/// files are not shipped; they are used when they lie beside the program or in a Fonts folder next
/// to it and can be drawn bold, and a serif system font stands in otherwise.
/// </summary>
public static class AppFonts
{
    private static readonly PrivateFontCollection Collection = new();
    private static FontFamily? cinzel;

    public static void Load()
    {
        if (cinzel is not null)
            return;
        foreach (string folder in new[] { AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, "Fonts") })
        {
            if (!Directory.Exists(folder))
                continue;
            foreach (string file in Directory.GetFiles(folder, "Cinzel*.*").Where(f => f.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".otf", StringComparison.OrdinalIgnoreCase)))
                Collection.AddFontFile(file);
        }
        cinzel = Collection.Families.FirstOrDefault(DrawsBold);
    }

    /// <summary>
    /// Every Cinzel call asks for bold. A family without a bold face, or one that the graphics
    /// library cannot draw from a font file (as under Mono), is not used.
    /// </summary>
    private static bool DrawsBold(FontFamily family)
    {
        try
        {
            using var font = new Font(family, 10F, FontStyle.Bold);
            return font.Height > 0;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static Font Ui(float size) => new("Segoe UI", size);

    public static Font Cinzel(float size, FontStyle style) => new(cinzel ?? FontFamily.GenericSerif, size, style);
}
