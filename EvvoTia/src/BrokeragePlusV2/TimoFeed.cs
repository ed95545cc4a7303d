using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The lists a player feeds TIGmo from, saved per account as JSON, and the lines TIGmo says about them.
    /// </summary>
    public static class TimoFeed
    {
        /// <summary>What TIGmo names a rule it built from its own.</summary>
        public const string RulePrefix = "TIGmo + ";

        /// <summary>What a player should recognise as one of TIGmo's - the exact prefix, not merely its starting characters.</summary>
        public static bool IsFed(string ruleOrArmName)
        {
            // Ordinal, case-sensitive match, so "tigmo + x" is not treated as fed.
            return !string.IsNullOrEmpty(ruleOrArmName) && ruleOrArmName.StartsWith(RulePrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The title TIGmo fed this under, without the "TIGmo + " prefix and anything from " [" on
        /// ("TIGmo + TIGmo Movers [10]" -> "TIGmo Movers"). A name without the prefix comes back as it is.
        /// </summary>
        public static string TitleOf(string ruleOrArmName)
        {
            if (!IsFed(ruleOrArmName)) return ruleOrArmName ?? "";
            string s = ruleOrArmName.Substring(RulePrefix.Length);
            int b = s.IndexOf(" [", StringComparison.Ordinal);
            // The " [" cut only applies past the first character, and the result is trimmed.
            return (b > 0 ? s.Substring(0, b) : s).Trim();
        }

        public sealed class Saved
        {
            public string Title;
            public string Config;
            public string Sort;
        }

        public static Dictionary<string, List<Saved>> Read(string json)
        {
            try
            {
                // Blank JSON yields an empty map instead of a deserializer call.
                var d = string.IsNullOrWhiteSpace(json) ? null
                    : JsonConvert.DeserializeObject<Dictionary<string, List<Saved>>>(json);
                return d == null ? new Dictionary<string, List<Saved>>(StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, List<Saved>>(d, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception) { return new Dictionary<string, List<Saved>>(StringComparer.OrdinalIgnoreCase); }
        }

        public static string Write(Dictionary<string, List<Saved>> saved)
        {
            return JsonConvert.SerializeObject(saved ?? new Dictionary<string, List<Saved>>());
        }

        public static List<Saved> For(string json, string account)
        {
            List<Saved> v;
            return string.IsNullOrEmpty(account) || !Read(json).TryGetValue(account, out v)
                ? new List<Saved>() : (v ?? new List<Saved>());
        }

        /// <summary>Saves a list for the account, replacing any with the same config.</summary>
        public static string Add(string json, string account, Saved list)
        {
            // Bad input returns the JSON unchanged, so a list needs an account and a non-blank
            // config to be stored.
            if (string.IsNullOrEmpty(account) || list == null || string.IsNullOrWhiteSpace(list.Config)) return json;
            var d = Read(json); List<Saved> v;
            if (!d.TryGetValue(account, out v) || v == null) d[account] = v = new List<Saved>();
            // Config matching is exact and case-sensitive; null entries are cleared at the same
            // time.
            v.RemoveAll(x => x == null || string.Equals(x.Config, list.Config, StringComparison.Ordinal));
            v.Add(list);
            return Write(d);
        }

        /// <summary>By config, or by title when no config is given - whichever the caller has to hand.</summary>
        public static string Remove(string json, string account, string config, string title = null)
        {
            var d = Read(json); List<Saved> v;
            // An unknown account returns the input unchanged, not a re-serialized copy.
            if (string.IsNullOrEmpty(account) || !d.TryGetValue(account, out v) || v == null) return json;
            // Title matching applies only when no config is given, so a config is never widened
            // into a title match.
            v.RemoveAll(x => x == null || ((!string.IsNullOrEmpty(config) && string.Equals(x.Config, config, StringComparison.Ordinal))
                || (string.IsNullOrEmpty(config) && !string.IsNullOrEmpty(title) && string.Equals(x.Title, title, StringComparison.Ordinal))));
            // An account left with no lists is dropped from the map entirely.
            if (v.Count == 0) d.Remove(account);
            return Write(d);
        }

        /// <summary>What it says for itself, once - same rule as every other line, informing.</summary>
        public static string WatchingLine(string title)
        {
            return "I'm also picking from your \"" + title + "\" list now - same rules as always.";
        }

        /// <summary>Said when a name came from a fed list - so a player can see where it came from.</summary>
        public static string FromLine(string symbol, string title)
        {
            return symbol + " came from your \"" + title + "\" list.";
        }

        public static string OffLine(string title)
        {
            return "Done with your \"" + title + "\" list - it's off my radar.";
        }
    }
}
