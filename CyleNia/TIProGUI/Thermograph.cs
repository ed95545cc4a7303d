using System;
using System.Collections.Generic;
using System.Drawing;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A history of values (one a minute, say: Values, the last set at LastValueApplied) drawn as
    /// a strip of coloured stripes, oldest on the left: a value at Max or above is green, at Min
    /// or below red, at Mid MidColor, and those between a blend.
    /// </summary>
    public class Thermograph
    {
        public List<double> Values { get; set; } = new List<double>();

        public double Max { get; set; } = 1;

        public double Mid { get; set; }

        public double Min { get; set; } = -1;

        public Color MidColor { get; set; } = Color.Black;

        /// <summary>
        /// When the last value was added.
        /// </summary>
        public DateTime LastValueApplied { get; set; }

        /// <summary>
        /// The colour of a value.
        /// </summary>
        public Color ColorOf(double value)
        {
            GradientInfo gradient = new GradientInfo();
            gradient.Add(Max, Color.Green);
            gradient.Add(Mid, MidColor);
            gradient.Add(Min, Color.Red);
            return gradient.GetColor(value);
        }

        /// <summary>
        /// Draws the strip in bounds. With fitToWidth the stripes share the whole width;
        /// otherwise each is a pixel wide and the newest values are shown, right-aligned, when
        /// there are more than fit.
        /// </summary>
        public void DrawRectangle(Rectangle bounds, Graphics graphics, bool fitToWidth)
        {
            List<double> values = Values ?? new List<double>();
            if (values.Count == 0 || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            int count = fitToWidth ? values.Count : Math.Min(values.Count, bounds.Width);
            int first = values.Count - count;
            float width = fitToWidth ? (float)bounds.Width / count : 1f;
            float left = fitToWidth ? bounds.Left : bounds.Right - count;
            for (int index = 0; index < count; index++)
            {
                using (SolidBrush brush = new SolidBrush(ColorOf(values[first + index])))
                {
                    // Each stripe reaches to the next one, so no gaps show between them.
                    float x = left + index * width;
                    graphics.FillRectangle(brush, x, bounds.Top, Math.Max(1f, width + 0.5f), bounds.Height);
                }
            }
        }
    }
}
