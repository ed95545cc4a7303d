using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>A named slot and the word showing in it - the unit behind one of the header's named filter chips.</summary>
    public sealed class OrdersFilterChip
    {
        public string Key { get; }
        public string Label { get; }
        public OrdersFilterChip(string key, string label) { Key = key; Label = label; }
    }

    /// <summary>
    /// The Brokerage Plus - Orders header's words, kept free of WinForms so they can be read
    /// and adjusted apart from the drawing: the named filter chips, which account the header
    /// names, the market's clock, and the Limit Order Matrix's captions and toasts.
    /// </summary>
    public static class OrdersHeaderText
    {
        /// <summary>The keys a header filter chip writes back to the panel with.</summary>
        public const string SymbolKey = "symbol";
        public const string TypeKey = "type";
        public const string StatusKey = "status";
        public const string StrategyKey = "strategy";

        public static string AccountLabel(string chosen, ICollection<string> followed,
            string allLabel, string followLabel)
        {
            // An empty pick or the all label reads as all accounts.
            if (string.IsNullOrEmpty(chosen) || chosen == allLabel) return "All accounts";
            if (chosen != followLabel) return chosen;
            // The follow label names the followed account when there is one, a count when several,
            // and all accounts when none.
            return followed == null || followed.Count == 0 ? "All accounts"
                : followed.Count == 1 ? followed.First() : followed.Count + " accounts";
        }

        /// <summary>
        /// Which named filter chips are active, in the order they stand on the header:
        /// symbol, type, status, strategy - a chip only where its filter holds a value.
        /// </summary>
        public static List<OrdersFilterChip> ActiveFilters(string symbol, string type, string status,
            string strategy)
        {
            var chips = new List<OrdersFilterChip>();
            // Symbol chips are trimmed and upper-cased; a whitespace-only symbol adds no chip, but
            // the other filters are kept as given and skipped only when null or empty.
            if (!string.IsNullOrWhiteSpace(symbol))
                chips.Add(new OrdersFilterChip(SymbolKey, symbol.Trim().ToUpperInvariant()));
            if (!string.IsNullOrEmpty(type)) chips.Add(new OrdersFilterChip(TypeKey, type));
            if (!string.IsNullOrEmpty(status)) chips.Add(new OrdersFilterChip(StatusKey, status));
            if (!string.IsNullOrEmpty(strategy)) chips.Add(new OrdersFilterChip(StrategyKey, strategy));
            return chips;
        }

        public static string ChipText(string value)
        {
            // A value starting with "All " shows as just "All"; the check is culture-sensitive and
            // case-sensitive.
            return value != null && value.StartsWith("All ") ? "All" : value ?? "";
        }

        /// <summary>
        /// The market's own clock - US Eastern, standard or daylight time - from a UTC instant;
        /// five hours behind UTC where the time zone cannot be found.
        /// </summary>
        public static DateTime MarketNow(DateTime utcNow)
        {
            try
            {
                // Conversion follows the zone's daylight rules; the zone is looked up by its
                // Windows id.
                return TimeZoneInfo.ConvertTimeFromUtc(
                    DateTime.SpecifyKind(utcNow, DateTimeKind.Utc),
                    TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"));
            }
            catch (Exception)
            {
                // The fallback ignores daylight time, so in summer it reads an hour behind the
                // real market clock.
                return utcNow.AddHours(-5);
            }
        }

        /// <summary>What each matrix action does.</summary>
        public enum MatrixAction { Cancel, Closer, Further, FillNow }

        public static string ActionCaption(MatrixAction action)
        {
            switch (action)
            {
                case MatrixAction.Closer: return "Hold to move closer";
                case MatrixAction.Further: return "Hold to move further";
                case MatrixAction.FillNow: return "Hold to fill now";
                default: return "Hold to cancel";
            }
        }

        public static string ActionWhy(MatrixAction action)
        {
            return (action == MatrixAction.FillNow ? "fill now" :
                action == MatrixAction.Closer ? "closer" : "further") + ", from the Limit Order Matrix";
        }

        public static string ActionDoneText(MatrixAction action, int done, string kindName)
        {
            if (action == MatrixAction.Cancel) return CancelSentText(done, kindName);
            // kindName is optional; when it is empty the count stands alone.
            string what = done + (string.IsNullOrEmpty(kindName) ? "" : " " + kindName);
            switch (action)
            {
                case MatrixAction.Further: return what + " moved further";
                case MatrixAction.Closer: return what + " moved closer";
                default: return what + " sent to fill now";
            }
        }

        public static string CancelAllPill(int count) { return "All " + count; }

        public static string CancelSentText(int count, string kindName)
        {
            // Only a count of exactly 1 takes the singular "cancel".
            return count + (string.IsNullOrEmpty(kindName) ? "" : " " + kindName)
                + (1 == count ? " cancel sent" : " cancels sent");
        }

        public static string MatrixTitle(string accountLabel)
        {
            return "Orders from " + (string.IsNullOrEmpty(accountLabel)
                || accountLabel == "All accounts" ? "all accounts" : accountLabel);
        }
    }
}
