using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// One closed trade, flattened: what the stock looked like at entry, what
    /// came out of it, what it made, and - when a look was recorded at the
    /// time - the read it was judged by.
    ///
    /// Pure data plus the small amount of derivation anyone would do with it. No
    /// GUI and no broker objects, so the part most likely to break is testable.
    public sealed class TimoTradeRecord
    {
        public string Id;
        public string Kind;                 // trade | hedge
        public string AccountLabel;
        public string List;
        public string Lane;
        public string Rule;

        public string Symbol;
        public bool   Short;
        public bool   Extended;
        public double Shares;

        public double  Entry;
        public double? Exit;
        public double? Profit;
        public DateTime In;
        public DateTime? Out;

        public string  Why;                 // stop | target | flat | closed | session-closed

        // Market
        public double? M5, M15, MDay, Minutes;
        // Stock
        public double? Fcp, Fop, Spread, Rd, R5m, R15m, R30m, R60m, VwapDist;
        // Plan
        public double? Stop, Target;
        // Outcome
        public double? MaxUp, MaxDown;

        // -----------------------------------------------------------------------
        // Thresholds used by the review tags.

        /// The entry came in a name already this far along its range: chasing
        /// the run, not finding it.
        public const double ExtendedInRange = 90d;   // long: 90+ ; short: 10 or under
        /// Trading against the market's own tape.
        public const double AgainstMarketLow  = 30d; // long: M15 at or under 30
        public const double AgainstMarketHigh = 70d; // short: M15 at or above 70
        /// Out inside five minutes of being in is an invalidation, not a losing trade.
        public const double StoppedFastMinutes = 5d;
        /// What it cost to hit marketable.
        public const double WideSpreadPercent = 0.5d;

        public const int SchemaVersion = 2;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public const double LookWindowMinutes = 15d;
        public const string RuleListLong = "list_long";
        public const string RuleListShort = "list_short";
        public const string RuleReverseFlip = "reverse_flip";
        public const string RuleTopCallShort = "top_call_short";
        public const string RuleFloorShort = "floor_short";
        public const string RuleFloorLong = "floor_long";
        public const string RuleReverseBackup = "reverse_backup";
        public const string RuleWashoutLong = "washout_long";
        public const string RuleNotWorkingFlip = "not_working_flip";
        public const string RuleFlipShort = "flip_short";
        public const string RuleRsLong = "rs_long";
        public const string RuleRsShort = "rs_short";
        public const string RuleCoachLong = "coach_long";
        public const string RuleHedge = "hedge";
        public const string RulePerson = "person";
        public const string RuleOther = "other";

        public string Source = "timo";

        public double? RiskPerShare
        {
            get
            {
                // Null until both a stop and a positive entry exist; the distance is unsigned so
                // longs and shorts read alike. Entry 50.00 with stop 49.25 gives 0.75.
                if (!Stop.HasValue || !(Entry > 0d)) return null;
                return Math.Round(Math.Abs(Entry - Stop.Value), 4);
            }
        }

        public double? HeldMinutes
        {
            // Null while the trade is still open. In 09:31, out 09:44:30 gives 13.5.
            get { return Out.HasValue ? Math.Round((Out.Value - In).TotalMinutes, 1) : (double?)null; }
        }

        /// <summary>
        /// A shallow copy: the fields are strings, numbers and dates, so the copy shares nothing
        /// mutable with the original.
        /// </summary>
        public TimoTradeRecord Copy() { return (TimoTradeRecord)MemberwiseClone(); }

        /// The phase string for where this falls in the session.
        public string Phase { get { return PhaseOf(Minutes); } }

        /// True when a recorded Look falls in the window that makes it the entry's
        /// rationale: from fifteen minutes before the entry to one minute after.
        /// A Look has no account on it, so the clock has to carry the pairing.
        public static bool LookBelongsTo(DateTime lookAt, DateTime enteredAt)
        {
            // Both ends are inclusive. For an entry at 10:00, a look from 09:45 through 10:01
            // pairs with it, and 10:01:01 does not.
            return lookAt <= enteredAt.AddMinutes(1d)
                && lookAt >= enteredAt.AddMinutes(-LookWindowMinutes);
        }

        /// Which read this trade falls under, where one is visible.
        ///
        /// This is a READING, not a rule: it is offered and never enforced - an
        /// unrecognised read is filed under whatever it was called, and nothing
        /// about the trade is blocked.
        public static string RuleFor(string named, bool lookKept, bool isShort, bool reversed, bool isHedge, bool persons)
        {
            /* What the trader called it is the most authoritative answer there is. */
            if (!string.IsNullOrEmpty(named)) return named;
            // The hedge check runs before the reversal check, so a hedge that was also reversed is
            // still filed as a hedge.
            if (isHedge)                      return RuleHedge;
            if (reversed)                     return RuleReverseFlip;
            // A kept look only says which side was taken; the list rule follows the trade's
            // direction.
            if (lookKept)                     return isShort ? RuleListShort : RuleListLong;
            return persons ? RulePerson : RuleOther;
        }

        public static string IdFor(string symbol, bool isShort, DateTime enteredAt)
        {
            // Minute precision, so two same-side entries in one symbol and one minute collide
            // here; ScopedId separates them only when the accounts differ.
            return (symbol ?? "").ToUpperInvariant()
                 + "-" + (isShort ? "S" : "L")
                 + "-" + enteredAt.ToString("yyyyMMddHHmm", Inv);
        }

        /// A trade's identity in a MULTI-ACCOUNT world.
        ///
        /// Two accounts can be short the SAME name in the SAME minute and the
        /// trades are still different trades. So the account always goes in the
        /// id, and it goes in readable rather than as a hash: this id is the file
        /// name for every artefact already written under it, and an opaque token
        /// would strand those.
        public static string ScopedId(string key, string accountLabel)
        {
            // The key is taken as given and may be empty; only the account part is normalised.
            return key + "-" + AccountSlug(accountLabel);
        }

        /// Allow-list for filing: a-z, 0-9, hyphen. No account number or position
        /// is encoded into it either way.
        public static string AccountSlug(string label)
        {
            var sb = new StringBuilder();
            bool dash = false;
            // The label is lower-cased before filtering, so labels that differ only in case give
            // the same slug.
            string s = (label ?? "").Trim().ToLowerInvariant();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // The c < 128 check rejects non-ASCII letters and digits that char.IsLetterOrDigit
                // would accept, so accented names lose those characters.
                if (c < 128 && char.IsLetterOrDigit(c))
                {
                    // Any run of rejected characters becomes at most one hyphen, and never a
                    // leading or trailing one: " Main  Acct #2 " gives "main-acct-2".
                    if (dash && sb.Length > 0) sb.Append('-');
                    dash = false;
                    sb.Append(c);
                }
                else dash = true;
            }
            // A label with no usable characters falls back to one shared slug, so such accounts
            // file together.
            return sb.Length > 0 ? sb.ToString() : "account";
        }

        /// What to CALL an account wherever it is shown.
        ///
        /// A bare number is what a broker server may report as the account name,
        /// which reads as if two accounts were the same thing. When the name is
        /// numeric the operator's own label is used instead.
        public static string LabelFor(string accountName, string brokerLabel)
        {
            string n = (accountName ?? "").Trim();
            /* Mostly digits, of any length from four up. */
            bool numeric = n.Length > 0 &&
                System.Linq.Enumerable.Count(n, char.IsDigit) >= Math.Max(4, n.Length - 2);
            if (!numeric && n.Length > 0) return n;
            // Reached for numeric names and for empty ones alike.
            return !string.IsNullOrEmpty(brokerLabel) ? brokerLabel : "Live account";
        }

        /// Where in the session a moment falls. Below zero is before the 09:30 open.
        public static string PhaseOf(double? minutesSinceOpen)
        {
            if (!minutesSinceOpen.HasValue) return null;
            double m = minutesSinceOpen.Value;
            if (m < 0)   return "pre-market";
            if (m < 60)  return "open drive";
            if (m < 300) return "midday";
            // Inclusive at 390, the close six and a half hours after the open, so the closing
            // minute still counts as power hour.
            if (m <= 390) return "power hour";
            return "after hours";
        }

        /// Where the stock sits inside its recent range, 0..100.
        ///
        /// "minutes" limits it to the last N bars; null uses the whole session.
        public static double? RangePosition(IList<TimoBar> bars, double last, int? minutes = null)
        {
            if (bars == null || bars.Count == 0 || last <= 0) return null;
            IEnumerable<TimoBar> win = minutes.HasValue
                ? bars.Skip(Math.Max(0, bars.Count - minutes.Value))
                : bars;

            double hi = double.MinValue, lo = double.MaxValue;
            foreach (var b in win) { if (b.H > hi) hi = b.H; if (b.L < lo) lo = b.L; }
            // The last price widens the range, so a print beyond every bar reads as 0 or 100
            // instead of falling outside 0..100.
            hi = Math.Max(hi, last); lo = Math.Min(lo, last);
            // A flat range has no position and returns null instead of dividing by zero.
            if (hi <= lo) return null;
            // High 20, low 10, last 17.5 gives 75.0.
            return Math.Round((last - lo) / (hi - lo) * 100.0, 1);
        }

        /// How far the price is from the session's volume-weighted average price,
        /// in percent. Positive means above it.
        public static double? VwapDistance(IList<TimoBar> bars, double last)
        {
            if (bars == null || bars.Count == 0 || last <= 0) return null;
            double pv = 0, v = 0;
            foreach (var b in bars)
            {
                // Uses the bar's typical price, not its close. A bar of 11/9/10 with 1,000 shares
                // adds 10,000 to pv.
                double typical = (b.H + b.L + b.C) / 3.0;
                pv += typical * b.V; v += b.V;
            }
            // Bars with no volume give no VWAP, so this returns null instead of zero.
            if (v <= 0) return null;
            double vwap = pv / v;
            // VWAP 10.00, last 10.25 gives 2.5 (percent).
            return vwap <= 0 ? (double?)null : Math.Round((last - vwap) / vwap * 100.0, 2);
        }

        /// Change from the session's first bar open.
        public static double? FromOpen(IList<TimoBar> bars, double last)
        {
            if (bars == null || bars.Count == 0 || last <= 0 || bars[0].O <= 0) return null;
            // Open 20.00, last 21.30 gives 6.5 (percent).
            return Math.Round((last - bars[0].O) / bars[0].O * 100.0, 2);
        }

        /// Fills the stock-state fields from the session's minute bars. No bars
        /// leaves the position reads empty rather than wrong.
        public void ReadBars(IList<TimoBar> bars, double last)
        {
            // Every field is overwritten on each call, so an empty bar list clears earlier reads
            // to null.
            Rd      = RangePosition(bars, last);
            R5m     = RangePosition(bars, last, 5);
            R15m    = RangePosition(bars, last, 15);
            R30m    = RangePosition(bars, last, 30);
            R60m    = RangePosition(bars, last, 60);
            VwapDist = VwapDistance(bars, last);
            Fop     = FromOpen(bars, last);
        }

        /// The review tags that apply when the number is not obvious. Worked out
        /// here so the record itself does not depend on whoever reviews it.
        public List<string> Tags()
        {
            var t = new List<string>();
            // For shorts the threshold is mirrored: 100 - 90 means 10 or under is extended toward
            // the low.
            if (Rd.HasValue && (Short ? Rd.Value <= 100d - ExtendedInRange : Rd.Value >= ExtendedInRange))
                t.Add("extended-in-range");
            if (M15.HasValue && (Short ? M15.Value >= AgainstMarketHigh : M15.Value <= AgainstMarketLow))
                t.Add("against-market");
            // HeldMinutes is rounded to a tenth first, so 5.04 minutes rounds to 5.0 and still
            // counts.
            if ("stop" == Why && HeldMinutes.HasValue && HeldMinutes.Value <= StoppedFastMinutes)
                t.Add("stopped-fast");
            if (Spread.HasValue && Spread.Value > WideSpreadPercent)
                t.Add("wide-spread");
            // The late-day window is the last half hour, 360 to 390, and sits inside the power
            // hour phase.
            if (Minutes.HasValue && Minutes.Value >= 360 && Minutes.Value <= 390)
                t.Add("late-day");
            // Fcp is compared in the same units as the 10 here; a short needs -10 or below.
            if ("chase" == Lane && Fcp.HasValue && (Short ? Fcp.Value <= -10 : Fcp.Value >= 10))
                t.Add("chased");
            return t;
        }

        /// <param name="phase">"entry" or "out"</param>
        public JObject ToJson(string phase)
        {
            // These fields are always written. The optional fields below are left out when they
            // are empty instead of being written as null.
            var o = new JObject
            {
                ["schema"]      = SchemaVersion,
                ["id"]          = Id,
                ["phase"]       = phase,
                ["kind"]        = Kind,
                ["accountLabel"] = AccountLabel,
                ["source"]      = Source,
                ["symbol"]      = Symbol,
                ["short"]       = Short,
                ["shares"]      = Shares,
                ["entry"]       = Entry,
                ["in"]          = In.ToString("o", Inv),
                ["extended"]    = Extended
            };

            Put(o, "list",    List);
            Put(o, "lane",    Lane);
            Put(o, "rule",    Rule);

            var market = new JObject();
            Put(market, "m5",      M5);
            Put(market, "m15",     M15);
            Put(market, "mday",    MDay);
            Put(market, "minutes", Minutes);
            /* Where in the session this fell. */
            Put(market, "phase",   Phase);
            o["market"] = market;

            var stock = new JObject();
            Put(stock, "fcp",      Fcp);
            Put(stock, "fop",      Fop);
            Put(stock, "spread",   Spread);
            Put(stock, "rd",       Rd);
            Put(stock, "r5m",      R5m);
            Put(stock, "r15m",     R15m);
            Put(stock, "r30m",     R30m);
            Put(stock, "r60m",     R60m);
            Put(stock, "vwapDist", VwapDist);
            o["stock"] = stock;

            var plan = new JObject();
            Put(plan, "stop",   Stop);
            Put(plan, "target", Target);
            Put(plan, "riskPerShare", RiskPerShare);
            o["plan"] = plan;

            // Outcome and tags appear only when phase is "out"; an entry record carries neither.
            if ("out" == phase)
            {
                var outcome = new JObject();
                Put(outcome, "exit", Exit);
                if (Out.HasValue) outcome["out"] = Out.Value.ToString("o", Inv);
                Put(outcome, "why", Why);
                // Profit is rounded to cents here and again to four places by Put, so cents win.
                Put(outcome, "profit", Profit.HasValue ? Math.Round(Profit.Value, 2) : (double?)null);
                Put(outcome, "minutes", HeldMinutes);
                Put(outcome, "maxUp", MaxUp);
                Put(outcome, "maxDown", MaxDown);
                o["outcome"] = outcome;
                o["tags"] = new JArray(Tags());
            }
            return o;
        }

        private static void Put(JObject o, string key, double? v)
        {
            // NaN and infinity are dropped because JSON has no literal for them; finite values
            // keep four decimals.
            if (v.HasValue && !double.IsNaN(v.Value) && !double.IsInfinity(v.Value))
                o[key] = Math.Round(v.Value, 4);
        }

        private static void Put(JObject o, string key, string v)
        {
            // Empty strings are treated as absent, the same as null.
            if (!string.IsNullOrEmpty(v)) o[key] = v;
        }
    }

    /// What to say at the start of a session - the bridge between one sitting
    /// and the next.
    ///
    /// Kept free of the GUI and of the broker so the part that could be wrong
    /// (phrasing the day) is the part that can be tested.
    public static class TimoMorning
    {
        /// A day further back than this is too stale to open with.
        public const int LookBackDays = 5;
        public sealed class Day
        {
            public DateTime On;            // trading day studied
            public string Account;
            public int    Trades;
            public double Net;
            public string Lesson;          // one line chosen to share; may be empty
            public string Runner;          // the day's best mover in the book, if any
            public double? RunnerUpFromOpen;
            public int    RunnerNumber;    // 0 if not graduated by then
            public bool   RunnerLiked;     // already in Stocks I Like
        }

        /// "Good morning!" or "Good morning, <person>!".
        public static string Head(string person)
        {
            return "Good morning"
                + (string.IsNullOrWhiteSpace(person) ? "" : ", " + person.Trim())
                + "!";
        }

        /// The sentence above the lesson line.
        public static string Line(Day d, DateTime today)
        {
            if (d == null) return null;
            // Returns null when there is nothing to report, so the caller can leave the line out
            // instead of saying an empty sentence.
            if (d.Trades <= 0 && string.IsNullOrEmpty(d.Runner)) return null;

            var sb = new StringBuilder();
            sb.Append("Here's where we left off ").Append(When(d.On, today)).Append(".");

            if (d.Trades > 0)
            {
                sb.Append(" On ")
                  .Append(string.IsNullOrEmpty(d.Account) ? "your account" : d.Account)
                  .Append(" I made ").Append(d.Trades)
                  .Append(1 == d.Trades ? " trade, " : " trades, ")
                  .Append(Money(d.Net)).Append(" - and I studied every one.");
                if (!string.IsNullOrWhiteSpace(d.Lesson))
                    sb.Append(" The lesson: ").Append(d.Lesson.Trim().TrimEnd('.')).Append(".");
            }

            if (!string.IsNullOrEmpty(d.Runner))
            {
                sb.Append(" The biggest mover was ").Append(d.Runner);
                if (d.RunnerUpFromOpen.HasValue)
                    sb.Append(", up ").Append(d.RunnerUpFromOpen.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)).Append("% from the open");
                sb.Append(d.RunnerNumber > 0 ? " - runner #" + d.RunnerNumber + " in my book" : "");
                sb.Append(d.RunnerLiked ? ", and I added it to your Stocks I Like." : ".");
                sb.Append(" Today I'm watching for the next one like it.");
            }
            return sb.ToString();
        }

        /// "yesterday", "on Friday", "on Jul 8".
        public static string When(DateTime day, DateTime today)
        {
            // Compares dates only, so the time of day on either side never changes the gap.
            int gap = (today.Date - day.Date).Days;
            if (1 == gap) return "yesterday";
            // Only gaps of two to six days use a weekday name, because a week or more back would
            // be ambiguous. A gap of zero or a future day falls through to the month form.
            if (gap > 1 && gap < 7) return "on " + day.ToString("dddd", System.Globalization.CultureInfo.InvariantCulture);
            return "on " + day.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// "up $284.44", "down $40.02", "even". The sign is plain language because
        /// this is spoken as well as read, and "-$40" is not how anyone says it.
        public static string Money(double net)
        {
            // Rounds before the sign test, so -0.004 reads as "even" and not as "down $0.00".
            double n = Math.Round(net, 2);
            string abs = Math.Abs(n).ToString("$#,##0.00", System.Globalization.CultureInfo.InvariantCulture);
            if (n > 0) return "up " + abs;
            if (n < 0) return "down " + abs;
            return "even";
        }
    }
}
