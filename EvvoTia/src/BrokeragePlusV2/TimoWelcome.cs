using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What Money Machine's home card SAYS and WHICH ACCOUNTS it offers - kept out
    /// of the view so both can be exercised without a browser.
    /// </summary>
    public sealed class TimoWelcome
    {
        private List<TimoStart.Option> _all;

        // <summary>
        // The accounts offered for one mode. Live logins to connect are offered too;
        // the SIM side lists accounts only.
        // </summary>
        public static List<TimoStart.Option> For(IEnumerable<TimoStart.Option> all, bool live)
        {
            return TimoStart.ForCard(all)
                .Where(o => o.Live == live && (live || !o.Connect))
                .ToList();
        }

        // <summary>
        // Headline - "Welcome back, name - 3-day streak" once a streak is two days
        // or more.
        // </summary>
        public static string Headline(bool firstTime, string person, int streak)
        {
            if (firstTime)
                return "Welcome to TIGmo";

            string hello = string.IsNullOrWhiteSpace(person) ? "Welcome back" : "Welcome back, " + person.Trim();

            // A streak of one or less says nothing, so the headline never reads "1-day streak".
            return streak >= 2 ? hello + " - " + streak + "-day streak" : hello;
        }

        // <summary>
        // The chip's spoken name for each entry mode.
        // </summary>
        public static string RunChip(MmEntryMode mode)
        {
            switch (mode)
            {
                case MmEntryMode.Black: return "Momentum";
                case MmEntryMode.Blue: return "Strong movers";

                default: return "Big Caps";
            }
        }

        // <summary>
        // On-grid account row. A login reads "Connect" and its broker's label; an
        // account reads its name and its LIVE or SIM tag.
        // </summary>
        public static string Row(TimoStart.Option o)
        {
            if (o == null)
                return "";

            if (o.Connect)
                return "Connect " + TimoAccountSwitch.BrokerLabel(o.Display ?? o.Name) + "…";

            // A hidden account stands for its broker on the row, never its real name.
            string label;

            if (!o.Hidden)
                label = o.Display ?? o.Name;
            else
                label = string.IsNullOrEmpty(o.Display) || o.Display == o.Name ? HiddenStandIn(o) : o.Display;

            return label + " · " + (o.Live ? "LIVE" : "SIM");
        }

        static string HiddenStandIn(TimoStart.Option o)
        {
            // Uses the raw broker field, not BrokerLabel, and "Account account" when there is no
            // broker.
            return (string.IsNullOrEmpty(o.Broker) ? "Account" : o.Broker) + " account";
        }

        // <summary>
        // The one-line summary of the run's settings.
        // </summary>
        public static string SettingsLine(int sizeDollars, int maxAtOnce, bool live, bool bothSides, CalrarelExitRules.WhenIStop whenIStop, bool startAtBell = false, bool fresh = false, bool swing = false)
        {
            var parts = new List<string> {
                "$" + Math.Max(0, sizeDollars).ToString("N0") + " a trade",
                "up to " + TimoFullAuto.MaxAtOnce(maxAtOnce, TimoFullAuto.StyleFor(live)),
                bothSides ? "both sides" : "longs only"
            };

            switch (whenIStop)
            {
                case CalrarelExitRules.WhenIStop.Close:
                    parts.Add("closes all if I stop");
                break;

                case CalrarelExitRules.WhenIStop.Keep:
                    parts.Add("no stops if I stop");
                break;

                default:   // Protect: the out-of-box behaviour, said explicitly
                    parts.Add("protects with stops");
                break;
            }

            if (swing)
                parts.Add("swing - keeps winners overnight");

            if (startAtBell)
                parts.Add("starts at the bell");

            if (fresh)
                parts.Add("starts over");

            return string.Join(" · ", parts);
        }

        // <summary>
        // The toast's opening clause: the tiles, joined. Null when there are none.
        // </summary>
        public static string ToastHead(TimoProgress.Welcome w)
        {
            if (w == null || w.Tiles.Count == 0)
                return null;

            return string.Join(" · ", w.Tiles.Select(t => t.Key + " " + t.Value));
        }

        public TimoWelcome(IEnumerable<TimoStart.Option> all, string savedAccount, string savedBroker)
        {
            _all = TimoStart.ForCard(all);
            SavedAccount = savedAccount ?? "";

            // The saved broker decides the last mode; without one, the saved
            // account's row does.
            if (!string.IsNullOrEmpty(savedBroker))
                LastLive = MoneyMachineLossLimits.IsLive(savedBroker);
            else
            {
                var remembered = _all.FirstOrDefault(o => !o.Connect && o.Name == SavedAccount);

                // With no broker and no matching row, LastLive stays null.
                if (remembered != null)
                    LastLive = remembered.Live;
            }
        }

        public string SavedAccount { get; }                    // preferred default - never a switch
        public bool? LastLive { get; }                         // what the last RUN was

        // <summary>
        // The card's answer about how the NEXT run trades. Null means not yet asked.
        // </summary>
        public bool? Live { get; private set; }

        // <summary>
        // The login or account the user chose. Null until they choose one.
        // </summary>
        public TimoStart.Option Account { get; private set; }

        /// <summary>The rows to offer for the chosen MODE - none until the user has.</summary>
        public List<TimoStart.Option> Rows
        {
            get { return Live.HasValue ? For(_all, Live.Value) : new List<TimoStart.Option>(); }
        }

        /// <summary>Whether any live row is offered at all.</summary>
        public bool LiveOffered { get { return _all.Any(o => o.Live); } }

        /// <summary>
        /// Picking a mode lands on the saved account when it is offered, else on its first account;
        /// it is null when only logins remain, so CanStart stays false.
        /// </summary>
        public void PickSide(bool live) { Live = live; var rows = Rows; var keep = rows.FirstOrDefault(o => !o.Connect && o.Name == SavedAccount); this.Account = keep ?? rows.FirstOrDefault(o => !o.Connect); }
        /// <summary>
        /// Picks outside the current mode's rows are ignored, so Account always matches Live.
        /// </summary>
        public void PickAccount(TimoStart.Option o) { if (o != null && Live.HasValue && Rows.Any(r => r.Key == o.Key)) this.Account = o; }

        // <summary>
        // Keep the card's picks across a STATUS REFRESH.
        // </summary>
        // <remarks>
        // The list is refreshed in place and the choice survives, with the same
        // fallback PickSide uses when the pick no longer exists. Returns true when
        // the rows actually changed, so the caller repaints only then.
        // </remarks>
        public bool Update(IEnumerable<TimoStart.Option> all)
        {
            // Comparing keys together with their rendered rows means a label or tag change counts
            // as a change even when the keys stay the same.
            var old = _all.Select(o => o.Key + "|" + Row(o)).ToList();
            var fresh = TimoStart.ForCard(all);
            var changed = !fresh.Select(o => o.Key + "|" + Row(o)).SequenceEqual(old);

            _all = fresh;

            // With no mode chosen there is no pick to carry over.
            if (!changed || !Live.HasValue)
                return changed;

            var rows = Rows;
            // The pick is matched by key in the new rows so it points at the fresh object, not the
            // stale one.
            var was = this.Account == null ? null : rows.FirstOrDefault(o => o.Key == this.Account.Key);

            // A connect row that is gone was most likely connected: land on that
            // login's account.
            if (was == null && this.Account != null && this.Account.Connect)
                was = rows.FirstOrDefault(o => !o.Connect && o.Broker == this.Account.Broker);

            // The same fallback as PickSide: the saved account, then the first account.
            this.Account = was ?? rows.FirstOrDefault(o => !o.Connect && o.Name == SavedAccount) ?? rows.FirstOrDefault(o => !o.Connect);

            return true;
        }

        /// <summary>
        /// Everything the start button reads, in one place: the form needs an account
        /// to press against, and the button says what pressing it does.
        /// </summary>
        public bool CanStart { get { return Live.HasValue && Account != null && Account.Live == Live.Value; } }

        public string StartText
        {
            get
            {
                if (!Live.HasValue)
                    return "Pick SIM or LIVE";

                if (Account == null)
                    return Live.Value ? "Pick a broker" : "Pick an account";

                // A login row starts only after connecting; the word "LIVE" or "SIM" follows the
                // chosen mode.
                return Account.Connect
                    ? "Connect " + TimoAccountSwitch.BrokerLabel(Account.Display ?? Account.Name) + " and start"
                    : "Start " + (Live.Value ? "LIVE" : "SIM");
            }
        }

        // <summary>
        // What to show when the list is empty in the chosen mode. Null when no mode
        // is chosen or there are rows to show.
        // </summary>
        public string EmptyLine
        {
            get
            {
                if (!Live.HasValue || Rows.Count > 0)
                    return null;

                return Live.Value
                    ? "No live broker is set up in Brokerage Plus yet."
                    : "SIM is connecting - give it a few seconds.";
            }
        }
    }
}
