using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// A picture-in-picture chart: one symbol's bars from an IChartDataSource, drawn under a header
    /// row, with price markers. It shows a daily range (PipState.Range) or a custom timeframe
    /// (ShowTimeframe); the mouse wheel zooms (VisibleSlots) and a drag pans. Drawn in OnRender in its
    /// plainest form.
    /// </summary>
    public class PipChart : FrameworkElement, IDisposable
    {
        /// <summary>The height of the header row at a font scale of 1.</summary>
        public const double HeaderHeight = 30;

        /// <summary>The fewest bar slots a zoom may show.</summary>
        public const double MinimumSlots = 2;

        private readonly IChartDataSource _source;
        private readonly PipState _state;
        private readonly FrameworkElement _owner;
        private List<PriceMarker> _markers = new List<PriceMarker>();
        private List<ChartBar> _bars = new List<ChartBar>();
        private string _symbol = "";
        private int _request;
        private bool _disposed;
        // the custom timeframe while one is shown
        private int? _customMinutes;
        private bool _customExtended;
        private long _customStartTimeT;
        private int _customRowCount;
        // the view: how many bar slots show, and how many slots the newest bar is scrolled back
        private double? _visibleSlots;
        private double _scrollBack;
        private Point? _dragFrom;

        /// <param name="source">Where the bars come from.</param>
        /// <param name="state">The range and place, kept by the owner.</param>
        /// <param name="markers">The price lines to start with; null for none.</param>
        /// <param name="owner">The element the chart's menus open against; null for the chart itself.</param>
        public PipChart(IChartDataSource source, PipState state, IEnumerable<PriceMarker> markers, FrameworkElement owner)
        {
            _source = source;
            _state = state ?? new PipState();
            _owner = owner;
            if (markers != null)
                _markers = markers.ToList();
            ClipToBounds = true;
            Focusable = false;
        }

        /// <summary>The area the chart is placed in; null for the size Reposition was given.</summary>
        public Func<Size> PlaceArea { get; set; }

        /// <summary>The zoom kept across symbols and ranges, in bar slots; null for all the bars.</summary>
        public double? KeepSlots { get; set; }

        /// <summary>The bar slots showing now.</summary>
        public double VisibleSlots
        {
            get { return Math.Max(MinimumSlots, _visibleSlots ?? KeepSlots ?? Math.Max(MinimumSlots, _bars.Count)); }
        }

        /// <summary>The chart left the custom timeframe for a range.</summary>
        public event Action CustomCleared;

        /// <summary>The user zoomed or panned.</summary>
        public event Action UserViewChanged;

        public string Symbol
        {
            get { return _symbol; }
        }

        /// <summary>Shows another symbol, asking the source for its bars.</summary>
        public void SetSymbol(string symbol)
        {
            _symbol = (symbol ?? "").Trim().ToUpperInvariant();
            _bars = new List<ChartBar>();
            _scrollBack = 0;
            _visibleSlots = null;
            Load();
        }

        /// <summary>Replaces the price lines.</summary>
        public void SetMarkers(IEnumerable<PriceMarker> markers)
        {
            _markers = markers?.ToList() ?? new List<PriceMarker>();
            InvalidateVisual();
        }

        /// <summary>
        /// Shows bars of a custom size from a start time on, in place of the range, until a range is
        /// chosen from the menu.
        /// </summary>
        public void ShowTimeframe(int minutes, bool extended, bool keepView, long startTimeT, int rowCount)
        {
            _customMinutes = Math.Max(0, minutes);
            _customExtended = extended;
            _customStartTimeT = startTimeT;
            _customRowCount = Math.Max(1, rowCount);
            if (!keepView)
            {
                _visibleSlots = null;
                _scrollBack = 0;
            }
            Load();
        }

        /// <summary>Back to all the bars, newest at the right edge.</summary>
        public void ResetView()
        {
            _visibleSlots = null;
            _scrollBack = 0;
            InvalidateVisual();
        }

        /// <summary>Places the chart in an area of this size: its share of it, at its place.</summary>
        public void Reposition(Size area)
        {
            if (PlaceArea != null && (area.Width <= 0 || area.Height <= 0))
                area = PlaceArea();
            Width = Math.Max(0, area.Width * _state.WidthShare);
            Height = Math.Max(0, area.Height * _state.HeightShare);
            Margin = new Thickness(area.Width * _state.X, area.Height * _state.Y, 0, 0);
            InvalidateVisual();
        }

        /// <summary>The range menu: one item a range, the current one ticked.</summary>
        public ContextMenu BuildRangeMenu()
        {
            var menu = new ContextMenu { PlacementTarget = _owner ?? this };
            foreach (PipRange range in Enum.GetValues(typeof(PipRange)))
            {
                bool current = _customMinutes == null && range == _state.Range;
                var item = new MenuItem { Header = (current ? "✓  " : "     ") + PipMath.LabelOf(range) };
                PipRange chosen = range;
                item.Click += (s, e) => ShowRange(chosen);
                menu.Items.Add(item);
            }
            return menu;
        }

        private void ShowRange(PipRange range)
        {
            bool wasCustom = _customMinutes != null;
            _customMinutes = null;
            _state.Range = range;
            if (wasCustom)
                CustomCleared?.Invoke();
            Load();
        }

        /// <summary>The request for what the chart shows now.</summary>
        public BarsRequest CurrentRequest()
        {
            if (_customMinutes != null)
                return new BarsRequest { Symbol = _symbol, Minutes = _customMinutes.Value, Extended = _customExtended, RowCount = _customRowCount };
            return new BarsRequest { Symbol = _symbol, Minutes = 0, Extended = false, RowCount = PipMath.DaysOf(_state.Range) };
        }

        private void Load()
        {
            if (_disposed || _source == null || _symbol.Length == 0)
                return;
            int request = ++_request;
            BarsRequest bars = CurrentRequest();
            long start = _customMinutes != null ? _customStartTimeT : long.MinValue;
            try
            {
                _source.RequestBars(bars, result => Dispatcher.BeginInvoke((Action)(() =>
                {
                    // a later request, or a dispose, makes this answer stale
                    if (_disposed || request != _request || result == null || result.Failed || result.Bars == null)
                        return;
                    _bars = result.Bars.Where(b => b != null && b.TimeT >= start).OrderBy(b => b.TimeT).ToList();
                    InvalidateVisual();
                })));
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_bars.Count == 0)
                return;
            double slots = VisibleSlots * (e.Delta > 0 ? 0.8 : 1.25);
            _visibleSlots = Math.Max(MinimumSlots, Math.Min(Math.Max(MinimumSlots, _bars.Count), slots));
            e.Handled = true;
            InvalidateVisual();
            UserViewChanged?.Invoke();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragFrom = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragFrom == null || ActualWidth <= 0)
                return;
            Point now = e.GetPosition(this);
            double slotWidth = ActualWidth / VisibleSlots;
            double moved = (now.X - _dragFrom.Value.X) / slotWidth;
            if (Math.Abs(moved) < 1)
                return;
            _scrollBack = Math.Max(0, Math.Min(Math.Max(0, _bars.Count - MinimumSlots), _scrollBack + Math.Round(moved)));
            _dragFrom = now;
            InvalidateVisual();
            UserViewChanged?.Invoke();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _dragFrom = null;
            ReleaseMouseCapture();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            if (width <= 0 || height <= 0)
                return;
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
            var typeface = new Typeface("Segoe UI");
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            string label = _customMinutes != null ? _customMinutes + " min" : PipMath.LabelOf(_state.Range);
            dc.DrawText(new FormattedText(_symbol + "  " + label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeface, 12, Brushes.Gray, pixelsPerDip), new Point(4, 8));
            var plot = new Rect(0, HeaderHeight, width, Math.Max(0, height - HeaderHeight));
            int count = (int)Math.Ceiling(VisibleSlots);
            int last = _bars.Count - 1 - (int)_scrollBack;
            int first = Math.Max(0, last - count + 1);
            if (last < 0 || plot.Height <= 0)
                return;
            List<ChartBar> shown = _bars.Skip(first).Take(last - first + 1).ToList();
            double low = shown.Min(b => b.Low);
            double high = shown.Max(b => b.High);
            foreach (PriceMarker marker in _markers)
            {
                low = Math.Min(low, marker.Price);
                high = Math.Max(high, marker.Price);
            }
            if (high <= low)
            {
                high += 0.5;
                low -= 0.5;
            }
            Func<double, double> y = price => plot.Bottom - (price - low) / (high - low) * plot.Height;
            double slot = plot.Width / VisibleSlots;
            for (int i = 0; i < shown.Count; i++)
            {
                ChartBar bar = shown[i];
                double x = plot.Left + (VisibleSlots - shown.Count + i) * slot;
                Brush brush = bar.Close >= bar.Open ? Brushes.SeaGreen : Brushes.IndianRed;
                var pen = new Pen(brush, 1);
                double middle = x + slot / 2;
                if (_state.Kind == ChartKind.Line || _state.Kind == ChartKind.Area)
                {
                    if (i > 0)
                    {
                        double previous = x - slot / 2;
                        dc.DrawLine(new Pen(Brushes.SteelBlue, 1.5), new Point(previous, y(shown[i - 1].Close)), new Point(middle, y(bar.Close)));
                    }
                    continue;
                }
                dc.DrawLine(pen, new Point(middle, y(bar.High)), new Point(middle, y(bar.Low)));
                double top = y(Math.Max(bar.Open, bar.Close));
                double body = Math.Max(1, y(Math.Min(bar.Open, bar.Close)) - top);
                if (_state.Kind == ChartKind.Candles)
                    dc.DrawRectangle(brush, null, new Rect(x + slot * 0.15, top, Math.Max(1, slot * 0.7), body));
                else
                {
                    dc.DrawLine(pen, new Point(x + slot * 0.15, y(bar.Open)), new Point(middle, y(bar.Open)));
                    dc.DrawLine(pen, new Point(middle, y(bar.Close)), new Point(x + slot * 0.85, y(bar.Close)));
                }
            }
            foreach (PriceMarker marker in _markers)
            {
                Brush brush;
                try { brush = (Brush)new BrushConverter().ConvertFromString(marker.Color); }
                catch (Exception) { brush = Brushes.Gray; }
                double at = y(marker.Price);
                dc.DrawLine(new Pen(brush, 1) { DashStyle = DashStyles.Dash }, new Point(plot.Left, at), new Point(plot.Right, at));
                dc.DrawText(new FormattedText(marker.Price.ToString(marker.Price < 1 ? "0.0000" : "0.00", CultureInfo.CurrentCulture),
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, brush, pixelsPerDip), new Point(plot.Right - 44, at - 13));
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _bars = new List<ChartBar>();
        }
    }
}
