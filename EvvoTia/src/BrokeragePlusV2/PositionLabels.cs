/*
 * Keeps a map from symbol to a typed label, persisted in a settings string as one "symbol=label"
 * line per entry. The map is read from that string on first use and then held, so changes made to
 * the string other than through Set aren't seen. Set updates the map, writes the whole string back
 * and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // Labels typed against symbols, grouping multileg trades.
    internal static class PositionLabels
    {
        /// <summary>
        /// Built with a case-insensitive comparer, so "aapl" and "AAPL" share one label.
        /// </summary>
        private static Dictionary<string, string> _labels;
        private static Dictionary<string, string> Labels
        {
            get
            {
                if (_labels != null) return _labels;
                _labels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in (BrokeragePlusV2Settings.Instance.PositionLabels ?? "")
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Split at the first '=', so a label may contain '='; e.g. "AAPL = Iron fly"
                    // gives "AAPL" and "Iron fly". Later lines overwrite earlier ones.
                    int at = line.IndexOf('=');
                    if (at <= 0) continue;
                    string symbol = line.Substring(0, at).Trim();
                    string label = line.Substring(at + 1).Trim();
                    if (symbol.Length > 0 && label.Length > 0) _labels[symbol] = label;
                }
                return _labels;
            }
        }

        public static string For(string symbol)
        {
            string label;
            return string.IsNullOrWhiteSpace(symbol) || !Labels.TryGetValue(symbol, out label) ? "" : label;
        }

        public static List<string> All()
        {
            // Each label once, ignoring case, sorted.
            return Labels.Values.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(l => l).ToList();
        }

        public static void Set(string symbol, string label)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return;
            // A blank label removes the symbol's entry.
            if (string.IsNullOrWhiteSpace(label)) Labels.Remove(symbol.Trim());
            else Labels[symbol.Trim()] = label.Trim();
            BrokeragePlusV2Settings.Instance.PositionLabels = string.Join("\n",
                Labels.Select(pair => pair.Key + "=" + pair.Value));
            BrokeragePlusV2Settings.Instance.Save();
        }

        public static string GroupOf(Position position)
        {
            if (position == null) return "";
            string label = For(position.Symbol);
            // A typed label overrides the position's strategy name; "" if neither exists.
            return label.Length > 0 ? label : (position.StrategyName ?? "");
        }
    }
}
