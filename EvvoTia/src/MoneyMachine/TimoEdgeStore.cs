using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.Logging;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Weighs each strategy of a lineup by its edge - the one TIGmo reported
    /// or the one measured from the journal - and sizes or drops it. The
    /// result is only used when BrokeragePlusV2Settings.TimoEdgeOn is set.
    /// </summary>
    internal static class TimoEdgeStore
    {
        /// <summary>45 calendar days comes to just over 30 trading days.</summary>
        public const int JournalDays = 45;

        /// <summary>The last read's words, for the window that shows it.</summary>
        public static string LastRead { get; private set; }

        /// <summary>
        /// The lineup the tab actually runs: each strategy ranked by its edge.
        /// With the switch off the ranking is described but not applied, and
        /// the lineup comes back as it was.
        /// </summary>
        public static TimoLineup Applied(TimoLineup lineup)
        {
            // Callers get null back for null input; no edge work is attempted.
            if (lineup == null) return null;
            try
            {
                var journal = JournalProfits(DateTime.Today, JournalDays);
                // The better of TIGmo's own figure and the one measured from
                // the journal.
                var edges = lineup.Strategies.ToDictionary(s => s,
                    s => TimoEdge.Best(TimoEdge.OfScore(s), TimoEdge.FromProfits(
                        journal.TryGetValue(s.Name ?? "", out var p) ? p : new List<double>(),
                        TimoEdge.From.Journal)));
                // A strategy whose best edge is TIGmo's reported figure is ranked without journal
                // profits, so the journal does not count twice against that figure.
                var ranked = TimoEdge.Rank(lineup.Strategies, s => edges[s], s =>
                        edges[s]?.Source == TimoEdge.From.TigmoReported ? null
                            : (journal.TryGetValue(s.Name ?? "", out var p) ? p : new List<double>()),
                    0.25);
                var decider = BrokeragePlusV2Settings.Instance.TimoEdgeOn;
                var applied = TimoEdge.Apply(lineup, ranked);
                LastRead = Words(ranked, decider, applied == null);
                TILogger.Information("TIGmo edge: " + LastRead, "TimoEdgeStore.Applied");
                // Only switched on and with an edge to act on does the ranked
                // lineup replace the one given.
                return decider && applied != null ? applied : lineup;
            }
            catch (Exception e) { e.ToString(); }
            // Any failure returns the lineup unchanged, so trading never halts because the edge
            // could not be read.
            return lineup;
        }

        /// <summary>net profit per trade, by strategy, over the window.</summary>
        public static Dictionary<string, List<double>> JournalProfits(DateTime today, int days)
        {
            var by = new Dictionary<string, List<double>>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < days; i++)
                foreach (var trade in TimoPlayLog.TradesOn(today.AddDays(-i), ""))
                {
                    var name = TimoLineup.NameOfRule(trade?.List);
                    if (name == null) continue;   // a close we did not open at all
                    if (!by.TryGetValue(name, out var profits)) by[name] = profits = new List<double>();
                    profits.Add(trade.Profit);
                }
            return by;
        }

        /// <summary>
        /// Describes each strategy's edge and its size or reason for being dropped, prefixed to
        /// show whether the switch was off or whether nothing had an edge.
        /// </summary>
        private static string Words(List<TimoEdge.Ranked> ranked, bool on, bool noneLeft)
        {
            var parts = ranked.Select(r => r.Strategy.Name + ": " +
                ((r.Edge?.Known ?? false)
                    ? r.Edge.Source + " " + r.Edge.Words()
                    : "edge not known yet (" + (r.Edge?.N ?? 0) + " trades)") +
                (r.Dropped != null ? " - out, " + r.Dropped : " - size " + r.Size.ToString("0.00")));
            return (on ? "" : "(off, not applied) ") +
                   (noneLeft ? "no strategy has an edge, kept the lineup; " : "") +
                   string.Join("; ", parts);
        }
    }
}
