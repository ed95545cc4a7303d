namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// One entry mode as a menu shows it (RsEntryModes.Rows).
    /// </summary>
    public class RsEntryModeRow
    {
        public RsEntryMode Mode { get; set; }
        public string Name { get; set; } = "";
        public string Detail { get; set; } = "";

        /// <summary>How far inside (positive) or outside (negative) the range, as a share of the level.</summary>
        public double Offset { get; set; }
    }
}
