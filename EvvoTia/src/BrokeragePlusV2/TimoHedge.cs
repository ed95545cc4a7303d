using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo's market-tide hedge - the short side. QQQ is the hedge vehicle.
    ///
    /// Opens a QQQ short against the longs when few stocks are making new highs
    /// on both the 5m and 15m reads and the long exposure is worth hedging;
    /// covers it when the 5m read recovers or the longs have mostly gone.
    /// Moves are spaced by a calm period.
    ///
    /// Pure decisions, no GUI - the caller owns the clock and the orders.
    /// </summary>
    public static class TimoHedge
    {
        /// <summary>The hedge vehicle.</summary>
        public const string Symbol = "QQQ";

        /// <summary>Open when at most this share (%) of the market makes new highs
        /// on the 5m and 15m reads.</summary>
        public const double OnAt5m = 40d;
        public const double OnAt15m = 45d;

        /// <summary>Close when the 5m read is back to at least this.</summary>
        public const double OffAt5m = 55d;

        /// <summary>Long exposure below this and there's nothing worth hedging.</summary>
        public const double MinLongExposure = 2000d;

        /// <summary>The part of the long exposure that is hedged.</summary>
        public const double Share = 0.5;

        /// <summary>Minutes that must pass between hedge moves.</summary>
        public const int CalmMinutes = 10;

        public enum Move { None, Open, Close }

        public static Move Decide(bool hedged, double? market5m, double? market15m,
            double longExposure, DateTime now, DateTime? lastMove)
        {
            // The calm period applies to both opening and closing; a move within 10 minutes of the
            // last returns None. Example: last move 10:02, now 10:09 gives None; 10:12 may act.
            if (lastMove.HasValue && (now - lastMove.Value).TotalMinutes < CalmMinutes) return Move.None;
            if (!hedged)
            {
                // Opening needs both reads; a missing one never opens.
                if (market5m == null || market15m == null) return Move.None;
                // Both reads must be at or under their limits, and exposure at least 2000, for an
                // open.
                if (market5m.Value <= OnAt5m && market15m.Value <= OnAt15m && longExposure >= MinLongExposure)
                    return Move.Open;
                return Move.None;
            }

            // the longs have mostly gone - nothing left to hedge
            if (longExposure < 1000) return Move.Close;
            // A missing 5m read never closes; only low exposure can close then.
            if (market5m != null && market5m.Value >= OffAt5m) return Move.Close;
            return Move.None;
        }

        /// <summary>Share count for an open: half our exposure at the hedge's
        /// price, rounded down, never less than one share.</summary>
        public static int Shares(double longExposure, double price)
        {
            if (price <= 0) return 0;
            // Example: exposure 5000, price 400 gives floor(2500/400) = 6 shares. Any positive
            // price gives at least 1, even when half the exposure is under one share.
            return Math.Max(1, (int)Math.Floor(longExposure * Share / price));
        }

        public static string OpenLine(double market5m, int shares, double longExposure)
        {
            // The percent is rounded to a whole number, so 39.6 is said as "40%".
            return "The tide's going out - only " + market5m.ToString("0", CultureInfo.InvariantCulture) + "% of the market is making new highs in the last 5 minutes. I'm shorting "
                + shares + " QQQ to hedge our longs - about half of our " + TimoCalls.Money(longExposure, false)
                + " long. Now we're playing both sides.";
        }

        public static string CloseLine(double? market5m)
        {
            return "The tide's coming back" + (market5m != null ? " - " + market5m.Value.ToString("0", CultureInfo.InvariantCulture) + "% making new highs" : "")
                + ". Covering the QQQ hedge - back to just our longs.";
        }
    }
}
