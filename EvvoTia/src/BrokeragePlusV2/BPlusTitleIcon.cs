/*
 * Draws a bold "B" with a small plus to its upper right on a transparent square bitmap. For and
 * MenuImage pass Draw to LinkGlyphIcon as a callback, so the same shape serves as the link-channel
 * icon and as a menu image in the current theme's ink. Draw lays everything out on a 16-unit grid
 * scaled to the requested size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// B+ v2 identification icon.
    /// </summary>
    public static class BPlusTitleIcon
    {
        public static Icon For(string linkChannel)
        {
            return LinkGlyphIcon.For(
                "bplus",
                (ink, size) => Draw(ink, size),
                linkChannel,
                true);
        }

        /// <summary>
        /// Ink uses the global <see cref="LinkGlyphIcon.Ink"/> of the current
        /// theme, with no source colour.
        /// </summary>
        public static Bitmap MenuImage(int size = 32)
        {
            return LinkGlyphIcon.Compose(LinkGlyphIcon.Ink(
                ModernThemeService.Current), null, (ink, s) => Draw(ink, s), size);
        }

        public static Bitmap Draw(Color color, int size)
        {
            var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var ink = new SolidBrush(color))
            {
                graphics.Clear(Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                // One grid unit; at size 32, u is 2, so the "B" box below spans x 2 to 21 and y 5
                // to 29.
                float u = size / 16f;

                // If the family is missing, a generic sans serif still
                // draws the "B".
                using (GraphicsPath path = new GraphicsPath())
                using (var family = SafeFamily())
                {
                    // The 100 size only sets the raw outline; the matrix below fits its measured
                    // bounds to the target, so the final size does not depend on it.
                    path.AddString("B", family, (int)FontStyle.Bold, 100f, PointF.Empty, StringFormat.GenericTypographic);
                    var raw = path.GetBounds();
                    var target = new RectangleF(1f * u, 2.5f * u, 9.5f * u, 12f * u);
                    using (var mapping = new Matrix())
                    {
                        // Matrix calls prepend by default, so they apply in reverse: move the raw
                        // bounds to the origin, scale width and height separately, then move into
                        // the target.
                        mapping.Translate(target.Left, target.Top);
                        mapping.Scale(target.Width / raw.Width, target.Height / raw.Height);
                        mapping.Translate(-raw.Left, -raw.Top);
                        path.Transform(mapping);
                    }
                    graphics.FillPath(ink, path);
                }

                // At size 32 the plus is centred at (26, 9), with 10-pixel bars 3.2 pixels thick.
                float cx = 13f * u, cy = 4.5f * u, arm = 2.5f * u, thickness = 1.6f * u;
                using (var path = LinkGlyphIcon.Rounded(new RectangleF(cx - arm, cy - thickness / 2f, arm * 2f, thickness), thickness / 2f))
                    graphics.FillPath(ink, path);
                using (var path = LinkGlyphIcon.Rounded(new RectangleF(cx - thickness / 2f, cy - arm, thickness, arm * 2f), thickness / 2f))
                    graphics.FillPath(ink, path);
            }
            // The caller owns the returned bitmap and must dispose it.
            return bitmap;
        }

        static FontFamily SafeFamily()
        {
            // The FontFamily constructor throws when the font is not installed.
            try { return new FontFamily("Segoe UI"); }
            catch (Exception) { return new FontFamily(GenericFontFamilies.SansSerif); }
        }
    }
}
