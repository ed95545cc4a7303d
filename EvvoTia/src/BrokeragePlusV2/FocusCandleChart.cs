using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The candle chart of the Focus Chart pane and of the Money Machine's visual plan: candles
    /// with the chosen number on screen, labelled price lines (a draggable one moves a stop), fill
    /// markers, and the value area, trend line and VWAP overlays. It scrolls back through
    /// history with the wheel (Shift) or by dragging, and double-click returns to the newest
    /// candles. The scale it last drew with is kept in <see cref="LastScale"/>, so a layer on top
    /// (RiskLayerChart) can draw in the same coordinates.
    /// </summary>
    internal class FocusCandleChart : FrameworkElement
    {
        private const double AxisWidth = 54;
        private const double LeftPad = 4;
        private const double BottomPad = 16;
        private const double LineHitPixels = 5;
        private const int ProfileBins = 30;
        private const double ValueAreaShare = 0.7;

        /// <summary>The mapping between bars and prices and the chart's pixels.</summary>
        public struct Scale
        {
            /// <summary>
            /// False in a default Scale. Nothing may be mapped with an invalid scale.
            /// </summary>
            public bool Valid;
            /// <summary>Index of the leftmost bar on screen.</summary>
            public int First;
            /// <summary>Left edge of the first slot.</summary>
            public double X0;
            /// <summary>Width of one bar's slot.</summary>
            public double Slot;
            public double PlotWidth;
            public double PlotHeight;
            public double Min;
            public double Max;

            /// <summary>Centre of a bar's slot; bar is an index into the candles (fractions allowed).</summary>
            public double X(double bar) { return X0 + (bar - First) * Slot + Slot / 2; }

            /// <summary>
            /// Max maps to the top (0) and Min to PlotHeight. The 1e-9 guards a flat range.
            /// Example: Min 100, Max 110, PlotHeight 200 gives price 105 at y 100.
            /// </summary>
            public double Y(double price) { return (Max - price) / Math.Max(1e-9, Max - Min) * PlotHeight; }

            /// <summary>
            /// Inverse of Y: with the same numbers, y 100 gives 105.
            /// </summary>
            public double Price(double y) { return Max - y / Math.Max(1e-9, PlotHeight) * (Max - Min); }
        }

        private List<FocusCandle> _candles = new List<FocusCandle>();
        private List<FocusLevel> _levels = new List<FocusLevel>();
        private List<FocusFill> _fills = new List<FocusFill>();
        private string _emptyText = "";
        private int _shown = 60;
        private bool _daily;
        private int _back;
        private FocusLevel _dragging;
        private double _dragPrice;
        private Point? _panFrom;
        private int _panBack;

        /// <summary>The scale changed (each time the chart draws).</summary>
        public event Action ScaleChanged;

        /// <summary>The chart moved away from, or back to, the newest candles.</summary>
        public event Action ScrolledBackChanged;

        /// <summary>A draggable line was dropped at a new price.</summary>
        public event Action<FocusLevel, double> LevelDragged;

        public FocusCandleChart()
        {
            Focusable = false;
            // Lines and labels outside the range would otherwise be drawn past the element's
            // edges.
            ClipToBounds = true;
        }

        public IList<FocusCandle> Candles { get { return _candles; } }

        public Scale LastScale { get; private set; }

        public bool ShowValueArea { get; set; }
        /// <summary>Value area from time spent at each price instead of volume traded there.</summary>
        public bool ValueAreaByTime { get; set; }
        /// <summary>Value area from the session's candles only (since <see cref="SessionStart"/>).</summary>
        public bool ValueAreaSession { get; set; }
        public bool ShowRegression { get; set; }
        public bool ShowVwap { get; set; }
        /// <summary>Draw the last-price line in a neutral colour rather than the last-price one.</summary>
        public bool LastPriceNeutral { get; set; }
        public DateTime SessionStart { get; set; }
        /// <summary>Candles the value area is built from when it has its own (finer) history.</summary>
        public List<FocusCandle> ProfileCandles { get; set; } = new List<FocusCandle>();
        /// <summary>Empty slots kept to the right of the newest candle.</summary>
        public int FutureSlots { get; set; }
        /// <summary>Prices the vertical range always takes in.</summary>
        public double[] KeepInView { get; set; } = new double[0];

        /// <summary>True while older candles are on screen instead of the newest.</summary>
        public bool ScrolledBack { get { return _back > 0; } }

        /// <summary>Shows new data; <paramref name="shown"/> is how many candles fit on screen.</summary>
        public void SetData(List<FocusCandle> candles, List<FocusLevel> levels, string emptyText, int shown, bool daily, List<FocusFill> fills = null)
        {
            _candles = candles ?? new List<FocusCandle>();
            _levels = levels ?? new List<FocusLevel>();
            _fills = fills ?? new List<FocusFill>();
            _emptyText = emptyText ?? "";
            // At least 2, so the slot width divisor is never below 2.
            _shown = Math.Max(2, shown);
            _daily = daily;
            // Clamps the scroll offset again for the new candle count. This may raise
            // ScrolledBackChanged.
            SetBack(_back);
            InvalidateVisual();
        }

        /// <summary>Moves through history by a number of bars; negative goes back to older candles.</summary>
        public void Scroll(int bars)
        {
            // _back counts the newer bars hidden to the right, so a positive count moves toward
            // the newest candles.
            SetBack(_back - bars);
            InvalidateVisual();
        }

        /// <summary>Back to the newest candles.</summary>
        public void ResetScroll()
        {
            SetBack(0);
            InvalidateVisual();
        }

        /// <summary>Wheel over the chart's area: scrolls by a quarter of the candles on screen.</summary>
        public void ForwardWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            // Wheel up goes back in time, by at least one bar. Example: 60 candles shown scroll 15
            // bars per notch.
            Scroll((e.Delta > 0 ? -1 : 1) * Math.Max(1, _shown / 4));
        }

        private void SetBack(int back)
        {
            bool was = ScrolledBack;
            // Keeps _back in [0, count − shown], so the screen is always full. Example: 100
            // candles with 60 shown allow 0 to 40. With no more candles than shown it is always 0.
            _back = Math.Max(0, Math.Min(back, Math.Max(0, _candles.Count - _shown)));
            if (was != ScrolledBack)
                ScrolledBackChanged?.Invoke();
        }

        private Brush Resource(string key, Brush fallback)
        {
            // Keys may be null or empty (level colours). The fallback is used then, and also when
            // no brush has that key.
            return (string.IsNullOrEmpty(key) ? null : TryFindResource(key) as Brush) ?? fallback;
        }

        private Scale Measure()
        {
            var scale = new Scale();
            double w = ActualWidth, h = ActualHeight;
            int count = _candles.Count;
            // Without candles, or below 40×30 pixels, the scale stays invalid and only the empty
            // text is drawn.
            if (count == 0 || w < 40 || h < 30)
                return scale;
            int last = count - 1 - _back;
            int first = Math.Max(0, last - _shown + 1);
            scale.First = first;
            scale.X0 = LeftPad;
            scale.PlotWidth = Math.Max(10, w - AxisWidth - LeftPad);
            scale.PlotHeight = Math.Max(10, h - BottomPad);
            // Future slots exist only at the newest candles. They narrow each slot so the newest
            // candle sits left of the right edge.
            scale.Slot = scale.PlotWidth / Math.Max(2, _shown + (_back == 0 ? FutureSlots : 0));
            var visible = _candles.Skip(first).Take(last - first + 1).ToList();
            double min = visible.Min(c => c.Low), max = visible.Max(c => c.High);
            foreach (double p in (KeepInView ?? new double[0]).Concat(_levels.Select(l => l.Price)))
            {
                // Non-positive prices are skipped. So are prices more than 50% away from the
                // candle high, so that one far line cannot flatten the candles. Example: with a
                // high of 100, 60 widens the range but 40 and 160 do not.
                if (p <= 0 || (max > 0 && Math.Abs(p - max) > max * 0.5))
                    continue;
                min = Math.Min(min, p);
                max = Math.Max(max, p);
            }
            // At least 0.05% of max or 0.01, so a flat range still has height. Example: 99–101
            // gives a pad of 0.12.
            double pad = Math.Max((max - min) * 0.06, Math.Max(max * 0.0005, 0.01));
            scale.Min = min - pad;
            scale.Max = max + pad;
            scale.Valid = true;
            return scale;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            // Transparent fill makes the whole area hit-testable, so the mouse handlers get events
            // between candles.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var face = new Typeface("Segoe UI");
            Brush text = Resource("TextMutedBrush", Brushes.Gray);
            FormattedText Label(string s, Brush brush) =>
                new FormattedText(s ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, 10.5, brush, dip);

            Scale scale = Measure();
            // Stored before the early return, so a layer on top also learns when there is no valid
            // scale.
            LastScale = scale;
            if (!scale.Valid)
            {
                var empty = Label(_emptyText, text);
                dc.DrawText(empty, new Point(Math.Max(0, (w - empty.Width) / 2), Math.Max(0, (h - empty.Height) / 2)));
                ScaleChanged?.Invoke();
                return;
            }
            int last = _candles.Count - 1 - _back;
            var visible = Enumerable.Range(scale.First, last - scale.First + 1).ToList();

            // Price grid and axis.
            var gridPen = new Pen(Resource("GridLineBrush", Brushes.DimGray), 1);
            for (int i = 0; i <= 4; i++)
            {
                double price = scale.Min + (scale.Max - scale.Min) * i / 4;
                double y = scale.Y(price);
                dc.DrawLine(gridPen, new Point(scale.X0, y), new Point(scale.X0 + scale.PlotWidth, y));
                dc.DrawText(Label(price.ToString(price < 10 ? "0.00##" : "0.00", CultureInfo.CurrentCulture), text), new Point(scale.X0 + scale.PlotWidth + 4, y - 7));
            }

            // Drawn before the candles so they paint over the shading.
            if (ShowValueArea)
                DrawValueArea(dc, scale, visible);

            // Candles.
            Brush up = Resource("GainBrush", Brushes.SeaGreen), down = Resource("LossBrush", Brushes.IndianRed);
            double body = Math.Max(1, scale.Slot * 0.7);
            foreach (int i in visible)
            {
                FocusCandle c = _candles[i];
                // An unchanged close counts as up.
                Brush brush = c.Close >= c.Open ? up : down;
                double x = scale.X(i);
                dc.DrawLine(new Pen(brush, 1), new Point(x, scale.Y(c.High)), new Point(x, scale.Y(c.Low)));
                double top = scale.Y(Math.Max(c.Open, c.Close)), bottom = scale.Y(Math.Min(c.Open, c.Close));
                // At least one pixel tall, so a candle whose open equals its close still shows a
                // body.
                dc.DrawRectangle(brush, null, new Rect(x - body / 2, top, body, Math.Max(1, bottom - top)));
            }

            if (ShowVwap)
                DrawVwap(dc, scale, visible);
            if (ShowRegression)
                DrawRegression(dc, scale, visible);

            // Time labels under the first and last candle.
            string format = _daily ? "MMM d" : "HH:mm";
            dc.DrawText(Label(_candles[scale.First].Time.ToString(format, CultureInfo.CurrentCulture), text), new Point(scale.X0, scale.PlotHeight + 1));
            var end = Label(_candles[last].Time.ToString(format, CultureInfo.CurrentCulture), text);
            dc.DrawText(end, new Point(Math.Max(scale.X0, scale.X(last) - end.Width / 2), scale.PlotHeight + 1));

            // Fills: a triangle under (buy) or over (sell) the price.
            DateTime from = _candles[scale.First].Time, to = _candles[last].Time;
            // The time window reaches one day (daily) or 60 minutes past the newest visible
            // candle's time, so fills within that candle's period still show.
            foreach (FocusFill fill in _fills.Where(f => f.Time >= from && f.Time <= to.AddDays(_daily ? 1 : 0).AddMinutes(_daily ? 0 : 60)))
            {
                // The candle at or before the fill. The time filter guarantees the first visible
                // one qualifies.
                int bar = visible.LastOrDefault(i => _candles[i].Time <= fill.Time);
                double x = scale.X(bar), y = scale.Y(fill.Price);
                // A buy triangle sits below the price pointing up, a sell above pointing down, 2
                // pixels off the price.
                double tip = fill.Buy ? y + 2 : y - 2, baseY = fill.Buy ? y + 9 : y - 9;
                var triangle = new StreamGeometry();
                using (StreamGeometryContext g = triangle.Open())
                {
                    g.BeginFigure(new Point(x, tip), true, true);
                    g.LineTo(new Point(x - 5, baseY), true, false);
                    g.LineTo(new Point(x + 5, baseY), true, false);
                }
                dc.DrawGeometry(fill.Buy ? up : down, null, triangle);
            }

            // Price lines.
            foreach (FocusLevel level in _levels)
            {
                // The line being dragged follows the mouse, while its level keeps the old price
                // until dropped.
                double price = level == _dragging ? _dragPrice : level.Price;
                if (price < scale.Min || price > scale.Max)
                    continue;
                double y = scale.Y(price);
                Brush brush = Resource(level.Color, text);
                var pen = new Pen(brush, level.Draggable ? 1.5 : 1);
                if (level.Dashed)
                    pen.DashStyle = DashStyles.Dash;
                dc.DrawLine(pen, new Point(scale.X0, y), new Point(scale.X0 + scale.PlotWidth, y));
                dc.DrawText(Label((level.Label ?? "") + " " + price.ToString("0.00", CultureInfo.CurrentCulture), brush), new Point(scale.X0 + 2, y - 14));
            }

            // Last price.
            double lastPrice = _candles[_candles.Count - 1].Close;
            if (lastPrice >= scale.Min && lastPrice <= scale.Max)
            {
                Brush brush = Resource(LastPriceNeutral ? "TextDimBrush" : "LastPriceBrush", text);
                double y = scale.Y(lastPrice);
                dc.DrawLine(new Pen(brush, 1) { DashStyle = DashStyles.Dot }, new Point(scale.X0, y), new Point(scale.X0 + scale.PlotWidth, y));
                dc.DrawText(Label(lastPrice.ToString("0.00", CultureInfo.CurrentCulture), brush), new Point(scale.X0 + scale.PlotWidth + 4, y - 7));
            }
            ScaleChanged?.Invoke();
        }

        private void DrawVwap(DrawingContext dc, Scale scale, List<int> visible)
        {
            double volume = 0, paid = 0;
            var points = new List<Point>();
            foreach (int i in visible)
            {
                FocusCandle c = _candles[i];
                // Accumulates from the first visible candle, so the line changes as the chart
                // scrolls. Points begin once any volume is seen.
                double typical = (c.High + c.Low + c.Close) / 3;
                volume += c.Volume;
                paid += typical * c.Volume;
                if (volume > 0)
                    points.Add(new Point(scale.X(i), scale.Y(paid / volume)));
            }
            DrawPolyline(dc, points, new Pen(Resource("TrendBrush", Brushes.Goldenrod), 1.2));
        }

        private void DrawRegression(DrawingContext dc, Scale scale, List<int> visible)
        {
            int n = visible.Count;
            if (n < 2)
                return;
            // Least squares of close against bar index.
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            foreach (int i in visible)
            {
                double y = _candles[i].Close;
                sx += i; sy += y; sxx += (double)i * i; sxy += i * y;
            }
            double d = n * sxx - sx * sx;
            if (Math.Abs(d) < 1e-9)
                return;
            double slope = (n * sxy - sx * sy) / d, offset = (sy - slope * sx) / n;
            int a = visible[0], b = visible[n - 1];
            dc.DrawLine(new Pen(Resource("AccentBrush", Brushes.SteelBlue), 1.2) { DashStyle = DashStyles.Dash },
                new Point(scale.X(a), scale.Y(offset + slope * a)), new Point(scale.X(b), scale.Y(offset + slope * b)));
        }

        /// <summary>
        /// The value area: the prices around the point of control (where most volume, or time,
        /// was spent) that hold 70% of it, shaded, with the point of control drawn as a line.
        /// </summary>
        private void DrawValueArea(DrawingContext dc, Scale scale, List<int> visible)
        {
            // A separate finer history takes precedence. The session filter applies to either
            // source.
            IEnumerable<FocusCandle> source = ProfileCandles != null && ProfileCandles.Count > 0
                ? ProfileCandles : visible.Select(i => _candles[i]);
            if (ValueAreaSession)
                source = source.Where(c => c.Time >= SessionStart);
            List<FocusCandle> candles = source.ToList();
            if (candles.Count == 0)
                return;
            double low = candles.Min(c => c.Low), high = candles.Max(c => c.High);
            if (high <= low)
                return;
            // Example: low 100 and high 103 give 30 bins of 0.1.
            double step = (high - low) / ProfileBins;
            var bins = new double[ProfileBins];
            foreach (FocusCandle c in candles)
            {
                // The candle at the very high would land in bin 30; Min puts it in the last bin. A
                // candle's weight is split evenly across the bins it spans.
                int from = Math.Min(ProfileBins - 1, (int)((c.Low - low) / step));
                int to = Math.Min(ProfileBins - 1, (int)((c.High - low) / step));
                double weight = (ValueAreaByTime ? 1d : c.Volume) / (to - from + 1);
                for (int k = from; k <= to; k++)
                    bins[k] += weight;
            }
            double total = bins.Sum();
            if (total <= 0)
                return;
            int poc = Array.IndexOf(bins, bins.Max());
            int lo = poc, hi = poc;
            double inside = bins[poc];
            // Grows one bin at a time toward the heavier neighbour, with ties going up. An edge
            // counts as −1 so the other side wins. It stops at 70% of the total or when all bins
            // are in.
            while (inside < total * ValueAreaShare && (lo > 0 || hi < ProfileBins - 1))
            {
                double below = lo > 0 ? bins[lo - 1] : -1, above = hi < ProfileBins - 1 ? bins[hi + 1] : -1;
                if (above >= below) inside += bins[++hi]; else inside += bins[--lo];
            }
            Brush shade = Resource("AccentBrushSoft", new SolidColorBrush(Color.FromArgb(40, 90, 140, 220)));
            // hi + 1 is the upper edge of the top bin.
            double top = scale.Y(low + (hi + 1) * step), bottom = scale.Y(low + lo * step);
            dc.DrawRectangle(shade, null, new Rect(scale.X0, top, scale.PlotWidth, Math.Max(1, bottom - top)));
            double pocY = scale.Y(low + (poc + 0.5) * step);
            dc.DrawLine(new Pen(Resource("AccentBrush", Brushes.SteelBlue), 1), new Point(scale.X0, pocY), new Point(scale.X0 + scale.PlotWidth, pocY));
        }

        private static void DrawPolyline(DrawingContext dc, List<Point> points, Pen pen)
        {
            for (int i = 1; i < points.Count; i++)
                dc.DrawLine(pen, points[i - 1], points[i]);
        }

        private FocusLevel DraggableAt(Point p)
        {
            Scale scale = LastScale;
            if (!scale.Valid)
                return null;
            // Hit-tests against the scale of the last draw, taking the first draggable line within
            // 5 pixels.
            return _levels.Where(l => l.Draggable).FirstOrDefault(l => Math.Abs(scale.Y(l.Price) - p.Y) <= LineHitPixels);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The first click of a double-click has already started a pan. This one only resets.
            if (e.ClickCount == 2)
            {
                ResetScroll();
                return;
            }
            Point p = e.GetPosition(this);
            _dragging = DraggableAt(p);
            if (_dragging != null)
                _dragPrice = _dragging.Price;
            else
            {
                _panFrom = p;
                // Panning is measured from the press, not from the last move, so rounding never
                // accumulates.
                _panBack = _back;
            }
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            Scale scale = LastScale;
            if (_dragging != null && scale.Valid)
            {
                // Kept inside the plot and rounded to cents.
                _dragPrice = Math.Round(scale.Price(Math.Max(0, Math.Min(scale.PlotHeight, p.Y))), 2);
                InvalidateVisual();
            }
            else if (_panFrom.HasValue && scale.Valid && scale.Slot > 0)
            {
                // Dragging right shows older candles, so the candles follow the mouse.
                SetBack(_panBack + (int)Math.Round((p.X - _panFrom.Value.X) / scale.Slot));
                InvalidateVisual();
            }
            else
                Cursor = DraggableAt(p) != null ? Cursors.SizeNS : null;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            FocusLevel dropped = _dragging;
            _dragging = null;
            _panFrom = null;
            // A click without movement drops at the same price and raises no event.
            if (dropped != null && Math.Abs(_dragPrice - dropped.Price) > 1e-9)
                LevelDragged?.Invoke(dropped, _dragPrice);
            InvalidateVisual();
        }
    }
}
