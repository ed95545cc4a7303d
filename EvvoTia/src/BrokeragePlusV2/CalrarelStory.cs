using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // THE WRITE-UP behind one ticker: the whole story of the trade in the
    // owner's own words - when we got in, where it is now, what ValdeRio (or the
    // driver - ValdeRio or you) plans to do with it, and every price that would
    // change that. Built from facts the panel already has.
    //
    // Pure on purpose: everything the wording uses comes in through
    // Facts/Plan, so the words are tested without the panel.
    public static class CalrarelStory
    {
        /// <summary>What the ticker has to know. Shares is abs yardstick;
        /// IsLong false for a short.</summary>
        public sealed class Facts
        {
            public string   Symbol;
            public double   Shares;            // yardstick, positive
            public double   Entry;             // 0 when not watched/adopted
            public double   Last;
            public DateTime? EnteredAt;        // null when not watched/adopted
            public DateTime? ExitedAt;
            public double?  ExitPrice;
            public double   Profit;            // $ so far
            public DateTime Now;
            public bool     IsLong = true;
            public bool     Open = true;
            // The broker's own stop, the level it actually rests at. Null
            // when there is none.
            public double?  BrokerStop;
            public Plan     Plan;
        }

        public sealed class Plan
        {
            public double?  Stop;              // lowest price it is sold at (breakeven allowed)
            public bool     StopIsBreakeven;
            public double?  NextTake;          // upside target the next sale sits at
            public int      TakeNumber;        // 0 = none left
            public int      TakeCount;
            public bool     Trailing;
            public DateTime? StallAt;          // when a lagging hold is sold
            public DateTime? TimeDecayAt;      // when an aged hold is tightened
            public double?  ComeBackAt;        // the closed-trade case
            public string   Who = "ValdeRio";     // says who will do each thing, by name
        }

        public static string Tell(Facts f)
        {
            if (f == null || string.IsNullOrEmpty(f.Symbol)) return null;
            return f.Open ? TellOpen(f) : TellClosed(f);
        }

        static string TellOpen(Facts f)
        {
            var o = new List<string>();
            string how = f.IsLong ? "bought" : "sold short";
            string when = f.EnteredAt.HasValue ? (" at " + Clock(f.EnteredAt.Value)) : "";
            o.Add("We " + how + " " + Shares(f.Shares) + " " + f.Symbol + when + " for $"
                  + Price(f.Entry) + " a share."
                  + (f.EnteredAt.HasValue ? " That was " + Ago(f.Now - f.EnteredAt.Value) + " ago." : ""));

            // The percent is signed by side: a short entered at 10 with the price now 9 shows
            // +10%. It is 0 when either price is missing.
            double moved = f.Entry > 0 && f.Last > 0
                ? ((f.IsLong ? 1 : -1) * (f.Last - f.Entry) / f.Entry * 100.0) : 0;
            // Profits within a dollar of zero are worded as even.
            if (f.Profit >= 1)
                o.Add("How it's doing: up " + TimoCalls.Money(f.Profit, false) + " (" + Pct(moved) + "). Nice!");
            else if (f.Profit <= -1)
                o.Add("How it's doing: down " + TimoCalls.Money(-f.Profit, false)
                      + " (" + Pct(moved) + "). It's below where we got in.");
            else
                o.Add("How it's doing: about even - right around where we got in.");

            var p = f.Plan;
            var rules = new List<string>();
            string upDir = f.IsLong ? "climbs" : "drops";
            string downDir = f.IsLong ? "falls" : "rises";
            if (p != null)
            {
                if (p.Stop.HasValue)
                    rules.Add(p.StopIsBreakeven
                        ? "If it " + downDir + " back to $" + Price(p.Stop.Value)
                          + ", I sell it at breakeven - this one can't lose money now."
                        : "If it " + downDir + " to $" + Price(p.Stop.Value)
                          + ", my stop sells it so the loss stays small.");
                if (p.NextTake.HasValue)
                    rules.Add("If it " + upDir + " to $" + Price(p.NextTake.Value)
                              + ", I sell some to lock in a win (step " + p.TakeNumber
                              + " of " + p.TakeCount + ").");
                if (p.Trailing)
                    rules.Add("It's riding a trailing stop: as long as it keeps going my way I hold on,"
                              + " and when it turns I'm out.");
                var whenQuit = Soonest(p.StallAt, p.TimeDecayAt);
                if (whenQuit.HasValue)
                    rules.Add(whenQuit == p.StallAt
                        ? "If it just sits there until " + Clock(whenQuit.Value)
                          + " without making a new high, I sell it and use the money on something that's"
                          + " moving. I can always get back in."
                        : "If it hasn't gained enough by " + Clock(whenQuit.Value)
                          + ", I sell it - it's had its chance.");
                if (rules.Count == 0)
                    rules.Add("I'm watching it, but I don't have a stop or a target on it yet.");
                // Only the exact name "ValdeRio" is worded in the first person.
                o.Add("What " + (p.Who == "ValdeRio" ? "I'll" : p.Who + " will") + " most likely do:");
            }
            else
            {
                // Nobody is running it - say so and state what would happen.
                o.Add("Nobody is driving this one - no robot is watching it.");
                // With no plan, only the broker's own stop is described.
                rules.Add(f.BrokerStop.HasValue
                    ? "There's a stop at $" + Price(f.BrokerStop.Value)
                      + ": if it " + downDir + " there, it sells."
                    : "There's no stop. If it " + downDir + " a lot, it's up to you to sell it.");
            }
            foreach (var r in rules) o.Add("  •  " + r);
            return string.Join("\n", o);
        }

        static string TellClosed(Facts f)
        {
            var o = new List<string>();
            string how = f.IsLong ? "sold" : "bought back";
            o.Add("We " + how + " " + Shares(f.Shares) + " " + f.Symbol
                  + (f.ExitPrice.HasValue ? " at $" + Price(f.ExitPrice.Value) : "")
                  + (f.ExitedAt.HasValue ? ", " + Ago(f.Now - f.ExitedAt.Value) + " ago (" + Clock(f.ExitedAt.Value) + ")" : "")
                  + ".");
            if (f.Profit >= 1)
                o.Add("That trade made " + TimoCalls.Money(f.Profit, false) + ". A win!");
            else if (f.Profit <= -1)
                o.Add("That trade lost " + TimoCalls.Money(-f.Profit, false) + ". Small losses are part of the game.");
            // Was that the right exit?
            if (f.ExitPrice.HasValue && f.Last > 0)
            {
                // The sign of since says whether staying in would have paid; the drift gives the
                // direction the price moved.
                double since = TimoOpportunity.SinceExitDollars(f.IsLong, f.ExitPrice.Value, f.Last, f.Shares);
                double drift = f.Last - f.ExitPrice.Value;
                string byTamount = drift > 0 ? "gone up" : "gone down";
                if (Math.Abs(since) < 1)
                    o.Add("Since we got out, it's barely moved - getting out cost nothing.");
                else if (since > 0)
                    o.Add("Since we got out, it's " + byTamount + " $"
                          + Math.Abs(drift).ToString("0.00", CultureInfo.InvariantCulture)
                          + " a share. Staying in would have made " + TimoCalls.Money(since, false) + " more.");
                else
                    o.Add("Since we got out, it's " + byTamount + " $"
                          + Math.Abs(drift).ToString("0.00", CultureInfo.InvariantCulture)
                          + " a share. Our exit saved us " + TimoCalls.Money(-since, false) + ".");
            }
            if (f.Plan != null && f.Plan.ComeBackAt.HasValue)
                o.Add("  •  If it " + (f.IsLong ? "climbs" : "drops") + " past $"
                      + Price(f.Plan.ComeBackAt.Value) + " and it's still on my list, I'll jump back in.");
            return string.Join("\n", o);
        }

        // The earlier of two answers, where either may be absent.
        static DateTime? Soonest(DateTime? a, DateTime? b)
        {
            if (a.HasValue)
                return b.HasValue ? (a.Value <= b.Value ? a : b) : a;
            return b;
        }

        /// <summary>How long ago, in the words the write-up uses.</summary>
        public static string Ago(TimeSpan span)
        {
            // A negative span, such as a time in the future, is shown as less than a minute.
            int mins = (int)Math.Max(0, Math.Floor(span.TotalMinutes));
            if (mins < 1) return "less than a minute";
            if (mins < 60) return mins + (1 == mins ? " minute" : " minutes");
            int hours = mins / 60, rest = mins % 60;
            if (hours < 24)
                return hours + (1 == hours ? " hour" : " hours")
                       + (rest > 0 ? " " + rest + (1 == rest ? " minute" : " minutes") : "");
            // Example: 1,565 minutes is 26 hours, shown as "1 day 2 hours"; minutes are dropped
            // once it is a day or more.
            int days = hours / 24, restH = hours % 24;
            return days + (1 == days ? " day" : " days")
                   + (restH > 0 ? " " + restH + (1 == restH ? " hour" : " hours") : "");
        }

        static string Clock(DateTime t)
        {
            return t.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        static string Shares(double n)
        {
            return Math.Abs(n).ToString("N0", CultureInfo.InvariantCulture)
                   + (1d == Math.Abs(n) ? " share of" : " shares of");
        }

        static string Price(double p)
        {
            // Prices under a dollar show four decimal places to match the stop ticks.
            return p.ToString(p < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }

        static string Pct(double p)
        {
            return (p >= 0 ? "+" : "") + p.ToString("0.0", CultureInfo.InvariantCulture) + "%";
        }
    }
}
