/*
 * Answers chat questions about one session's own day, using only the facts the caller hands in.
 * TopicOf runs a fixed, ordered chain of regular-expression tests and picks one Topic. Answer then
 * sends that Topic to a single builder, which turns trades, holdings or rules into a chat Text and
 * usually a shorter Spoken line. Rules.From copies live settings into plain numbers before any of
 * this runs. A second path handles model output: LooksLikeConfig flags replies that read like a
 * scan or window setup, Instead puts a day summary in their place, and Context writes the same
 * facts out as text for the model, reusing the Holdings and ExitRules builders so chat and model
 * see identical wording.
 */
namespace EvvoTia.BrokeragePlusV2
{
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// TIGmo's answers to own-day questions, built only from what this session
/// already knows: today's trades (TimoTradeView), the live holdings, and the
/// session's own exit rules. Kept in its own file so the Timo tab's chat can
/// ask it without the window knowing what a rule is.
///
/// Nothing here looks at a screen, a scan, an alert window or another
/// session's state. Facts come in, a line comes out, and anything that can't
/// be answered that way returns null - or Instead, TIGmo's way of saying what
/// it does know.
/// </summary>
public static class TimoAnswers
{
    /// <summary>What a question is about.</summary>
    public enum Topic
    {
        /// <summary>
        /// TopicOf returns this for blank input or when no pattern matches, and Answer turns it
        /// into a null reply so the caller chooses what to say.
        /// </summary>
        None,
        Best,
        Worst,
        Holding,
        ExitRules,
        HowDid,
        WhySymbol,
        VersusPeople,
        WhatTrading,
        WhyDown,
        HowMany,
        ReadyNow
    }

    /// <summary>The session's exit rules, as plain numbers.</summary>
    public sealed class Rules
    {
        /// <summary>
        /// Null when the settings' custom stop filter code is blank or whitespace; otherwise
        /// ExitRules describes a per-stock stop and only falls back to StopPercent as the default.
        /// </summary>
        public string         StopColumn;
        /// <summary>
        /// Read as a percent figure by Pct, so 2 prints as "2%"; zero or less means ExitRules
        /// mentions no percent stop.
        /// </summary>
        public double         StopPercent;
        public double         MaxLossPerTrade;
        public bool           Trail;
        public bool           TrailFromStop;
        public double         TrailArmMultiple;
        public double         TrailBehindMultiple;
        public double         TrailArmPercent;
        public double         TrailBehindPercent;
        public bool           LetGo;
        public int            StallMinutes;
        public double         ComebackPercent;
        public int            TimeDecayMinutes;
        public double         TimeDecayGainPercent;
        public double         DailyLossStop;
        public bool           Hedge;
        public double         CloseAskMinutes;
        public double         CloseOutMinutes;
        public bool           Swing;
        /// <summary>
        /// Each pair is (gain percent that triggers, percent of the position sold), kept in
        /// settings order 1 to 3, with only steps whose gain and size are both above zero.
        /// </summary>
        public List<KeyValuePair<double, double>> ProfitSteps = new List<KeyValuePair<double, double>>();
        /// <summary>
        /// From never assigns this, so the default symbol is the one the hedge sentence in
        /// ExitRules names.
        /// </summary>
        public string          HedgeSymbol = "QQQ";

        /// <summary>From the live settings, so the chat and the model read
        /// the exact rules the session is driving by.</summary>
        public static Rules From(MoneyMachineSettingsClass s, double closeAskMinutes, double closeOutMinutes)
        {
            // The close timings are set before the null check, so a null settings object still
            // yields Rules with those two values and every other field at its default (null, zero,
            // false, empty list).
            Rules r = new Rules { CloseAskMinutes = closeAskMinutes, CloseOutMinutes = closeOutMinutes };
            if (s == null) return r;
            // Blank codes become null so that ExitRules needs only a null test to choose between a
            // per-stock stop and a flat percent.
            r.StopColumn       = string.IsNullOrWhiteSpace(s.CustomStopFilterCode)
                               ? (string)null : s.CustomStopFilterCode;
            r.StopPercent      = (double)s.ForcedPriceDropBufferPercent;
            r.MaxLossPerTrade  = (double)s.MaxLossPerTradeDollars;
            // Example: gains 3, 6, 0 with sizes 50, 25, 25 give two steps, (3, 50) and (6, 25);
            // the third is dropped because its gain is zero.
            foreach (KeyValuePair<decimal, decimal> step in new[]
            {
                new KeyValuePair<decimal, decimal>(s.ProfitTakeGainPercent1, s.ProfitTakeSizePercent1),
                new KeyValuePair<decimal, decimal>(s.ProfitTakeGainPercent2, s.ProfitTakeSizePercent2),
                new KeyValuePair<decimal, decimal>(s.ProfitTakeGainPercent3, s.ProfitTakeSizePercent3)
            })
                if (step.Key > 0m && step.Value > 0m)
                    r.ProfitSteps.Add(new KeyValuePair<double, double>((double)step.Key, (double)step.Value));
            r.Trail            = s.UseTrailingStop;
            r.TrailFromStop    = s.TrailingStopFromStop;
            r.TrailArmMultiple = (double)s.TrailingStopActivationMultiple;
            r.TrailBehindMultiple = (double)s.TrailingStopTrailMultiple;
            r.TrailArmPercent  = (double)s.TrailingStopPriceIncreaseActivationPercent;
            r.TrailBehindPercent = (double)s.TrailingStopInitialPercent;
            r.LetGo            = s.TimoOpportunityCost;
            r.StallMinutes     = s.TimoStallMinutes;
            // With pacing on, the comeback percent is forced to zero, and ExitRules then leaves
            // the come-back clause out of the let-go sentence.
            r.ComebackPercent  = s.TimoPacing ? 0.0 : (double)s.TimoComebackPercent;
            r.TimeDecayMinutes = s.TimeDecayExitAfterMinutes;
            r.TimeDecayGainPercent = (double)s.TimeDecayExitRequiredGainPercent;
            r.DailyLossStop    = (double)s.DailyLossHardStopDollars;
            r.Hedge            = s.TimoHedge;
            return r;
        }
    }

