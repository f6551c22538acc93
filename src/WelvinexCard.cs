namespace FirefoxLibreBackup;

/// <summary>
/// The panel that every card and dialog body is made of: Card background inside a thin gold border.
/// </summary>
public class WelvinexCard : Panel
{
    public WelvinexCard()
    {
        BackColor = WelvinexTheme.Card;
        Padding = new Padding(14, 10, 14, 12);
        // The border follows every size change.
        ResizeRedraw = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(WelvinexTheme.Gold);
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }
}
