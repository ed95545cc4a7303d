namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// One side of a Trade RS pair: a limit buy at support or a limit short at resistance.
    /// </summary>
    public class RsTradeLeg
    {
        public bool IsBuy { get; set; }
        public double Price { get; set; }
        public double Shares { get; set; }

        /// <summary>The user ticked this side off.</summary>
        public bool Off { get; set; }

        /// <summary>Why this side may not be sent; null when it may.</summary>
        public string Refusal { get; set; }

        /// <summary>The side is on, has no refusal, and has a price and shares.</summary>
        public bool Sendable
        {
            get { return !Off && Refusal == null && Price > 0 && Shares > 0; }
        }
    }
}