    /// <summary>A name the session would trade now, or one it is still
    /// watching for a setup.</summary>
    public sealed class ReadyName
    {
        public string Symbol;
        public bool Short;
        /// <summary>
        /// True means the name is still waiting for a setup; ReadyNow lists these apart from names
        /// that are ready now.
        /// </summary>
        public bool Watching;
    }

    /// <summary>What this session can honestly say about itself, captured on
    /// the UI thread before the work moves off it.</summary>
    public sealed class Facts
    {
        public bool                    Live;
        /// <summary>
        /// The trading day these facts describe; When compares it with Today, so a different date
        /// makes replies say "on" plus that weekday instead of "today".
        /// </summary>
        public DateTime                Day = DateTime.Today;
        /// <summary>
        /// Answer and Instead drop null entries before building any reply; each trade's Symbol also
        /// feeds the ticker match in TopicOf.
        /// </summary>
        public List<TimoTradeView.Trade> Trades = new List<TimoTradeView.Trade>();
        public List<Holding>           Holdings = new List<Holding>();
        public Rules                   Rules;
        /// <summary>The strategy the session is running, for "what are you
        /// trading" - null when not known.</summary>
        public MmEntryMode?            Mode;
        /// <summary>
        /// ReadyNow takes up to five entries with Watching false and up to three with Watching
        /// true, in list order, skipping nulls.
        /// </summary>
        public List<ReadyName>         Ready = new List<ReadyName>();
        /// <summary>Play-by-play lines from the session's call ledger.</summary>
        public List<KeyValuePair<DateTime, string>> Calls = new List<KeyValuePair<DateTime, string>>();
        /// <summary>
        /// Defaults to the machine's current date; set it together with Day when describing an
        /// earlier session, since When only compares their dates.
        /// </summary>
        public DateTime                Today = DateTime.Today;
        /// <summary>TIGmo's one-line read of how it's doing - winners, losers,
        /// what it's adjusting - for "how did we do" and "how will you improve".</summary>
        public string                  Stance;
    }

    /// <summary>
    /// Holdings lists only entries with positive Shares, so Short carries the side rather than the
    /// share count; a Stop that is null or not above zero prints as "no stop on file".
    /// </summary>
    public sealed class Holding
    {
        public string Symbol;
        public double Shares;
        public bool   Short;
        public double Profit;
        public double? Stop;
    }

    /// <summary>
    /// Spoken and ShowSymbol may be null: some replies have no voice line, and only answers about a
    /// particular name set a symbol.
    /// </summary>
    public sealed class Reply
    {
        public Topic  Topic;
        /// <summary>The full answer, for the chat.</summary>
        public string Text;
        /// <summary>What the voice should say - usually briefer.</summary>
        public string Spoken;
        /// <summary>A symbol to lead with when there is one - the window can
        /// show it on the graph.</summary>
        public string ShowSymbol;
    }

    /// <summary>
    /// Shared by every fixed pattern here, since all of them are static and run against every
    /// incoming question.
    /// </summary>
    private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Compiled;

