/*
 * Draws each working limit order as a bubble and each mark as a diamond in OnRender, and turns
 * mouse gestures on them into calls to the delegates the host supplies. Every render rebuilds
 * _hits, the list of drawn positions that HitAt searches, so the mouse handlers always act on the
 * last frame. Each render also compares the current rows with _working and moves orders that have
 * left into _history, where they stay drawn hollow until HistorySpan passes. A left-button drag
 * sets _dragging and _dragTo, which OnRender uses to draw the item at the pointer. On release,
 * LimitAt converts the height back to a price and the move is requested. The answer from any
 * request is kept in LastMessage and drawn at the next render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Limit Order Matrix: every working limit order as a bubble, across by how long it has
    /// waited and up or down by how far its limit stands from the price (LimitOrderMatrixMath), sized
    /// by its dollars; TIGmo's marks (soft stops, planned entries, bargains) as diamonds. A bubble or
    /// mark dragged up or down asks to move its limit there; its right-click menu cancels it, fills it
    /// now or links its symbol. Drawn in OnRender in its plainest form, refreshed every second.
    /// </summary>
    public class LimitOrderMatrixChart : FrameworkElement
    {
        /// <summary>How long an order that stopped working stays drawn, hollow.</summary>
        public static readonly TimeSpan HistorySpan = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Each tick only invalidates the visual. The redraw is what ages the bubbles along the
        /// time axis and expires history, so nothing moves while the timer is stopped.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Maps an order that stopped working to the render time at which it was first missed.
        /// OnRender drops the entry once that time is older than HistorySpan.
        /// </summary>
        private readonly Dictionary<TradeOrder, DateTime> _history = new Dictionary<TradeOrder, DateTime>();
        /// <summary>
        /// Filled in draw order: history is not included, bubbles come first and marks last, so a
        /// later entry is the one painted on top.
        /// </summary>
        private readonly List<Hit> _hits = new List<Hit>();
        private readonly HashSet<TradeOrder> _working = new HashSet<TradeOrder>();
        /// <summary>
        /// Until SetPriceSource is called, no order has a distance, and every bubble sits on the
        /// middle line.
        /// </summary>
        private Func<TradeOrder, decimal?> _priceOf = o => null;
        private Func<DateTime> _clock = () => DateTime.Now;
        private IEnumerable<OrderRowViewModel> _rows = Enumerable.Empty<OrderRowViewModel>();
        private IList<MatrixMark> _marks = new List<MatrixMark>();
        /// <summary>
        /// Carried from render to render and passed back into PercentScale as the previous scale,
        /// so the vertical range depends on what was shown before.
        /// </summary>
        private double _percentScale = LimitOrderMatrixMath.PercentSteps[0];
        /// <summary>
        /// The item being dragged. _dragFrom is the pointer at the press, and _dragTo is the height
        /// it is drawn at while the drag lasts.
        /// </summary>
        private Hit _dragging;
        private Point _dragFrom;
        private double _dragTo;

        public LimitOrderMatrixChart()
        {
            // Keeps large bubbles near the edges from painting outside the element.
            ClipToBounds = true;
            _timer.Tick += (s, e) => InvalidateVisual();
            // The timer runs only while the element is in a visual tree. Stop halts it, but a
            // later Loaded starts it again.
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }

        /// <summary>A bubble was clicked.</summary>
        public event Action<OrderRowViewModel> BubbleClicked;

        /// <summary>Move the order's limit to the price; null when moved, else why not.</summary>
        public Func<OrderRowViewModel, decimal, string> MoveRequested { get; set; }

        /// <summary>Cancel the order; null when sent, else why not.</summary>
        public Func<OrderRowViewModel, string> CancelRequested { get; set; }

        /// <summary>The limit that would fill the order now; null when there is none.</summary>
        public Func<TradeOrder, decimal?> FillNowPriceOf { get; set; }

        /// <summary>Move the order's limit to fill it now; null when moved, else why not.</summary>
        public Func<OrderRowViewModel, decimal, string> FillNowRequested { get; set; }

        /// <summary>Link the symbol (and the account) to the linked windows.</summary>
        public Action<string, object> SymbolLinkRequested { get; set; }

        /// <summary>The price of a mark's symbol.</summary>
        public Func<string, decimal?> MarkPriceOf { get; set; }

        /// <summary>Move a mark to the price; the answer is told to the user.</summary>
        public Func<MatrixMark, decimal, string> MarkMoveRequested { get; set; }
        /// <summary>
        /// Each returns a message that AddItem stores in LastMessage; a null delegate or a null
        /// answer clears it.
        /// </summary>
        public Func<MatrixMark, string> MarkSendNowRequested { get; set; }
        public Func<MatrixMark, string> MarkCancelRequested { get; set; }

        /// <summary>Who placed an order, for its badge.</summary>
        public Func<TradeOrder, LimitOrderMatrixMath.OrderOrigin> OriginOf { get; set; }

        /// <summary>The strategy line of an order's tooltip.</summary>
        public Func<TradeOrder, string> StrategyOf { get; set; }

        /// <summary>The width kept free at the right for the legend.</summary>
        public double LegendRightReserve { get; set; }

        /// <summary>What the matrix shows (the account scope), in its corner.</summary>
        public string SourceLabel { get; set; } = "";

        /// <summary>The last answer to a move, cancel or send, shown until the next.</summary>
        public string LastMessage { get; private set; }

        /// <summary>An order still working: live, a limit or stop-limit, with a limit price.</summary>
        public static bool IsWorkingLimit(TradeOrder order)
        {
            // A null LimitPrice fails the > 0 test, so an order without a limit is never counted
            // as working.
            return order != null && order.IsLive && order.LimitPrice > 0 &&
                (order.TradeType == TradeType.Limit || order.TradeType == TradeType.StopLimit);
        }

        public void SetPriceSource(Func<TradeOrder, decimal?> priceOf)
        {
            _priceOf = priceOf ?? (o => null);
        }

        public void SetClock(Func<DateTime> clock)
        {
            _clock = clock ?? (() => DateTime.Now);
        }

        public void SetRows(IEnumerable<OrderRowViewModel> rows)
        {
            // The sequence is enumerated again on every render, so a live collection shows its
            // changes at the next tick without another SetRows.
            _rows = rows ?? Enumerable.Empty<OrderRowViewModel>();
            InvalidateVisual();
        }

        public void SetMarks(IList<MatrixMark> marks)
        {
            _marks = marks ?? new List<MatrixMark>();
            InvalidateVisual();
        }

        /// <summary>Forgets the orders that stopped working.</summary>
        public void ClearHistory()
        {
            _history.Clear();
            InvalidateVisual();
        }

        /// <summary>Stops the refreshing.</summary>
        public void Stop()
        {
            _timer.Stop();
        }

        private Rect Plot()
        {
            // Margins are 8 on each side, 18 at the top and 18 at the bottom, with the legend
            // reserve taken from the right. For example, 400x300 with a reserve of 100 gives
            // Rect(8, 18, 276, 264). Math.Max stops a small element from producing a negative
            // size.
            return new Rect(8, 18, Math.Max(0, ActualWidth - 16 - LegendRightReserve), Math.Max(0, ActualHeight - 36));
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Cleared before the early return, so when the plot has no room the mouse finds
            // nothing rather than the previous frame's items.
            _hits.Clear();
            // A transparent fill over the whole element makes empty space hit-testable, so mouse
            // events arrive even where nothing is drawn.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            Rect plot = Plot();
            if (plot.Width <= 0 || plot.Height <= 0)
                return;
            DateTime now = _clock();
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface("Segoe UI");
            double midY = plot.Top + plot.Height / 2;
            dc.DrawLine(new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dot }, new Point(plot.Left, midY), new Point(plot.Right, midY));

            List<OrderRowViewModel> rows = _rows.Where(r => r != null && IsWorkingLimit(r.Model)).ToList();
            // orders that stopped working since the last drawing go to the history
            foreach (TradeOrder gone in _working.Where(o => rows.All(r => r.Model != o)).ToList())
            {
                _working.Remove(gone);
                _history[gone] = now;
            }
            foreach (OrderRowViewModel row in rows)
                _working.Add(row.Model);
            foreach (TradeOrder old in _history.Where(h => now - h.Value > HistorySpan).Select(h => h.Key).ToList())
                _history.Remove(old);

            // Only orders with both a price and a limit count toward the scale; the scale is fed 0
            // when there are none.
            var distances = rows.Select(r => DistanceOf(r.Model)).Where(d => d.HasValue).Select(d => d.Value).ToList();
            _percentScale = LimitOrderMatrixMath.PercentScale(_percentScale, distances.Count == 0 ? 0 : distances.Max(d => Math.Abs(d)));
            // The age of the oldest working order sets the time window. History entries and marks
            // are placed on that window but do not widen it.
            TimeSpan oldest = rows.Count == 0 ? TimeSpan.Zero : rows.Max(r => now - r.Model.Created);
            TimeSpan window = LimitOrderMatrixMath.TimeWindow(oldest);

            // History is drawn first as hollow gray circles of MinRadius, so live bubbles paint
            // over it. The height uses the order's current price and falls back to the middle line
            // when there is none.
            foreach (KeyValuePair<TradeOrder, DateTime> gone in _history)
            {
                double x = LimitOrderMatrixMath.TimeX(gone.Key.Created, now, window, plot.Left, plot.Right);
                double y = LimitOrderMatrixMath.Y(DistanceOf(gone.Key) ?? 0, _percentScale, midY, plot.Height / 2);
                dc.DrawEllipse(null, new Pen(Brushes.Gray, 1), new Point(x, y), LimitOrderMatrixMath.MinRadius, LimitOrderMatrixMath.MinRadius);
            }

            foreach (OrderRowViewModel row in rows)
            {
                TradeOrder order = row.Model;
                decimal limit = order.LimitPrice ?? 0m;
                double x = LimitOrderMatrixMath.TimeX(order.Created, now, window, plot.Left, plot.Right);
                double y = LimitOrderMatrixMath.Y(DistanceOf(order) ?? 0, _percentScale, midY, plot.Height / 2);
                // While this bubble is dragged, it follows the pointer instead of its own
                // distance.
                if (_dragging != null && _dragging.Row == row)
                    y = _dragTo;
                // Size follows the order's dollar value, shares times limit.
                double radius = LimitOrderMatrixMath.Radius(order.Shares * limit);
                Brush fill = order.Buy ? new SolidColorBrush(Color.FromArgb(160, 46, 139, 87)) : new SolidColorBrush(Color.FromArgb(160, 205, 92, 92));
                dc.DrawEllipse(fill, new Pen(row.IsSelected ? Brushes.Black : Brushes.White, row.IsSelected ? 2 : 1), new Point(x, y), radius, radius);
                // An order gets a badge only when OriginOf is set and returns a non-empty badge.
                string badge = OriginOf == null ? "" : LimitOrderMatrixMath.OriginBadge(OriginOf(order));
                var text = new FormattedText(order.Symbol + (badge.Length > 0 ? " " + badge : ""), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, 10, Brushes.Black, pixelsPerDip);
                dc.DrawText(text, new Point(x - text.Width / 2, y - text.Height / 2));
                // The hit circle matches the drawn circle, so the symbol label outside a small
                // bubble is not clickable.
                _hits.Add(new Hit { Row = row, Center = new Point(x, y), Radius = radius });
            }

            // A mark with a null price fails the > 0 test and is not drawn.
            foreach (MatrixMark mark in _marks.Where(m => m != null && m.Price > 0))
            {
                decimal? last = MarkPriceOf?.Invoke(mark.Symbol);
                double? distance = last.HasValue ? LimitOrderMatrixMath.DistancePercent(mark.IsBuy, mark.Price.Value, last.Value) : null;
                double x = LimitOrderMatrixMath.TimeX(mark.Placed, now, window, plot.Left, plot.Right);
                double y = LimitOrderMatrixMath.Y(distance ?? 0, _percentScale, midY, plot.Height / 2);
                if (_dragging != null && _dragging.Mark == mark)
                    y = _dragTo;
                // Half-diagonal of the diamond. Its hit circle of the same radius passes through
                // the four corners, so clicks just outside the edges still count.
                const double size = 9;
                var diamond = new StreamGeometry();
                using (StreamGeometryContext g = diamond.Open())
                {
                    g.BeginFigure(new Point(x, y - size), true, true);
                    g.LineTo(new Point(x + size, y), true, false);
                    g.LineTo(new Point(x, y + size), true, false);
                    g.LineTo(new Point(x - size, y), true, false);
                }
                dc.DrawGeometry(mark.Kind == MatrixMark.MarkKind.SoftStop ? Brushes.Orange : Brushes.SteelBlue, new Pen(Brushes.White, 1), diamond);
                _hits.Add(new Hit { Mark = mark, Center = new Point(x, y), Radius = size });
            }

            // The corner label reads the source, then ±scale%, then the time window. For example,
            // a scale of 2.5 shows "±2.5%".
            dc.DrawText(new FormattedText((SourceLabel ?? "") + "  ±" + _percentScale.ToString("0.#", CultureInfo.CurrentCulture) + "%  " +
                LimitOrderMatrixMath.ShortSpan(window), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, Brushes.Gray, pixelsPerDip),
                new Point(plot.Left, 2));
            if (!string.IsNullOrEmpty(LastMessage))
                dc.DrawText(new FormattedText(LastMessage, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, Brushes.Firebrick, pixelsPerDip),
                    new Point(plot.Left, plot.Bottom + 2));
        }

        private double? DistanceOf(TradeOrder order)
        {
            decimal? last = _priceOf(order);
            // Null when either the price or the limit is missing, which callers draw at the middle
            // line.
            return last.HasValue && order.LimitPrice.HasValue ? LimitOrderMatrixMath.DistancePercent(order.Buy, order.LimitPrice.Value, last.Value) : null;
        }

        /// <summary>The limit at a height of the figure, from the price now; null without a price.</summary>
        private decimal? LimitAt(double y, bool isBuy, decimal? last)
        {
            Rect plot = Plot();
            if (!last.HasValue || last <= 0 || plot.Height <= 0)
                return null;
            double midY = plot.Top + plot.Height / 2;
            // The inverse of the drawing: for example, a plot at top 18 with height 264 has midY
            // 150, so y = 84 gives (150 − 84) / 132 = 0.5. With a scale of 2 that is 1%. Heights
            // beyond the plot clamp to ±scale.
            double percent = Math.Max(-1, Math.Min(1, (midY - y) / (plot.Height / 2))) * _percentScale;
            // DistancePercent the other way round: a buy's distance is how far the price stands above the limit
            double raw = isBuy ? percent : -percent;
            // Continuing the example for a buy with a price of 101: raw is 1, so the limit is 101
            // / 1.01 = 100, before RoundToTick. A sell at the same height gives 101 / 0.99.
            decimal limit = last.Value / (1m + (decimal)raw / 100m);
            // A non-positive result gives null, so no move is requested.
            return limit > 0 ? LimitOrderMatrixMath.RoundToTick(limit) : (decimal?)null;
        }

        private Hit HitAt(Point point)
        {
            // Searches from the end, so where circles overlap, the item drawn last wins; a mark
            // beats a bubble beneath it.
            return _hits.LastOrDefault(h => (h.Center - point).Length <= h.Radius);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Hit hit = HitAt(e.GetPosition(this));
            if (hit == null)
                return;
            if (hit.Row != null)
                BubbleClicked?.Invoke(hit.Row);
            _dragging = hit;
            _dragFrom = e.GetPosition(this);
            // Starting at the item's centre means a render before the pointer moves draws it where
            // it was.
            _dragTo = hit.Center.Y;
            // Capture makes the button-up arrive here even if the pointer leaves the element.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = e.GetPosition(this);
            if (_dragging != null)
            {
                // Not clamped here. LimitAt clamps to the plot's range when the drag ends.
                _dragTo = _dragging.Center.Y + (point.Y - _dragFrom.Y);
                InvalidateVisual();
                return;
            }
            Hit hit = HitAt(point);
            // Rebuilt on each move while not dragging; no item under the pointer clears the
            // tooltip.
            ToolTip = hit?.Row == null ? (hit?.Mark == null ? null : hit.Mark.Symbol + " " + (hit.Mark.Strategy ?? ""))
                : LimitOrderMatrixMath.Tooltip(hit.Row.IsBuy, hit.Row.Shares, hit.Row.Symbol, hit.Row.Model.LimitPrice ?? 0m,
                    _priceOf(hit.Row.Model), hit.Row.Model.Created, _clock()) +
                  (StrategyOf?.Invoke(hit.Row.Model) is string strategy && strategy.Length > 0 ? "\n" + strategy : "");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Hit hit = _dragging;
            // The drag is cleared before anything else, so the redraw puts the item back at its
            // own distance whatever the request answered.
            _dragging = null;
            ReleaseMouseCapture();
            // Less than 3 pixels of vertical travel counts as a click, and no move is requested.
            if (hit == null || Math.Abs(e.GetPosition(this).Y - _dragFrom.Y) < 3)
            {
                InvalidateVisual();
                return;
            }
            if (hit.Row != null)
            {
                // Without a price, LimitAt gives null. Nothing is requested, and LastMessage keeps
                // its previous text.
                decimal? limit = LimitAt(_dragTo, hit.Row.IsBuy, _priceOf(hit.Row.Model));
                if (limit.HasValue && MoveRequested != null)
                    LastMessage = MoveRequested(hit.Row, limit.Value);
            }
            else if (hit.Mark != null)
            {
                decimal? limit = LimitAt(_dragTo, hit.Mark.IsBuy, MarkPriceOf?.Invoke(hit.Mark.Symbol));
                if (limit.HasValue && MarkMoveRequested != null)
                    LastMessage = MarkMoveRequested(hit.Mark, limit.Value);
            }
            InvalidateVisual();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            Hit hit = HitAt(e.GetPosition(this));
            if (hit == null)
                return;
            // A new menu is built for each right-click, with items chosen by what lies under the
            // pointer.
            var menu = new ContextMenu { PlacementTarget = this };
            if (hit.Row != null)
            {
                OrderRowViewModel row = hit.Row;
                AddItem(menu, "Cancel order", () => CancelRequested?.Invoke(row));
                // The fill price is read once, when the menu opens, and that same value is sent
                // when the item is clicked.
                decimal? fillNow = FillNowPriceOf?.Invoke(row.Model);
                if (fillNow.HasValue)
                    AddItem(menu, "Fill now at " + LimitOrderMatrixMath.PriceText(fillNow.Value), () => FillNowRequested?.Invoke(row, fillNow.Value));
                // Link returns null, so choosing it clears LastMessage.
                AddItem(menu, "Link " + row.Symbol, () => { SymbolLinkRequested?.Invoke(row.Symbol, row.Model.Account); return null; });
            }
            else
            {
                MatrixMark mark = hit.Mark;
                AddItem(menu, "Send now", () => MarkSendNowRequested?.Invoke(mark));
                AddItem(menu, "Cancel", () => MarkCancelRequested?.Invoke(mark));
                AddItem(menu, "Link " + mark.Symbol, () => { SymbolLinkRequested?.Invoke(mark.Symbol, mark.Account); return null; });
            }
            menu.IsOpen = true;
            e.Handled = true;
        }

        private void AddItem(ContextMenu menu, string header, Func<string> action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) =>
            {
                // Every item's answer replaces LastMessage, and a null answer hides it at the next
                // render.
                LastMessage = action();
                InvalidateVisual();
            };
            menu.Items.Add(item);
        }

        /// <summary>Where a bubble or a mark was drawn, for the mouse.</summary>
        private sealed class Hit
        {
            /// <summary>
            /// OnRender sets either Row or Mark on each hit, never both, and the handlers branch on
            /// which one is set.
            /// </summary>
            public OrderRowViewModel Row;
            public MatrixMark Mark;
            public Point Center;
            public double Radius;
        }
    }
}
