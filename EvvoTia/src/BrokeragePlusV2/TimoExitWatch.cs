using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Stock-only exits: how far the price has gone past the price
    /// the position closed at, followed for an hour.
    ///
    /// <para>Identified by SYMBOL + EXIT TIME: a symbol can be sold and bought
    /// back many times in a day, and every exit gets its own line.</para>
    /// </summary>
    public static class TimoExitWatch
    {
        public sealed class Row
        {
            public string Symbol;
            public double ExitPrice;
            public DateTime ExitAt;

            /// <summary>How far past the exit price right now.</summary>
            public double Distance;
            /// <summary>Distance over the exit price, in percent.</summary>
            public double Percent { get { return ExitPrice > 0 ? Distance / ExitPrice * 100.0 : 0; } }
            public DateTime LastSeen;
            public DateTime FirstSeen;

            /// <summary>
            /// The FARTHEST past the exit it has ever been, and when.
            /// </summary>
            public double Highest;
            /// <summary>The least it has ever been past the exit.</summary>
            public double Lowest;
            public DateTime HighestAt;
            public DateTime LowestAt;
            /// <summary>Each mark measured once: 5/15/30/60 minutes past the exit.</summary>
            public double? At5, At15, At30, At60;

            /// <summary>
            /// The market's moves when this row was created, kept only when the
            /// row was created within the market window of the exit.
            /// </summary>
            public double? M5, M15, MDay;

            public double HighestPercent { get { return ExitPrice > 0 ? Highest / ExitPrice * 100.0 : 0; } }
            public double LowestPercent { get { return ExitPrice > 0 ? Lowest / ExitPrice * 100.0 : 0; } }
        }

        /// <summary>Minutes past the exit at which a mark is taken.</summary>
        public static readonly int[] MarkMinutes = new[] { 5, 15, 30, 60 };

        /// <summary>
        /// Minutes after a mark's moment in which the mark is still taken.
        /// </summary>
        public const double MarkWindowMinutes = 3;

        public static string KeyOf(string symbol, DateTime exitAt)
        {
            return (symbol ?? "").ToUpperInvariant() + "|"
                 + exitAt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public const double MarketWindowMinutes = 2;

        /// <summary>
        /// True when one of `symbol`'s fills today is the exit in question:
        /// it moved the position toward flat, and it matches the exit in time
        /// and price. `todaysFills` must cover the whole day, not just what has
        /// been watched on screen.
        /// </summary>
        /// <remarks>
        /// The direction is judged against the position as of that fill,
        /// starting from `heldBefore`, not against the whole day's net.
        /// </remarks>
        public static bool IsSale(IEnumerable<TimoBrokerTrades.Fill> todaysFills,
            double heldBefore, string symbol, DateTime exitAt, double exitPrice)
        {
            double held = heldBefore;
            foreach (var f in (todaysFills ?? Enumerable.Empty<TimoBrokerTrades.Fill>())
                .Where(x => x != null && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.At))
            {
                // Judged before this fill is applied: a sell counts only while long, a buy only
                // while short.
                bool carriesAway = f.IsBuy ? held < 0 : held > 0;   // toward flat
                held += f.IsBuy ? f.Shares : -f.Shares;
                if (!carriesAway) continue;
                // Matches within 3 seconds and half a cent of the exit.
                if (Math.Abs((f.At - exitAt).TotalSeconds) <= 3
                    && Math.Abs(f.Price - exitPrice) < 0.005)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Updates and returns the row for one exit.
        /// Creates the row from the FIRST reading taken.
        /// </summary>
        public static Row Look(IDictionary<string, Row> book, string symbol, DateTime exitAt, double exitPrice,
            double distance, DateTime now,
            double? m5 = null, double? m15 = null, double? mDay = null)
        {
            if (book == null || string.IsNullOrEmpty(symbol) || exitPrice <= 0) return null;

            string key = KeyOf(symbol, exitAt);
            Row r;
            if (!book.TryGetValue(key, out r))
            {
                // Market moves are stored only when the first reading comes within
                // MarketWindowMinutes of the exit, so a row first seen late carries none.
                bool fresh = (now - exitAt).TotalMinutes <= MarketWindowMinutes;
                r = new Row
                {
                    Symbol = symbol.ToUpperInvariant(),
                    ExitPrice = exitPrice,
                    ExitAt = exitAt,
                    FirstSeen = now,
                    Highest = distance, Lowest = distance,
                    HighestAt = now, LowestAt = now,
                    M5 = fresh ? m5 : null, M15 = fresh ? m15 : null, MDay = fresh ? mDay : null
                };
                // The row is stored by symbol and exit second, so two exits in the same second
                // share one row.
                book[key] = r;
            }

            r.Distance = distance;
            r.LastSeen = now;

            // On the first reading Highest and Lowest already equal the distance, so neither
            // moves.
            if (distance > r.Highest) { r.Highest = distance; r.HighestAt = now; }
            if (distance < r.Lowest) { r.Lowest = distance; r.LowestAt = now; }

            // a mark is taken only AT its moment, never measured later and
            // filed as if it had been
            double minutes = (now - exitAt).TotalMinutes;
            // A mark missed in its three-minute window stays null for good. For example, readings
            // only at 4 and 9 minutes leave At5 empty.
            if (Near(minutes, 5) && !r.At5.HasValue) r.At5 = distance;
            if (Near(minutes, 15) && !r.At15.HasValue) r.At15 = distance;
            if (Near(minutes, 30) && !r.At30.HasValue) r.At30 = distance;
            if (Near(minutes, 60) && !r.At60.HasValue) r.At60 = distance;

            return r;
        }

        static bool Near(double minutes, double mark)
        {
            // Inclusive at both ends: the 5-minute mark counts from 5.0 through 8.0 minutes.
            return minutes >= mark && minutes <= mark + MarkWindowMinutes;
        }
    }
}
