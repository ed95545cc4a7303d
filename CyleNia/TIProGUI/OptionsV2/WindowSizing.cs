using System;
using System.Drawing;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// Sizes given at 96 dots an inch (how the layouts and settings keep them) and the pixels of
    /// this screen.
    /// </summary>
    public static class WindowSizing
    {
        private static double? _scale;

        /// <summary>The screen's dots an inch over 96 (1 at 96 DPI, 1.5 at 144).</summary>
        public static double ScreenScale()
        {
            if (!_scale.HasValue)
            {
                try
                {
                    using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        _scale = screen.DpiX / 96.0;
                    }
                }
                catch (Exception)
                {
                    _scale = 1.0;
                }
                if (_scale <= 0)
                {
                    _scale = 1.0;
                }
            }
            return _scale.Value;
        }

        public static int Pixels(int at96)
        {
            return (int)Math.Round(at96 * ScreenScale());
        }

        public static Size Pixels(Size at96)
        {
            return new Size(Pixels(at96.Width), Pixels(at96.Height));
        }

        public static int At96(int pixels)
        {
            return (int)Math.Round(pixels / ScreenScale());
        }

        /// <summary>
        /// The client size in pixels for content of the given size at 96 DPI, at least the
        /// minimum, and no bigger than the screen's work area.
        /// </summary>
        public static Size ClientSize(double width, double height, double minimumWidth, double minimumHeight, Rectangle screen, double scale)
        {
            int w = (int)Math.Round(Math.Max(width, minimumWidth) * scale);
            int h = (int)Math.Round(Math.Max(height, minimumHeight) * scale);
            return new Size(Math.Min(w, screen.Width), Math.Min(h, screen.Height));
        }
    }
}