    /// <summary>
    /// Only consulted in TopicOf together with a symbol named in the question, so "why" alone never
    /// picks WhySymbol.
    /// </summary>
    private static readonly Regex WhyWords = new Regex(@"\b(?:why|how come|what made (?:you|us|timo|tigmo))\b", I);
    /// <summary>
    /// The whole alternation sits inside one pair of word boundaries; "exits?\b.*\brules?" lets a
    /// phrase such as "exits and rules" match with words in between.
    /// </summary>
    private static readonly Regex ExitWords = new Regex(
        @"\b(?:exit (?:rules?|strategy|plan)|exits?\b.*\brules?|"
        + @"rules? (?:for|to) (?:exit|get(?:ting)? out|sell)|"
        + @"how (?:do|does|will|would) (?:you|we|timo|it) (?:get out|exit|sell|close)|"
        + @"when (?:do|does|will|would) (?:you|we|timo|it) (?:get out|exit|sell|close)|"
        + @"stop ?loss(?:es)?|what (?:are|is) (?:the |your |our )?stops?|"
        + @"do (?:we|you) have (?:any )?(?:exit|stops?|rules)|profit (?:steps?|targets?|taking)|"
        + @"trailing stop)\b", I);
    /// <summary>
    /// Besides picking Holding, this also vetoes WhatTrading in TopicOf, so "which stocks are we
    /// holding" is answered from holdings rather than the mode line.
    /// </summary>
    private static readonly Regex HoldWords = new Regex(
        @"\b(?:still (?:in|holding|own)|are we (?:in|holding)|"
        + @"(?:what|which)(?: stocks?| names?)? (?:are|do) (?:we|you) (?:hold(?:ing)?|own|in)|"
        + @"holding (?:anything|any)|open positions?|any positions?|positions? (?:open|left)|"
        + @"in the car|what(?:'s| is) open|anything open|carry(?:ing)? overnight|overnight)\b", I);
    /// <summary>
    /// The bare "best" alternative means any use of that word reaches Best, unless an earlier test
    /// in TopicOf matched first.
    /// </summary>
    private static readonly Regex BestWords = new Regex(
        @"\b(?:(?:biggest|best|top|largest) (?:gainers?|winners?|wins?|gains?|trades?|stocks?|names?|ones?|performers?|plays?)|"
        + @"made the most|most (?:money|profit)|play of the day|best\b)", I);
    /// <summary>
    /// Tested before BestWords in TopicOf, so a question asking for both the best and the worst
    /// gets the Worst answer.
    /// </summary>
    private static readonly Regex WorstWords = new Regex(
        @"\b(?:(?:biggest|largest|worst) (?:losers?|loss(?:es)?|drops?)|"
        + @"worst (?:trades?|stocks?|names?|ones?|performers?|plays?)|"
        + @"lost the most|toughest|worst\b)", I);
    /// <summary>
    /// Matches in either word order: a comparison word before a people word, or a people word
    /// before a difference word; the ".*" lets any text sit between them.
    /// </summary>
    private static readonly Regex VersusPeopleWords = new Regex(
        @"\b(?:different(?:ly)?|unlike|vs\.?|versus|compared?|better than)\b.*"
        + @"\b(?:people|persons?|humans?|traders?|someone|somebody)\b|"
        + @"\b(?:people|persons?|humans?|traders?)\b.*\b(?:different(?:ly)?|unlike)\b", I);
    /// <summary>
    /// The first branch needs what or which, then a stock noun, then a trading verb, in that order;
    /// the second catches the short "what are you trading".
    /// </summary>
    private static readonly Regex WhatTradingWords = new Regex(
        @"\b(?:what|which)\b.*\b(?:stocks?|names?|tickers?|symbols?)\b.*"
        + @"\b(?:trad(?:e|es|ing)|play(?:ing)?|watch(?:ing)?|look(?:ing)? at|pick(?:ing)?)\b|"
        + @"\bwhat (?:are|do) (?:you|we) trad(?:e|ing)\b", I);
    /// <summary>
    /// Checked in TopicOf before any symbol-dependent test, so naming a ticker in "what's next"
    /// still gives ReadyNow.
    /// </summary>
    private static readonly Regex ReadyWords = new Regex(
        @"\bready to (?:trade|buy|short|go)\b|"
        + @"\bwhat (?:would|will|are) you (?:going to )?(?:trading|(?:trade|buy|short)(?:ing)?) (?:next|now|right now)\b|"
        + @"\bwhat(?:'s| is) (?:next|on deck)\b|\bnext (?:trades?|buys?|shorts?)\b|"
        + @"\bwhat are you (?:looking at|watching) (?:right )?now\b", I);
    /// <summary>
    /// HowDidWords also contains "how many trades", but HowMany is tested earlier, so counting
    /// questions never reach HowDid.
    /// </summary>
    private static readonly Regex HowManyWords = new Regex(
        @"\bhow many\b.*\b(?:trades?|stocks?|names?|positions?)\b", I);
    private static readonly Regex WhyDownWords = new Regex(
        @"\bwhy\b.*\b(?:down|red|losing|lost|negative|behind)\b", I);
    /// <summary>
    /// The broadest pattern ("profit", "winners", "score" and so on), and therefore tested last,
    /// after every narrower topic has had its turn.
    /// </summary>
    private static readonly Regex HowDidWords = new Regex(
        @"\b(?:how (?:did|are|were|is) (?:we|you|timo|tigmo|it|the day|today)(?: do(?:ing)?| go(?:ing)?)?|"
        + @"p ?/ ?l|p ?& ?l|pnl|profit|how much (?:did |have )?(?:we |you )?(?:make|made|lose|lost|up|down)|"
        + @"how many (?:trades|names|stocks|winners|losers)|winners?|losers?|score|results?|are we (?:up|down))\b", I);

    /// <summary>Which topic a question asks about, and the symbol from
    /// today's trades that it names, if any.</summary>
    public static Topic TopicOf(string question, IEnumerable<string> symbols, out string symbol)
    {
        // The out value is cleared first so it is null on every return path, including the
        // empty-question one.
        symbol = null;
        string q = (question ?? "").Trim();
        if (q.Length == 0) return Topic.None;

        // A ticker from today's own trades is found first; naming one keeps
        // the broader questions from claiming it.
        symbol = Named(q, symbols);

        // Order matters, because the first test that matches wins. Example: "why is SOXL down"
        // with SOXL traded today sets symbol, which skips WhyDown; ReadyNow, WhatTrading and
        // HowMany do not match; WhyWords then gives WhySymbol.
        if (VersusPeopleWords.IsMatch(q) && symbol == null) return Topic.VersusPeople;
        if (WhyDownWords.IsMatch(q) && symbol == null) return Topic.WhyDown;
        // No symbol condition here, so a ticker in a ready-now question does not redirect it.
        if (ReadyWords.IsMatch(q)) return Topic.ReadyNow;
        if (WhatTradingWords.IsMatch(q) && symbol == null && !HoldWords.IsMatch(q))
            return Topic.WhatTrading;
        if (HowManyWords.IsMatch(q)) return Topic.HowMany;
        // A named symbol plus a why-phrase goes to WhySymbol before the exit, holding, worst and
        // best tests can claim the question.
        if (symbol != null && WhyWords.IsMatch(q)) return Topic.WhySymbol;
        if (ExitWords.IsMatch(q)) return Topic.ExitRules;
        if (HoldWords.IsMatch(q)) return Topic.Holding;
        if (WorstWords.IsMatch(q)) return Topic.Worst;
        if (BestWords.IsMatch(q)) return Topic.Best;
        // A named symbol with no other cue still picks WhySymbol before HowDid, so "how did SOXL
        // do" answers about that trade, not the whole day.
        if (symbol != null) return Topic.WhySymbol;
        if (HowDidWords.IsMatch(q)) return Topic.HowDid;
        return Topic.None;
    }

