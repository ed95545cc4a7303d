using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyleNia.TIProGUI.AlertV2;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The alert strip: each alert rides the strip as its own fragment and the strip moves right to
    /// left at a constant speed, so fragments line up shoulder to shoulder at the right edge; a
    /// fragment that has crossed the left edge is dropped.
    /// </summary>
    public partial class AlertTickerBar : UserControl
    {
        /// <summary>
        /// The one speed for the whole strip; it also turns pixels into seconds for the backlog, so
        /// 470 px still waiting beyond the right edge reads as 10 s.
        /// </summary>
        private const double PixelsPerSecond = 47;

        private readonly StackPanel _strip;                  // fragments laid end to end
        private readonly TranslateTransform _shift = new TranslateTransform();
        private double _offset;                              // the strip's shift from the band's left edge
        private TimeSpan _lastFrame = TimeSpan.Zero;         // zero until the first frame is seen
        /// <summary>
        /// Guards the static Rendering event so the handler is never added twice nor removed when
        /// absent.
        /// </summary>
        private bool _rendering;
        /// <summary>
        /// Key is symbol plus description, value the UTC time that pair was last put on the strip.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastQueued = new Dictionary<string, DateTime>();
        private DateTime _lastPrune = DateTime.UtcNow;
        private double _lastVisibleWidth;                    // kept once detached, for a backlog read later

        public AlertTickerBar()
        {
            InitializeComponent();
            _strip = new StackPanel { Orientation = Orientation.Horizontal, RenderTransform = _shift };
            // Animated hinting and grayscale rendering suit text that shifts every frame.
            TextOptions.SetTextHintingMode(_strip, TextHintingMode.Animated);
            TextOptions.SetTextRenderingMode(_strip, TextRenderingMode.Grayscale);
            tickerCanvas.Children.Add(_strip);
            // Rendering follows visibility and load state; Unloaded unhooks the static Rendering
            // event, which would otherwise keep this control referenced and ticking.
            IsVisibleChanged += (s, e) => UpdateRendering();
            Unloaded += (s, e) => StopRendering();
            Loaded += (s, e) => UpdateRendering();
        }

        /// <param name="bullish">True green, false red, null gray.</param>
        public void AddAlert(string symbol, string description, bool? bullish)
        {
            // Repeats are dropped before any element is built.
            if (IsRepeat(symbol, description))
                return;
            TextBlock symbolText = new TextBlock
            {
                Text = symbol,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Resource references rather than fixed brushes, so the colors follow a theme switch:
            // null TextBrush, true GainBrush, false LossBrush.
            symbolText.SetResourceReference(TextBlock.ForegroundProperty,
                !bullish.HasValue ? "TextBrush" : bullish.Value ? "GainBrush" : "LossBrush");
            TextBlock descriptionText = new TextBlock
            {
                Text = description,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            descriptionText.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            Border fragment = new Border
            {
                Padding = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { symbolText, descriptionText }
                }
            };
            // An empty strip starts the fragment at the right edge; with one already in flight, any
            // gap between its end and the right edge becomes this fragment's left margin, so the new
            // fragment still starts at the right edge.
            double visibleWidth = tickerCanvas.ActualWidth > 0 ? tickerCanvas.ActualWidth : ActualWidth;
            if (_strip.Children.Count == 0)
                _offset = visibleWidth;
            else
            {
                // Where the strip's end sits now; with offset 100, width 300 and a 600 px band it
                // is 400, so the new fragment gets a 200 px left margin.
                double frontEdge = _offset + StripWidth();
                if (frontEdge < visibleWidth)
                    fragment.Margin = new Thickness(visibleWidth - frontEdge, 0, 0, 0);
            }
            // Centered with a 1px nudge up; measured at once so the child can be placed now rather
            // than after the next layout pass.
            double height = ActualHeight > 0 ? ActualHeight : 26;
            // DesiredSize includes the margin, so the gap counts in StripWidth and in every later
            // width sum.
            fragment.Measure(new Size(double.PositiveInfinity, height));
            _strip.Children.Add(fragment);
            // With height 26 and a 17 px fragment the top is (26 - 1 - 17) / 2 = 4; Max keeps a
            // taller fragment from going above the band.
            Canvas.SetTop(_strip, Math.Max(0, (height - 1 - fragment.DesiredSize.Height) / 2));
            _shift.X = _offset;
            // Trimmed after adding, since only the new fragment can have pushed the backlog over.
            TrimBacklog();
            // An alert reopens a band that Reset collapsed.
            Visibility = Visibility.Visible;
            UpdateRendering();
        }

        /// <summary>
        /// True when the same alert was sent recently enough that it should not be shown a second
        /// time. Needs both to match: a new description for a symbol already on the strip still
        /// goes through.
        /// </summary>
        private bool IsRepeat(string symbol, string description)
        {
            // Zero or less turns repeat suppression off, and nothing is recorded.
            int window = BrokeragePlusV2Settings.Instance.TickerRepeatSeconds;
            if (window <= 0)
                return false;
            DateTime now = DateTime.UtcNow;
            // A control character joins the parts so ("AB","C") and ("A","BC") give different
            // keys, unless a part itself holds that character.
            string key = symbol + "\x1" + description;
            // Pruning runs at most once a minute; entries older than the window can no longer
            // match, so dropping them loses nothing.
            if ((now - _lastPrune).TotalSeconds > 60)
            {
                // Keys are copied out first because removing while enumerating the dictionary
                // throws.
                foreach (string stale in _lastQueued.Where(p => (now - p.Value).TotalSeconds > window).Select(p => p.Key).ToList())
                    _lastQueued.Remove(stale);
                _lastPrune = now;
            }
            DateTime previous;
            // A repeat does not refresh the time, so the window runs from the last time shown;
            // exactly window seconds later it goes through.
            if (_lastQueued.TryGetValue(key, out previous) && (now - previous).TotalSeconds < window)
                return true;
            _lastQueued[key] = now;
            return false;
        }

        /// <summary>
        /// Falls back from the canvas to the control to the last width seen; zero only if nothing
        /// has ever been laid out.
        /// </summary>
        private double VisibleWidth()
        {
            double width = tickerCanvas.ActualWidth > 0 ? tickerCanvas.ActualWidth : ActualWidth;
            if (width > 0)
                _lastVisibleWidth = width;
            return _lastVisibleWidth;
        }

        /// <summary>
        /// How far the tape queues behind real time: the seconds the end of the strip still needs,
        /// at the constant speed, to reach the band's right edge.
        /// </summary>
        private double BacklogSeconds()
        {
            // With offset 500, strip 900 and band 600, 800 px are still off the right edge: about
            // 17 s.
            return Math.Max(0, _offset + StripWidth() - VisibleWidth()) / PixelsPerSecond;
        }

        /// <summary>
        /// Caps the backlog: once it queues past the setting, the oldest alert nobody has seen yet
        /// goes, not one already coming into view. Uses the band's last known width when detached,
        /// so a backlog built while hidden still sheds alerts.
        /// </summary>
        private void TrimBacklog()
        {
            double max = BrokeragePlusV2Settings.Instance.TickerMaxBacklogSeconds;
            // Zero or less means no cap.
            if (max <= 0)
                return;
            double visible = VisibleWidth();
            // Without any known width the backlog cannot be measured.
            if (visible <= 0)
                return;
            // At least one fragment always stays; if every remaining fragment has already entered,
            // the loop stops with the backlog still over the cap.
            while (_strip.Children.Count > 1 && BacklogSeconds() > max)
            {
                int offscreen = FirstOffscreenIndex(visible);
                if (offscreen < 0)
                    break;
                _strip.Children.RemoveAt(offscreen);
            }
        }

        /// <summary>The first fragment whose left edge is beyond the band — the oldest one nobody has seen yet.</summary>
        private int FirstOffscreenIndex(double visible)
        {
            double left = 0;
            for (int i = 0; i < _strip.Children.Count; i++)
            {
                // A fragment's left edge in band terms is the offset plus the widths before it; at
                // or beyond the band width it has not begun to show.
                if (_offset + left >= visible)
                    return i;
                left += _strip.Children[i].DesiredSize.Width;
            }
            return -1;
        }

        /// <summary>Cleans the band out and hides it.</summary>
        public void Reset()
        {
            _strip.Children.Clear();
            // Clearing the repeat record lets the same alert show right after a reset.
            _lastQueued.Clear();
            StopRendering();
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sums DesiredSize, which is set by the Measure call in AddAlert, so it is right before
        /// any layout pass.
        /// </summary>
        private double StripWidth()
        {
            double width = 0;
            foreach (UIElement child in _strip.Children)
                width += child.DesiredSize.Width;
            return width;
        }

        private void UpdateRendering()
        {
            if (IsVisible && _strip.Children.Count > 0)
                StartRendering();
            else
                StopRendering();
        }

        private void StartRendering()
        {
            if (_rendering)
                return;
            _rendering = true;
            // Zeroed so the first frame after a restart moves nothing instead of jumping by the
            // whole stopped span.
            _lastFrame = TimeSpan.Zero;
            CompositionTarget.Rendering += OnRendering;
        }

        private void StopRendering()
        {
            if (!_rendering)
                return;
            _rendering = false;
            CompositionTarget.Rendering -= OnRendering;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            // RenderingTime is the frame's own time; wall-clock ticks stand in for other argument
            // types.
            TimeSpan frameTime = e is RenderingEventArgs re ? re.RenderingTime : TimeSpan.FromTicks(DateTime.UtcNow.Ticks);
            // Rendering can fire more than once for one frame with the same time; skipping those
            // keeps the strip from moving twice.
            if (frameTime == _lastFrame)
                return;
            if (UnseenHold.IsUnseen(this))
                return; // held before _lastFrame, so it does not bank the hidden span either
            // Capped at 0.1 s, so a 2 s stall moves 4.7 px rather than 94; the first frame moves
            // 0.
            double elapsed = _lastFrame == TimeSpan.Zero ? 0 : Math.Min((frameTime - _lastFrame).TotalSeconds, 0.1);
            _lastFrame = frameTime;
            // A constant speed; each fragment whose right edge has passed the band's left edge is
            // dropped and its width folded back into the offset.
            _offset -= PixelsPerSecond * elapsed;
            while (_strip.Children.Count > 0)
            {
                double width = _strip.Children[0].DesiredSize.Width;
                // Dropping the first fragment adds its width back so the rest stay put: offset
                // -120 with a 100 px fragment leaves -20.
                if (_offset + width >= 0)
                    break; // the first hasn't cleared the band yet
                _strip.Children.RemoveAt(0);
                _offset += width;
            }
            _shift.X = _offset;
            if (_strip.Children.Count == 0)
                StopRendering(); // an empty strip is just painting the band's background
        }
    }
}
