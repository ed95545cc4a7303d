// CALRAREL'S TAPE - the running tally of what the trades have earned or given
// back over the day, one step at every exit, oldest to newest, with the
// total on the last one.

using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>A kept tape: at most one sample every EverySeconds, up to
    /// MaxSamples (about sixteen hours at that rate), thread safe.</summary>
    public sealed class CalrarelTape
    {
        public sealed class Sample
        {
            public DateTime At;
            public double Total;
            // What every symbol had made by this point.
            public Dictionary<string, double> BySymbol = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Where the market was at this same moment, when known.
            public double? Market5m;
            public double? Market15m;
            public double? MarketDay;
        }

        public const int EverySeconds = 20;
        public const int MaxSamples = 3000;

        readonly List<Sample> _samples = new List<Sample>();

        /// <summary>A tape of one day from a day's exits: each exit is a
        /// sample, in order, at its own time (clamped to start and end),
        /// carrying the running total. From "start" until the first exit the
        /// total is 0, and the last total is carried to "end".</summary>
        public static List<Sample> FromExits(DateTime start, DateTime end,
            IEnumerable<KeyValuePair<DateTime, TimoRecap.Name>> exits)
        {
            // The first sample sits at start with a total of 0, so the tape always begins at zero.
            var steps = new List<Sample> {
                new Sample { At = start }        // a day with nothing closed is genuinely zero
            };
            double running = 0;
            // The running total per symbol, kept in step with the grand
            // total.
            var bySymbol = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in (exits ?? Enumerable.Empty<KeyValuePair<DateTime, TimoRecap.Name>>())
                             .Where(e => e.Value != null).OrderBy(e => e.Key))
            {
                // Exits outside [start, end] are pinned to the nearest edge, but their profit
                // still counts toward the running total.
                DateTime at = e.Key < start ? start : (e.Key > end ? end : e.Key);
                running += e.Value.Today;
                double have;
                bySymbol.TryGetValue(e.Value.Symbol ?? "", out have);
                bySymbol[e.Value.Symbol ?? ""] = have + e.Value.Today;
                steps.Add(new Sample { At = at, Total = running,
                    BySymbol = new Dictionary<string, double>(bySymbol, StringComparer.OrdinalIgnoreCase) });
            }
            // the day's own last value, up to the end of the day.
            if (steps.Last().At < end)
                steps.Add(new Sample { At = end, Total = running, BySymbol = bySymbol });
            return steps;
        }

        /// <summary>Keeps one sample for what the trades made at that moment,
        /// when the last one is EverySeconds old or more. Returns whether a
        /// sample was kept.</summary>
        public bool Add(DateTime at, IEnumerable<CalrarelTrade> trades,
            double? market5m = null, double? market15m = null, double? marketDay = null)
        {
            lock (_samples)
            {
                // Samples closer together than EverySeconds are dropped, which limits the tape to
                // about one every 20 seconds.
                if (_samples.Count > 0
                    && (at - _samples[_samples.Count - 1].At).TotalSeconds < EverySeconds)
                    return false;
                var s = new Sample { At = at, Market5m = market5m, Market15m = market15m, MarketDay = marketDay };
                foreach (var t in trades ?? Enumerable.Empty<CalrarelTrade>())
                {
                    if (t == null || t.Symbol == null) continue;
                    double have;
                    s.BySymbol.TryGetValue(t.Symbol, out have);
                    s.BySymbol[t.Symbol] = have + t.Profit;
                    s.Total += t.Profit;
                }
                _samples.Add(s);
                // Once full, the oldest sample is dropped; 3000 samples at 20 seconds cover about
                // 16.7 hours.
                if (_samples.Count > MaxSamples) _samples.RemoveAt(0);
                return true;
            }
        }

        /// <summary>Whatever has been kept, in order.</summary>
        public List<Sample> Samples()
        {
            // A copy is returned so callers can read it without holding the lock.
            lock (_samples) return _samples.ToList();
        }
    }
}
