using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Money Machine 2's TAKE-A-GAIN levels, and the shares each one takes
    /// </summary>
    /// <remarks>
    /// A level takes part of the position off the table once the price has gained a given percent of the entry.
    /// A level holds two numbers: the gain percent that triggers it, and the percent of the entry's shares it sells.
    /// </remarks>
    public static class MoneyMachineTakeLevels
    {
        /// <summary>
        /// A level is only HELD where BOTH its numbers are greater than NOTHING
        /// </summary>
        public static bool IsConfigured(decimal gainPercent, decimal sizePercent) { return gainPercent > 0 && sizePercent > 0; }

        /// <summary>
        /// The level's price - a LONG takes it ABOVE the entry, a SHORT BELOW
        /// </summary>
        public static decimal LevelPrice(decimal entry, decimal gainPercent, bool isLong) { return isLong ? entry * (1 + gainPercent / 100) : entry * (1 - gainPercent / 100); }

        /// <summary>
        /// The GAIN a price is, as a percentage of the entry - THE INVERSE of LevelPrice
        /// </summary>
        public static decimal GainPercentAt(decimal entry, decimal price, bool isLong) { return entry <= 0 ? 0 : isLong ? (price - entry) / entry * 100 : (entry - price) / entry * 100; }

        /// <summary>
        /// Has the price reached the level's gain
        /// </summary>
        public static bool HasReached(decimal entry, decimal price, bool isLong, decimal gainPercent) { return GainPercentAt(entry, price, isLong) >= gainPercent; }

        /// <summary>
        /// What the level WOULD take from the entry's shares - never less than one
        /// </summary>
        public static decimal PlannedShares(decimal startShares, decimal sizePercent) { return Math.Max(1, Math.Round(startShares * sizePercent / 100, MidpointRounding.AwayFromZero)); }

        /// <summary>
        /// What the level sells - its planned shares, but always leaving at least one share held
        /// </summary>
        public static decimal SharesToSell(decimal startShares, decimal sizePercent, decimal remaining) { return Math.Min(PlannedShares(startShares, sizePercent), remaining - 1); }

        /// <summary>
        /// Has the level at this index already been taken
        /// </summary>
        public static bool IsTaken(int index, int takesTaken) { return index < takesTaken; }
    }
}
