using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The view's styles, converters and values that its builders fetch with FindResource, which
    /// throws for a key defined nowhere. The markup that held them is lost, so they are built here
    /// into the view's own resources (which popped panes merge) before the view builds anything.
    /// Colours are the theme's brush keys, so they follow a theme change.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private void AddFetchedResources()
        {
            Resources["FlatButton"] = ThemedStyle(typeof(Button), Control.BackgroundProperty, "ButtonFillBrush",
                Control.BorderBrushProperty, "LineBrush", Control.ForegroundProperty, "TextBrush");
            Resources["MenuRow"] = ThemedStyle(typeof(Button), Control.BackgroundProperty, Brushes.Transparent,
                Control.BorderThicknessProperty, new Thickness(0), Control.ForegroundProperty, "TextBrush",
                Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left, Control.PaddingProperty, new Thickness(10, 4, 10, 4));
            Resources["SubtleButton"] = ThemedStyle(typeof(Button), Control.BackgroundProperty, Brushes.Transparent,
                Control.BorderThicknessProperty, new Thickness(0), Control.ForegroundProperty, "TextBrush");
            Resources["HeaderGlyphButton"] = ThemedStyle(typeof(Button), Control.BackgroundProperty, Brushes.Transparent,
                Control.BorderThicknessProperty, new Thickness(0), Control.ForegroundProperty, "TextMutedBrush");
            // RapidBtn colours each Rapid button from its own theme keys.
            Resources["RapidAct"] = ThemedStyle(typeof(Button), FrameworkElement.MarginProperty, new Thickness(2),
                Control.PaddingProperty, new Thickness(8, 2, 8, 2));
            // LightFocusButton colours the timeframe and overlay buttons; the zoom buttons take its
            // unlit colours.
            var chartButton = ThemedStyle(typeof(Button), Control.FontSizeProperty, NumberNeeds,
                Control.PaddingProperty, new Thickness(6, 1, 6, 1));
            Resources["ChartTfButton"] = chartButton;
            var zoomButton = ThemedStyle(typeof(Button), Control.BackgroundProperty, "ChromeBrush",
                Control.BorderBrushProperty, "LineBrush", Control.ForegroundProperty, "TextMutedBrush");
            zoomButton.BasedOn = chartButton;
            Resources["ChartZoomButton"] = zoomButton;
            Resources["ComboLikeToggle"] = ThemedStyle(typeof(ToggleButton), Control.BackgroundProperty, "InsetBrush",
                Control.BorderBrushProperty, "LineBrush", Control.ForegroundProperty, "TextBrush",
                Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            Resources["PickerToggleCompact"] = ThemedStyle(typeof(ToggleButton), Control.BackgroundProperty, Brushes.Transparent,
                Control.BorderThicknessProperty, new Thickness(0), Control.PaddingProperty, new Thickness(4, 2, 4, 2));
            Resources["ThemeCheck"] = ThemedStyle(typeof(CheckBox), Control.ForegroundProperty, "TextBrush");
            Resources["StatusPill"] = ThemedStyle(typeof(RadioButton), Control.ForegroundProperty, "TextBrush");
            Resources["SettingsSegment"] = ThemedStyle(typeof(RadioButton), Control.ForegroundProperty, "TextBrush");
            Resources["FilterChip"] = ThemedStyle(typeof(RadioButton), Control.ForegroundProperty, "TextBrush",
                FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
            Resources["SettingsSegmentGroup"] = ThemedStyle(typeof(Border), Border.BorderBrushProperty, "LineBrush",
                Border.BorderThicknessProperty, new Thickness(1));
            // Fetched only until ApplyDensity sets the right-aligned header style it is built from.
            Resources["ColHeaderRight"] = ThemedStyle(typeof(DataGridColumnHeader),
                Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);

            Resources["Money"] = new MoneyConverter();
            Resources["PnLBrush"] = new PnLBrushConverter();
            Resources["PercentText"] = new FuncConverter(value => value is double percent ? percent.ToString("N2", CultureInfo.InvariantCulture) + "%" : "");
            // The side badge of a positions row (IsLong) is coloured as the orders' side badge.
            Resources["SideSoftBrush"] = new OrderSideBadgeBgConverter();
            Resources["SideBrush"] = new OrderSideBadgeFgConverter();
            Resources["SideLabelWidth"] = new SideLabelWidthConverter();
            Resources["SymbolLogoBrush"] = new SymbolLogoBrushConverter();
            Resources["SymbolLogoFallback"] = new FuncConverter(symbol => ThemePalette.Current["SymbolPlusBgBrush"]);
            // The sim/live chip of a row (IsSim), in the theme's sim and live badge brushes.
            Resources["SimLiveBrush"] = new FuncConverter(sim => ThemePalette.Current[true.Equals(sim) ? "SimBgBrush" : "LiveBgBrush"]);
            Resources["SimLiveBorderBrush"] = new FuncConverter(sim => ThemePalette.Current[true.Equals(sim) ? "SimLineBrush" : "LiveLineBrush"]);
            Resources["SimLiveForeground"] = new FuncConverter(sim => ThemePalette.Current[true.Equals(sim) ? "SimTextBrush" : "LiveTextBrush"]);
            Resources["SimLiveText"] = new FuncConverter(sim => true.Equals(sim) ? "SIM" : "LIVE");
        }

        /// <summary>
        /// A style for the type, from pairs of property and value; a string value names a theme
        /// brush, set as a dynamic resource.
        /// </summary>
        private static Style ThemedStyle(Type type, params object[] setters)
        {
            var style = new Style(type);
            for (int i = 0; i < setters.Length; i += 2)
                style.Setters.Add(new Setter((DependencyProperty)setters[i],
                    setters[i + 1] is string key ? new DynamicResourceExtension(key) : setters[i + 1]));
            return style;
        }

        /// <summary>A one-way converter for a key whose work no converter class of the view does.</summary>
        private sealed class FuncConverter : IValueConverter
        {
            private readonly Func<object, object> _convert;

            public FuncConverter(Func<object, object> convert)
            {
                _convert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => _convert(value);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}
