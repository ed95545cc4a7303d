/*
 * Two value converters for display bindings: one multiplies double values by a factor fixed at
 * construction, the other rewrites text from an optional inner converter as rounded,
 * thousands-grouped money when a callback reports compact mode. Both are one-way, and their
 * ConvertBack methods throw NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvvoTia.BrokeragePlusV2
{
    // Multiplies a numeric binding by a fixed factor.
    public class ScaleConverter : IValueConverter
    {
        private readonly double _factor;

        public ScaleConverter(double factor)
        {
            _factor = factor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only boxed doubles are scaled; ints, decimals, strings and null pass through
            // unchanged.
            return value is double number ? number * _factor : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    // Compact money display: "$94184.1" -> "$94,184". Text without a
    // decimal point passes through untouched; any leading prefix is kept
    // and the digits after it are parsed with the invariant culture.
    public class CompactMoneyConverter : IValueConverter
    {
        private readonly IValueConverter _inner;
        /// <summary>
        /// Queried on every Convert call, so compact mode follows the callback's current answer
        /// each time the binding updates.
        /// </summary>
        private readonly Func<bool> _compact;

        public CompactMoneyConverter(IValueConverter inner, Func<bool> compact)
        {
            _inner = inner;
            _compact = compact;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without an inner converter the raw value is used, so only a value that is already a
            // string can be compacted.
            object formatted = _inner != null ? _inner.Convert(value, targetType, parameter, culture) : value;
            if (!(formatted is string text) || !_compact()) return formatted;
            // The prefix is everything before the first digit, so a minus sign stays with the
            // currency symbol: "-$94184.55" keeps "-$" and yields "-$94,185".
            int start = 0;
            while (start < text.Length && !char.IsDigit(text[start])) start++;
            if (start >= text.Length || text.IndexOf('.') < 0) return formatted;
            // NumberStyles.Number accepts grouping commas, so "$1,234.5" parses as 1234.5 and
            // rounds away from zero to "$1,235"; a failed parse returns the text unchanged.
            if (!decimal.TryParse(text.Substring(start), NumberStyles.Number,
                CultureInfo.InvariantCulture, out decimal amount)) return formatted;
            return text.Substring(0, start)
                + Math.Round(amount, 0, MidpointRounding.AwayFromZero)
                    .ToString("N0", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
