// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): written against the package's public theme surface.

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>The small glyphs the theme draws itself.</summary>
    internal static class VS2015Glyphs
    {
        /// <summary>A cross in the middle of <paramref name="bounds"/>.</summary>
        public static void DrawClose(Graphics graphics, Rectangle bounds, Pen pen)
        {
            int inset = bounds.Width / 4;
            Rectangle cross = Rectangle.Inflate(bounds, -inset, -inset);
            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawLine(pen, cross.Left, cross.Top, cross.Right, cross.Bottom);
            graphics.DrawLine(pen, cross.Left, cross.Bottom, cross.Right, cross.Top);
            graphics.SmoothingMode = smoothing;
        }
    
        /// <summary>
        /// One drop target of the dock indicators: a framed square with an arrow towards
        /// <paramref name="dock"/> (a filled square for Fill), lit when the pointer is over it.
        /// </summary>
        public static void DrawDockTarget(Graphics graphics, Rectangle cell, DockStyle dock, bool lit, DockTargetPalette palette)
        {
            Rectangle button = Rectangle.Inflate(cell, -2, -2);
            using (SolidBrush background = new SolidBrush(lit ? palette.GlyphBackground : palette.ButtonBackground))
            using (Pen border = new Pen(palette.ButtonBorder))
            using (SolidBrush glyph = new SolidBrush(palette.GlyphArrow))
            {
                graphics.FillRectangle(background, button);
                graphics.DrawRectangle(border, button);
                Rectangle inner = Rectangle.Inflate(button, -button.Width / 4, -button.Height / 4);
                Point middle = new Point(inner.Left + inner.Width / 2, inner.Top + inner.Height / 2);
                switch (dock)
                {
                    case DockStyle.Left:
                        graphics.FillPolygon(glyph, new[] { new Point(inner.Left, middle.Y), new Point(inner.Right, inner.Top), new Point(inner.Right, inner.Bottom) });
                        break;
                    case DockStyle.Right:
                        graphics.FillPolygon(glyph, new[] { new Point(inner.Right, middle.Y), new Point(inner.Left, inner.Top), new Point(inner.Left, inner.Bottom) });
                        break;
                    case DockStyle.Top:
                        graphics.FillPolygon(glyph, new[] { new Point(middle.X, inner.Top), new Point(inner.Left, inner.Bottom), new Point(inner.Right, inner.Bottom) });
                        break;
                    case DockStyle.Bottom:
                        graphics.FillPolygon(glyph, new[] { new Point(middle.X, inner.Bottom), new Point(inner.Left, inner.Top), new Point(inner.Right, inner.Top) });
                        break;
                    default:
                        graphics.FillRectangle(glyph, inner);
                        break;
                }
            }
        }
    }
}
