using System;
using System.Globalization;
using System.Windows.Data;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Sign colouring of a profit or loss figure: the theme's gain brush above zero, its loss
    /// brush below, and the flat brush at zero or for a value that is not a number.
    /// </summary>
    public class PnLBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = MoneyConverter.ToDouble(value);
            return ThemePalette.Current[d > 0 ? "GainBrush" : d < 0 ? "LossBrush" : "FlatBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
