using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Turns an entry mode into an entry order: either a market order, or a limit a little away from the
    /// price with a wait, adjusted for what the stock and the market are doing right now. The numbers are
    /// the same for a long and a short.
    /// </summary>
    public static class MmEntryModes
    {
        /// <summary>The modes, with the numbers and the sentences the robot uses for each.</summary>
        public static readonly Row[] Table = new[]
        {
            new Row
            {
                Mode = MmEntryMode.Green, Name = "Starter", Sign = "Green circle", Promise = "Patient - waits for a better price",
                Limit = true, BaseOffsetPercent = 0.5m, BaseWaitMinutes = 10,
                StepUpPercentPerMinute = 0.05m, MinOffsetPercent = 0.2m, MaxOffsetPercent = 2m
            },
            new Row
            {
                Mode = MmEntryMode.Blue, Name = "Intermediate", Sign = "Blue square", Promise = "Steady - buys close to the price",
                Limit = true, BaseOffsetPercent = 0.1m, BaseWaitMinutes = 3,
                StepUpPercentPerMinute = 0.03m, MinOffsetPercent = 0.03m, MaxOffsetPercent = 0.6m
            },
            new Row { Mode = MmEntryMode.Black, Name = "Advanced", Sign = "Black diamond", Promise = "Fast - you're in right away", Limit = false }
        };

        /// <summary>
        /// The offset factors below multiply together, so several conditions on one trade compound
        /// before the clamp in For.
        /// </summary>
        public const decimal FarFromOpenPercent = 3m;
        public const decimal FarFromOpenFactor = 1.4m;    // it has already run at least this far, in the signal's favour
        public const decimal HighInRange = 80m;
        public const decimal HighInRangeFactor = 1.3m;    // and near the right end of today's range for it
        public const decimal HeavyVolume = 3m;
        public const decimal HeavyVolumeFactor = 1.3m;    // trading at least this multiple of its usual volume
        public const decimal MarketAgainstPercent = 0.5m;
        public const decimal MarketAgainstFactor = 1.2m;  // the market itself is at least this far against the trade
        public const int NoisyOpenMinutes = 30;           // after the open, for the FIRST HALF HOUR
        /// <summary>
        /// 330 minutes after the open; at 390 minutes to the close, that leaves the last hour.
        /// </summary>
        public const int LastHourStarts = 30 * 11;        // and more than the morning has gone
        public const decimal NoisyOpenFactor = 1.25m;     // the first half hour is the noisiest of the day
        public const decimal LastHourFactor = 0.7m;       // less than an hour left gives it less time to pay off

        /// <summary>The row for a mode; Intermediate when the mode has none.</summary>
        public static MmEntryModes.Row RowFor(MmEntryMode mode)
        {
            foreach (var row in Table)
                if (row != null && row.Mode == mode)
                    return row;
            // The fallback is Table[1], which is only the Intermediate row while the table keeps
            // its present order.
            return Table[1];
        }

        /// <summary>The order the mode means, for one trade, with the reasons the offset moved.</summary>
        public static Terms For(MmEntryMode mode, Context context, bool isLong = true)
        {
            var row = RowFor(mode);
            var terms = new Terms { Mode = mode, Market = !row.Limit };
            // A market order returns with offset, wait and step-up all left at zero.
            if (!row.Limit)
                return terms;
            context = context ?? new Context();
            var sign = isLong ? 1m : -1m;
            decimal offset = row.BaseOffsetPercent;
            int wait = row.BaseWaitMinutes;
            // It has already run in the signal's favour - wait for a bigger pullback.
            if (context.ChangeFromOpenPercent.HasValue
                && sign * context.ChangeFromOpenPercent.Value >= FarFromOpenPercent)
            {
                offset *= FarFromOpenFactor;
                terms.Because.Add("it has already run " + Math.Abs(context.ChangeFromOpenPercent.Value).ToString("0.#")
                    + "% from the open");
            }
            // Near the right end of today's range for it.
            if (context.PositionInRange.HasValue
                && (isLong
                    ? context.PositionInRange.Value >= HighInRange
                    : context.PositionInRange.Value <= 100m - HighInRange))
            {
                offset *= HighInRangeFactor;
                terms.Because.Add(isLong ? "it's near the top of today's range"
                                         : "it's near the bottom of today's range");
            }
            // Busy - heavy volume moves the price around more.
            if (context.RelativeVolume.HasValue && context.RelativeVolume.Value >= HeavyVolume)
            {
                offset *= HeavyVolumeFactor;
                terms.Because.Add("it's trading " + context.RelativeVolume.Value.ToString("0.#") + "x its normal volume");
            }
            // It's being bought right into a falling market (symmetrically for a short).
            if (context.MarketChangePercent.HasValue
                && sign * context.MarketChangePercent.Value <= -MarketAgainstPercent)
            {
                offset *= MarketAgainstFactor;
                terms.Because.Add("the overall market is " + (context.MarketChangePercent.Value < 0m ? "down " : "up ")
                    + Math.Abs(context.MarketChangePercent.Value).ToString("0.#") + "%");
            }
            // The time of day goes last; the floor and ceiling below are the last word on every mode.
            if (context.MinutesSinceOpen.HasValue)
            {
                // Minutes between 30 and 330 change nothing here.
                if (context.MinutesSinceOpen.Value < NoisyOpenMinutes)
                {
                    offset *= NoisyOpenFactor;
                    terms.Because.Add("the first half hour is the noisiest of the day");
                }
                else if (context.MinutesSinceOpen.Value >= LastHourStarts)
                {
                    offset *= LastHourFactor;
                    // Example: Starter's 10-minute wait becomes 6 and Intermediate's 3 becomes 2;
                    // it never drops below one minute.
                    wait = Math.Max(1, (int)Math.Round(wait * 0.6));
                    terms.Because.Add("there's less than an hour left");
                }
            }
            // Worked example: Starter at 0.5% with a far run and heavy volume gives 0.5 x 1.4 x
            // 1.3 = 0.91%, inside 0.2-2%, so it stays 0.91.
            terms.OffsetPercent = Math.Round(Math.Max(row.MinOffsetPercent, Math.Min(row.MaxOffsetPercent, offset)), 2);
            terms.WaitMinutes = wait;
            terms.StepUpPercentPerMinute = row.StepUpPercentPerMinute;
            return terms;
        }

        /// <summary>The limit price for the order, rounded to the cent; the last price itself for a market order.</summary>
        public static decimal LimitPrice(Terms terms, decimal lastPrice, bool isLong)
        {
            if (terms == null || terms.Market)
                return lastPrice;
            var sign = isLong ? 1m : -1m;
            // A long's limit sits below the last price and a short's above it. Example: 50.00 with
            // a 0.5% offset gives 49.75 long and 50.25 short.
            return Math.Round(lastPrice * (1m - sign * terms.OffsetPercent / 100m), 2);
        }

        internal static void ApplyTo(BrokeragePlusV2Settings v, MmEntryModes.Terms terms)
        {
            if (v == null || terms == null)
                return;
            if (terms.Market)
            {
                v.MmEntryOrderType = "Market";
                return;
            }
            v.MmEntryOrderType = "Limit";
            v.MmEntryLimitOffsetIsPercent = true;
            v.MmEntryLimitOffset = terms.OffsetPercent;
            // A wait of zero or less is still sent as one minute, or 60 seconds.
            v.MmEntryLimitActiveSeconds = Math.Max(1, terms.WaitMinutes) * 60;
        }

        /// <summary>
        /// Which mode an existing order setting is to be remembered as: a market order is Advanced, a limit
        /// of at least 0.25% is Starter, anything else is Intermediate.
        /// </summary>
        public static MmEntryMode ModeOf(string orderType, decimal offset, bool offsetIsPercent)
        {
            if ("Market" == orderType)
                return MmEntryMode.Black;
            if ("Limit" != orderType)
                return MmEntryMode.Blue;
            // The negated comparison keeps an offset that is not a percentage, or is under 0.25,
            // on Intermediate.
            if (!offsetIsPercent || !(offset >= 0.25m))
                return MmEntryMode.Blue;
            return MmEntryMode.Green;
        }

        /// <summary>The order the robot is about to send, in plain words.</summary>
        public static string Describe(Terms terms, bool isLong)
        {
            if (terms == null)
                return "";
            return terms.Market
                ? (isLong ? "Buys" : "Shorts") + " at the market - in right away"
                : (isLong ? "Buys" : "Shorts")
                  + " with a limit " + terms.OffsetPercent.ToString("0.##") + "% "
                  + (isLong ? "below" : "above") + " the price, waiting up to "
                  + terms.WaitMinutes + " min";
        }

        /// <summary>What the robot knows about the market. Every field is nullable and a missing one is
        /// simply skipped.</summary>
        public sealed class Context
        {
            /// <summary>% the stock has moved since the open.</summary>
            public decimal? ChangeFromOpenPercent;
            /// <summary>Where today's price is in today's own low-to-high range, 0-100.</summary>
            public decimal? PositionInRange;
            /// <summary>The stock's relative volume.</summary>
            public decimal? RelativeVolume;
            /// <summary>The overall market's change today, in %.</summary>
            public decimal? MarketChangePercent;
            /// <summary>Minutes since the open - the open is the noisiest part of the day and the
            /// last hour has less time for anything to pay off in.</summary>
            public int? MinutesSinceOpen;
        }

        /// <summary>One mode, as the robot thinks about it - the same numbers for a long and a short.</summary>
        public sealed class Row
        {
            public MmEntryMode Mode;
            public string Name;            // "Intermediate"
            public string Sign;            // "Blue square"
            public string Promise;         // "Fast - you're in right away"
            public bool Limit;             // false = a market order and no use for the numbers below
            public decimal BaseOffsetPercent;
            public int BaseWaitMinutes;
            public decimal StepUpPercentPerMinute;
            public decimal MinOffsetPercent;
            public decimal MaxOffsetPercent;
        }

        /// <summary>The order a mode means for one trade - either to go at once, or a limit with a wait.</summary>
        public sealed class Terms
        {
            /// <summary>The mode this order was computed for.</summary>
            public MmEntryMode Mode;
            public bool Market;
            public decimal OffsetPercent;  // only when !Market
            public int WaitMinutes;        // only when !Market
            public decimal StepUpPercentPerMinute; // only when !Market
            public readonly List<string> Because = new List<string>();
        }
    }
}
