using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia.BrokeragePlusV2
{
    // The server's own labels, and the means to read one of its saved strategies in.
    internal static class MoneyMachineStrategyCatalog
    {
        private static List<Filter> _filters;
        private static bool _requested;

        // The server's own labels.
        public static List<Filter> Filters
        {
            // Empty until the server answer arrives; callers get a fresh list rather than null.
            get { return _filters ?? new List<Filter>(); }
        }

        public static void Warm(IConnectionMaster connectionMaster, Action onReady)
        {
            if (_filters != null)
            {
                if (onReady != null) onReady();   // already here - say so, for a caller waiting on the answer
                return;
            }
            // Only one request at a time; a request already in flight gets no onReady of its own.
            if (_requested || connectionMaster == null) return;
            // Taken on the calling thread, so onReady later runs back on it.
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            try
            {
                _requested = true;
                new ConfigurationWindowManager().LoadFromServer(connectionMaster,
                    ConfigurationType.TopList,
                    manager =>
                    {
                        _filters = manager.FiltersInOrder.OrderBy(f => f.LongDescription).ToList();
                        // The load can come back off the thread the request was made on,
                        // and this is read on whatever thread asks - marshal the answer home.
                        if (onReady != null) dispatcher.BeginInvoke(onReady);
                    },
                    null, null, false);
            }
            catch (Exception)
            {
                // A failed send clears the flag so a later Warm can try again.
                _requested = false;
            }
        }

        public static string Describe(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return "";
            // An unknown code is shown as the code itself.
            Filter filter = Filters.FirstOrDefault(f => f.InternalCode == code);
            return filter != null ? filter.LongDescription : code;
        }

        // A strategy's title for display, without the marker of a fake strategy.
        public static string StrategyTitle(string ruleName)
        {
            if (string.IsNullOrWhiteSpace(ruleName)) return "";
            if (ruleName.EndsWith("[FAKE STRATEGY]", StringComparison.Ordinal))
                return ruleName.Replace("[FAKE STRATEGY]", "");
            MoneyMachineTradingRule rule = GlobalDataSettings.MoneyMachineTradingRules
                .Find(r => r.RuleName == ruleName);
            return rule != null && rule.RuleTitle != null ? rule.RuleTitle : ruleName;
        }

        // Reads a pasted config, and the filter code it sorts by.
        public static string ConfigFromPaste(string pasted, out string filterCode)
        {
            filterCode = SortFilterCode(pasted ?? "");
            return ConfigStringTools.UpdateConfigFilterCodeSyntax(pasted ?? "");
        }

        // The filter code after "&sort=Max" or "&sort=Min", if any.
        private static string SortFilterCode(string config)
        {
            foreach (string marker in new[] { "&sort=Max", "&sort=Min" })
            {
                int start = config.IndexOf(marker, StringComparison.Ordinal);
                if (start < 0) continue;
                start += marker.Length;
                int stop = config.IndexOf('&', start);
                // Worked number: in "&sort=MaxRV&x=1" the code is "RV"; with no later "&" the rest
                // of the string is taken.
                string code = stop > 0 ? config.Substring(start, stop - start) : config.Substring(start);
                // The placeholder and blanks are skipped, so the Min marker is still tried.
                if (code != "[FILTER_CODE]" && !string.IsNullOrWhiteSpace(code)) return code;
            }
            return "";
        }

        // A config with a sort, a form, a WN argument or a Min/Max filter is taken as a top list.
        public static bool LooksLikeTopList(string config)
        {
            if (string.IsNullOrWhiteSpace(config)) return false;
            return config.Split('&').Any(part =>
            {
                // Only the name before "=" is compared, so "MinPrice=5" counts through its "Min"
                // prefix.
                string key = part.Split('=')[0];
                return key.Equals("sort", StringComparison.OrdinalIgnoreCase)
                    || key.Equals("form", StringComparison.OrdinalIgnoreCase)
                    || key.Equals("WN", StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith("Min", StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith("Max", StringComparison.OrdinalIgnoreCase);
            });
        }
    }
}
