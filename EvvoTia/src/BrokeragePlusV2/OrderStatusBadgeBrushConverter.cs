using System;
using System.Globalization;
using System.Windows.Data;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Fill of an order's status pill: the theme's "Order*Bg" brush for the status's state token,
    /// the background that pairs with <see cref="OrderStatusBrushConverter"/>.
    /// </summary>
    public class OrderStatusBadgeBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string prefix = OrderStatusTokens.PrefixFor(value);
            return prefix == null ? null : ThemePalette.Current[prefix + "Bg"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
