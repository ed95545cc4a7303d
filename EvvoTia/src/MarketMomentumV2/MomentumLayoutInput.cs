using System;
using System.Windows;

namespace EvvoTia.MarketMomentumV2
{
    /// <summary>
    /// Everything the chart layout reads from the window besides the size it has been given.
    ///
    /// Kept apart from the plan so the layout is testable off-screen.
    /// </summary>
    public sealed class MomentumLayoutInput
    {
        /// <summary>The client space the bars share.</summary>
        public double Width;

        /// <summary>See <see cref="Width"/>.</summary>
        public double Height;

        /// <summary>The arrangement the window is in now.</summary>
        public MomentumArrangement Previous;

        /// <summary>Whether a footer line is to be laid out.</summary>
        public bool HasFooter;

        /// <summary>The scale applied to the chart's text; 1 at the size the layout is worked in.</summary>
        public double TextScale = 1;

        /// <summary>Each window's share: NaN where none has been read yet.</summary>
        public double[] Share = new double[] { double.NaN, double.NaN, double.NaN };

        /// <summary>The text on each gain side.</summary>
        public string[] GainText = new string[3];

        /// <summary>See <see cref="GainText"/>.</summary>
        public string[] LossText = new string[3];

        /// <summary>The figure each side's text reads against: "7.1%", or empty while none has been read yet.</summary>
        public string[] GainDetail = new string[3];

        /// <summary>See <see cref="GainDetail"/>.</summary>
        public string[] LossDetail = new string[3];

        /// <summary>The width of a string at a size, bold or not.</summary>
        public Func<string, double, bool, double> Measure = EstimateWidth;

        /// <summary>A rough width for a string that has not been measured.</summary>
        public static double EstimateWidth(string text, double size, bool bold)
        {
            // A crude per-character guess: "12 highs" at size 10, bold, is 8 * 10 * 0.6 = 48.
            return string.IsNullOrEmpty(text) ? 0 : text.Length * size * (bold ? 0.6 : 0.55);
        }
    }

    /// <summary>One window's bar, with the text that runs beside it.</summary>
    public sealed class MomentumBarPlan
    {
        /// <summary>The window's label.</summary>
        public string Caption;

        /// <summary>The bar itself.</summary>
        public Rect Bar;

        /// <summary>Where the gain half's own text goes.</summary>
        public Rect Gain;

        /// <summary>See <see cref="Gain"/>: the loss half's own text.</summary>
        public Rect Loss;

        /// <summary>Whether the market has produced a reading for this window.</summary>
        public bool Known;

        /// <summary>The space for the caption, or Empty where there is none.</summary>
        public Rect CaptionSlot = Rect.Empty;

        /// <summary>The gain side's number, or Empty when there is none.</summary>
        public Rect GainNumber = Rect.Empty;

        /// <summary>See <see cref="GainNumber"/>: the loss side's number.</summary>
        public Rect LossNumber = Rect.Empty;

        /// <summary>The gain side's share.</summary>
        public Rect GainDetail = Rect.Empty;

        /// <summary>See <see cref="GainDetail"/>: the loss side's share.</summary>
        public Rect LossDetail = Rect.Empty;
    }

    /// <summary>
    /// What the chart's layout came out as, in screen pixels.
    /// </summary>
    public sealed class MomentumPlan
    {
        /// <summary>The arrangement the layout chose.</summary>
        public MomentumArrangement Arrangement;

        /// <summary>The client area, to build every figure of the drawing against.</summary>
        public double Width;

        /// <summary>See <see cref="Width"/>.</summary>
        public double Height;

        /// <summary>The whole gauge.</summary>
        public Rect Gauge;

        /// <summary>Each window's bar.</summary>
        public MomentumBarPlan[] Bars = new MomentumBarPlan[3];

        /// <summary>Empty when there is no footer to draw.</summary>
        public Rect Footer = Rect.Empty;

        /// <summary>The numbers' text size.</summary>
        public double NumberSize;

        /// <summary>The details' text size.</summary>
        public double DetailSize;

        /// <summary>The captions' text size.</summary>
        public double CaptionSize;

        /// <summary>The footer's text size.</summary>
        public double FooterSize;

        /// <summary>The corner radius of the drawing.</summary>
        public double Corner;

        /// <summary>Whether the captions are centred.</summary>
        public bool CaptionsCentered;
    }
}
