/*
 * Draws a risk overlay of price and time lines, replay marks and an entry marker on a candle
 * chart, and turns mouse and keyboard input on it into events. SetData swaps in candles and lines
 * and starts an eased move for each automatic line whose price or minutes changed; a
 * render-priority timer keeps repainting while eases run or while any undimmed automatic line
 * pulses. OnRender sizes the label gutter, takes its price and bar mapping from the host's scale
 * or from its own candles, draws everything, and records label and badge rectangles in _hits. The
 * mouse handlers hit-test against those rectangles and against distance to the lines, so they
 * always reflect the last render. The chart never changes a line's value itself; new positions
 * only arrive through a later SetData call.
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
    /// Candles plus the Risk Layer: TP / SL / Max-Loss as lines with right-edge
    /// pills, trailing arm, trail band, breakeven, time decay and re-entry zone. The
    /// entry mark and spread rule also live here. Hosted on a FocusCandleChart it draws
    /// only the layer over the host's candles; standalone it draws its own candles.
    /// </summary>
    internal sealed class RiskLayerChart : FrameworkElement
    {
        /// <summary>
        /// Candle index of the entry, clamped into the candle range by SetData; it places the entry
        /// rule and is the origin that TimeDecay minutes count from.
        /// </summary>
        private int _entryIndex;
        /// <summary>
        /// Entry price; at zero or below, the entry marker is skipped and the price plays no part
        /// in the standalone scale.
        /// </summary>
        private double _entry;
        /// <summary>
        /// The spread box is drawn only when ask &gt; bid &gt; 0.
        /// </summary>
        private double _bid, _ask;

        // Auto lines ease rather than jump when their value changes; Custom snap.
        private readonly Dictionary<string, Move> _moves = new Dictionary<string, Move>();
        /// <summary>
        /// Repaint timer for eases, ghosts and the pulse: 40 ms while any move is live, 100 ms when
        /// only the pulse needs it.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// How long an open tooltip waits after the pointer leaves its line before it closes or
        /// switches to another line.
        /// </summary>
        private static readonly TimeSpan TipGrace = TimeSpan.FromMilliseconds(450);
        /// <summary>
        /// Length of the ease; once it is over the line sits at its new value, but its Move entry
        /// stays until GhostSeconds so the ghost can finish fading.
        /// </summary>
        private const double MoveSeconds = 0.45;
        private const double GhostSeconds = 2.0;
        /// <summary>
        /// Period of the opacity pulse on automatic lines.
        /// </summary>
        private const double ShimmerSeconds = 2.4;

        // When not hosted by FocusCandleChart it owns the layout it was built with: the
        // title strip, its own bottom margin, and the gutter sized to its own contents.
        private double _gutter = 214;  // px; measured against the label font each frame
        /// <summary>
        /// Y of the plot's top edge: 22 standalone, 0 when hosted (reset in Measure).
        /// </summary>
        private double _top = StandaloneTop;
        private const double StandaloneTop = 22;
        private const double Bottom = 10;
        private const double LabelHeight = 18;
        private const double PillGap = 4;
        private const double PillWidthAuto = 18;
        private const double PillWidthCustom = 18;

        /// <summary>
        /// Plot metrics are refreshed by Measure on every render; _slot is the horizontal pixels
        /// per candle.
        /// </summary>
        private double _plotW;
        private double _plotH;
        private double _min;
        private double _max;
        private double _slot;

        /// <summary>
        /// Key of the line being dragged, set only after the pointer has moved 3 px; SetData skips
        /// easing for this key so the line tracks the pointer directly.
        /// </summary>
        private string _dragKey;
        private Point _downAt;
        private bool _moved;
        private RiskLine _downLine;
        private bool _downOnPill;

        private List<FocusCandle> _candles = new List<FocusCandle>();
        private List<RiskLine> _lines = new List<RiskLine>();
        private string _entryLabel = "";
        private string _spreadLabel = "";
        private string _title = "";
        private string _note = "Example, not a forecast";
        /// <summary>
        /// Converts TimeDecay minutes to bars; SetData keeps it at least 1.
        /// </summary>
        private int _barMinutes = 5;
        /// <summary>
        /// -1 means no replay shading, because shading needs _exitBar greater than _entryIndex,
        /// which is never negative.
        /// </summary>
        private int _exitBar = -1;
        private List<RiskMark> _marks = new List<RiskMark>();

        // Clickable label and badge areas of the last render; badges sit first.
        private readonly List<Tuple<Rect, RiskLine, bool>> _hits = new List<Tuple<Rect, RiskLine, bool>>();

        // Automatic is a filled spark, Custom an outlined lock; the silhouettes differ
        // enough to tell apart without relying on colour.
        internal static void DrawSpark(DrawingContext dc, Brush ink, double cx, double cy)
        {
            // Four-pointed star: the tips sit 4.5 px from the centre and the inner corners 1.3 px
            // out on each axis.
            var star = new StreamGeometry();
            using (var g = star.Open())
            {
                g.BeginFigure(new Point(cx, cy - 4.5), true, true);
                g.LineTo(new Point(cx + 1.3, cy - 1.3), true, false);
                g.LineTo(new Point(cx + 4.5, cy), true, false);
                g.LineTo(new Point(cx + 1.3, cy + 1.3), true, false);
                g.LineTo(new Point(cx, cy + 4.5), true, false);
                g.LineTo(new Point(cx - 1.3, cy + 1.3), true, false);
                g.LineTo(new Point(cx - 4.5, cy), true, false);
                g.LineTo(new Point(cx - 1.3, cy - 1.3), true, false);
            }
            star.Freeze();
            dc.DrawGeometry(ink, null, star);
        }

        // A small body with the bow drawn as an arc over it.
        internal static void DrawLock(DrawingContext dc, Brush ink, double cx, double cy)
        {
            // One pen strokes both the body and the bow, so both share the same ink and width.
            var pen = new Pen(ink, 1.3);
            dc.DrawRoundedRectangle(null, pen, new Rect(cx - 3.5, cy - 0.5, 7, 5), 1, 1);

            var bow = new StreamGeometry();
            using (var g = bow.Open())
            {
                // The bow is an open, unfilled figure: up from the body's top-left, a radius-2 arc
                // across to the right, then back down to the body.
                g.BeginFigure(new Point(cx - 2, cy - 0.5), false, false);
                g.LineTo(new Point(cx - 2, cy - 2), true, false);
                g.ArcTo(new Point(cx + 2, cy - 2), new Size(2, 2), 0, false, SweepDirection.Clockwise, true, false);
                g.LineTo(new Point(cx + 2, cy - 0.5), true, false);
            }
            bow.Freeze();
            dc.DrawGeometry(null, pen, bow);
        }

        /// <summary>
        /// LineDragging fires on every move during a drag with the value under the pointer,
        /// LineDragged once on release, LineTapped on release without a drag, Nudge with a signed
        /// step of 1 or 5, DragCancelled when capture is lost mid-drag, and UndoRequested on
        /// Ctrl+Z.
        /// </summary>
        public event Action<RiskLine, double> LineDragging;
        public event Action<RiskLine, double> LineDragged;
        public event Action<RiskLine> LineTapped;
        public event Action<RiskLine, int> Nudge;
        public event Action DragCancelled;
        public event Action UndoRequested;

        public RiskLayerChart()
        {
            UpDownRepaint.Watch(this);
            // Focusable so arrow nudges, Escape and Ctrl+Z reach OnKeyDown; the null focus style
            // hides the focus rectangle.
            Focusable = true;
            FocusVisualStyle = null;
            ClipToBounds = true;
            _timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(40) };
            _timer.Tick += (s, e) =>
            {
                // Each tick prunes expired moves through AnimationsDue and stops the timer once
                // nothing animates; otherwise it picks the fast or slow interval.
                if (!AnimationsDue()) { _timer.Stop(); } else { _timer.Interval = TimeSpan.FromMilliseconds(_moves.Count > 0 ? 40 : 100); }
                InvalidateVisual();
            };
            // AnimationsDue reports false while hidden, so hiding stops the timer and showing
            // again restarts it.
            IsVisibleChanged += (s, e) => KickTimer();
        }

        /// <summary>Replay mode only: where the position left and what it resolved to, drawn
        /// as marks, with the bars after the exit shaded. Without a call the chart shows
        /// no replay.</summary>
        public void SetReplay(int exitBar, IEnumerable<RiskMark> marks)
        {
            // The exit bar is not clamped here; shading only appears when it lies after the entry
            // bar.
            _exitBar = exitBar;
            // A null sequence counts as no marks, and null entries are dropped.
            _marks = (marks ?? Enumerable.Empty<RiskMark>()).Where(m => m != null).ToList();
            InvalidateVisual();
        }

        /// <summary>
        /// Key of the line picked by the last press; arrow keys nudge it and it is drawn thicker
        /// with a larger handle.
        /// </summary>
        public string SelectedKey { get; private set; }

        public void SetData(List<FocusCandle> candles, int entryIndex, double entry,
            IEnumerable<RiskLine> lines, string title, string entryLabel,
            double bid = 0, double ask = 0, string spreadLabel = "", int barMinutes = 5)
        {
            // Null entries are dropped, so every later lookup by Key can assume a line object.
            var next = (lines ?? Enumerable.Empty<RiskLine>()).Where(l => l != null).ToList();

            // Capture before swapping so a line ease only starts for lines that moved.
            var now = DateTime.UtcNow;
            // Each incoming line is matched by Key to the previous list. Only an automatic line
            // that already existed and is not being dragged gets an ease, and it starts from where
            // the line is shown right now. Example: halfway through an ease from 100 to 102, a new
            // value of 104 eases from about 101.75, so it does not jump. New lines, Custom lines
            // and lines without an Auto state snap.
            foreach (var line in next)
            {
                var prior = _lines.FirstOrDefault(l => l.Key == line.Key);
                if (prior == null || line.Auto != true || line.Key == _dragKey) continue;
                var from = Displayed(prior, now);
                // A line whose price and minutes are both unchanged keeps any move it already has.
                if (Math.Abs(from - line.Price) < 1e-9 && Math.Abs(prior.Minutes - line.Minutes) < 1e-9) continue;
                // Replacing the entry restarts the ease clock for this key.
                _moves[line.Key] = new Move { FromPrice = from, FromMinutes = prior.Minutes, Start = now };
            }

            _candles = candles ?? new List<FocusCandle>();
            // With no candles Count - 1 is -1, and Max lifts the index to 0.
            _entryIndex = Math.Max(0, Math.Min(_candles.Count - 1, entryIndex));
            _entry = entry;  // 0 means the chart has no price yet (paper, startup)
            _lines = next;
            _title = title ?? "";
            _entryLabel = entryLabel ?? "";
            _bid = bid; _ask = ask; _spreadLabel = spreadLabel ?? "";
            // At least 1, because minutes are divided by this value to get bars.
            _barMinutes = Math.Max(1, barMinutes);
            // The selection is cleared when its line is gone or no longer draggable, so a nudge
            // never targets a stale key.
            if (SelectedKey != null && !_lines.Any(l => l.Key == SelectedKey && l.Draggable)) SelectedKey = null;

            // Restarts the timer here, since the new lines may contain automatic ones that need to
            // pulse.
            KickTimer();
            InvalidateVisual();
        }

        /// <summary>
        /// Drops moves older than GhostSeconds, then reports whether repaints are still needed: any
        /// move left, or any automatic, undimmed line to pulse. While hidden it returns false
        /// without pruning.
        /// </summary>
        private bool AnimationsDue()
        {
            if (!IsVisible) return false;
            var now = DateTime.UtcNow;
            // Keys are collected into a list first so the dictionary is not changed while it is
            // being enumerated.
            foreach (var k in _moves.Where(m => (now - m.Value.Start).TotalSeconds > GhostSeconds).Select(m => m.Key).ToList())
                _moves.Remove(k);
            return _moves.Count > 0 || _lines.Any(l => l.Auto == true && l.Dimmed == null);
        }

        private void KickTimer()
        {
            if (AnimationsDue())
            {
                // A move always forces the fast interval, even when the timer is already running
                // on the slow one.
                if (_moves.Count > 0) _timer.Interval = TimeSpan.FromMilliseconds(40);
                if (!_timer.IsEnabled) _timer.Start();
            }
            else _timer.Stop();
        }

        /// <summary>
        /// Eases with ease-out cubic over MoveSeconds. Example: from 100 to 102, 0.225 s in, t =
        /// 0.5 and eased = 1 - 0.5³ = 0.875, so 101.75 is shown; from 0.45 s on, t stays 1 and 102
        /// is shown.
        /// </summary>
        private double Displayed(RiskLine line, DateTime now)
        {
            if (!_moves.TryGetValue(line.Key, out var m)) return line.Price;
            var t = Math.Min(1, (now - m.Start).TotalSeconds / MoveSeconds);
            var eased = 1 - Math.Pow(1 - t, 3); // ease-out-cubic
            return m.FromPrice + (line.Price - m.FromPrice) * eased;
        }

        /// <summary>
        /// Same curve as Displayed, applied to a TimeDecay line's minutes.
        /// </summary>
        private double DisplayedMinutes(RiskLine line, DateTime now)
        {
            if (!_moves.TryGetValue(line.Key, out var m)) return line.Minutes;
            var t = Math.Min(1, (now - m.Start).TotalSeconds / MoveSeconds);
            var eased = 1 - Math.Pow(1 - t, 3);
            return m.FromMinutes + (line.Minutes - m.FromMinutes) * eased;
        }

        // Room the badge needs beside a label; lines without an Auto state have none.
        private static double PillWidth(RiskLine line) =>
            line.Auto != null ? (line.Auto == true ? PillWidthAuto : PillWidthCustom) + PillGap : 0;

        /// <summary>Set when this chart is hosted by FocusCandleChart; null for standalone.</summary>
        internal FocusCandleChart Host
        {
            get => _host;
            set
            {
                // The previous host is unsubscribed first, so only the current host's scale
                // changes trigger repaints.
                if (_host != null) _host.ScaleChanged -= OnHostScale;
                _host = value;
                if (_host != null) _host.ScaleChanged += OnHostScale;
                InvalidateVisual();
            }
        }
        private FocusCandleChart _host;
        /// <summary>
        /// Copy of the host's LastScale, taken in Measure at the start of each hosted render.
        /// </summary>
        private FocusCandleChart.Scale _scale;

        private void OnHostScale() => InvalidateVisual();

        /// <summary>
        /// A host whose scale is not valid makes the mapping fall back to this chart's own layout.
        /// </summary>
        private bool Hosted => _host != null && _host.LastScale.Valid;

        // Raw position, so an off-chart line can be told apart from one on the edge.
        private double YRaw(double price) => Hosted ? _scale.Y(price) : _top + (_max - price) / Math.Max(1e-9, _max - _min) * _plotH;
        /// <summary>
        /// Clamped 2 px inside the plot, so off-range lines are drawn along the edge instead of
        /// outside it.
        /// </summary>
        private double Y(double price) => Math.Max(_top + 2, Math.Min(_top + _plotH - 2, YRaw(price)));

        /// <summary>
        /// Returns 1 for above the plot, -1 for below, and 0 inside; it drives the label arrows and
        /// the short stubs.
        /// </summary>
        private int OffChart(double price) => YRaw(price) < _top + 2 ? 1 : YRaw(price) > _top + _plotH - 2 ? -1 : 0;

        /// <summary>
        /// Inverse of YRaw; it is not clamped, so points outside the plot give prices outside the
        /// scale.
        /// </summary>
        private double PriceAt(double y) => Hosted ? _scale.Price(y) : _max - (y - _top) / Math.Max(1e-9, _plotH) * (_max - _min);
        /// <summary>
        /// Standalone bar centres start after a 6 px inset; fractional bars give in-between
        /// positions.
        /// </summary>
        private double X(double bar) => Hosted ? _scale.X(bar) : 6 + bar * _slot + _slot / 2;

        /// <summary>
        /// Inverts X to a fractional bar, converts that to minutes, and subtracts the entry's
        /// minutes. Example: standalone slot 10, x = 41 → (41 - 6 - 5) / 10 = bar 3; with 5-minute
        /// bars and entry at bar 1 that is 15 - 5 = 10 minutes after entry.
        /// </summary>
        private double MinutesAt(double x) => ((Hosted
            ? (x - _scale.X0 - _scale.Slot / 2) / Math.Max(1e-9, _scale.Slot) + _scale.First
            : (x - 6 - _slot / 2) / Math.Max(1e-9, _slot)) * _barMinutes) - (_entryIndex * _barMinutes);

        private void Measure(double w, double h)
        {
            // Hosted, every metric comes from the host's scale and the own candle range is not
            // used.
            if (Hosted)
            {
                _scale = _host.LastScale;
                _top = 0;
                _plotW = _scale.PlotWidth;
                _plotH = _scale.PlotHeight;
                _slot = _scale.Slot;
                _min = _scale.Min;
                _max = _scale.Max;
                return;
            }

            _top = StandaloneTop;
            // Floors of 40 and 20 px keep the plot non-degenerate on a very small surface.
            _plotW = Math.Max(40, w - _gutter);
            _plotH = Math.Max(20, h - _top - Bottom);
            // The 12 px covers the 6 px inset on each side; the rest is split evenly across the
            // candles.
            _slot = (_plotW - 12) / Math.Max(1, _candles.Count);

            double low = double.MaxValue, high = double.MinValue;
            foreach (var c in _candles)
            {
                low = Math.Min(low, c.Low);
                high = Math.Max(high, c.High);
            }
            if (_entry > 0)
            {
                low = Math.Min(low, _entry);
                high = Math.Max(high, _entry);
            }
            // A flat range is widened so the mapping has height. Example: all prices at 50 give
            // low 49 and high 50.96.
            if (low >= high)
            {
                low = (low > 0 ? low : 1) * 0.98;
                high = low * 1.04;
            }

            // Lines within one candle range of the candles widen the scale; farther ones
            // stay off chart and are marked with an arrow on their label.
            var span = high - low;
            // Example: candles from 100 to 110 give span 10; a stop at 95 pulls low to 95, but one
            // at 85 is outside 90–120 and stays off chart.
            var floor = low - span;
            var ceiling = high + span;
            foreach (var line in _lines)
            {
                // TimeDecay is a vertical rule and has no price; a trail band counts both edges.
                if (line.Kind == RiskLineKind.TimeDecay) continue;
                foreach (var v in line.Kind == RiskLineKind.TrailBand ? new[] { line.Price, line.Price2 } : new[] { line.Price })
                {
                    if (v >= floor && v < low) low = v;
                    if (v <= ceiling && v > high) high = v;
                }
            }
            // Pads the range by 6% on each side so extreme prices do not touch the plot edges.
            var pad = (high - low) * 0.06;
            _min = low - pad;
            _max = high + pad;
        }

        /// <summary>
        /// Labels and badges from the last render win first, in list order, with badges at the
        /// front. Otherwise it picks the nearest draggable, undimmed line within 6 px; because of
        /// &lt;= a later line wins a tie.
        /// </summary>
        private RiskLine HitLine(Point p, out bool pill)
        {
            pill = false;
            foreach (var h in _hits) if (h.Item1.Contains(p)) { pill = h.Item3; return h.Item2; }
            var x0 = X(_entryIndex);
            RiskLine best = null;
            double bestDist = 6;
            foreach (var l in _lines.Where(l => l.Draggable && l.Dimmed == null))
            {
                double d;
                if (l.Kind == RiskLineKind.TimeDecay)
                {
                    // Horizontal distance to the vertical rule, placed at entry bar plus minutes
                    // over bar length.
                    d = Math.Abs(X(_entryIndex + l.Minutes / _barMinutes) - p.X);
                }
                else
                {
                    // Price lines are only grabbable from just left of the entry to the plot's
                    // right edge; their labels in the gutter are reached through _hits.
                    if (p.X < x0 - 4 || p.X > _plotW) continue;
                    // A trail band is grabbed by its Price2 edge, the dotted one drawn across the
                    // plot.
                    var ly = Y(l.Kind == RiskLineKind.TrailBand ? l.Price2 : l.Price);
                    d = Math.Abs(ly - p.Y);
                    // The ring is a grab target for the re-entry marker as well as its line.
                    if (l.Kind == RiskLineKind.ReEntry) d = Math.Min(d, (new Point(ReEntryX(), ly) - p).Length - 8);
                }
                // For the re-entry ring, the distance is measured from the ring's edge, so any
                // point inside the 8 px ring scores 0 or less and always qualifies.
                if (d <= bestDist) { best = l; bestDist = d; }
            }
            return best;
        }

        /// <summary>Lets the host show an interactive cursor over a rule.</summary>
        internal bool IsOverLine(Point p)
        {
            return HitLine(p, out _) != null;
        }

        /// <summary>
        /// Places the ring 72% of the way across the bars after entry, or across the host's future
        /// slots when there are more of them, with at least one bar. Example: 20 candles with entry
        /// at 9 give 10 bars, so the ring sits at bar 16.2.
        /// </summary>
        private double ReEntryX() => X(_entryIndex + Math.Max(Math.Max(1, _candles.Count - 1 - _entryIndex), Hosted ? _host.FutureSlots : 0) * 0.72);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Focus is taken so later arrow and Escape keys arrive here.
            Focus();
            CloseTip();  // a tap that does not land on a rule leaves none to hover toward
            var p = e.GetPosition(this);
            _downLine = HitLine(p, out _downOnPill);
            // A press on empty space clears the selection and is left unhandled.
            if (_downLine == null) { SelectedKey = null; InvalidateVisual(); return; }
            _downAt = p; _moved = false;
            // Pressing a non-draggable line keeps the previous selection.
            SelectedKey = _downLine.Draggable ? _downLine.Key : SelectedKey;
            // Capture makes the release arrive here even when it happens outside the control.
            CaptureMouse();
            e.Handled = true;
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var p = e.GetPosition(this);
            // With no press active, a move only updates the tooltip and cursor: a hand over badges
            // and over lines that cannot be moved, and a resize arrow along the axis a draggable
            // line moves on.
            if (_downLine == null)
            {
                var line = HitLine(p, out var onPill);
                WantTip(line);
                Cursor = line == null ? null
                    : onPill ? System.Windows.Input.Cursors.Hand
                    : (!line.Draggable || line.Dimmed != null) ? System.Windows.Input.Cursors.Hand
                    : (line.Kind == RiskLineKind.TimeDecay ? System.Windows.Input.Cursors.SizeWE : System.Windows.Input.Cursors.SizeNS);
                return;
            }
            // Badge presses and presses on fixed or dimmed lines never turn into drags; they end
            // as taps on release.
            if (_downOnPill || !_downLine.Draggable || _downLine.Dimmed != null) return;
            // A 3 px threshold keeps small jitter a tap; once the threshold is passed, every move
            // reports.
            if (!_moved && (p - _downAt).Length < 3) return;
            _moved = true;
            _dragKey = _downLine.Key;
            LineDragging?.Invoke(_downLine, ValueAt(_downLine, p));
        }

        /// <summary>
        /// Time is read from x clamped into the plot; price is read from y without clamping.
        /// </summary>
        private double ValueAt(RiskLine line, Point p) => line.Kind == RiskLineKind.TimeDecay
            ? MinutesAt(Math.Max(0, Math.Min(_plotW, p.X)))
            : PriceAt(p.Y);

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_downLine == null) return;
            var line = _downLine;
            var p = e.GetPosition(this);
            // Press state is cleared before releasing capture: ReleaseMouseCapture raises
            // OnLostMouseCapture, which then sees no press and does not report a cancelled drag.
            var moved = _moved;
            _downLine = null; _dragKey = null; _moved = false;
            ReleaseMouseCapture();
            e.Handled = true;
            // A release without movement is a tap; otherwise the final value is reported at the
            // release point.
            if (!moved) LineTapped?.Invoke(line);
            else LineDragged?.Invoke(line, ValueAt(line, p));
            InvalidateVisual();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Capture lost while still pressed (Escape, another window): the drag is abandoned.
            if (_downLine == null) return;
            // Only a press that had become a drag reports the cancellation; a plain press is
            // dropped without any event.
            var moved = _moved;
            _downLine = null; _dragKey = null; _moved = false;
            if (moved) DragCancelled?.Invoke();
            InvalidateVisual();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape releases capture, and OnLostMouseCapture then abandons the drag.
            if (e.Key == Key.Escape && _downLine != null) { ReleaseMouseCapture(); e.Handled = true; return; }
            if (e.Key == Key.Z && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) { UndoRequested?.Invoke(); e.Handled = true; return; }
            // Arrow keys only act on the selected line while it is draggable and undimmed.
            var line = _lines.FirstOrDefault(l => l.Key == SelectedKey && l.Draggable && l.Dimmed == null);
            if (line == null) return;
            // Shift multiplies the step by 5; the Nudge handler decides what one step is worth.
            var big = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 5 : 1;
            int dir = 0;
            if (line.Kind == RiskLineKind.TimeDecay)
            {
                // A TimeDecay line takes all four arrows (right or up moves later); price lines
                // take only Up and Down.
                if (e.Key == Key.Right || e.Key == Key.Up) dir = 1;
                else if (e.Key == Key.Left || e.Key == Key.Down) dir = -1;
            }
            else
            {
                if (e.Key == Key.Up) dir = 1;
                else if (e.Key == Key.Down) dir = -1;
            }
            if (dir == 0) return;
            Nudge?.Invoke(line, dir * big);
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // A drag keeps the cursor captured, so the system restore must not fire mid-drag.
            if (_downLine == null) Cursor = null;
            // A null line either does nothing, when no tooltip is open, or starts the grace timer
            // before it closes.
            WantTip(null);
        }

        // -------- the rule's explanation, on hover --------

        private ToolTip _tip;
        /// <summary>
        /// Key of the line whose explanation is showing; CloseTip resets it to null.
        /// </summary>
        private string _tipKey;
        private DispatcherTimer _tipTimer;

        private void WantTip(RiskLine line)
        {
            var open = _tip != null && _tip.IsOpen;
            // No explanation while a line is being pressed or dragged.
            if (_downLine != null) { CloseTip(); return; }
            // Coming back to the line already shown cancels a pending close.
            if (open && line != null && line.Key == _tipKey) { _tipTimer?.Stop(); return; }
            // Nothing open yet: show the hovered line's explanation straight away.
            if (!open)
            {
                if (line != null) ShowTip(line);
                return;
            }
            // Already open and the pointer left its line: wait out the grace period, then
            // close it or switch to whatever line the pointer is on by then.
            if (_tipTimer == null)
            {
                // Created once and reused; each tick stops it, so it fires at most once per start.
                _tipTimer = new DispatcherTimer { Interval = TipGrace };
                _tipTimer.Tick += (s, e) =>
                {
                    _tipTimer.Stop();
                    if (_downLine != null) { CloseTip(); return; }
                    // The hit test is done again at tick time, so the decision follows where the
                    // pointer is after the grace period.
                    var hit = IsMouseOver ? HitLine(Mouse.GetPosition(this), out _) : null;
                    if (hit == null) { CloseTip(); return; }
                    if (hit.Key != _tipKey) ShowTip(hit);
                };
            }
            if (!_tipTimer.IsEnabled) _tipTimer.Start();
        }

        private void CloseTip()
        {
            _tipTimer?.Stop();
            if (_tip != null) _tip.IsOpen = false;
            _tipKey = null;
        }

        private void ShowTip(RiskLine line)
        {
            // Lines without a TipBody get no tooltip and close any that is open.
            if (line == null || string.IsNullOrEmpty(line.TipBody) || _downLine != null) { CloseTip(); return; }
            if (line.Key == _tipKey && _tip != null && _tip.IsOpen) return;
            _tipKey = line.Key;
            _tipTimer?.Stop();

            // Family colour for name and border, so the bubble reads as belonging to the
            // line it explains rather than as generic grey help.
            var ink = KindBrush(line.Kind);
            var panel = new StackPanel { MaxWidth = 300 };
            panel.Children.Add(new TextBlock
            {
                Text = line.TipTitle ?? "", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = ink
            });
            panel.Children.Add(new TextBlock
            {
                Text = line.TipBody, FontSize = 12.5, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0), Foreground = Token("TextBrush", Colors.White),
                LineHeight = 18
            });
            panel.Children.Add(new TextBlock
            {
                Text = MmRiskTips.Footer(line.Auto, line.Draggable && line.Dimmed == null),
                FontSize = 11, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0), Foreground = Token("TextDimBrush", Colors.Gray)
            });

            // A single ToolTip is created and reused for every line.
            if (_tip == null)
            {
                _tip = new ToolTip
                {
                    PlacementTarget = this, Placement = System.Windows.Controls.Primitives.PlacementMode.Left,
                    Padding = new Thickness(12, 9, 12, 10), BorderThickness = new Thickness(1),
                    HasDropShadow = true,
                    IsHitTestVisible = false  // never takes the click that should reach the line
                };
            }
            var at = Mouse.GetPosition(this);
            // The anchor sits 14 px left of and 18 px above the pointer, clamped to the control,
            // and the bubble opens to its left.
            _tip.PlacementRectangle = new Rect(Math.Max(0, at.X - 14), Math.Max(0, at.Y - 18), 1, 1);
            // Colours are looked up again on each show, so theme resources in effect at that
            // moment are used.
            _tip.Background = Token("ChromeBrush", Color.FromRgb(21, 26, 32));
            _tip.BorderBrush = ink;
            _tip.Content = panel;
            _tip.IsOpen = false;  // re-open so it moves to the new placement
            _tip.IsOpen = true;
        }

        // -------- brushes --------

        private Brush Token(string key, Color fallback) =>
            TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);

        private Brush AutoInk => Readable(Token("AccentBrush", Color.FromRgb(78, 201, 176)));

        // On a light background the accent is pulled toward the text colour so it stays legible.
        private Brush Readable(Brush accent)
        {
            if (!(accent is SolidColorBrush solid) || !(Token("BgBrush", Colors.Black) is SolidColorBrush background)) return accent;
            var back = background.Color;
            // Rec. 709 luma below 140 counts as a dark background and keeps the accent unchanged;
            // otherwise each channel moves 40% toward the text colour. Example: accent red 78
            // toward text red 0 gives 78 - 31.2 = 46.8, truncated to 46.
            if (0.2126 * back.R + 0.7152 * back.G + 0.0722 * back.B < 140) return accent;
            var text = (Token("TextBrush", Colors.Black) as SolidColorBrush)?.Color ?? Colors.Black;
            var color = solid.Color;
            var mixed = new SolidColorBrush(Color.FromRgb(Mix(color.R, text.R), Mix(color.G, text.G), Mix(color.B, text.B)));
            mixed.Freeze();
            return mixed;

            byte Mix(byte x, byte y) => (byte)(x + (y - x) * 0.4);
        }

        private Brush CustomInk => Token("CustomLockBrush", Color.FromRgb(255, 210, 122));

        private Brush Halo
        {
            get
            {
                // A 28% opacity copy of the Custom colour, drawn 6 px wide under Custom lines.
                var halo = CustomInk.Clone();
                halo.Opacity = 0.28;
                halo.Freeze();
                return halo;
            }
        }

        private Brush KindBrush(RiskLineKind kind)
        {
            switch (kind)
            {
                case RiskLineKind.Take: return Token("GainBrush", Colors.SeaGreen);
                case RiskLineKind.Stop: return Token("LossBrush", Colors.IndianRed);
                case RiskLineKind.MaxLoss: return Token("RiskMaxLossBrush", Colors.Firebrick);
                case RiskLineKind.TrailArm:
                case RiskLineKind.TrailBand: return Token("RiskTrailBrush", Colors.Goldenrod);
                case RiskLineKind.Breakeven: return Token("RiskBreakevenBrush", Colors.SteelBlue);
                case RiskLineKind.TimeDecay: return Token("RiskDecayBrush", Colors.MediumPurple);
                case RiskLineKind.ReEntry: return Token("RiskReEntryBrush", Colors.LightSeaGreen);
                default: return Token("TextMutedBrush", Colors.Gray);
            }
        }

        // -------- rendering --------

        protected override void OnRender(DrawingContext dc)
        {
            var w = ActualWidth;
            var h = ActualHeight;
            // Standalone, the whole surface takes the mouse; hosted, only the lines do.
            if (_host == null) dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
            // Hit areas are cleared even when nothing is drawn below, so a skipped render leaves
            // nothing clickable.
            _hits.Clear();
            // Fewer than two candles or a surface under 120 × 80 draws nothing.
            if (_candles.Count < 2 || w < 120 || h < 80) return;
            if (_host != null && !_host.LastScale.Valid) return;

            var now = DateTime.UtcNow;
            var dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var face = new Typeface("Segoe UI");
            var bold = new Typeface(face.FontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);

            FormattedText Text(string s, double size, Brush brush, bool heavy = false) =>
                new FormattedText(s ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, heavy ? bold : face, size, brush, dip);

            // The gutter grows to fit the longest label and its badge, up to 45% of the width.
            var need = 160.0;
            // Each label needs 12 px of lead, its text, 12 px of padding, its badge and 6 px of
            // margin. Example: a 100 px label with a badge needs 152 px, below the 160 px floor.
            // Dimmed lines are measured with their dimmed suffix.
            foreach (var line in _lines.Where(l => l.Kind != RiskLineKind.TimeDecay && !string.IsNullOrEmpty(l.Label)))
            {
                var label = line.Dimmed != null ? line.Label + " · " + line.Dimmed : line.Label;
                need = Math.Max(need, 12 + Text(label, 10.5, Brushes.Black, true).Width + 12 + PillWidth(line) + 6);
            }
            _gutter = Math.Min(need, w * 0.45);
            // Hosted, the host's right margin is set to the gutter so its plot leaves room for the
            // labels. The change is posted to run after this render, and the 0.5 px tolerance
            // stops it being posted again once the margin matches.
            if (_host != null)
            {
                var right = Math.Round(_gutter);
                if (Math.Abs(_host.Margin.Right - right) > 0.5)
                {
                    var host = _host;
                    Dispatcher.BeginInvoke(new Action(() => host.Margin = new Thickness(0, 0, right, 0)));
                }
            }

            // Must run after the gutter is set, because the standalone plot width is the width
            // minus the gutter.
            Measure(w, h);
            var dim = Token("TextDimBrush", Colors.Gray);
            var muted = Token("TextMutedBrush", Colors.Gray);
            var bg = Token("BgBrush", Colors.Black);
            var surface = Token("SurfaceBrush", Color.FromRgb(20, 24, 30));
            var grid = new Pen(Token("GridLineBrush", Color.FromRgb(34, 40, 48)), 1);
            var gain = Token("GainBrush", Colors.SeaGreen);
            var loss = Token("LossBrush", Colors.IndianRed);
            // Candle bodies are 62% of a slot, kept between 1 and 9 px.
            var body = Math.Max(1, Math.Min(9, _slot * 0.62));

            if (_host == null)
            {
                dc.DrawText(Text(_title, 10.5, muted), new Point(6, 3));
                var note = Text(_note, 10.5, dim, true);
                dc.DrawText(note, new Point(_plotW - note.Width - 6, 3));
                for (var i = 0; i <= 4; i++)
                {
                    // The 0.5 px offset puts 1 px grid lines on pixel centres so they stay sharp.
                    var gy = Math.Round(_top + _plotH * i / 4) + 0.5;
                    dc.DrawLine(grid, new Point(0, gy), new Point(_plotW, gy));
                }

                // Candles after the entry are the example's future, so they are fainter.
                for (var i = 0; i < _candles.Count; i++)
                {
                    var candle = _candles[i];
                    var ink = candle.Close >= candle.Open ? gain : loss;
                    var cx = Math.Round(X(i)) + 0.5;
                    // Candles after the entry are drawn at 0.55 opacity and the rest at 0.85.
                    dc.PushOpacity(i > _entryIndex ? 0.55 : 0.85);
                    dc.DrawLine(new Pen(ink, 1), new Point(cx, Y(candle.High)), new Point(cx, Y(candle.Low)));
                    var top = Y(Math.Max(candle.Open, candle.Close));
                    var bottom = Y(Math.Min(candle.Open, candle.Close));
                    // Bodies are at least 1 px tall so an open equal to the close still shows.
                    dc.DrawRectangle(ink, null, new Rect(cx - body / 2, top, body, Math.Max(1, bottom - top)));
                    dc.Pop();
                }
            }

            var x0 = X(_entryIndex);
            var halo = Halo;
            // Automatic lines breathe gently so they read as live.
            var pulse = 0.55 + 0.45 * (0.5 + 0.5 * Math.Sin(2 * Math.PI * (now - DateTime.Today.ToUniversalTime()).TotalSeconds / ShimmerSeconds));

            // A fading ghost where each easing line came from.
            foreach (var move in _moves)
            {
                var line = _lines.FirstOrDefault(l => l.Key == move.Key);
                if (line == null) continue;
                // Ghost opacity falls from 0.45 to 0 over GhostSeconds, the same age at which
                // AnimationsDue drops the move.
                var age = (now - move.Value.Start).TotalSeconds;
                var ghost = new Pen(KindBrush(line.Kind), 1) { DashStyle = DashStyles.Dot };
                dc.PushOpacity(Math.Max(0, 1 - age / GhostSeconds) * 0.45);
                if (line.Kind == RiskLineKind.TimeDecay)
                {
                    var gx = X(_entryIndex + move.Value.FromMinutes / _barMinutes);
                    dc.DrawLine(ghost, new Point(gx, _top), new Point(gx, _top + _plotH));
                }
                else
                {
                    var gy = Y(move.Value.FromPrice);
                    dc.DrawLine(ghost, new Point(x0, gy), new Point(_plotW, gy));
                }
                dc.Pop();
            }

            var slots = new List<LabelSlot>();
            // Trail bands come first so their translucent fill lies under every other line.
            foreach (var line in _lines.OrderBy(l => l.Kind == RiskLineKind.TrailBand ? 0 : 1))
            {
                var ink = KindBrush(line.Kind);
                var selected = line.Key == SelectedKey;
                var dragging = line.Key == _dragKey;
                // A line stays thick for 0.7 s, longer than the 0.45 s ease, so the highlight
                // lingers briefly after it arrives.
                var easing = _moves.TryGetValue(line.Key, out var eased) && (now - eased.Start).TotalSeconds < 0.7;
                // Dimmed lines fade to 0.35; automatic lines pulse except while dragged; all other
                // lines are drawn fully opaque.
                var opacity = line.Dimmed != null ? 0.35 : line.Auto == true && !dragging ? pulse : 1;
                var thickness = dragging || selected || easing ? 2.4 : line.Kind == RiskLineKind.Take ? 2 : 1.4;
                var dash = line.Kind == RiskLineKind.Take || line.Kind == RiskLineKind.TrailArm || line.Kind == RiskLineKind.Breakeven
                    ? DashStyles.Dash : DashStyles.Solid;
                var pen = new Pen(ink, thickness) { DashStyle = dash };
                // The y uses the eased price, so the line glides during a move.
                var y = Y(Displayed(line, now));
                var custom = line.Auto == false;  // Custom lines carry a gold halo

                switch (line.Kind)
                {
                    case RiskLineKind.TrailBand:
                    {
                        // The band runs from the eased Price to Price2, which is not eased; only
                        // the Price2 edge is drawn as a line and labelled.
                        var y2 = Y(line.Price2);
                        var edgeOff = OffChart(line.Price2) != 0;
                        // The fill is skipped only when both edges are off chart.
                        if (!edgeOff || OffChart(line.Price) == 0)
                        {
                            var fill = ink.Clone();
                            fill.Opacity = 0.12;
                            dc.DrawRectangle(fill, null, new Rect(x0, Math.Min(y, y2), Math.Max(0, _plotW - x0), Math.Abs(y2 - y)));
                        }
                        // An off-chart edge shrinks to a 28 px stub at the right, never starting
                        // left of the entry.
                        var from = edgeOff ? Math.Max(x0, _plotW - 28) : x0;
                        dc.PushOpacity(opacity);
                        if (custom) dc.DrawLine(new Pen(halo, 6), new Point(from, y2), new Point(_plotW, y2));
                        dc.DrawLine(new Pen(ink, thickness) { DashStyle = DashStyles.Dot }, new Point(from, y2), new Point(_plotW, y2));
                        dc.Pop();
                        slots.Add(new LabelSlot(line, y2, ink));
                        break;
                    }
                    case RiskLineKind.TimeDecay:
                    {
                        // The rule is kept between the entry and the right edge even when its
                        // minutes fall outside them.
                        var dx = X(_entryIndex + DisplayedMinutes(line, now) / _barMinutes);
                        dx = Math.Max(x0, Math.Min(_plotW, dx));
                        dc.PushOpacity(opacity);
                        if (custom) dc.DrawLine(new Pen(halo, 6), new Point(dx, _top), new Point(dx, _top + _plotH));
                        dc.DrawLine(pen, new Point(dx, _top), new Point(dx, _top + _plotH));
                        dc.Pop();
                        var tag = Text(line.Label, 10.5, ink, true);
                        // The tag moves left when needed so it stays inside the plot.
                        var tx = Math.Min(_plotW - tag.Width - 4, dx + 4);
                        var box = new Rect(tx - 3, _top + 1, tag.Width + 6, 16);
                        dc.DrawRoundedRectangle(bg, new Pen(ink, 1), box, 8, 8);
                        dc.DrawText(tag, new Point(tx, _top + 2));
                        // The tag is clickable; a badge drawn after it is inserted ahead of it in
                        // the hit list.
                        _hits.Add(Tuple.Create(box, line, false));
                        if (line.Auto.HasValue) DrawPill(dc, line, new Point(box.Right + 4, box.Top), Text);
                        break;
                    }
                    case RiskLineKind.ReEntry:
                    {
                        var rx = ReEntryX();
                        var ring = new Pen(ink, thickness) { DashStyle = DashStyles.Dash };
                        dc.PushOpacity(opacity);
                        if (custom) dc.DrawEllipse(null, new Pen(halo, 6), new Point(rx, y), 8, 8);
                        dc.DrawEllipse(null, ring, new Point(rx, y), 8, 8);
                        // The dotted guide runs from the ring's right edge to the plot edge, where
                        // the leader to its label starts.
                        dc.DrawLine(new Pen(ink, 1) { DashStyle = DashStyles.Dot }, new Point(rx + 8, y), new Point(_plotW, y));
                        dc.Pop();
                        slots.Add(new LabelSlot(line, y, ink));
                        break;
                    }
                    default:
                    {
                        // An off-chart line shows only as a short stub at the right edge.
                        var start = OffChart(line.Price) != 0 ? Math.Max(x0, _plotW - 28) : x0;
                        dc.PushOpacity(opacity);
                        if (custom) dc.DrawLine(new Pen(halo, 6), new Point(start, y), new Point(_plotW, y));
                        dc.DrawLine(pen, new Point(start, y), new Point(_plotW, y));
                        if (line.Draggable && line.Dimmed == null)
                        {
                            // The grab handle on the right edge grows from 4.5 to 6 px while the
                            // line is selected or dragged.
                            var handle = dragging || selected ? 6 : 4.5;
                            dc.DrawEllipse(ink, new Pen(bg, 2), new Point(_plotW, y), handle, handle);
                        }
                        dc.Pop();
                        slots.Add(new LabelSlot(line, y, ink));
                        break;
                    }
                }
            }

            if (_host != null)
            {
                // Hosted, the layer is hit-test transparent except along its draggable lines.
                foreach (var line in _lines.Where(l => l.Draggable && l.Dimmed == null))
                {
                    Rect strip;
                    if (line.Kind == RiskLineKind.TimeDecay)
                    {
                        var sx = X(_entryIndex + line.Minutes / _barMinutes);
                        strip = new Rect(sx - 5, _top, 10, _plotH);
                    }
                    else
                    {
                        var sy = Y(line.Kind == RiskLineKind.TrailBand ? line.Price2 : line.Price);
                        strip = new Rect(x0 - 4, sy - 5, Math.Max(0, _plotW - x0 + 8), 10);
                    }
                    dc.DrawRectangle(Brushes.Transparent, null, strip);
                }
            }

            var entryRule = new Pen(muted, 1) { DashStyle = DashStyles.Dot };
            dc.PushOpacity(0.6);
            dc.DrawLine(entryRule, new Point(x0, _top), new Point(x0, _top + _plotH));
            dc.Pop();

            // Replay: shade everything after the exit bar and mark what happened.
            if (_exitBar > _entryIndex)
            {
                var ex = X(_exitBar);
                var shade = bg.Clone();
                shade.Opacity = 0.62;
                dc.DrawRectangle(shade, null, new Rect(ex + _slot / 2, _top, Math.Max(0, _plotW - ex - _slot / 2), _plotH));
            }
            foreach (var mark in _marks)
            {
                // Good marks are green with their tag above the dot, other marks red with the tag
                // below; final marks get a larger dot.
                var ink = mark.Good ? Token("GainBrush", Colors.SeaGreen) : Token("LossBrush", Colors.IndianRed);
                var mx = X(mark.Bar);
                var my = Y(mark.Price);
                var radius = mark.Final ? 6 : 4.5;
                dc.DrawEllipse(ink, new Pen(bg, 2), new Point(mx, my), radius, radius);
                var tag = Text(mark.Text, 10.5, Token("TextBrush", Colors.White), true);
                var ty = mark.Good ? my - radius - 4 - tag.Height : my + radius + 4;
                // Tags are clamped inside the plot vertically and horizontally so marks near an
                // edge stay readable.
                ty = Math.Max(_top + 2, Math.Min(_top + _plotH - tag.Height - 2, ty));
                var tx = Math.Max(2, Math.Min(_plotW - tag.Width - 10, mx - tag.Width / 2));
                var box = new Rect(tx - 5, ty - 1, tag.Width + 10, tag.Height + 2);
                dc.DrawRoundedRectangle(bg, new Pen(ink, 1.2), box, 8, 8);
                dc.DrawText(tag, new Point(tx, ty));
            }

            if (_entry > 0)
            {
                var ey = Y(_entry);
                var entryInk = AutoInk;
                // The box spans from the ask y down to the bid y around the entry rule and is at
                // least 2 px tall.
                if (_ask > _bid && _bid > 0)
                {
                    var askY = Y(_ask);
                    var bidY = Y(_bid);
                    var spread = entryInk.Clone();
                    spread.Opacity = 0.25;
                    dc.DrawRectangle(spread, new Pen(entryInk, 1), new Rect(x0 - 5, askY, 10, Math.Max(2, bidY - askY)));
                }
                // The dot, label and spread label are drawn only when an entry label is set; the
                // spread label sits just under it.
                if (!string.IsNullOrEmpty(_entryLabel))
                {
                    dc.DrawEllipse(Token("TextBrush", Colors.White), new Pen(bg, 2), new Point(x0, ey), 5, 5);
                    var tag = Text(_entryLabel, 10.5, Token("TextBrush", Colors.White), true);
                    var tx = Math.Max(4, x0 - tag.Width - 10);
                    dc.DrawRoundedRectangle(surface, null, new Rect(tx - 3, ey - tag.Height / 2 - 1, tag.Width + 6, tag.Height + 2), 4, 4);
                    dc.DrawText(tag, new Point(tx, ey - tag.Height / 2));
                    if (!string.IsNullOrEmpty(_spreadLabel))
                    {
                        var spreadTag = Text(_spreadLabel, 10, entryInk);
                        var sx = Math.Max(4, x0 - spreadTag.Width - 10);
                        var sy = ey + tag.Height / 2 + 3;
                        dc.DrawRoundedRectangle(surface, null, new Rect(sx - 3, sy - 1, spreadTag.Width + 6, spreadTag.Height + 2), 4, 4);
                        dc.DrawText(spreadTag, new Point(sx, sy));
                    }
                }
            }

            // Labels are drawn last so they lie on top of lines, marks and the entry marker.
            DrawLabels(dc, slots, bg, Text);
        }

        /// <summary>
        /// Stacks labels in line order so none overlap. A forward pass keeps each label at least 21
        /// px below the previous one, then a backward pass pushes labels up from the bottom limit.
        /// Example: lines at 190 and 195 with a limit of 191 first become 190 and 211, then 191 and
        /// 170.
        /// </summary>
        private void DrawLabels(DrawingContext dc, List<LabelSlot> labels, Brush bg, Func<string, double, Brush, bool, FormattedText> text)
        {
            if (labels.Count == 0) return;
            labels.Sort((a, b) => a.LineY.CompareTo(b.LineY));
            const double step = 21;

            // Push labels down so none overlap, then back up from the bottom edge.
            var next = _top + 9;
            foreach (var slot in labels)
            {
                slot.Y = Math.Max(slot.LineY, next);
                next = slot.Y + step;
            }
            var last = _top + _plotH - 9;
            for (var i = labels.Count - 1; i >= 0; i--)
            {
                if (labels[i].Y > last) labels[i].Y = last;
                last = labels[i].Y - step;
            }

            // Hosted labels start 8 px into the gutter the host leaves on its right; standalone
            // ones start 12 px past the plot.
            var left = _host != null ? ActualWidth - _gutter + 8 : _plotW + 12;
            foreach (var slot in labels)
            {
                var line = slot.Line;
                var dimmed = line.Dimmed != null;
                dc.PushOpacity(dimmed ? 0.5 : 1);
                // A leader connects the line's end at the plot edge to its label, which may have
                // been shifted.
                dc.DrawLine(new Pen(slot.Ink, 1), new Point(_plotW, slot.LineY), new Point(left, slot.Y));
                var off = OffChart(line.Kind == RiskLineKind.TrailBand ? line.Price2 : line.Price);
                // The arrow shows that a line's value lies above or below the visible scale.
                var caption = (off > 0 ? "↑ " : off < 0 ? "↓ " : "") + (dimmed ? line.Label + " · " + line.Dimmed : line.Label);
                var formatted = text(caption, 10.5, slot.Ink, true);
                // The text is given whatever room the badge leaves, at least 30 px, and is cut to
                // one line with an ellipsis.
                var room = Math.Max(30, ActualWidth - left - 6 - PillWidth(line));
                formatted.MaxTextWidth = room;
                formatted.MaxLineCount = 1;
                formatted.Trimming = TextTrimming.CharacterEllipsis;
                // The rounded label is 18 px tall, centred on the slot's y, and 12 px wider than
                // the trimmed text.
                var pill = new Rect(left, slot.Y - 9, Math.Min(room, formatted.Width) + 12, 18);
                dc.DrawRoundedRectangle(bg, new Pen(slot.Ink, 1.2), pill, 9, 9);
                dc.DrawText(formatted, new Point(left + 6, slot.Y - formatted.Height / 2));
                dc.Pop();
                _hits.Add(Tuple.Create(pill, line, false));
                // Dimmed labels get no badge.
                if (line.Auto.HasValue && !dimmed) DrawPill(dc, line, new Point(pill.Right + 4, pill.Top), text);
            }
        }

        // The Auto/Custom badge; it is registered first in the hit list so a click on it
        // wins over the label beside it.
        private void DrawPill(DrawingContext dc, RiskLine line, Point at, Func<string, double, Brush, bool, FormattedText> text)
        {
            // An 18 px box holds a background-coloured disc of radius 9 that masks whatever lies
            // under it, then a tinted ring of radius 8.5 with the spark or lock on top.
            var auto = line.Auto == true;
            var ink = auto ? AutoInk : CustomInk;
            var box = new Rect(at.X, at.Y, 18, 18);
            var fill = ink.Clone();
            fill.Opacity = 0.16;
            var centre = new Point(box.Left + 9, box.Top + 9);
            dc.DrawEllipse(Token("BgBrush", Colors.Black), null, centre, 9, 9);
            dc.DrawEllipse(fill, new Pen(ink, 1.1), centre, 8.5, 8.5);
            if (auto) DrawSpark(dc, ink, centre.X, centre.Y);
            else DrawLock(dc, ink, centre.X, centre.Y);
            // Inserted at the front so HitLine finds the badge before the label it overlaps.
            _hits.Insert(0, Tuple.Create(box, line, true));
        }

        /// <summary>
        /// Start point and start time of an ease; it lives in _moves until it is GhostSeconds old.
        /// </summary>
        private sealed class Move
        {
            public double FromPrice;
            public double FromMinutes;
            public DateTime Start;
        }

        /// <summary>
        /// LineY is where the line is drawn and Y is where its label ends up after DrawLabels
        /// stacks the labels.
        /// </summary>
        private sealed class LabelSlot
        {
            public RiskLine Line;
            public double LineY;
            public double Y;
            public Brush Ink;

            public LabelSlot(RiskLine line, double y, Brush ink)
            {
                Line = line;
                LineY = y;
                Y = y;
                Ink = ink;
            }
        }
    }
}
