using System;
using System.Collections.Generic;

namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// What a config asks for, sorted out: the alerts it turns on (Sh_X=on), the quality it asks of those
    /// alerts (QX=value), and the minimum (MinX=value) and maximum (MaxX=value) it sets on filters. Alerts and
    /// filters come from the definitions of the settings' manager; an alert the server did not describe is
    /// kept under its code, a bound on a filter it does not offer is left out.
    /// </summary>
    public class AlertStrategy
    {
        public AlertStrategy(ConfigurationSettings settings)
        {
            ConfigurationWindowManager manager = settings.Manager;
            foreach (KeyValuePair<string, string> pair in settings.Values)
            {
                if (pair.Key.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase) && pair.Value == "on")
                {
                    string code = pair.Key.Substring(3);
                    Alert alert = manager?.FindAlert(code) ?? new Alert { InternalCode = code, Description = code };
                    if (!Alerts.Contains(alert))
                        Alerts.Add(alert);
                }
            }
            foreach (Alert alert in Alerts)
            {
                string quality = settings.Get(alert.QualityCode);
                if (!string.IsNullOrEmpty(quality))
                    AlertQuality[alert] = quality;
            }
            foreach (KeyValuePair<string, string> pair in settings.Values)
            {
                if (pair.Value == "" || pair.Key.Length <= 3)
                    continue;
                Filter filter = manager?.FindFilter(pair.Key);
                if (null == filter)
                    continue;
                if (pair.Key == filter.MinCode)
                    MinFilters[filter] = pair.Value;
                else if (pair.Key == filter.MaxCode)
                    MaxFilters[filter] = pair.Value;
            }
        }

        /// <summary>
        /// The alerts turned on, in the config's order.
        /// </summary>
        public List<Alert> Alerts { get; } = new List<Alert>();

        /// <summary>
        /// The quality asked of an alert, as the config writes it, for the alerts that set one.
        /// </summary>
        public Dictionary<Alert, string> AlertQuality { get; } = new Dictionary<Alert, string>();

        /// <summary>
        /// The filters with a minimum, and the minimum as the config writes it.
        /// </summary>
        public Dictionary<Filter, string> MinFilters { get; } = new Dictionary<Filter, string>();

        /// <summary>
        /// The filters with a maximum, and the maximum as the config writes it.
        /// </summary>
        public Dictionary<Filter, string> MaxFilters { get; } = new Dictionary<Filter, string>();
    }
}
