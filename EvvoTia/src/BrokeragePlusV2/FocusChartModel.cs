using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>A single OHLCV bar for the focus chart.</summary>
    internal sealed class FocusCandle
    {
        public DateTime Time;
        public double Open, High, Low, Close;
        public double Volume;
    }

    /// <summary>A filled-trade marker for the focus chart.</summary>
    internal sealed class FocusFill
    {
        public DateTime Time;
        public double Price;
        public bool Buy;
        /// <summary>
        /// Shares is decimal while Price is double, so share counts keep exact fractional values.
        /// </summary>
        public decimal Shares;
    }

    /// <summary>A labelled price line that can be drawn on the chart, optionally
    /// dashed or draggable, with an arbitrary attached object.</summary>
    internal sealed class FocusLevel
    {
        public string Label;
        public double Price;
        /// <summary>
        /// Color is a plain string, and this type sets no format for it.
        /// </summary>
        public string Color;
        public bool Dashed;
        public bool Draggable;
        /// <summary>
        /// Tag is an arbitrary object attached to the line, of no type fixed here.
        /// </summary>
        public object Tag;
    }
}
