/*
 * Fills the column header with a vertical gradient made from BackGroundColor, then lets the base
 * cell draw the text, sort glyph and borders over it without repainting its own background.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A column header drawn raised: BackGroundColor shaded from lighter at the top to darker at
    /// the bottom, with the header's text and sort glyph over it.
    /// </summary>
    public class Simple3DHeader : DataGridViewColumnHeaderCell
    {
        public Color BackGroundColor { get; set; } = SystemColors.Control;

        public override object Clone()
        {
            // base.Clone does not carry BackGroundColor, so it is copied by hand and a cloned
            // header keeps the same shading.
            Simple3DHeader copy = (Simple3DHeader)base.Clone();
            copy.BackGroundColor = BackGroundColor;
            return copy;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // A zero-width or zero-height cell is skipped, since LinearGradientBrush rejects an
            // empty rectangle.
            if ((paintParts & DataGridViewPaintParts.Background) != 0 && cellBounds.Width > 0 && cellBounds.Height > 0)
            {
                // The top is lightened by half while the bottom is darkened only slightly, which
                // gives the raised look.
                Color top = ControlPaint.Light(BackGroundColor, 0.5f);
                Color bottom = ControlPaint.Dark(BackGroundColor, 0.1f);
                using (LinearGradientBrush brush = new LinearGradientBrush(cellBounds, top, bottom, LinearGradientMode.Vertical))
                {
                    graphics.FillRectangle(brush, cellBounds);
                }
                // Clearing both background flags keeps base.Paint from painting over the gradient.
                paintParts &= ~(DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground);
            }
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }
}
