/*
 * A WPF user control that holds the bindable state for accounts, broker connection status,
 * positions, orders, executions and many pane-specific fields, and that builds itself from stored
 * settings. The constructor runs Build, which loads resources and XAML, applies theme and accent,
 * hooks shared events, builds panes and filters, sets ticket defaults and finally calls
 * LoadSettings. Reset and undo both re-run the whole settings pipeline through
 * ApplyAllStoredSettings, which ends in LoadSettings again. Property setters return early on equal
 * values, so PropertyChanged is raised only on a real change. Grid layout passes are coalesced
 * through a dispatcher flag so repeated requests cost one pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    /// <summary>
    /// Brokerage Plus v2 — a modern rewrite of the stock Brokerage plus: accounts, positions, orders,
    /// executions and the settings that style them.
    /// </summary>
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        // ---- accounts / summary ----

        public ObservableCollection<AccountRowViewModel> Accounts { get; } = new ObservableCollection<AccountRowViewModel>();
        public ObservableCollection<AccountRowViewModel> RailAccounts { get; } = new ObservableCollection<AccountRowViewModel>();
        /// <summary>
        /// Filled only by RebuildGridAccounts; it holds the same row instances as Accounts, not
        /// copies.
        /// </summary>
        public ObservableCollection<AccountRowViewModel> GridAccounts { get; } = new ObservableCollection<AccountRowViewModel>();

        // Rebuilds the visible subset from "all accounts": simulated and connected accounts only.
        private void RebuildGridAccounts()
        {
            // Clearing then re-adding keeps Accounts' order; a row that is neither simulated nor
            // connected is dropped, and an empty Accounts leaves this list empty.
            GridAccounts.Clear();
            foreach (AccountRowViewModel a in Accounts)
                if (a.IsSim || a.IsConnected) GridAccounts.Add(a);
        }

        /// <summary>
        /// Each setter in this file follows the same rule: compare, store, then notify, so bound
        /// controls are not refreshed when nothing changed.
        /// </summary>
        public bool AnyAccountConnected
        {
            get { return _anyAccountConnected; }
            private set { if (_anyAccountConnected == value) return; _anyAccountConnected = value; OnPropertyChanged("AnyAccountConnected"); }
        }

        /// <summary>
        /// Shown until RecomputeConnectionStatus first runs and replaces it with the pill text.
        /// </summary>
        private string _connectionStatusLabel = "Disconnected";
        public string ConnectionStatusLabel
        {
            get { return _connectionStatusLabel; }
            private set { if (_connectionStatusLabel == value) return; _connectionStatusLabel = value; OnPropertyChanged("ConnectionStatusLabel"); }
        }

        private string _connectionSummaryLabel = "";
        public string ConnectionSummaryLabel
        {
            get { return _connectionSummaryLabel; }
            private set { if (_connectionSummaryLabel == value) return; _connectionSummaryLabel = value; OnPropertyChanged("ConnectionSummaryLabel"); }
        }

        /// <summary>
        /// Derives both labels from Brokers in one pass. Example: three brokers, one connected and
        /// one connecting named X, gives count 1, names ["X"], connecting true, and the summary "1
        /// connected / 3 configured".
        /// </summary>
        private void RecomputeConnectionStatus()
        {
            int count = Brokers.Count(b => b.IsConnected);
            // The connecting flag is also true when any broker is simulated, even if none is
            // actually connecting, while the names list below takes only brokers that are
            // connecting.
            bool connecting = Brokers.Any(b => b.IsConnecting || b.IsSim);
            List<string> names = Brokers.Where(b => b.IsConnecting).Select(b => b.Name).ToList();
            ConnectionStatusLabel = BrokerRowViewModel.PillText(count, names, connecting);
            // The configured figure is every broker row, simulated ones included.
            ConnectionSummaryLabel = count + " connected / " + Brokers.Count + " configured";
            RefreshLiveDownBand(); // a status change is a chance for the down-cause to refresh
        }

        private string _marketStatusText = ""; // the live down-cause; empty when nothing is down
        public string MarketStatusText
        {
            get { return _marketStatusText; }
            private set { if (_marketStatusText == value) return; _marketStatusText = value; OnPropertyChanged("MarketStatusText"); }
        }

        private string _liveDownShown = "";

        public SummaryStats Summary { get; } = new SummaryStats();

        // ---- positions ----

        public bool HasSelectedPositions
        {
            get { return _hasSelectedPositions; }
            private set { if (_hasSelectedPositions == value) return; _hasSelectedPositions = value; OnPropertyChanged("HasSelectedPositions"); }
        }

        public bool SimulatedTradingConnected
        {
            get { return _simulatedTradingConnected; }
            private set { if (_simulatedTradingConnected == value) return; _simulatedTradingConnected = value; OnPropertyChanged("SimulatedTradingConnected"); }
        }

        /// <summary>
        /// Reads the active positions pane; when no pane is active a new empty collection is
        /// returned on each call, so callers never receive null.
        /// </summary>
        public IReadOnlyList<PositionRowViewModel> Positions
        {
            get { return ActivePositionsPane()?.Positions ?? new ObservableCollection<PositionRowViewModel>(); }
        }

        public IReadOnlyList<PositionRowViewModel> ClosedPositions
        {
            get { return ActivePositionsPane()?.ClosedPositions ?? new ObservableCollection<PositionRowViewModel>(); }
        }

        // ---- orders ----

        public ObservableCollection<OrderRowViewModel> Orders { get; } = new ObservableCollection<OrderRowViewModel>();

        /// <summary>
        /// The dependent read-only properties have no setters of their own, so their change
        /// notifications are raised here; otherwise the button label and flags bound to them would
        /// stay stale.
        /// </summary>
        public int SelectedOrdersCount
        {
            get { return _selectedOrdersCount; }
            private set
            {
                if (_selectedOrdersCount == value) return;
                _selectedOrdersCount = value;
                OnPropertyChanged("SelectedOrdersCount");
                OnPropertyChanged("HasSelectedOrders");
                OnPropertyChanged("CancelSelectedOrdersLabel");
                OnPropertyChanged("OrdersSelectedText");
            }
        }

        public bool HasSelectedOrders { get { return SelectedOrdersCount > 0; } }

        public string CancelSelectedOrdersLabel
        {
            // Example: three selected orders give "Cancel (3)"; zero gives plain "Cancel".
            get { return HasSelectedOrders ? "Cancel (" + SelectedOrdersCount + ")" : "Cancel"; }
        }

        public bool HasNoOrders
        {
            get { return _hasNoOrders; }
            private set { if (_hasNoOrders == value) return; _hasNoOrders = value; OnPropertyChanged("HasNoOrders"); }
        }

        private string _ordersCountText = "";
        public string OrdersCountText { get { return _ordersCountText; } private set { if (_ordersCountText == value) return; _ordersCountText = value; OnPropertyChanged("OrdersCountText"); } }

        private string _ordersNotice = "";
        public string OrdersNotice { get { return _ordersNotice; } private set { if (_ordersNotice == value) return; _ordersNotice = value; OnPropertyChanged("OrdersNotice"); } }

        private string _ordersSymbolFilter = "";
        private string _ordersStrategyFilter = "";

        // ---- executions ----

        public ObservableCollection<ExecutionRowViewModel> Executions { get; } = new ObservableCollection<ExecutionRowViewModel>();

        private string _executionsSymbolFilter = "";
        private string _executionsStrategyFilter = "";
        private string _executionsCountText = "";

        // ---- live diagnostics ----

        public ObservableCollection<RobotMessage> Messages { get; } = new ObservableCollection<RobotMessage>();

        private readonly HashSet<string> _rejectionsSaid = new HashSet<string>();

        // ---- brokers tab ----

        public ObservableCollection<BrokerRowViewModel> Brokers { get; } = new ObservableCollection<BrokerRowViewModel>();

        /// <summary>
        /// A count can never be -1, so the first comparison against a real count always registers
        /// as a change.
        /// </summary>
        private int _lastAccountCount = -1;
        private int _lastEngineAccountCount = -1;
        private string _lastConnectedAccountKey = "\0";

        // ---- strategies ----

        private readonly ObservableCollection<StrategyRowViewModel> _strategyRows = new ObservableCollection<StrategyRowViewModel>();
        private readonly List<DataGridColumn> _strategiesRightColumns = new List<DataGridColumn>();
        private readonly HashSet<string> _strategiesUserSized = new HashSet<string>();
        private int _strategyClosedSeen = -1;
        private string _builderConfig = "";

        // ---- money machine ----

        private readonly Dictionary<TradeWaveStyle, Button> _mmWaveStyleButtons = new Dictionary<TradeWaveStyle, Button>();
        private readonly Dictionary<bool, Dictionary<WaveBand, Button>> _mmWaveBandChips = new Dictionary<bool, Dictionary<WaveBand, Button>>();
        private string _mmVisStock = "Medium";
        private readonly Dictionary<string, double?> _mmVisSmartPercent = new Dictionary<string, double?>();
        private readonly Stack<Tuple<string, string, string>> _mmVisUndo = new Stack<Tuple<string, string, string>>();
        /// <summary>
        /// Field initializers run before the constructor body, so this value, like the settings
        /// height below, is read from the settings before the BatchSaves scope opens.
        /// </summary>
        private string _mmVisSymbol = MmRiskExample.CleanSymbol(BrokeragePlusV2Settings.Instance.MmExampleSymbol);
        private string _mmVisSymbolNote = "";
        private bool _mmHeroAllOn = true;
        private int _mmHeroSize = 1000;
        private readonly ObservableCollection<MoneyMachineRowViewModel> _moneyMachineRows = new ObservableCollection<MoneyMachineRowViewModel>();
        private readonly ObservableCollection<string> _moneyMachineJournalLines = new ObservableCollection<string>();
        private readonly List<EvvoTia.MoneyMachine.Ports.MoneyMachineJournalLog.Line> _moneyMachineJournalHistory =
            new List<EvvoTia.MoneyMachine.Ports.MoneyMachineJournalLog.Line>();
        private readonly Dictionary<string, SpinnerBox> _mmFields = new Dictionary<string, SpinnerBox>();
        private readonly Dictionary<string, ComboBox> _mmChoices = new Dictionary<string, ComboBox>();
        private readonly Dictionary<string, CheckBox> _mmToggles = new Dictionary<string, CheckBox>();
        private readonly Dictionary<string, TextBox> _mmTexts = new Dictionary<string, TextBox>();
        private readonly Dictionary<string, string> _mmStopCodes = new Dictionary<string, string>();
        private readonly List<MmGroup> _mmGroups = new List<MmGroup>();
        private int _mmFitRows = -1;
        private double _mmFitPane = -1d;
        private double _mmSettingsHeight = BrokeragePlusV2Settings.Instance.MmSettingsHeight;
        /// <summary>
        /// Fixed at three slots; _mmLegsShown starts at one of them.
        /// </summary>
        private readonly FrameworkElement[] _mmLegs = new FrameworkElement[3];
        private int _mmLegsShown = 1;

        // ---- charts, grids and panes ----

        private readonly Dictionary<string, FocusChartPane> _focusCharts = new Dictionary<string, FocusChartPane>();
        /// <summary>
        /// Captured once, when the view is constructed.
        /// </summary>
        private readonly DateTime _startedAt = ServerFormats.Now;
        private readonly Dictionary<string, List<FocusLevel>> _focusAlgoLevels = new Dictionary<string, List<FocusLevel>>();
        private readonly Dictionary<DataGrid, DataGridColumn> _detailColumns = new Dictionary<DataGrid, DataGridColumn>();
        /// <summary>
        /// Case-insensitive, so "abc" and "ABC" count as one symbol.
        /// </summary>
        private readonly HashSet<string> _matrixQuoteSymbols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<MatrixMark> _timoMarks = new List<MatrixMark>();
        private DateTime _timoMarksAt = DateTime.MinValue;
        private readonly MomentumBar[] _momentumBars = new MomentumBar[3];
        private readonly List<string> _momentumNotesHeld = new List<string>();
        private readonly Dictionary<DataGrid, GridFit> _gridFits = new Dictionary<DataGrid, GridFit>();
        private readonly Dictionary<string, PoppedPane> _popped = new Dictionary<string, PoppedPane>();
        private readonly List<UIElement> _equityCurveGridlines = new List<UIElement>();
        private double _currentRowHeight = 28d;
        private bool _columnSizingFill = true;
        private int _nextChartSeq = 2;
        private int _nextCurveSeq = 2;
        private readonly Dictionary<string, EquityCurvePane> _equityCurves = new Dictionary<string, EquityCurvePane>();
        private string _summarySide = "All";
        private int _privacySignature = 17;
        /// <summary>
        /// Value-tuple equality means the same element and grid pair is stored only once.
        /// </summary>
        private readonly HashSet<(FrameworkElement, DataGrid)> _deselectHooked = new HashSet<(FrameworkElement, DataGrid)>();
        private string _accountFilterLabel = "All accounts";
        private HashSet<string> _activePositionsIds = new HashSet<string>();
        private double _heroScaleValue = 1d;
        private Thickness _railTileMargin = new Thickness(0d, 0d, 8d, 0d);

        /// <summary>
        /// Build runs inside the scope returned by BatchSaves, and the using block disposes that
        /// scope whether Build returns or throws.
        /// </summary>
        public BrokeragePlusV2View()
        {
            using (BrokeragePlusV2Settings.BatchSaves())
                Build();
        }

        /// <summary>
        /// Steps that touch named elements such as heroScroll or ticketEdgeTab must follow
        /// InitializeComponent, which creates them. LoadSettings runs near the end because it
        /// drives combos, grids and switches that the earlier steps build.
        /// </summary>
        private void Build()
        {
            AddFetchedResources();
            InitializeComponent();
            // When the stored accent does not parse, _accentColor keeps its default, the first
            // accent preset.
            ThemePalette.Current = ThemePaletteFor(BrokeragePlusV2Settings.Instance.Theme);
            Color accent;
            if (TryParseAccent(BrokeragePlusV2Settings.Instance.AccentColor, out accent)) _accentColor = accent;
            ApplyPill();
            ApplyThemeResources(Resources);
            ThemeRadioFor(ThemePalette.Current).IsChecked = true;
            // These are static events, so while subscribed they hold a reference to this view.
            ModernThemeService.Changed += OnSharedThemeChanged;
            TimoWatchdog.Alarm += OnTimoAlarm;
            // Bindings in the XAML resolve against this view's own properties.
            DataContext = this;
            InitializePnlCharts();
            BuildMomentum();
            BuildColorLock();
            ApplyAccountBarEdge();
            OverflowChevrons.WrapInPlace(heroScroll);
            InitializeDocking();
            InitializeLayoutMode();
            ticketEdgeTab.SizeChanged += (s, e) => UpdateEdgeTabSpacer();
            ticketEdgeTab.IsVisibleChanged += (s, e) => UpdateEdgeTabSpacer();
            BuildAccentSwatches();
            PopulateOrdersTypeFilter();
            PopulateOrdersStatusFilter();
            PopulateExecutionsSideFilter();
            // Ticket defaults are set before LoadSettings so stored settings applied there come
            // after them; ApplyTicketStyle then runs last over the final values.
            _ticketQuote.Updated += RaiseTicketQuoteChanged;
            TicketSizeMode = "Shares";
            TicketTif = "DAY";
            TicketIsBuy = true;
            TicketQuantityText = "100";
            LoadSettings();
            ApplyTicketStyle();
        }

        #region Save-at-close view state

        private int _nextPositionsSeq = 2;
        private readonly Dictionary<string, ExtraPositionsPane> _extraPositionsPanes =
            new Dictionary<string, ExtraPositionsPane>();
        /// <summary>
        /// Returns null both when no instance is active and when the active id has no registered
        /// pane.
        /// </summary>
        private ExtraPositionsPane ActivePositionsPane()
        {
            string id = ActivePositionsInstanceId();
            ExtraPositionsPane pane;
            return id != null && _extraPositionsPanes.TryGetValue(id, out pane) ? pane : null;
        }

        #endregion

        #region Settings

        public string OrdersEmptyTitle { get; private set; } = "";
        public string OrdersEmptyHint { get; private set; } = "";

        /// <summary>
        /// Re-applies every stored setting to state and controls; it is called at build time and
        /// again after reset or undo. If a stored tag matches no combo item, the density combo
        /// falls back to its second item and the other combos to their first.
        /// </summary>
        private void LoadSettings()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            Color accent;
            if (TryParseAccent(settings.AccentColor, out accent)) SetAccentColor(accent);
            ApplyDensity(settings.Density);

            // Raised while controls are set from code and lowered only after the summary account
            // choices are rebuilt, so that rebuild also runs under the flag.
            _syncingSettingsControls = true;
            densityCombo.SelectedItem = densityCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == settings.Density) ?? densityCombo.Items[1];
            tickerModeCombo.SelectedItem = tickerModeCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == settings.TickerMode) ?? tickerModeCombo.Items[0];
            UpdateTickerCustomPanel();
            afterHoursPricingCombo.SelectedItem = afterHoursPricingCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == settings.AfterHoursPricing) ?? afterHoursPricingCombo.Items[0];

            _summaryAccount = settings.SummaryAccount;
            // A null or empty stored side is treated as "All".
            _summarySide = string.IsNullOrEmpty(settings.SummarySide) ? "All" : settings.SummarySide;
            // A second, narrower flag wraps only the summary side selection.
            _syncingSummaryFilters = true;
            summarySideCombo.SelectedItem = summarySideCombo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == _summarySide) ?? summarySideCombo.Items[0];
            _syncingSummaryFilters = false;
            RefreshSummaryAccountChoices();
            _syncingSettingsControls = false;

            _columnSizingFill = settings.ColumnSizingFill;
            // Sizing mode is applied before saved widths are restored, so the restored widths are
            // laid over the chosen mode.
            ApplyColumnSizing();
            (_columnSizingFill ? columnSizingFill : columnSizingFixed).IsChecked = true;
            ApplySavedColumnWidths();

            _rowShadingStriped = settings.RowShadingStriped;
            ApplyRowShading();
            stripedRowsSwitch.IsChecked = _rowShadingStriped;

            FlashCell.Enabled = settings.FlashPriceChanges;
            flashPricesSwitch.IsChecked = FlashCell.Enabled;
            MoneyConverter.ShowCents = settings.ShowCents;

            bool heroVisible = settings.HeroVisible;
            heroBar.Visibility = heroVisible ? Visibility.Visible : Visibility.Collapsed;
            heroSwitch.IsChecked = heroVisible;

            double heroScale;
            // Parsed with the invariant culture, so "1.25" reads as 1.25 whatever the user's
            // locale; unparsable text gives 1.
            ApplyHeroScale(double.TryParse(settings.HeroScale, NumberStyles.Float, CultureInfo.InvariantCulture, out heroScale) ? heroScale : 1d);

            double splitRatio;
            // Accepted only strictly between 0 and 1; "0", "1" or "1.5" leave the current ratio
            // unchanged.
            if (double.TryParse(settings.PositionsClosedSplitRatio, NumberStyles.Float, CultureInfo.InvariantCulture, out splitRatio)
                && splitRatio > 0d && splitRatio < 1d)
                _closedSplitRatio = splitRatio;

            LoadFillActions();
            // Queued last, so the layout pass sees every setting applied above.
            QueueGridLayoutFlush();
        }

        /// <summary>
        /// Snapshots every settings property by name before resetting, so UndoReset_Click can write
        /// the old values back.
        /// </summary>
        private void ResetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            _settingsBeforeReset = settings.Properties.Cast<SettingsProperty>()
                .ToDictionary(p => p.Name, p => settings[p.Name]);
            settings.ResetToDefaults();
            ApplyAllStoredSettings();
            ShowSettingsNotice("Defaults restored.", true);
        }

        private void UndoReset_Click(object sender, RoutedEventArgs e)
        {
            // With no snapshot (never reset, already undone, or popup closed) undo does nothing.
            if (_settingsBeforeReset == null) return;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            foreach (KeyValuePair<string, object> entry in _settingsBeforeReset)
                settings[entry.Key] = entry.Value;
            // Saved explicitly after writing all values back; the snapshot is then dropped, so a
            // second undo does nothing.
            settings.Save();
            _settingsBeforeReset = null;
            ApplyAllStoredSettings();
            ShowSettingsNotice("Previous settings restored.", false);
        }

        /// <summary>
        /// Re-applies theme, accent, converters, settings, dock layout and link channel after the
        /// stored values have changed underneath the view.
        /// </summary>
        private void ApplyAllStoredSettings()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            ThemePalette.Current = ThemePaletteFor(settings.Theme);
            ThemeRadioFor(ThemePalette.Current).IsChecked = true;
            ApplyPill();
            ShowColorLock();
            uint stored;
            // Only when the stored text does not parse as an unsigned integer is the accent forced
            // to the first preset; otherwise it is left to LoadSettings, which applies it when
            // TryParseAccent accepts it.
            if (!uint.TryParse(settings.AccentColor, out stored))
                SetAccentColor(AccentPresets[0].Item2);
            ApplyThemeEverywhere();
            RefreshConverterBindings();
            LoadSettings();
            LoadDockLayout();
            RebuildDockLayout();
            (HostForm as BrokeragePlusV2Window)?.SetLinkChannel(settings.LinkChannel);
        }

        /// <summary>
        /// A null or unrecognised theme name falls to the default case, so it maps to Dark.
        /// </summary>
        private static ThemePalette ThemePaletteFor(string theme)
        {
            switch (theme)
            {
                case "Light": return ThemePalette.Light;
                case "SoftLight": return ThemePalette.SoftLight;
                case MmViewClassic: return ThemePalette.Classic;
                case "CoolDark": return ThemePalette.CoolDark;
                default: return ThemePalette.Dark;
            }
        }

        /// <summary>
        /// Inverse of ThemePaletteFor: any palette not listed maps back to "Dark", so names
        /// round-trip for the five known palettes.
        /// </summary>
        private static string ThemeNameFor(ThemePalette palette)
        {
            if (palette == ThemePalette.Light) return "Light";
            if (palette == ThemePalette.SoftLight) return "SoftLight";
            if (palette == ThemePalette.Classic) return MmViewClassic;
            if (palette == ThemePalette.CoolDark) return "CoolDark";
            return "Dark";
        }

        /// <summary>
        /// Same fallback as ThemeNameFor: an unlisted palette selects the Dark radio.
        /// </summary>
        private RadioButton ThemeRadioFor(ThemePalette palette)
        {
            if (palette == ThemePalette.Light) return themeLight;
            if (palette == ThemePalette.SoftLight) return themeSoftLight;
            if (palette == ThemePalette.Classic) return themeClassic;
            if (palette == ThemePalette.CoolDark) return themeCoolDark;
            return themeDark;
        }

        private void ShowSettingsNotice(string text, bool showUndo)
        {
            settingsNoticeText.Text = text;
            settingsUndoButton.Visibility = showUndo ? Visibility.Visible : Visibility.Collapsed;
            settingsNotice.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Dropping the snapshot here means undo is only possible while the popup that showed the
        /// reset stays open.
        /// </summary>
        private void SettingsPopup_Closed(object sender, EventArgs e)
        {
            settingsNotice.Visibility = Visibility.Collapsed;
            _settingsBeforeReset = null;
        }

        private void SettingsClose_Click(object sender, RoutedEventArgs e)
        {
            configureToggle.IsChecked = false;
        }

        #endregion

        #region Positions ticker

        /// <summary>
        /// Two maps kept in both directions: account key to list id, and list id to that list's
        /// symbols.
        /// </summary>
        private readonly Dictionary<string, int> _accountSymbolListIds = new Dictionary<string, int>();

        private readonly Dictionary<int, HashSet<string>> _accountListSymbols = new Dictionary<int, HashSet<string>>();

        private readonly Dictionary<string, StreamingAlerts> _positionsTickerFeeds = new Dictionary<string, StreamingAlerts>();

        #endregion

        #region Ticket, follow mode and destructive-action confirmation

        private BrokeragePlusV2View.TicketMode _ticketMode = BrokeragePlusV2View.TicketMode.Docked;
        private BrokeragePlusV2View.TicketMode _ticketRestoreMode = BrokeragePlusV2View.TicketMode.Docked;

        private readonly TicketQuoteObserver _ticketQuote = new TicketQuoteObserver();
        private string _ticketSymbolText = "";
        private string _ticketQuantityText = "";
        private readonly TicketAccountFollow _ticketFollow = new TicketAccountFollow();
        private string _ticketLimitPriceText = "";
        private string _ticketStatus = "";
        private List<BulkStopEntry> _bulkStops = new List<BulkStopEntry>();
        private readonly Dictionary<string, double> _bulkSmartStops = new Dictionary<string, double>();

        // ---- themes, rail density, accent ----

        private Color _accentColor = AccentPresets[0].Item2;

        /// <summary>
        /// One 29 by 29 button per preset; the Color goes in Tag for the click handler to read, and
        /// UpdateSwatchSelection marks the current accent once all swatches exist.
        /// </summary>
        private void BuildAccentSwatches()
        {
            foreach (ValueTuple<string, Color> preset in AccentPresets)
            {
                string name = preset.Item1;
                Color color = preset.Item2;
                Button swatch = new Button
                {
                    Width = 29d,
                    Height = 29d,
                    Margin = new Thickness(2d, 0d, 0d, 0d),
                    Tag = color,
                    ToolTip = name,
                    Cursor = Cursors.Hand,
                    Background = new SolidColorBrush(color),
                    BorderBrush = Brushes.Transparent
                };
                swatch.Template = BuildSwatchTemplate();
                swatch.Click += AccentPreset_Click;
                accentSwatchPanel.Children.Add(swatch);
            }
            UpdateSwatchSelection();
        }

        #endregion

        // ---- click an account to focus on it ----

        public AccountRowViewModel FocusedAccount
        {
            get { return _focusedAccount; }
            // The equity curves are updated only on a real change, after the change notification.
            set { if (_focusedAccount == value) return; _focusedAccount = value; OnPropertyChanged("FocusedAccount"); UpdateEquityCurves(); }
        }

        // The Windows Forms window this view is hosted in.
        public System.Windows.Forms.Form HostForm
        {
            get { return _hostForm; }
            // Setting the same form does nothing. Otherwise the handler on the previous title bar
            // host is removed before switching, so the old host no longer calls
            // TitleBarHandleCreated, and ApplyTitleBar then runs for the new form.
            set
            {
                if (_hostForm == value) return;
                if (_titleBarHost != null)
                {
                    _titleBarHost.HandleCreated -= TitleBarHandleCreated;
                    _titleBarHost = null;
                }
                _hostForm = value;
                ApplyTitleBar();
            }
        }

        /// <summary>
        /// The hosting window's owner, or the host itself when it isn't a BrokeragePlusV2Window.
        /// </summary>
        private System.Windows.Forms.Form OwnerWindow
        {
            // Falls back to the host form itself when the host is not a BrokeragePlusV2Window.
            get { return (HostForm as BrokeragePlusV2Window)?.OwnerWindow ?? HostForm; }
        }

        // ---- Send to Dock / Undock toggle ----

        internal void OnHostDockStateChanged(bool docked)
        {
            // Records the state, relabels the toggle when the label exists, then refreshes the
            // choices and the layout that depend on docking.
            _hostDocked = docked;
            if (dockToggleLabel != null) dockToggleLabel.Text = docked ? "Undock" : "Send to dock";
            RefreshLinkChannelChoices();
            ShowFillActionsState();
            QueueGridLayoutFlush();
        }

        /// <summary>
        /// Queues one layout pass over the positions and accounts grids.
        /// </summary>
        private void QueueGridLayoutFlush()
        {
            // Calls made before the queued pass runs are absorbed into it; the flag is cleared at
            // the start of the callback, so a request made during the pass queues another.
            if (_gridLayoutFlushQueued) return;
            _gridLayoutFlushQueued = true;
            // Loaded priority is lower than Render, so the pass runs after pending render work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _gridLayoutFlushQueued = false;
                foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
                {
                    pane.Grid?.UpdateLayout();
                    pane.ClosedGrid?.UpdateLayout();
                }
                accountsGrid.UpdateLayout();
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Closes the settings toggle, then leaves the view alone when the host is not a
        /// BrokeragePlusV2Window.
        /// </summary>
        private void DockToggle_Click(object sender, RoutedEventArgs e)
        {
            configureToggle.IsChecked = false;
            var host = HostForm as BrokeragePlusV2Window;
            if (host != null)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // IsDocked is read when the deferred callback runs, not at click time.
                    if (host.IsDocked) host.Undock(); else host.SendToDock();
                }), DispatcherPriority.Background); // out of the click's handling
        }
    }
}
