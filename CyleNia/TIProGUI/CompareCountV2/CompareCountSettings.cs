namespace CyleNia.TIProGUI.CompareCountV2
{
    /// <summary>
    /// What a v2 compare count window counts: the classic window's settings (series of alert
    /// strategies, minutes per bar), loaded from and saved to a layout node the same way.
    /// </summary>
    public class CompareCountSettings : Settings
    {
        /// <summary>
        /// The settings a new window starts with: the classic window's sample (new highs against
        /// new lows).
        /// </summary>
        public static CompareCountSettings Defaults()
        {
            CompareCountSettings settings = new CompareCountSettings();
            Settings sample = DecentSample();
            settings.MinutesPerBar = sample.MinutesPerBar;
            settings.AllSeries.AddRange(sample.AllSeries);
            return settings;
        }
    }
}
