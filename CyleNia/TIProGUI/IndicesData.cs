namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One index of the main window's strip, as IndexManager hands it over.
    /// </summary>
    public class IndicesData
    {
        public string Symbol { get; set; } = "";

        /// <summary>
        /// Its place on the strip, from the left.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// True for an index the settings name but do not show.
        /// </summary>
        public bool Hidden { get; set; }
    }
}
