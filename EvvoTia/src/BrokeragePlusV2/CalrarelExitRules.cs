// Decides what the broker stop automation does with every STOP, right now -
// the robot's money rule, pulled out of the panel so it can be run without one.
//
// Pure: nothing here touches the broker or the screen. The caller reads what
// the broker says is open and what it says is on order, hands it here, and
// does what comes back.
//
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Pure static rules over what the caller read from the broker; it returns steps for the caller
    /// to carry out and keeps no state between calls.
    /// </summary>
    public static class CalrarelExitRules
    {
        // The question the exit choices answer.
        public const string Question = "If I stop driving (you turn me off, TI Pro closes or crashes):";

        // The name every stop this automation puts at the broker carries, so
        // the broker's own screens show who put it there.
        public const string GuardName = "ValdeRio Guard";

        // While the Pro is up the stops belong to the Pro.
        public const bool StopsHeldByCalrarel = true;

        // Minutes before the close the backstop acts.
        public const double BackstopMinutesBeforeClose = 5;

        public enum StepKind { Place, Move, Cancel }

        public sealed class Held
        {
            public string Symbol;
            public bool Short;
            // Shares still held. Zero and below is closed.
            public decimal Shares;
            // The last stop the robot computed for this position, or null when
            // the robot has not computed one.
            public double? Stop;
            // The last price the robot saw, used to refuse a stop that would
            // close the position straight away.
            public double Last;
            // Held overnight, so the stop is GTC, not DAY.
            public bool Overnight;
            // Being closed out right now, so a stop on it would only race the
            // close.
            public bool Exiting;
        }

        public sealed class Guard
        {
            public string Id;      // the broker's id, to cancel it by
            public string Symbol;
            public bool Buy;
            public decimal Shares;
            public decimal Stop;
            public string Tif;     // "DAY" or "GTC", as the broker holds it
        }

        public sealed class Step
        {
            public StepKind Kind;
            public string Symbol;
            public bool Buy;
            public decimal Shares;
            public decimal Stop;
            public string Tif;     // place and move: DAY, or GTC when held
                                   // overnight.
            public string Id;      // cancel and move
            public string Why;     // what the column says
        }

        public enum WhenIStop
        {
            Protect = 0,   // Keep holding - stops held by ValdeRio.
            Close   = 1,   // Close everything when you turn me off.
            Keep    = 2,   // Keep holding - positions stay open with no stops.
        }

        public static WhenIStop Parse(string saved)
        {
            WhenIStop m;
            // An unknown or empty saved value, or a number outside the enum such as "7", falls
            // back to Protect, so a bad setting never turns the stops off.
            if (!Enum.TryParse(saved ?? "", true, out m)
                || !Enum.IsDefined(typeof(WhenIStop), m))
                return WhenIStop.Protect;
            return m;
        }

        // Each choice's one short label.
        public static string Label(WhenIStop v)
        {
            switch (v)
            {
                case WhenIStop.Close:   return "Close everything";
                case WhenIStop.Keep:    return "Keep holding";
                default:                return "Keep holding - stops held by ValdeRio";
            }
        }

        // The sentence each choice shows under its label.
        public static string Detail(WhenIStop v)
        {
            switch (v)
            {
                case WhenIStop.Close:
                    return "I close everything when you turn me off. Closing TI Pro never sells anything - positions stay as they are.";
                case WhenIStop.Keep:
                    return "Positions stay open with no stops. You take the risk.";
                default:
                    return "Positions stay open. My stops are held by ValdeRio, never by the broker - so they work while ValdeRio is running.";
            }
        }

        /// <summary>The price a held position's stop is put with at the
        /// broker: the stop the robot works to, a little further out, so the
        /// price has to do more than get close. Refused at zero and below,
        /// which is a stop a position cannot keep.</summary>
        public static decimal GuardPrice(bool isShort, double stop)
        {
            // A zero or negative stop comes back as 0, which Plan takes as "place nothing".
            if (stop <= 0d)
                return 0m;
            // the cushion is a fifth of a percent of the stop and never
            // less than a cent
            decimal s = (decimal)stop;
            // Example: a long stop at 50.00 gets a 0.10 cushion and goes out at 49.90; a long stop
            // at 2.00 gets the 0.01 floor and goes out at 1.99.
            decimal cushion = Math.Max(0.01m, s * 0.002m);
            decimal guard = isShort ? s + cushion : s - cushion;
            // A long stop below its cushion would go negative, so it comes back as 0 and is
            // refused.
            return guard <= 0m ? 0m : Tick(guard);
        }

        /// <summary>The tick a stop of this price can sit on at the broker: a
        /// cent at a dollar and above, four places below that.</summary>
        public static decimal Tick(decimal price)
        {
            // Example: 12.345 goes to 12.35 and 0.12345 goes to 0.1235; midpoints round away from
            // zero.
            return price >= 1m
                ? Math.Round(price, 2, MidpointRounding.AwayFromZero)
                : Math.Round(price, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>A move smaller than this is no move at all, so the guard
        /// is not re-sent at the broker every cycle: a tenth of a percent of
        /// the price, and never less than a cent.</summary>
        public static decimal MoveThreshold(decimal price)
        {
            // Example: at 50.00 the threshold is 0.05; at 5.00 the 0.005 is raised to the 0.01
            // floor.
            return Math.Max(0.01m, Math.Abs(price) * 0.001m);
        }

        /// <summary>Plans one pass over the exit orders. Short shares are
        /// negative in the broker's shares, as the Pro reports them. Guards
        /// the caller only just placed are not placed again, because they
        /// have not reached its working list yet.</summary>
        /// <param name="brokerShares">Symbol → shares the broker says are held.</param>
        public static List<Step> Plan(
                WhenIStop mode,
                IList<Held> held,
                IList<Guard> guards,
                IDictionary<string, decimal> brokerShares,
                bool marketOpen,
                ICollection<string> justPlaced = null)
        {
            List<Step> steps = new List<Step>();
            held = held ?? new List<Held>();
            guards = guards ?? new List<Guard>();

            // Symbols are matched without regard to case everywhere here, so "aapl" and "AAPL" are
            // one position.
            var shares = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in brokerShares ?? new Dictionary<string, decimal>())
                shares[kv.Key] = kv.Value;

            var wanted = new Dictionary<string, Held>(StringComparer.OrdinalIgnoreCase);
            // Only positive shares count as wanted; a later entry for the same symbol replaces an
            // earlier one.
            foreach (var h in held.Where(h => h != null && !string.IsNullOrEmpty(h.Symbol) && h.Shares > 0))
                wanted[h.Symbol] = h;

            // clean the broker's stops out first: one without a position
            // behind it, more than one on a symbol, or one on a held position
            // while "keep holding" is set.
            var keptGuard = new Dictionary<string, Guard>(StringComparer.OrdinalIgnoreCase);
            foreach (var g in guards.Where(g => g != null && !string.IsNullOrEmpty(g.Symbol)))
            {
                decimal h;
                shares.TryGetValue(g.Symbol, out h);
                // A buy stop protects a short (negative shares) and a sell stop protects a long. A
                // symbol the broker does not report reads as 0 shares, so any stop on it is
                // cancelled.
                bool side = g.Buy ? h < 0 : h > 0;
                if (!side)
                    steps.Add(new Step { Kind = StepKind.Cancel, Id = g.Id, Symbol = g.Symbol,
                        Why = g.Symbol + ": the position is gone, so its stop at the broker is canceled." });
                else if (keptGuard.ContainsKey(g.Symbol))
                    steps.Add(new Step { Kind = StepKind.Cancel, Id = g.Id, Symbol = g.Symbol,
                        Why = g.Symbol + ": a second stop at the broker - canceled, one is enough." });
                else if (WhenIStop.Keep == mode && wanted.ContainsKey(g.Symbol))
                    steps.Add(new Step { Kind = StepKind.Cancel, Id = g.Id, Symbol = g.Symbol,
                        Why = g.Symbol + ": \"keep holding\" is set, so its stop at the broker is canceled." });
                else
                {
                    keptGuard[g.Symbol] = g;
                }
            }

            // nothing is placed or moved while "keep holding" is set or the
            // market is closed.
            if (WhenIStop.Keep == mode || !marketOpen)
                return steps;

            foreach (var h in wanted.Values)
            {
                // no stop, nothing to say. A requested exit is already
                // working the broker: a guard then would only race the close
                // the Pro asked for.
                if (h.Exiting || !h.Stop.HasValue || h.Stop.Value <= 0)
                    continue;

                // the broker must hold the position on the same side
                decimal size;
                decimal have;
                shares.TryGetValue(h.Symbol, out have);
                // The robot's side and the broker's sign must agree; a flat or opposite broker
                // position gets no stop.
                if (h.Short ? have >= 0 : have <= 0)
                    continue;
                // The stop never covers more shares than either side holds. Example: the robot
                // holds 100 and the broker 80, so the stop is for 80.
                size = Math.Min(h.Shares, Math.Abs(have));

                decimal guard = GuardPrice(h.Short, h.Stop.Value);
                if (guard <= 0)
                    continue;
                // already through the price: not worth racing with a stop
                // order.
                if (h.Last > 0 && (h.Short ? guard <= (decimal)h.Last
                                           : guard >= (decimal)h.Last))
                    continue;

                string tif = h.Overnight ? "GTC" : "DAY";
                Guard g;
                if (!keptGuard.TryGetValue(h.Symbol, out g))
                {
                    // A stop sent in an earlier pass may not be in the broker's list yet; placing
                    // again would leave two.
                    if (justPlaced != null && justPlaced.Contains(h.Symbol))
                        continue;
                    steps.Add(new Step { Kind = StepKind.Place, Symbol = h.Symbol,
                        Buy = h.Short, Shares = size, Stop = guard, Tif = tif,
                        Why = h.Symbol + ": stop at the broker placed at " + guard.ToString("0.00##") + " (" + size.ToString("0") + " shares)." });
                    continue;
                }
                // held with the other time in force: cancel it and re-send.
                if (TifDiffers(g.Tif, tif))
                {
                    if (justPlaced != null && justPlaced.Contains(h.Symbol))
                        continue;
                    steps.Add(new Step { Kind = StepKind.Cancel, Id = g.Id, Symbol = h.Symbol,
                        Why = h.Symbol + ": stop at the broker re-sent as " + tif + "." });
                    steps.Add(new Step { Kind = StepKind.Place, Symbol = h.Symbol,
                        Buy = h.Short, Shares = size, Stop = guard, Tif = tif,
                        Why = h.Symbol + ": stop at the broker placed at " + guard.ToString("0.00##") + " (" + size.ToString("0") + " shares, " + tif + ")." });
                    continue;
                }
                // moved when the size changed or the price moved by at least
                // the threshold, so the same stop is not sent every cycle.
                if (g.Shares != size
                    || Math.Abs(g.Stop - guard) >= MoveThreshold(guard))
                    steps.Add(new Step { Kind = StepKind.Move, Id = g.Id, Symbol = h.Symbol,
                        Buy = h.Short, Shares = size, Stop = guard, Tif = tif,
                        Why = h.Symbol + ": stop at the broker moved to " + guard.ToString("0.00##") + " (" + size.ToString("0") + " shares)." });
            }

            return steps;
        }

        // A stop held as DAY or GTC is re-sent when the wanted time in force
        // differs; any other time in force the broker reports is left as is.
        public static bool TifDiffers(string have, string want)
        {
            // Only DAY and GTC are compared, so a null or unfamiliar time in force never causes a
            // cancel.
            return (string.Equals(have, "DAY", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(have, "GTC", StringComparison.OrdinalIgnoreCase))
                && !string.Equals(have, want, StringComparison.OrdinalIgnoreCase);
        }

        // Close the stop automation does on the way out.
        public static bool FlattenWhenStopped(WhenIStop mode)
        {
            return WhenIStop.Close == mode;
        }

        // Closing the Pro never closes a trade.
        public static bool FlattenOnAppClose(WhenIStop mode)
        {
            return false;
        }

        public static bool LeaveGuards(WhenIStop mode)
        {
            // "Keep holding" takes the stops away; every other mode leaves
            // them.
            return !(WhenIStop.Keep == mode);
        }

        /// <summary>The backstop's own clock: true inside the last minutes
        /// before the close, once a day.</summary>
        public static bool CloseOutBackstopNow(DateTime marketNow, bool marketOpen,
            string closedOutDay, DateTime? marketClose = null)
        {
            if (!marketOpen)
                return false;
            // With no close time given, the close is taken as 16:00 on the day of marketNow.
            double out_ = ((marketClose ?? marketNow.Date.AddHours(16)) - marketNow).TotalMinutes;
            // This is true only in the window (0, 5] minutes before the close, and only when the
            // saved day is not today, so the backstop acts once.
            return out_ <= BackstopMinutesBeforeClose && out_ > 0
                && closedOutDay != marketNow.ToString("yyyy-MM-dd");
        }

        /// <summary>What was already kept today, in the order it was saved,
        /// from "&lt;yyyy-MM-dd&gt;|&lt;account&gt;|&lt;SYMBOL&gt;,&lt;SYMBOL&gt;,...". A new day,
        /// or a day written under another account, is nothing kept at
        /// all.</summary>
        public static List<string> KeptToday(string saved, string account, DateTime marketNow)
        {
            var bits = (saved ?? "").Split('|');
            // The saved text must have exactly three fields; a malformed one or one from another
            // day keeps nothing.
            if (3 != bits.Length || bits[0] != marketNow.ToString("yyyy-MM-dd"))
                return new List<string>();
            // An empty account accepts a day saved under any account.
            if (!string.IsNullOrEmpty(account) && !string.Equals(bits[1], account,
                    StringComparison.OrdinalIgnoreCase))
                return new List<string>();
            return bits[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                          .Select(s => s.Trim())
                          .Where(s => s.Length > 0)
                          .ToList();
        }

        public sealed class Open
        {
            public string Symbol;
            // Shares held, as the Pro reports them. Short shares are negative.
            public decimal Shares;
            public bool HasStop;
            public bool Guarded;
        }

        public static string Unwatched(IList<Open> open, string account, bool matched = false)
        {
            // Zero-share rows and rows with no symbol count as closed; short positions with
            // negative shares still count.
            var rows = (open ?? new List<Open>()).Where(o => o != null && 0 != o.Shares && !string.IsNullOrEmpty(o.Symbol)).ToList();
            // Returns null when nothing is open, so there is no sentence to show.
            if (rows.Count == 0) return null;
            int n = rows.Count;
            int protectedN = rows.Count(o => o.HasStop);
            // At most six symbols are named. Example: with 8 open, six names are followed by "and
            // 2 more".
            string names = string.Join(", ", rows.Select(o => o.Symbol).Take(6))
                         + (n > 6 ? " and " + (n - 6) + " more" : "");
            // Whose positions these are - straight from the data.
            string verb = (matched ? (n == 1 ? " that matches" : " that match") + " the stops I saved "
                                   : " I opened ") + (n == 1 ? "is" : "are");
            string lead = n + " " + (matched && n == 1 ? "position" : "position" + (n == 1 ? "" : "s")) + verb
                + " open" + (string.IsNullOrEmpty(account) ? "" : " in " + account)
                + " with no one watching " + (n == 1 ? "it" : "them") + " (" + names + ").";
            string status = protectedN == n
                ? " " + (n == 1 ? "It has" : "All have") + " my stop at the broker."
                : protectedN == 0
                    ? " " + (n == 1 ? "It has no stop." : "None has a stop.")
                    : " " + protectedN + " of " + n + " have my stop at the broker; the rest have none.";
            return lead + status;
        }

    }
}
