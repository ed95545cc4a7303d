using System;
using System.Collections.Generic;

namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// A config string read against the definitions a ConfigurationWindowManager loaded: its keys and
    /// decoded values ("form=1&amp;Sh_NHP=on&amp;MinPrice=5&amp;WN=My+Window" gives form, Sh_NHP, MinPrice and
    /// WN), in the string's order. AlertStrategy sorts them into alerts and filters.
    /// </summary>
    public class ConfigurationSettings
    {
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        internal ConfigurationSettings(ConfigurationWindowManager manager, string config)
        {
            Manager = manager;
            Config = config ?? "";
            foreach (string part in Config.Split('&'))
            {
                if (part == "")
                    continue;
                string[] pair = part.Split(new[] { '=' }, 2);
                _values.Add(new KeyValuePair<string, string>(Decode(pair[0]), pair.Length > 1 ? Decode(pair[1]) : ""));
            }
        }

        /// <summary>
        /// The manager whose alert and filter definitions the settings are read with.
        /// </summary>
        public ConfigurationWindowManager Manager { get; }

        /// <summary>
        /// The config string itself.
        /// </summary>
        public string Config { get; }

        /// <summary>
        /// The keys and values, in order.
        /// </summary>
        public IList<KeyValuePair<string, string>> Values
        {
            get { return _values.AsReadOnly(); }
        }

        /// <summary>
        /// The value of a key (the last one, if it is there twice), or null.
        /// </summary>
        public string Get(string key)
        {
            string value = null;
            foreach (KeyValuePair<string, string> pair in _values)
                if (pair.Key == key)
                    value = pair.Value;
            return value;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
