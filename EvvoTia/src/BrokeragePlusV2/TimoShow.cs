using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo's built-in end-of-day show - pure, no GUI.
    ///
    /// Builds a short script of host and analyst lines from the day's facts:
    ///   - an opener (the configured lines, or a greeting naming the person),
    ///   - the day's verdict and final profit or loss,
    ///   - why the day went that way (biggest winner / biggest loser, or the lesson),
    ///   - a few highlighted calls from the call log, each with a one-line reaction,
    ///   - the day's turning point or comeback from the profit-and-loss tape, and
    ///   - a sign-off.
    /// Everything here reads the call log, the live names and the tape; nothing
    /// spoken by the show changes the trading decisions.
    /// </summary>
    public static class TimoShow
    {
        /// <summary>
        /// Matches a copilot call's opening "&lt;who&gt; just initiated &lt;symbol&gt; - "; group 2
        /// is the symbol, which the rewrite in Script keeps while replacing the person.
        /// </summary>
        static readonly Regex Copilot =
            new Regex("^(\\S+) just initiated (\\S+) - ", RegexOptions.Compiled);

        static readonly Regex Breakeven =
            new Regex("^(\\S+) stop moved to breakeven", RegexOptions.Compiled);

        /// <summary>
        /// Analyst one-liners by call kind. React hands them out in order and never repeats one, so
        /// a kind yields at most as many reactions as it has entries here.
        /// </summary>
        static readonly Dictionary<string, string[]> Reactions = new Dictionary<string, string[]>
        {
            {
                "opener", new[]
                {
                    "First play from scrimmage - and TIGmo doesn't wait around. Market order, it's in."
                }
            },
            {
                "buy", new[]
                {
                    "Another one in. Notice it never jumps in all at once - it works in.",
                    "Patient, then decisive. It waited for a seat to open, then took it.",
                    "That's the momentum list doing its job - strongest name, right now."
                }
            },
            {
                "cash", new[]
                {
                    "That's textbook. Take some off into strength, the stop goes to breakeven, and the rest is a free roll.",
                    "Pay yourself! First step banked - now it's playing with house money.",
                    "You love to see it. It doesn't get greedy - it takes profit in steps."
                }
            },
            {
                "breakeven",
                new[] { "And now this one can't lose. That's how you play with house money.", "Stop to breakeven - the risk is off the table." }
            },
            {
                "stop", new[]
                {
                    "Small loss. That's the stop doing its job - you live to run another play.",
                    "It didn't work, and TIGmo didn't argue with it. Out, small, next.",
                    "No hero ball. The stop is the stop."
                }
            },
            {
                "trail", new[]
                {
                    "Out on the trail - it gave the winner room to run, then locked it in when it turned.",
                    "The trail did the selling. It let it run, then took it home."
                }
            },
            {
                "letgo", new[]
                {
                    "Dead money gives up its seat. That's opportunity cost - the money goes where the action is.",
                    "It wasn't going anywhere, so TIGmo didn't either. On to something moving.",
                    "Commission's free, so why sit in a stock that's asleep?"
                }
            },
            {
                "back", new[]
                {
                    "And it only came back because it broke out above where it stalled. Not chasing a wiggle.",
                    "Back in - and only on a real breakout. Discipline."
                }
            },
            {
                "copilot",
                new[]
                {
                    "Man and machine! The trader made the call, and TIGmo took over the risk.",
                    "That's the copilot - you pick the stock, TIGmo drives the risk."
                }
            }
        };

        /// <summary>Builds the show's script from the day's facts: opener, verdict, the
        /// day in a line, the highlighted calls with their reactions, the tape's turning
        /// point or comeback, and the sign-off. Copilot calls are re-worded to name the
        /// person (or "You").</summary>
        public static List<Line> Script(Facts f)
        {
            var lines = new List<Line>();
            if (f == null) return lines;

            // Rewrites the caller's Facts.Calls in place, so after Script the list names the
            // person (or "You") rather than whoever the log named. Null call texts stay null.
            if (f.Calls != null)
                f.Calls = f.Calls
                    .Select(c => new KeyValuePair<DateTime, string>(c.Key,
                        c.Value == null ? null :
                        Copilot.Replace(c.Value,
                            m => (string.IsNullOrEmpty(f.Person) ? "You" : f.Person)
                                + " just initiated " + m.Groups[2].Value + " - ")))
                    .ToList();

            var names = f.Names ?? new List<TimoRecap.Name>();
            var total = names.Sum(n => n.Today);
            var tape = f.Tape ?? new List<CalrarelTape.Sample>();
            // An empty names list sums to 0, which would read as an even day even when the tape
            // moved.
            if (tape.Count > 0 && names.Count == 0)
                total = tape[tape.Count - 1].Total;   // no names on the report: the tape's last total is the day's result

            var opener = f.Opener ?? new List<string>();
            if (opener.Count > 0)
                foreach (var o in opener) lines.Add(new Line(Who.Host, o));
            else
                lines.Add(new Line(Who.Host, "Hey"
                    + (string.IsNullOrEmpty(f.Person) ? "" : " " + f.Person)
                    + "! Welcome to TIGmo Tonight."));

            // the day's verdict in the shop's words (TimoProgress.Verdict)
            var verdict = TimoProgress.Verdict(total, f.SizePerTrade);
            // Anything strictly between -1 and 1 counts as even, so 0.60 reads "about even" rather
            // than "up $1".
            lines.Add(new Line(Who.Host,
                (f.FullDay ? "Today with TIGmo was " : "Today's TIGmo session was ")
                + Quote(verdict) + " - "
                + (total >= 1
                    ? "we finished up " + TimoCalls.Money(total, false)
                    : total <= -1
                        ? "we finished down " + TimoCalls.Money(-total, false)
                        : "we finished about even")
                + "."));

            var why = Why(names, total, f.Lessons);
            // DateTime.MaxValue marks a line as tied to no play; the turning-point and sign-off
            // lines use it too.
            if (why != null) lines.Add(new Line(Who.Analyst, why, DateTime.MaxValue));

            // the highlights: the star's cash and buy, the tough name's exit, then one
            // call of each remaining kind - up to MaxPlays in all
            var key = (f.Calls ?? new List<KeyValuePair<DateTime, string>>())
                .OrderBy(c => c.Key).Where(c => Kind(c.Value) != null).ToList();
            if (key.Count > 0)
            {
                // Star and tough need at least a 5 move each way; smaller names are not singled
                // out for highlights.
                var star = names.Where(n => n.Today >= 5)
                    .OrderByDescending(n => n.Today).Select(n => n.Symbol).FirstOrDefault();
                var tough = names.Where(n => n.Today <= -5)
                    .OrderBy(n => n.Today).Select(n => n.Symbol).FirstOrDefault();
                var picks = new List<KeyValuePair<DateTime, string>>();
                // Adds the earliest call in time order that matches and is not already picked,
                // stopping once MaxPlays picks exist. A MaxPlays of zero or less picks nothing.
                Action<Func<KeyValuePair<DateTime, string>, bool>> take = match =>
                {
                    foreach (var c in key.Where(match))
                        if (picks.Count < f.MaxPlays && !picks.Contains(c)) { picks.Add(c); break; }
                };
                // Order sets priority: the star's calls and the tough name's exit claim slots
                // before the one-of-each-kind pass.
                if (star != null)
                {
                    take(c => "cash" == Kind(c.Value) && Mentions(c.Value, star));
                    take(c => "buy" == Kind(c.Value) && Mentions(c.Value, star));
                }
                if (tough != null)
                    take(c => ("stop" == Kind(c.Value) || "letgo" == Kind(c.Value))
                              && Mentions(c.Value, tough));
                // Breakeven and buy are not in this pass, so they only appear through the star or
                // tough rules.
                foreach (var kind in new[] { "copilot", "back", "cash", "trail", "stop" })
                {
                    // Copies the loop variable so each lambda keeps its own kind.
                    var k = kind;
                    take(c => k == Kind(c.Value));
                }

                // When nothing was picked, the intro line still appears but carries no clock.
                lines.Add(new Line(Who.Host, "Here are the highlights.",
                    picks.Count > 0 ? picks.Min(c => c.Key) : (DateTime?)null));

                var used = new Dictionary<string, int>();
                var first = true;
                // Picks were made by priority; they are spoken in time order instead.
                foreach (var c in picks.OrderBy(c => c.Key))
                {
                    lines.Add(new Line(Who.Host, Clock(c.Key) + ": " + c.Value, c.Key));
                    // Only the first highlight, and only if it is a buy, gets the "opener"
                    // reaction; any other first play reacts by its own kind.
                    var r = React(c.Value, first && "buy" == Kind(c.Value), used);
                    if (r != null) lines.Add(new Line(Who.Analyst, r, c.Key));
                    first = false;
                }
            }

            // the night's real turns - the tape's own top and bottom, named
            if (tape.Count >= 2)
            {
                // On ties the earliest sample wins, since a later one only replaces it when
                // strictly higher (or lower for dip).
                var peak = tape.Aggregate((a, c) => c.Total > a.Total ? c : a);
                var dip = tape.Aggregate((a, c) => c.Total < a.Total ? c : a);
                var last = tape[tape.Count - 1];
                // A give-back of 25 or more outranks a comeback; only one of the two is ever said.
                // ReferenceEquals skips the case where the peak is the final sample. Example: peak
                // 180, last 140 gives "gave back $40".
                if (peak.Total - last.Total >= 25 && !ReferenceEquals(peak, last))
                    lines.Add(new Line(Who.Analyst,
                        "The turning point came at " + Clock(peak.At) + ": we were up "
                        + TimoCalls.Money(peak.Total, false) + ", and gave back "
                        + TimoCalls.Money(peak.Total - last.Total, false) + " from there.",
                        DateTime.MaxValue));
                else if (last.Total - dip.Total >= 25 && !ReferenceEquals(dip, last))
                    lines.Add(new Line(Who.Analyst,
                        "What a comeback: down to " + TimoCalls.Money(dip.Total, true) + " at "
                        + Clock(dip.At) + ", and TIGmo fought back " + TimoCalls.Money(last.Total - dip.Total, false) + ".",
                        DateTime.MaxValue));
            }

            lines.Add(new Line(Who.Host, "Tomorrow is a new day"
                + (string.IsNullOrEmpty(f.Person) ? "" : ", " + f.Person)
                + " - let's TIGmo it up!", DateTime.MaxValue));
            return lines;
        }

        /// <summary>The day in a line - omitted when there are no names.</summary>
        static string Why(List<TimoRecap.Name> names, double total, List<string> lessons)
        {
            // Same 5 thresholds as the star and tough picks, so the Why line names the same
            // symbols the highlights favour.
            var win = names.Where(n => n.Today >= 5).OrderByDescending(n => n.Today).FirstOrDefault();
            var lose = names.Where(n => n.Today <= -5).OrderBy(n => n.Today).FirstOrDefault();
            // Names strictly between -1 and 1 count as neither winner nor loser.
            var won = names.Count(n => n.Today >= 1);
            var lost = names.Count(n => n.Today <= -1);
            var mix = names.Count > 0 ? " " + Count(won, "winner") + ", " + Count(lost, "loser") + "." : "";
            var lesson = (lessons ?? new List<string>()).FirstOrDefault();
            if (total >= 1 && win != null)
                return "Why: " + win.Symbol + " carried the day, " + TimoCalls.Money(win.Today, true)
                    + (lose != null ? ", and the stops kept " + lose.Symbol + " to " + TimoCalls.Money(lose.Today, true) : "") + "." + mix;
            // On a losing day a lesson, when present, replaces the winner/loser count.
            if (total <= -1 && lose != null)
                return "Why: " + lose.Symbol + " cost us " + TimoCalls.Money(-lose.Today, false)
                    + (win != null ? ", and " + win.Symbol + "'s " + TimoCalls.Money(win.Today, true) + " couldn't make it all back" : "")
                    + "." + (lesson != null ? " " + lesson : mix);
            // With names but no qualifying winner or loser, or an even total, this fallback is
            // used; with no names there is no Why line.
            return names.Count > 0 ? "Why: lots of small moves, nothing big either way." + mix : null;
        }

        /// <summary>Does the call name the symbol as a whole word?</summary>
        static bool Mentions(string call, string symbol)
        {
            // Word boundaries keep a short symbol from matching inside a longer one, e.g. "AB"
            // inside "ABC".
            return !string.IsNullOrEmpty(symbol)
                && Regex.IsMatch(call ?? "", @"\b" + Regex.Escape(symbol) + @"\b");
        }

        /// <summary>Wraps a word in double quotes.</summary>
        static string Quote(string word)
        {
            return "\"" + word + "\"";
        }

        /// <summary>What a call is for the show: copilot / the shop vocabulary / breakeven.
        /// Any other call is no part of the show.</summary>
        public static string Kind(string call)
        {
            if (string.IsNullOrEmpty(call)) return null;
            // Copilot is tested first, so a copilot call is never classed by TimoCalls.KindOf even
            // if it uses shop wording.
            if (Copilot.IsMatch(call)) return "copilot";
            var k = TimoCalls.KindOf(call);
            if (k != null) return k;
            return Breakeven.IsMatch(call) ? "breakeven" : null;
        }

        /// <summary>The analyst's one-liner for a call - the next unused variant for its kind,
        /// or nothing once that kind's variants are spent (drop-not-repeat).</summary>
        static string React(string call, bool firstPlay, Dictionary<string, int> used)
        {
            var kind = firstPlay ? "opener" : Kind(call);
            string[] variants;
            if (kind == null || !Reactions.TryGetValue(kind, out variants) || variants.Length == 0)
                return null;
            int n;
            used.TryGetValue(kind, out n);
            // The count keeps rising past the variant count, so every later call of a spent kind
            // stays silent.
            used[kind] = n + 1;
            return n < variants.Length ? variants[n] : null;
        }

        /// <summary>The day's score in words: up / down / dead even.</summary>
        static string Score(double total)
        {
            if (total >= 1) return "up " + TimoCalls.Money(total, false);
            if (total <= -1) return "down " + TimoCalls.Money(-total, false);
            return "dead even";
        }

        /// <summary>"1 winner", "3 losers".</summary>
        static string Count(int n, string what)
        {
            return n + " " + what + (n == 1 ? "" : "s");
        }

        /// <summary>The play clock as "h:mm AM/PM".</summary>
        static string Clock(DateTime t)
        {
            // Invariant culture keeps "AM/PM" and the digits the same on any machine locale.
            return t.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        /// <summary>A line spoken by the host or the analyst.</summary>
        public sealed class Line
        {
            public Who Who;
            public string Text;
            public DateTime? At;     // the play clock the line belongs to
            public Line(Who who, string text, DateTime? at = null) { Who = who; Text = text; At = at; }
        }


        public enum Who { Host, Analyst }

        /// <summary>Everything the show is built on - the call log, the live names,
        /// the profit-and-loss tape, the settings and the day's lessons.</summary>
        public sealed class Facts
        {
            public string Person;
            public string Account;
            public bool FullDay;
            public List<KeyValuePair<DateTime, string>> Calls = new List<KeyValuePair<DateTime, string>>();
            public List<TimoRecap.Name> Names = new List<TimoRecap.Name>();
            public List<CalrarelTape.Sample> Tape = new List<CalrarelTape.Sample>();
            public List<string> Lessons = new List<string>();
            public int MaxPlays = 4;
            public List<string> Opener = new List<string>();
            /// <summary>
            /// Passed to TimoProgress.Verdict alongside the total.
            /// </summary>
            public double SizePerTrade = 1000;  // the verdict's scale
        }
    }
}
