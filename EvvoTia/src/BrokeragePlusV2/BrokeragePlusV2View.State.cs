using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The view's private state that the other pieces read and write: the engine it shows, the
    /// one shared instance, the panes and controls built in code, the timers and the flags that
    /// keep one change from echoing back through the controls.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        // The engine this view shows, and the one view that all hosts share.
        private BrokeragePlusV2Engine _robot;
        private static BrokeragePlusV2View _shared;
        private System.Windows.Forms.Form _hostForm;
        private bool _hostDocked;
        private System.Windows.Forms.Form _titleBarHost;

        // Bound state behind the public properties.
        private bool _anyAccountConnected;
        private bool _simulatedTradingConnected;
        private bool _hasNoOrders;
        private bool _hasNoExecutions;
        private bool _hasSelectedPositions;
        private int _selectedOrdersCount;
        private AccountRowViewModel _focusedAccount;
        private string _resetNotice;

        // Timers.
        private DispatcherTimer _refreshTimer;
        private DispatcherTimer _priceTimer;
        private DispatcherTimer _resetTimer;
        private DispatcherTimer _strategiesTimer;
        private DispatcherTimer _moneyMachineTimer;
        private DispatcherTimer _popOutOpenTimer;
        private DispatcherTimer _cancelAllHeartbeat;
        private DispatcherTimer _momentumStaleTimer;
        private DispatcherTimer _stopEditorCloseTimer;
        private DispatcherTimer _stopBulkCloseTimer;
        private DispatcherTimer _mmVisToastTimer;
        private int _sparklineTick;

        // Docking and pane hosting.
        private DockNode _root;
        private readonly Dictionary<string, FrameworkElement> _paneContent = new Dictionary<string, FrameworkElement>();
        private Dictionary<string, System.Drawing.Rectangle> _popBounds;
        private bool _tabDragCandidate;
        private Point _tabDragStart;
        private AccountRowViewModel _railDragCandidate;
        private Point _railDragStart;
        private bool _railDragged;
        private ExtraPositionsPane _focusOwnerPane;
        private string _equityCurveTrackedInstanceId;
        private bool _gridLayoutFlushQueued;
        private Style _currentHeaderRightStyle;
        private bool _rowShadingStriped;
        private double _closedSplitRatio;
        private bool _privacyLayoutPending;

        // Theme resources last applied.
        private ThemePalette _resourcesPalette;
        private System.Windows.Media.Color _resourcesAccent;
        private string _resourcesPill;

        // Settings panel.
        private bool _syncingSettingsControls;
        private bool _syncingSummaryFilters;
        private bool _syncingStrategyFilters;
        private bool _syncingChips;
        private Dictionary<string, object> _settingsBeforeReset;
        private string _summaryAccount;
        private string _straysReportedFor;

        // Accounts and resets.
        private DataGridColumn _accountsSortColumn;
        private ListSortDirection _accountsSortDirection;
        private Account _clearing;
        private int? _resetting;
        private string _resetName;
        private int _resetValue;
        private DateTime _resetSince;
        private Account _detailAccount;
        private string _detailSymbol;
        private PnlCurveChart _detailChart;

        // Orders, matrix and cancel-all bar.
        private OrderRowViewModel _lastClickedOrder;
        private string _ordersTypeFilter;
        private string _ordersStatusFilter;
        private OrdersGroupFilter _ordersGroupFilter;
        private string _ordersScopeShown;
        private bool? _executionsSideFilter;
        private LimitOrderMatrixChart _ordersMatrix;
        private bool _ordersMatrixShowing;
        private Queue<OrderRowViewModel> _matrixMoves = new Queue<OrderRowViewModel>();
        private Func<TradeOrder, decimal, string, string> _matrixMover;
        private OrdersHeaderText.MatrixAction _matrixAction;
        private StackPanel _cancelAllBar;
        private TextBlock _cancelAllCaption;
        private StackPanel _cancelAllPills;
        private string _cancelAllPillsShown;
        private string _cancelAllSent;
        private DateTime _cancelAllSentAt;
        private string _activeChipsShown;
        private HoldToConfirmButton _flipButton;
        private Border _verbGroup;
        private FillActionsWindow _fillActionsFloating;

        // Limit-out dialog and the stop editor.
        private PositionRowViewModel _limitOutSingle;
        private Action<decimal> _limitOutSubmit;
        private PositionRowViewModel _stopEditorRow;
        private TradeOrder _stopEditorExisting;
        private bool _stopEditorFinishing;
        private bool _stopBulkFinishing;
        private bool _bulkSmartPending;
        private bool _bulkSmartAsked;
        private decimal _tightenLast;
        private decimal? _tightenNewStop;

        // Ticket.
        private AccountRowViewModel _ticketAccount;
        private bool _ticketIsBuy;
        private string _ticketSizeMode;
        private string _ticketTif;
        private bool _ticketAutoSend;
        private bool _ticketAwaitingLimitPrice;
        private bool _ticketStatusIsError;
        private bool _ticketShowChangeDollars;
        private bool _ticketCancelAllSymbol;
        private TicketMode? _ticketModeBeforeTrade;
        private (string Symbol, bool IsBuy, decimal Price)? _lastTicketLimitOrder;
        private CyleNia.TIProGUI.TradeTicket.TradeTicketView _newTicket;
        private CyleNia.TIProGUI.TradeTicket.TimeAndSalesDrawer _ticketTape;
        private double _ticketTapeWidthApplied;
        private BrokeragePlusV2PanelWindow _ticketWindow;
        private Grid _ticketFloatContent;
        private CyleNia.TIProGUI.TradeTicket.TicketFloatFit _ticketFloatFit;
        private BrokeragePlusV2PanelWindow _ticketAboveHost;
        private Border _edgeTabSpacer;

        // Strategies and the builder.
        private DataGrid _strategiesGrid;
        private TradingStrategy _builderStrategy;
        private bool _builderIsNew;
        private bool _builderHooked;
        private bool _collaborateHooked;
        private Action<string> _collaborateImport;
        private bool _measuringStrategyFit;
        private bool _loadingStrategyRow;
        private SymbolListsCacheManager _symbolListsCache;

        // Momentum card.
        private Border _momentumCard;
        private Border _momentumDrain;
        private TextBlock _momentumTitle;
        private bool _saidMomentumShown;

        // Money Machine pane: classic settings.
        private MmFillGrid _paneMoneyMachine;
        private Ver2MoneyMachineHost _mmHost;
        private ComboBox _mmAccount;
        private ComboBox _mmStrategy;
        private ComboBox _mmFilter;
        private ComboBox _mmOrderType;
        private ComboBox _mmOffsetUnits;
        private ComboBox _mmStopPicker;
        private TextBox _mmOffset;
        private TextBox _mmMaxSpread;
        private TextBox _mmActiveSeconds;
        private TextBox _mmFollowMinutes;
        private TextBox _mmTif;
        private WrapPanel _mmArmed;
        private FrameworkElement _mmArmedRow;
        private FrameworkElement _mmIntentRow;
        private FrameworkElement _mmGrip;
        private Button _mmAddLeg;
        private FrameworkElement _mmAddTarget;
        private Button _mmStart;
        private Button _mmImport;
        private Button _mmSectionsButton;
        private Button _mmViewClassicButton;
        private Button _mmViewVisualButton;
        private Border _mmViewSwitch;
        private TextBlock _mmSettingsNote;
        private TextBlock _mmTrailNote;
        private TextBlock _mmDeadNote;
        private TextBlock _mmWaveTag;
        private MmGroup _mmWaveGroup;
        private ScrollViewer _mmSettingsScroll;
        private int _mmSectionSeq;
        private bool _mmLoading;
        private bool _mmStopAll;
        private bool _mmStopFilling;
        private bool _mmStartFromPlan;
        private bool _loadingSessionFields;

        // Money Machine pane: hero and visual views.
        private StackPanel _mmHero;
        private StackPanel _mmHeroCard;
        private Button _mmHeroGo;
        private TextBox _mmHeroSymbol;
        private Grid _mmHeroSymbolBox;
        private TextBlock _mmHeroSymbolHint;
        private MmEntryMode _mmHeroMode;
        private string _mmHeroSide;
        private string _mmHeroSay;
        private TextBlock _mmHeroSayText;
        private string _mmHeroStartedToast;
        private bool _mmHeroSeveral;
        private bool _mmHeroMore;
        private bool _mmHeroSizeChosen;
        private bool _mmHeroWriting;
        private StackPanel _mmVisualRoot;
        private ScrollViewer _mmVisualScroll;
        private bool _mmVisualWriting;
        private FocusCandleChart _mmVisCandles;
        private RiskLayerChart _mmVisChart;
        private WrapPanel _mmVisCaps;
        private WrapPanel _mmVisStocks;
        private UniformGrid _mmVisTiles;
        private DockPanel _mmVisHeader;
        private TextBlock _mmVisHeadline;
        private TextBlock _mmVisSizeLine;
        private TextBlock _mmVisSmartNote;
        private TextBlock _mmVisWave;
        private TextBlock _mmVisToastText;
        private Border _mmVisToast;
        private Button _mmVisStart;
        private TextBox _mmVisSymbolBox;
        private FrameworkElement _mmVisSizeAsk;
        private int? _mmVisEntryPick;
        private MoneyMachineSettingsClass _mmVisPreview;
        private MmLevel? _mmVisPreviewLevel;
        private List<FocusCandle> _mmVisSymbolBars;
        private decimal _mmVisSymbolPrice;
        private bool _mmVisSymbolAsked;
        private int _mmVisSymbolEntry;
        private LatestOnly<Action> _followLatest;
        private int _mmVisSymbolRequest;

        // Money Machine journal.
        private Grid _moneyMachineGrid;
        private ListBox _moneyMachineJournal;
        private CheckBox _moneyMachineJournalAll;
        private long _moneyMachineJournalSeen;
        private TextBlock _moneyMachineNote;
        private FrameworkElement _moneyMachineStopAll;

        /// <summary>
        /// What the column builders of a positions grid share while they add its columns: the
        /// grid, the header style of right-aligned columns, and the pane whose sizing and
        /// show/hide lists take each column.
        /// </summary>
        private struct ColumnBuildContext
        {
            public DataGrid grid;
            public Style headerRight;
            public ExtraPositionsPane runtime;
        }
    }
}
