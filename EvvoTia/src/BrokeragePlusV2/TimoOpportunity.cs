using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Opportunity cost, and only that.
    ///
    /// What stalls a position at no profit is not a loss, so the width between
    /// an entry and a stop never sees it: it just sits. Time is then the only
    /// thing that can say it.
    ///
    /// So the money is watched the way the stock is. A position is measured
    /// by how long it has gone without a NEW high in its profit, whether it
    /// ever made a meaningful gain, and whether it has given back most of it.
    /// </summary>
    public static class TimoOpportunity
    {
        /// <summary>The running best of one position.</summary>
        public sealed class Mark
        {
            public DateTime? BestAt;
            public double? BestPrice;
            public double? WorstPrice;
            /// <summary>
            /// Starts at MinValue, but Track compares against it only after BestAt is set, so the
            /// first reading always sets it.
            /// </summary>
            public double Best = double.MinValue;
        }

        /// <summary>
        /// The least a new high may exceed the previous best by, in dollars.
        /// </summary>
        public const double LeastNewHighDollars = 1.00;

        /// <summary>And never less than this, relative to what is being risked on it.</summary>
        public const double LeastNewHighOfCost = 0.0005;

        /// <summary>
        /// The most times a position is bought back after being let go.
        /// </summary>
        public const int MaxComebacks = 2;

        /// <summary>
        /// A position behind by more than the noise floor for this many minutes
        /// without a new high is judged a loser, before the stall window.
        /// </summary>
        public const double LoserMinutes = 20;

        /// <summary>
        /// Not under this in dollars: a position down a few cents is noise.
        /// </summary>
        public const double LoserNoiseDollars = 10;

        public static bool Track(Mark mark, double profit, double cost, DateTime now,
            double price = 0, bool isLong = true)
        {
            if (mark == null) return false;

            // the best and worst prices seen in the position's direction
            if (price > 0 && (mark.BestPrice == null || (isLong ? price > mark.BestPrice.Value : price < mark.BestPrice.Value)))
                mark.BestPrice = price;
            if (price > 0 && (mark.WorstPrice == null || (isLong ? price < mark.WorstPrice.Value : price > mark.WorstPrice.Value)))
                mark.WorstPrice = price;

            // The required step grows with size. At $10,000 cost it is max(1, 5) = $5; under
            // $2,000 the $1 floor applies.
            double floor = Math.Max(LeastNewHighDollars, Math.Abs(cost) * LeastNewHighOfCost);
            // The first reading always sets the best, even a loss. After that, only a profit at
            // least floor above the best counts, so small gains do not restart the stall clock.
            if (mark.BestAt == null || profit >= mark.Best + floor)
            {
                mark.Best = profit;
                mark.BestAt = now;
                return true;
            }
            return false;
        }

        /// <summary>The money's last REAL event: a new high, or entry.</summary>
        public static DateTime LastProgress(Mark mark, DateTime enteredAt)
        {
            // A best set before the entry time is ignored, and progress counts from the entry.
            return mark != null && mark.BestAt != null && mark.BestAt.Value > enteredAt
                ? mark.BestAt.Value : enteredAt;
        }

        /// <summary>The moment at which staying there is a stall.</summary>
        public static DateTime StallAt(Mark mark, DateTime enteredAt, int stallMinutes)
        {
            // Uses at least one minute, so a zero window still gives a moment after the last
            // progress.
            return LastProgress(mark, enteredAt).AddMinutes(Math.Max(1, stallMinutes));
        }

        public static bool Stalled(Mark mark, DateTime enteredAt, DateTime now, int stallMinutes)
        {
            // A window of zero or less never stalls.
            return stallMinutes > 0 && now >= StallAt(mark, enteredAt, stallMinutes);
        }
        public enum Verdict { Keep, DeadMoney, Faded, StalledFlag, LoserTooLong }

        /// <summary>
        /// How many stall windows a position may go without a new high before
        /// a stall alone is reason to let it go.
        /// </summary>
        public const double FlagPatience = 2.5;

        /// <summary>
        /// Given back down to this share of its best gain is faded.
        /// </summary>
        public const double FadedShare = 0.5;

        /// <summary>
        /// The least best gain that counts as having got going: this many
        /// dollars, or this share of the cost if that is more.
        /// </summary>
        public const double MeaningfulGainDollars = 5;
        public const double MeaningfulGainOfCost = 0.003;

        /// <summary>
        /// The test itself. Positions that already took profit, or with no
        /// stall window, are kept.
        /// </summary>
        public static Verdict Judge(Mark mark, DateTime enteredAt, DateTime now, int stallMinutes,
            double profitNow, double cost, int profitTakesTaken, double swingDollars = 0)
        {
            // These early returns come first, so a position with a profit take is never judged a
            // loser either.
            if (stallMinutes <= 0 || profitTakesTaken > 0) return Verdict.Keep;

            double idle = (now - LastProgress(mark, enteredAt)).TotalMinutes;

            // Checked before the stall window: down more than $10 with 20 idle minutes is
            // LoserTooLong, even when the stall window is longer.
            if (profitNow < -LoserNoiseDollars && idle >= LoserMinutes)
                return Verdict.LoserTooLong;

            if (idle < stallMinutes) return Verdict.Keep;

            // Without a recorded best, the best counts as 0, which is below every threshold that
            // follows.
            double best = mark != null && mark.BestAt != null ? mark.Best : 0;

            if (swingDollars > 0)
            {
                // a best gain short of the day's swing is given the longer
                // patience before it is called dead money
                if (best < swingDollars)
                    return idle >= stallMinutes * FlagPatience ? Verdict.DeadMoney : Verdict.Keep;
            }

            // never made a meaningful gain
            if (best < Math.Max(MeaningfulGainDollars, Math.Abs(cost) * MeaningfulGainOfCost))
                return Verdict.DeadMoney;

            // Profit at half the best or less is Faded; with a best of $40, $20 or less fades.
            if (profitNow <= best * FadedShare)
                return Verdict.Faded;

            // a ride that reached the day's swing and still pays is kept
            if (swingDollars > 0)
                return Verdict.Keep;

            // made a real high once, then went quiet for too long
            if (idle >= stallMinutes * FlagPatience)
                return Verdict.StalledFlag;

            return Verdict.Keep;
        }

        /// <summary>The phrase the report's Why column should carry.</summary>
        public static string Why(Verdict v)
        {
            switch (v)
            {
                case Verdict.DeadMoney: return "it never got going";
                case Verdict.Faded: return "it gave back most of its gain";
                case Verdict.StalledFlag: return "it's been flat at the high too long";
                case Verdict.LoserTooLong:
                    return "it's been a loser for " + LoserMinutes.ToString("0", CultureInfo.InvariantCulture) + " minutes";
                default: return "";
            }
        }

        public static double ComeBackPrice(bool isLong, double exitPrice, decimal comebackPercent, double? heldBest = null)
        {
            // Long comes back above the exit price, short below it. For example a long exit at $50
            // with 2% gives 51.00.
            double px = exitPrice * (1.0 + (isLong ? 1 : -1) * (double)comebackPercent / 100.0);
            // never come back before the best price it held
            if (heldBest != null && heldBest.Value > 0)
                px = isLong ? Math.Max(px, heldBest.Value + 0.01) : Math.Min(px, heldBest.Value - 0.01);
            return Math.Round(px, 4);
        }

        /// <summary>
        /// The one condition it watches to come back:
        /// the price is past the come-back price - not its high,
        /// not back to full size, not any indicator.
        /// </summary>
        public static bool ComeBack(bool isLong, double exitPrice, double last, decimal comebackPercent,
            double? heldBest = null)
        {
            if (exitPrice <= 0 || last <= 0) return false;
            double put = ComeBackPrice(isLong, exitPrice, comebackPercent, heldBest);
            return isLong ? last >= put : last <= put;
        }

        /// <summary>What the position has made since it was exited, in dollars.</summary>
        public static double SinceExitDollars(bool isLong, double exitPrice, double last, double shares)
        {
            if (exitPrice <= 0 || last <= 0) return 0;
            return (isLong ? 1 : -1) * (last - exitPrice) * Math.Abs(shares);
        }

        public static string LetGoLine(string symbol, int minutes, double best, double now, string why = null)
        {
            return symbol + " opportunity cost: no new high in " + minutes + " minutes"
                 + (string.IsNullOrEmpty(why) ? "" : ", " + why)
                 + " (best " + TimoCalls.Money(best, true) + ", now " + TimoCalls.Money(now, true)
                 + ") - out, the money goes where it's moving.";
        }

        public static string BackInLine(string symbol, double exitPrice, double last)
        {
            return symbol + " came back: " + last.ToString("0.00##") + " is past where I got out ("
                 + exitPrice.ToString("0.00##") + ") - back in.";
        }
    }
}
