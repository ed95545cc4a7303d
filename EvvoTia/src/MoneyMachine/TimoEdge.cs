using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// A strategy's edge: how often it wins and its profit factor over a number of trades, as
    /// TIGmo reported it or as measured from the journal. A lineup is ranked by it - strategies
    /// without an edge are dropped, the rest sized by how strong their edge is.
    /// </summary>
    internal sealed class TimoEdge
    {
        /// <summary>Where an edge comes from.</summary>
        public enum From { TigmoReported, Journal }

        /// <summary>Fewer trades than this and the edge is not known yet.</summary>
        public const int MinTrades = 20;

        /// <summary>A profit factor this high or more gets the full size.</summary>
        public const double FullSizeProfitFactor = 2.0;

        public From Source;
        public int N;
        public double WinRate;
        public double ProfitFactor;

        public bool Known { get { return N >= MinTrades; } }

        public string Words()
        {
            return (WinRate * 100).ToString("0", CultureInfo.InvariantCulture) + "% winners, profit factor "
                + ProfitFactor.ToString("0.00", CultureInfo.InvariantCulture) + " over " + N + " trades";
        }

        /// <summary>One strategy of a ranked lineup: its edge, its size, or why it is out.</summary>
        public sealed class Ranked
        {
            public TimoLineup.Strategy Strategy;
            public TimoEdge Edge;
            public double Size;
            public string Dropped;
        }

        /// <summary>The edge TIGmo reported with the strategy; null when it reported none.</summary>
        public static TimoEdge OfScore(TimoLineup.Strategy s)
        {
            if (s?.Score == null || s.Score.Trades <= 0) return null;
            return new TimoEdge { Source = From.TigmoReported, N = s.Score.Trades, WinRate = s.Score.WinRate, ProfitFactor = s.Score.ProfitFactor };
        }

        /// <summary>The edge measured from a list of net profits per trade.</summary>
        public static TimoEdge FromProfits(List<double> profits, From source)
        {
            var list = profits ?? new List<double>();
            double won = list.Where(p => p > 0).Sum();
            double lost = -list.Where(p => p < 0).Sum();
            return new TimoEdge
            {
                Source = source,
                N = list.Count,
                WinRate = list.Count == 0 ? 0 : list.Count(p => p > 0) / (double)list.Count,
                ProfitFactor = lost > 0 ? won / lost : (won > 0 ? FullSizeProfitFactor * 5 : 0)
            };
        }

        /// <summary>The better of two edges: a known one over an unknown one, then the higher profit factor, then more trades.</summary>
        public static TimoEdge Best(TimoEdge a, TimoEdge b)
        {
            if (a == null) return b;
            if (b == null) return a;
            if (a.Known != b.Known) return a.Known ? a : b;
            if (a.Known) return a.ProfitFactor >= b.ProfitFactor ? a : b;
            return a.N >= b.N ? a : b;
        }

        /// <summary>
        /// Ranks the strategies: a known edge with a profit factor under 1 is dropped, as is a
        /// strategy losing over its recent trades; the rest are sized from minSize (no known
        /// edge yet) up to 1 (profit factor FullSizeProfitFactor or more).
        /// </summary>
        public static List<Ranked> Rank(IEnumerable<TimoLineup.Strategy> strategies, Func<TimoLineup.Strategy, TimoEdge> edgeOf,
            Func<TimoLineup.Strategy, List<double>> recentProfits, double minSize)
        {
            var ranked = new List<Ranked>();
            foreach (var s in strategies ?? Enumerable.Empty<TimoLineup.Strategy>())
            {
                var r = new Ranked { Strategy = s, Edge = edgeOf(s), Size = minSize };
                List<double> recent = recentProfits(s);
                if (r.Edge != null && r.Edge.Known)
                {
                    if (r.Edge.ProfitFactor < 1)
                    {
                        r.Dropped = "profit factor " + r.Edge.ProfitFactor.ToString("0.00", CultureInfo.InvariantCulture) + " is under 1";
                    }
                    else
                    {
                        double strength = (r.Edge.ProfitFactor - 1) / (FullSizeProfitFactor - 1);
                        r.Size = Math.Max(minSize, Math.Min(1d, minSize + (1d - minSize) * strength));
                    }
                }
                if (r.Dropped == null && recent != null && recent.Count >= MinTrades && recent.Sum() < 0)
                {
                    r.Dropped = "losing over its last " + recent.Count + " trades";
                }
                ranked.Add(r);
            }
            return ranked.OrderBy(r => r.Dropped != null).ThenByDescending(r => r.Size)
                .ThenByDescending(r => r.Edge?.ProfitFactor ?? 0).ToList();
        }

        /// <summary>The lineup with the dropped strategies out and the rest at their sizes; null when none is left.</summary>
        public static TimoLineup Apply(TimoLineup lineup, List<Ranked> ranked)
        {
            var kept = (ranked ?? new List<Ranked>()).Where(r => r.Dropped == null).ToList();
            if (lineup == null || kept.Count == 0) return null;
            var applied = new TimoLineup
            {
                Version = lineup.Version,
                TradingDay = lineup.TradingDay,
                BuiltAt = lineup.BuiltAt,
                Source = lineup.Source,
                RecipeHidden = lineup.RecipeHidden
            };
            foreach (var r in kept)
            {
                var copy = r.Strategy.Copy();
                copy.Size = r.Size;
                applied.Strategies.Add(copy);
            }
            return applied;
        }
    }
}
