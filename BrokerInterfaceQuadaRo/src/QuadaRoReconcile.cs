using System;
using System.Collections.Generic;

namespace BrokerInterfaceQuadaRo
{
    /// <summary>
    /// Decides when a share count that differs between CyleNia and a QuadaRo portfolio refresh is
    /// worth reporting. A symbol that was reported on (an order, fill or position message) since
    /// the account's last refresh is left alone, as is one with an order in flight. A difference
    /// is due when two refreshes in a row find the same counts, and it is reported once: again
    /// only after the counts have changed.
    /// </summary>
    public class QuadaRoReconcile
    {
        private readonly object _gate = new object();
        /// <summary>
        /// Last report per account and symbol.
        /// </summary>
        private readonly Dictionary<string, DateTime> _noted = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The clock of each account's previous refresh.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastRefresh = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Differences seen on the previous refresh: ours and QuadaRo's counts.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, int>> _seen = new Dictionary<string, Tuple<int, int>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Differences already reported.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, int>> _reported = new Dictionary<string, Tuple<int, int>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Note that QuadaRo just reported on the symbol in the account.
        /// </summary>
        public void Note(string account, string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            lock (_gate) _noted[Key(account, symbol)] = DateTime.UtcNow;
        }

        /// <summary>
        /// The time of a refresh, taken before its answer is processed.
        /// </summary>
        public DateTime Clock() => DateTime.UtcNow;

        /// <summary>
        /// The symbols of the account whose difference is due for a report, with QuadaRo's count.
        /// </summary>
        /// <param name="brokerShares">QuadaRo's share count per symbol.</param>
        /// <param name="ourShares">CyleNia's count of a symbol; null when it holds no position.</param>
        /// <param name="inFlight">Whether the symbol has an order in flight.</param>
        /// <param name="clock">The refresh's time, from <see cref="Clock"/>.</param>
        public List<KeyValuePair<string, int>> Due(string account, Dictionary<string, int> brokerShares,
            Func<string, int?> ourShares, Func<string, bool> inFlight, DateTime clock)
        {
            var due = new List<KeyValuePair<string, int>>();
            lock (_gate)
            {
                _lastRefresh.TryGetValue(account ?? "", out var previous);
                _lastRefresh[account ?? ""] = clock;

                foreach (var pair in brokerShares)
                {
                    var key = Key(account, pair.Key);
                    var ours = ourShares(pair.Key);
                    // A report since the previous refresh (or during this one) means the counts may
                    // still be moving.
                    var recent = _noted.TryGetValue(key, out var noted) && noted >= previous;
                    if (ours == null || ours.Value == pair.Value || recent || inFlight(pair.Key))
                    {
                        _seen.Remove(key);
                        if (ours == null || ours.Value == pair.Value) _reported.Remove(key);
                        continue;
                    }

                    var counts = Tuple.Create(ours.Value, pair.Value);
                    var seenBefore = _seen.TryGetValue(key, out var seen) && seen.Equals(counts);
                    _seen[key] = counts;
                    if (!seenBefore) continue;
                    if (_reported.TryGetValue(key, out var reported) && reported.Equals(counts)) continue;

                    _reported[key] = counts;
                    due.Add(new KeyValuePair<string, int>(pair.Key, pair.Value));
                }
            }

            return due;
        }

        public void Clear()
        {
            lock (_gate)
            {
                _noted.Clear();
                _lastRefresh.Clear();
                _seen.Clear();
                _reported.Clear();
            }
        }

        private static string Key(string account, string symbol) => (account ?? "") + "|" + symbol;
    }
}
