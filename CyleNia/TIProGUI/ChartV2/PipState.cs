namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The place and look of one picture-in-picture chart, kept by its owner: the range shown, the
    /// kind of drawing, and where it sits as shares of the area it is given.
    /// </summary>
    public class PipState
    {
        public PipRange Range { get; set; }
        public ChartKind Kind { get; set; } = ChartKind.Candles;

        /// <summary>The left edge, as a share of the area's width.</summary>
        public double X { get; set; }

        /// <summary>The top edge, as a share of the area's height.</summary>
        public double Y { get; set; }

        public double WidthShare { get; set; } = 1;
        public double HeightShare { get; set; } = 1;

        /// <summary>The chart is showing a symbol.</summary>
        public bool Visible { get; set; }
    }
}
