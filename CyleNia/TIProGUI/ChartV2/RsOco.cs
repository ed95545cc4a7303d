using System;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The one-cancels-the-other rule of a Trade RS pair: a buy at support and a short at resistance,
    /// of which only the first to fill may stay.
    /// </summary>
    public static class RsOco
    {
        /// <summary>
        /// A leg's state from its broker order's status name and its filled and ordered shares. Some
        /// shares filled count as Partial while the order still works, and as Filled once all are.
        /// </summary>
        public static RsLegState StateOf(string status, double filledShares, double shares)
        {
            string s = (status ?? "").Trim().ToLowerInvariant().Replace(" ", "").Replace("_", "");
            if (s == "filled" || shares > 0 && filledShares >= shares)
                return RsLegState.Filled;
            if (s == "cancelled" || s == "canceled")
                return RsLegState.Cancelled;
            if (s == "rejected" || s == "failed")
                return filledShares > 0 ? RsLegState.Cancelled : RsLegState.Rejected;
            if (s == "expired" || s == "inactive")
                return RsLegState.Cancelled;
            return filledShares > 0 ? RsLegState.Partial : RsLegState.Working;
        }

        /// <summary>
        /// What to do given both legs' states and filled shares: a leg with shares, or one the user
        /// cancelled, cancels the other while it still works; a leg with shares is protected; two
        /// legs with shares are both filled. A leg never sent (Rejected) cancels nothing.
        /// </summary>
        public static RsOcoAction Decide(RsLegState buy, double buyFilledShares, RsLegState sell, double shortFilledShares)
        {
            bool buyHas = buyFilledShares > 0 || buy == RsLegState.Filled;
            bool shortHas = shortFilledShares > 0 || sell == RsLegState.Filled;
            return new RsOcoAction
            {
                CancelShort = (buyHas || buy == RsLegState.Cancelled) && IsOpen(sell),
                CancelBuy = (shortHas || sell == RsLegState.Cancelled) && IsOpen(buy),
                BothFilled = buyHas && shortHas,
                ProtectBuy = buyHas,
                ProtectShort = shortHas
            };
        }

        private static bool IsOpen(RsLegState state)
        {
            return state == RsLegState.Working || state == RsLegState.Partial;
        }
    }
}
