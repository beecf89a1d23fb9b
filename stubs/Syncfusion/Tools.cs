// Stand-in for Syncfusion's tab control and status strip button (the product is not served here):
// only the members this suite calls, on plain Windows Forms controls.
using System.ComponentModel;

namespace Syncfusion.Windows.Forms.Tools;

public class TabControlAdv : TabControl, ISupportInitialize
{
    public Size BeforeTouchSize { get; set; }

    public bool FocusOnTabClick { get; set; } = true;

    public string ThemeName { get; set; } = string.Empty;

    public bool ThemesEnabled { get; set; }

    public TabThemeStyle ThemeStyle { get; } = new();

    public void BeginInit()
    {
    }

    public void EndInit()
    {
    }

    public class TabThemeStyle
    {
        public Color BorderColor { get; set; }

        public Color BorderFillColor { get; set; }

        public Color DisabledBackColor { get; set; }

        public ButtonStyle PrimitiveButtonStyle { get; } = new();
    }

    public class ButtonStyle
    {
        public Image? DisabledNextPageImage { get; set; }
    }
}

public class TabPageAdv : TabPage
{
    public Image? Image { get; set; }

    public Size ImageSize { get; set; }

    public bool ShowCloseButton { get; set; }

    public bool ThemesEnabled { get; set; }
}

public class StatusStripButton : ToolStripButton
{
}
