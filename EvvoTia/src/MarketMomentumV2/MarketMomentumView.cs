/*
 * Shows a market momentum reading as three two-part bars (session, last 15 minutes, last 5
 * minutes), each with numbers, detail text and a caption, plus a draining gauge and a status
 * footer. Readings and empty notices come from an IMomentumSource through events that may arrive
 * off the UI thread; they are posted to the dispatcher and then go through Refresh. Refresh works
 * out a MomentumState from the reading, the source's feed silence and the clock, then sets the
 * footer text, restarts the gauge animation and invalidates the surface's arrangement. The surface
 * then calls Relayout with its size, which asks MomentumLayout for a plan of rectangles and places
 * every child in it. A five-second timer re-checks the state so the view can go stale with no new
 * updates, theme and font service events recolour it or drop cached widths, and Dispose undoes
 * every subscription and registration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.MarketMomentumV2
{
    /// <summary>
    /// Loading and unloading only start and stop the timer and refresh the theme registrations;
    /// source and service subscriptions stay in place until Dispose, so the control can be
    /// re-parented and shown again without being rebuilt.
    /// </summary>
    public sealed class MarketMomentumView : UserControl, IDisposable
    {
        public const double MinimumWidth = 150;
        public const double MinimumHeight = 84;
        /// <summary>
        /// Three minutes, used in two ways: as the greatest age of a reading's AsOf time and as the
        /// greatest feed silence. For example, a current reading with AsOf four minutes ago and a
        /// feed silent for 30 seconds is Quiet, not Stale.
        /// </summary>
        public static readonly TimeSpan GoesStale = TimeSpan.FromMinutes(3);

        private readonly IMomentumSource _source;
        private readonly Action<string> _journal;
        private readonly MomentumSurface _surface = new MomentumSurface();
        /// <summary>
        /// Index 0 is the session, 1 the last 15 minutes and 2 the last 5 minutes, matching the
        /// order Windows returns.
        /// </summary>
        private readonly BarParts[] _bars = new BarParts[3];
        private readonly Border _track;
        private readonly Border _fill;
        private readonly TextBlock _footer;
        /// <summary>
        /// The fill's transform origin is its left middle, so ScaleX 1 shows a full gauge and 0 an
        /// empty one, and shrinking draws it toward the left end.
        /// </summary>
        private readonly ScaleTransform _drain = new ScaleTransform(1, 1);
        private readonly DispatcherTimer _watch = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// Text widths keyed by font size, weight and text; they hold only for one font family, so
        /// both a family change in Measure and a font service change clear them.
        /// </summary>
        private readonly Dictionary<string, double> _widths = new Dictionary<string, double>();
        private MarketMomentum _reading;
        /// <summary>
        /// Set only by an Empty notice and cleared by the next update, so a view with no reading
        /// shows Empty rather than Waiting once the source has said there is nothing.
        /// </summary>
        private bool _emptySaid;
        private MomentumState _state;
        private MomentumPlan _plan;
        /// <summary>
        /// The last arrangement the layout chose, handed back to it as Previous on the next plan.
        /// </summary>
        private MomentumArrangement _arrangement = MomentumArrangement.Columns;
        private string _footerText = "";
        private string _footerTip;
        /// <summary>
        /// The last tooltip text, fill token and footer token actually applied, so a relayout
        /// reassigns tooltip objects and resource references only when the value changes.
        /// </summary>
        private string _footerTipShown;
        private string _footerToken;
        private string _fillToken;
        private Color _gainInk = Colors.White;
        private Color _lossInk = Colors.White;
        private SolidColorBrush _gainBrush = Brushes.White;
        private SolidColorBrush _lossBrush = Brushes.White;
        /// <summary>
        /// Opacity of the bar halves, and also the blend factor ApplyTheme uses to work out the
        /// colour those halves appear in.
        /// </summary>
        private double _tint = 0.56;
        private string _measuredFamily;
        /// <summary>
        /// Cap height as a fraction of the em size; 0.7 holds until Measure reads the real family
        /// value.
        /// </summary>
        private double _capsRatio = 0.7;
        private double _pixelsPerDip = 1;
        private bool _disposed;

        /// <summary>
        /// Every time comparison reads this delegate, so a test can replace it, and the constructor
        /// replaces it when a clock is passed in.
        /// </summary>
        public Func<DateTime> Clock = () => DateTime.Now;

        public Func<MomentumDockChoices> DockChoicesProvider;

        public event Action<MomentumState> StateChanged;

        public event Action ColorsChanged;

        public MarketMomentumView(IMomentumSource source, Action<string> journal = null,
            Func<DateTime> clock = null)
        {
            // A null source is rejected here, before any subscription, so every later member can
            // use _source without checking it.
            if (source == null)
                throw new ArgumentNullException("source");
            _source = source;
            _journal = journal;
            if (clock != null)
                Clock = clock;

            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            Focusable = false;
            AutomationProperties.SetName(this, "Market Momentum");

            // The theme and font registrations and the merged control styles have to come before
            // FindResource("Mc.Menu") further down, which throws if the style cannot be found.
            ModernThemeService.Register(Resources);
            ModernFontService.Register(Resources);
            // The root carries ModernTheme's two app resources.  The bars, the track and the footer draw
            // Nothing of their own, so should a resource ever miss this floor, the window stays charcoal
            // Rather than white.
            SetResourceReference(FontFamilyProperty, "AppFontFamily");
            SetResourceReference(BackgroundProperty, "BgBrush");
            // Keyed by the ToolTip type, so it applies to every tooltip in this view without being
            // named.
            Resources[typeof(ToolTip)] = TipStyle();
            Resources.MergedDictionaries.Add(new ModernControlStyles());

            for (int index = 0; index < 3; ++index)
                _bars[index] = BuildBar(index);
            _track = new Border { Name = "GaugeTrack", IsHitTestVisible = false, Opacity = 0.18 };
            _track.SetResourceReference(Border.BackgroundProperty, "TextMutedBrush");
            _fill = new Border { Name = "GaugeFill", IsHitTestVisible = false, RenderTransform = _drain,
                RenderTransformOrigin = new Point(0, 0.5) };
            _footer = new TextBlock { Name = "Footer", TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap, IsHitTestVisible = true };
            _footer.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");

            // Track then fill put the gauge behind the bars and labels; the Hit borders are added
            // after everything else, and since only they and the footer are hit-testable, they are
            // what gets the mouse and shows the bar tooltips.
            _surface.Children.Add(_track);
            _surface.Children.Add(_fill);
            foreach (BarParts bar in _bars)
            {
                _surface.Children.Add(bar.Gain);
                _surface.Children.Add(bar.Loss);
                _surface.Children.Add(bar.GainNumber);
                _surface.Children.Add(bar.LossNumber);
                _surface.Children.Add(bar.GainDetail);
                _surface.Children.Add(bar.LossDetail);
                _surface.Children.Add(bar.Caption);
            }
            _surface.Children.Add(_footer);
            foreach (BarParts bar in _bars)
                _surface.Children.Add(bar.Hit);
            // The surface calls this back with the size it was given whenever it arranges, which
            // is how every InvalidateArrange in this class reaches Relayout.
            _surface.Relayout = Relayout;
            Content = _surface;

            ContextMenu = new ContextMenu { Style = (Style)FindResource("Mc.Menu") };
            ContextMenuOpening += OnContextMenuOpening;

            // ApplyTheme sets bar opacity and ink before anything is shown, and the gauge starts
            // in the muted colour until Refresh picks a fill for the real state.
            ApplyTheme();
            SetFill("TextMutedBrush");
            ModernThemeService.Changed += OnThemeChanged;
            ModernThemeService.OwnChanged += OnOwnThemeChanged;
            ModernFontService.Changed += OnFontChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            _watch.Tick += OnWatch;
            _watch.Start();

            // The handlers are attached before Want is called. If Want raised Updated right away,
            // that reading is kept; otherwise the source's Latest reading, if any, gives the view
            // something to show before the first update.
            _source.Updated += OnUpdated;
            _source.Empty += OnEmpty;
            _source.Note += OnNote;
            _source.Want(this, true);
            if (_reading == null && _source.Latest != null)
                _reading = _source.Latest;
            Refresh();
        }

        public MomentumState State { get { return _state; } }
        public MarketMomentum Reading { get { return _reading; } }
        public MomentumPlan Plan { get { return _plan; } }
        /// <summary>
        /// Reads the background colour from this view's palette and converts it from WPF's Color to
        /// System.Drawing.Color, keeping alpha.
        /// </summary>
        public System.Drawing.Color BackgroundColor
        {
            get
            {
                Color color = MomentumColors.Of(ModernThemeService.PaletteFor(Resources), "BgBrush");
                return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        private DateTime Now { get { return Clock(); } }

        private BarParts BuildBar(int index)
        {
            // Part names end in the bar index, e.g. "Gain0" or "Caption2". The halves take
            // GainBrush and LossBrush as dynamic references, so they follow theme changes without
            // ApplyTheme touching them.
            BarParts bar = new BarParts();
            string tag = index.ToString(CultureInfo.InvariantCulture);
            bar.Gain = new Border { Name = "Gain" + tag, IsHitTestVisible = false };
            bar.Gain.SetResourceReference(Border.BackgroundProperty, "GainBrush");
            bar.Loss = new Border { Name = "Loss" + tag, IsHitTestVisible = false };
            bar.Loss.SetResourceReference(Border.BackgroundProperty, "LossBrush");
            bar.GainNumber = Label("GainNumber" + tag, true);
            bar.LossNumber = Label("LossNumber" + tag, true);
            bar.GainDetail = Label("GainDetail" + tag, false);
            bar.LossDetail = Label("LossDetail" + tag, false);
            bar.Caption = Label("Caption" + tag, false);
            bar.Caption.Text = MomentumText.Captions[index];
            bar.Caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            // A transparent background, unlike a null one, makes the whole border hit-testable in
            // WPF, so the bar's tooltip shows anywhere over its rectangle.
            bar.Hit = new Border { Name = "Hit" + tag, Background = Brushes.Transparent };
            AutomationProperties.SetName(bar.Hit, MomentumText.Captions[index]);
            return bar;
        }

        // The tooltips of this window take their colours, frame and padding from the window's own
        // Resources, so they follow the ModernTheme look.
        private static Style TipStyle()
        {
            return new Style(typeof(ToolTip))
            {
                Setters =
                {
                    new Setter(Control.BackgroundProperty, new DynamicResourceExtension("ChromeBrush")),
                    new Setter(Control.ForegroundProperty, new DynamicResourceExtension("TextBrush")),
                    new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("LineHoverBrush")),
                    new Setter(Control.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Control.PaddingProperty, new Thickness(9, 6, 9, 6)),
                    new Setter(Control.FontSizeProperty, 12d),
                },
            };
        }

        // A string given to a tooltip is shown on a single line, so a long one runs off the screen.
        // Wrapping it in a width-limited TextBlock lets it break into lines; TipStyle already supplies
        // The box's background, border and padding.
        private static object MakeTip(string text)
        {
            // Null or empty text gives no tooltip at all rather than an empty box.
            return string.IsNullOrEmpty(text) ? null
                : new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 };
        }

        private static TextBlock Label(string name, bool bold)
        {
            TextBlock text = new TextBlock { Name = name, IsHitTestVisible = false,
                TextWrapping = TextWrapping.NoWrap, TextAlignment = TextAlignment.Center };
            text.FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal;
            // Labels start collapsed; Say makes one visible only once it has a slot, a size and
            // text.
            text.Visibility = Visibility.Collapsed;
            TextOptions.SetTextRenderingMode(text, System.Windows.Media.TextRenderingMode.ClearType);
            return text;
        }

        // ================================================================ the feed

        private void OnUpdated(MarketMomentum reading)
        {
            // A null reading is ignored, leaving the last one shown. A call from another thread is
            // posted back to the dispatcher with the same reading, and the repeat goes through
            // these checks again.
            if (_disposed || reading == null)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnUpdated(reading)));
                return;
            }
            _reading = reading;
            // Any real update cancels an earlier Empty, so a later loss of the reading shows
            // Waiting again rather than Empty.
            _emptySaid = false;
            Refresh();
        }

        private void OnEmpty()
        {
            if (_disposed)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)OnEmpty);
                return;
            }
            // The source already has something better to show, so the queue's echo has nothing to add.
            if (_reading != null && !_reading.Sample)
                return;
            _reading = null;
            _emptySaid = true;
            Refresh();
        }

        // A sample reading is only shown while the source is still waiting for its connection.
        private void DropLeftoverSample()
        {
            // Both Refresh and OnWatch call this first, so a sample disappears at the next refresh
            // or tick after the connection stops waiting.
            if (_reading != null && _reading.Sample && !_source.WaitingForConnection)
                _reading = null;
        }

        private void OnNote(string text)
        {
            Journal(text);
        }

        private void Journal(string text)
        {
            // With no journal or no text nothing is written; anything the journal throws is
            // swallowed so logging can never break an update or a tick.
            if (_journal == null || string.IsNullOrEmpty(text))
                return;
            try
            {
                _journal("MarketMomentumWindow — " + text);
            }
            catch (Exception)
            {
            }
        }

        // ================================================================ from words to state

        private MomentumState StateNow()
        {
            // Checks run in order: no reading gives Empty or Waiting, a sample gives Sample, a
            // reading the source no longer counts as current gives Resuming or Stale, then age and
            // silence decide. For example, with IntervalSeconds 60, AsOf one minute ago, feed
            // silent 10 seconds and Received 70 seconds ago, the result is Late; with Received 30
            // seconds ago it is Live.
            MarketMomentum reading = _reading;
            if (reading == null)
                return _emptySaid ? MomentumState.Empty : MomentumState.Waiting;
            if (reading.Sample)
                return MomentumState.Sample;

            double? silent = _source.FeedSilentSeconds;
            if (!_source.IsCurrent(reading))
            {
                // Until the feed has been silent too long, the link is still being mended, not failing.
                return silent.HasValue && silent.Value > GoesStale.TotalSeconds ? MomentumState.Stale : MomentumState.Resuming;
            }
            // Old means the reading's own AsOf time is more than GoesStale behind the view's
            // clock.
            bool old = Now - reading.AsOf > GoesStale;
            if (silent.HasValue)
            {
                if (silent.Value > GoesStale.TotalSeconds)
                    return MomentumState.Stale;
                if (old)
                    return MomentumState.Quiet;
            }
            // No feed clock to trust: the window's own clock is the whole evidence there is.
            else if (old)
                return MomentumState.Stale;
            // Reaching this line means the reading is current and not old; Late only says the next
            // update is overdue by the source's interval.
            return (Now - reading.Received).TotalSeconds > _source.IntervalSeconds ? MomentumState.Late : MomentumState.Live;
        }

        // ================================================================ the last thing the gauge said

        // States that all show numbers count as the same kind, so a move among them is not journaled.
        private static bool SameKind(MomentumState a, MomentumState b)
        {
            // For example, Live to Late is the same kind and goes unjournaled, while Live to Stale
            // or Waiting to Live is journaled.
            bool hadNumbers = MomentumState.Live == a || MomentumState.Late == a || MomentumState.Quiet == a;
            bool gotNumbers = MomentumState.Live == b || MomentumState.Late == b || MomentumState.Quiet == b;
            return a == b || (hadNumbers && gotNumbers);
        }

        // ================================================================ the window's own menu

        public event Action<DockMenuItem> DockChosen;

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cancelling the event when there are no choices stops an empty context menu from
            // opening.
            if (!RefreshDockMenu())
                e.Handled = true;
        }

        public bool RefreshDockMenu()
        {
            // A provider that throws is journaled and treated like one that returned nothing, so
            // the caller gets false and the menu does not open.
            MomentumDockChoices choices = null;
            try
            {
                if (DockChoicesProvider != null)
                    choices = DockChoicesProvider();
            }
            catch (Exception ex)
            {
                Journal("the Dock menu could not be made: " + ex.Message);
            }
            if (choices == null || choices.Items.Count == 0)
                return false;

            Style menuItem = (Style)FindResource("Mc.MenuItem");
            Style separator = (Style)FindResource("Mc.MenuSeparator");
            ContextMenu menu = ContextMenu;
            // The menu is rebuilt from scratch each time, so it always reflects the choices at the
            // moment it opens.
            menu.Items.Clear();
            TextBlock status = new TextBlock { Text = choices.Status,
                Style = (Style)FindResource("Mc.Muted"), Margin = new Thickness(8, 4, 8, 4),
                TextWrapping = TextWrapping.Wrap, MaxWidth = 300, IsHitTestVisible = false };
            menu.Items.Add(status);
            menu.Items.Add(new Separator { Style = separator });
            DockGroup? drawn = null;
            // Items are expected in group order: a separator goes in each time the group differs
            // from the previous item's, so groups A, A, B produce one separator between the second
            // and third rows.
            foreach (DockMenuItem item in choices.Items)
            {
                if (drawn != null && item.Group != drawn.Value)
                    menu.Items.Add(new Separator { Style = separator });
                drawn = item.Group;
                DockMenuItem chosen = item;
                MenuItem row = new MenuItem { Header = item.Label, Style = menuItem };
                row.Click += delegate
                {
                    // The event is read into a local once, so a handler removed between the null
                    // check and the call cannot cause a null invocation.
                    Action<DockMenuItem> dock = DockChosen;
                    if (dock != null)
                        dock(chosen);
                };
                menu.Items.Add(row);
            }
            return true;
        }

        // ================================================================ refreshing

        // Public so a test restates the window the way the watch tick would, without waiting out a tick.
        public void CheckNow()
        {
            // Goes through the same checks as a tick, including the disposed check and re-asking a
            // waiting source.
            OnWatch(this, EventArgs.Empty);
        }

        private void OnWatch(object sender, EventArgs e)
        {
            if (_disposed)
                return;
            // Re-asked while the source is still waiting for its connection.
            if (_source.WaitingForConnection)
                _source.Want(this, true);
            DropLeftoverSample();
            MomentumState now = StateNow();
            // A change of state needs the full Refresh: footer, tooltip, gauge, journal and
            // StateChanged.
            if (now != _state)
            {
                Refresh();
                return;
            }
            // The footer's wording for these states changes with the clock alone, but the bars
            // And the gauge only move with an update, so there is nothing to do there.
            if (MomentumState.Stale == now || MomentumState.Quiet == now)
            {
                // Only the footer text is restated here; the footer tooltip and the gauge keep
                // what the last Refresh gave them.
                _footerText = MomentumText.Footer(now, _reading, Now, _source.FeedSilentSeconds);
                _surface.InvalidateArrange();
            }
        }

        private void Refresh()
        {
            if (_disposed)
                return;
            DropLeftoverSample();
            MomentumState state = StateNow();
            // The previous state is captured before _state is overwritten, since both the journal
            // check and StateChanged depend on whether it moved.
            MomentumState previous = _state;
            bool moved = previous != state;
            _state = state;
            _footerText = MomentumText.Footer(state, _reading, Now, _source.FeedSilentSeconds);
            _footerTip = MomentumText.WindowTip(state, _reading);
            // The gauge is restarted on every refresh, even when the state has not moved, because
            // a new reading resets the time left until the next one.
            StartDrain();
            _surface.InvalidateArrange();
            if (!moved)
                return;
            if (!SameKind(previous, state))
                Journal("window is " + state.ToString().ToLowerInvariant());
            Action<MomentumState> changed = StateChanged;
            if (changed != null)
                changed(state);
        }

        // ================================================================ the gauge

        // One animation owns the whole remaining wait: from the remaining fraction down to nothing over
        // Exactly the seconds that remain, so it lands on empty as the next update is due.  Every refresh
        // Restates it.
        private void StartDrain()
        {
            // Any running animation is removed first; otherwise it would keep overriding the
            // ScaleX values set below.
            _drain.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            switch (_state)
            {
                case MomentumState.Stale:
                    SetFill("LossBrush");
                    _drain.ScaleX = 1;
                    return;
                case MomentumState.Waiting:
                case MomentumState.Resuming:
                case MomentumState.Empty:
                    SetFill("TextMutedBrush");
                    _drain.ScaleX = 0;
                    return;
            }
            SetFill(MomentumState.Sample == _state ? "TextMutedBrush" : "GainBrush");
            // The interval is at least one second, which guards the divisions below. For example,
            // with a 60-second interval and a reading received 20 seconds ago, spent is 20, left
            // is 40, and the fill animates from about 0.667 to 0 over 40 seconds.
            double interval = Math.Max(1, _source.IntervalSeconds);
            double spent = _reading == null ? interval : (Now - _reading.Received).TotalSeconds;
            // Left is clamped to the range 0 to interval: a Received time ahead of the clock gives
            // a full gauge, and an overdue one gives 0.
            double left = Math.Max(0, Math.Min(interval, interval - spent));
            if (left <= 0)
            {
                _drain.ScaleX = 0;
                return;
            }
            _drain.ScaleX = left / interval;
            DoubleAnimation ran = new DoubleAnimation
            {
                From = left / interval,
                To = 0,
                Duration = TimeSpan.FromSeconds(left),
                FillBehavior = FillBehavior.HoldEnd,
            };
            _drain.BeginAnimation(ScaleTransform.ScaleXProperty, ran);
        }

        private void SetFill(string token)
        {
            // Re-setting the same resource reference is skipped, since Refresh calls this on every
            // update.
            if (token == _fillToken)
                return;
            _fillToken = token;
            _fill.SetResourceReference(Border.BackgroundProperty, token);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registered afresh on every load, so the window follows theme and font changes again
            // After it has been re-attached.
            ModernThemeService.Unregister(Resources);
            // Unregistering before registering again keeps the Resources dictionary from being
            // registered twice when the control is loaded more than once.
            ModernThemeService.Register(Resources);
            ModernFontService.Unregister(Resources);
            ModernFontService.Register(Resources);
            ApplyTheme();
            // A docking layout may re-parent this control without re-running its measurement, so ask again
            // With the area the window was actually given rather than trusting the last answer.
            _surface.InvalidateArrange();
            // A disposed view can still be loaded again, but its timer is not restarted.
            if (!_disposed)
                _watch.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the timer stops; source events can still refresh an unloaded view.
            _watch.Stop();
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            if (_disposed)
                return;
            ApplyTheme();
        }

        // Only a theme change made for this window's own resources recolours it.
        private void OnOwnThemeChanged(ResourceDictionary resources)
        {
            if (_disposed || !ReferenceEquals(resources, Resources))
                return;
            ApplyTheme();
        }

        private void OnFontChanged(object sender, EventArgs e)
        {
            if (_disposed)
                return;
            // Cached widths were measured in the old font, so they are dropped and the next
            // relayout measures again.
            _widths.Clear();
            _surface.InvalidateArrange();
        }

        private void ApplyTheme()
        {
            // Each ink colour is the text colour InkOn picks for a bar colour blended into the
            // background at _tint, which matches the half as drawn at opacity _tint over the
            // background.
            ModernPalette palette = ModernThemeService.PaletteFor(Resources);
            _tint = MomentumColors.Tint(palette);
            Color background = MomentumColors.Of(palette, "BgBrush");
            _gainInk = MomentumColors.InkOn(MomentumColors.Blend(MomentumColors.Of(palette, "GainBrush"),
                background, _tint));
            _lossInk = MomentumColors.InkOn(MomentumColors.Blend(MomentumColors.Of(palette, "LossBrush"),
                background, _tint));
            // Frozen brushes cannot be changed afterwards and can be shared by all six number and
            // detail labels.
            _gainBrush = Frozen(_gainInk);
            _lossBrush = Frozen(_lossInk);
            foreach (BarParts bar in _bars)
            {
                bar.Gain.Opacity = _tint;
                bar.Loss.Opacity = _tint;
                bar.GainNumber.Foreground = _gainBrush;
                bar.GainDetail.Foreground = _gainBrush;
                bar.LossNumber.Foreground = _lossBrush;
                bar.LossDetail.Foreground = _lossBrush;
                bar.GainDetail.Opacity = 0.85;
                bar.LossDetail.Opacity = 0.85;
            }
            // ColorsChanged is raised after the labels are recoloured, so handlers reading
            // BackgroundColor see the new palette.
            Action colours = ColorsChanged;
            if (colours != null)
                colours();
        }

        private static SolidColorBrush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        // ================================================================ measuring text

        private double TextScale
        {
            get
            {
                // A missing, non-double, NaN, zero or negative AppFontScale counts as 1.
                object scale = Resources["AppFontScale"];
                double value = scale is double ? (double)scale : 1;
                return double.IsNaN(value) || value <= 0 ? 1 : value;
            }
        }

        private double Measure(string text, double size, bool bold)
        {
            // Empty text or a size of zero or less measures 0 without building any text.
            if (string.IsNullOrEmpty(text) || size <= 0)
                return 0;
            string family = FontFamily.Source;
            // A change of family clears every cached width and reads the new family's cap height,
            // which PlaceText also relies on.
            if (family != _measuredFamily)
            {
                _widths.Clear();
                _measuredFamily = family;
                _capsRatio = CapsHeightOf(FontFamily);
            }
            // The key puts size, weight and text together; a 12.5-point semibold "42%" is stored
            // as "12.5b42%". Sizes that differ only past two decimals share an entry.
            string key = size.ToString("0.##", CultureInfo.InvariantCulture) + (bold ? "b" : "n") + text;
            double width;
            if (_widths.TryGetValue(key, out width))
                return width;
            Typeface typeface = new Typeface(FontFamily, FontStyles.Normal, bold ? FontWeights.SemiBold : FontWeights.Normal,
                FontStretches.Normal);
            FormattedText shaped = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, size, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The width includes trailing spaces, so text ending in a space is not measured short.
            width = shaped.WidthIncludingTrailingWhitespace;
            _widths[key] = width;
            return width;
        }

        private static double CapsHeightOf(FontFamily family)
        {
            try
            {
                Typeface typeface = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                GlyphTypeface glyphs;
                // Only cap heights strictly between 0.3 and 1 of the em are taken; anything else,
                // a missing glyph typeface or an exception falls back to 0.7.
                if (typeface.TryGetGlyphTypeface(out glyphs) && glyphs.CapsHeight > 0.3 && glyphs.CapsHeight < 1)
                    return glyphs.CapsHeight;
            }
            catch (Exception)
            {
            }
            return 0.7;
        }

        // ================================================================ laying out

        private MomentumLayoutInput BuildInput(Size size)
        {
            // Measure is passed as a delegate, so the layout measures text through this view's
            // cache and current font.
            MomentumLayoutInput input = new MomentumLayoutInput
            {
                Width = size.Width,
                Height = size.Height,
                TextScale = TextScale,
                Previous = _arrangement,
                HasFooter = !string.IsNullOrEmpty(_footerText),
                Measure = Measure,
            };
            MomentumWindow[] windows = Windows();
            for (int index = 0; index < 3; ++index)
            {
                MomentumWindow window = windows[index];
                if (window == null)
                    continue;
                // The share is the bullish part of the total: 60 bullish and 20 bearish give a
                // share of 0.75, with texts for 60 and 20.
                double total = window.BullishPercent + window.BearishPercent;
                // A negative or empty figure leaves this window without numbers.
                if (window.BullishPercent < 0 || window.BearishPercent < 0 || total <= 0)
                    continue;
                input.Share[index] = window.BullishPercent / total;
                input.GainText[index] = MomentumText.Percent(window.BullishPercent);
                input.LossText[index] = MomentumText.Percent(window.BearishPercent);
                input.GainDetail[index] = MomentumText.HighsText(window, CultureInfo.CurrentCulture);
                input.LossDetail[index] = MomentumText.LowsText(window, CultureInfo.CurrentCulture);
            }
            return input;
        }

        private MomentumWindow[] Windows()
        {
            MarketMomentum reading = _reading;
            // With no reading, all three windows are null, so every bar is left without numbers.
            return reading == null ? new MomentumWindow[3]
                : new[] { reading.Session, reading.Last15m, reading.Last5m };
        }

        private void Relayout(Size size)
        {
            // A size under one pixel either way is skipped, leaving the last placement in place.
            if (_disposed || size.Width < 1 || size.Height < 1)
                return;
            // The DPI scale is read afresh on each layout, with a floor of 0.5, so Snap follows a
            // move to a monitor with another scale.
            _pixelsPerDip = Math.Max(0.5, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            MomentumPlan plan = MomentumLayout.Plan(BuildInput(size));
            _plan = plan;
            _arrangement = plan.Arrangement;
            bool columns = plan.Arrangement == MomentumArrangement.Columns;
            MomentumWindow[] windows = Windows();

            for (int index = 0; index < 3; ++index)
            {
                BarParts bar = _bars[index];
                MomentumBarPlan part = plan.Bars[index];
                Fill(bar.Gain, part.Gain, CornersOf(plan, columns, true, part));
                Fill(bar.Loss, part.Loss, CornersOf(plan, columns, false, part));
                bool known = part.Known;
                MomentumWindow window = windows[index];
                // The layout's Known flag decides between the real percentages and "--"; unknown
                // bars also lose their detail lines, because Say hides a label with null text.
                string gainText = known ? MomentumText.Percent(window.BullishPercent) : "--";
                string lossText = known ? MomentumText.Percent(window.BearishPercent) : "--";
                Say(bar.GainNumber, part.GainNumber, gainText, plan.NumberSize, TextAlignment.Center);
                Say(bar.LossNumber, part.LossNumber, lossText, plan.NumberSize, TextAlignment.Center);
                Say(bar.GainDetail, part.GainDetail,
                    known ? MomentumText.HighsText(window, CultureInfo.CurrentCulture) : null,
                    plan.DetailSize, TextAlignment.Center);
                Say(bar.LossDetail, part.LossDetail,
                    known ? MomentumText.LowsText(window, CultureInfo.CurrentCulture) : null,
                    plan.DetailSize, TextAlignment.Center);
                Say(bar.Caption, part.CaptionSlot, part.Caption, plan.CaptionSize,
                    plan.CaptionsCentered ? TextAlignment.Center : TextAlignment.Left);
                // The hit area covers the caption as well as the bar, so hovering either shows the
                // bar's tooltip.
                Rect target = part.CaptionSlot.IsEmpty ? part.Bar : Rect.Union(part.Bar, part.CaptionSlot);
                _surface.Place(bar.Hit, target);
                string tip = MomentumText.BarTip(index, windows[index], _state, CultureInfo.CurrentCulture);
                // The tooltip and the automation help text are replaced only when the text
                // changes, which leaves an open tooltip alone during routine relayouts.
                if (tip != bar.Tip)
                {
                    bar.Tip = tip;
                    bar.Hit.ToolTip = MakeTip(tip);
                    AutomationProperties.SetHelpText(bar.Hit, tip);
                }
            }

            Rect gauge = Snap(plan.Gauge);
            _surface.Place(_track, gauge);
            _surface.Place(_fill, gauge);
            // A corner radius of half the gauge height gives the track and fill fully rounded
            // ends.
            double ends = gauge.Height / 2;
            _track.CornerRadius = new CornerRadius(ends);
            _fill.CornerRadius = new CornerRadius(ends);

            // The footer is hidden and taken off the surface when the plan gives it no room or
            // there is no text.
            if (plan.Footer.IsEmpty || string.IsNullOrEmpty(_footerText))
            {
                _footer.Visibility = Visibility.Collapsed;
                _surface.Unplace(_footer);
                return;
            }
            _footer.Text = _footerText;
            _footer.FontSize = plan.FooterSize;
            _footer.TextAlignment = columns ? TextAlignment.Center : TextAlignment.Left;
            if (_footerTip != _footerTipShown)
            {
                _footerTipShown = _footerTip;
                _footer.ToolTip = MakeTip(_footerTip);
            }
            // The footer turns to the loss colour only while Stale, and the reference is re-set
            // only when the token changes.
            string footerToken = MomentumState.Stale == _state ? "LossBrush" : "TextMutedBrush";
            if (footerToken != _footerToken)
            {
                _footerToken = footerToken;
                _footer.SetResourceReference(TextBlock.ForegroundProperty, footerToken);
            }
            // Sizes up to 14 use Display formatting and larger ones Ideal, the same rule Say
            // applies to the bar labels.
            TextOptions.SetTextFormattingMode(_footer, plan.FooterSize > 14
                ? TextFormattingMode.Ideal : TextFormattingMode.Display);
            _footer.Visibility = Visibility.Visible;
            PlaceText(_footer, plan.Footer, plan.FooterSize);
        }

        private static CornerRadius CornersOf(MomentumPlan plan, bool columns, bool gain, MomentumBarPlan bar)
        {
            // A half counts as alone when the other half is under half a unit thick; it then gets
            // all four corners rounded.
            double radius = plan.Corner;
            Rect other = gain ? bar.Loss : bar.Gain;
            bool alone = (columns ? other.Height : other.Width) < 0.5;
            if (alone)
                return new CornerRadius(radius);
            // CornerRadius runs top-left, top-right, bottom-right, bottom-left: in columns the
            // gain half rounds its top and the loss half its bottom, and in rows gain rounds its
            // left and loss its right.
            if (columns)
                return gain ? new CornerRadius(radius, radius, 0, 0) : new CornerRadius(0, 0, radius, radius);
            return gain ? new CornerRadius(radius, 0, 0, radius) : new CornerRadius(0, radius, radius, 0);
        }

        private void Fill(Border half, Rect slot, CornerRadius corners)
        {
            // A slot thinner than half a unit either way hides the half and takes it off the
            // surface.
            if (slot.IsEmpty || slot.Width < 0.5 || slot.Height < 0.5)
            {
                half.Visibility = Visibility.Collapsed;
                _surface.Unplace(half);
                return;
            }
            half.Visibility = Visibility.Visible;
            half.CornerRadius = corners;
            _surface.Place(half, Snap(slot));
        }

        private Rect Snap(Rect rect)
        {
            if (rect.IsEmpty)
                return rect;
            // Each edge is rounded to whole device pixels on its own, so two rectangles sharing an
            // edge still meet after snapping. At 1.25 pixels per unit, 10.3 becomes 12.875 pixels,
            // rounds to 13 and comes back as 10.4.
            double scale = _pixelsPerDip;
            double left = Math.Round(rect.Left * scale) / scale;
            double top = Math.Round(rect.Top * scale) / scale;
            double right = Math.Round(rect.Right * scale) / scale;
            double bottom = Math.Round(rect.Bottom * scale) / scale;
            // The size is clamped at zero in case rounding crosses the edges of a very thin
            // rectangle.
            return new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
        }

        // Shows a label in its slot, or hides it when there is no slot, size or text for it.
        private void Say(TextBlock label, Rect slot, string text, double size, TextAlignment alignment)
        {
            if (slot.IsEmpty || size <= 0 || string.IsNullOrEmpty(text))
            {
                label.Visibility = Visibility.Collapsed;
                _surface.Unplace(label);
                return;
            }
            label.Visibility = Visibility.Visible;
            // Text is assigned only when it differs, which avoids a text change on each relayout.
            if (label.Text != text)
                label.Text = text;
            label.FontSize = size;
            label.TextAlignment = alignment;
            TextOptions.SetTextFormattingMode(label, size > 14 ? TextFormattingMode.Ideal : TextFormattingMode.Display);
            PlaceText(label, slot, size);
        }

        // Places a label so that its capitals sit centred on the slot rather than its line box, which
        // Also carries space for descenders.
        private void PlaceText(TextBlock label, Rect slot, double size)
        {
            double baseline = FontFamily.Baseline;
            double lineHeight = FontFamily.LineSpacing * size;
            // The baseline's place in the line box, less half of the cap height, puts the ink's centre
            // On the slot's centre; _capsRatio is the family's own cap height.
            double top = slot.Top + slot.Height / 2 - (baseline - _capsRatio / 2) * size;
            // The box is one line high, from the family's line spacing times the size, and at
            // least one unit.
            _surface.Place(label, new Rect(slot.X, top, slot.Width, Math.Max(1, lineHeight)));
        }

        // ================================================================ lifetime

        public void Dispose()
        {
            // A second call does nothing. The first stops the timer and gauge animation, detaches
            // from the source and tells it false through Want, and unregisters from the theme and
            // font services; the visual tree itself is left as it is.
            if (_disposed)
                return;
            _disposed = true;
            _watch.Stop();
            _watch.Tick -= OnWatch;
            _source.Updated -= OnUpdated;
            _source.Empty -= OnEmpty;
            _source.Note -= OnNote;
            _source.Want(this, false);
            _drain.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            ModernThemeService.Changed -= OnThemeChanged;
            ModernThemeService.OwnChanged -= OnOwnThemeChanged;
            ModernFontService.Changed -= OnFontChanged;
            ModernThemeService.Unregister(Resources);
            ModernFontService.Unregister(Resources);
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
        }

        /// <summary>
        /// The parts of one bar; Tip holds the last tooltip text applied to Hit, which Relayout
        /// compares against.
        /// </summary>
        private sealed class BarParts
        {
            public Border Gain;
            public Border Loss;
            public Border Hit;
            public TextBlock GainNumber;
            public TextBlock LossNumber;
            public TextBlock GainDetail;
            public TextBlock LossDetail;
            public TextBlock Caption;
            public string Tip;
        }
    }
}
