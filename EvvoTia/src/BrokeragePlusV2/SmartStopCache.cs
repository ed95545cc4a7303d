using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The smart stop distance (in dollars) last answered for each symbol, with when it came, so
    /// that a fresh enough figure is not asked of the server again.
    /// </summary>
    internal static class SmartStopCache
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, KeyValuePair<double, DateTime>> Known =
            new Dictionary<string, KeyValuePair<double, DateTime>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Keeps an answer for the symbol, stamped now.</summary>
        public static void Note(string symbol, double dollars)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return;
            lock (Gate)
                Known[symbol.Trim()] = new KeyValuePair<double, DateTime>(dollars, DateTime.UtcNow);
        }

        /// <summary>
        /// The symbol's figure when one is held that is no older than <paramref name="maxAgeSeconds"/>;
        /// false, with <paramref name="dollars"/> unchanged, otherwise.
        /// </summary>
        public static bool TryGet(string symbol, ref double dollars, double maxAgeSeconds)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return false;
            KeyValuePair<double, DateTime> known;
            lock (Gate)
            {
                if (!Known.TryGetValue(symbol.Trim(), out known))
                    return false;
            }
            if ((DateTime.UtcNow - known.Value).TotalSeconds > maxAgeSeconds)
                return false;
            dollars = known.Key;
            return true;
        }
    }
}
