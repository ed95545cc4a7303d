namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// How a Trade RS pair stands, for the chart's card (ChartV2Environment.RsStatus).
    /// </summary>
    public class RsPairStatus
    {
        public string Group { get; set; } = "";
        public string Symbol { get; set; } = "";

        /// <summary>Goes up with every change, so the card redraws only when it moved.</summary>
        public int Version { get; set; }

        public string BuyText { get; set; } = "";
        public string ShortText { get; set; } = "";

        /// <summary>The outcome, once there is one.</summary>
        public string Footer { get; set; } = "";

        /// <summary>Neither side can still fill.</summary>
        public bool Done { get; set; }
    }
}
