namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// A horizontal price line drawn on a chart (an entry, a stop, a target ...).
    /// </summary>
    public class PriceMarker
    {
        public string Id { get; set; } = "";
        public double Price { get; set; }

        /// <summary>The line's colour as "#RRGGBB".</summary>
        public string Color { get; set; } = "#808080";

        public string Tooltip { get; set; } = "";

        /// <summary>The user may drag the line to a new price.</summary>
        public bool Draggable { get; set; }
    }
}
