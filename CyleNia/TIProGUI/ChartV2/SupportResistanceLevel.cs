namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// One support or resistance level: its price and how many bars came within reach of it.
    /// </summary>
    public struct SupportResistanceLevel
    {
        public double Price { get; set; }

        /// <summary>The bars whose low (support) or high (resistance) lies at the level.</summary>
        public int Touches { get; set; }
    }
}