    /// <summary>The symbol named in the question, from what today actually
    /// did - longest first, so "SO" never leads the way "SOXL" does.</summary>
    private static string Named(string q, IEnumerable<string> symbols)
    {
        // Nulls and empties are skipped and longer symbols are tried first; the first match wins,
        // so "SOXL" is found before "SO" can match.
        foreach (string s in (symbols ?? Enumerable.Empty<string>())
                 .Where(x => !string.IsNullOrEmpty(x)).OrderByDescending(x => x.Length))
        {
            // Symbols of one or two letters match only in exact case, so ordinary words such as
            // "so" or "it" in lower case are not taken as tickers.
            RegexOptions io = s.Length <= 2 ? RegexOptions.None : RegexOptions.IgnoreCase;
            // The lookbehind rejects a word character, dot or dollar before the optional "$", and
            // the lookahead rejects a trailing word character; "$SOXL" and "SOXL?" match, "ASOXL"
            // and "SOXLS" do not.
            if (Regex.IsMatch(q, @"(?<![\w.$])\$?" + Regex.Escape(s) + @"(?![\w])", io)) return s;
        }
        return null;
    }

    // ------------------------------------------------------------------ //
    // Answering
    // ------------------------------------------------------------------ //

    public static Reply Answer(string question, Facts f)
    {
        // A null Facts becomes an empty one, with no trades and Day equal to Today, so every
        // builder reads "today".
        f = f ?? new Facts();
        // Nulls are removed once here so each builder can use trade fields directly; the same list
        // supplies TopicOf's symbols, so WhySymbol only finds names that were traded.
        List<TimoTradeView.Trade> trades = (f.Trades ?? new List<TimoTradeView.Trade>()).Where(t => t != null).ToList();
        string symbol;
        Topic t = TopicOf(question, trades.Select(x => x.Symbol), out symbol);
        switch (t)
        {
            case Topic.Best:  return BestOrWorst(trades, f, true);
            case Topic.Worst: return BestOrWorst(trades, f, false);
            case Topic.Holding:   return Holdings(f);
            case Topic.ExitRules: return ExitRules(f);
            case Topic.HowDid:    return HowDid(trades, f);
            case Topic.WhySymbol: return WhyFor(trades, f, symbol);
            case Topic.VersusPeople: return new Reply { Topic = Topic.VersusPeople,
                Text = VersusPeopleAnswer, Spoken = VersusPeopleAnswer };
            case Topic.WhatTrading: return WhatTrading(f);
            case Topic.WhyDown: return WhyDown(trades, f);
            case Topic.HowMany: return HowMany(trades, f);
            case Topic.ReadyNow: return ReadyNow(trades, f);
            // Topic.None lands here, and the caller receives null rather than a reply.
            default: return null;
        }
    }

    /// <summary>TIGmo's answer when asked how it's different from people.</summary>
    public const string VersusPeopleAnswer =
        "I use my own AI to learn from my mistakes without getting emotional - "
        + "this allows me to constantly adapt every single day.";

    /// <summary>
    /// Only the dates are compared, so times of day on Day or Today never change "today" into a
    /// weekday.
    /// </summary>
    private static string When(Facts f) =>
        f.Day.Date == f.Today.Date ? "today" : "on " + f.Day.ToString("dddd", CultureInfo.InvariantCulture);

    private static Reply BestOrWorst(List<TimoTradeView.Trade> trades, Facts f, bool best)
    {
        Topic kind = best ? Topic.Best : Topic.Worst;
        // This empty-day reply carries no Spoken line.
        if (trades.Count == 0)
            return new Reply { Topic = kind,
                Text = "No trades " + When(f) + " yet - nothing to rank. Once TIGmo trades, ask me again." };
        // Ranked by what the trades themselves say, so the order and the sign
        // can never disagree.
        TimoTradeView.Trade top = best
            ? trades.OrderByDescending(x => x.Profit).First()
            : trades.OrderBy(x => x.Profit).First();
        // Time text supplied by TimoTradeView; an empty string means it is left out of the
        // summary.
        string times = TimoTradeView.Times(top);
        string summary;
        // A profit below 1 does not count as a win, and above -1 not as a loss. Example: if the
        // best trade made 0.40, the reply is "Nothing made money" naming it as the closest; a
        // worst of -0.50 gives "No losers".
        if (best && top.Profit < 1)
            summary = "Nothing made money " + When(f) + ". The closest was " + top.Symbol + " at "
                      + TimoCalls.Money(top.Profit, true) + ".";
        else if (!best && top.Profit > -1)
            summary = "No losers " + When(f) + "! The smallest result was " + top.Symbol + " at "
                      + TimoCalls.Money(top.Profit, true) + ".";
        else
            summary = top.Symbol + " was " + When(f) + (best ? "'s biggest winner, " : "'s biggest loser, ")
                      + (best ? "up " : "down ") + TimoCalls.Money(Math.Abs(top.Profit), false)
                      + (top.Open ? " so far - still open" : "") + ".";
        // Added only when there is time text, so no stray period is appended.
        if (times.Length > 0) summary += " " + times + ".";
        string why = TimoTradeView.Why(f.Calls, top.Symbol);
        if (why != null) summary += " " + why;
        // The spoken sign test is at zero, unlike the thresholds of 1 above, so a 0.40 "best" is
        // spoken as "up".
        return new Reply { Topic = kind, Text = summary, ShowSymbol = top.Symbol,
            Spoken = top.Symbol + ", " + (top.Profit >= 0 ? "up " : "down ")
                     + TimoCalls.Money(Math.Abs(top.Profit), false)
                     + ". It's on the graph - say 'back' for the whole day." };
    }

