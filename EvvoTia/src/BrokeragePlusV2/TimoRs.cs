/*
 * Trades a support/resistance range for one symbol. Levels are found in the bars since the open by
 * SupportResistance.Find. Decide buys when the last price is near support and shorts when it is
 * near resistance. The remaining members build the messages shown when the trade starts, enters,
 * or is refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyleNia.TIProGUI.ChartV2;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoRs
    {
        public enum Side
        {
            None,
            Buy,
            Short
        }

        /// <summary>
        /// This 0.1% band around each level counts as being at the level.
        /// </summary>
        public const double AtLevel = 0.001;

        public const string RefuseLive =
            "+TIGmo RS trades in SIM for now, and I'm driving a live account. Switch me to a SIM account, " +
            "then press it again.";

        public const string RefuseLevels =
            "Those levels don't make a range - support has to be under resistance. Try again in a few " +
            "minutes, once today's candles have one.";

        public const int CandleMinutes = 5;

        public const string NoChart =
            "I couldn't read the chart server just now. Press +TIGmo RS again in a moment.";

        public static bool Valid(double support, double resistance)
        {
            // Support must be positive and strictly below resistance. Equal levels are rejected.
            return support > 0 && resistance > support;
        }

        public static Side Decide(double support, double resistance, double last)
        {
            if (!Valid(support, resistance) || last <= 0) return Side.None;
            // Example: with support 10.00 the buy zone is last ≤ 10.01, and with resistance 11.00
            // the short zone is last ≥ 10.989. The buy test runs first, so it wins if a very
            // narrow range puts the price in both zones.
            if (last <= support * (1 + AtLevel)) return Side.Buy;
            if (last >= resistance * (1 - AtLevel)) return Side.Short;
            return Side.None;
        }

        public static string StartLine(string person, string symbol, double support, double resistance)
        {
            // A blank or missing name falls back to "OK"; otherwise the name is trimmed.
            return (string.IsNullOrWhiteSpace(person) ? "OK" : person.Trim()) +
                ", I'm now automatically trading support and resistance for " + symbol +
                ", based on your selection. Man and machine: you picked it, I'm driving. " +
                "If it comes down to " + Px(support) + " support I buy it; if it gets up to " + Px(resistance) +
                " resistance I short it - whichever comes first - and I manage it all the way out.";
        }

        public static string InLine(string symbol, Side side, double level, double last, decimal shares)
        {
            return symbol + (Side.Buy == side ? " came down to support at " : " got up to resistance at ") +
                Px(level) + " - " + (Side.Buy == side ? "buying " : "shorting ") +
                shares.ToString("N0", CultureInfo.InvariantCulture) + " at " + Px(last) +
                ", the trade you picked. I've got the stop, the profit steps and the trail.";
        }

        /// <summary>Support and resistance found in the bars from the open on; null when there are no such
        /// bars.</summary>
        public static SupportResistanceResult? TodaysLevels(IList<ChartBar> bars, long openTimeT)
        {
            if (bars == null) return null;
            // Only bars stamped at or after the open time are passed on, and the range given to
            // Find covers all of them, first through last.
            var today = bars.Where(b => b.TimeT >= openTimeT).ToList();
            return today.Count == 0 ? (SupportResistanceResult?)null
                : SupportResistance.Find(today, 0, today.Count - 1);
        }

        public static string NoLevels(string symbol)
        {
            // The count of five candles is fixed in this text and is not checked here.
            return "I can't find support and resistance for " + symbol + " yet - I need at least " +
                5 + " of today's " + CandleMinutes +
                "-minute candles, with a range. Try again a little later.";
        }

        private static string Px(double p)
        {
            return "$" + p.ToString(p < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }
    }
}
