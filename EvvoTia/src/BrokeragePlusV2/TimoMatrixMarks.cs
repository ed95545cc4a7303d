using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public sealed class MatrixMark
    {
        public enum MarkKind { SoftStop, PlannedEntry, Bargain }

        public string Key;
        public MarkKind Kind;
        public string Symbol;
        /// <summary>
        /// Carried through as given; this file never reads it.
        /// </summary>
        public object Account;
        public string AccountName;
        public bool IsBuy;
        public decimal? Price;
        public decimal Shares, Dollars;
        public DateTime Placed;
        public DateTime? NextChance;
        public string Strategy;
        public bool AtBroker;
        public DateTime? Until;
    }

    public static class TimoMatrixMarks
    {
        /// <summary>The sessions the matrix draws marks for: running ones
        /// that Timo owns.</summary>
        public static List<MoneyMachineSessionClass> DrawnSessions(
            IEnumerable<MoneyMachineSessionClass> sessions)
        {
            // Whose it is decides what the matrix may claim. A session Timo
            // owns is his to account for; one assigned to another engine is not.
            return (sessions ?? Enumerable.Empty<MoneyMachineSessionClass>())
                .Where(s => s != null && s.AutoTradingRunning && s.TimoOwnsThisSession)
                .ToList();
        }

        /// <summary>The stop an entry would be held by. Timo's own adaptive stop
        /// is written into exactly one of these once he manages the position.</summary>
        public static double? SoftStopOf(MoneyMachineSymbolPositionClass p)
        {
            if (p == null) return null;
            // Exactly one source is read: TradeWave first, then an activated trailing stop, else
            // the forced stop.
            double? stop = p.UseTradeWave ? p.TradeWaveStopPrice
                         : p.TrailingStopActivated ? p.TrailingStopAmount
                         : p.ForcedStopPrice;
            // Zero or below means no stop is set, so no mark is drawn.
            return stop.HasValue && stop.Value > 0 ? stop : null;
        }

        /// <summary>Timo's marks out of one account's sessions. planned is the
        /// window's most recent "could trade and chose not to" list: Timo's next
        /// entries for the symbols he has no open position in.</summary>
        public static List<MatrixMark> FromSession(
            IEnumerable<MoneyMachineSymbolPositionClass> positions,
            IEnumerable<TimoMatrix.Seen> planned,
            object account, string accountName, bool plannedShort,
            TimeSpan marketToMatrix, TimeSpan localToMatrix, DateTime now,
            // Whether the stop a position is held by is an order at the broker.
            Func<string, bool, bool> brokerStopFor = null)
        {
            var marks = new List<MatrixMark>();
            var open = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var p in positions ?? Enumerable.Empty<MoneyMachineSymbolPositionClass>())
            {
                if (p == null || !p.Open || string.IsNullOrEmpty(p.Symbol)) continue;
                // Recorded before the checks below, so a symbol still mid-entry or without a stop
                // still blocks a planned entry for it.
                open.Add(p.Symbol);

                // A position with no fill price is mid-entry: there is nothing
                // standing to manage yet.
                if (!p.EntryPriceUpdated) continue;
                double? stop = SoftStopOf(p);
                if (!stop.HasValue) continue;

                // Shorts hold negative shares; the mark shows size only, and the side comes from
                // IsBuy.
                decimal shares = Math.Abs(p.Shares);
                marks.Add(new MatrixMark
                {
                    Key = "timo-stop:" + accountName + ":" + p.Symbol,
                    Kind = MatrixMark.MarkKind.SoftStop,
                    Symbol = p.Symbol,
                    Account = account, AccountName = accountName,
                    IsBuy = p.ShortPosition,
                    Price = (decimal)stop.Value,
                    Shares = shares,
                    Dollars = shares * (decimal)stop.Value,
                    Placed = (p.EntryFilledTime ?? p.EntryTime) + marketToMatrix,
                    Strategy = p.StrategyName,
                    AtBroker = brokerStopFor != null && brokerStopFor(p.Symbol, p.ShortPosition)
                });
            }

            // One next-entry mark: of Timo's deferred entries, the one he ranks first.
            var next = (planned ?? Enumerable.Empty<TimoMatrix.Seen>())
                .Where(s => s != null && s.Why == TimoMatrix.WhyNot.Pacing
                            && !string.IsNullOrEmpty(s.Symbol) && !open.Contains(s.Symbol))
                .OrderBy(s => s.Rank)
                .FirstOrDefault();

            if (next != null)
            {
                // A short would sell at the bid and a long buy at the ask, falling back to last
                // when that side is not quoted.
                double px = plannedShort
                    ? (next.Bid > 0 ? next.Bid : next.Last)
                    : (next.Ask > 0 ? next.Ask : next.Last);
                marks.Add(new MatrixMark
                {
                    Key = "timo-next:" + accountName + ":" + next.Symbol,
                    Kind = MatrixMark.MarkKind.PlannedEntry,
                    Symbol = next.Symbol,
                    Account = account, AccountName = accountName,
                    IsBuy = !plannedShort,
                    Dollars = (decimal)Math.Max(0, next.SizeDollars),
                    Shares = px > 0 ? Math.Floor((decimal)next.SizeDollars / (decimal)px) : 0,
                    Placed = now,
                    NextChance = next.NextChance.HasValue ? next.NextChance.Value + localToMatrix : (DateTime?)null,
                    Strategy = next.Strategy
                });
            }
            return marks;
        }

        /// <summary>How far the price is from a stop, in percent of the stop.
        /// Positive while the stop still holds, negative once the price is
        /// through it.</summary>
        public static double? StopDistancePercent(bool stopIsBuy, decimal stop, decimal last)
        {
            if (stop <= 0 || last <= 0) return null;
            // For a sell stop at 50 with last 52 this is +4%; for a buy stop the sign flips so
            // holding is still positive.
            double raw = (double)((last - stop) / stop) * 100;
            return stopIsBuy ? -raw : raw;
        }

        // ----- The words -------------------------------------------------------

        public static string Head(MatrixMark mark)
        {
            if (mark == null) return "";
            string side = mark.IsBuy ? "buy " : "sell ";
            if (mark.Kind == MatrixMark.MarkKind.SoftStop)
                return "TIGmo's stop: " + side + mark.Shares.ToString("N0", CultureInfo.InvariantCulture) + " " + mark.Symbol + " at " + LimitOrderMatrixMath.PriceText(mark.Price ?? 0);
            return "TIGmo's next entry: " + side + "about " + LimitOrderMatrixMath.DollarsText(mark.Dollars) + " of " + mark.Symbol;
        }

        public static string Body(MatrixMark mark, decimal? last, DateTime now)
        {
            if (mark == null) return "";
            string where = mark.AtBroker ? "Resting at the broker as a stop order, managed by TIGmo"
                                         : "Held by TIGmo - not an order at the broker";

            if (mark.Kind == MatrixMark.MarkKind.PlannedEntry)
            {
                // A chance already past or unknown reads as "when its turn comes" rather than a
                // time in the past.
                string when = mark.NextChance.HasValue && mark.NextChance.Value > now
                    ? "next chance " + mark.NextChance.Value.ToString("h:mm tt", CultureInfo.InvariantCulture)
                      + " (in " + LimitOrderMatrixMath.SpanText(mark.NextChance.Value - now) + ")"
                    : "when its turn comes";
                // A planned entry is never at the broker, so its line always starts with the
                // not-an-order wording plus "yet".
                return where + " yet. TIGmo " + (mark.IsBuy ? "buys" : "shorts") + " at market " + when + ", if it still qualifies.";
            }

            double? away = last.HasValue && mark.Price.HasValue
                ? StopDistancePercent(mark.IsBuy, mark.Price.Value, last.Value) : null;
            string gap;
            if (away == null) { gap = "no live price yet"; }
            else
            {
                decimal dollars = Math.Abs(last.Value - (mark.Price ?? 0));
                // Under a dollar keeps up to four decimals so sub-penny gaps do not round to
                // $0.00.
                string cash = "$" + dollars.ToString(dollars < 1 ? "0.00##" : "N2", CultureInfo.InvariantCulture);
                string pct = Math.Abs(away.Value).ToString("0.0", CultureInfo.InvariantCulture) + "%";
                gap = away.Value >= 0
                    ? "the price is " + cash + " (" + pct + ") " + (mark.IsBuy ? "below" : "above") + " it - TIGmo " + (mark.IsBuy ? "buys back if it rises there" : "sells if it falls there")
                    : "the price is " + cash + " (" + pct + ") through it - TIGmo should be getting out";
            }
            return where + "; " + gap + ".";
        }
    }
}