    private static Reply Holdings(Facts f)
    {
        // Holdings with no shares or a negative count are dropped, and the rest are listed from
        // the biggest profit down.
        List<Holding> held = (f.Holdings ?? new List<Holding>()).Where(h => h != null && h.Shares > 0)
            .OrderByDescending(h => h.Profit).ToList();
        if (held.Count == 0)
            return new Reply { Topic = Topic.Holding,
                Text = "We're flat - nobody in the car.",
                Spoken = "We're flat - nobody in the car." };
        // Example line: "ABC 200 shares short, " followed by the Money text, then ", stop $12.50"
        // when a positive stop exists.
        string Line(Holding h) =>
            h.Symbol + " " + h.Shares.ToString("N0", CultureInfo.InvariantCulture) + " shares"
            + (h.Short ? " short" : "") + ", " + TimoCalls.Money(h.Profit, true)
            + (h.Stop.HasValue && h.Stop.Value > 0 ? ", stop $" + h.Stop.Value.ToString("0.00", CultureInfo.InvariantCulture) : ", no stop on file");
        // Live picks the "in" wording, otherwise "still holding"; the count sets "name" or
        // "names".
        string lead = (f.Live ? "We're in " : "We're still holding ") + held.Count + (held.Count == 1 ? " name: " : " names: ");
        return new Reply { Topic = Topic.Holding, Text = lead + string.Join("; ", held.Select(Line)) + ".",
            Spoken = (f.Live ? "We're in " : "We're still holding ")
                      + string.Join(", ", held.Select(h => h.Symbol)) + "." };
    }

    /// <summary>
    /// "0.##" drops zero decimals and keeps at most two, so 3 gives "3%", 2.5 gives "2.5%" and
    /// 1.234 gives "1.23%".
    /// </summary>
    private static string Pct(double p) =>
        p.ToString("0.##", CultureInfo.InvariantCulture) + "%";
    /// <summary>
    /// Exactly 1 reads "1 time"; anything else, 1.5 for example, reads "1.5 times".
    /// </summary>
    private static string Times(double x) =>
        x.ToString("0.##", CultureInfo.InvariantCulture) + (x == 1 ? " time" : " times");

    private static Reply ExitRules(Facts f)
    {
        Rules r = f.Rules;
        // Without rules there is only this short text and no Spoken line.
        if (r == null)
            return new Reply { Topic = Topic.ExitRules,
                Text = "I don't have the session's settings to read the rules from "
                       + "right now - start TIGmo and ask me again." };
        List<string> parts = new List<string>();
        // Three cases: a per-stock stop (percent as fallback), a flat percent stop, or null when
        // neither is set.
        string stop = r.StopColumn != null
            ? "Every trade gets its own stop, set from how much that stock moves"
              + (r.StopPercent > 0 ? " (" + Pct(r.StopPercent) + " below the entry if the stock has no number)" : "")
            : r.StopPercent > 0 ? "Every trade has a stop " + Pct(r.StopPercent) + " below the entry" : null;
        // The max-loss clause joins the stop sentence when there is one, stands alone when there
        // isn't, and the no-stop line appears only when both are missing.
        if (stop != null)
            parts.Add(stop + (r.MaxLossPerTrade > 0
                ? ", and no trade may lose more than " + TimoCalls.Money(r.MaxLossPerTrade, false)
                  + " - it buys fewer shares so the stop never risks more."
                : "."));
        else if (r.MaxLossPerTrade > 0)
            parts.Add("No trade may lose more than " + TimoCalls.Money(r.MaxLossPerTrade, false) + ".");
        else
            parts.Add("There's no protective stop set in this session.");

        // Steps are listed in stored order, for example "sells 50% at +3%, sells 25% at +6%".
        if (r.ProfitSteps.Count > 0)
            parts.Add("It takes profit in " + r.ProfitSteps.Count + (r.ProfitSteps.Count == 1 ? " step: " : " steps: ")
                      + string.Join(", ", r.ProfitSteps.Select(s =>
                          "sells " + Pct(s.Value) + " at +" + Pct(s.Key)))
                      + ". After the first one the stop moves to breakeven, so "
                      + "the rest can't lose.");
        if (r.Trail)
        {
            // The multiple-based wording is used when trailing from the stop with an arm multiple
            // above zero; otherwise a percent trail, otherwise a plain mention.
            if (r.TrailFromStop && r.TrailArmMultiple > 0)
                parts.Add("The rest rides a trailing stop: once it's up " + Times(r.TrailArmMultiple)
                          + " what it risks, the stop follows " + Times(r.TrailBehindMultiple)
                          + " the stop distance behind the price.");
            else if (r.TrailBehindPercent > 0)
                parts.Add("The rest rides a trailing stop " + Pct(r.TrailBehindPercent) + " behind the price"
                          + (r.TrailArmPercent > 0 ? ", once it's up " + Pct(r.TrailArmPercent) : "") + ".");
            else parts.Add("The rest rides a trailing stop.");
        }
        // Needs both LetGo and a positive stall time; the come-back clause appears only when
        // ComebackPercent is above zero, which From prevents whenever pacing is on.
        if (r.LetGo && r.StallMinutes > 0)
            parts.Add("If a stock goes " + r.StallMinutes + " minutes without a new high, TIGmo "
                      + "lets it go and puts the money where the action is"
                      + (r.ComebackPercent > 0
                         ? " - it can come back if it breaks out " + Pct(r.ComebackPercent)
                           + " above where it stalled." : "."));
        // Example: 30 minutes with 0.5 gives "A trade that hasn't gained 0.5% after 30 minutes is
        // sold"; a gain of zero reads "anything".
        if (r.TimeDecayMinutes > 0)
            parts.Add("A trade that hasn't gained " + (r.TimeDecayGainPercent > 0 ? Pct(r.TimeDecayGainPercent) : "anything")
                      + " after " + r.TimeDecayMinutes + " minutes is sold.");
        // Swing is checked first and replaces the close-ask sentence when set; the minute values
        // print with "0", so 15.0 reads "15".
        if (r.Swing)
            parts.Add("Swing mode: no new trades from 3:30, when TIGmo asks what to keep - with no "
                      + "answer it keeps the winners overnight and sells the rest by 3:55. There "
                      + "is no stop on them while TIGmo is off - it puts its own stop back the "
                      + "moment it starts the next day.");
        else if (r.CloseAskMinutes > 0)
            parts.Add(r.CloseAskMinutes.ToString("0", CultureInfo.InvariantCulture)
                      + " minutes before the close: no new trades, and TIGmo asks - exit and close, "
                      + "keep the winners for a swing, or take half off the table"
                      + (r.CloseOutMinutes > 0
                         ? "; " + r.CloseOutMinutes.ToString("0", CultureInfo.InvariantCulture)
                           + " minutes before, everything not kept is sold at the market." : "."));
        // Names HedgeSymbol, which keeps its default unless the caller sets it.
        if (r.Hedge)
            parts.Add("Both sides: when the market turns down, it shorts " + r.HedgeSymbol
                      + " to cover the longs, and buys it back when the market comes back.");
        // Printed as the final bullet whenever a positive daily loss stop is set.
        if (r.DailyLossStop > 0)
            parts.Add("And if the day is down " + TimoCalls.Money(r.DailyLossStop, false)
                      + ", it stops trading for the day.");

        // Text is the lead followed by one "•" bullet per collected part, one per line.
        string lead = f.Live
            ? "Yes - here's how this session gets out:"
            : "Yes - here's how TIGmo gets out (the rules it drives with):";
        // Spoken is fixed and does not follow which rules are actually on; the chat Text carries
        // the real details.
        return new Reply { Topic = Topic.ExitRules,
            Text = lead + "\n• " + string.Join("\n• ", parts),
            Spoken = "Yes, we have exit rules: a stop on every trade, profit in steps, "
                     + "a trailing stop, and we let go of anything that stops making new "
                     + "highs. The details are in the chat." };
    }

