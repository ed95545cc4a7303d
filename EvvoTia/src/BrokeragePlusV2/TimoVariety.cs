using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Variety for the spoken calls, and a guard against repeating them.
    ///
    /// Two reasons to vary, and they are not the same:
    ///
    ///  - Variety per DAY, chosen by hash. Not a randomizer - the same key on
    ///    the same day always gives the same pick. The hash is over the day,
    ///    so it still changes every morning.
    ///
    ///  - Variety per MOMENT, for calls that keep repeating. The hash is over
    ///    the minute, so the pick changes from minute to minute.
    ///
    /// A chatter call that repeats the same shape within the quiet period is
    /// withheld - not rewritten. Events are never withheld.
    /// </summary>
    public static class TimoVariety
    {
        /// <summary>One pick per day. Same key, same day: the same pick every session.</summary>
        public static string Daily(DateTime? day, string key, params string[] options)
        {
            if (options == null || options.Length == 0) return "";
            if (day == null) return options[0];
            // Days since Epoch plus the key's hash; the mask clears the sign bit so the modulo
            // never gives a negative index. Days before Epoch go negative but are masked the same
            // way.
            int h = (int)(day.Value.Date - Epoch).TotalDays + Hash(key);
            return options[(h & int.MaxValue) % options.Length];
        }

        /// <summary>
        /// Only an anchor for counting days and minutes; any fixed date gives the same variety.
        /// </summary>
        static readonly DateTime Epoch = new DateTime(2026, 1, 1);

        /// <summary>
        /// One pick per minute, for things that can fire repeatedly. The minute
        /// is in the hash, so the same call later in the session can read
        /// differently.
        /// </summary>
        public static string Moment(DateTime? at, string key, params string[] options)
        {
            if (options == null || options.Length == 0) return "";
            if (at == null) return options[0];
            // TotalMinutes is cast to int, so every reading within the same minute lands on the
            // same pick.
            int h = (int)(at.Value - Epoch).TotalMinutes + Hash(key);
            return options[(h & int.MaxValue) % options.Length];
        }

        static int Hash(string key)
        {
            int h = 17; string k = key ?? "";
            for (int i = 0; i < k.Length; i++) h = h * 31 + k[i];
            // Kept to 16 bits so adding it to the day or minute count stays well inside int range.
            // A null key hashes like an empty one.
            return h & 0xFFFF;
        }

        /// <summary>
        /// Twenty minutes. A chatter call of the same shape within this period
        /// is withheld. Events are exempt: they are never withheld.
        /// </summary>
        public const double QuietMinutes = 20;

        /// <summary>The call with every number in it replaced by N.</summary>
        public static string Shape(string call)
        {
            // Calls that differ only in their figures share a shape, for example "AAPL up $1.25"
            // and "AAPL up $3.40" both become "AAPL up N".
            return Numbers.Replace(call ?? "", "N").Trim();
        }

        /// <summary>
        /// Takes an optional sign and dollar sign, digits with thousands commas, decimals, and a
        /// trailing % or x, so "-$1,234.50" and "2.5x" each collapse to one N.
        /// </summary>
        static readonly Regex Numbers = new Regex(@"[-+]?\$?\d[\d,]*(?:\.\d+)?%?x?",
            RegexOptions.Compiled);

        /// <summary>
        /// A rate limiter keyed by account and the call's shape, so calls that
        /// differ only by their numbers count as the same call.
        /// </summary>
        public sealed class Guard
        {
            readonly Dictionary<string, DateTime> _last =
                new Dictionary<string, DateTime>(StringComparer.Ordinal);

            /// <summary>
            /// Events are never withheld. Chatter is, when the same shape was
            /// allowed within the quiet period.
            /// </summary>
            public bool Allow(string account, DateTime at, string call, bool isEvent)
            {
                if (string.IsNullOrEmpty(call)) return false;
                // An empty call is refused before the event check, so even an event with no text
                // never passes.
                if (isEvent) return true;  // chatter is policed; events are not

                string k = account + "|" + Shape(call);
                DateTime prior;
                // A time earlier than the one stored does not withhold; the call passes and the
                // stored time moves back to it.
                if (_last.TryGetValue(k, out prior) && at >= prior
                    && (at - prior).TotalMinutes < QuietMinutes)
                    return false;

                // Only calls that are allowed are recorded, so withheld repeats never push the
                // quiet period forward.
                _last[k] = at;
                // Clearing everything once past 2000 keys also forgets recent calls, so one repeat
                // may pass early right after a clear.
                if (_last.Count > 2000) _last.Clear();  // a session, not a history
                return true;
            }
        }
    }
}
