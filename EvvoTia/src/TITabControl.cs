/*
 * Switches the tab control to owner drawing so that OnDrawItem paints every tab itself: the
 * selected tab gets SelectedTabColor behind SelectedTabFontColor text, and every other tab gets
 * the control's BackColor and ForeColor, with the page's text centred in the tab.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// A tab control that paints its selected tab in its own colours.
    /// </summary>
    public class TITabControl : TabControl
    {
        public TITabControl()
        {
            // Without owner drawing, OnDrawItem is not raised and the two colour properties have
            // no effect.
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        public Color SelectedTabColor { get; set; } = SystemColors.Highlight;

        public Color SelectedTabFontColor { get; set; } = SystemColors.HighlightText;

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count)
            {
                return;
            }
            bool selected = e.Index == SelectedIndex;
            using (Brush back = new SolidBrush(selected ? SelectedTabColor : BackColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, e.Bounds,
                selected ? SelectedTabFontColor : ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
