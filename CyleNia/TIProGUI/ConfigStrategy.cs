using System;
using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The strategy a configuration window edits: the settings of a config string
    /// ("form=1&amp;Sh_NHP=on&amp;MinPrice=5&amp;WN=My+Window"), as keys and decoded values in the
    /// string's order. MakeConfigString writes them back out.
    /// </summary>
    public class ConfigStrategy
    {
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        public ConfigStrategy(string config)
        {
            foreach (string part in (config ?? "").Split('&'))
            {
                if (part == "")
                {
                    continue;
                }
                string[] pair = part.Split(new[] { '=' }, 2);
                _values.Add(new KeyValuePair<string, string>(Decode(pair[0]), pair.Length > 1 ? Decode(pair[1]) : ""));
            }
        }

        /// <summary>
        /// The keys and values, in order.
        /// </summary>
        public IList<KeyValuePair<string, string>> Values
        {
            get { return _values.AsReadOnly(); }
        }

        /// <summary>
        /// The value of a key, or null when the strategy does not set it.
        /// </summary>
        public string Get(string key)
        {
            foreach (KeyValuePair<string, string> pair in _values)
            {
                if (pair.Key == key)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets a key, in its old place when it was set; an empty or null value removes it.
        /// </summary>
        public void Set(string key, string value)
        {
            int index = _values.FindIndex(pair => pair.Key == key);
            _values.RemoveAll(pair => pair.Key == key);
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            KeyValuePair<string, string> entry = new KeyValuePair<string, string>(key, value);
            if (index >= 0 && index <= _values.Count)
            {
                _values.Insert(index, entry);
            }
            else
            {
                _values.Add(entry);
            }
        }

        /// <summary>
        /// Removes every key that matches.
        /// </summary>
        public void RemoveAll(Func<string, bool> match)
        {
            _values.RemoveAll(pair => match(pair.Key));
        }

        /// <summary>
        /// The config string of the strategy.
        /// </summary>
        public string MakeConfigString()
        {
            return string.Join("&", _values.Select(pair => Encode(pair.Key) + "=" + Encode(pair.Value)));
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static string Encode(string text)
        {
            return Uri.EscapeDataString(text).Replace("%20", "+");
        }
    }
}
