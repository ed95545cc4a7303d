namespace CyleNia.TIProData.TradeWaveClient.Models
{
    /// <summary>
    /// The trade wave service's answer for one symbol: whether a position should be left now, why, and the
    /// fast and slow wave lines that a long position (slow) or a short one (fast) keeps its stop at.
    /// </summary>
    public class TradeWaveResponseModel
    {
        /// <summary>
        /// The symbol asked about.
        /// </summary>
        public string Symbol { get; set; } = "";

        /// <summary>
        /// True when the wave says the position should be left.
        /// </summary>
        public bool CanExit { get; set; }

        /// <summary>
        /// Why the position should be left; empty when no reason is given.
        /// </summary>
        public string ExitReason { get; set; } = "";

        /// <summary>
        /// The fast wave line; null when unknown.
        /// </summary>
        public double? FastValue { get; set; }

        /// <summary>
        /// The slow wave line; null when unknown.
        /// </summary>
        public double? SlowValue { get; set; }
    }
}
