namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The support below and the resistance above a run of bars (SupportResistance.Find).
    /// </summary>
    public struct SupportResistanceResult
    {
        public SupportResistanceLevel Support { get; set; }
        public SupportResistanceLevel Resistance { get; set; }
    }
}
