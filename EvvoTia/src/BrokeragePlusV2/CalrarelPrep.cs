using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // The pre-market prep: the overnight plan, read from a file and turned
    // into spoken lines.
    //
    // SAFETY: nothing in this class reaches an order path. Parse, Day and
    // NextTradingDay read and compute, and Script only builds text.
    public sealed class CalrarelPrep
    {
        // Older documents without Lean/Confidence still parse.
        public int Version;
        public string For;       // the trading day the plan is for - yyyy-MM-dd
        public string Made;      // when the plan was written
        public string Headline;

        // long, short, or both. Anything else is read as no lean at all.
        public string Lean;

        // How much the plan means - "early" gets its own warning line.
        public string Confidence;

        public List<string> Lines = new List<string>();
        public List<Name> Names = new List<Name>();
        public List<Rule> IfThen = new List<Rule>();

        public sealed class Name
        {
            public string Symbol;
            public string Side;     // long or short

            // The reason, in plain words.
            public string Why;

            // What would make the pick stand down - spoken with the pick.
            public string Watch;

            public string Group;
        }

        public sealed class Rule
        {
            public string If;
            public string Then;
        }

        // The prep is a file and files get hand-edited, so a document can
        // carry more names than are spoken; the script takes at most four.
        public const int MaxNames = 4;

        // Returns null if the text is not a prep at all - never throws,
        // because this is read from a file anyone could have edited.
        public static CalrarelPrep Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                var p = Newtonsoft.Json.JsonConvert.DeserializeObject<CalrarelPrep>(json);
                if (p == null)
                    return null;
                p.Lines = p.Lines ?? new List<string>();
                // Picks without a Symbol are dropped here, so Script can call ToUpperInvariant on
                // every Symbol it speaks.
                p.Names = (p.Names ?? new List<Name>()).Where(n => n != null && !string.IsNullOrWhiteSpace(n.Symbol)).ToList();
                // A rule needs both halves; Script trims If and Then without a null check.
                p.IfThen = (p.IfThen ?? new List<Rule>()).Where(r => r != null && !string.IsNullOrWhiteSpace(r.If) && !string.IsNullOrWhiteSpace(r.Then)).ToList();
                // A document with only a headline still counts, but one carrying nothing but
                // IfThen rules, Lean or Confidence is read as no prep at all.
                return !string.IsNullOrWhiteSpace(p.Headline) || p.Lines.Count > 0 || p.Names.Count > 0 ? p : null;
            }
            catch (Exception ex)
            {
                // The exception is read and discarded; a malformed or mistyped file simply yields
                // null.
                ex.ToString();
                return null;
            }
        }

        public DateTime? Day
        {
            get
            {
                DateTime d;
                // Exact match only: "2024-3-5" or a time suffix gives null, and Script then says
                // "tomorrow".
                return DateTime.TryParseExact(For ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
            }
        }

        // The next Monday-Friday in the calendar. Market holidays are not
        // taken into account.
        public static DateTime NextTradingDay(DateTime day)
        {
            // Starts from the day after, so a Friday gives the following Monday and a Saturday
            // also gives Monday.
            var d = day.Date.AddDays(1);
            while (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday)
                d = d.AddDays(1);
            return d;
        }

        // The night-before script, in one place, so every window and the
        // speaker read the same lines: the opening with the headline, the
        // early and lean lines, up to six overview lines, the watch list (at
        // most MaxNames picks, each with its Watch condition), up to three
        // if/then rules, and the closing line.
        public static List<TimoShow.Line> Script(CalrarelPrep p, string person)
        {
            var lines = new List<TimoShow.Line>();
            if (p == null)
                return lines;
            // Invariant culture keeps the weekday name in English whatever the machine's locale.
            var day = p.Day.HasValue ? p.Day.Value.ToString("dddd", CultureInfo.InvariantCulture) : "tomorrow";
            lines.Add(new TimoShow.Line(TimoShow.Who.Host,
                "Alright" + (string.IsNullOrEmpty(person) ? "" : " " + person) + " - here's the prep for " + day + ". " + (p.Headline ?? "").Trim()));
            // Compared exactly and case-sensitively: "Early" gets no warning line.
            if ("early" == p.Confidence)
                lines.Add(new TimoShow.Line(TimoShow.Who.Analyst, "Quick word: this is an early read - not many days tested yet, so treat it as a scouting report."));
            // Case-sensitive too; any other value, including null, adds no lean line.
            switch (p.Lean)
            {
                case "short": lines.Add(new TimoShow.Line(TimoShow.Who.Analyst, "The lean tonight is to the short side - weakness has been paying.")); break;
                case "long": lines.Add(new TimoShow.Line(TimoShow.Who.Analyst, "The lean tonight is long - the strength setups are the ones that have been working.")); break;
                case "both": lines.Add(new TimoShow.Line(TimoShow.Who.Analyst, "No lean tonight - we play both sides and let the open tell us.")); break;
            }
            // Blank overview lines are skipped before counting, so up to six non-empty lines are
            // spoken.
            foreach (var l in p.Lines.Where(l => !string.IsNullOrWhiteSpace(l)).Take(6))
                lines.Add(new TimoShow.Line(TimoShow.Who.Host, l.Trim()));
            if (p.Names.Count > 0)
            {
                lines.Add(new TimoShow.Line(TimoShow.Who.Host, "On the watch list:"));
                foreach (var n in p.Names.Take(MaxNames))
                {
                    // Anything but exactly "short", including a missing Side, is spoken as a long.
                    var side = ("short" == n.Side ? "a short" : "a long");
                    // TrimEnd('.') keeps "AAPL as a long - gap up." from ending in two periods.
                    var text = n.Symbol.ToUpperInvariant() + " as " + side + (string.IsNullOrWhiteSpace(n.Why) ? "." : " - " + n.Why.Trim().TrimEnd('.') + ".");
                    if (!string.IsNullOrWhiteSpace(n.Watch))
                        text += " Stand down if it " + n.Watch.Trim().TrimEnd('.') + ".";
                    lines.Add(new TimoShow.Line(TimoShow.Who.Analyst, text));
                }
            }
            // Only the first three valid rules are spoken; the rest stay in the document unread.
            foreach (var r in p.IfThen.Take(3))
                lines.Add(new TimoShow.Line(TimoShow.Who.Host, "If " + r.If.Trim().TrimEnd('.') + ", then " + r.Then.Trim().TrimEnd('.') + "."));
            lines.Add(new TimoShow.Line(TimoShow.Who.Host, "That's the prep. I'll be watching all of it at the open."));
            return lines;
        }
    }
}
