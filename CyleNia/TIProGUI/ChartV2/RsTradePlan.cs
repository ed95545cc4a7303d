using System;
using System.Globalization;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// A Trade RS plan made on a chart: buy the symbol at support and short it at resistance, one
    /// cancelling the other, sized and protected by Defaults. The broker side is ChartV2Environment.RsPlace.
    /// </summary>
    public class RsTradePlan
    {
        /// <summary>Every Trade RS OCA group name starts with this.</summary>
        public const string GroupPrefix = "RS-";

        public string Symbol { get; set; } = "";
        public RsEntryMode Mode { get; set; }
        public RsTradeLeg Buy { get; set; }
        public RsTradeLeg Short { get; set; }
        public RsTradeDefaults Defaults { get; set; }

        /// <summary>At least one side may be sent.</summary>
        public bool AnySendable
        {
            get { return Buy != null && Buy.Sendable || Short != null && Short.Sendable; }
        }

        /// <summary>Both sides go out, so one cancels the other.</summary>
        public bool IsPair
        {
            get { return Buy != null && Buy.Sendable && Short != null && Short.Sendable; }
        }

        /// <summary>Shares a side gets when no Money Machine settings size it.</summary>
        public const double FallbackShares = 100;

        /// <summary>
        /// The plan of a range: a buy at support and a short at resistance, placed as the mode says and
        /// sized by the defaults (dollars over the price, or shares; FallbackShares without defaults).
        /// A side with no price is refused.
        /// </summary>
        public static RsTradePlan For(string symbol, double support, double resistance, RsEntryMode mode, RsTradeDefaults defaults)
        {
            var plan = new RsTradePlan { Symbol = (symbol ?? "").Trim().ToUpperInvariant(), Mode = mode, Defaults = defaults ?? new RsTradeDefaults { UsingFallbacks = true } };
            plan.Buy = Leg(true, RsEntryModes.PriceFor(mode, support, true), plan.Defaults);
            plan.Short = Leg(false, RsEntryModes.PriceFor(mode, resistance, false), plan.Defaults);
            if (support <= 0 || resistance <= support)
            {
                plan.Buy.Refusal = "support has to be under resistance";
                plan.Short.Refusal = "support has to be under resistance";
            }
            return plan;
        }

        private static RsTradeLeg Leg(bool isBuy, double price, RsTradeDefaults defaults)
        {
            double shares = defaults.UsingFallbacks || defaults.Size <= 0 ? FallbackShares
                : defaults.SizeInDollars ? (price > 0 ? Math.Floor(defaults.Size / price) : 0) : Math.Floor(defaults.Size);
            var leg = new RsTradeLeg { IsBuy = isBuy, Price = price, Shares = shares };
            if (price <= 0)
                leg.Refusal = "no price";
            else if (shares <= 0)
                leg.Refusal = "the size buys no shares at this price";
            return leg;
        }

        /// <summary>A new OCA group name for a pair of the symbol.</summary>
        public static string NewGroup(string symbol)
        {
            return GroupPrefix + (symbol ?? "").Trim().ToUpperInvariant() + "-" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>True for the OCA group names of Trade RS pairs.</summary>
        public static bool IsRsGroup(string group)
        {
            return !string.IsNullOrEmpty(group) && group.StartsWith(GroupPrefix, StringComparison.Ordinal);
        }

        /// <summary>A price as the cards show it: four decimals under a dollar, else two.</summary>
        public static string Price(double price)
        {
            return "$" + price.ToString(Math.Abs(price) < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>A price rounded to the tick: 0.0001 under a dollar, else 0.01.</summary>
        public static double Round(double price)
        {
            return Math.Round(price, Math.Abs(price) < 1 ? 4 : 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The protective stop of a fill at entry: StopPercent of the entry away, at least
        /// StopMinimumDollars, at most MaxStopPercent (when set); below the entry for a long, above
        /// for a short. Null when there is no entry, no defaults or no stop distance.
        /// </summary>
        public static double? StopFor(double entry, bool isLong, RsTradeDefaults defaults)
        {
            if (entry <= 0 || defaults == null)
                return null;
            double distance = Math.Max(entry * defaults.StopPercent / 100, defaults.StopMinimumDollars);
            if (defaults.MaxStopPercent > 0)
                distance = Math.Min(distance, entry * defaults.MaxStopPercent / 100);
            if (distance <= 0)
                return null;
            double stop = Round(isLong ? entry - distance : entry + distance);
            return stop > 0 ? stop : (double?)null;
        }
    }
}
