using System;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    // The grid that holds the chart aims to fill what is left of the card.
    //
    // The chart grows or shrinks by the gap between the height offered and the height the
    // rows ask for, never below MinChart, and the scroll pane is capped at the offered
    // height less what sits outside it.
    public sealed class MmFillGrid : Grid
    {
        public FrameworkElement Chart { get; set; }
        public ScrollViewer Scroll { get; set; }
        public FrameworkElement ScrollContent { get; set; }
        public double MinChart { get; set; } = 300;

        // The height outside the scroll pane, taken off its cap.
        public Func<double> Outside { get; set; }

        /// <summary>
        /// An offered height that is not finite leaves the scroll pane with no cap. Otherwise e.g.
        /// 900 offered, 220 outside, min 300 gives 680.
        /// </summary>
        public static double ScrollCap(double arranged, double outside, double min)
        {
            if (double.IsNaN(arranged) || double.IsInfinity(arranged)) return double.PositiveInfinity;
            return Math.Max(min, Math.Floor(arranged - outside));
        }

        public static double NextChart(double current, double arranged, double asked, double min)
        {
            if (double.IsNaN(current) || double.IsInfinity(current)) current = min;
            if (double.IsNaN(arranged) || double.IsInfinity(arranged) ||
                double.IsNaN(asked) || double.IsInfinity(asked)) return current;
            // The chart takes up the whole gap: at 400 high with 900 offered and 1000 asked it
            // becomes 300; with 1200 offered it becomes 600.
            var fits = Math.Floor(current + (arranged - asked));
            // Clamped from below at the min only.
            return Math.Max(min, fits);
        }

        private bool Applies
        {
            // Only sizes while the scroll pane shows and still holds the expected content.
            get { return Chart != null && Scroll != null && Scroll.IsVisible && ReferenceEquals(Scroll.Content, ScrollContent); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The height offered in measure is kept, since arrange alone may be handed more than
            // was offered.
            _offered = constraint.Height;
            return base.MeasureOverride(constraint);
        }

        private double Asked()
        {
            double asked = 0;
            foreach (UIElement c in InternalChildren)
            {
                if (c == null || Visibility.Collapsed == c.Visibility) continue;
                asked += c.DesiredSize.Height;
            }
            return asked;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size arranged = base.ArrangeOverride(arrangeSize);
            if (!Applies) return arranged;

            // The smaller of the two is used, so an infinite measure still gives a finite arrange
            // height.
            double offered = Math.Min(arrangeSize.Height, _offered);
            double outside = Outside == null ? 0 : Outside();
            double cap = ScrollCap(offered, outside, MinChart);
            double next = NextChart(Chart.Height, offered, Asked(), MinChart);
            bool changed = false;
            // Changes under one pixel are ignored so layout does not loop on rounding.
            if (Math.Abs(Scroll.MaxHeight - cap) >= 1) { Scroll.MaxHeight = cap; changed = true; }
            if (double.IsNaN(Chart.Height) || Math.Abs(Chart.Height - next) >= 1)
            {
                Chart.Height = next;
                changed = true;
            }
            // A new size asks for another pass; it stops once both values are within a pixel.
            if (changed) InvalidateMeasure();
            return arranged;
        }

        private double _offered = double.PositiveInfinity;
    }
}
