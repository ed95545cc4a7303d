using System;
using System.ComponentModel;
using System.Globalization;

namespace EvvoTia
{
    /// <summary>
    /// Shows a strategy's broker by its name where the strategy's properties are listed as
    /// text (grids, property lists); no broker shows as an empty string.
    /// </summary>
    public class BrokerConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return (value as IBroker)?.Name() ?? "";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