    private static Reply WhatTrading(Facts f)
    {
        // A null Mode is treated as Black; any mode other than Black or Blue gets the third line.
        MmEntryMode mode = f.Mode ?? MmEntryMode.Black;
        string line = mode == MmEntryMode.Black
            ? "I'm in Black Diamond Mode, where I'm trading the big movers today."
            : mode == MmEntryMode.Blue
                ? "I'm in Blue Square Mode, where I'm trading the strong, steady movers today - up 4 to 15 percent, $5 and up."
                : "I'm in Green Circle Mode, where I'm trading the big-cap names that are moving today.";
        return new Reply { Topic = Topic.WhatTrading, Text = line, Spoken = line };
    }

    /// <summary>Why the day is down: the biggest losers and what TIGmo is
    /// changing. A day that isn't down says so instead.</summary>
    private static Reply WhyDown(List<TimoTradeView.Trade> trades, Facts f)
    {
        // With no trades the answer says "even" rather than explaining a loss.
        if (trades.Count == 0)
            return new Reply { Topic = Topic.WhyDown,
                Text = "We haven't traded " + When(f) + " yet, so we're not down - we're even.",
                Spoken = "No trades yet - we're even." };
        double total = trades.Sum(t => t.Profit);
        // A total above -1 is not called down: 1 or more reads "up", anything between reads "about
        // even".
        if (total > -1)
        {
            string line = total >= 1 ? "We're actually up " + TimoCalls.Money(total, false) + " " + When(f) + "."
                                     : "We're about even " + When(f) + ".";
            return new Reply { Topic = Topic.WhyDown, Text = line, Spoken = line };
        }
        // Losers are trades at -1 or below, worst first. Example: -40, -25, -10, -3 and +20 give a
        // total of -58, name the top three at 75 together, and count one winner.
        List<TimoTradeView.Trade> losers = trades.Where(t => t.Profit <= -1).OrderBy(t => t.Profit).ToList();
        double bleeding = losers.Take(3).Sum(t => t.Profit);
        string names = string.Join(", ", losers.Take(3).Select(t =>
            t.Symbol + " " + TimoCalls.Money(t.Profit, true) + (t.Open ? " (still open)" : "")));
        int winners = trades.Count(t => t.Profit >= 1);
        string answer = "We're down " + TimoCalls.Money(-total, false) + " " + When(f) + ". "
                        + "Most of it is " + names
                        + (losers.Count > 3 ? "" : "")
                        + " - " + TimoCalls.Money(-bleeding, false) + " together"
                        + (winners > 0 ? ", while " + winners + (winners == 1 ? " winner has" : " winners have") + " given some back" : "")
                        + ". Those moves turned on us after I got in. Every one had a stop, "
                        + "so no single trade hurt much - and I'm adjusting as I go: after 7:30 "
                        + "I take the other side, and I only buy real pullbacks.";
        // The voice line names at most the two worst losers, joined with "and".
        string spoken = "We're down " + TimoCalls.Money(-total, false) + ", mostly "
                        + string.Join(" and ", losers.Take(2).Select(t => t.Symbol))
                        + ". I'm adjusting as I go.";
        // Leads the graph with the worst loser, or null when no single trade is at -1 or below.
        return new Reply { Topic = Topic.WhyDown, Text = answer, Spoken = spoken,
                           ShowSymbol = losers.FirstOrDefault()?.Symbol };
    }

