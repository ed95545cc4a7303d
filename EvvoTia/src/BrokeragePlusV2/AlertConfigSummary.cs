using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Reads a strategy's configuration string directly, instead of reading a scan's loaded
    /// alert/filter dictionaries, which reflect whatever strategy was last changed rather than
    /// the one being looked at.
    /// </summary>
    internal static class AlertConfigSummary
    {
        /// <summary>Counts the "Sh_"-keyed (alert) and "Min"/"Max"-keyed (filter) entries.</summary>
        public static string Counts(string config)
        {
            int alertCount = 0, filterCount = 0;

            foreach (string entry in (config ?? "").Split('&'))
            {
                // An entry without '=' is taken whole as its key, and an empty config gives one
                // empty entry that matches nothing, so the count is "0 filters".
                string key = entry.Split('=')[0];

                if (key.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase))
                    alertCount++;
                else if (key.StartsWith("Min", StringComparison.OrdinalIgnoreCase) ||
                         key.StartsWith("Max", StringComparison.OrdinalIgnoreCase))
                    filterCount++;
            }

            string filtersText = filterCount == 1 ? "1 filter" : filterCount + " filters";

            // The alert part is left out when there are none. For example, 2 alerts and 1 filter
            // gives "2 alerts · 1 filter".
            return alertCount == 0
                ? filtersText
                : (alertCount == 1 ? "1 alert" : alertCount + " alerts") + " · " + filtersText;
        }

        /// <summary>
        /// The window's own name, as GuiEnvironment.GetWindowName reads it.
        /// </summary>
        public static string Name(string config)
        {
            return GuiEnvironment.GetWindowName(config ?? "");
        }

        /// <summary>
        /// A readable line per alert and filter, with each filter's value. The server's
        /// definitions turn a tag back into its description; where none is known yet, the tag
        /// or key itself is shown instead.
        /// </summary>
        public static List<string> Describe(string config)
        {
            var lines = new List<string>();
            ConfigurationWindowManager manager = Manager;

            foreach (string entry in (config ?? "").Split('&'))
            {
                // The split is limited to two parts, so a value that itself contains '=' is kept
                // intact.
                string[] pair = entry.Split(new[] { '=' }, 2);
                string key = pair[0];
                string value = pair.Length > 1 ? pair[1] : "";

                if (key.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase))
                {
                    // The tag is the key with its three-character "Sh_" prefix removed, so
                    // "Sh_XYZ" becomes "XYZ".
                    string tag = key.Substring(3);
                    string name = manager?.FindAlert(tag)?.Description;
                    lines.Add(string.IsNullOrWhiteSpace(name) ? tag : name);
                    continue;
                }

                if (key.StartsWith("Min", StringComparison.OrdinalIgnoreCase) ||
                    key.StartsWith("Max", StringComparison.OrdinalIgnoreCase))
                {
                    bool isMin = key.StartsWith("Min", StringComparison.OrdinalIgnoreCase);
                    // Filters are looked up by their full key, prefix included, unlike alerts.
                    string name = manager?.FindFilter(key)?.Description;
                    if (string.IsNullOrWhiteSpace(name))
                        name = key;

                    lines.Add(name + (isMin ? " ≥ " : " ≤ ") + Pretty(value));
                }
            }

            return lines;
        }

        /// <summary>How many of a configuration's entries are alerts - the same count its Sh_ keys give.</summary>
        public static int AlertCount(string config)
        {
            return (config ?? "").Split('&').Count(part => part.Split('=')[0].StartsWith("Sh_", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A filter's value as the number it is, grouped in the current culture when it reads as one.</summary>
        private static string Pretty(string value)
        {
            double number;
            // The value is parsed as invariant, since that is how the string carries it, but it is
            // displayed in the current culture. Text that does not parse is URL-unescaped, with
            // '+' turned back into a space.
            if (!double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return Uri.UnescapeDataString(value ?? "").Replace('+', ' ');

            // Whole numbers show no decimals and others show two. For example, 1500 becomes
            // "1,500" and 2.5 becomes "2.50" in an English culture.
            return number.ToString(
                "N" + (number == Math.Floor(number) ? 0 : 2).ToString(),
                CultureInfo.CurrentCulture);
        }

        private static ConfigurationWindowManager _manager;
        private static bool _requested;

        /// <summary>
        /// The server's alert and filter definitions, loaded once and kept. Null until Warm has
        /// finished; Describe copes with that by falling back to tags.
        /// </summary>
        private static ConfigurationWindowManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Fetches the definitions in the background, once. The load is asynchronous; when it
        /// completes, <paramref name="onReady"/> is posted to the calling thread's dispatcher
        /// with BeginInvoke.
        /// </summary>
        public static void Warm(IConnectionMaster connectionMaster, Action onReady)
        {
            if (_manager != null)
            {
                onReady?.Invoke();
                return;
            }

            // Only one load is ever started. A second caller before it completes gets no callback,
            // and a null connection just leaves the tags as they are.
            if (_requested || connectionMaster == null)
                return;

            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            try
            {
                _requested = true;

                var loader = new ConfigurationWindowManager();
                // The callback may run on another thread, so _manager is set directly but onReady
                // is posted to the dispatcher captured from the calling thread.
                loader.LoadFromServer(connectionMaster, ConfigurationType.Alerts, delegate(ConfigurationWindowManager loaded)
                {
                    _manager = loaded;

                    if (onReady != null)
                        dispatcher.BeginInvoke(onReady);
                }, null, null, false);
            }
            catch (Exception)
            {
                // Not fatal - the preview simply keeps showing tags, which Describe already does.
                _requested = false;
            }
        }

        /// <summary>
        /// Whether pasted text is plausibly a strategy configuration at all - recognised by its
        /// field names, never by a catalogue of alerts.
        /// </summary>
        public static bool LooksLikeConfig(string config)
        {
            if (string.IsNullOrWhiteSpace(config))
                return false;

            // An alert ("Sh_..."), a filter ("Min...", "Max..."), the form marker or the
            // window name.
            return config.Split('&').Any(part =>
            {
                string key = part.Split('=')[0];
                return key.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith("Min", StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith("Max", StringComparison.OrdinalIgnoreCase)
                    || key.Equals("form", StringComparison.OrdinalIgnoreCase)
                    || key.Equals("WN", StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>The server's filters, in order; empty until the definitions have loaded.</summary>
        public static IList<Filter> Filters
        {
            get { return Manager?.FiltersInOrder ?? new List<Filter>(); }
        }
    }
}
