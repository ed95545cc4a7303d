using System;
using System.Drawing;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The size of the splash image on a screen.
    /// </summary>
    public static class SplashSizing
    {
        /// <summary>
        /// The image's size scaled, keeping its shape, so that it covers at most fraction of the
        /// area's width and of its height; never larger than the image itself.
        /// </summary>
        public static Size Fit(int imageWidth, int imageHeight, int areaWidth, int areaHeight, double fraction)
        {
            if (imageWidth <= 0 || imageHeight <= 0)
            {
                return Size.Empty;
            }
            double scale = Math.Min(1.0, Math.Min(areaWidth * fraction / imageWidth, areaHeight * fraction / imageHeight));
            scale = Math.Max(scale, 0);
            return new Size((int)Math.Round(imageWidth * scale), (int)Math.Round(imageHeight * scale));
        }
    }
}
