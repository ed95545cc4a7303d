using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // <summary>
    // Moving Money Machine between accounts without losing track of what is open.
    // </summary>
    // <remarks>
    // A switch is decided HERE: refused means refused, the caller keeps the old
    // account and says why. Leaving never CLOSES a position - whatever is held or
    // working in the source stays there with its stops guarded until it is done.
    // </remarks>
    public static class TimoAccountSwitch
    {
        /// <summary>
        /// What the switch would do, decided before anything is stopped or spoken.
        /// Leaving never closes or moves what is open.
        /// </summary>
        public static Plan For(string from, bool fromLive, int held, int working,
            string to, bool toLive, bool targetGuarding)
        {
            var plan = new Plan
            {
                From = from ?? "",
                FromLive = fromLive,
                To = to ?? "",
                ToLive = toLive,
                Style = TimoFullAuto.StyleFor(toLive)
            };

            if (string.IsNullOrEmpty(plan.To))
            {
                plan.Refused = "Pick an account to move to.";
                return plan;
            }

            // Ordinal comparison, so names that differ only in case count as different accounts.
            if (string.Equals(plan.From, plan.To, StringComparison.Ordinal))
            {
                plan.Refused = "I'm already driving in " + plan.To + ".";
                return plan;
            }

            // This is set only once the switch is known to be possible; a refused plan never asks
            // for confirmation.
            plan.ConfirmLive = toLive;

            // Anything left behind - held or working - keeps its stops until it is
            // done. A working order counts too: a fill there would otherwise go
            // unsupervised.
            plan.LeaveGuarding = held > 0 || working > 0;
            // The source is stopped only when nothing is held or working; otherwise it keeps
            // running to guard what is open.
            plan.StopFrom = !plan.LeaveGuarding;

            // targetGuarding is the TARGET's own leftovers.
            plan.ResumeTarget = targetGuarding;
            // What is open in the source is never taken into the target; it stays with the
            // source's guard.
            plan.AdoptOpen = false;

            return plan;
        }

        /// <summary>
        /// The switch menu's order: the current account first, then accounts before
        /// logins to connect, simulators before live ones, then by name.
        /// Duplicate names are listed once.
        /// </summary>
        public static List<Choice> Order(IEnumerable<Choice> accounts)
        {
            // Duplicates keep the first entry in input order. The false sorts before true, so
            // Current comes first via descending order, and connected accounts and simulators come
            // before logins and live ones.
            return (accounts ?? new Choice[0])
                .Where(a => a != null && !string.IsNullOrEmpty(a.Name))
                .GroupBy(a => a.Name).Select(g => g.First())
                .OrderByDescending(a => a.Current)
                .ThenBy(a => a.ConnectBroker != null)
                .ThenBy(a => a.Live)
                .ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>True once nothing is held and nothing is working.</summary>
        public static bool GuardDone(int held, int working)
        {
            // Negative counts are treated as zero, so they never hold a guard open.
            return held <= 0 && working <= 0;
        }

        public static string Tag(bool live)
        {
            return live ? "LIVE" : "SIM";
        }

        public static string AccountLine(string account, bool live, int sizeDollars)
        {
            return (string.IsNullOrEmpty(account) ? Tag(live) : account + " (" + Tag(live) + ")")
                + "  ·  $" + Math.Max(0, sizeDollars).ToString("N0") + " a trade";
        }

        /// <summary>Whether an account is kept out of every picker.</summary>
        public static bool Hidden(string accountName)
        {
            // Any name containing "401k" in any case is hidden; a null or empty name never is.
            return !string.IsNullOrEmpty(accountName)
                && accountName.IndexOf("401k", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The broker's label as a user knows it.</summary>
        public static string BrokerLabel(string brokerName)
        {
            if (string.Equals(brokerName, "MibeVio", StringComparison.OrdinalIgnoreCase))
                return "E*TRADE";

            return brokerName ?? "";
        }

        /// <summary>
        /// Which label an account is shown under. LIVE accounts carry their broker's
        /// label, with the account's last four characters beside it when the broker
        /// holds more than one.
        /// </summary>
        public static string Display(string brokerName, string account, bool live, bool moreThanOneThere)
        {
            // Simulator accounts, or accounts without a broker, show their own name unchanged.
            if (!live || string.IsNullOrEmpty(brokerName))
                return account;

            string n = moreThanOneThere && !string.IsNullOrEmpty(account)
                ? " ••" + account.Substring(Math.Max(0, account.Length - 4))
                : "";

            return BrokerLabel(brokerName) + n;
        }

        public static string LiveStrip(string account)
        {
            return "LIVE - real money in " + account;
        }

        /// <summary>One row of the switch menu.</summary>
        public static string MenuLine(Choice c)
        {
            if (c == null)
                return "";

            if (c.ConnectBroker != null)
                return "Connect " + c.Name + "...  (" + Tag(true) + ")";

            string line = (c.Display ?? c.Name) + "  (" + Tag(c.Live) + ")";

            if (c.Current)
                return line + " - driving here now";

            if (c.Guarding)
                return line + " - still guarding my positions";

            return line;
        }

        public static string ConfirmHead(string account)
        {
            return "Ready to trade real money in " + account + "?";
        }

        public static string ConfirmText(string account, string from, int held, int working,
            int sizeDollars, int maxPositions, decimal hardStopDollars)
        {
            return "I'll place real orders in " + account + ": market entries in regular hours, $"
                + Math.Max(0, sizeDollars).ToString("N0") + " a trade, up to "
                + Math.Max(1, maxPositions) + " at once, every one with a stop I hold here in TI Pro, not at the broker"
                + (hardStopDollars > 0m ? ", and I stop for the day if it's down $" + hardStopDollars.ToString("N0") + "." : ".")
                + " " + LeftBehind(from, held, working, false);
        }

        /// <summary>
        /// What was left in the source account, written or spoken.
        /// </summary>
        public static string LeftBehind(string from, int held, int working, bool spoken)
        {
            if (string.IsNullOrEmpty(from))
                return "";

            if (GuardDone(held, working))
            {
                return spoken
                    ? "Nothing's open back in " + from + ", so that side is done."
                    : from + " has nothing open, so nothing is left behind.";
            }

            // Here at least one count is positive, so at least one part is non-null and the join
            // is never empty.
            string what = Join(Count(held, "position"), Orders(working));

            return spoken
                ? "I left " + what + " back in " + from + " - nothing moved, nothing closed, and I'm still minding the stops there until they're done."
                : from + " keeps its " + what + " - nothing is moved or closed, and I keep guarding their stops there until they're done.";
        }

        public sealed class Choice
        {
            public string Name;          // what is sent to select the account

            // <summary>
            // The login the account belongs to when it still has to be connected.
            // Null for any account already connected.
            // </summary>
            public string ConnectBroker;

            // <summary>
            // What the menu says, when it should say something other than Name.
            // </summary>
            public string Display;

            public bool Live;   // decides the LIVE or SIM tag
            public bool Current;

            // true when positions were left here and are still being guarded
            public bool Guarding;
        }

        public sealed class Plan
        {
            public string Refused;       // set when the switch is not possible - no state change

            public string From;          // the account Money Machine was on, or ""
            public string To;
            public bool FromLive;
            public bool ToLive;

            // true when moving TO a live account deserves its own yes-or-no
            public bool ConfirmLive;

            // there is something still held or working behind us, so the source
            // keeps guarding it
            public bool LeaveGuarding;

            // nothing is left, so the old account is stopped
            public bool StopFrom;

            // the target has leftovers of its own to pick up
            public bool ResumeTarget;

            public bool AdoptOpen;

            public TimoStyle Style;      // what the TARGET runs as
        }

        // <summary>
        // The ARRIVAL note: where we are now, whether the target is picked up again,
        // and what was left behind in the source.
        // </summary>
        public static string Arrived(Plan p, int held, int working, bool shortSide)
        {
            // Returns null for a refused plan so that nothing is spoken after a refusal.
            if (p == null || p.Refused != null)
                return null;

            string where = p.ToLive
                ? "Okay, we're in " + p.To + " now - this is real money, so I'm slower and choosier: Smart entries, fewer seats, and a hard stop for the day."
                : "Back on paper in " + p.To + " - this is the practice track, so it's game on.";

            string resume = p.ResumeTarget ? " I'm picking up where I left off here." : "";
            string side = shortSide ? " The market's still leaning down, so I stay on the short side." : "";

            return where + resume + side + " " + LeftBehind(p.From, held, working, true);
        }

        // <summary>
        // What the source account says as it is left.
        // </summary>
        public static string Left(Plan p, int held, int working)
        {
            if (p == null || p.Refused != null)
                return null;

            string moving = "I'm moving to " + p.To + " (" + Tag(p.ToLive) + ").";

            return !GuardDone(held, working)
                ? moving + " No new trades here - I keep guarding " + Join(Count(held, "position"), Count(working, "working order"))
                  + " with their stops until they're done."
                : moving + " Nothing's open here, so I'm done in " + p.From + ".";
        }

        /// <summary>
        /// Said when everything left in an account is done.
        /// </summary>
        public static string GuardFinished(string account)
        {
            return "Everything I left in " + account + " is done - nothing open, nothing working. I'm off in " + account + " now.";
        }

        public static string Moving(string to, bool live)
        {
            return "Moving to " + to + " (" + Tag(live) + ")...";
        }

        static string Count(int n, string what)
        {
            // Returns null for zero or a negative count so that Join drops that part.
            return n > 0 ? n + " " + what + (1 == n ? "" : "s") : null;
        }

        static string Orders(int n)
        {
            return n > 0 ? n + (1 == n ? " order" : " orders") + " still working" : null;
        }

        static string Join(string a, string b)
        {
            // Both null gives "", one null gives the other part alone.
            return a == null ? b ?? "" : b == null ? a : a + " and " + b;
        }
    }
}
