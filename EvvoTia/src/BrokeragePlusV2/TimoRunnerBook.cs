/*
 * Keeps a rolling book of past big movers, one per day, each with a fingerprint of named numbers,
 * and tests whether a new candidate's numbers sit inside the book's usual ranges. Add replaces any
 * entry for the same day, keeps Runners sorted by day string and trims the list to the newest
 * KeepDays. Band derives a range per fingerprint code from the stored runners, and Like counts how
 * many of a candidate's codes fall inside their bands. StarterAllowed gates a starter entry on
 * that share, and the remaining static methods turn runners and likeness results into sentences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvvoTia;

namespace EvvoTia.BrokeragePlusV2
{
    public sealed class TimoRunnerBook
    {
        
        /// <summary>
        /// Add keeps one runner per Day, so this caps the book at 60 days by ordinal day order.
        /// </summary>
        public const int KeepDays = 60;
        
        public const int NeedRunners = 3;
        
        /// <summary>
        /// A code with fewer values than this uses its full min-to-max range instead of the 10th to
        /// 90th percentiles.
        /// </summary>
        public const int PercentileFrom = 10;
        
        public const double StarterLikeness = 0.5;
        
        /// <summary>
        /// A code seen in fewer runners than this has no band, and Like skips it.
        /// </summary>
        private const int NeedPerCode = 3;

        public sealed class Runner
        {
            
            public string Day;
            
            public string Symbol;
            
            public double UpFromOpen;
            
            public DateTime? StartAt;
            
            public double? StartPrice;
            
            public bool Liked;
            
            /// <summary>
            /// The key comparer ignores case, so lookups for "rv" and "RV" find the same entry.
            /// </summary>
            public Dictionary<string, double> Fingerprint = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        }
        
        public static readonly string[] FingerprintCodes = new string[]{"Price", "RV", "FCP", "GUP", "Vol5", "RD", "Float"};
        
        // The order the education lists them in: the strongest fingerprint words first.
        private static readonly string[] SayOrder = new string[]{"RV", "FCP", "GUP", "Vol5", "RD", "Float", "Price"};
        
        /// <summary>
        /// Add assigns a new list here instead of sorting in place, so a reference taken before Add
        /// does not see the change.
        /// </summary>
        public List<TimoRunnerBook.Runner> Runners = new List<TimoRunnerBook.Runner>();
        
        /// <summary>
        /// Rejects null runners, blank symbols or days, and empty fingerprints, and drops any null
        /// entries already stored. Trimming keeps the last KeepDays by ordinal Day order, so Day
        /// strings must sort ordinally in date order.
        /// </summary>
        public bool Add(TimoRunnerBook.Runner r)
        {
            if (r == null || string.IsNullOrWhiteSpace(r.Symbol) || string.IsNullOrWhiteSpace(r.Day) || r.Fingerprint == null || r.Fingerprint.Count == 0)
                return false;
            Runners.RemoveAll(x => x == null || string.Equals(x.Day, r.Day, StringComparison.Ordinal));
            Runners.Add(r);
            Runners = Runners.OrderBy(x => x.Day, StringComparer.Ordinal).ToList();
            if (Runners.Count > KeepDays)
                Runners = Runners.Skip(Runners.Count - KeepDays).ToList();
            return true;
        }
        
        /// <summary>
        /// Uses only finite values; the pair's Key is the low end and its Value the high end.
        /// </summary>
        public Nullable<KeyValuePair<double, double>> Band(string code)
        {
            List<double> values = Runners
                .Where(r => r != null && r.Fingerprint != null && r.Fingerprint.ContainsKey(code))
                .Select(r => r.Fingerprint[code])
                .Where(x => !double.IsNaN(x) && !double.IsInfinity(x))
                .OrderBy(x => x)
                .ToList();
            if (values.Count < NeedPerCode)
                return null;
            if (values.Count < PercentileFrom)
                return new KeyValuePair<double, double>(values[0], values[values.Count - 1]);
            return new KeyValuePair<double, double>(Percentile(values, 0.1), Percentile(values, 0.9));
        }
        
        /// <summary>
        /// Interpolates linearly between neighbours. With 10 sorted values, p = 0.1 gives position
        /// 0.9, which is sorted[0] plus 0.9 of the gap to sorted[1]. With p = 0.9, position 8.1
        /// gives sorted[8] plus 0.1 of the gap to sorted[9].
        /// </summary>
        private static double Percentile(List<double> sorted, double p)
        {
            double position = p * (sorted.Count - 1);
            int below = (int)Math.Floor(position);
            int above = (int)Math.Ceiling(position);
            return sorted[below] + (sorted[above] - sorted[below]) * (position - below);
        }

        /// <summary>
        /// Compared counts only codes that had a band, so Share = Inside / Compared; for example, 3
        /// of 5 gives 0.6.
        /// </summary>
        public sealed class Likeness
        {
            
            public int Compared;
            
            public int Inside;
            
            public List<string> Matched = new List<string>();
            
            public List<string> Missed = new List<string>();
            
            public double Share
            {
                get
                {
                    if (Compared <= 0)
                        return 0.0;
                    return (double)Inside / Compared;
                }
            }
        }
        
        /// <summary>
        /// Visits codes in ordinal key order, so Matched and Missed come out in a stable order.
        /// Both band ends are inclusive. Returns null with fewer than NeedRunners runners or when
        /// no code could be compared.
        /// </summary>
        public TimoRunnerBook.Likeness Like(IDictionary<string, double> candidate)
        {
            if (Runners.Count < NeedRunners || candidate == null)
                return null;
            TimoRunnerBook.Likeness likeness = new TimoRunnerBook.Likeness();
            foreach (KeyValuePair<string, double> c in candidate.OrderBy(k => k.Key, StringComparer.Ordinal))
            {
                if (double.IsNaN(c.Value) || double.IsInfinity(c.Value))
                    continue;
                KeyValuePair<double, double>? band = Band(c.Key);
                if (!band.HasValue)
                    continue;
                likeness.Compared++;
                if (c.Value >= band.Value.Key && c.Value <= band.Value.Value)
                {
                    likeness.Inside++;
                    likeness.Matched.Add(c.Key);
                }
                else
                {
                    likeness.Missed.Add(c.Key);
                }
            }
            return likeness.Compared > 0 ? likeness : null;
        }
        
        /// <summary>
        /// A null likeness allows the starter, and 2 of 4 signs matching, a share of 0.5, also
        /// passes.
        /// </summary>
        public static bool StarterAllowed(TimoRunnerBook.Likeness l)
        {
            return l == null || l.Share >= StarterLikeness;
        }
        
        private static string Num(double v, string fmt)
        {
            return v.ToString(fmt, CultureInfo.InvariantCulture);
        }
        
        // One fingerprint number in words.
        public static string Plain(string code, double v)
        {
            // Codes match without regard to case, and a null code falls to the default line. A
            // float of 12,500,000 reads as "12.5 million".
            switch ((code ?? "").ToUpperInvariant())
            {
                case "PRICE":
                    return "a $" + Num(v, v < 1.0 ? "0.0000" : "0.00") + " price";
                case "RV":
                    return "relative volume " + Num(v, "0.0") + "x";
                case "FCP":
                    return (v >= 0.0 ? "up " : "down ") + Num(Math.Abs(v), "0.#") + "% on the day";
                case "GUP":
                    return "a " + Num(v, "0.#") + "% gap";
                case "VOL5":
                    return Num(v, "0.#") + "x its usual 5-minute volume";
                case "RD":
                    return Num(v, "0") + "% of the way up its day's range";
                case "FLOAT":
                    if (v >= 1e6)
                        return "a " + Num(v / 1e6, "0.#") + " million share float";
                    return "a " + Num(v, "N0") + " share float";
                default:
                    return code + " " + Num(v, "0.##");
            }
        }
        
        /// <summary>
        /// Names up to four codes, taken in SayOrder, and StartAt is moved back three hours before
        /// it is printed.
        /// </summary>
        public static string LearnedLine(TimoRunnerBook.Runner r, int number)
        {
            if (r == null)
                return "";
            List<string> said = SayOrder
                .Where(c => r.Fingerprint != null && r.Fingerprint.ContainsKey(c))
                .Take(4)
                .Select(c => Plain(c, r.Fingerprint[c]))
                .ToList();
            string at = r.StartAt.HasValue
                ? " at " + r.StartAt.Value.AddHours(-3.0).ToString("h:mm tt", CultureInfo.InvariantCulture)
                : "";
            // Joins the signs as "a, b and c", with a single sign used as it is.
            string signs = said.Count == 0 ? ""
                : said.Count == 1 ? said[0]
                : string.Join(", ", said.Take(said.Count - 1)) + " and " + said[said.Count - 1];
            return "I studied today's biggest mover, " + r.Symbol + ", up " + Num(r.UpFromOpen, "0.#") + "% from the open. "
                + (signs.Length > 0 ? "When its run started" + at + " it had " + signs + ". " : "")
                + "That's runner #" + number.ToString() + " in my book - I'll look for the next one like it.";
        }
        
        public static string LikeLine(TimoRunnerBook.Likeness l, int runners)
        {
            // Returns an empty line when there is no likeness.
            if (l == null)
                return "";
            return "It looks like the runners I've studied: " + l.Inside.ToString() + " of " + l.Compared.ToString() + " signs match my book of " + runners.ToString() + ".";
        }
        
        /// <summary>
        /// Needs a non-null likeness, since it reads Inside and Compared directly.
        /// </summary>
        public static string UnlikeLine(string symbol, TimoRunnerBook.Likeness l, int runners)
        {
            return symbol + " is breaking out, but it doesn't look like the " + runners.ToString() + " runners in my book ("
                + l.Inside.ToString() + " of " + l.Compared.ToString() + " signs match). Most breakouts fail - I'll wait for the pullback.";
        }
    }
}
