using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>The board's decisions as rows: in on what (and the next thing I'll do), out on
    /// what (and what would bring me back), not-in on what (and why, with what would change it)</summary>
    public static class TimoMatrix
    {
        /// <summary>The live spread cap, in percent of the quote's mid</summary>
        public const double MaxSpreadPercent = 0.6;
        /// <summary>A spread this small in dollars is fine whatever its percent</summary>
        public const double SmallSpreadDollars = 0.03;

        /// <summary>A quote's spread, in percent of its mid</summary>
        public static double SpreadPercent(double bid, double ask)
        {
            // A missing bid or a crossed quote gives 0, so it never reads as wide.
            if (bid <= 0 || ask < bid)
                return 0;
            // Bid 9.97 and ask 10.03 is 0.06 on a mid of 10.00, so 0.6%.
            return (ask - bid) / ((ask + bid) / 2.0) * 100.0;
        }

        /// <summary>Is the spread within what I'll act on - the straight percent cap, or a spread
        /// of a few cents at most</summary>
        public static bool SpreadOk(double bid, double ask, double maxPercent = MaxSpreadPercent)
        {
            // A missing side passes, so an absent quote never blocks on spread.
            if (bid <= 0 || ask <= 0)
                return true;
            // A few cents passes whatever the percent: bid 2.00 and ask 2.03 is about 1.5% and
            // still passes. The margin above 0.03 keeps a three-cent gap that floating subtraction
            // lands just over 0.03 inside the limit.
            return ask - bid <= 0.030000001 || SpreadPercent(bid, ask) <= maxPercent;
        }

        /// <summary>What a round trip costs on the spread alone, for this many shares</summary>
        public static double RoundTripCost(double bid, double ask, double shares)
        {
            // Shares are taken as an absolute value, so a short costs the same. A 0.05 spread on
            // 200 shares is $10.
            if (bid <= 0 || ask < bid)
                return 0;
            return (ask - bid) * Math.Abs(shares);
        }

        /// <summary>
        /// The eye's view of a name it didn't buy; which fields NotIn reads depends on Why.
        /// </summary>
        public sealed class Seen
        {
            public string Symbol;
            public WhyNot Why;
            public int Rank;
            public int TopN;
            public double Last;
            public double Bid;
            public double Ask;
            public int Seats;
            public DateTime? NextChance;
            public double? StopDistance;
            public double MaxLoss;
            public double SizeDollars;
            public DateTime At;
            /// <summary>The rule Manage by Money Machine gave it, when there is one</summary>
            public string Strategy;
        }

        /// <summary>
        /// Score is the profit for IN rows and the negated SinceExit for OUT rows. NOT IN rows
        /// leave it at 0.
        /// </summary>
        public sealed class Row
        {
            public Lane Lane;
            public string Symbol;
            public string Status;
            public string Next;
            public double Score;
            public double Last;
            /// <summary>OUT rows: how it's moved since we got out (positive = cheaper)</summary>
            public double SinceExit;
            /// <summary>The rule it's played with, when there is one - the column the board prints
            /// so two trades the rule sells differently are visibly two trades</summary>
            public string Strategy;
        }

        /// <summary>
        /// Text prints lanes in this order; Title gives any value other than In or Out the NOT IN
        /// heading.
        /// </summary>
        public enum Lane
        {
            In = 0,
            Out = 1,
            NotIn = 2
        }

        public enum WhyNot
        {
            Rank = 0,
            SeatsFull = 1,
            Pacing = 2,
            Spread = 3,
            StopTooFar = 4,
            PriceTooHigh = 5,
            OrderWorking = 6,
            Halted = 7,
            DidNotFill = 8,
            OtherList = 9,
            YoursAlready = 10,
            WaitingToComeBack = 11,
            ComebacksUsed = 12,
            DayLossPause = 13,
            Paused = 14,
            ClosingTime = 15,
            MeterAgainst = 16,
            WaitingForSetup = 17,
            TooThinForLive = 18,
            ShortsOnBigCaps = 19,
            ShortTooCheap = 20,
            ShortHaltedToday = 21,
            ShortNotFalling = 22,
            ShortTooEarly = 23,
            ExtendedNotRising = 24,
            AtHighWaitingForDip = 25,
            FailedUnderVwap = 26,
            StalledTop = 27,
            LateDayNeedsBigPullback = 28
        }

        /// <summary>The IN row for a position: the P&L, how much it's moved, and the next thing
        /// the driver will do (plan-aware)</summary>
        public static Row In(TimoStatus.Rider r, CalrarelStory.Plan plan,
            DateTime now, DateTime? enteredAt)
        {
            // The age is added with the same " · " separator as the rest of the status.
            string age = enteredAt.HasValue ? " · " + CalrarelStory.Ago(now - enteredAt.Value) : "";
            Row row = new Row
            {
                Lane = Lane.In,
                Symbol = r.Symbol,
                Score = r.Profit,
                Strategy = StrategyName(r.Strategy),
                Status = TimoCalls.Money(r.Profit, true) +
                    " (" + (r.MovePercent >= 0 ? "+" : "") +
                    r.MovePercent.ToString("0.0", CultureInfo.InvariantCulture) + "%) · " +
                    r.Shares.ToString("N0", CultureInfo.InvariantCulture) +
                    (r.Short ? " short" : "") + " @ " +
                    Price(r.Entry) + age
            };
            List<string> next = new List<string>();
            // Each part of the plan is optional, and a null plan or an empty one reads "Watching
            // it."
            if (plan != null && plan.NextTake.HasValue)
                next.Add("take " + plan.TakeNumber + " at " + Price(plan.NextTake.Value));
            if (plan != null && plan.Stop.HasValue)
                next.Add((plan.StopIsBreakeven ? "breakeven stop " : "stop ") + Price(plan.Stop.Value));
            // whether it's trailing, and when it lets go without a new high
            if (plan != null && plan.Trailing == true)
                next.Add("trailing");
            // The null-conditional lets a null plan through here as well.
            if (plan?.StallAt != null)
                next.Add("let go " + Clock(plan.StallAt.Value) + " if no new high");
            row.Next = next.Count > 0 ? string.Join(" · ", next) : "Watching it.";
            return row;
        }

        /// <summary>The OUT row: when and how we got out, how much it's moved since, and what
        /// would bring me back - easy to call while we hold nothing</summary>
        public static Row Out(CalrarelTrade t, double last, double? comeBackAt, int comebacksLeft,
            DateTime now, bool onPullback = false)
        {
            // Without an exit price SinceExit is 0, which reads as "flat since".
            bool isLong = !t.Short;
            double sinceExit = t.Exit.HasValue ?
                TimoOpportunity.SinceExitDollars(isLong, t.Exit.Value, last, t.Shares) : 0;
            string when = t.ExitedAt.HasValue ? " " + CalrarelStory.Ago(now - t.ExitedAt.Value) + " ago" : "";
            // Under $1 either way reads flat. Positive is what we left on the table, and negative
            // is what the exit saved.
            string moved = Math.Abs(sinceExit) < 1.0 ? "flat since" :
                sinceExit > 0 ? TimoCalls.Money(sinceExit, false) + " left on the table" :
                    "our exit saved us " + TimoCalls.Money(-sinceExit, false);
            // For Next, used-up comebacks win over a price. A long comes back above the price and
            // a short below: 12.50 against a last of 12.20 reads "0.30 away".
            Row row = new Row
            {
                Lane = Lane.Out,
                Symbol = t.Symbol,
                Score = -sinceExit,
                Last = last,
                Strategy = StrategyName(t.Strategy),
                SinceExit = sinceExit,
                Status = "Out at " + (t.Exit.HasValue ? Price(t.Exit.Value) : "?") +
                    " (" + (t.Why ?? "exit") + ")" + when + " · now " + Price(last) + " · " + moved
            };
            // what would get me back in - from the driver's OUT check
            if (comebacksLeft <= 0)
                row.Next = "Done with it today - it chopped me out twice.";
            else if (comeBackAt.HasValue)
                row.Next = "Back in " + (isLong ? "above " : "below ") + Price(comeBackAt.Value) +
                    (last > 0 ? " (" + Math.Abs(comeBackAt.Value - last).ToString("0.00", CultureInfo.InvariantCulture) +
                        " away)" : "") + " if it's still on the list.";
            else if (onPullback)
                row.Next = "Back in on a pullback that turns, if it's still on the list.";
            else
                row.Next = "Back in by the Money Machine's re-entry rules, if it sets up again.";
            return row;
        }

        /// <summary>The NOT IN row for a name the eye saw but didn't buy - the market's given
        /// reason, and the specific thing that would change it</summary>
        public static Row NotIn(Seen s)
        {
            Row row = new Row
            {
                Lane = Lane.NotIn,
                Symbol = s.Symbol,
                Last = s.Last,
                Strategy = StrategyName(s.Strategy)
            };
            // Computed once for the status and the trailing note. It is 0 on a missing or crossed
            // quote, so that note never appears then.
            double spreadPct = SpreadPercent(s.Bid, s.Ask);
            string price = s.Last > 0 ? Price(s.Last) + " · " : "";
            switch (s.Why)
            {
                case WhyNot.Rank:
                    // Rank 7 reads "6 names". Rank 1 or lower still reads 1.
                    row.Status = price + "on my list, but " + Math.Max(1, s.Rank - 1) +
                        " names are moving better right now - I only buy the strongest " + s.TopN + ".";
                    row.Next = "I'll buy it if it moves up into my strongest " + s.TopN + ".";
                    break;

                case WhyNot.SeatsFull:
                    row.Status = price + "one of my strongest names, but all " + s.Seats +
                        " seats are taken.";
                    row.Next = "First in line when a seat opens - opportunity cost frees seats from names going nowhere.";
                    break;

                case WhyNot.Pacing:
                    // Rank 1 or lower is next in line.
                    row.Status = price + (s.Rank <= 1 ? "next in line" : "in line") +
                        " - I'm working in slowly, not all at once.";
                    row.Next = s.NextChance.HasValue ?
                        "Next entry at " + Clock(s.NextChance.Value) + "." : "Next entry soon.";
                    break;

                case WhyNot.Spread:
                    // A 9.95/10.05 quote reads "spread 1.0% (0.10)".
                    row.Status = price + "spread " + spreadPct.ToString("0.0#", CultureInfo.InvariantCulture) +
                        "% (" + (s.Ask - s.Bid).ToString("0.00##", CultureInfo.InvariantCulture) +
                        ") - too wide; I'd lose that just getting in and out.";
                    // The figure shown is TimoTuning's current cap, the same one the trailing
                    // spread note below tests against.
                    row.Next = "Buy when the spread is " + TimoTuning.Current.MaxSpreadPercent.ToString("0.0", CultureInfo.InvariantCulture) + "% or less.";
                    break;

                case WhyNot.StopTooFar:
                    row.Status = price + "its stop is " +
                        (s.StopDistance.HasValue
                            ? "$" + s.StopDistance.Value.ToString("0.00", CultureInfo.InvariantCulture) + " a share"
                            : "too far") +
                        " away - even 1 share risks more than $" +
                        s.MaxLoss.ToString("0", CultureInfo.InvariantCulture) + ".";
                    row.Next = "Could trade it with a bigger max loss per trade, or when it tightens up into a base.";
                    break;

                case WhyNot.PriceTooHigh:
                    // The per-trade size is shown whole-dollar with thousands separators.
                    row.Status = price +
                        "one share costs more than the $" +
                        s.SizeDollars.ToString("N0", CultureInfo.InvariantCulture) + " a trade.";
                    row.Next = "Could trade it with a bigger size per position.";
                    break;

                case WhyNot.TooThinForLive:
                    row.Status = price + "too thin for real money - not enough shares trading, or too wide a spread.";
                    row.Next = "Live, I trade names with 500,000+ shares today and a tight spread.";
                    break;

                case WhyNot.WaitingForSetup:
                    row.Status = price + "you added it - I'm waiting for my setup.";
                    row.Next = "I buy it the moment a pullback, higher low or base turns up.";
                    break;

                case WhyNot.MeterAgainst:
                    row.Status = price + "the Market Meter has turned against my side - I'm not adding into that.";
                    row.Next = "I'll take it when the meter comes back.";
                    break;

                case WhyNot.ShortsOnBigCaps:
                    row.Status = price + "hard to borrow - my shorts here weren't filling.";
                    row.Next = "I'm shorting the big caps instead until I go long again.";
                    break;

                case WhyNot.OrderWorking:
                    row.Status = price + "my order for it is working now.";
                    row.Next = "In as soon as it fills.";
                    break;

                case WhyNot.Halted:
                    row.Status = price + "halted.";
                    row.Next = "Hands off until it reopens.";
                    break;

                case WhyNot.ShortTooCheap:
                    row.Status = price + "under " + TimoTuning.Dollars(TimoTuning.Current.ShortMinPrice) + " - too squeezy to short.";
                    row.Next = "I only short names " + TimoTuning.Dollars(TimoTuning.Current.ShortMinPrice) + " and up.";
                    break;

                case WhyNot.ShortTooEarly:
                    row.Status = price + "under " + TimoTuning.Dollars(TimoTuning.Current.EarlyShortMinPrice) +
                        " this early - cheap shorts squeeze after the open.";
                    row.Next = "I short names under " + TimoTuning.Dollars(TimoTuning.Current.EarlyShortMinPrice) +
                        " only after the first " + TimoTuning.Num(TimoTuning.Current.EarlyShortMinutes) + " minutes.";
                    break;

                case WhyNot.ShortHaltedToday:
                    row.Status = price + "halted earlier today - too jumpy to short.";
                    row.Next = "Not shorting it today.";
                    break;

                case WhyNot.ExtendedNotRising:
                    row.Status = price + "up big today, but not rising right now - direction first.";
                    row.Next = "I'll rest a limit below the bid when it's moving up again.";
                    break;

                case WhyNot.AtHighWaitingForDip:
                    row.Status = price + "up big and right at its high - I don't buy the high.";
                    row.Next = "I'll buy the pullback when it dips to a level and turns up - discount shopping.";
                    break;

                case WhyNot.FailedUnderVwap:
                    row.Status = price + "failed from its high and under VWAP - direction first.";
                    row.Next = "I'll buy a higher low when it turns up, with the stop under the low.";
                    break;

                case WhyNot.LateDayNeedsBigPullback:
                    row.Status = price + "pulled back, but not far enough for this late in the day.";
                    row.Next = "I'll buy a big pullback: VWAP, the day's support, or a higher low.";
                    break;

                case WhyNot.StalledTop:
                    row.Status = price + "no new high in 30+ minutes, lower highs - a top, not a dip.";
                    row.Next = "Not a buy here; the bounce is for selling.";
                    break;

                case WhyNot.ShortNotFalling:
                    row.Status = price + "still going up - I only short what's already falling.";
                    row.Next = "I'll short it if it rolls over.";
                    break;

                case WhyNot.DidNotFill:
                    row.Status = price + "my orders didn't fill - resting it.";
                    row.Next = "Try again after the rest.";
                    break;
                case WhyNot.OtherList:
                    row.Status = price + "another list on this account has it.";
                    row.Next = "Nothing - one list per name.";
                    break;
                case WhyNot.YoursAlready:
                    row.Status = price + "you already hold it outside ValdeRio.";
                    row.Next = "Yours to drive - or Manage by Money Machine to hand it to me.";
                    break;
                case WhyNot.WaitingToComeBack:
                    row.Status = price + "I let it go - waiting for it to come back.";
                    row.Next = "See OUT.";
                    break;
                case WhyNot.ComebacksUsed:
                    row.Status = price + "it chopped me out twice today.";
                    row.Next = "Leaving it alone today.";
                    break;
                case WhyNot.ClosingTime:
                    row.Status = price + "it's almost the close - no new trades today.";
                    row.Next = "A fresh look at it tomorrow at the open.";
                    break;
                case WhyNot.Paused:
                    row.Status = price + "I'm paused - no new trades.";
                    row.Next = "Press Resume and I'll start taking names like this again.";
                    break;
                case WhyNot.DayLossPause:
                    row.Status = price + "new trades are paused for the day's loss.";
                    row.Next = "Nothing new today.";
                    break;
            }
            // the spread is in the line when there's something better to say about why
            if (s.Why != WhyNot.Spread && spreadPct > TimoTuning.Current.MaxSpreadPercent)
                row.Next += " (Its spread is " +
                    spreadPct.ToString("0.0#", CultureInfo.InvariantCulture) +
                    "% - too wide right now anyway.)";
            // Rows for a reason without a case keep a null Status, and a null Next unless the
            // spread note was added.
            return row;
        }

        /// <summary>The rows as plain text, lane by lane</summary>
        public static string Text(IEnumerable<Row> rows)
        {
            StringBuilder sb = new StringBuilder();
            // Only these three lanes print, in this order.
            foreach (Lane lane in new[] { Lane.In, Lane.Out, Lane.NotIn })
            {
                // Rows is filtered once per lane, so it is enumerated three times.
                List<Row> laneRows = (rows ?? Enumerable.Empty<Row>()).Where(r => r.Lane == lane).ToList();
                // The count is the whole lane, even when fewer rows are printed.
                sb.AppendLine(Title(lane) + " (" + laneRows.Count + "):");
                // At most 25 rows per lane are printed.
                foreach (Row row in laneRows.Take(25))
                    sb.AppendLine("  " + row.Symbol + (row.Strategy != null ? " [" + row.Strategy + "]" : "") +
                        ": " + row.Status + " -> " + row.Next);
            }
            return sb.ToString();
        }

        /// <summary>A rule's name for the row's Strategy column - the rule's own card name when
        /// there is one, else the name itself; null when there's no name</summary>
        public static string StrategyName(string armName)
        {
            // A blank name gives null, so the row prints no bracketed strategy.
            if (string.IsNullOrWhiteSpace(armName))
                return null;
            // With no card name for the rule, the trimmed name itself is shown.
            return TimoLineup.NameOfRule(armName) ?? armName.Trim();
        }

        /// <summary>The column headings, per lane</summary>
        public static string Title(Lane lane)
        {
            // Anything but In or Out falls to the NOT IN heading.
            switch (lane)
            {
                case Lane.In:
                    return "IN - WHAT I'M DRIVING";
                case Lane.Out:
                    return "OUT - WATCHING TO GET BACK IN";
                default:
                    return "NOT IN - WHY, AND WHAT WOULD CHANGE IT";
            }
        }

        private static string Price(double p)
        {
            // Under $1 shows four decimals (0.1234), otherwise two (12.35).
            return p.ToString(p < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }

        private static string Clock(DateTime t)
        {
            // A 12-hour clock with AM/PM in invariant culture, as in "2:05 PM".
            return t.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }
    }
}
