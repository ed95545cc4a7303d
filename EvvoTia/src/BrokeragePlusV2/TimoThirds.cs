/*
 * Buys a dip in up to three thirds. The levels are 6%, 9% and 12% below the high, and the position
 * is sold off in parts at 15%, 20% and 25% below it. Read decides whether the first buy happens,
 * using the day's bars. The sizing methods cap each third so that a stop-out through every sell
 * level stays within a share of the per-trade loss limit. ClockCall decides once, after 90
 * minutes, whether to sell or let a winning position run. The remaining methods build the messages
 * for entry, adds, cuts, running and timing out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoThirds
    {
        /// <summary>
        /// Index 0 to 2 of each array is a buy level and a sell level. Callers' indexes are clamped
        /// into that range.
        /// </summary>
        public static readonly double[] Percents = { FirstPercent, SecondPercent, ThirdPercent };
        public static readonly double[] SellPercents = { 15.0, 20.0, 25.0 };

        public const double FirstPercent = 6.0;
        public const double SecondPercent = 9.0;
        public const double ThirdPercent = 12.0;
        public const int FlushMinutes = 30;
        public const int LastEntryMinutes = 150;
        public const int HoldMinutes = 90;
        public const double MaxLossShare = 0.85;

        public enum Clock
        {
            Wait,
            Sell,
            Run
        }

        /// <summary>
        /// Example: for a high of 20.00, the buy levels are 18.80, 18.20 and 17.60.
        /// </summary>
        public static double Level(double high, int i)
        {
            return high * (1 - Percents[Math.Max(0, Math.Min(2, i))] / 100.0);
        }

        /// <summary>
        /// For a high of 20.00, the sell levels are 17.00, 16.00 and 15.00. BuyFloor is the 16.00
        /// one.
        /// </summary>
        public static double SellLevel(double high, int i)
        {
            return high * (1 - SellPercents[Math.Max(0, Math.Min(SellPercents.Length - 1, i))] / 100.0);
        }

        public static double StopFor(double high)
        {
            return SellLevel(high, 0);
        }

        public static double BuyFloor(double high)
        {
            return SellLevel(high, 1);
        }

        public static int FirstCut(double high, double price)
        {
            // Returns 1 when the price is already at or below the first sell level, which moves
            // the stop to the second level. The 1e-6 tolerance counts a price that lands exactly
            // on a level as reached.
            return price <= SellLevel(high, 0) + 1e-6 ? 1 : 0;
        }

        public static int LevelsReached(double high, double price)
        {
            // At or below the 20% floor no thirds are bought. Example: a high of 20.00 and a price
            // of 18.00 passes 18.80 and 18.20, so the result is 2.
            if (!(high > 0) || !(price > 0) || price <= BuyFloor(high)) return 0;
            int n = 0;
            for (int i = 0; i < Percents.Length; i++)
                if (price <= Level(high, i) + 1e-6) n++;
            return n;
        }

        /// <summary>Dollars lost on a full position for each dollar spent on a third, across every level the
        /// price can stop out through.</summary>
        public static double LossPerThirdDollar()
        {
            // With an average sell point of 20%, the terms are about 0.1489, 0.1209 and 0.0909 for
            // the 6%, 9% and 12% buys, a total of about 0.3607.
            return Percents.Sum(p => 1 - (1 - SellPercents.Average() / 100.0) / (1 - p / 100.0));
        }

        /// <summary>Dollars for each third: a third of the position, cut so that a full stop-out loses no more
        /// than the constant's share of the maximum loss per trade.</summary>
        public static decimal ThirdDollars(decimal positionSize, decimal maxLossPerTrade)
        {
            if (positionSize <= 0) return 0;
            decimal dollars = positionSize / 3m;
            // Example: a position of 3000 gives a third of 1000. A loss limit of 300 caps it at
            // 300 × 0.85 / 0.3607 ≈ 706.91, which is then floored to whole cents.
            if (maxLossPerTrade > 0)
                dollars = Math.Min(dollars,
                    maxLossPerTrade * (decimal)MaxLossShare / (decimal)LossPerThirdDollar());
            return Math.Floor(dollars * 100m) / 100m;
        }

        public static decimal SharesFor(decimal thirdDollars, double price)
        {
            if (thirdDollars <= 0 || !(price > 0)) return 0;
            // Whole shares only. Example: 706.91 at 18.80 buys 37 shares.
            return Math.Floor(thirdDollars / (decimal)price);
        }

        public static bool TimeUp(DateTime firstFill, DateTime now)
        {
            return (now - firstFill).TotalMinutes >= HoldMinutes;
        }

        public static Clock ClockCall(DateTime firstFill, DateTime now, bool aboveCost, bool alreadyRunning)
        {
            // Once the position is running, the clock makes no further calls, so the sell-or-run
            // decision happens at most once.
            if (alreadyRunning) return Clock.Wait;
            if (!TimeUp(firstFill, now)) return Clock.Wait;
            return aboveCost ? Clock.Run : Clock.Sell;
        }

        public static TimoPullback.Read Read(string symbol, IList<TimoBar> bars, double last, long nowSec)
        {
            var none = new TimoPullback.Read { State = TimoPullback.State.None };
            if (bars == null || bars.Count < 2 || !(last > 0)) return none;

            // Bars stamped up to now are included, unlike the pivot reader, which waits for a
            // bar's minute to finish.
            var closed = bars.Where(x => x.T <= nowSec).ToList();
            if (closed.Count < 2) return none;

            var ackSec = closed[0].T;
            if ((nowSec - ackSec) / 60 > LastEntryMinutes) return none;

            double high = 0, low = double.MaxValue;
            long hiT = ackSec;
            foreach (var b in closed)
            {
                // The low resets to each new high bar's own low, so it tracks the lowest point
                // after the high.
                if (b.H > high) { high = b.H; hiT = b.T; low = b.L; }
                else if (b.L < low) low = b.L;
            }
            if (high <= 0) return none;
            // The live price can be below every bar's low, so it is folded in.
            low = Math.Min(low, last);
            long ageMin = (nowSec - hiT) / 60;
            // The high must be no more than 30 minutes old. An older drop is not chased.
            if (ageMin > FlushMinutes) return none;

            int thirds = LevelsReached(high, last);
            if (thirds == 0) return none;

            // The stop is normally the first sell level. If the price is already through it, the
            // stop is the second.
            double stop = SellLevel(high, FirstCut(high, last));
            return new TimoPullback.Read
            {
                State = TimoPullback.State.Go,
                Short = false,
                Extreme = high,
                Pullback = low,
                Stop = stop,
                Words = FirstLine(symbol, high, last, thirds, stop)
            };
        }

        public static string FirstLine(string symbol, double high, double price, int thirds, double stop)
        {
            // Example: thirds = 1 lists the next two buy levels (indexes 1 and 2), and thirds = 3
            // lists none.
            return symbol + " dropped " + Pct((high - price) / high * 100.0) + " off its " + P(high) +
                " high - I'm buying it in thirds. " +
                (thirds > 1 ? "That's " + thirds + " of my 3 buys right here at " + P(price)
                            : "First third here at " + P(price)) +
                (thirds < 3
                    ? ", more at " + string.Join(" and ",
                        Enumerable.Range(thirds, 3 - thirds).Select(i => P(Level(high, i)))) + " if it keeps coming"
                    : "") +
                (FirstCut(high, price) == 0
                    ? ". If it keeps falling I sell a third at " + P(SellLevel(high, 0)) + ", " +
                      P(SellLevel(high, 1)) + " and " + P(SellLevel(high, 2))
                    : ". If it keeps falling I sell half at " + P(SellLevel(high, 1)) +
                      " and the rest at " + P(SellLevel(high, 2))) +
                ", and I stay in as long as it's going.";
        }

        public static string AddLine(string symbol, int thirdNumber, double price, double stop)
        {
            return symbol + " came down to " + P(price) + " - buying my " +
                (2 == thirdNumber ? "second" : "third") + " third, cheaper. " +
                (thirdNumber < 3 ? "One more if it gets to the next level. " : "That's the whole position. ") +
                "I only start selling at " + P(stop) + ".";
        }

        public static string RunLine(string symbol)
        {
            return symbol + " is working after " + HoldMinutes +
                " minutes, so I'm staying in and letting it run. My stops stay where they are.";
        }

        public static string TimeLine(string symbol, double gainDollars)
        {
            return symbol + ": " + HoldMinutes + " minutes in the thirds - " +
                (gainDollars > 0 ? "it paid for staying in, and I'm out at market." :
                    "the bounce didn't come in time, so I'm out at market.");
        }

        public static string CutLine(string symbol, decimal sold, decimal left, double last, double? next)
        {
            return symbol + " came down to " + P(last) + ". I sold " + sold.ToString("N0", CultureInfo.InvariantCulture) +
                   " and kept " + left.ToString("N0", CultureInfo.InvariantCulture) +
                   " - less risk, and the rest gets its chance to come back." +
                   (next.HasValue ? " The next part goes only at " + P(next.Value) + "." : "");
        }

        private static string Pct(double v)
        {
            return v.ToString("0.0", CultureInfo.InvariantCulture) + "%";
        }

        private static string P(double v)
        {
            return "$" + v.ToString(v < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }
    }
}
