using System;
using System.Collections.Generic;
using Timer = System.Timers.Timer;
using static CyleNia.TIProData.TopListRequest;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.RealTimeStockRace;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : Listener
    {
        private MoneyMachineSettingsClass _moneyMachineSettings;
        private readonly IConnectionMaster _connectionMaster;
        private ISendManager _sendManager;
        private Token _requestToken;
        private string _config;
        private TopListInfo _metaData;
        private bool _additionalColumnsAdded;
        private List<RowData> _mainRows;
        private bool _createShortPositions;
        private ColumnInfo _sortColumnInfo;

        /// <summary>
        /// Short config parameter (New high)
        /// </summary>
        private const string SHORT_CONFIG_STRING = "sort=Min";

        /// <summary>
        /// The number of rows requested from each top list.
        /// </summary>
        private const int RECORD_COUNT = 25;

        /// <summary>
        /// I use this string as the "mid" parameter in several places.
        /// I use "mid" to ask the server what has changed and "mid" to tell the server what I have.
        /// </summary>
        private const string LAST_STRING = "zzzz";

        /// <summary>
        /// Being const true, the slow time decay exit path is always the one taken; the prompt
        /// delay below applies to it.
        /// </summary>
        private const bool SLOW_TIME_DECAY_EXIT_MODE = true;
        /// <summary>
        /// The least time, in seconds, between two showings of the slow time decay prompt.
        /// </summary>
        private const int SLOW_TIME_DECAY_EXIT_PROMPT_DELAY_SECONDS = 10;

        /// <summary>
        /// Sometimes the User does not Manually Start Auto Trading
        /// </summary>
        private bool _autoTradingRunning;
        /// <summary>
        /// Null until auto trading has been started.
        /// </summary>
        private DateTime? _autoTradingStartTime;

        /// <summary>
        /// Signals to the UI whether a reset is in progress.
        /// </summary>
        private int _processingData;

        /// <summary>
        /// The robot instance driving the automated orders.
        /// </summary>
        private Robot _robot;


        /// <summary>
        /// The window this session reports to.
        /// </summary>
        private IMoneyMachineWindow _window;
        private MoneyMachineTreemapControl _chromiumTreemapControl;
        /// <summary>
        /// Drives periodic refreshes of the treemap chart.
        /// </summary>
        private Timer _treemapTimer;
        /// <summary>
        /// Ensures the first chart is created only once.
        /// </summary>
        private bool _initChartCreated;

        private Account _account;

        /// <summary>
        /// The position index the trade wave is currently being built at.
        /// </summary>
        private int _creatingTradeWavePosition;

        /// <summary>
        /// The RealTimeStockRace Interface.
        /// </summary>
        private IMoneyMachineRace _realTimeStockRaceForm;

        /// <summary>
        /// A timer which keeps trying to Attach to the RealTimeStockRace
        /// until it succeeds. (For the first 30 seconds after TI is started.)
        /// </summary>
        private Timer _attachToRaceTimer;

        /// <summary>
        /// The last time we nagged the user with the slow time decay prompt.
        /// Null means we've never nagged them.
        /// </summary>
        private DateTime? _lastTimeDecayExitPromptShown;

        /// <summary>
        /// This timer is used to start the auto-trading a few seconds after the race is open.
        /// </summary>
        private Timer _startAutoTradingTimer;

        /// <summary>
        /// This frequently calls "ProcessManualPositionsData"
        /// to apply our profit taking (and other) rules to manual positions.
        /// </summary>
        private Timer _processManualPositionsTimer;

        /// <summary>
        /// This frequently calls "ProcessRaceData"
        /// </summary>
        private Timer _processRaceDataTimer;

        #region Reporting

        // Report counters
        private int _longReversalsCount;
        /// <summary>
        /// Reversal counts are kept per side so long and short results can be reported separately.
        /// </summary>
        private int _shortReversalsCount;
        private int _longTradesSuccessCount;
        private int _shortTradesSuccessCount;
        private int _longReversalsSuccessCount;
        private int _shortReversalsSuccessCount;
        private int _protectiveStopsCount;
        private int _trailingStopsCount;
        private int _profitTakesCount;
        /// <summary>
        /// How long after a profit-take sell order is submitted before we
        /// force-close the record. Gives the backend time to fill the order
        /// and report its profit before we give up and observe a zero.
        /// </summary>
        private const int PROFIT_TAKE_SETTLE_SECONDS = 10;
        /// <summary>
        /// Profit totals are kept apart from their counts so each exit kind can report both how
        /// often it fired and what it earned.
        /// </summary>
        private double _protectiveStopsProfit;
        private double _trailingStopsProfit;
        /// <summary>
        /// Trade wave exits are counted and summed separately from the stop and profit-take exits
        /// above.
        /// </summary>
        private int _tradeWaveExitsCount;
        private double _tradeWaveExitsProfit;
        /// <summary>
        /// Summed over closed trades so an average duration can be derived; for example, three
        /// trades of 30, 60 and 90 seconds give 180 here and an average of 60.
        /// </summary>
        private double _totalTradeDurationSeconds;

        #endregion

        #region Journal

        /// <summary>
        /// The journal every trade event of the session is written to.
        /// Null while it is not yet obtainable from the host.
        /// </summary>
        private IMoneyMachineJournal _journal;

        #endregion

        #region Collaborators

        /// <summary>The host surface provided by the window; null when not available.</summary>
        private IMoneyMachineHost _host;
        /// <summary>The machine's three collaborator stores: positions, orders and the account summary.</summary>
        private IPositionBook _positions;
        private IOrderBook _orders;
        private IAccountBook _accounts;
        #endregion

        #region TIMO

        /// <summary>
        /// A watched name must be missed this many times before a buy follows; with 2, a single
        /// miss never triggers one.
        /// </summary>
        private const int TimoWatchMissesBeforeBuy = 2;

        /// <summary>
        /// Every five seconds the session looks at the scratch list on its
        /// own, apart from the loop that scans for new signals. It only runs
        /// while TIMO is running.
        /// </summary>
        private System.Timers.Timer _timoPickupTimer;

        /// <summary>
        /// How long an exit order is allowed to sit in the open-order book
        /// before a second attempt goes out.
        /// </summary>
        private const double StopWaitSeconds = 10.0;

        /// <summary>
        /// Every few seconds the session looks at what it thinks it is
        /// holding and asks the broker what is really there. It only runs
        /// while TIMO is running.
        /// </summary>
        private System.Timers.Timer _timoWatchdog;
        /// <summary>
        /// Marked volatile because timer callbacks on other threads read and set it without a lock.
        /// </summary>
        private volatile bool _timoBlind;
        /// <summary>
        /// The time a blind alarm was raised; null while no alarm is standing.
        /// </summary>
        private System.DateTime? _timoBlindAlarmAt;
        /// <summary>
        /// The time a broker alarm was raised; null while no alarm is standing.
        /// </summary>
        private System.DateTime? _timoBrokerAlarmAt;
        /// <summary>
        /// Order ids the session knew about before the latest broker check.
        /// Anything the broker reports that is not in this set is genuinely new.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _timoStartKnown;
        /// <summary>
        /// Set when seeding the known order ids fails, so later broker checks can tell an empty
        /// seed from a failed one.
        /// </summary>
        private bool _seedFailed;

        /// <summary>
        /// After this many consecutive final gate failures for a ticker, the
        /// entry enters a backoff period instead of retrying at once.
        /// </summary>
        private const int EntryFailuresBeforeBackoff = 2;
        /// <summary>
        /// With two consecutive gate failures allowed before backoff, a third attempt on the same
        /// ticker waits this many minutes instead of retrying at once.
        /// </summary>
        private const int EntryBackoffMinutes = 5;

        /// <summary>
        /// The TIMO rules: what to buy and when to sell, held entirely in the
        /// BrokeragePlusV2 engine. Null until TIMO is switched on.
        /// </summary>
        private EvvoTia.BrokeragePlusV2.TimoPacer _timo;

        /// <summary>Why the running campaign is idle; the idle line reads it.</summary>
        private string _timoLastWhy;
        /// <summary>Tallies for the close-out notes, reset when a new run starts.</summary>
        private int _timoUnfilled;
        /// <summary>
        /// The rows the copilot has already seen.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _timoCopilotKnown;

        /// <summary>
        /// When the hedging list last gained a name.
        /// </summary>
        private System.DateTime? _timoHedgeMovedAt;
        /// <summary>
        /// The name about to be hedged.
        /// </summary>
        private string _timoHedgePending;
        /// <summary>
        /// The arm came off because the market was falling.
        /// </summary>
        private volatile bool _timoMeterHold;
        /// <summary>Which way the hedging vote was falling when the arm left.</summary>
        private bool _timoMeterHoldShort;
        /// <summary>The auditor is being asked. The pickup sits still until it answers, so two never go out together.</summary>
        private volatile bool _timoAuditAsking;
        /// <summary>
        /// The auditor has just said yes; held until a seat is actually taken.
        /// </summary>
        private bool _timoAuditSaidStart;
        /// <summary>
        /// The market is not feeding the broker.
        /// </summary>
        private volatile bool _timoBrokerQuiet;
        /// <summary>
        /// Kept apart from the "said start" flag so a failed audit answer is not taken as a yes.
        /// </summary>
        private bool _timoAuditSaidFailed;
        /// <summary>
        /// A running count of failed audits, kept beside the single failure flag above.
        /// </summary>
        private int _timoAuditFails;
        private int _timoShortMisses;
        private EvvoTia.MoneyMachine.ArmedStrategy _timoBigCapShorts;
        private volatile bool _timoBigCapAsked;
        private volatile bool _timoBigCapCheap;
        /// <summary>
        /// The backup account Timo falls to when the market-data feeds have
        /// blacked out.
        /// </summary>
        private string _timoBackupName;
        private bool _timoFeedsRestored;
        private bool _timoTideRestored;
        private bool _timoStartSaid;
        /// <summary>How long Timo waits before saying again that the caption has been the same.</summary>
        private const double TideNoteMinutes = 5.0;
        private System.DateTime _timoSpreadSaidDay;

        /// <summary>
        /// The feed that builds bars from ticks for the watched name.
        /// </summary>
        private CyleNia.TIProGUI.ChartV2.IChartDataSource _timoBarSource;
        /// <summary>
        /// How long a bar is kept before it is thrown away.
        /// </summary>
        private const double TimoBarsKeepSeconds = 20.0;

        /// <summary>
        /// An int rather than a bool so it can be switched with atomic compare-and-exchange,
        /// letting only one live save run at a time.
        /// </summary>
        private int _timoLiveSaveRunning;
        /// <summary>The graded exit record per ticker.</summary>
        private System.Collections.Generic.Dictionary<string, EvvoTia.BrokeragePlusV2.TimoExitState.Record> _timoExitStates;
        /// <summary>
        /// The day the exit states belong to; a change of day marks them as stale.
        /// </summary>
        private System.DateTime _timoExitStatesDay;
        /// <summary>
        /// The last text written for the exit states, kept so identical content need not be written
        /// again.
        /// </summary>
        private string _timoExitStatesWritten;

        /// <summary>The day's best trades.</summary>
        private EvvoTia.BrokeragePlusV2.TimoOpposite.Tops _timoTops;
        /// <summary>
        /// The day the best-trades list belongs to; a new day starts a fresh list.
        /// </summary>
        private System.DateTime _timoTopsDay;
        /// <summary>The direction reversal's own day book.</summary>
        private EvvoTia.BrokeragePlusV2.TimoReverse.Book _timoReverseBook;
        /// <summary>
        /// The last saved form of the reversal day book, kept so an unchanged book need not be
        /// saved again.
        /// </summary>
        private string _timoReverseBookSaved;
        /// <summary>
        /// The day the reversal book belongs to.
        /// </summary>
        private System.DateTime _timoReverseDay;
        /// <summary>
        /// Reversal is off because the day has already taken its maximum loss.
        /// </summary>
        private bool _timoReverseOff;
        private bool _timoReverseStartSaid;
        private bool _timoReversePivotSaid;
        private bool _timoReverseByResults;
        /// <summary>
        /// Nullable so "not yet known" stays distinct from a known win or loss.
        /// </summary>
        private System.Nullable<bool> _timoResultsLost;
        private bool _timoReverseByScorecard;
        /// <summary>
        /// Saying the start is held until the number has been on the screen for
        /// a few seconds.
        /// </summary>
        private bool _timoClockHeldSaid;

        /// <summary>The profit limit, returning or carrying on; the limit prompt reads it.</summary>
        private System.Nullable<bool> _timoScorecardLost;
        /// <summary>The best the day has come to.</summary>
        private double _timoDayBest;
        /// <summary>
        /// Volatile because the request to announce the mode is set on one thread and consumed on
        /// another.
        /// </summary>
        private volatile bool _timoModeSayPending;

        /// <summary>When the end-of-day reconcile last ran.</summary>
        private System.DateTime _timoReconcileAt;
        /// <summary>
        /// Holds the last time the end-of-day notice was given, so it is given once per day.
        /// </summary>
        private System.DateTime _timoEndOfDaySaid;
        private System.DateTime _timoShadowAt;

        /// <summary>
        /// The seat bookkeeping that decides whether a free slot exists for a new entry.
        /// </summary>
        private EvvoTia.BrokeragePlusV2.TimoSeats _timoSeats;
        private bool _timoBookHold;
        /// <summary>The floor hold as the scanner decided it; the board draws exactly this.</summary>
        private EvvoTia.BrokeragePlusV2.TimoFloor.Hold _timoFloorHoldLast;
        /// <summary>
        /// Volatile and internal so the board can read the latest hold text from another thread
        /// without a lock.
        /// </summary>
        internal volatile string TimoHoldLine;
        private bool _timoFloorMet;
        private bool _timoHoldSaidThisRun;

        /// <summary>
        /// The campaign's fills, offered as the end-of-day campaign sum.
        /// </summary>
        private System.Collections.Generic.List<EvvoTia.BrokeragePlusV2.TimoCampaign.Fill> _timoCampaignFills;
        private System.DateTime _timoCampaignAt;
        private System.DateTime _timoCampaignStarted;
        /// <summary>
        /// Records Timo had already sold when this session began.
        /// </summary>
        private System.Collections.Generic.List<EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.SavedTrade> _timoSoldBefore;

        private System.Collections.Generic.Dictionary<string, EvvoTia.BrokeragePlusV2.TimoExitWatch.Row> _timoExitWatch;
        /// <summary>Last time the list was written whole.</summary>
        private System.DateTime _timoExitWatchSaved;
        /// <summary>
        /// Until when the scratch-list pickup is held.
        /// </summary>
        private System.DateTime _timoPickUpUntil;
        /// <summary>The onboarding notice has been heard (or declined); the scratch-list pickup waits until it has.</summary>
        private bool _timoPickUpDone;
        /// <summary>
        /// Set while a close-out is in progress; volatile because timer threads check it.
        /// </summary>
        private volatile bool _timoClosing;

        /// <summary>
        /// The day the last close-out ran, kept so the close-out is not repeated that day.
        /// </summary>
        private string _timoCloseOutDay;
        /// <summary>
        /// How long to wait after asking for a cancel before saying a sale is
        /// disputed.
        /// </summary>
        private const double TimoCancelWaitSeconds = 60.0;
        /// <summary>
        /// How long the guard waits after the broker's channel stays
        /// quiet before it sells, and how long it waits for the broker's own
        /// proof that the order is acknowledged.
        /// </summary>
        private const double TimoGuardQuietSeconds = 30.0;
        private const double TimoGuardAckSeconds = 15.0;

        /// <summary>
        /// The day the backstop last acted, kept so it acts at most once per day.
        /// </summary>
        private string _timoBackstopDay;

        private volatile bool _timoPaused;
        /// <summary>
        /// Only the watchdog remains: no new buys, no new daily target.
        /// </summary>
        private volatile bool _timoGuardOnly;
        /// <summary>
        /// Volatile because the stop request is raised on one thread and seen by the watchdog on
        /// another.
        /// </summary>
        private volatile bool _timoGuardStopping;
        /// <summary>
        /// The entry time used to measure how long a position has been held.
        /// </summary>
        private System.DateTime _timoEnteredAt;
        /// <summary>Tells the "no slot" case from "already mine".</summary>
        private bool _saidNoFreeSlot;
        /// <summary>
        /// A fill reported within this many minutes after its order is still treated as late rather
        /// than lost.
        /// </summary>
        private const double TimoLateFillMinutes = 10.0;
        /// <summary>
        /// How long a filled exit ticket may stay open before the guard
        /// asks again.
        /// </summary>
        private const double AbandonedExitSeconds = 45.0;
        /// <summary>
        /// How long a filled entry may wait for the position to reach the
        /// local book before TIMO gives up on it as an orphan and sells it
        /// directly.
        /// </summary>
        private const double OrphanEntrySeconds = 90.0;
        /// <summary>
        /// How long an entry order may stand unpicked before TIMO presses it
        /// onto a second slot.
        /// </summary>
        private const double EntryAcknowledgeSeconds = 6.0;
        /// <summary>
        /// Profit of the trades that filled through reused account records.
        /// </summary>
        private double _realizedFromReusedRecords;
        /// <summary>
        /// Set when the day has taken its limit; no new entries are made.
        /// </summary>
        private volatile bool _entriesPausedForLoss;
        /// <summary>The day's largest loss as the caps enforce it; raised mid-day whenever a hold shows a larger one.</summary>
        private decimal _dailyCheckRaisedTo;
        /// <summary>
        /// A count of trades taken in shadow mode, held apart from real trade counts.
        /// </summary>
        private int _timoShadowTrades;
        private volatile bool _lossPromptOpen;
        /// <summary>
        /// Null until the day's banked profit before this session is known.
        /// </summary>
        private double? _dayBankedBefore;
        /// <summary>
        /// A reversal entry waits up to this many seconds before it is given up.
        /// </summary>
        private const int ReversalEntryWaitSeconds = 30;

        #endregion

        /// <summary>
        /// The account this session trades under, composed from the session's user account id and
        /// broker internal code.
        /// </summary>
        private AccountKey SessionAccount
        {
            get
            {
                // Built fresh on every read, so each caller gets a key that pairs the current user
                // account id with the current broker code; nothing is cached between reads.
                return new AccountKey(SessionUserAccountId, SessionBrokerInternalCode);
            }
        }
    }
}
