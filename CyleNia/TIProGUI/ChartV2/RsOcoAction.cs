namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// What a Trade RS pair must do after an order update (RsOco.Decide).
    /// </summary>
    public class RsOcoAction
    {
        /// <summary>Cancel the buy: the short has filled (or is gone).</summary>
        public bool CancelBuy { get; set; }

        /// <summary>Cancel the short: the buy has filled (or is gone).</summary>
        public bool CancelShort { get; set; }

        /// <summary>Both legs filled before either could be cancelled.</summary>
        public bool BothFilled { get; set; }

        /// <summary>The buy has shares: give the long position its stop and exits.</summary>
        public bool ProtectBuy { get; set; }

        /// <summary>The short has shares: give the short position its stop and exits.</summary>
        public bool ProtectShort { get; set; }
    }
}
