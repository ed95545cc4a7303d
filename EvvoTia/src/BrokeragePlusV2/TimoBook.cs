using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// How the open positions are doing: mostly losing means the style is off.
    ///
    /// Mostly losing is at least three positions open, no more than three-tenths
    /// of them green, AND losing money - read together, never one without the
    /// other. Mostly losing for ten minutes means the positions aren't working.
    /// The sentence on screen says which way the book leans and how long it has.
    /// </summary>
    public sealed class TimoBook
    {
        public const int MinPositions = 3;
        public const double LosingShare = 0.30, WinningShare = 0.70;
        public const double LosingMinutes = 10;

        public Mood Current { get; private set; }
        public DateTime Since { get; private set; } = DateTime.MinValue;
        public int Open { get; private set; }
        public int Green { get; private set; }
        public double Profit { get; private set; }

        public enum Mood { Mixed, Winning, Losing }

        /// <summary>The ruling, with no memory - losing needs at least three to look at
        /// and losing money.</summary>
        public static Mood Classify(int open, int green, double profit)
        {
            // Fewer than three open positions is always Mixed, which also keeps the division below
            // away from zero.
            if (open < MinPositions) return Mood.Mixed;
            // A book split down the middle is not losing, even with red money.
            double share = (double)green / open;
            // Both tests must hold: a green share of 0.30 or less with a profit of exactly zero is
            // still Mixed, not Losing.
            if (share <= LosingShare && profit < 0) return Mood.Losing;
            // Winning mirrors Losing: at least seven-tenths green and strictly positive money; a
            // green share between the two bands is Mixed whatever the profit.
            if (share >= WinningShare && profit > 0) return Mood.Winning;
            return Mood.Mixed;
        }

        /// <summary>Feed each refresh; returns the ruling.</summary>
        public Mood Update(int open, int green, double profit, DateTime now)
        {
            // Negative counts are clamped to zero, and Green is capped at Open so the share handed
            // to Classify stays within 0..1; e.g. open 4, green 6 is ruled as 4 of 4.
            Open = Math.Max(0, open);
            Green = Math.Max(0, Math.Min(green, Open));
            Profit = profit;
            var m = Classify(Open, Green, profit);
            // Since restarts only when the mood changes or on the first refresh, so it marks the
            // start of the current unbroken run; a repeat of the same mood keeps the clock
            // running.
            if (m != Current || Since == DateTime.MinValue) { Current = m; Since = now; }
            return m;
        }

        /// <summary>
        /// Before the first refresh this is zero, and a clock that has gone backwards reads as zero
        /// rather than as negative minutes.
        /// </summary>
        public double Minutes(DateTime now) =>
            Since == DateTime.MinValue ? 0 : Math.Max(0, (now - Since).TotalMinutes);

        /// <summary>
        /// Only a Losing run that has lasted ten minutes without a break counts; one refresh of
        /// Mixed in between restarts the count.
        /// </summary>
        public bool NotWorking(DateTime now) => Current == Mood.Losing && Minutes(now) >= LosingMinutes;

        /// <summary>
        /// Reset sets Current and Since but leaves Open, Green and Profit as they were, so Line
        /// keeps showing the last counts.
        /// </summary>
        public void Reset(DateTime now) { Current = Mood.Mixed; Since = now; }

        /// <summary>The line for the screen.</summary>
        public string Line(DateTime now)
        {
            // Checked first, so the Pct call below never sees a zero whole from this path.
            if (Open == 0) return "Book: nothing open.";
            var how = Current == Mood.Losing ? ", losing for " + Min(now)
                    : Current == Mood.Winning ? ", winning for " + Min(now) : "";
            return "Book: " + Open + " open, " + Green + " green (" + Pct(Green, Open) + ")" + how + ".";
        }

        public static string SwitchLine(bool toShort, int open, int green, double minutes, string banked)
        {
            string bag = toShort ? "longs" : "shorts";
            // Red here means not green, so open minus green counts flat positions as red as well.
            return "Our " + bag + " aren't working - " + (open - green) + " of our " + open +
                   " positions have been red for " + Math.Round(minutes).ToString("0", CultureInfo.InvariantCulture) +
                   " minutes. " + TimoTide.SwitchTo(toShort) + banked;
        }

        /// <summary>Mostly losing but the line stays up: TIGmo stops adding and says so.</summary>
        public static string HoldLine(int open, int green, double minutes)
        {
            // The wording is fixed to longs whatever side is held, unlike SwitchLine, which picks
            // longs or shorts.
            return "Our longs aren't working - " + (open - green) + " of our " + open +
                   " positions have been red for " + Math.Round(minutes).ToString("0", CultureInfo.InvariantCulture) +
                   " minutes. I'm not adding any new ones until that changes.";
        }

        private string Min(DateTime now) => Math.Round(Minutes(now)).ToString("0", CultureInfo.InvariantCulture) + " min";
        private static string Pct(int part, int whole) =>
            (whole == 0 ? 0 : Math.Round(100.0 * part / whole)).ToString("0", CultureInfo.InvariantCulture) + "%";

        /// <summary>What is said when new positions are added again.</summary>
        public const string ReleaseLine = "Our positions have come back to life, so I'm adding new ones again.";
    }

    /// <summary>
    /// The day's discipline, as the trading seats: up beyond the noise for fifteen
    /// minutes earns another seat; down beyond it for ten minutes gives one back.
    ///
    /// Positions are never closed for a move of the seats; the seats only decide
    /// what TIGmo will ADD. New positions wait until the line is under the seats.
    /// </summary>
    public sealed class TimoSeats
    {
        public const double UpMinutes = 15, DownMinutes = 10;

        /// <summary>How far the day's profit has to move before it counts as up or
        /// down: ten dollars per open position, the floor one.</summary>
        public const double NoisePerPosition = 10.0;

        /// <summary>Seats TIGmo gives back below its opening count.</summary>
        public const int FloorBelowBase = 0;

        /// <summary>
        /// The band grows with the book and never goes below one position's worth: 0 or 1 open
        /// gives $10, 5 open gives $50.
        /// </summary>
        public static double Noise(int openPositions) =>
            NoisePerPosition * Math.Max(1, openPositions);

        public int Base { get; private set; }
        public int Seats { get; private set; }
        public DateTime Since { get; private set; } = DateTime.MinValue;

        public TimoSeats(int baseSeats)
        {
            // The base is never below one, so Floor is always at least one and Ceiling at least
            // two.
            Base = Math.Max(1, baseSeats);
            Seats = Base;
        }

        /// <summary>
        /// Floor works out equal to Base, since Base is already at least one; FloorBelowBase is not
        /// used here.
        /// </summary>
        public int Floor => Math.Max(1, Base);
        /// <summary>
        /// The seats can at most double from the base; e.g. base 3 allows up to 6.
        /// </summary>
        public int Ceiling => Base * 2;

        /// <summary>-1 below the noise band, +1 above, 0 inside - the direction the
        /// day has been going since <see cref="Since"/>.</summary>
        public int Direction { get; private set; }

        /// <summary>Moves both the base and the current seats, never below one.</summary>
        public void Shift(int by)
        {
            if (by == 0) return;
            // Base and Seats are clamped separately, so a large negative shift can leave Seats
            // above where Base plus the shift would put it.
            Base = Math.Max(1, Base + by);
            Seats = Math.Max(1, Seats + by);
        }

        /// <summary>Feed each refresh with the day's profit; returns +1 earned a seat,
        /// -1 gave one back, 0 nothing changed.</summary>
        public int Update(double dayProfit, int openPositions, DateTime now)
        {
            double noise = Noise(openPositions);
            // The comparisons are strict, so a profit exactly at plus or minus the noise counts as
            // inside the band (0).
            int dir = dayProfit > noise ? 1 : dayProfit < -noise ? -1 : 0;
            // A change of direction, or the first refresh, only starts the clock and returns 0; a
            // seat can change only on a later refresh in the same direction.
            if (dir != Direction || Since == DateTime.MinValue) { Direction = dir; Since = now; return 0; }
            // Because the noise band depends on the open count, a change in open positions alone
            // can flip the direction and restart the clock.
            double minutes = (now - Since).TotalMinutes;
            if (dir == 1 && minutes >= UpMinutes && Seats < Ceiling)
            { Seats++; Since = now; return +1; }
            if (dir == -1 && minutes >= DownMinutes && Seats > Floor)
            { Seats--; Since = now; return -1; }
            return 0;
        }

        public static string EarnedLine(int seats, double dayProfit)
        {
            return "We've been up for " + Whole(UpMinutes) + " minutes straight - " + Money(dayProfit) +
                   " on the day - so I've earned another seat: up to " + seats + " positions at a time now.";
        }

        public static string GaveBackLine(int seats, double dayProfit, int open)
        {
            return "We've been down for " + Whole(DownMinutes) + " minutes - " + Money(dayProfit) +
                   " on the day - so I'm tightening up: " + seats + (seats == 1 ? " position" : " positions") +
                   " at a time now." + (open > seats ? " I'm not closing anything for it; I just won't add until we're under that." : "");
        }

        private static string Whole(double d) =>
            Math.Round(d).ToString("0", CultureInfo.InvariantCulture);
        private static string Money(double d) =>
            (d < 0 ? "-$" : "+$") + Math.Round(Math.Abs(d)).ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// What the day's trading actually returned on the money it used: the day's
    /// profit-and-loss held against the money deployed, averaged over the day
    /// from the first entry on.
    /// </summary>
    public static class TimoCapital
    {
        public sealed class Result
        {
            public double Profit;         // profit-and-loss of the trades, dollars
            public double AverageDeployed;// the money actually at work, averaged over the day
            public double ReturnPercent;  // Profit as a percent of AverageDeployed - the real return
            public double DeployedNow;    // the cost of the positions still open
            public double PeakDeployed;   // the most deployed at any moment
        }

        /// <summary>The day's return on deployed capital. Returns null when the day
        /// is not measurable - nothing deployed - so the caller says that plainly
        /// instead of guessing.</summary>
        public static Result For(IEnumerable<CalrarelTrade> trades, DateTime now)
        {
            // Trades with no shares, no entry price, or an entry after now are dropped; because
            // Shares must be positive here, the Math.Abs calls below never change a value.
            var all = (trades ?? Enumerable.Empty<CalrarelTrade>())
                .Where(t => t != null && t.Shares > 0 && t.Entry > 0 && t.EnteredAt <= now)
                .ToList();
            if (all.Count == 0) return null;

            // The day is measured from the earliest kept entry, not from midnight or the market
            // open.
            DateTime dayStart = all.Min(t => t.EnteredAt);
            double span = (now - dayStart).TotalSeconds;
            double area = 0;
            var events = new List<KeyValuePair<DateTime, double>>();
            foreach (var t in all)
            {
                double cost = Math.Abs(t.Shares) * t.Entry;
                // An exit at or after now counts as still open, so the position is charged up to
                // now.
                DateTime end = (t.ExitedAt.HasValue && t.ExitedAt.Value < now) ? t.ExitedAt.Value : now;
                // An exit recorded before its entry is charged zero time rather than negative
                // time.
                if (end < t.EnteredAt) end = t.EnteredAt;
                // Area is in dollar-seconds; e.g. $5,000 held for 600 s adds 3,000,000.
                area += cost * (end - t.EnteredAt).TotalSeconds;

                events.Add(new KeyValuePair<DateTime, double>(t.EnteredAt, cost));
                if (t.ExitedAt.HasValue && t.ExitedAt.Value < now)
                    events.Add(new KeyValuePair<DateTime, double>(t.ExitedAt.Value, -cost));
            }

            double peak = 0, running = 0;
            // At equal times the exits, which are negative, sort first, so a position closed and
            // another opened at the same moment are not counted together in the peak.
            foreach (var e in events.OrderBy(x => x.Key).ThenBy(x => x.Value))
            {
                running += e.Value;
                peak = Math.Max(peak, running);
            }

            // Uses the same rule as above: an exit at or after now is still open.
            double deployedNow = all.Where(t => !t.ExitedAt.HasValue || t.ExitedAt.Value >= now)
                                    .Sum(t => Math.Abs(t.Shares) * t.Entry);
            // With a span of one second or less, the average falls back to the total cost of every
            // kept trade; e.g. $3,000,000 over 1,200 s averages $2,500.
            double average = span > 1 ? area / span : all.Sum(t => Math.Abs(t.Shares) * t.Entry);
            // Null here also covers a day whose positions were all held for zero time.
            if (average <= 0) return null;

            // Profit sums every kept trade, open or closed, and needs no sign from deployment.
            double profit = all.Sum(t => t.Profit);
            return new Result
            {
                Profit = profit,
                AverageDeployed = average,
                ReturnPercent = profit / average * 100.0,
                DeployedNow = deployedNow,
                PeakDeployed = peak
            };
        }

        /// <summary>The same day's deployment with the given day profit substituted
        /// for the trades' own.</summary>
        public static Result WithDayProfit(Result r, double dayProfit)
        {
            // Only the profit and the return change; the deployment figures are carried over from
            // r.
            return r == null ? null : new Result
            {
                Profit = dayProfit,
                AverageDeployed = r.AverageDeployed,
                ReturnPercent = dayProfit / r.AverageDeployed * 100.0,
                DeployedNow = r.DeployedNow,
                PeakDeployed = r.PeakDeployed
            };
        }

        public static string Line(Result r)
        {
            return r == null ? ""
                : (r.ReturnPercent >= 0 ? "+" : "") + r.ReturnPercent.ToString("0.00", CultureInfo.InvariantCulture)
                  + "% on " + Money(r.AverageDeployed) + " deployed";
        }

        public static string Explain(Result r)
        {
            return r == null ? ""
                : "Today's " + (r.Profit >= 0 ? "+" : "-") + Money(Math.Abs(r.Profit)) +
                  " - every stock in the account, yours and TIGmo's, and what you held from before today - divided by the money deployed, averaged over the day. Right now " + Money(r.DeployedNow) + " is in positions; the most at once today was " + Money(r.PeakDeployed) + ".";
        }

        private static string Money(double d) => "$" + Math.Round(d).ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Stocks the trader asks TIGmo to add: which are waiting for a setup today,
    /// which were asked for right now, on which side and for which account, and
    /// the plan TIGmo answers with - buy now, or wait for the setup.
    /// </summary>
    public static class TimoAddWatch
    {
        public const double UnknownDayPercent = 3.0;

        public static string NextAccount;
        public static string LastWindowAccount;

        private static readonly ConcurrentDictionary<string, DateTime> _waiting =
            new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, DateTime> _now =
            new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, string> _askedFor =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, bool> _side =
            new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The account is ignored, so the waiting list is one per symbol across all accounts;
        /// symbols match with no case and no outer spaces.
        /// </summary>
        private static string Key(string account, string symbol) =>
            (symbol ?? "").Trim().ToUpperInvariant();

        public static void Wait(string account, string symbol) =>
            _waiting[Key(account, symbol)] = DateTime.Today;

        public static bool Waiting(string account, string symbol) =>
            _waiting.TryGetValue(Key(account, symbol), out var day) && day == DateTime.Today;

        /// <summary>The words for a stock the trader took as his own: it is not TIGmo's
        /// to stop or sell.</summary>
        public static string PersonsOwnLine(string symbol, decimal shares, double price)
        {
            return "I see you " + (shares < 0 ? "shorted " : "bought ") + Math.Abs(shares).ToString("0", CultureInfo.InvariantCulture) +
                   " " + symbol + " yourself" + (price > 0 ? " at $" + price.ToString("0.00", CultureInfo.InvariantCulture) : "") +
                   " - it's yours. No stop from me, and I won't sell any of it. Switch it to TIGmo Full if you want me to drive it.";
        }

        public static void Done(string account, string symbol) =>
            _waiting.TryRemove(Key(account, symbol), out _);

        /// <summary>Marks a stock as a right-now add; it stays one for ten minutes.</summary>
        public static void Now(string symbol)
        {
            // Unlike Key, these maps are keyed by the trimmed symbol without upper-casing; their
            // comparer ignores case, so lookups still match.
            if (!string.IsNullOrEmpty(symbol)) _now[symbol.Trim()] = DateTime.Now;
        }

        public static bool IsNow(string symbol) =>
            !string.IsNullOrEmpty(symbol) && _now.TryGetValue(symbol.Trim(), out var t)
            && (DateTime.Now - t).TotalMinutes <= 10;

        public static void Taken(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol)) { _now.TryRemove(symbol.Trim(), out _); _side.TryRemove(symbol.Trim(), out _); _askedFor.TryRemove(symbol.Trim(), out _); }
        }

        public static void SetSide(string symbol, bool isShort)
        {
            if (!string.IsNullOrEmpty(symbol)) _side[symbol.Trim()] = isShort;
        }

        /// <summary>The window's own acknowledgement of the add - paired to the
        /// account it was asked for.</summary>
        public static void AskedFor(string symbol, string account)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            // The acknowledgement replaces the right-now mark and the side, so IsNow and SideFor
            // go false and null once the window has answered.
            _now.TryRemove(symbol.Trim(), out _);
            _side.TryRemove(symbol.Trim(), out _);
            // An empty account clears any earlier pairing rather than storing an empty one.
            if (string.IsNullOrEmpty(account)) _askedFor.TryRemove(symbol.Trim(), out _);
            else _askedFor[symbol.Trim()] = account;
        }

        /// <summary>Whether this stock and account are exactly the pair the
        /// window last acknowledged. With no acknowledgement, only a non-live
        /// check passes.</summary>
        public static bool IsFor(string account, string symbol, bool live) =>
            !string.IsNullOrEmpty(symbol) && _askedFor.TryGetValue(symbol.Trim(), out var askedAccount)
            ? string.Equals(askedAccount, account, StringComparison.OrdinalIgnoreCase)
            : !live;

        public static bool? SideFor(string symbol) =>
            !string.IsNullOrEmpty(symbol) && _side.TryGetValue(symbol.Trim(), out var s) ? s : (bool?)null;

        /// <summary>The TIGmo logic behind a right-now add: read the stock and
        /// answer with the actual plan - buy now, or wait for the setup.</summary>
        public static Ask For(string symbol, TimoPullback.Decision decision, bool marketOpen)
        {
            // Normalized like Key, so the spoken head always shows the upper-case symbol.
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            // A closed market is answered before the decision is looked at, even when one is
            // given.
            if (!marketOpen)
                return new Ask { Head = symbol + ": the market's closed.",
                    Lead = "I'll read it at the open and buy it when my setup comes - or tell me to get in at the open.",
                    Advice = Advice.Wait };

            if (decision == null)
                return new Ask { Head = "I can't read " + symbol + "'s chart yet.",
                    Lead = "I'd rather not buy blind - let me watch it and buy when my setup comes, or tell me to get in now.",
                    Advice = Advice.Wait };

            switch (decision.Verdict)
            {
                case TimoPullback.Verdict.Go:
                    return new Ask { Head = symbol + ": this is my setup right now.", Lead = decision.Words, Advice = Advice.GetInNow };

                case TimoPullback.Verdict.AtHigh:
                case TimoPullback.Verdict.BelowVwap:
                case TimoPullback.Verdict.Stalled:
                    return new Ask { Head = symbol + ": I'd wait for my setup.",
                        Lead = decision.Words + " I'll buy it the moment my setup comes - or you can get in now.",
                        Advice = Advice.Wait };

                // Any other verdict is read as no reason to wait, so the advice is to get in now.
                default:
                    return new Ask { Head = symbol + ": nothing in the chart says wait.",
                        Lead = "I can get in now, or watch it and buy the next pullback that turns.", Advice = Advice.GetInNow };
            }
        }

        /// <summary>What TIGmo answers about a stock it was asked to add.</summary>
        public sealed class Ask
        {
            public string Head;   // what the stock IS: how it reads now
            public string Lead;   // what TIGmo plans, in a sentence
            public Advice Advice;
        }

        public enum Advice { GetInNow, Wait }
    }

    /// <summary>
    /// The trader coaching TIGmo by voice: a note is read for a stock, a price,
    /// and whether it is praise, a correction, or a stock to watch, and is
    /// answered and kept for tonight's study.
    /// </summary>
    public static class TimoCoach
    {
        public const double NearPercent = 1.0;

        public enum Kind { Note, Praise, Correction, Watch }

        /// <summary>What was heard, with a stock, a price, or a request inside it made plain.</summary>
        public sealed class Parsed
        {
            public string Text;
            public string Symbol;
            public Kind Kind;
            public double? Limit;     // the price they are watching for, if they said one
            public bool Pullback;     // buy it WHEN it pulls back, wherever that is
        }

        private static readonly HashSet<string> NotTickers = new HashSet<string>(StringComparer.Ordinal)
        { "I", "A", "OK", "TIMO", "TIGMO", "TI", "VWAP", "RS", "SIM", "PM", "AM",
          "ET", "PT", "PL", "PNL", "HOD", "LOD", "EOD", "THE", "AND", "NOT", "NO",
          "YES", "BUY", "SELL", "GOOD", "BAD", "GREAT", "VERY", "LIVE", "AT", "IN",
          "OUT", "IT", "IS", "TO", "OF", "ON", "SO", "MY", "ME", "US", "EXCELLENT",
          "KEY", "STOP", "LONG", "SHORT", "WATCH", "LIMIT", "ENTRY", "EXIT", "MARKET" };

        /// <summary>
        /// Only a dollar-sign ticker may be lower case; without the sign, a ticker must be written
        /// in capitals.
        /// </summary>
        private static readonly Regex Dollar = new Regex(@"\$([A-Za-z]{1,5})\b", RegexOptions.Compiled);
        private static readonly Regex Caps = new Regex(@"\b([A-Z]{1,5})\b", RegexOptions.Compiled);
        /// <summary>
        /// An amount after one of these words is preferred over any other number; e.g. "buy at
        /// 12.5" gives 12.5.
        /// </summary>
        private static readonly Regex AtPrice = new Regex(@"(?:limit|at|@|around|near|buy)\s*\$?\s*(\d+(?:\.\d+)?)(?!\d|\.\d|\s*shares?\b)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A whole number without a dollar sign is not read as a price, so that "3 shares" is not
        /// mistaken for one.
        /// </summary>
        private static readonly Regex AnyPrice = new Regex(@"\$\s*(\d+(?:\.\d+)?)|\b(\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex WatchWords = new Regex(@"\b(watch|look for|looking for|limit|buy (?:it |the )?(?:at|near|around)|bid)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex PraiseWords = new Regex(@"\b(good|great|excellent|nice|perfect|well done|love|best|right call|good call)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex CorrectionWords = new Regex(@"\b(bad|poor|wrong|mistake|shouldn't|should not|should have|too early|too late|don't|do not|never|stop doing|amateur)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex PullbackWords = new Regex(@"\b(pull ?back|dip|discount)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        public static Parsed Parse(string note, string symbol = null, Func<string, bool> known = null)
        {
            var text = (note ?? "").Trim();
            // A symbol passed in wins over any ticker found in the text, but only when it is one
            // to five letters.
            var p = new Parsed { Text = text, Symbol = Ticker(symbol) ?? FindTicker(text, known) };
            p.Pullback = PullbackWords.IsMatch(text);
            p.Limit = Price(text);
            // Watch needs a watch word, a symbol, and either a price or a pullback; a note that
            // has these and a correction word still reads as Watch, and Correction outranks
            // Praise.
            if (WatchWords.IsMatch(text) && p.Symbol != null && (p.Limit != null || p.Pullback)) p.Kind = Kind.Watch;
            else if (CorrectionWords.IsMatch(text)) p.Kind = Kind.Correction;
            else if (PraiseWords.IsMatch(text)) p.Kind = Kind.Praise;
            else p.Kind = Kind.Note;
            // A price is kept only on a Watch, so Limit is always null on every other kind.
            if (p.Kind != Kind.Watch) p.Limit = null;
            return p;
        }

        private static string Ticker(string s)
        {
            var t = (s ?? "").Trim().TrimStart('$').ToUpperInvariant();
            // One to five letters only; digits, dots or an empty string give null.
            return t.Length >= 1 && t.Length <= 5 && t.All(char.IsLetter) ? t : null;
        }

        private static string FindTicker(string text, Func<string, bool> known)
        {
            var m = Dollar.Match(text);
            // A dollar-sign ticker wins over any capitalised word and skips both the NotTickers
            // list and the known check.
            if (m.Success) return m.Groups[1].Value.ToUpperInvariant();
            var all = Caps.Matches(text).Cast<Match>().Select(x => x.Groups[1].Value)
                          .Where(t => !NotTickers.Contains(t)).ToList();
            // With a known check, the first capitalised word that passes it wins; with none, the
            // first word not in NotTickers wins.
            return known != null ? all.FirstOrDefault(known) : all.FirstOrDefault();
        }

        private static double? Price(string text)
        {
            var m = AtPrice.Match(text);
            string raw = m.Success ? m.Groups[1].Value : null;
            if (raw == null)
            {
                var any = AnyPrice.Match(text);
                // Group 1 is the dollar form and group 2 the bare decimal; only one can match.
                if (any.Success) raw = any.Groups[1].Success ? any.Groups[1].Value : any.Groups[2].Value;
            }
            double v;
            // Zero or negative prices read as none.
            return raw != null && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0
                ? (double?)v : null;
        }
        /// <summary>
        /// Prices under a dollar get four decimals; e.g. 0.1234 prints $0.1234 and 12.5 prints
        /// $12.50.
        /// </summary>
        private static string P(double v) => "$" + v.ToString(v < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);

        /// <summary>Near a trader's watch level: at or below it, or at most one
        /// percent above it.</summary>
        public static bool NearLimit(double last, double limit)
        {
            // There is no lower bound, so any price below the level counts as near; e.g. a $20.00
            // limit allows up to $20.20.
            return last > 0 && limit > 0 && last <= limit * 1.01;
        }

        /// <summary>The spoken line for a heard Note, Praise, Correction, or Watch.</summary>
        public static string Reply(Parsed p, string coach, bool live)
        {
            var who = string.IsNullOrWhiteSpace(coach) ? "" : ", " + coach.Trim();
            var sym = p == null || p.Symbol == null ? "" : " on " + p.Symbol;
            // A null note replies as a plain Note, and the name check above keeps p from being
            // read while it is null.
            switch (p?.Kind ?? Kind.Note)
            {
                case Kind.Watch:
                    return "Got it" + who + " - I'm watching " + p.Symbol +
                           (p.Pullback ? " for a pullback" : "") +
                           (p.Limit != null
                                ? (live ? " and I'll buy it when it comes down to about " + P(p.Limit.Value)
                                        : " and I'll bid for it near " + P(p.Limit.Value) + " on the turn")
                                : " and I'll buy the turn") + ".";
                case Kind.Praise:
                    return "Thanks" + who + " - noted" + sym + ". That's the kind of trade I want more of.";
                case Kind.Correction:
                    return "Got it" + who + " - noted" + sym + ". It goes into tonight's study.";
                default:
                    return "Noted" + who + sym + " - it's in tonight's study.";
            }
        }

        /// <summary>The call a coach's watch produced, spoken with who made it and why.</summary>
        public static string BuyLine(string symbol, string coach, double? limit, double last, bool atTheBid)
        {
            var who = string.IsNullOrWhiteSpace(coach) ? "My coach's call" : coach.Trim() + "'s call";
            var why = limit != null
                ? "it came down to " + P(last) + ", right at the " + P(limit.Value) + " level, and it's turning up"
                : "the pullback just turned up";
            return who + " on " + symbol + ": " + why + (atTheBid ? " - I'm bidding for it." : " - I'm buying it.");
        }

        /// <summary>A coach-only read of the day's notes, for the study.</summary>
        public static TimoStudy.Finding Finding(IEnumerable<Record> notes)
        {
            // Notes with a blank text are dropped before counting, so the counts and the spoken
            // total agree.
            var all = (notes ?? Enumerable.Empty<Record>()).Where(r => r != null && !string.IsNullOrWhiteSpace(r.note)).ToList();
            if (all.Count == 0) return null;
            // Kinds are compared as the enum names stored in the record, and case counts.
            var praise = all.Count(r => r.kind == Kind.Praise.ToString());
            var fix = all.Count(r => r.kind == Kind.Correction.ToString());
            var watch = all.Count(r => r.kind == Kind.Watch.ToString());
            string Line(Record r)
            {
                return (string.IsNullOrEmpty(r.symbol) ? "" : r.symbol + ": ") + r.note.Trim() +
                       (string.IsNullOrEmpty(r.coach) ? "" : " (" + r.coach + ")");
            }
            var parts = new List<string>();
            if (praise > 0) parts.Add(praise + " to do more of");
            if (fix > 0) parts.Add(fix + " to fix");
            if (watch > 0) parts.Add(watch + " " + (1 == watch ? "stock" : "stocks") + " to watch");
            return new TimoStudy.Finding
            {
                Kind = "coaching",
                Title = "What my coaches taught me today",
                Text = string.Join(" · ", all.Select(Line)),
                Spoken = "My coaches gave me " + all.Count + (1 == all.Count ? " note" : " notes") + " today" +
                         (parts.Count > 0 ? ": " + string.Join(", ", parts) : "") +
                         ". I'll check each one against other days before it changes how I trade.",
                Trades = all.Where(r => !string.IsNullOrEmpty(r.symbol)).Select(r => r.symbol)
                                     .Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                Dollars = 0
            };
        }

        // One coaching note as recorded: who said it, about which stock, and what
        // the chart and the position showed at the time.
        public sealed class Record
        {
            public string day, coach, symbol, note, at, kind, account;
            public double? limit, last, vwap, high, low, meter5, meter15, meterDay,
                          heldShares, heldEntry;
            public string decision, action, lesson, rule, branch;
        }
    }
}
