using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DataServer
{
    /// <summary>
    /// A window's config string as the program writes it: "form=1&amp;sort=MaxFCP&amp;count=8&amp;MinPrice=2&amp;
    /// Sh_NHP=on&amp;show0=D_Symbol&amp;WN=Big+Cap+Players". MinX and MaxX bound column X (a minimum above
    /// the maximum keeps the values outside the gap, i.e. at least MinX or at most MaxX), sort=MaxX
    /// ranks by X highest first and sort=MinX lowest first, count caps the rows, Sh_T=on turns alert
    /// type T on, showN names the columns shown, WN the window's name and SingleSymbol one symbol.
    /// </summary>
    public class ConfigString
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<string> _keys = new List<string>();

        public ConfigString(string config)
        {
            foreach (string part in (config ?? "").Split('&'))
            {
                if (part == "")
                    continue;
                int equals = part.IndexOf('=');
                string key = Decode(equals < 0 ? part : part.Substring(0, equals));
                string value = equals < 0 ? "" : Decode(part.Substring(equals + 1));
                if (!_values.ContainsKey(key))
                    _keys.Add(key);
                _values[key] = value;
            }
        }

        /// <summary>A value, or the default when the key is absent or empty.</summary>
        public string Get(string key, string defaultValue = "")
        {
            string value;
            return _values.TryGetValue(key, out value) && value != "" ? value : defaultValue;
        }

        /// <summary>The columns of showN, in N order, without empty ones.</summary>
        public List<string> ShownColumns()
        {
            return _keys.Where(k => k.StartsWith("show") && k.Length > 4 && char.IsDigit(k[4]))
                .OrderBy(k => int.Parse(k.Substring(4), CultureInfo.InvariantCulture))
                .Select(k => _values[k]).Where(v => v != "").ToList();
        }

        /// <summary>The alert types turned on (Sh_T=on).</summary>
        public List<string> AlertTypes()
        {
            return _keys.Where(k => k.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase) && _values[k] == "on")
                .Select(k => k.Substring(3)).ToList();
        }

        /// <summary>
        /// True when the symbol passes every MinX/MaxX of a known column X. A symbol without a value
        /// for a bounded column fails.
        /// </summary>
        public bool Passes(MarketData market, Dictionary<string, string> symbol)
        {
            foreach (string code in _keys.Where(k => k.StartsWith("Min") || k.StartsWith("Max")).Select(k => k.Substring(3)).Distinct())
            {
                if (!market.IsColumn(code))
                    continue;
                double? min = Number(Get("Min" + code));
                double? max = Number(Get("Max" + code));
                if (min == null && max == null)
                    continue;
                double? value = MarketData.Number(symbol, code);
                if (value == null)
                    return false;
                bool passes = min != null && max != null && min > max
                    ? value >= min || value <= max
                    : (min == null || value >= min) && (max == null || value <= max);
                if (!passes)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The symbols that pass, ranked by the sort (symbols without the sort's value last), at most count.
        /// </summary>
        public List<Dictionary<string, string>> TopList(MarketData market, int count)
        {
            List<Dictionary<string, string>> rows = market.Symbols.Where(s => Passes(market, s)).ToList();
            string sort = Get("sort");
            if (sort.Length > 3 && (sort.StartsWith("Max") || sort.StartsWith("Min")))
            {
                string code = sort.Substring(3);
                bool highestFirst = sort.StartsWith("Max");
                rows = rows.OrderBy(s => MarketData.Number(s, code) == null ? 1 : 0)
                    .ThenBy(s => (highestFirst ? -1 : 1) * (MarketData.Number(s, code) ?? 0)).ToList();
            }
            return rows.Take(count).ToList();
        }

        private static double? Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
