using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Calls for the board when a watched name crosses its next level - how far what we
    /// got out of has fallen since, and how far a name we're not in has moved since first seen.</summary>
    public sealed class TimoColor
    {
        /// <summary>"You ain't losing" - how far a name has fallen since we got OUT of it</summary>
        public static readonly double[] SinceExitLines = { 10, 25, 50, 100 };        // dollars
        /// <summary>How far a NOT IN name has moved since it was first seen, in percent</summary>
        public static readonly double[] BenchMoveLines = { 2, 4, 8 };                // percent

        /// <summary>The last level called for each name, per category, so a name only speaks
        /// when it crosses the next line</summary>
        private readonly Dictionary<string, int> _sidelineLevel =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The first usable price for each NOT IN name is its baseline, kept until the name shows
        /// up IN.
        /// </summary>
        private readonly Dictionary<string, double> _benchFirstPrice =
            new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> _benchLevel =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Goes through the board's rows and returns what's worth saying: OUT and NOT IN
        /// rows are leveled, and a name that's IN again forgets its baselines.</summary>
        public List<string> Watch(IEnumerable<TimoMatrix.Row> rows)
        {
            List<string> calls = new List<string>();
            // A null row list is treated as empty, and rows without a symbol are skipped.
            foreach (TimoMatrix.Row row in rows ?? new TimoMatrix.Row[0])
            {
                if (row == null || row.Symbol == null)
                    continue;
                // Any lane other than OUT or NOT IN drops all three baselines, so a later exit or
                // bench starts from level zero.
                if (TimoMatrix.Lane.Out == row.Lane)
                    Sideline(row, calls);
                else if (TimoMatrix.Lane.NotIn == row.Lane)
                    Bench(row, calls);
                else
                { _sidelineLevel.Remove(row.Symbol); _benchFirstPrice.Remove(row.Symbol); _benchLevel.Remove(row.Symbol); }
            }
            return calls;
        }

        // "You ain't losing" - what we got OUT of keeps falling.

        private void Sideline(TimoMatrix.Row row, List<string> calls)
        {
            // Levels count the dollar lines reached: 30 dollars either way is level 2, and under
            // 10 is level 0.
            int now = Level(Math.Abs(row.SinceExit), SinceExitLines);
            _sidelineLevel.TryGetValue(row.Symbol, out int was);
            int signed = row.SinceExit >= 0 ? now : -now;
            // Same sign at the same or a lower level stays quiet, and so does a move back under
            // the first line (the stored level stays). A change of sign at any level speaks again.
            if (now == 0 || signed == was || (Math.Sign(signed) == Math.Sign(was) && Math.Abs(signed) < Math.Abs(was)))
                return;
            // This is stored before the sign check below, so a rise past a line is remembered and
            // a later fall counts as a fresh crossing.
            _sidelineLevel[row.Symbol] = signed;
            string saved = TimoCalls.Money(Math.Abs(row.SinceExit), false);
            if (row.SinceExit > 0)
                return;
            // Only a negative SinceExit gets here. The first line gets the "good call" wording,
            // and higher lines say it's still sliding.
            calls.Add(now == 1
                ? "Good call on " + row.Symbol + " - it kept falling after we got out. Our exit saved us " + saved + "."
                : "And " + row.Symbol + " is still sliding - our exit has saved us " + saved + " so far.");
        }

        // NOT IN names - the first price seen is the baseline; only the level reached is kept.

        private void Bench(TimoMatrix.Row row, List<string> calls)
        {
            // A zero or negative price is never taken as a baseline, so the division below never
            // divides by zero.
            if (row.Last <= 0)
                return;
            if (!_benchFirstPrice.TryGetValue(row.Symbol, out double first))
            { _benchFirstPrice[row.Symbol] = row.Last; return; }
            // A baseline of 10.00 and a last of 10.50 is 5%, which is level 2 on the 2/4/8 lines.
            double movedPct = (row.Last - first) / first * 100.0;
            int now = Level(Math.Abs(movedPct), BenchMoveLines);
            _benchLevel.TryGetValue(row.Symbol, out int was);
            int signed = movedPct >= 0 ? now : -now;
            if (now == 0 || (Math.Abs(signed) <= Math.Abs(was) && Math.Sign(signed) == Math.Sign(was)))
                return;
            _benchLevel[row.Symbol] = signed;
        }

        /// <summary>
        /// Each line met raises the level to its index plus one, so with rising lines this is how
        /// many were reached.
        /// </summary>
        private static int Level(double value, double[] lines)
        {
            int level = 0;
            for (int i = 0; i < lines.Length; i++)
                if (value >= lines[i])
                    level = i + 1;
            return level;
        }

        private static string Lower(string status)
        {
            if (string.IsNullOrEmpty(status))
                return "";
            // the part after a separator that comes early in the status
            int i = status.IndexOf(" · ", StringComparison.Ordinal);
            return i >= 0 && i < 12 ? status.Substring(i + 3) : status;
        }
    }
}
