/*
 * Builds a WPF status window in code for one account's automated trading session and keeps it
 * current from a one-second refresh timer. The constructor stores delegates that reach the session
 * and its start, stop and switch actions, builds the layout once, wires the buttons and timers,
 * starts refreshing on Loaded and releases the timers, voice and chart on Closed. New calls from
 * the journal log go into a capped list, are deduplicated against what was already said, then
 * shown in the chat and spoken. A replay drives the spark curve from spoken bookmarks. The
 * close-of-day flow and the seat offer are held to once per day or per interval by date-stamped
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// TIGmo's status window: its layout (built in code), the parts the other pieces fill in, the
    /// refresh clock, the voice, the calls it makes, the replay of a session, the close-of-day
    /// flow and the chart it keeps on what it holds.
    /// </summary>
    internal sealed partial class TimoStatusWindow : Window
    {
        #region Parts of the window

        private readonly TextBlock _headline = new TextBlock { FontSize = 13.5, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 4) };
        private readonly TextBlock _scoreLabel = new TextBlock { FontSize = 10.5, FontWeight = FontWeights.SemiBold };
        private readonly TextBlock _score = new TextBlock { FontSize = 30, FontWeight = FontWeights.Bold, Text = "-" };
        private readonly TextBlock _openScore = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, Text = "-", Margin = new Thickness(4, 0, 14, 0) };
        private readonly TextBlock _closedScore = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, Text = "-", Margin = new Thickness(4, 0, 0, 0) };
        private readonly TextBlock _dayLine = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        private readonly TextBlock _returnLine = new TextBlock { FontSize = 11.5, Visibility = Visibility.Collapsed };
        private readonly TextBlock _addSide = new TextBlock { FontSize = 11, Margin = new Thickness(0, 2, 0, 0) };
        private readonly TextBlock _numbers = new TextBlock { FontSize = 11.5, Margin = new Thickness(0, 4, 0, 4) };
        private readonly TextBlock _market = new TextBlock { FontSize = 11, Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _tradeInfo = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        /// <summary>
        /// ShowOnChart finds this view by IndexOf and inserts the chart right after it, so the
        /// spark must stay a direct child of the body panel.
        /// </summary>
        private readonly TimoSparkView _spark = new TimoSparkView { Height = 110, Margin = new Thickness(0, 4, 0, 4) };
        private readonly WrapPanel _tradeChips = new WrapPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 2, 0, 4) };
        private readonly WrapPanel _feeds = new WrapPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 2, 0, 2) };
        private readonly WrapPanel _extremes = new WrapPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 2, 0, 2) };
        /// <summary>
        /// Layout gives this grid five columns, and only the second one stretches.
        /// </summary>
        private readonly Grid _car = new Grid { Margin = new Thickness(0, 4, 0, 4) };
        /// <summary>
        /// Layout gives this grid four columns, and only the second one stretches.
        /// </summary>
        private readonly Grid _closed = new Grid();
        private readonly StackPanel _orders = new StackPanel { Visibility = Visibility.Collapsed };
        private readonly Border _prepAsk = new Border { Visibility = Visibility.Collapsed, Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 4, 0, 4) };
        private readonly Border _reviewCard = new Border { Visibility = Visibility.Collapsed, Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 4, 0, 4) };
        private readonly StackPanel _chat = new StackPanel();
        private readonly TextBox _question = new TextBox { FontSize = 12.5, Padding = new Thickness(4, 3, 4, 3) };
        private readonly Button _corner = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0) };
        private readonly Button _pause = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0) };
        private readonly Button _hedge = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0) };
        private readonly Button _listen = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0), Content = "🔈 Listen" };
        /// <summary>
        /// Each tick calls CountTick every 50 ms. EndReplay stops it, and so does closing the
        /// window.
        /// </summary>
        private readonly DispatcherTimer _countTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        /// <summary>
        /// Ticks once a second into Refresh and the review offer. It starts only when the window
        /// has loaded and stops when it closes.
        /// </summary>
        private readonly DispatcherTimer _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Created on first use by ShowOnChart and disposed when the window closes, so null means
        /// no symbol has been charted yet.
        /// </summary>
        private TimoChartPane _chart;

        #endregion

        #region State

        /// <summary>What TIGmo has called, with the time, newest last; the chat shows what is new.</summary>
        private readonly List<KeyValuePair<DateTime, string>> _scoreCalls = new List<KeyValuePair<DateTime, string>>();
        private readonly TimoColor _color = new TimoColor();
        /// <summary>
        /// Holds "ticks|text" keys of every call seen, with ordinal comparison. ShowPlays treats a
        /// call as fresh only when Add returns true, so a call is never spoken twice in one window.
        /// </summary>
        private readonly HashSet<string> _spoken = new HashSet<string>(StringComparer.Ordinal);
        private TimoVoice.Style _style = TimoVoice.Styles[0];
        private List<TimoTradeView.Trade> _viewTrades = new List<TimoTradeView.Trade>();
        private List<KeyValuePair<DateTime, string>> _viewCalls = new List<KeyValuePair<DateTime, string>>();
        private List<CalrarelTape.Sample> _viewTape = new List<CalrarelTape.Sample>();
        private DateTime _viewDay = DateTime.Today;
        private int _viewIndex = -1;
        private List<CalrarelTape.Sample> _parkedCurve = new List<CalrarelTape.Sample>();
        private DateTime _parkedCurveAt;
        private List<TimoTradeView.Trade> _parkedTrades = new List<TimoTradeView.Trade>();
        private DateTime _parkedTradesAt;
        private Dictionary<string, TimoStatus.Rider> _theirRiders = new Dictionary<string, TimoStatus.Rider>();
        private string _unwatched = "";
        private string _feedsShown;
        private DateTime _sparkAt;
        private DateTime _pausedUpdateAt;
        private DateTime _lastDriveTick = DateTime.Now;
        private DateTime _lastColor;
        /// <summary>
        /// Set to today by ShowReview, which records that the review was given today.
        /// </summary>
        private DateTime _reviewOfferedFor;
        private DateTime _reviewCheckedAt;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first full-board check is not held back by the
        /// SeatAskEveryMinutes throttle.
        /// </summary>
        private DateTime _seatsAskedAt;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first SurfTick with two or more held names moves at
        /// once.
        /// </summary>
        private DateTime _surfAt;
        /// <summary>
        /// Set by PickChart. SurfTick measures SurfHoldSeconds from it before it resumes surfing.
        /// </summary>
        private DateTime _chartPickedAt;

        #endregion

        /// <summary>
        /// The delegates are kept rather than their results, so each use reads the current session,
        /// which may be null. Exceptions from the optional setup steps are swallowed, and a default
        /// takes their place.
        /// </summary>
        private TimoStatusWindow(string account, int sizeDollars, MmEntryMode mode, Func<MoneyMachineSessionClass> session,
            Action turnOff, bool live, Func<List<TimoAccountSwitch.Choice>> choices, Action<string> switchTo,
            Action openChoices, Action turnOn, Action cancelStart)
        {
            _account = account;
            _sizeDollars = sizeDollars;
            _mode = mode;
            _session = session;
            _turnOff = turnOff;
            _live = live;
            _choices = choices;
            _switchTo = switchTo;
            _openChoices = openChoices;
            _turnOn = turnOn;
            _cancelStart = cancelStart;
            // The closed list is the first tab shown. The tab callback in Layout flips this and
            // _showOrders together.
            _showClosed = true;

            // The account is scrubbed before it appears in the title. UpdateBanner rebuilds the
            // title the same way and adds the current activity.
            Title = "TIGmo - " + Privacy.Scrub(account ?? "") + (live ? " (LIVE)" : "");
            Width = 560;
            Height = 860;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            try { Icon = TimoMark.Icon(); } catch (Exception ex) { ex.ToString(); }
            try { _style = TimoVoice.StyleNamed(BrokeragePlusV2Settings.Instance.TimoVoicePersona); } catch (Exception ex) { ex.ToString(); }
            // Today's play log for this account, as (time, call) pairs. If it fails to load, the
            // list is empty, so Recap reports a restart only when earlier calls exist today.
            try { _beforeRestart = TimoPlayLog.On(DateTime.Today, account).Select(p => new KeyValuePair<DateTime, string>(p.At, p.Call)).ToList(); }
            catch (Exception ex) { ex.ToString(); _beforeRestart = new List<KeyValuePair<DateTime, string>>(); }
            // Starting at the journal's latest sequence means ShowPlays reads only lines written
            // after the window opened.
            _playsSeq = MoneyMachineJournalLog.Latest;
            _playsAccount = account;

            // Layout has to run before anything that looks up the body panel through Content, as
            // ShowOnChart does.
            Content = Layout();
            _corner.Click += (s, e) => CornerClicked();
            _pause.Click += (s, e) => TogglePause();
            _hedge.Click += (s, e) => ToggleHedge();
            _listen.Click += (s, e) => ToggleListen();
            _countTimer.Tick += (s, e) => CountTick();
            // Refresh and the review offer each have their own try, so a failure in one does not
            // skip the other on that tick.
            _refreshTimer.Tick += (s, e) =>
            {
                try { Refresh(); } catch (Exception ex) { ex.ToString(); }
                try { MaybeOfferReviewAfterClose(); } catch (Exception ex) { ex.ToString(); }
            };
            // The saved listening choice is applied before the first Refresh, so calls made on the
            // first look can be spoken. The timer is started only after that first refresh.
            Loaded += (s, e) =>
            {
                bool listening = false;
                try { listening = BrokeragePlusV2Settings.Instance.TimoListening; } catch (Exception ex) { ex.ToString(); }
                if (listening) SetListening(true);
                try { Refresh(); } catch (Exception ex) { ex.ToString(); }
                _refreshTimer.Start();
            };
            // The timers stop first, so no tick can reach the voice after it is disposed. Nulling
            // _voice then makes Say return early for any late caller.
            Closed += (s, e) =>
            {
                _refreshTimer.Stop();
                _countTimer.Stop();
                HushVoice();
                _voice = null;
                TimoProgressStore.Save();
                try { _chart?.Dispose(); } catch (Exception ex) { ex.ToString(); }
            };
        }

        /// <summary>
        /// Registers the brushes as window resources by key. Every SetResourceReference in this
        /// window looks them up by these exact names, so renaming a key leaves its text without
        /// that colour.
        /// </summary>
        private UIElement Layout()
        {
            Resources["TextBrush"] = new SolidColorBrush(Color.FromRgb(0x1F, 0x25, 0x2E));
            Resources["TextMutedBrush"] = new SolidColorBrush(Color.FromRgb(0x6B, 0x72, 0x80));
            Resources["GainBrush"] = new SolidColorBrush(Color.FromRgb(0x1E, 0x8E, 0x3E));
            Resources["LossBrush"] = new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28));
            Resources["AccentBrush"] = new SolidColorBrush(TimoMark.Brand);
            Resources["LineBrush"] = new SolidColorBrush(Color.FromRgb(0xD6, 0xDA, 0xE0));
            Resources["SurfaceBrush"] = new SolidColorBrush(Color.FromRgb(0xF3, 0xF5, 0xF8));
            // This is the brand colour at alpha 40 out of 255, a faint tint of the accent.
            Resources["InsetBrush"] = new SolidColorBrush(Color.FromArgb(40, TimoMark.Brand.R, TimoMark.Brand.G, TimoMark.Brand.B));

            var body = new StackPanel { Margin = new Thickness(14, 10, 14, 10) };

            var top = new DockPanel();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            // The matrix window answers "what am I looking at": the names in play, let go, and on the bench.
            var looking = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0), Content = "👁 Looking at", ToolTip = "What am I looking at?" };
            looking.Click += (s, e) => TimoMatrixWindow.ShowFor(this, _session);
            // The array order is the left-to-right order of the buttons.
            foreach (Button b in new[] { looking, _listen, _hedge, _pause, _corner }) buttons.Children.Add(b);
            // The button panel is docked right and added before the name panel, so the name, as
            // the last child of the DockPanel, fills the remaining width.
            DockPanel.SetDock(buttons, Dock.Right);
            top.Children.Add(buttons);
            var name = new StackPanel { Orientation = Orientation.Horizontal };
            FrameworkElement mark = TimoMark.Element(20);
            mark.Margin = new Thickness(0, 0, 6, 0);
            name.Children.Add(mark);
            name.Children.Add(new TextBlock { Text = "TIGmo", FontFamily = TimoMark.NameFont, FontSize = 16, VerticalAlignment = VerticalAlignment.Center });
            name.Children.Add(ModeBadge(_mode));
            top.Children.Add(name);
            body.Children.Add(top);
            body.Children.Add(_headline);

            _scoreLabel.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            body.Children.Add(_scoreLabel);
            body.Children.Add(_score);
            var split = new StackPanel { Orientation = Orientation.Horizontal };
            split.Children.Add(Muted("Open", 12));
            split.Children.Add(_openScore);
            split.Children.Add(Muted("Closed", 12));
            split.Children.Add(_closedScore);
            body.Children.Add(split);
            foreach (TextBlock t in new[] { _dayLine, _returnLine, _addSide, _numbers })
            {
                t.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                body.Children.Add(t);
            }
            body.Children.Add(_spark);
            _tradeInfo.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            body.Children.Add(_tradeInfo);
            body.Children.Add(TradeChips());
            body.Children.Add(_feeds);
            body.Children.Add(_extremes);

            body.Children.Add(Caption("IN THE CAR"));
            foreach (var width in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto, GridLength.Auto })
                _car.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            body.Children.Add(_car);

            // The callback's flag is true for the ORDERS tab. Both shown markers are cleared, and
            // Refresh runs at once instead of waiting for the next timer tick.
            body.Children.Add(Tabs("CLOSED TODAY", "ORDERS", second =>
            {
                _showOrders = second;
                _showClosed = !second;
                _closed.Visibility = second ? Visibility.Collapsed : Visibility.Visible;
                _orders.Visibility = second ? Visibility.Visible : Visibility.Collapsed;
                _closedShown = null;
                _ordersShown = null;
                try { Refresh(); } catch (Exception ex) { ex.ToString(); }
            }));
            for (int i = 0; i < 4; i++)
                _closed.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            body.Children.Add(_closed);
            body.Children.Add(_orders);
            body.Children.Add(_prepAsk);
            body.Children.Add(_reviewCard);

            body.Children.Add(Caption("TALK TO TIGMO"));
            // The chat has a fixed height of 170, so a long conversation scrolls inside its own
            // viewer rather than stretching the window.
            body.Children.Add(new ScrollViewer { Content = _chat, Height = 170, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            body.Children.Add(AskRow());
            body.Children.Add(AddRow());
            _market.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            body.Children.Add(_market);

            // ShowOnChart relies on this shape: a ScrollViewer whose Content is the body
            // StackPanel.
            return new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        #region Small builders

        private static TextBlock Caption(string text)
        {
            // A section heading at 10.5 pt semibold, with 8 above and 2 below, in the muted brush.
            var caption = new TextBlock { Text = text, FontSize = 10.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 2) };
            caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return caption;
        }

        /// <summary>Quiet text in the muted colour.</summary>
        private static TextBlock Muted(string text, double size)
        {
            var muted = new TextBlock { Text = MmCardWindow.Shown(text), FontSize = size, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            muted.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return muted;
        }

        /// <summary>A price as the car shows it: cents, or four decimals under a dollar.</summary>
        private static string Px(double price)
        {
            // Examples with invariant formatting: 0.5 gives "$0.5000", 1234.5 gives "$1,234.50",
            // and -0.25 gives "$-0.2500", because the test is on the absolute value.
            return "$" + price.ToString(Math.Abs(price) < 1 ? "0.0000" : "#,0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>A small chip under the chart; a chart chip stands out.</summary>
        private Button Chip(string text, string tip, Action onClick, bool chart)
        {
            // The style comes from the application's resources by key, so a chart chip gets the
            // primary look. A null onClick makes the click do nothing.
            var chip = new Button { Content = text, ToolTip = tip, FontSize = 11, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 2) };
            chip.SetResourceReference(StyleProperty, chart ? "Mc.PrimaryButton" : "Mc.Button");
            chip.Click += (s, e) => onClick?.Invoke();
            return chip;
        }

        /// <summary>
        /// A button for the right-hand side of a card, spaced 8 from its neighbour. Callers attach
        /// their own Click handler.
        /// </summary>
        private Button CardButton(string text, bool primary)
        {
            var button = new Button { Content = text, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(8, 0, 0, 0) };
            button.SetResourceReference(StyleProperty, primary ? "Mc.PrimaryButton" : "Mc.Button");
            return button;
        }

        /// <summary>The look of an offer card: the surface with TIGmo's brand edge.</summary>
        private static void StyleCard(Border card)
        {
            card.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            card.BorderBrush = new SolidColorBrush(TimoMark.Brand);
            // Only the left edge gets a border, 3 px wide in the brand colour, over the surface
            // brush.
            card.BorderThickness = new Thickness(3, 0, 0, 0);
        }

        private System.Windows.Forms.IWin32Window Owner32()
        {
            // Wraps this window's HWND so that WinForms-style dialogs such as TimoCard can be
            // owned by it.
            return new OwnerHandle(new WindowInteropHelper(this).Handle);
        }

        #endregion

        #region Buttons

        /// <summary>
        /// _cornerAct is nullable. TurnOn and CancelStart run their own delegates, and null or any
        /// other value falls to turnOff.
        /// </summary>
        private void CornerClicked()
        {
            try
            {
                switch (_cornerAct)
                {
                    case CornerAct.TurnOn: _turnOn?.Invoke(); break;
                    case CornerAct.CancelStart: _cancelStart?.Invoke(); break;
                    default: _turnOff?.Invoke(); break;
                }
            }
            catch (Exception ex) { ex.ToString(); }
            // Cleared whether the action succeeded or threw, so the next Refresh decides the
            // corner button afresh.
            _cornerAct = null;
            try { Refresh(); } catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>Both sides on or off: the session's hedge, and the saved choice for the next start.</summary>
        private void ToggleHedge()
        {
            MoneyMachineSessionClass session = null;
            try { session = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
            // The new value is the opposite of the session's hedge setting. With no session or
            // settings, it is the opposite of the saved TimoBothSides. If the session has
            // TimoHedge false, on becomes true, and both places get true.
            bool on = !(session?.MoneyMachineSettings?.TimoHedge ?? BrokeragePlusV2Settings.Instance.TimoBothSides);
            if (session?.MoneyMachineSettings != null) session.MoneyMachineSettings.TimoHedge = on;
            try
            {
                var settings = BrokeragePlusV2Settings.Instance;
                settings.TimoBothSides = on;
                settings.Save();
            }
            catch (Exception ex) { ex.ToString(); }
            try { Refresh(); } catch (Exception ex) { ex.ToString(); }
        }

        #endregion

        #region Voice

        /// <summary>Speaks a line in TIGmo's style - unless the voice is off or paused, or the line is not for the listener.</summary>
        private void Say(string text)
        {
            // The guards run in order. Having no voice, a paused voice, the program closing or
            // blank text each stop it before any speech work begins.
            if (_voice == null || _speechPaused || _appClosing || string.IsNullOrWhiteSpace(text)) return;
            if (TimoCalls.NotForTheListener(text)) return;
            // The text is scrubbed first, then made speakable, then wrapped in SSML for the
            // current style, so the synthesiser never sees unscrubbed text.
            try { _voice.SpeakSsml(TimoVoice.Ssml(TimoVoice.Speakable(Privacy.Scrub(text)), _style)); }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>Takes the voice the style asks for; returns its name for the tooltip.</summary>
        private string PickVoiceFor(TimoVoice.Style style)
        {
            // A null style falls back to the first style. The result is null when there is no
            // voice or the voice throws.
            try { return _voice?.Use(style ?? TimoVoice.Styles[0]); }
            catch (Exception ex) { ex.ToString(); return null; }
        }

        /// <summary>Stops whatever is being said and lets the voice go.</summary>
        private void HushVoice()
        {
            try
            {
                // Queued speech is cancelled before the voice is disposed, and both calls sit
                // under one catch.
                _voice?.CancelAll();
                _voice?.Dispose();
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>The program is closing: the window says nothing more and its progress is kept.</summary>
        public static void AppClosing()
        {
            // _appClosing is static, so Say in any window returns early from now on. _open is the
            // static current window, if there is one.
            _appClosing = true;
            try { _open?.HushVoice(); } catch (Exception ex) { ex.ToString(); }
            TimoProgressStore.Save();
        }

        #endregion

        #region Calls

        /// <summary>
        /// Brings the new calls to the chat and the voice: the journal lines of this account that
        /// make a call, and the score and colour calls of the refresh. The first look only
        /// learns what is already there.
        /// </summary>
        private void ShowPlays()
        {
            // When the account has changed, the sequence jumps to the journal's latest, so the old
            // account's lines are not brought in as new calls.
            if (!string.Equals(_playsAccount, _account, StringComparison.Ordinal))
            {
                _playsAccount = _account;
                _playsSeq = MoneyMachineJournalLog.Latest;
            }
            // Math.Max keeps the sequence moving forward even when lines arrive out of order.
            // Routine lines and other accounts' lines still advance it, so they are not read
            // again.
            foreach (var line in MoneyMachineJournalLog.Since(_playsSeq))
            {
                _playsSeq = Math.Max(_playsSeq, line.Sequence);
                if (line.Routine || line.Account != _account) continue;
                string call = TimoCalls.Call(line.Text, line.At);
                // Only consecutive repeats are dropped. Calls A, A, B, A add A, B, A.
                if (call == null || call == _prevCall) continue;
                _prevCall = call;
                _scoreCalls.Add(new KeyValuePair<DateTime, string>(line.At, call));
            }
            while (_scoreCalls.Count > 16) _scoreCalls.RemoveAt(0);

            // The signature joins every call's ticks and text. An unchanged list returns here
            // without touching _spoken.
            string signature = string.Join("|", _scoreCalls.Select(c => c.Key.Ticks + c.Value));
            if (signature == _shownSignature) return;
            _shownSignature = signature;
            // Fresh is computed before the primed check. On the first look this registers every
            // existing call in _spoken, which is why those calls are never said later.
            var fresh = _scoreCalls.Where(c => _spoken.Add(c.Key.Ticks + "|" + c.Value)).ToList();
            if (!_primed)
            {
                // The first look builds sentences for what is already on the board - they are
                // known, not news, so they are neither shown again nor said.
                _primed = true;
                // _morningDay holds today's date as yyyy-MM-dd, so the greeting comes at most once
                // per calendar day, even across several first looks.
                string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (_morningDay != today)
                {
                    _morningDay = today;
                    string hello = TimoCalls.Greeting(DateTime.Now);
                    if (!string.IsNullOrEmpty(hello)) { AddChat(hello, false); Say(hello); }
                }
                return;
            }
            // Only the newest PlaysShown fresh calls are shown and said. With five fresh calls and
            // a PlaysShown of 3, Skip(2) leaves the last three.
            foreach (var call in fresh.Skip(Math.Max(0, fresh.Count - PlaysShown)))
            {
                AddChat(call.Value, false);
                Say(call.Value);
            }
        }

        private string CheckInPath()
        {
            // Invalid file-name characters are removed by splitting on them and joining the
            // pieces. "AB/12" becomes "checkin-AB12.txt", and a null account becomes
            // "checkin-account.txt".
            return Path.Combine(TimoPlayLog.Folder(), "checkin-" + string.Concat((_account ?? "account").Split(Path.GetInvalidFileNameChars())) + ".txt");
        }

        /// <summary>The last check-in's key and time, as SaveCheckIn kept them; null when none.</summary>
        private void LastCheckIn(out string key, out DateTime? at)
        {
            key = null;
            at = null;
            try
            {
                string path = CheckInPath();
                if (!File.Exists(path)) return;
                // The split stops at the first newline, so the key may contain newlines. A file
                // with no newline, or a time that does not parse, leaves both outputs null.
                string[] parts = File.ReadAllText(path).Split(new[] { '\n' }, 2);
                DateTime when;
                if (parts.Length == 2 && DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out when))
                {
                    at = when;
                    key = parts[1];
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>Keeps the key of the check-in just made, so a restart does not repeat it.</summary>
        private void SaveCheckIn(string key)
        {
            // The "o" round-trip format is what LastCheckIn parses back with RoundtripKind. A null
            // key is written as an empty string.
            try { File.WriteAllText(CheckInPath(), DateTime.Now.ToString("o", CultureInfo.InvariantCulture) + "\n" + (key ?? "")); }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>The time of the last call that names the symbol; null when none does.</summary>
        private static DateTime? LastMention(List<KeyValuePair<DateTime, string>> calls, string symbol)
        {
            if (calls == null || string.IsNullOrEmpty(symbol)) return null;
            // The symbol is regex-escaped and bounded by \b. "AA" matches "sold AA" but not
            // "AAPL", and the dot in "BRK.B" matches only a dot.
            var hits = calls.Where(c => c.Value != null
                && System.Text.RegularExpressions.Regex.IsMatch(c.Value, @"\b" + System.Text.RegularExpressions.Regex.Escape(symbol) + @"\b")).ToList();
            // Max picks the latest time among all matches, whatever the list order.
            return hits.Count == 0 ? (DateTime?)null : hits.Max(c => c.Key);
        }

        /// <summary>
        /// The whole board is shown under the cap: every seat is taken while names wait for one.
        /// TIGmo offers more seats, at most every SeatAskEveryMinutes.
        /// </summary>
        private void OfferSeats(TimoStatus.State state, List<TimoMatrix.Row> rows)
        {
            // The board is full when held plus working reaches the cap. With Cap 5, Held 3 and
            // Working 2 it is full. A cap of 0 or less turns the offer off.
            if (!state.Running || state.Cap <= 0 || state.Held + state.Working < state.Cap) return;
            // Counts names outside the board whose status contains "seats are taken", matched
            // case-sensitively.
            int waiting = rows.Count(r => r.Lane == TimoMatrix.Lane.NotIn && (r.Status ?? "").IndexOf("seats are taken", StringComparison.Ordinal) >= 0);
            if (waiting == 0 || (DateTime.Now - _seatsAskedAt).TotalMinutes < SeatAskEveryMinutes) return;
            // The time is stamped before asking, so a declined offer still waits
            // SeatAskEveryMinutes before the next one.
            _seatsAskedAt = DateTime.Now;
            string ask = "Every seat is taken and " + waiting + (waiting == 1 ? " name is" : " names are") + " waiting. Add " + MoreSeats + " more seats?";
            Say(ask);
            if (!TimoCard.Ask(Owner32(), "More seats?", ask, null)) return;
            MoneyMachineSessionClass session = null;
            try { session = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
            if (session == null) return;
            // TimoAddSeats returns the new seat count, which the chat reports.
            int seats = session.TimoAddSeats(MoreSeats);
            AddChat(seats + " seats now.", false);
        }

        /// <summary>The heading of the window follows what TIGmo is doing.</summary>
        private void UpdateBanner(TimoStatus.State state, List<TimoStatus.Rider> riders)
        {
            // A replay outranks the session state. Otherwise a running session is paused or
            // driving, and anything else is parked.
            string doing = _replaying ? "replay" : state.Running ? (state.Paused ? "paused" : "driving") : "parked";
            Title = "TIGmo - " + Privacy.Scrub(_account ?? "") + (_live ? " (LIVE)" : "") + " - " + doing
                + (state.Running && riders.Count > 0 ? " - " + riders.Count + " held" : "");
        }

        #endregion

        #region Chart

        /// <summary>Shows the symbol on TIGmo's chart and holds it there a while before surfing on.</summary>
        private void PickChart(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            _chartPick = symbol;
            _chartPickedAt = DateTime.Now;
            // This raises the hold flag that SurfTick honours for SurfHoldSeconds from
            // _chartPickedAt.
            _pausedRegularSurf = true;
            ShowOnChart(symbol);
        }

        private void ShowOnChart(string symbol)
        {
            try
            {
                if (_chart == null)
                {
                    // The pane is built once and placed directly after the spark. Any failure
                    // here, including a body of a different shape, is swallowed with the rest.
                    _chart = new TimoChartPane { Height = 220, Margin = new Thickness(0, 4, 0, 4) };
                    var body = (((ScrollViewer)Content).Content as StackPanel);
                    body?.Children.Insert(body.Children.IndexOf(_spark) + 1, _chart);
                }
                MoneyMachineSessionClass session = null;
                try { session = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
                TimoStatus.Rider rider = null;
                try { rider = session?.TimoRiders().FirstOrDefault(r => r.Symbol == symbol); } catch (Exception ex) { ex.ToString(); }
                // A held name shows its profit in the heading and its entry price. A name that is
                // not held shows only the symbol and an entry of 0.
                _chart.Show(symbol, rider == null ? symbol : symbol + " - " + TimoCalls.Money(rider.Profit, true), rider?.Entry ?? 0);
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>Keeps the chart on something held: a name that was sold makes way for the first one still held.</summary>
        private void KeepChartShowing(List<TimoStatus.Rider> riders)
        {
            if (_chart == null || string.IsNullOrEmpty(_chartPick)) return;
            // Nothing changes while the pick is still held or when nothing is held at all.
            if (riders.Any(r => r.Symbol == _chartPick) || riders.Count == 0) return;
            // The replacement is the first rider in the list, not the next one after the sold
            // name.
            _chartPick = riders[0].Symbol;
            ShowOnChart(_chartPick);
        }

        /// <summary>
        /// While driving, the chart surfs through the held names every SurfSeconds; a name picked
        /// by hand is held SurfHoldSeconds first.
        /// </summary>
        private void SurfTick(List<TimoStatus.Rider> riders)
        {
            // Surfing needs at least two held names. With fewer, the flag drops and the chart
            // stays as it is.
            if (_chart == null || riders.Count < 2) { _surfing = false; return; }
            // While a hand pick is inside its hold, the regular surf waits. Once the hold has
            // passed, the flag clears and normal pacing resumes.
            if (_pausedRegularSurf && (DateTime.Now - _chartPickedAt).TotalSeconds < SurfHoldSeconds) return;
            _pausedRegularSurf = false;
            if ((DateTime.Now - _surfAt).TotalSeconds < SurfSeconds) return;
            _surfAt = DateTime.Now;
            _surfing = true;
            // The index wraps with modulo, which also keeps it in range if the list shrank. With 3
            // riders and index 2, the next is 0.
            _surfIndex = (_surfIndex + 1) % riders.Count;
            _chartPick = riders[_surfIndex].Symbol;
            ShowOnChart(_chartPick);
        }

        #endregion

        #region Study, review, story

        /// <summary>Shows the session's newest study once.</summary>
        private void ShowStudyIfNew(MoneyMachineSessionClass session)
        {
            TimoStudy.Result study = session?.TimoLastStudy;
            // The check is by reference, so the same result object is shown and said only once.
            // ShowStudy records it in _shownStudy.
            if (study == null || ReferenceEquals(study, _shownStudy)) return;
            ShowStudy(study);
            AddChat(study.Spoken, false);
            Say(study.Spoken);
        }

        /// <summary>Puts a study on the review card, with a button to close it.</summary>
        private void ShowStudy(TimoStudy.Result study)
        {
            if (study == null) return;
            _shownStudy = study;
            StyleCard(_reviewCard);
            var panel = new DockPanel();
            // OK only collapses the card. The contents are replaced the next time a study is
            // shown.
            var done = CardButton("OK", primary: false);
            done.Click += (s, e) => _reviewCard.Visibility = Visibility.Collapsed;
            DockPanel.SetDock(done, Dock.Right);
            panel.Children.Add(done);
            var text = new TextBlock { Text = Privacy.Scrub(TimoStudy.Speak(study) ?? study.Spoken), FontSize = 12, TextWrapping = TextWrapping.Wrap };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            panel.Children.Add(text);
            _reviewCard.Child = panel;
            _reviewCard.Visibility = Visibility.Visible;
        }

        /// <summary>The trade review of the last trading day: in the chat, said, and the offer card put away.</summary>
        private void ShowReview(bool fresh)
        {
            // The card is hidden and today is marked as offered before the review loads, so an
            // empty review still counts as given.
            _reviewCard.Visibility = Visibility.Collapsed;
            TimoReview.Result review = LoadReview(out DateTime day);
            _reviewOfferedFor = DateTime.Today;
            if (review == null || review.Count == 0)
            {
                AddChat("There are no trades to review yet.", false);
                return;
            }
            AddChat(TimoReview.Text(review), false);
            Say(TimoReview.Spoken(review));
        }

        /// <summary>The story so far, to open the voice with; the whole day's when asked for.</summary>
        private string Recap(bool fullDay)
        {
            try
            {
                MoneyMachineSessionClass session = _session?.Invoke();
                var plays = TimoPlayLog.On(DateTime.Today, _account);
                var facts = new TimoRecap.Facts
                {
                    Account = _account,
                    FullDay = fullDay,
                    Person = TimoPerson.Name,
                    Now = DateTime.Now,
                    FirstCall = plays.Count > 0 ? plays[0].At : (DateTime?)null,
                    RestartedAt = (_beforeRestart?.Count ?? 0) > 0 ? TimoSessionMark.Start : (DateTime?)null,
                    Names = session?.TimoDayNames(DateTime.Today) ?? BrokeragePlusV2View.DayNamesFor(_account, DateTime.Today),
                    Turn = _marketTurn++
                };
                TimoRecap.CountCalls(facts, plays.Select(p => p.Call));
                MarketMomentum momentum = MomentumFeed.Latest;
                // Momentum marked as a sample is ignored, which leaves both market readings unset.
                if (momentum != null && !momentum.Sample)
                {
                    facts.MarketDay = momentum.Session?.BullishPercent;
                    facts.Market5m = momentum.Last5m?.BullishPercent;
                }
                // Returns null when the day has no names and no plays, and also when anything
                // throws, so callers get a story or nothing.
                return facts.Names.Count == 0 && plays.Count == 0 ? null : TimoRecap.Tell(facts);
            }
            catch (Exception ex) { ex.ToString(); return null; }
        }

        /// <summary>
        /// The replay: TIGmo and the analyst tell the last session while the curve draws along
        /// with them; the bookmarks of the spoken lines move the curve.
        /// </summary>
        private void TellStory(bool fullDay)
        {
            try
            {
                MoneyMachineSessionClass session = null;
                try { session = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
                var calls = TimoPlayLog.LastDay(_account);
                // The replay day is the date of the last day's first call. With no calls it is
                // today.
                DateTime day = calls.Count > 0 ? calls[0].At.Date : DateTime.Today;
                // Only lines that TimoCalls recognises as calls become dots on the curve.
                var dots = calls.Where(p => TimoCalls.Call(p.Call) != null)
                                .Select(p => new KeyValuePair<DateTime, string>(p.At, p.Call)).ToList();
                // Names are gathered only when the replay day is today. Earlier days replay with
                // an empty list.
                var names = day == DateTime.Today
                    ? session?.TimoDayNames(day) ?? BrokeragePlusV2View.DayNamesFor(_account, day)
                    : new List<TimoRecap.Name>();
                // A full day starts at midnight. Otherwise today starts at the session mark, and
                // an earlier day starts at its midnight.
                DateTime from = fullDay ? day.Date : (day == DateTime.Today ? TimoSessionMark.Start : day.Date);
                var tape = SessionCurve(session, from, day, dots, names);
                var facts = new TimoShow.Facts
                {
                    Person = TimoPerson.Name,
                    Account = _account,
                    FullDay = fullDay,
                    Calls = dots,
                    Names = names,
                    Tape = tape,
                    SizePerTrade = _sizeDollars > 0 ? _sizeDollars : 1000
                };
                List<TimoShow.Line> show = TimoShow.Script(facts);
                if (show == null || show.Count == 0)
                {
                    AddChat("There's no session to replay yet.", false);
                    return;
                }
                // The whole script is written into the chat before any speech, so it reads
                // complete even with no voice.
                foreach (TimoShow.Line l in show)
                    AddChat((TimoShow.Who.Host == l.Who ? "TIGmo:  " : "Analyst:  ") + l.Text, false);

                _replaying = true;
                _showLines = show;
                // The total is the last tape point's Total. With an empty tape it is the sum of
                // the names' Today values.
                _replayTotal = tape.Count > 0 ? tape[tape.Count - 1].Total : names.Sum(n => n.Today);
                _spark.SetData(tape);
                _scoreLabel.Text = "REPLAY";
                StartReplayCurve(show);

                // The voice is turned on for the replay if it is off. A second check catches the
                // case where no voice could be made.
                if (_voice == null) SetListening(true, false);
                if (_voice == null)
                {
                    // Without a voice nothing moves the curve along, so it is shown whole.
                    RevealTo(DateTime.MaxValue);
                    EndReplay();
                    return;
                }
                // Speech is unpaused and the current speech cancelled, so the dialog starts at
                // once. Host lines use the current style's voice and analyst lines use the
                // matching analyst voice.
                _speechPaused = false;
                _voice.CancelAll();
                TimoVoice.Style analyst = TimoVoice.AnalystFor(_style);
                string analystVoice = _voice.VoiceFor(analyst);
                _showPrompt = _voice.SpeakSsml(TimoVoice.SsmlDialog(show.Select(l => new KeyValuePair<bool, string>(
                    TimoShow.Who.Host == l.Who, l.Text)), _voice.VoiceName, _style, analystVoice, analyst));
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Any failure leaves replay mode, so the refresh takes the window back instead of
                // staying stuck in it.
                EndReplay();
            }
        }

        /// <summary>The replay is over: the curve shows whole again and the refresh takes the window back.</summary>
        private void EndReplay()
        {
            _replaying = false;
            _replayClock = null;
            _showLines = null;
            _showPrompt = null;
            _revealFinal = false;
            _countTimer.Stop();
            // Reveal(null) shows the whole curve again.
            try { _spark.Reveal(null); } catch (Exception ex) { ex.ToString(); }
            // Resets _sparkAt to its earliest value, so a later age check against it sees the
            // spark as long out of date.
            _sparkAt = DateTime.MinValue;
        }

        #endregion

        #region The close of the day

        /// <summary>
        /// The last half hour: TIGmo asks what to do with what it holds (exit, keep the winners
        /// for a swing, or take half off), acts on the answer at CloseOutMinutesBeforeClose -
        /// or, with no answer, on its mode's default - and tells the day's highlights after the
        /// bell.
        /// </summary>
        private void CloseFlow(MoneyMachineSessionClass session, TimoStatus.State state, List<TimoStatus.Rider> riders)
        {
            if (session == null) return;
            string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Minutes left until the close, both times in the market's time zone. Negative values
            // mean the bell has passed.
            double toClose = (GuiEnvironment.GetMarketCloseInMarketTimeZone() - GuiEnvironment.GetNowInMarketTimeZone()).TotalMinutes;
            var profits = riders.Where(r => r != null).Select(r => new KeyValuePair<string, double>(r.Symbol, r.Profit)).ToList();

            // With 25 minutes left, the ask happens when AskMinutesBeforeClose is at least 25 and
            // CloseOutMinutesBeforeClose is below 25. It happens only while running, with the
            // market open and something held.
            if (state.Running && state.MarketOpen && riders.Count > 0 && toClose <= AskMinutesBeforeClose
                && toClose > CloseOutMinutesBeforeClose && _askedCloseDay != today)
            {
                // The day is stamped before the dialog, so a dismissed dialog is not asked again
                // today.
                _askedCloseDay = today;
                _closeAskShown = true;
                string ask = TimoCloseChoice.Ask((int)Math.Round(toClose));
                AddChat(ask, false);
                Say(ask);
                var suggested = TimoCloseChoice.Suggested(session.TimoSwingOn);
                int pick = TimoCard.Choose(Owner32(), "The close", ask,
                    new[] { TimoCloseChoice.ExitLabel, TimoCloseChoice.KeepLabel, TimoCloseChoice.HalfLabel },
                    suggested == TimoCloseChoice.Choice.Keep ? 1 : suggested == TimoCloseChoice.Choice.Half ? 2 : 0);
                // Any pick outside 0 to 2 counts as no answer, and the close-out then falls back
                // to the mode's default.
                _closeChoice = pick == 0 ? TimoCloseChoice.Choice.Exit : pick == 1 ? TimoCloseChoice.Choice.Keep
                    : pick == 2 ? TimoCloseChoice.Choice.Half : TimoCloseChoice.Choice.None;
                if (_closeChoice != TimoCloseChoice.Choice.None)
                {
                    var chosen = TimoCloseChoice.Prechecked(profits);
                    string answer = TimoCloseChoice.Answer(_closeChoice, chosen);
                    AddChat(answer, false);
                    Say(answer);
                    var half = TimoCloseChoice.HalfNow(_closeChoice, chosen);
                    // Half is taken off right away. The rest waits for the close-out step below.
                    if (half.Count > 0) session.TimoTakeHalfOff(half);
                }
            }

            // The close-out runs once per day when the close-out minute is reached while running
            // with the market open. If the ask was never shown, it still runs, with no answer.
            if (state.Running && state.MarketOpen && toClose <= CloseOutMinutesBeforeClose && _closedOutDay != today)
            {
                _closedOutDay = today;
                // A choice counts only if it was made today. A choice left over from another day
                // is treated as no answer.
                bool answered = _closeChoice != TimoCloseChoice.Choice.None && _askedCloseDay == today;
                var choice = answered ? _closeChoice : TimoCloseChoice.NoAnswer(session.TimoSwingOn);
                var names = answered ? TimoCloseChoice.Prechecked(profits) : TimoCloseChoice.NoAnswerNames(false, null, profits);
                var keep = TimoCloseChoice.Keep(choice, names);
                if (!answered)
                {
                    string line = TimoCloseChoice.NoAnswerLine(choice, keep);
                    AddChat(line, false);
                    Say(line);
                }
                session.TimoCloseOut(keep);
                // Reset after closing out, so the next day's ask starts clean.
                _closeChoice = TimoCloseChoice.Choice.None;
                _closeAskShown = false;
            }

            // Highlights come within the hour after the bell, and only on a day this window closed
            // out.
            if (toClose <= 0 && toClose > -60 && _highlightsDay != today && _closedOutDay == today)
            {
                _highlightsDay = today;
                ShowHighlights(session);
            }
        }

        #endregion
    }
}
