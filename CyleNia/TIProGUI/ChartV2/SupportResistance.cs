using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// Finds the support and resistance of a run of bars: the lowest low and the highest high of the
    /// run, each with the number of bars that touched it.
    /// </summary>
    public static class SupportResistance
    {
        /// <summary>Fewer bars than this make no range.</summary>
        public const int MinimumBars = 5;

        /// <summary>A bar touches a level when its low or high is within this share of the level.</summary>
        public const double TouchShare = 0.001;

        /// <summary>
        /// The levels of bars[first..last] (both included); null when the run has fewer than
        /// MinimumBars bars or no range (the highest high is not above the lowest low).
        /// </summary>
        public static SupportResistanceResult? Find(IList<ChartBar> bars, int first, int last)
        {
            if (bars == null)
                return null;
            first = Math.Max(0, first);
            last = Math.Min(bars.Count - 1, last);
            if (last - first + 1 < MinimumBars)
                return null;
            double low = double.MaxValue;
            double high = double.MinValue;
            for (int i = first; i <= last; i++)
            {
                ChartBar bar = bars[i];
                if (bar == null || bar.Low <= 0 || bar.High <= 0)
                    continue;
                low = Math.Min(low, bar.Low);
                high = Math.Max(high, bar.High);
            }
            if (low == double.MaxValue || high <= low)
                return null;
            int lowTouches = 0;
            int highTouches = 0;
            for (int i = first; i <= last; i++)
            {
                ChartBar bar = bars[i];
                if (bar == null || bar.Low <= 0 || bar.High <= 0)
                    continue;
                if (bar.Low <= low * (1 + TouchShare))
                    lowTouches++;
                if (bar.High >= high * (1 - TouchShare))
                    highTouches++;
            }
            return new SupportResistanceResult
            {
                Support = new SupportResistanceLevel { Price = low, Touches = lowTouches },
                Resistance = new SupportResistanceLevel { Price = high, Touches = highTouches }
            };
        }
    }
}
