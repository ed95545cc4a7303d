/*
 * Sorts the account's per-symbol day figures into overnight holdings, the person's own earlier
 * trades and Timo's trades, sums each group, and turns the sums into plain sentences. For fills a
 * Split once; Line, AccountLine and MineLine only read it, and the first two end with MineLine's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // What the account did today, and whose hand was on which part of it:
    // positions held overnight, the person's own trades from before Timo started,
    // and Timo's own trades.
    public static class TimoDaySplit
    {
        public sealed class Name
        {
            public string Symbol;
            public double Today;
            public Kind Kind;
            public double Shares;
        }

        public enum Kind
        {
            Overnight,
            PersonToday,
            Tigmo
        }

        public sealed class Split
        {
            public double Account;
            public double Before;
            public double Tigmo;
            public List<Name> Overnight = new List<Name>();
            public List<Name> PersonToday = new List<Name>();
            public List<Name> Mine = new List<Name>();
        }

        public static Split For(IEnumerable<Name> names)
        {
            var s = new Split();
            foreach (var n in names ?? Enumerable.Empty<Name>())
            {
                if (n == null || string.IsNullOrEmpty(n.Symbol)) continue;
                s.Account += n.Today;

                // Any Kind other than Tigmo counts toward Before; any kind that isn't Overnight
                // lands in PersonToday.
                if (Kind.Tigmo == n.Kind)
                {
                    s.Tigmo += n.Today;
                    s.Mine.Add(n);
                    continue;
                }

                s.Before += n.Today;
                (Kind.Overnight == n.Kind ? s.Overnight : s.PersonToday).Add(n);
            }
            return s;
        }

        static string Money(double v)
        { return "$" + Math.Abs(v).ToString("N0", CultureInfo.InvariantCulture); }

        static string UpDown(double v)
        { return v >= 1 ? "up " + Money(v) : (v <= -1 ? "down " + Money(v) : "about even"); }

        public static string Line(Split s)
        {
            if (s == null || (s.Overnight.Count == 0 && s.PersonToday.Count == 0)) return null;

            // Nothing worth naming when the trades before Timo are about even.
            if (Math.Abs(s.Before) < 1) return null;

            // Account minus Before is Timo's own total, so "all" means Timo's part is under a
            // dollar either way.
            var word = Math.Abs(s.Account - s.Before) < 1 ? "all" : "mostly";
            // "Mostly" needs Account and Before on the same side of zero and Timo's part smaller
            // than Before: Account 300 with Before 250 passes, while Account 300 with Before -100
            // returns null.
            if (word == "mostly" && (s.Account * s.Before <= 0 || Math.Abs(s.Account - s.Before) >= Math.Abs(s.Before))) return null;
            var parts = new List<string>();
            if (s.Overnight.Count > 0)
                parts.Add("positions held overnight (" + string.Join(", ", s.Overnight.Select(n => n.Symbol)) + ")"
                    + (s.Overnight.All(n => n.Shares == 0) ? " that you closed" : ""));
            if (s.PersonToday.Count > 0)
                parts.Add("your own trades from before I started (" + string.Join(", ", s.PersonToday.Select(n => n.Symbol)) + ")");

            return "The account is " + UpDown(s.Account) + " today, " + word + " on " + string.Join(" and ", parts) + "."
                + " " + MineLine(s);
        }

        // The whole account, then the person's own part, then Timo's.
        public static string AccountLine(Split s)
        {
            if (s == null) return null;
            // Earlier trades are listed ahead of overnight holdings.
            var yours = s.PersonToday.Concat(s.Overnight).ToList();
            return "The account is " + UpDown(s.Account) + " today."
                + (yours.Count > 0 ? " Your own trades (" + string.Join(", ", yours.Select(n => n.Symbol)) + ") " + UpDown(s.Before) + "." : "")
                + " " + MineLine(s);
        }

        // Only the trades Timo itself made.
        public static string MineLine(Split s)
        {
            if (s == null) return null;

            // Only names still holding shares are listed, as long or short by sign; when all are
            // flat the count of trades is shown instead, e.g. flat AAPL plus -10 MSFT reads "short
            // MSFT".
            var each = s.Mine.Count == 0
                ? "no trades of mine yet - I'm watching for the first one."
                : string.Join(", ", (s.Mine.Where(n => 0 != n.Shares).Select(n => (n.Shares < 0 ? "short " : "long ") + n.Symbol))
                    .DefaultIfEmpty((s.Mine.Count.ToString() + (1 == s.Mine.Count ? " trade" : " trades"))))
                    + ", " + (Math.Abs(s.Tigmo) < 1 ? "about flat" : UpDown(s.Tigmo)) + ".";

            return "Since I took over: " + each;
        }
    }
}