    private static Reply HowMany(List<TimoTradeView.Trade> trades, Facts f)
    {
        if (trades.Count == 0)
            return new Reply { Topic = Topic.HowMany, Text = "No trades " + When(f) + " yet.", Spoken = "No trades yet." };
        // Open trades are counted apart; closed trades between -1 and 1 count as neither winners
        // nor losers, so the rates use only decided closes.
        int open = trades.Count(t => t.Open);
        int closedWithGain = trades.Count(t => t.Open == false && t.Profit >= 1);
        int closedWithLoss = trades.Count(t => t.Open == false && t.Profit <= -1);
        double total = trades.Sum(t => t.Profit);
        int closed = closedWithGain + closedWithLoss;
        // Example: 3 closed winners and 1 closed loser give "That's 75% winners and 25% losers.";
        // with no decided closes the sentence is left out.
        string rate = closed > 0 ? " That's " + Pct(closedWithGain, closed) + "% winners and "
                                 + Pct(closedWithLoss, closed) + "% losers." : "";
        string line = "We've traded " + trades.Count + (trades.Count == 1 ? " stock " : " stocks ")
                      + When(f) + ": " + closedWithGain + (closedWithGain == 1 ? " winner" : " winners") + ", "
                      + closedWithLoss + (closedWithLoss == 1 ? " loser" : " losers")
                      + (open > 0 ? ", " + open + " still open" : "") + "." + rate + " "
                      + (total >= 1 ? "We're up " + TimoCalls.Money(total, false) + "." : total <= -1 ? "We're down " + TimoCalls.Money(-total, false) + "." : "We're about even.")
                      + " I'll use this to learn for tomorrow - trading every day makes me get better and better.";
        return new Reply { Topic = Topic.HowMany, Text = line, Spoken = line };
    }

    /// <summary>
    /// Math.Round's default rounds halves to even, so 1 of 8 (12.5) shows as "12"; a zero whole
    /// gives "0" instead of dividing by zero.
    /// </summary>
    private static string Pct(int part, int whole) =>
        whole <= 0 ? "0" : Math.Round(100.0 * part / whole).ToString("0", CultureInfo.InvariantCulture);

    private static Reply ReadyNow(List<TimoTradeView.Trade> trades, Facts f)
    {
        // No screens: only the session's own ready list and today's closed trades.
        List<ReadyName> buys = (f.Ready ?? new List<ReadyName>()).Where(r => r != null && !r.Watching).Take(5).ToList();
        List<ReadyName> watch = (f.Ready ?? new List<ReadyName>()).Where(r => r != null && r.Watching).Take(3).ToList();
        // Each name is shown with its side; an empty ready list gives the "nothing passed" line.
        string pick = buys.Count > 0
            ? "Ready now: " + string.Join(", ", buys.Select(r => r.Symbol + " " + (r.Short ? "short" : "long"))) + "."
            : "Nothing has passed every rule this second.";
        if (watch.Count > 0)
            pick += " Watching for a setup: " + string.Join(", ", watch.Select(r => r.Symbol + " " + (r.Short ? "short" : "long"))) + ".";
        // Only closed trades feed the win count, which again uses the ±1 thresholds.
        List<TimoTradeView.Trade> closed = trades.Where(t => t.Open == false).ToList();
        int wins = closed.Count(t => t.Profit >= 1), losses = closed.Count(t => t.Profit <= -1);
        if (wins + losses > 0) pick += " Today: " + wins + " of " + (wins + losses)
                                      + " winners (" + Pct(wins, wins + losses) + "%).";
        // The caller's stance line, if any, is appended as given.
        string stance = f.Stance;
        if (!string.IsNullOrEmpty(stance)) pick += " " + stance;
        pick += " I keep learning from every trade.";
        return new Reply { Topic = Topic.ReadyNow, Text = pick, Spoken = pick,
                           ShowSymbol = buys.FirstOrDefault()?.Symbol };
    }

    private static Reply HowDid(List<TimoTradeView.Trade> trades, Facts f)
    {
        if (trades.Count == 0)
            return new Reply { Topic = Topic.HowDid, Text = "No trades " + When(f) + " yet - we're even.", Spoken = "No trades yet - we're even." };
        // Unlike HowMany, open trades count toward wins and losses here by their current profit.
        double total = trades.Sum(t => t.Profit);
        int wins = trades.Count(t => t.Profit >= 1), losses = trades.Count(t => t.Profit <= -1);
        int open = trades.Count(t => t.Open);
        // With one trade, best and worst are the same trade; each is printed only once it crosses
        // its threshold of 1 or -1.
        TimoTradeView.Trade best = trades.OrderByDescending(t => t.Profit).First();
        TimoTradeView.Trade worst = trades.OrderBy(t => t.Profit).First();
        string verdict = total >= 1 ? "up " + TimoCalls.Money(total, false)
                         : total <= -1 ? "down " + TimoCalls.Money(-total, false) : "about even";
        // A same-day Facts reads "We're ... today"; an earlier day reads "We finished ... on" plus
        // the weekday.
        string line = (f.Day.Date == f.Today.Date
                          ? "We're " + verdict + " today"
                          : "We finished " + verdict + " " + When(f))
                      + " on " + trades.Count + (trades.Count == 1 ? " name" : " names") + ": "
                      + wins + (wins == 1 ? " winner" : " winners") + ", "
                      + losses + (losses == 1 ? " loser" : " losers")
                      + (open > 0 ? ", " + open + " still open" : "") + ".";
        if (best.Profit >= 1) line += " Best: " + best.Symbol + " " + TimoCalls.Money(best.Profit, true) + ".";
        if (worst.Profit <= -1) line += " Toughest: " + worst.Symbol + " " + TimoCalls.Money(worst.Profit, true) + ".";
        return new Reply { Topic = Topic.HowDid, Text = line, Spoken = line };
    }

