using System;
using System.Globalization;
using System.Windows.Data;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Text colour of an order's status: the theme's "Order*Fg" brush for the status's state
    /// token (working, partial, filled, canceled, rejected). A value that is not an order status
    /// has no token and gets no brush.
    /// </summary>
    public class OrderStatusBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string prefix = OrderStatusTokens.PrefixFor(value);
            return prefix == null ? null : ThemePalette.Current[prefix + "Fg"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
