// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>The shaded rectangle that shows, while a window is dragged, where it would go if dropped.</summary>
    internal class VS2015DockOutline : DockOutlineBase
    {
        private readonly DragForm _form = new DragForm { BackColor = SystemColors.Highlight, Opacity = 0.5 };

        protected override void OnShow()
        {
            Rectangle bounds = TargetBounds();
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                _form.Hide();
                return;
            }
            _form.Bounds = bounds;
            if (!_form.Visible)
            {
                _form.Show(false);
            }
        }

        protected override void OnClose()
        {
            _form.Close();
        }

        /// <summary>
        /// On screen: the float window's bounds when the window would float; otherwise the part of
        /// the pane or panel that it would take (half a pane, a quarter of the panel, or all of it).
        /// </summary>
        private Rectangle TargetBounds()
        {
            if (DockTo == null)
            {
                return FloatWindowBounds;
            }
            Rectangle area = DockTo.RectangleToScreen(DockTo.ClientRectangle);
            int fraction = DockTo is DockPane ? 2 : 4;
            switch (Dock)
            {
                case DockStyle.Left:
                    return new Rectangle(area.Left, area.Top, area.Width / fraction, area.Height);
                case DockStyle.Right:
                    return new Rectangle(area.Right - area.Width / fraction, area.Top, area.Width / fraction, area.Height);
                case DockStyle.Top:
                    return new Rectangle(area.Left, area.Top, area.Width, area.Height / fraction);
                case DockStyle.Bottom:
                    return new Rectangle(area.Left, area.Bottom - area.Height / fraction, area.Width, area.Height / fraction);
                case DockStyle.Fill:
                    return area;
                default:
                    return Rectangle.Empty;
            }
        }
    }
}
