/*
 * Draws a horizontal bar chart of position values, with losses extending left and profits
 * extending right of a fixed-width symbol column centred on the zero point. SetData sorts the bars
 * by value, largest first, and sizes the element's Height to the row count. OnRender lays the rows
 * out top-down in that same order, so the row index computed in OnMouseLeftButtonUp maps back to
 * the same list. Rendering derives a pixels-per-unit scale and the zero column's position from the
 * value range, draws each bar with its symbol and value label, then adds an axis of rounded ticks.
 * Colours come from resources, with hard-coded fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvvoTia.BrokeragePlusV2
{
    internal sealed class PositionBarsChart : FrameworkElement
    {
        private static readonly SymbolLogoConverter Logos = new SymbolLogoConverter();

        private const double RowHeight = 26;
        private const double LabelWidth = 96;
        private const double AxisHeight = 22;
        private const double ValueGap = 8;
        private const double HeaderHeight = 22;
        private const double LogoSize = 14;
        private const double LogoGap = 6;
        /// <summary>
        /// Fill alpha fractions: open bars are filled at half opacity and closed ones at 0.16, so
        /// closed rows read as faded.
        /// </summary>
        private const double OpenFill = 0.50;
        private const double ClosedFill = 0.16;

        /// <summary>
        /// After SetData this list is sorted by Value descending, and both the render and click
        /// handlers index it by row.
        /// </summary>
        private List<PositionBar> _bars = new List<PositionBar>();
        private string _emptyText = "No open positions";

        public PositionBarsChart()
        {
            UpDownRepaint.Watch(this);
        }

        // Raised with the clicked row's symbol, or null outside the rows.
        public event Action<string> RowClicked;

        /// <summary>
        /// A null list is treated as empty. Height reserves one row per bar plus header, axis and 8
        /// px of padding, and is never below 60; for 3 bars that is 3*26+22+22+8 = 130.
        /// </summary>
        public void SetData(List<PositionBar> bars, string emptyText)
        {
            _bars = bars ?? new List<PositionBar>();
            _emptyText = emptyText;
            _bars = _bars.OrderByDescending(b => b.Value).ToList();
            Height = Math.Max(60, _bars.Count * RowHeight + HeaderHeight + AxisHeight + 8);
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Rows start 4 px below the header, matching rowTop in OnRender, so a click at Y = 60
            // gives floor((60-22-4)/26) = 1, the second row. A click in the header gives a
            // negative index and one below the last row an index past the end; both are reported
            // as null.
            int index = (int)Math.Floor((e.GetPosition(this).Y - HeaderHeight - 4) / RowHeight);
            RowClicked?.Invoke(index >= 0 && index < _bars.Count ? _bars[index].Symbol : null);
        }

        /// <summary>
        /// Looks the key up through the element's resource chain and falls back to a new solid
        /// brush when the key is missing or does not hold a Brush.
        /// </summary>
        private Brush Token(string key, Color fallback)
        {
            return TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);
        }

        private static string Money(double value)
        {
            return (string)new MoneyConverter().Convert(value, null, null, CultureInfo.InvariantCulture);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            // Transparent fill so the whole surface is hit-testable.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface("Segoe UI");

            // Bold text uses the SemiBold weight of the same font family rather than Bold.
            FormattedText Text(string s, double size, Brush brush, bool bold = false)
            {
                return new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    bold ? new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal) : typeface,
                    size, brush, pixelsPerDip);
            }

            Brush secondary = Token("TextBrush", Colors.White);
            Brush muted = Token("TextDimBrush", Colors.Gray);
            Brush green = Token("GainBrush", Color.FromRgb(63, 185, 80));
            Brush red = Token("LossBrush", Color.FromRgb(229, 83, 75));
            // With no bars the message is centred horizontally 20 px from the top and nothing else
            // is drawn, which also keeps the Min and Max calls below from running on an empty
            // list.
            if (_bars.Count == 0)
            {
                FormattedText empty = Text(_emptyText, 12,
                    Token("TextMutedBrush", Colors.Gray), false);
                dc.DrawText(empty, new Point((width - empty.Width) / 2, 20));
                return;
            }
            double chartTop = HeaderHeight + _bars.Count * RowHeight;
            // Both ends of the range include zero, so the zero column always lies inside the
            // scale; when every value is zero the span is forced to 1 to avoid dividing by zero.
            double minValue = (double)Math.Min(0m, _bars.Min(b => b.Value));
            double maxValue = (double)Math.Max(0m, _bars.Max(b => b.Value));
            double span = maxValue - minValue;
            if (span <= 0) span = 1;
            // Leave room for the value labels at either edge.
            double leftLabel = minValue < 0
                ? Text(Money(minValue), 11, secondary, false).Width + 16 : 0;
            double rightLabel = maxValue > 0
                ? Text(Money(maxValue), 11, secondary, false).Width + 16 : 0;
            // Scale the bars to the available width.
            double unit = Math.Max(40, width - LabelWidth - leftLabel - rightLabel) / span;
            // unit is pixels per money unit, with at least 40 px left for the bars. For width 600,
            // label allowances 60 and 70, min -50 and max 150: unit = (600-96-60-70)/200 = 1.87,
            // and zeroX = 60 + 50*1.87 + 48 = 201.5. A -50 bar then starts at 201.5-48-93.5 = 60,
            // just after the left label space.
            double zeroX = leftLabel + (-minValue * unit) + LabelWidth / 2;
            var gridPen = new Pen(Token("GridLineBrush", Color.FromArgb(42, 255, 255, 255)), 1);
            gridPen.Freeze();
            Brush labelFrame = Token("InsetBrush", Color.FromRgb(26, 26, 28));
            // The inset column behind the symbols is LabelWidth wide and centred on zeroX; bars
            // begin at its edges, so it separates losses from profits.
            dc.DrawRectangle(labelFrame, null, new Rect(zeroX - LabelWidth / 2, 0, LabelWidth, chartTop));
            // Rounding and adding 0.5 centres the 1 px line on a device pixel, so it renders
            // crisp.
            dc.DrawLine(gridPen, new Point(Math.Round(zeroX) + 0.5, 0),
                new Point(Math.Round(zeroX) + 0.5, chartTop));
            // Sign headers on each side of the zero column.
            FormattedText negative = Text("LOSS", 9, red, true);
            dc.DrawText(negative, new Point(zeroX - LabelWidth / 2 - 8 - negative.Width,
                (HeaderHeight - negative.Height) / 2));
            FormattedText origin = Text("$0.00", 9, muted, true);
            dc.DrawText(origin, new Point(zeroX - origin.Width / 2, (HeaderHeight - origin.Height) / 2));
            FormattedText positive = Text("PROFIT", 9, green, true);
            dc.DrawText(positive, new Point(zeroX + LabelWidth / 2 + 8,
                (HeaderHeight - positive.Height) / 2));
            for (int i = 0; i < _bars.Count; i++)
            {
                PositionBar bar = _bars[i];
                // Matches the offset in the hit test of OnMouseLeftButtonUp; changing one requires
                // changing the other.
                double rowTop = HeaderHeight + 4 + i * RowHeight;
                double centreY = rowTop + RowHeight / 2;
                if (bar.Selected)
                {
                    dc.DrawRectangle(Token("AccentBrushSoft", Color.FromArgb(0x33, 0x4e, 0xc9, 0xb0)), null,
                        new Rect(0, rowTop, width, RowHeight));
                }
                double barWidth = Math.Abs((double)bar.Value) * unit;
                bool profit = bar.Value >= 0;
                // Bars with a value of zero or more grow right from the column's right edge, and
                // loss bars end at its left edge. A zero-valued bar still gets the 2 px minimum
                // width.
                double barLeft = profit ? zeroX + LabelWidth / 2
                    : zeroX - LabelWidth / 2 - barWidth;
                var barRect = new Rect(barLeft, rowTop + 4, Math.Max(2, barWidth), RowHeight - 9);
                Brush sign = profit ? green : red;
                // Closed and open bars share the same outline; only the fill opacity differs.
                if (bar.Closed)
                {
                    Brush closedFill = Fade(sign, ClosedFill);
                    var closedOutline = new Pen(sign, 1.25);
                    closedOutline.Freeze();
                    dc.DrawRoundedRectangle(closedFill, closedOutline, Deflate(barRect), 2, 2);
                }
                else
                {
                    var openOutline = new Pen(sign, 1.25);
                    openOutline.Freeze();
                    dc.DrawRoundedRectangle(Fade(sign, OpenFill), openOutline, Deflate(barRect), 2, 2);
                }
                // Symbol logo with the ticker beside it; plain text without a logo.
                Brush symbolBrush = bar.Closed ? Token("TextDimBrush", Colors.Gray)
                    : bar.Focused ? secondary : Token("TextMutedBrush", Colors.Gray);
                // Closed rows use the dim brush whatever their focus; focused open rows get the
                // primary text brush and the bold weight.
                FormattedText symbol = Text(bar.Symbol, 11, symbolBrush, bar.Focused);
                double labelX = zeroX - LabelWidth / 2 + 8;
                if (Logos.Convert(bar.Symbol, null, null, CultureInfo.InvariantCulture) is ImageSource logo && logo.Width > 0)
                {
                    // Skip logos that are still downloading.
                    if (!(logo is BitmapImage logoBitmap && logoBitmap.IsDownloading))
                    {
                        dc.DrawImage(logo, new Rect(labelX, centreY - LogoSize / 2, LogoSize, LogoSize));
                        // The ticker shifts right by 20 px, the logo plus the gap, only when a
                        // logo was actually drawn.
                        labelX += LogoSize + LogoGap;
                    }
                }
                dc.DrawText(symbol, new Point(labelX, centreY - symbol.Height / 2));
                // Closed positions get their ticker struck through across the text's measured
                // width.
                if (bar.Closed)
                {
                    double y = Math.Round(centreY) + 0.5; // crisp single px
                    var strike = new Pen(symbolBrush, 1);
                    strike.Freeze();
                    dc.DrawLine(strike, new Point(labelX, y), new Point(labelX + symbol.Width, y));
                }
                FormattedText value = Text(Money((double)bar.Value), 11,
                    profit ? green : red, true);
                // The value label sits ValueGap beyond the bar's outer end: to the right of
                // profits and to the left of losses.
                double valueX = profit ? barRect.Right + ValueGap : barRect.Left - ValueGap - value.Width;
                dc.DrawText(value, new Point(valueX, centreY - value.Height / 2));
            }
            // Horizontal axis ticks at a rounded step of about a fifth of the
            // span, skipping ticks that would land off the rendered width.
            double step = NiceStep(span / 5);
            Brush axisMuted = muted;
            // Ticks start at the first multiple of step at or above minValue. In the example
            // above, span 200 gives NiceStep(40) = 50, so the ticks are -50, 0, 50, 100 and 150.
            for (double tick = Math.Ceiling(minValue / step) * step;
                 tick <= maxValue; tick += step)
            {
                // Non-zero ticks are pushed half the label column outward, so they line up with
                // bar ends, which start at the column edges rather than at zeroX.
                double tickX = zeroX + tick * unit + (tick > 0 ? LabelWidth / 2 : tick < 0 ? -LabelWidth / 2 : 0);
                if (tickX < 0 || tickX > width) continue;
                dc.DrawLine(gridPen, new Point(Math.Round(tickX) + 0.5, chartTop),
                    new Point(Math.Round(tickX) + 0.5, chartTop + 4));
                FormattedText label = Text(Money(tick), 9, axisMuted, false);
                dc.DrawText(label, new Point(Math.Min(width - label.Width,
                    Math.Max(0, tickX - label.Width / 2)), chartTop + 6));
            }
        }

        /// <summary>
        /// Only a SolidColorBrush keeps its colour; any other brush fades to gray. The new alpha
        /// replaces the source alpha, so an opacity of 0.5 gives 127.
        /// </summary>
        private static Brush Fade(Brush brush, double opacity)
        {
            Color color = (brush as SolidColorBrush)?.Color ?? Colors.Gray;
            color.A = (byte)(255 * opacity);
            var faded = new SolidColorBrush(color);
            faded.Freeze();
            return faded;
        }

        /// <summary>
        /// Insets the rect by half a pixel on every side so the outline stroke sits closer to the
        /// bar's footprint. Rects 2 px wide or less, such as a minimum-width bar, are returned
        /// unchanged.
        /// </summary>
        private static Rect Deflate(Rect rect)
        {
            return rect.Width > 2 ? new Rect(rect.X + 0.5, rect.Y + 0.5,
                rect.Width - 1, rect.Height - 1) : rect;
        }

        private static double NiceStep(double raw)
        {
            // Rounds the raw step up to 1, 2, 2.5, 5 or 10 times its power of ten. For example, 40
            // has magnitude 10 and normalized value 4, giving 50; 0.3 has magnitude 0.1 and
            // normalized value 3, giving 0.5. Non-positive input returns 1.
            if (raw <= 0) return 1;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double normalized = raw / magnitude;
            return (normalized <= 1 ? 1 : normalized <= 2 ? 2
                : normalized <= 2.5 ? 2.5 : normalized <= 5 ? 5 : 10) * magnitude;
        }
    }
}
