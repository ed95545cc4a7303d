using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    internal sealed class TimoSparkView : FrameworkElement
    {
        private List<DateTime> _times = new List<DateTime>();
        private List<double> _values = new List<double>();
        private int _hover = -1;
        private string _whenEmpty;

        // What he is drawing the occasion out for, rather than answering it in full. Null draws
        // everything — which is how a curve is shown when nobody is being walked through it.
        private DateTime? _reveal;

        // Where each of her trades stood on that day's P/L, whatever those trades looked like.
        private List<TimoTradeView.Mark> _marks = new List<TimoTradeView.Mark>();

        public TimoSparkView()
        {
            Height = 52;
            Margin = new Thickness(0, 8, 0, 0);
            Cursor = Cursors.Cross;

            MouseMove += (s, e) =>
            {
                // Index of the plotted point nearest the cursor, or whatever Nearest returns when
                // there is none.
                _hover = TimoSpark.Nearest(Plot(), e.GetPosition(this).X);
                InvalidateVisual();
            };
            MouseLeave += (s, e) => { _hover = -1; InvalidateVisual(); };
            ToolTip = "Today's P/L, through the day";
        }

        public void SetData(IList<CalrarelTape.Sample> tape)
        {
            var all = (tape ?? new List<CalrarelTape.Sample>()).ToList();

            // It is only ever shown for one day: the day of the latest sample.
            DateTime day = all.Count > 0 ? all[all.Count - 1].At.Date : DateTime.Today;
            // Samples from earlier days are dropped; with an empty tape the day is today and
            // nothing is kept.
            var samples = all.Where(s => s.At.Date == day).ToList();

            _times = samples.Select(s => s.At).ToList();
            _values = samples.Select(s => s.Total).ToList();
            // Trade marks belong to SetTrade's curve, so a day view clears them.
            _marks = new List<TimoTradeView.Mark>();
            _whenEmpty = null;

            InvalidateVisual();
        }

        /// <summary>
        /// Her P/L through one trade — the conversation restates this as her order fills, with
        /// her first trade at zero rather than at today's opening.
        /// </summary>
        /// <param name="whenEmpty">
        /// What to say in the space before there are two prices to join. Null is his own trade;
        /// a step that is waiting on her passes her order instead, because "when you put it on"
        /// is not true of her at all.
        /// </param>
        public void SetTrade(IList<KeyValuePair<DateTime, double>> curve,
                             IList<TimoTradeView.Mark> marks,
                             string whenEmpty = null)
        {
            // SetData sets this back to null so the default empty text returns.
            _whenEmpty = whenEmpty;

            // Sorted by time because ValueAt and the mark placement both scan forward assuming
            // ascending times.
            List<KeyValuePair<DateTime, double>> points = (curve ?? new List<KeyValuePair<DateTime, double>>())
                                                          .OrderBy(p => p.Key).ToList();
            _times = points.Select(p => p.Key).ToList();
            _values = points.Select(p => p.Value).ToList();
            _marks = (marks ?? new List<TimoTradeView.Mark>()).Where(m => m != null).ToList();
            // A new trade starts fully drawn until Reveal is called.
            _reveal = null;

            InvalidateVisual();
        }

        /// <summary>
        /// Where the line is drawn up to, and whether her markers are. Driven by the conversation's
        /// own clock so that what he says happens when the line arrives, not a few seconds before.
        /// </summary>
        public void Reveal(DateTime? until)
        {
            _reveal = until;
            InvalidateVisual();
        }

        /// <summary>Her P/L at an instant — the last total at or before it.</summary>
        public double ValueAt(DateTime at)
        {
            double value = 0;
            // Stops at the first later time, so before the first sample the value is 0; e.g.
            // totals 5 at 10:00 and 8 at 10:05 give 5 at 10:03.
            for (int i = 0; i < _times.Count && _times[i] <= at; i++) value = _values[i];
            return value;
        }

        /// <summary>Where the line has stopped, so the scene can run his off it.</summary>
        public List<KeyValuePair<DateTime, double>> Points()
            => _times.Select((t, i) => new KeyValuePair<DateTime, double>(t, _values[i])).ToList();

        public DateTime? FirstTime => _times.Count > 0 ? _times[0] : (DateTime?)null;
        public DateTime? LastTime => _times.Count > 0 ? _times[_times.Count - 1] : (DateTime?)null;

        private TimoSpark.Plot Plot()
        {
            // Width keeps 8 pixels spare and never drops below 1, so an unmeasured control still
            // fits; 4 is passed as the padding.
            return TimoSpark.Fit(_times, _values, Math.Max(1, ActualWidth - 8), ActualHeight, 4);
        }

        private Brush Find(string key, Brush fallback)
        {
            return TryFindResource(key) as Brush ?? fallback;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A transparent fill makes the whole area hit-testable, so MouseMove fires between
            // line segments.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            Brush muted = Find("TextMutedBrush", Brushes.Gray);

            // One point cannot make a line, so fewer than two shows the waiting text instead.
            if (_values.Count < 2)
            {
                FormattedText empty = Text(_whenEmpty ?? "The P/L graph starts with the first trade.", muted, 11);
                dc.DrawText(empty, new Point(0, (ActualHeight - empty.Height) / 2));
                return;
            }

            TimoSpark.Plot plot = Plot();

            // Zero is the line between profit and loss, so it is drawn rather than hoped on.
            Pen zero = new Pen(Find("LineBrush", Brushes.LightGray), 1) { DashStyle = new DashStyle(new double[] { 3, 3 }, 0) };
            dc.DrawLine(zero, new Point(0, plot.ZeroY), new Point(ActualWidth, plot.ZeroY));

            // How much of it has been drawn, and therefore where it is coloured up to.
            int shown = _reveal == null
                            ? plot.Points.Count
                            : Enumerable.Range(0, _times.Count).Count(i => _times[i] <= _reveal.Value);
            // A reveal earlier than the first sample draws only the zero line.
            if (shown < 1) return;

            // Colour follows the latest revealed value, not the final one, so the line can turn
            // from loss to gain as it is revealed.
            Brush stroke = _values[shown - 1] >= 0 ? Find("GainBrush", Brushes.SeaGreen) : Find("LossBrush", Brushes.IndianRed);

            // Join only the points that have actually happened. The rest is still air, and the
            // line should not know what is coming.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(plot.Points[0].X, plot.Points[0].Y), false, false);
                for (int i = 1; i < shown; i++)
                    ctx.LineTo(new Point(plot.Points[i].X, plot.Points[i].Y), true, true);
            }
            geometry.Freeze();

            // A line being revealed is drawn thicker, with a bigger tip, than a finished one.
            dc.DrawGeometry(null, new Pen(stroke, _reveal == null ? 2 : 2.5) { LineJoin = PenLineJoin.Round }, geometry);

            TimoSpark.Point2 tip = plot.Points[shown - 1];
            dc.DrawEllipse(stroke, new Pen(Find("SurfaceBrush", Brushes.White), 2), new Point(tip.X, tip.Y),
                           _reveal == null ? 4 : 5.5, _reveal == null ? 4 : 5.5);

            // Her round-trips, so she can see at a glance how much of the day she spent in and out.
            if (_marks.Count > 0 && _times.Count >= 2)
            {
                // Span is at least one tick, so a curve whose first and last times match does not
                // divide by zero.
                double t0 = _times[0].Ticks, span = Math.Max(1, (double)_times[_times.Count - 1].Ticks - t0);
                double width = Math.Max(1, ActualWidth - 8);

                foreach (TimoTradeView.Mark m in _marks)
                {
                    // Marks outside the curve's time range are not drawn.
                    if (m.At < _times[0] || m.At > _times[_times.Count - 1] || (_reveal != null && m.At > _reveal.Value)) continue;

                    // Two coordinates: where it falls in the day, and where the total stood.
                    int idx = 0;
                    while (idx + 1 < _times.Count && _times[idx + 1] <= m.At) idx++;
                    // X is proportional to time; Y snaps to the last sample at or before the mark,
                    // matching ValueAt.
                    var at = new Point((m.At.Ticks - t0) / span * width, plot.Points[idx].Y);

                    Brush fill = m.Letter == "$" ? Find("GainBrush", Brushes.SeaGreen)
                                : m.Letter == "S" ? Find("TextBrush", Brushes.Black)
                                : Find("AccentBrush", Brushes.SteelBlue);

                    dc.DrawEllipse(fill, new Pen(Find("SurfaceBrush", Brushes.White), 1.5), at, 7, 7);
                    FormattedText letter = Text(m.Letter, Find("SurfaceBrush", Brushes.White), 9.5);
                    dc.DrawText(letter, new Point(at.X - letter.Width / 2, at.Y - letter.Height / 2));
                }
            }

            // The hover index can be stale after new data, so it is range-checked against the
            // current plot.
            if (_hover >= 0 && _hover < plot.Points.Count)
            {
                TimoSpark.Point2 point = plot.Points[_hover];
                dc.DrawLine(new Pen(muted, 1), new Point(point.X, 0), new Point(point.X, ActualHeight));
                dc.DrawEllipse(stroke, null, new Point(point.X, point.Y), 3.5, 3.5);

                FormattedText label = Text(_times[_hover].ToString("h:mm tt", CultureInfo.InvariantCulture) + "   " + TimoCalls.Money(_values[_hover], true),
                                          Find("TextBrush", Brushes.Black), 11.5);
                // Keeps the chip to the right of the cursor but pulls it back so it never runs
                // past the right edge or below 0.
                double x = Math.Min(Math.Max(0, point.X + 8), Math.Max(0, ActualWidth - label.Width - 6));

                Rect chip = new Rect(x - 4, 0, label.Width + 8, label.Height + 2);
                dc.DrawRoundedRectangle(Find("BgBrush", Brushes.White), new Pen(Find("LineBrush", Brushes.LightGray), 1), chip, 3, 3);
                dc.DrawText(label, new Point(x, 1));
            }
        }

        private FormattedText Text(string s, Brush brush, double size)
        {
            return new FormattedText(s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                     new Typeface("Segoe UI"), size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
