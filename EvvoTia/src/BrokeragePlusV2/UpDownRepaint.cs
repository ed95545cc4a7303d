using System.Windows;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Render-time up/down palette resolution for the chart widgets.
    ///
    /// These attached properties carry the two UP/DOWN brushes, bound to the theme
    /// resources. WPF invalidates the chart whenever the resource swaps (AffectsRender), so the
    /// next paint pulls the fresh theme brush straight off the property itself.
    /// </summary>
    internal static class UpDownRepaint
    {
        /// <summary>
        /// AffectsRender makes a new brush value invalidate the element's rendering, so a theme
        /// swap repaints without further code.
        /// </summary>
        public static readonly DependencyProperty UpInkProperty =
            DependencyProperty.RegisterAttached("UpInk", typeof(Brush), typeof(UpDownRepaint),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DownInkProperty =
            DependencyProperty.RegisterAttached("DownInk", typeof(Brush), typeof(UpDownRepaint),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static Brush GetUpInk(DependencyObject d) => (Brush)d.GetValue(UpInkProperty);
        public static void SetUpInk(DependencyObject d, Brush value) => d.SetValue(UpInkProperty, value);
        public static Brush GetDownInk(DependencyObject d) => (Brush)d.GetValue(DownInkProperty);
        public static void SetDownInk(DependencyObject d, Brush value) => d.SetValue(DownInkProperty, value);

        /// <summary>Binds the two props to the plain gain/loss theme resources.</summary>
        public static void Watch(FrameworkElement chart)
        {
            // A resource reference, not a copy, so replacing GainBrush and LossBrush in resources
            // updates these values.
            chart.SetResourceReference(UpInkProperty, "GainBrush");
            chart.SetResourceReference(DownInkProperty, "LossBrush");
        }

        /// <summary>Binds them to the buy/sell theme resources.</summary>
        public static void WatchBuySell(FrameworkElement chart)
        {
            // Reusing the same two properties means a later call replaces the gain/loss binding;
            // the last Watch call decides which pair the chart shows.
            chart.SetResourceReference(UpInkProperty, "BuyOnBrush");
            chart.SetResourceReference(DownInkProperty, "SellOnBrush");
        }
    }
}
