/*
 * Splits each position's day figure into a realized part and a still-held part, sums both across
 * positions, and renders the totals beside the broker's own day gain as one status line or an
 * end-of-day sentence. For builds the Result first, and Line and EndOfDayLine only format it,
 * recomputing each row's split the same way For does so per-row and total figures agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // A second opinion on Timo's own scoreboard, run at the end of the day.
    //
    // Two columns per position:
    //
    //   closed - what was realized today; a flat position counts wholly as closed.
    //   open   - the rest of today's figure, still held and marked to its last price.
    //
    // The open column is compared with the broker's day's gain on holdings.
    public static class TimoDayReconcile
    {
        /// <summary>
        /// Half a cent: differences smaller than this in either direction count as matching, and
        /// negatives this small print with a plus sign.
        /// </summary>
        public const double Cent = 0.005;

        public sealed class Row
        {
            public string Symbol;
            public double Shares;
            public double AvgCost;
            public double Last;
            public double Today;
            public double? Realized;
            public double? BrokerOpen;
        }

        public sealed class Result
        {
            public double Closed;
            public double Open;
            public double Day;
            public double? BrokerOpen;
            public double? BrokerTotal;
            /// <summary>
            /// Positive when our open figure is above the broker's; null whenever the broker gave
            /// no open figure.
            /// </summary>
            public double? OpenDiff { get { return BrokerOpen.HasValue ? Open - BrokerOpen.Value : (double?)null; } }
            public List<Row> Rows = new List<Row>();
        }

        public static Result For(IEnumerable<Row> rows, double? brokerOpen, double? brokerTotal)
        {
            var r = new Result { BrokerOpen = brokerOpen, BrokerTotal = brokerTotal };
            // Rows that are null or have no symbol are skipped entirely and left out of both the
            // sums and Rows.
            foreach (var x in rows ?? Enumerable.Empty<Row>())
            {
                if (x == null || string.IsNullOrEmpty(x.Symbol)) continue;
                // For example, 100 shares with Today 50 and Realized 20 gives closed 20, open 30,
                // while the same row at 0 shares gives closed 50, open 0; a held row with no
                // Realized counts as wholly open.
                var closed = x.Shares == 0 ? x.Today : (x.Realized ?? 0.0);
                r.Closed += closed;
                r.Open += x.Today - closed;
                r.Day += x.Today;
                r.Rows.Add(x);
            }
            return r;
        }

        static string M(double v)
        {
            // A value such as -0.004 prints as "+$0.00", so a rounding crumb never shows as a
            // loss.
            return (v < -Cent ? "-$" : "+$") + Math.Abs(v).ToString("N2", CultureInfo.InvariantCulture);
        }

        static string P(double v)
        {
            // Keeps at least two decimals and up to four, so 12.5 prints as 12.50 and 12.34567 as
            // 12.3457.
            return v.ToString("0.00##", CultureInfo.InvariantCulture);
        }

        public static string Line(string account, Result r, string broker = "E*TRADE")
        {
            if (r == null) return "";

            // Rows are ordered by symbol ignoring case so the detail text reads the same
            // regardless of input order.
            var details = string.Join("; ", r.Rows.OrderBy(x => x.Symbol, StringComparer.OrdinalIgnoreCase).Select(x =>
            {
                var closed = x.Shares == 0 ? x.Today : (x.Realized ?? 0.0);
                return x.Symbol + " " + x.Shares.ToString("0", CultureInfo.InvariantCulture)
                    + " @" + P(x.AvgCost) + " last " + P(x.Last)
                    + " closed " + M(closed) + " open " + M(x.Today - closed)
                    + (x.BrokerOpen.HasValue ? " (" + broker + " " + M(x.BrokerOpen.Value) + ")" : "");
            }));

            var diff = r.OpenDiff;
            return account + ": ours closed " + M(r.Closed)
                + " open " + M(r.Open) + " day " + M(r.Day) + " | "
                + broker + " day's gain on holdings " + (r.BrokerOpen.HasValue ? M(r.BrokerOpen.Value) : "n/a")
                + ", total unrealized " + (r.BrokerTotal.HasValue ? M(r.BrokerTotal.Value) : "n/a")
                + (diff == null ? "" : " | open " + (Math.Abs(diff.Value) < Cent ? "matches" : "differs by " + M(diff.Value)))
                + " | " + details;
        }

        public static string EndOfDayLine(Result r, string broker = "E*TRADE")
        {
            if (r == null) return "";

            var opening = "End of day: closed " + M(r.Closed) + " (from " + broker + "'s fills), open " + M(r.Open) + ", day " + M(r.Day) + ".";
            var diff = r.OpenDiff;
            if (diff == null) return opening + " " + broker + " gave no open figure to check against.";
            if (Math.Abs(diff.Value) < Cent) return opening + " Open matched " + broker + " to the cent.";
            // Lists only held rows that carry a broker figure and differ by at least Cent; flat
            // rows are left out because their open part is zero by construction.
            var off = string.Join(", ", r.Rows
                .Where(x => x.BrokerOpen.HasValue && x.Shares != 0)
                .Select(x => new { x.Symbol, d = x.Today - (x.Realized ?? 0.0) - x.BrokerOpen.Value })
                .Where(x => Math.Abs(x.d) >= Cent)
                .Select(x => x.Symbol + " " + M(x.d)));
            return opening + " Open differs from " + broker + " by " + M(diff.Value) + ": " + off + ".";
        }
    }
}