    /// <summary>Why TIGmo got in OR out of a stock that shows up today:
    /// the trade's own numbers, plus every play-by-play line about it.</summary>
    private static Reply WhyFor(List<TimoTradeView.Trade> trades, Facts f, string symbol)
    {
        // Symbol comparison ignores case and takes the first trade with that symbol; if none is
        // found, Answer returns null.
        TimoTradeView.Trade t = trades.FirstOrDefault(x => string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        if (t == null) return null;

        // The reason behind a play, when the call ledger has it.
        string why = TimoTradeView.Why(f.Calls, t.Symbol);

        // Every entry or exit call from the play-by-play that names the symbol.
        List<string> about = (f.Calls ?? new List<KeyValuePair<DateTime, string>>())
            .Where(c => c.Value != null && Regex.IsMatch(c.Value, @"(?<![\w.])" + Regex.Escape(t.Symbol) + @"(?![\w])", RegexOptions.IgnoreCase))
            .Where(c => c.Value.StartsWith("Going in on ") || c.Value.StartsWith("Let go of ")
                        || c.Value.StartsWith("Stopped out") || c.Value.StartsWith("Out of ")
                        || c.Value.Contains(" came back"))
            .Select(c => c.Key.ToString("h:mm tt", CultureInfo.InvariantCulture) + " - " + c.Value)
            .ToList();

        // Open trades read "is ... so far", closed ones "finished".
        string verdict = t.Symbol + (t.Open ? " is " : " finished ") + TimoCalls.Money(t.Profit, true)
                         + (t.Open ? " so far." : ".");
        string text = verdict + (why != null ? " " + why : " I don't have its plays from the play-by-play.");
        // The extra lines are calls that name the symbol as a whole word (ignoring case) and start
        // with an entry, let-go, stop-out or exit phrase, or contain " came back"; they are
        // formatted "h:mm AM/PM - text", and the first six in ledger order are added.
        if (about.Count > 0) text += "\n" + string.Join("\n", about.Take(6));

        // An entry call gets the reason the name was picked.
        if (about.Any(c => c.Contains("Going in on "))) text += "\nWhy in: it was near the top of TIGmo's momentum list when a seat opened.";
        // The voice line skips the call list and the "Why in" line, keeping just the verdict and
        // the ledger reason.
        return new Reply { Topic = Topic.WhySymbol, Text = text,
            Spoken = verdict + (why != null ? " " + why : ""),
            ShowSymbol = t.Symbol };
    }

    // ------------------------------------------------------------------ //
    // TIGmo never ships a config instead of an answer
    // ------------------------------------------------------------------ //

    private static readonly Regex ConfigLike = new Regex(
        // Lines the model uses to describe the thing it sent back in place
        // of an answer: config strings, scan links, and "I've created a
        // window" phrasing.
        @"(?:\bconfig(?:uration)?\s*=|[?&](?:O|form|Sort|MinPrice|MaxPrice)=|"
        + @"https?://\S*(?:config|toplist|alerts?)\S*|"
        + @"\bI(?:'ve| have) (?:created|set up|built|made) (?:a|an|the|you)|"
        + @"\b(?:open|opening|created?) (?:a |an |the )?(?:new )?(?:top ?list|alert) window|"
        + @"\[(?:window|config)\]|\btop list (?:window|config)|"
        + @"\bhere(?:'s| is) (?:a|the|your) (?:scan|top list|window|config))", I);

    /// <summary>
    /// Null or empty answers return false; text such as "Here's the scan" or a link with "toplist"
    /// in it returns true.
    /// </summary>
    public static bool LooksLikeConfig(string answer) =>
        !string.IsNullOrEmpty(answer) && ConfigLike.IsMatch(answer);

    /// <summary>What TIGmo says instead of a config it refused to ship: what
    /// today actually did, and the only questions it answers.</summary>
    public static string Instead(Facts f)
    {
        // Accepts a null Facts: trades default to an empty list and the day summary comes from
        // HowDid, so its thresholds and wording match the chat answer.
        Reply r = HowDid(((f == null ? null : f.Trades) ?? new List<TimoTradeView.Trade>())
                         .Where(t => t != null).ToList(), f ?? new Facts());
        return "I only talk about TIGmo's own trades. " + r.Text
               + " Ask me: the biggest winner or loser, what we're still in, the exit "
               + "rules, or why I bought or sold a stock.";
    }

    // ------------------------------------------------------------------ //
    // What the model is allowed to say about the day
    // ------------------------------------------------------------------ //

    /// <summary>Standing instruction for the model: answers are about TIGmo's
    /// own trades, not the wider market.</summary>
    public const string StayOnTrades =
        "Answer ONLY about TIGmo's own trades, positions, P/L and rules shown below. "
        + "Never build, suggest, link or configure a scan, alert window, top list or "
        + "strategy, and never talk about the wider market's gainers or losers as if "
        + "they were ours. If the facts below don't answer it, say what TIGmo does know "
        + "instead.";

    /// <summary>The trades and rules as plain text, ready to lay in front of
    /// the model's answer.</summary>
    public static string Context(Facts f)
    {
        // A null Facts yields an empty string, so the caller can always prepend the result.
        if (f == null) return "";
        StringBuilder b = new StringBuilder();
        // A parked session's header uses When in upper case, for example "TRADES ON MONDAY"; a
        // live one always says today.
        b.AppendLine((f.Live ? "TODAY'S TRADES (live)" : "TRADES " + When(f).ToUpperInvariant() + " (TIGmo is parked)")
                     + " - one line per name, P/L for the day:");
        // One line per trade: symbol, signed P/L, an open flag, and time text when TimoTradeView
        // has some.
        foreach (TimoTradeView.Trade t in f.Trades ?? new List<TimoTradeView.Trade>())
            b.AppendLine(t.Symbol + " " + TimoCalls.Money(t.Profit, true)
                         + (t.Open ? " (open)" : "")
                         + (TimoTradeView.Times(t).Length > 0 ? ", " + TimoTradeView.Times(t) : ""));
        b.AppendLine();
        // Both sections reuse the chat builders' Text, so the model sees the same holdings and
        // rules wording, including the "no settings" sentence when Rules is null.
        b.AppendLine("STILL HELD: " + Holdings(f).Text);
        b.AppendLine();
        b.AppendLine("EXIT RULES: " + ExitRules(f).Text);
        return b.ToString();
    }
}
}
