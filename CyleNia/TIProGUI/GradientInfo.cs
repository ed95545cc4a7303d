using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Colours for numbers: colour stops at values (Add), and between two stops a blend of
    /// their colours in proportion (GetColor). Values beyond the outer stops take the outer
    /// colours.
    /// </summary>
    public class GradientInfo
    {
        private readonly SortedDictionary<double, Color> _stops = new SortedDictionary<double, Color>();

        /// <summary>
        /// The colour stops by value (empty until Add).
        /// </summary>
        public IReadOnlyDictionary<double, Color> Map
        {
            get { return _stops; }
        }

        /// <summary>
        /// A colour stop; a second stop at the same value replaces the first.
        /// </summary>
        public void Add(double value, Color color)
        {
            _stops[value] = color;
        }

        public Color GetColor(double value)
        {
            if (_stops.Count == 0)
            {
                return Color.Empty;
            }
            KeyValuePair<double, Color> first = _stops.First();
            KeyValuePair<double, Color> last = _stops.Last();
            if (double.IsNaN(value) || value <= first.Key)
            {
                return first.Value;
            }
            if (value >= last.Key)
            {
                return last.Value;
            }
            KeyValuePair<double, Color> below = _stops.Last(stop => stop.Key <= value);
            KeyValuePair<double, Color> above = _stops.First(stop => stop.Key >= value);
            if (above.Key == below.Key)
            {
                return below.Value;
            }
            double share = (value - below.Key) / (above.Key - below.Key);
            return Color.FromArgb(
                Blend(below.Value.A, above.Value.A, share),
                Blend(below.Value.R, above.Value.R, share),
                Blend(below.Value.G, above.Value.G, share),
                Blend(below.Value.B, above.Value.B, share));
        }

        private static int Blend(int from, int to, double share)
        {
            return (int)Math.Round(from + (to - from) * share);
        }

        /// <summary>
        /// The text colour that reads well on a background: black on light colours, white on
        /// dark ones.
        /// </summary>
        public static Color AltColor(Color background)
        {
            double brightness = 0.299 * background.R + 0.587 * background.G + 0.114 * background.B;
            return brightness > 150 ? Color.Black : Color.White;
        }
    }
}
