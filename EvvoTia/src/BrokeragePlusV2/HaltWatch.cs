using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DalneVia.Clients.MarketData;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Whether a symbol is halted, from the market data service's halts
    /// and resumes.</summary>
    public static class HaltWatch
    {
        /// <summary>
        /// AskSeconds limits how often one symbol is asked; TrustSeconds is how old an answer may
        /// be before Halted returns null; ConfirmSeconds is how long after a warning a second press
        /// still sends.
        /// </summary>
        public const int AskSeconds = 10;
        public const int TrustSeconds = 30;
        public const int ConfirmSeconds = 15;

        private sealed class Seen
        {
            public bool Halted;
            public DateTime At;
        }

        private static readonly ConcurrentDictionary<string, Seen> _seen =
            new ConcurrentDictionary<string, Seen>(StringComparer.OrdinalIgnoreCase);

        private static readonly ConcurrentDictionary<string, DateTime> _asked =
            new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        private static readonly ConcurrentDictionary<string, DateTime> _warned =
            new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether this symbol is halted, as far as has been asked about.
        /// Null means NOT KNOWN.</summary>
        public static bool? Halted(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return null;
            // Every read also starts a new ask, within the ask limit, so an answer goes stale only
            // if the service stops replying.
            Ask(symbol);
            Seen s;
            if (!_seen.TryGetValue(symbol, out s) || (DateTime.Now - s.At).TotalSeconds > TrustSeconds)
                return null;
            return s.Halted;
        }

        /// <summary>Ask about every symbol given, once each. Each symbol is asked
        /// once per window, so giving this the whole list every few seconds costs
        /// one MarketDataClient call per symbol per window.</summary>
        public static void Watch(IEnumerable<string> symbols)
        {
            foreach (var s in (symbols ?? Enumerable.Empty<string>())
                .Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase))
                Ask(s);
        }

        private static void Ask(string symbol)
        {
            var now = DateTime.Now;
            DateTime last;
            // The ask time is recorded before the call is made, so a failing or missing client is
            // not asked again until the window has passed.
            if (_asked.TryGetValue(symbol, out last) && (now - last).TotalSeconds < AskSeconds)
                return;
            _asked[symbol] = now;
            try
            {
                if (!MarketDataClient.Created)
                    return;
                MarketDataClient.Instance.GetHaltsResumes(symbol, false, halts =>
                {
                    try
                    {
                        // The answer arrives in a callback and is stamped with the time it came
                        // in, not the time it was asked.
                        _seen[symbol] = new Seen { Halted = IsHaltedNow(halts), At = DateTime.Now };
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                });
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>The LAST recorded event for the symbol, and whether it says the
        /// security is halted right now. Reading the first entry instead would call
        /// any symbol that was ever halted halted.</summary>
        public static bool IsHaltedNow(IEnumerable<HaltResume> halts)
        {
            var last = (halts ?? Enumerable.Empty<HaltResume>())
                .Where(h => h != null)
                .OrderByDescending(h => h.Time)
                .FirstOrDefault();
            return last != null && string.Equals(last.Type, "Halted", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Second press or it goes: the same key, inside the window. The key
        /// has to name the ACCOUNT - a trader with two accounts open can press for one
        /// right after the other's warning and that is a different trade.</summary>
        public static bool AddMayGo(string key, DateTime now)
        {
            DateTime warned;
            // The warning is always taken out, so a third press after a successful send warns
            // again; a late press counts as a new first press.
            if (_warned.TryRemove(key ?? "", out warned) && (now - warned).TotalSeconds <= ConfirmSeconds)
                return true;
            // Null and empty keys share one entry.
            _warned[key ?? ""] = now;
            return false;
        }

        /// <summary>The hold-back line for an order that was not sent.</summary>
        public static string HeldBackLine(string symbol)
        {
            return "NOT SENT: " + symbol + " is HALTED. A market order waits and fills at the "
                + "reopen, at whatever price that is - it can be far from the last price. Press "
                + "again within " + ConfirmSeconds + " seconds to send it anyway.";
        }

        /// <summary>The phrasing for the exit buttons: an exit also fills at the
        /// reopen.</summary>
        public static string ExitWaitsLine(string symbol)
        {
            return symbol + " is HALTED: this exit can't fill until it reopens, and it fills at the reopen price.";
        }
    }
}
