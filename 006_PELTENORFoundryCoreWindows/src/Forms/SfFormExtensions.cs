/*
 * Gives an SfForm a fixed teal look: the title bar and 3-pixel border share one colour, a lighter
 * tint marks the border without focus, and the form opens centred on its parent.
 */
using Syncfusion.WinForms.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace PELTENOR.Foundry.Core.Windows.Forms;

public static class SfFormExtensions
{
    public static void SetFormRuntimeStyle(this SfForm form)
    {
        // 青绿边
        form.Style.TitleBar.BackColor = Color.FromArgb(84, 196, 196);

        form.Style.Border.Color = Color.FromArgb(84, 196, 196);
        form.Style.Border.Width = 3;

        // 未获得焦点时
        form.Style.InactiveBorder.Width = 3;
        form.Style.InactiveBorder.Color = Color.FromArgb(179, 229, 229);

        form.StartPosition = FormStartPosition.CenterParent;
    }
}
