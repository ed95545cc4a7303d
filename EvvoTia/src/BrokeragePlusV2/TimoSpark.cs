using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TimoSpark - the geometry for the mini P/L charts: fits a series of
    /// samples into a pixel box and finds the sample nearest a position.
    ///
    /// Plot pixel space is 0..width, 0..height. ZeroY is the level of P/L = 0,
    /// so callers can fill above and below it in their own colours.
    /// </summary>
    public static class TimoSpark
    {
        public sealed class Plot
        {
            /// <summary>One (X,Y) pair per sample, pixels. Empty when there is nothing usable.</summary>
            public List<Point2> Points = new List<Point2>();
            public double ZeroY;   // baseline (P/L = 0) in pixels
            public double Min;
            public double Max;
        }

        public struct Point2
        {
            public double X, Y;
            public Point2(double x, double y) { X = x; Y = y; }
        }

        /// <summary>
        /// Fit a sample series into a pixel box.
        /// times/values are parallel and already in chronological order. The Y
        /// scale always includes 0 so a flat day at breakeven still reads as a
        /// line on the axis rather than sitting wherever it happens to be within
        /// its own range. A range under one dollar is widened by half a dollar
        /// each way so the divisions below can't blow up.
        /// </summary>
        public static Plot Fit(IList<DateTime> times, IList<double> values,
                               double width, double height, double pad = 4)
        {
            var plot = new Plot();
            if (times == null || values == null || values.Count == 0
                || times.Count != values.Count || width <= 0 || height <= 0) return plot;

            // Both ends are clamped to include 0. Values from 3 to 5 become a range of 0 to 5, so
            // ZeroY is always inside the box.
            double min = Math.Min(0, values.Min());
            double max = Math.Max(0, values.Max());
            // An all-zero series becomes -0.5 to 0.5, so the line sits mid-box and max - min is
            // never 0.
            if (max - min < 1) { max += 0.5; min -= 0.5; }   // flat line -> still draw it
            plot.Min = min;
            plot.Max = max;

            double t0 = times[0].Ticks;
            // At least one tick, so identical timestamps cannot divide by zero. They all land at x
            // = 0.
            double span = Math.Max(1, (times[times.Count - 1].Ticks - t0));

            // A pad larger than half the height still leaves one pixel to scale into.
            double inner = Math.Max(1, height - pad * 2);
            // Y is inverted, so max maps to pad at the top. With min -3, max 5, height 40 and pad
            // 4, the value 0 sits at 4 + 5/8 × 32 = 24.
            Func<double, double> yOf = v => pad + (max - v) / (max - min) * inner;

            for (int i = 0; i < values.Count; i++)
            {
                // A lone sample sits at the right edge, the "now" end of the chart. X is not
                // padded.
                double x = values.Count == 1
                    ? width
                    : (times[i].Ticks - t0) / span * width;
                plot.Points.Add(new Point2(x, yOf(values[i])));
            }
            plot.ZeroY = yOf(0);
            return plot;
        }

        /// <summary>Index of the sample nearest an x position, for hover tooltips. -1 if empty.</summary>
        public static int Nearest(Plot plot, double x)
        {
            if (plot == null || plot.Points.Count == 0) return -1;
            // A tie keeps the earlier index, because only a strictly closer point replaces it.
            int best = 0;
            double bestDist = Math.Abs(plot.Points[0].X - x);
            for (int i = 1; i < plot.Points.Count; i++)
            {
                double d = Math.Abs(plot.Points[i].X - x);
                if (d < bestDist) { bestDist = d; best = i; }
            }
            return best;
        }
    }
}
