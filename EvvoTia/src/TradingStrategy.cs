/*
 * Holds one automated trading strategy: its entry, exit and sizing settings, the runtime state it
 * gathers during a trading day, and the grid columns those properties expose through ColumnInfo
 * attributes. The XML constructor reads the settings and may create and start the main alert
 * stream. StartStreamingAlerts first backfills the day's alerts through LoadHistory when the
 * market is already open, and LoadHistoryQueue calls it again once that history is processed. Live
 * alerts pass through ProcessAlert, which updates the last-signal fields and raises
 * onNewAlertReceived, while executions given to AddExecution feed per-instrument balances that
 * UpdateProfit turns into open and closed P&L. RunOddsMaker builds a backtest request and
 * summarizes its CSV into win rate, profit factor and a daily thermograph, and ResetForNewDay
 * clears the per-day state and marks history incomplete so the next stream start reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.XML;
using System.ComponentModel;
using CyleNia.TIProGUI;
using CyleNia.TIProData.Interfaces;
using LumenWorks.Framework.IO.Csv;
using System.IO;

namespace EvvoTia
{
    /// <summary>
    /// Identity is the Id string alone: Equals and GetHashCode compare only it. A strategy made by
    /// the copy constructor gets a fresh Id and so never equals its source, while two objects
    /// loaded from XML with the same saved ID are equal.
    /// </summary>
    public class TradingStrategy : IRowDataCapable
    {
        public static readonly int MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP = 5;

        private bool _long = true;
        private TradeEntryType _tradeEntryType;

        [ColumnInfo(DisplayName = "Side", Format = "longshort", SizeHint = "XXXXX")]
        public bool Long { get => _long; set => _long = value; }

        [ColumnInfo(DisplayName = "Entry Type", SizeHint = "XXXXXXX", Format = "textalignright")]
        public TradeEntryType TradeEntryType { get => _tradeEntryType; set => _tradeEntryType = value; }

        private string _id = "";

        [Browsable(false)]
        public string Id { get => _id; set => _id = value; }

        private string _name = "";
        private AiTradingMode _aiTradingMode;

        [Browsable(false)]
        public AiTradingMode AiTradingMode { get => _aiTradingMode; set => _aiTradingMode = value; }

        [ColumnInfo(SizeHint = "XXXXXXXXXXXXXXXXXX", Format = "strategyname")]
        public string Name { get => _name; set => _name = value; }

        private double? _winrate = null;
        [Browsable(false)]
        public double? WinRate { get => _winrate; set => _winrate = value; }

        private double? _omTrades = null;
        [Browsable(false)]
        public double? OmTrades { get => _omTrades; set => _omTrades = value; }

        private double? _profitFactor = null;
        [Browsable(false)]
        public double? ProfitFactor { get => _profitFactor; set => _profitFactor = value; }

        /// <summary>
        /// Backtest status and results: the progress percent, the running and queued flags, and the
        /// last CSV text received. WinRate, OmTrades and ProfitFactor above are filled from that
        /// CSV by oddsMaker_OddsMakerCSV, or reset by oddsMaker_OddsMakerStatus when a run
        /// completes without any CSV.
        /// </summary>
        private double? _oddsMakerProgress = null;
        private bool _oddsMakerIsRunning = false;
        private bool _oddsMakerIsQueued = false;
        private string _oddsMakerCsv = "";
        [Browsable(false)]
        public double? OddsMakerProgress { get => _oddsMakerProgress; set => _oddsMakerProgress = value; }
        [Browsable(false)]
        public bool OddsMakerIsRunning { get => _oddsMakerIsRunning; set => _oddsMakerIsRunning = value; }
        [Browsable(false)]
        public bool OddsMakerIsQueued { get => _oddsMakerIsQueued; set => _oddsMakerIsQueued = value; }
        [Browsable(false)]
        public string OddsMakerCsv { get => _oddsMakerCsv; set => _oddsMakerCsv = value; }

        /// <summary>
        /// Last-signal columns, set from accepted history alerts in LoadHistoryQueue and from live
        /// alerts in ProcessAlert.
        /// </summary>
        private string _lastSymbol = "";
        private decimal _lastSignalPrice = 0;
        private DateTime? _lastSignalTime = null;

        [ColumnInfo(DisplayName = "Last Symbol", SizeHint = "SymbolXX")]
        public string LastSymbol { get => _lastSymbol; set => _lastSymbol = value; }

        [ColumnInfo(DisplayName = "Last Signal Price", SizeHint = "SymbolXX", Format = "2")]
        public decimal LastSignalPrice { get => _lastSignalPrice; set => _lastSignalPrice = value; }

        [ColumnInfo(Format = "relativetime", DisplayName = "Last Signal Time", SizeHint = "Last SignalXX")]
        public DateTime? LastSignalTime { get => _lastSignalTime; set => _lastSignalTime = value; }

        private bool _tradingEnabled = false;

        [ColumnInfo(DisplayName = "Strategy Status", Format = "onoff", SizeHint = "StrategyXX")]
        public bool TradingEnabled { get => _tradingEnabled; set => _tradingEnabled = value; }

        /// <summary>
        /// Starts as today's market open in local time. The XML constructor and the
        /// StartTimeMinutesFromOpen setter overwrite it, while the StartTime setter changes only
        /// this value. Save writes the minute count rather than this time, so a change made only
        /// through StartTime is not carried into the saved XML.
        /// </summary>
        private DateTime _startTime = GuiEnvironment.GetMarketOpenLocalTime();

        /// <summary>
        /// The initial minute count comes from the ROBOT section of the program config through
        /// GetXmlValue, with 5 as the fallback.
        /// </summary>
        private int _startTimeMinutesFromOpen = GetXmlValue("START_TIME_MINUTES_FROM_OPEN", 5);

        [ColumnInfo(DisplayName = "Start Time", Format = "tod", SizeHint = "XX:XX XX")]
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        [ColumnInfo(DisplayName = "Start Time Minutes from Open", Format = "0")]
        public int StartTimeMinutesFromOpen
        {
            get { return _startTimeMinutesFromOpen; }
            // Rebuilds _startTime from the minute count: the market open in the market's own time
            // zone plus the minutes, converted to local time. For example, a value of 30 gives the
            // open plus 30 minutes, expressed on the user's local clock.
            set
            {
                _startTimeMinutesFromOpen = value;
                var localDt = GuiEnvironment.GetMarketOpenInMarketTimeZone().AddMinutes(_startTimeMinutesFromOpen);
                _startTime = GuiEnvironment.ConvertTimeCheckingKindProperty(localDt, GuiEnvironment.GetMarketTimeZone(), TimeZoneInfo.Local);
            }
        }

        private DateTime _endTime = GuiEnvironment.GetMarketCloseLocalTime();

        /// <summary>
        /// The initial minute count comes from the config key END_TIME_MINUTES_BEFORE_CLOSE, with
        /// 15 as the fallback.
        /// </summary>
        private int _endTimeMinutesFromClose = GetXmlValue("END_TIME_MINUTES_BEFORE_CLOSE", 15);

        [ColumnInfo(DisplayName = "End Time", Format = "tod", SizeHint = "XX:XX XX")]
        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }

        [ColumnInfo(DisplayName = "End Time Minutes from Close", Format = "0")]
        public int EndTimeMinutesFromClose
        {
            get { return _endTimeMinutesFromClose; }
            // Works like the start-time setter but counts back from the close, so a value of 15
            // gives the close minus 15 minutes, converted from the market time zone to local time.
            set
            {
                _endTimeMinutesFromClose = value;
                var localDt = GuiEnvironment.GetMarketCloseInMarketTimeZone().AddMinutes(-_endTimeMinutesFromClose);
                _endTime = GuiEnvironment.ConvertTimeCheckingKindProperty(localDt, GuiEnvironment.GetMarketTimeZone(), TimeZoneInfo.Local);
            }
        }

        /// <summary>
        /// The daily trade cap starts from the config value with 10 as fallback; the XML
        /// constructor overwrites it with the saved MAX_DAILY_ORDERS when present.
        /// </summary>
        private int _maxDailyOrders = GetXmlValue("MAX_DAILY_ORDERS", 10);

        [ColumnInfo(Format = "0", DisplayName = "Max Daily Trades", SizeHint = "Max DailyXX")]
        public int MaxDailyOrders
        {
            get
            {
                return _maxDailyOrders;
            }
            set
            {
                _maxDailyOrders = value;
            }
        }

        private bool _cfdEnabled = false;

        [ColumnInfo(Format = "truefalse", DisplayName = "CFD Enabled", SizeHint = "FALSEXX")]
        public bool CfdEnabled { get => _cfdEnabled; set => _cfdEnabled = value; }

        /// <summary>
        /// Count of trades for the current day; within this class only ResetForNewDay changes it,
        /// setting it back to zero.
        /// </summary>
        private int _tradesSoFarToday = 0;

        [ColumnInfo(DisplayName = "Trades Today", Format = "0", SizeHint = "Trades")]
        public int TradesSoFarToday { get => _tradesSoFarToday; set => _tradesSoFarToday = value; }


        /// <summary>
        /// Always shows the stop-loss offset first and the target offset second with two decimals,
        /// whatever the stop and target types, so an unset or filter-based stop still appears as
        /// 0.00.
        /// </summary>
        [ColumnInfo(DisplayName = "Stop Loss / Profit Target", Format = "textaligncenter", SizeHint = "Profit TargetXX")]
        public string ProfitTargetStopLoss => _stopLossOffset.ToString("N2") + " / " + _targetOffset.ToString("N2");

        private int _timeStopDays = 0;

        [ColumnInfo(DisplayName = "Exit Date", Format = "0", SizeHint = "ExitXX")]
        public int TimeStopDays { get => _timeStopDays; set => _timeStopDays = value; }

        private decimal _openProfit = 0;

        /// <summary>
        /// Setting open P&amp;L also records the new total, which already includes this value, in
        /// the current minute's profit bar. UpdateProfit writes the backing field directly and so
        /// adds no bar.
        /// </summary>
        [ColumnInfo(Format = "profit", DisplayName = "Open P&L", SizeHint = "OpenXX")]
        public decimal OpenProfit { get => _openProfit; set { _openProfit = value; AddProfitToBars(TotalProfit); } }


        /// <summary>
        /// Builds a one-line order preview: the strategy name, then, when an instrument is given,
        /// ': ' and the entry style with prices from BrokerManager. For example, a Market entry
        /// with Last 12.5 gives 'Name: Market ($12.5)'; an entry type matched by none of the
        /// branches leaves just 'Name: '. With a null instrument only the name is returned.
        /// </summary>
        internal string GetSummary(RowData tradeData, CyleNia.MiscSupport.Instrument instrument)
        {
            string summary = Name;

            if (instrument != null)
            {
                summary += ": ";
                // Instruments without a MinMove are priced with a one-cent tick for the limit and
                // stop price calculations.
                var minMove = instrument.MinMove ?? 0.01;
                if (this.TradeEntryType == TradeEntryType.Limit)
                {
                    summary += "Limit $" + BrokerManager.GetLimitPrice(tradeData, this, minMove).ToString();
                }

                else if (this.TradeEntryType == TradeEntryType.Market)
                {
                    summary += "Market";
                    // A zero or negative last price is left out of the summary rather than shown.
                    if (instrument.Last > 0)
                    {
                        summary += " ($" + instrument.Last.ToString() + ")";
                    }
                }
                else if (this.TradeEntryType == TradeEntryType.Stop)
                {
                    summary += "Stop $" + BrokerManager.GetEntryStopPrice(tradeData, this, minMove).ToString();
                }
                else if (this.TradeEntryType == TradeEntryType.StopLimit)
                {
                    // Stop-limit shows both legs, each price computed separately from the same row
                    // data and tick size.
                    summary += "Stop $" + BrokerManager.GetEntryStopPrice(tradeData, this, minMove).ToString() + " Limit $" + BrokerManager.GetLimitPrice(tradeData, this, minMove).ToString();
                }
            }

            return summary;
        }

        private decimal _closedProfit = 0;

        /// <summary>
        /// Same as OpenProfit: the setter stores the value and then records TotalProfit, now
        /// including it, into ProfitBars.
        /// </summary>
        [ColumnInfo(Format = "profit", DisplayName = "Closed P&L", SizeHint = "ClosedXX")]
        public decimal ClosedProfit { get => _closedProfit; set { _closedProfit = value; AddProfitToBars(TotalProfit); } }

        /// <summary>
        /// Computed on every read from the two backing fields, so it needs no separate update when
        /// either changes.
        /// </summary>
        [ColumnInfo(Format = "profit", DisplayName = "Total P&L", SizeHint = "ClosedXX")]
        public decimal TotalProfit => _closedProfit + _openProfit;

        /// <summary>
        /// Route and contra default to 'SMART' both here and when the XML keys are absent.
        /// </summary>
        private string _route = "SMART";

        [ColumnInfo(DefaultVisible = false, DisplayName = "Selected Route", SizeHint = "SelectedXX")]
        public string Route { get => _route; set => _route = value; }

        private string _contra = "SMART";
        [ColumnInfo(DefaultVisible = false, DisplayName = "Contra", SizeHint = "SelectedXX")]
        public string Contra { get => _contra; set => _contra = value; }

        private bool _useCustomRoute = false;

        [Browsable(false)]
        public bool UseCustomRoute { get => _useCustomRoute; set => _useCustomRoute = value; }

        private bool _queueOrders = false;

        private StreamingAlerts _mainAlerts = null;

        [Browsable(false)]
        public StreamingAlerts MainAlerts
        {
            get
            {
                return _mainAlerts;
            }
            // Assigning a stream immediately tries to start it. StartStreamingAlerts returns
            // without doing anything when the user lacks a true oddsmaker authorization, when the
            // value is null or when its config is empty.
            set
            {
                _mainAlerts = value;

                StartStreamingAlerts();
            }
        }

        private StreamingAlerts _exitAlerts = null;

        [Browsable(false)]
        public StreamingAlerts ExitAlerts { get => _exitAlerts; set => _exitAlerts = value; }

        private IConnectionMaster _connectionMaster;

        [Browsable(false)]
        public IConnectionMaster ConnectionMaster { get => _connectionMaster; set => _connectionMaster = value; }

        [Browsable(false)]
        public bool QueueOrders { get => _queueOrders; set => _queueOrders = value; }

        private bool _useOrderThrottle = true;

        [Browsable(false)]
        public bool UseOrderThrottle { get => _useOrderThrottle; set => _useOrderThrottle = value; }

        private bool _useSentOrderThrottling = true;

        [Browsable(false)]
        public bool UseSentOrderThrottling { get => _useSentOrderThrottling; set => _useSentOrderThrottling = value; }

        /// <summary>
        /// The connection-only constructor keeps FixedDollars from this initializer, while XML
        /// without TRADE_POSITION_SIZING loads FixedShares instead.
        /// </summary>
        private TradePositionSizing _positionSizing = TradePositionSizing.FixedDollars;

        [Browsable(false)]
        public TradePositionSizing PositionSizing { get => _positionSizing; set => _positionSizing = value; }


        /// <summary>
        /// The double overload of GetXmlValue returns decimal, so this default arrives as 10000
        /// unless the ROBOT config overrides it.
        /// </summary>
        private decimal _positionSizeValue = GetXmlValue("POSITION_SIZE_VALUE", 10000d);

        [ColumnInfo(Format = "0", DisplayName = "Position Size", DefaultVisible = false, SizeHint = "PositionXX")]
        public decimal PositionSizeValue
        {
            get
            {
                return _positionSizeValue;
            }
            set
            {
                _positionSizeValue = value;
            }
        }

        private decimal _targetOffset = 0;

        [ColumnInfo(Format = "2", DisplayName = "Target Offset", DefaultVisible = false, SizeHint = "TargetXX")]
        public decimal TargetOffset { get => _targetOffset; set => _targetOffset = value; }

        private decimal _targetPrice = 0;

        [ColumnInfo(Format = "2", DisplayName = "Target Price", DefaultVisible = false, SizeHint = "TargetXX")]
        public decimal TargetPrice { get => _targetPrice; set => _targetPrice = value; }

        private TradeStopLossType _targetType = TradeStopLossType.None;

        [ColumnInfo(DisplayName = "Profit Target", DefaultVisible = false, SizeHint = "TargetXX")]
        public TradeStopLossType TargetType
        {
            get
            {
                return _targetType;
            }
            set
            {
                _targetType = value;
            }
        }

        private TradeStopLossType _stopLossType = TradeStopLossType.None;

        [ColumnInfo(DisplayName = "Stop Loss Type", DefaultVisible = false, SizeHint = "TypeXX")]
        public TradeStopLossType StopLossType { get => _stopLossType; set => _stopLossType = value; }

        /// <summary>
        /// Formats the stop-loss offset by type: Dollars gives '$1.50', Percent gives '1.50%', and
        /// every other type, Filter included, gives an empty string.
        /// </summary>
        [ColumnInfo(DisplayName = "Stop Loss", DefaultVisible = false, SizeHint = "StopXX")]
        public string StopLossDisplay
        {
            get
            {
                if (_stopLossType == TradeStopLossType.Dollars)
                {
                    return "$" + _stopLossOffset.ToString("N2");
                }
                else if (_stopLossType == TradeStopLossType.Percent)
                {
                    return _stopLossOffset.ToString("N2") + "%";
                }
                else // no stop
                {
                    return "";
                }
            }

        }

        private TradeTimeStopType _timeStopType = TradeTimeStopType.None;

        [ColumnInfo(DisplayName = "Time Stop Type", DefaultVisible = false, SizeHint = "StopXX")]
        public TradeTimeStopType TimeStopType { get => _timeStopType; set => _timeStopType = value; }

        private TradeEntryLimitReference _tradeEntryLimitReference = TradeEntryLimitReference.Last;
        [Browsable(false)]
        public TradeEntryLimitReference TradeEntryLimitReference { get => _tradeEntryLimitReference; set => _tradeEntryLimitReference = value; }

        private int _timeStopMinutesAfterOpen = GetXmlValue("TIME_STOP_MINUTES_AFTER_OPEN", 375);

        [ColumnInfo(DisplayName = "Time Stop Minutes After Open", DefaultVisible = false, SizeHint = "MinutesXX")]
        public int TimeStopMinutesAfterOpen { get => _timeStopMinutesAfterOpen; set => _timeStopMinutesAfterOpen = value; }


        private int _timeStopDuration = GetXmlValue("TIME_STOP_DURATION", 60);

        [ColumnInfo(DisplayName = "Time Stop Duration", DefaultVisible = false, SizeHint = "DurationXX")]
        public int TimeStopDuration { get => _timeStopDuration; set => _timeStopDuration = value; }

        /// <summary>
        /// Shows the minute figure belonging to the active time-stop type: the duration after the
        /// signal, or the minutes after open for a time-of-day stop; with no time stop the cell is
        /// empty.
        /// </summary>
        [ColumnInfo(DisplayName = "Time Stop", DefaultVisible = false, SizeHint = "MinutesXX", Format = "0")]
        public int? TimeStopDisplay
        {
            get
            {
                if (_timeStopType == TradeTimeStopType.TimeAfterSignal)
                {
                    return _timeStopDuration;
                }
                else if (_timeStopType == TradeTimeStopType.TimeOfDay)
                {
                    return _timeStopMinutesAfterOpen;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The XML and copy constructors force this to None whenever a fixed stop-loss type is set,
        /// so after loading or copying the two never coexist.
        /// </summary>
        private TradeStopLossType _trailingStopType = TradeStopLossType.None;

        [ColumnInfo(Format = "textalignright", DisplayName = "Trailing Stop Type", DefaultVisible = false, SizeHint = "TrailingXX")]
        public TradeStopLossType TrailingStopType { get => _trailingStopType; set => _trailingStopType = value; }

        private IBroker _broker;

        [ColumnInfo(DisplayName = "Broker", DefaultVisible = false, SizeHint = "BrokerXX"), TypeConverter(typeof(BrokerConverter))]
        public IBroker Broker { get => _broker; set => _broker = value; }

        private bool _usingProfiles = false;

        [ColumnInfo(DisplayName = "Using Profiles", DefaultVisible = false, SizeHint = "AccountXX")]
        public bool UsingProfiles { get => _usingProfiles; set => _usingProfiles = value; }

        [ColumnInfo(DisplayName = "Allocation Profile", DefaultVisible = false, SizeHint = "AccountXX")]
        public string AllocationProfile { get; set; } = "";

        private string _accountName="";
        [Browsable(false)]
        public string AccountName
        {
            // A linked Account takes precedence; the name read from XML is returned only while no
            // Account object is assigned.
            get
            {
                if (Account != null)
                {
                    return Account.Name;
                }
                else
                {
                    return _accountName;
                }
            }
            
        }

        [ColumnInfo(DisplayName = "Account", DefaultVisible = false, SizeHint = "AccountXX")]
        public Account Account { get; set; } = null;

        [Browsable(false)]
        public TradeEntryLimitOffsetType LimitOffsetType { get; set; } = TradeEntryLimitOffsetType.Dollars;

        /// <summary>
        /// Starts at the configured LIMIT_ORDER_OFFSET or -0.02, and is saved together with
        /// LimitOffsetType and LimitRelativeOffset.
        /// </summary>
        [Browsable(false)]
        public decimal LimitOrderOffset { get; set; } = GetXmlValue("LIMIT_ORDER_OFFSET", -0.02);

        [Browsable(false)]
        public double LimitRelativeOffset { get; set; } = 0;

        [Browsable(false)]
        public string LimitOrderFilter { get; set; } = "";

        [Browsable(false)]
        public string EntryStopOrderFilter { get; set; } = "";

        private string _timeInForce = "DAY";

        [Browsable(false)]
        public string TimeInForce { get => _timeInForce; set => _timeInForce = value; }

        private int _limitGoodForSeconds = GetXmlValue("LIMIT_GOOD_FOR_SECONDS", 300);

        [Browsable(false)]
        public int LimitGoodForSeconds { get => _limitGoodForSeconds; set => _limitGoodForSeconds = value; }

        /// <summary>
        /// Stop-loss offset in the unit named by StopLossType; GetOddsMakerRequest sends it as the
        /// backtest stop only for the Dollars and Percent types.
        /// </summary>
        private decimal _stopLossOffset = 0;

        [Browsable(false)]
        public decimal StopLossOffset { get => _stopLossOffset; set => _stopLossOffset = value; }

        private decimal _stopLossPrice = 0;

        [Browsable(false)]
        public decimal StopLossPrice { get => _stopLossPrice; set => _stopLossPrice = value; }

        private string _stopLossFilter = "Price";

        [Browsable(false)]
        public string StopLossFilter { get => _stopLossFilter; set => _stopLossFilter = value; }

        private bool _useLastAsReference = true;

        [Browsable(false)]
        public bool UseLastAsReference { get => _useLastAsReference; set => _useLastAsReference = value; }

        private decimal _trailingStopOffset = 0;

        [Browsable(false)]
        public decimal TrailingStopOffset { get => _trailingStopOffset; set => _trailingStopOffset = value; }

        private string _trailingStopFilter = "Price";

        [Browsable(false)]
        public string TrailingStopFilter { get => _trailingStopFilter; set => _trailingStopFilter = value; }

        private string _targetFilter = "Price";

        [Browsable(false)]
        public string TargetFilter { get => _targetFilter; set => _targetFilter = value; }

        private TradeStopLossType _scaleType = TradeStopLossType.None;

        [Browsable(false)]
        public TradeStopLossType ScaleType { get => _scaleType; set => _scaleType = value; }

        private double _scaleStart = 0;

        [Browsable(false)]
        public double ScaleStart { get => _scaleStart; set => _scaleStart = value; }

        private string _scaleFilter = "Price";

        [Browsable(false)]
        public string ScaleFilter { get => _scaleFilter; set => _scaleFilter = value; }

        private bool _outsideRth = false;

        [Browsable(false)]
        public bool OutsideRth { get => _outsideRth; set => _outsideRth = value; }

        /// <summary>
        /// Per-day order bookkeeping keyed by instrument; this and the two sets below are emptied
        /// by ResetForNewDay.
        /// </summary>
        private Dictionary<Instrument, int> _sentOrders = new Dictionary<Instrument, int>();

        [Browsable(false)]
        public Dictionary<Instrument, int> SentOrders { get => _sentOrders; set => _sentOrders = value; }

        private HashSet<CyleNia.MiscSupport.Instrument> _ordersBeingSent = new HashSet<CyleNia.MiscSupport.Instrument>();

        [Browsable(false)]
        public HashSet<CyleNia.MiscSupport.Instrument> OrdersBeingSent { get => _ordersBeingSent; set => _ordersBeingSent = value; }

        /// <summary>
        /// Its count is shown as SentOrdersTowardsMax; being a set, an instrument counts once
        /// however many orders it receives.
        /// </summary>
        private HashSet<CyleNia.MiscSupport.Instrument> _ordersSentTowardsMax = new HashSet<CyleNia.MiscSupport.Instrument>();

        [Browsable(false)]
        public HashSet<CyleNia.MiscSupport.Instrument> OrdersSentTowardsMax { get => _ordersSentTowardsMax; set => _ordersSentTowardsMax = value; }

        /// <summary>
        /// Entry orders sent today; SentEntryOrders counts all of them and FilledEntryOrders only
        /// those filled or partly filled. Both this and _allOrders are emptied by ResetForNewDay.
        /// </summary>
        private HashSet<TradeOrder> _entryOrders = new HashSet<TradeOrder>();

        [Browsable(false)]
        public HashSet<TradeOrder> EntryOrders { get => _entryOrders; set => _entryOrders = value; }

        private HashSet<TradeOrder> _allOrders = new HashSet<TradeOrder>();

        [Browsable(false)]
        public HashSet<TradeOrder> AllOrders { get => _allOrders; set => _allOrders = value; }

        /// <summary>
        /// Latest known position per instrument, filled through UpdatePosition.
        /// </summary>
        private Dictionary<CyleNia.MiscSupport.Instrument, Position> _positions = new Dictionary<CyleNia.MiscSupport.Instrument, Position>();

        /// <summary>
        /// Keyed by position.Instrument, so a position for an instrument already present replaces
        /// the old object rather than adding a second entry; a null position throws when its
        /// Instrument is read.
        /// </summary>
        public void UpdatePosition(Position position)
        {
            if (_positions.ContainsKey(position.Instrument))
            {
                _positions[position.Instrument] = position;
            }
            else
            {
                _positions.Add(position.Instrument, position);
            }
        }

        private List<Signal> _signals = new List<Signal>();

        [Browsable(false)]
        public List<Signal> Signals { get => _signals; set => _signals = value; }

        /// <summary>
        /// When true, ProcessAlert refreshes the last-signal columns only for a symbol's first
        /// alert of the day; when false every alert refreshes them.
        /// </summary>
        private bool _oneDailyChancePerSymbol = true;

        [Browsable(false)]
        public bool OneDailyChancePerSymbol { get => _oneDailyChancePerSymbol; set => _oneDailyChancePerSymbol = value; }

        private bool _allowDuplicateOrders = false;

        [Browsable(false)]
        public bool AllowDuplicateOrders { get => _allowDuplicateOrders; set => _allowDuplicateOrders = value; }

        private int _customDisplaySize = 0;

        [Browsable(false)]
        public int CustomDisplaySize { get => _customDisplaySize; set => _customDisplaySize = value; }

        /// <summary>
        /// One bar per minute of total P&amp;L, built by AddProfitToBars; nothing in this class
        /// trims or clears it, ResetForNewDay included.
        /// </summary>
        [Browsable(false)]
        public List<Bar> ProfitBars = new List<Bar>();

        private string _tags = "";

        [Browsable(false)]
        public string Tags { get => _tags; set => _tags = value; }

        /// <summary>
        /// Per-instrument running totals shared by AddExecution and UpdateProfit: signed cash for
        /// the open part, realised P&amp;L, and signed share count. The three dictionaries always
        /// gain keys together in AddExecution, so a key from one is valid in the others.
        /// </summary>
        private Dictionary<Instrument, decimal> _balancesOpen = new Dictionary<Instrument, decimal>();
        private Dictionary<Instrument, decimal> _balancesClosed = new Dictionary<Instrument, decimal>();
        private Dictionary<Instrument, decimal> _holdings = new Dictionary<Instrument, decimal>();

        private string _destination = "";

        [Browsable(false)]
        public string Destination { get => _destination; set => _destination = value; }

        [ColumnInfo(DisplayName = "Sent Entry Orders", Format = "0", SizeHint = "OrdersXX", DefaultVisible = false)]
        public int SentEntryOrders
        {
            get
            {
                return _entryOrders.Count;
            }
        }

        [ColumnInfo(DisplayName = "Sent Orders Towards Max", Format = "0", SizeHint = "OrdersXX", DefaultVisible = false)]
        public int SentOrdersTowardsMax
        {
            get
            {
                return _ordersSentTowardsMax.Count;
            }
        }

        [ColumnInfo(DisplayName = "Filled Entry Orders", Format = "0", SizeHint = "OrdersXX", DefaultVisible = false)]
        public int FilledEntryOrders
        {
            get
            {
                // Copies the set to a list before filtering, then counts entry orders whose status
                // is Filled or PartiallyFilled.
                return _entryOrders.ToList().Where(x => x.Status == TradeOrderStatus.Filled || x.Status == TradeOrderStatus.PartiallyFilled).Count();
            }
        }

        [Browsable(false)]
        public Thermograph OddsMakerThermograph { get; set; }

        /// <summary>
        /// Keeps an OHLC bar of total profit per server-clock minute. The first value in a new
        /// minute opens a bar with all four prices equal; later values in the same minute raise
        /// High, lower Low and move Close. For example, totals 50, 80 and 30 within one minute give
        /// open 50, high 80, low 30 and close 30.
        /// </summary>
        private void AddProfitToBars(decimal profit)
        {
            double profitd = (double)profit;
            // Minutes are compared as 'yyyy-MM-dd HH:mm' strings, so seconds are ignored and a new
            // bar starts with the first update after the minute changes; minutes without an update
            // get no bar.
            if (ProfitBars.Count == 0 || ProfitBars.Last().Date.ToString("yyyy-MM-dd HH:mm") != CyleNia.MiscSupport.ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))
            {
                ProfitBars.Add(new Bar(CyleNia.MiscSupport.ServerFormats.Now, profitd, profitd, profitd, profitd, 0));
            }
            else
            {
                Bar profitBar = ProfitBars.Last();
                if (profitBar.High < profitd) profitBar.High = profitd;
                if (profitBar.Low > profitd) profitBar.Low = profitd;
                profitBar.Close = profitd;
            }
        }

        /// <summary>
        /// Bookkeeping per instrument uses signed values. Buys add shares and sells subtract them.
        /// The cash balance moves opposite to shares times price. For example, buy 100 at 10, then
        /// sell 40 at 12: the open balance goes from -1000 to -600, the holding from 100 to 60, and
        /// the closed balance gains 480 - (-40 * -10) = 80.
        /// </summary>
        public void AddExecution(TradeExecution execution)
        {
            CyleNia.MiscSupport.Instrument symbol = execution.Instrument;
            // Sells always reduce the holding because Math.Abs forces their increment negative;
            // buy share counts are used as given.
            decimal shareIncrement = execution.IsBuy ? execution.Shares : -Math.Abs(execution.Shares);
            decimal ePrice = (decimal)execution.Price;
            // Cash moves against shares: buying 100 at 10 gives -1000, and selling 50 short at 20
            // gives +1000.
            decimal balanceIncrement = -shareIncrement * ePrice;

            if (_holdings.ContainsKey(symbol))
            {
                decimal prevHolding = _holdings[symbol];
                decimal prevOpenBalance = _balancesOpen[symbol];

                _balancesOpen[symbol] += balanceIncrement;
                _holdings[symbol] += shareIncrement;

                // A reduction is detected by comparing the new holding with the previous one
                // against the previous sign: a long moving down or a short moving up both count. A
                // holding that starts at zero never enters this branch, so opening trades realise
                // nothing.
                if ((prevHolding < 0 && _holdings[symbol] > prevHolding) || (prevHolding > 0 && _holdings[symbol] < prevHolding)) //position has gotten smaller
                {
                    // Average entry price is open cash per share, which is negative for a long:
                    // -1000 over 100 shares gives -10.
                    decimal avgPrice = prevOpenBalance / prevHolding;
                    // For a short, 50 sold at 20 leaves open cash +1000 and average -20; buying 20
                    // back at 18 gives -360 - (20 * -20) = 40 realised.
                    decimal realised = balanceIncrement - (shareIncrement * avgPrice);
                    _balancesClosed[symbol] += realised;
                    // The realised part moves out of the open balance, so what remains is the cost
                    // of the shares still held; in the summary example -520 becomes -600 for the
                    // 60 remaining shares.
                    _balancesOpen[symbol] -= realised;
                }

                // Once flat, any residue left by the decimal average-price division is cleared so
                // the next trade in this instrument starts from zero.
                if (_holdings[symbol] == 0)
                {
                    _balancesOpen[symbol] = 0;
                }

            }
            else
            {
                // The first execution for an instrument creates all three entries together, with
                // the closed balance starting at zero.
                _balancesOpen.Add(symbol, -shareIncrement * ePrice);
                _balancesClosed.Add(symbol, 0);
                _holdings.Add(symbol, shareIncrement);
            }

            // Totals are recomputed across every instrument after each execution, using each
            // instrument's current Last price.
            UpdateProfit();
        }

        /// <summary>
        /// Makes sure the alert config shows both the Price and SmartStopD columns, adding each
        /// missing one as a new show slot; the XML constructor applies it to MAIN_ALERTS before
        /// requesting the stream.
        /// </summary>
        public static string MakeConfigStringEdits(string configString)
        {
            configString = ModifyConfigString(configString, "Price");
            configString = ModifyConfigString(configString, "SmartStopD");
            return configString;
        }

        /// <summary>
        /// Appends '&amp;showN=filter' unless some non-empty showN key already has the filter as
        /// its value, with N one above the highest show number found. For example,
        /// 'show0=A&amp;show3=B' becomes 'show0=A&amp;show3=B&amp;show4=Price', and an empty string
        /// becomes '&amp;show0=Price'.
        /// </summary>
        public static string ModifyConfigString(string configString, string filter = "Price")
        {
            bool isShown = false;
            int lastShow = -1;
            try
            {
                var parsedQueryString = System.Web.HttpUtility.ParseQueryString(configString);
                foreach (var key in parsedQueryString.AllKeys)
                {
                    if (key.StartsWith("show") && parsedQueryString[key] != "")
                    {
                        // The text left after removing 'show' must be an integer; a key such as
                        // 'showX' throws here, and the catch below ends the scan with whatever was
                        // found before it.
                        var num = Int32.Parse(key.Replace("show", ""));
                        if (num > lastShow) lastShow = num;

                        if (parsedQueryString[key] == filter)
                        {
                            isShown = true;
                        }
                    }
                }
            }
            catch
            {
                // don't throw exceptions just because of a malformed config string
            }

            // With no numbered show keys lastShow stays -1, so the new slot becomes show0.
            lastShow++; // make next slot number

            if (!isShown)
            {
                configString = configString + "&show" + lastShow.ToString() + "=" + filter;
            }

            return configString;
        }

        /// <summary>
        /// Uses the same match rule as ModifyConfigString, a non-empty showN value equal to the
        /// filter, but has no try/catch, so an exception while reading the keys reaches the caller.
        /// </summary>
        public static bool ColumnIsShown(string configString, string filter)
        {
            var parsedQueryString = System.Web.HttpUtility.ParseQueryString(configString);
            bool isShown = false;    // is the id in the config string?
            foreach (var key in parsedQueryString.AllKeys)
            {
                if (key.StartsWith("show") && parsedQueryString[key] != "")
                {
                    if (parsedQueryString[key] == filter)
                    {
                        isShown = true;
                    }
                }

            }
            return isShown;
        }

        /// <summary>
        /// Recomputes both totals from scratch over every instrument seen by AddExecution. It
        /// writes the fields directly, so the OpenProfit and ClosedProfit setters and their profit
        /// bars are bypassed.
        /// </summary>
        public void UpdateProfit()
        {
            _openProfit = 0;
            _closedProfit = 0;

            // Iterates a list copy of the keys; each of them is also present in _holdings and
            // _balancesOpen because AddExecution adds all three together.
            List<Instrument> symbols = _balancesClosed.Keys.ToList<CyleNia.MiscSupport.Instrument>();

            foreach (CyleNia.MiscSupport.Instrument symbol in symbols)
            {
                decimal holding = _holdings[symbol];
                decimal openBalance = _balancesOpen[symbol];

                // Open profit is the marked-to-last value of the holding plus its open cash
                // balance. For example, 60 shares with Last 11 and an open balance of -600 gives
                // 660 - 600 = 60.
                decimal sellValue = symbol.Last * holding;

                // Without a last price the holding is valued at its open cost, so the instrument
                // adds zero open profit instead of a full loss.
                if (symbol.Last == 0) sellValue = -openBalance;


                // Flat instruments add nothing to open profit; AddExecution has already zeroed
                // their open balance.
                if (holding != 0)
                {
                    _openProfit += sellValue + openBalance;
                }

                // Realised P&L counts for every instrument, whether or not it is still held.
                _closedProfit += _balancesClosed[symbol];
            }
        }

        /// <summary>
        /// Starts the main alert stream, but only for users whose authorizations contain a true
        /// 'oddsmaker' entry and only when a config is set. After the market open, while today's
        /// history is not yet loaded, it starts a history backfill instead and returns;
        /// LoadHistoryQueue calls this method again once that is done.
        /// </summary>
        private void StartStreamingAlerts()
        {

            // A missing key counts as not authorized, so with an empty authorization table the XML
            // constructor can create the stream but it is not started here.
            if (!GuiEnvironment.Authorizations.ContainsKey("oddsmaker") || GuiEnvironment.Authorizations["oddsmaker"] == false) return;
            if (_mainAlerts != null && _mainAlerts.Config != "")
            {
                var localTime = GuiEnvironment.GetNowInMarketTimeZone();
                var marketOpen = GuiEnvironment.GetMarketOpenInMarketTimeZone();

                // Times are compared in the market time zone; before the open there is nothing to
                // backfill, so the stream starts directly.
                if (_historyComplete == false && localTime > marketOpen)
                {
                    LoadHistory();
                    return;
                }

                // Stopping and removing both handlers before adding them again keeps a repeated
                // call from subscribing them twice, which would process each alert more than once.
                _mainAlerts.Stop();
                _mainAlerts.StreamingAlertsData -= _mainAlerts_StreamingAlertsData;
                _mainAlerts.StreamingAlertsConfig -= _mainAlerts_StreamingAlertsConfig;

                _mainAlerts.StreamingAlertsData += _mainAlerts_StreamingAlertsData;
                _mainAlerts.StreamingAlertsConfig += _mainAlerts_StreamingAlertsConfig;

                _mainAlerts.Start();

                StreamingAlertsStarted = true;
            }
        }

        [Browsable(false)]
        public bool StreamingAlertsStarted { get; set; } = false;

        /// <summary>
        /// Maps each column's internal code to its wire name for the current main-alert config;
        /// rebuilt on every config event and read by GetRowDataKey.
        /// </summary>
        private Dictionary<string, string> _columnKeys = new Dictionary<string, string>();

        [ColumnInfo(Format = "onoff", DisplayName = "Default Chart Long Strategy", SizeHint = "FALSEXX")]
        public bool ChartLongStrategy { get => _chartLongStrategy; set => _chartLongStrategy = value; }

        [ColumnInfo(Format = "onoff", DisplayName = "Default Chart Short Strategy", SizeHint = "FALSEXX")]
        public bool ChartShortStrategy { get => _chartShortStrategy; set => _chartShortStrategy = value; }

        /// <summary>
        /// History backfill state: the alerts gathered for the current request, whether today's
        /// backfill has finished (cleared by ResetForNewDay), whether a request is active, and the
        /// request itself.
        /// </summary>
        private List<RowData> _historyQueue = new List<RowData>();
        private bool _historyComplete = false;
        private bool _historyRunning = false;
        private History _history = null;
        private bool _chartLongStrategy = false;
        private bool _chartShortStrategy = false;

        /// <summary>
        /// Requests up to 100 alerts for the main config, ending at today's local market open with
        /// no start bound, and subscribes to the request's data and status events. The queue is
        /// cleared before starting so alerts from an earlier request are not replayed.
        /// </summary>
        private void LoadHistory()
        {
            HistoryRequest request = new HistoryRequest();
            request.Config = _mainAlerts.Config;
            request.EndTime = GuiEnvironment.GetMarketOpenLocalTime();
            request.MaxCount = 100;
            request.StartTime = null;

            _history = _connectionMaster.HistoryManager.GetHistory(request);
            _history.HistoryData += _history_HistoryData;
            _history.HistoryStatus += _history_HistoryStatus;

            _historyQueue.Clear();

            _historyRunning = true;
            GuiEnvironment.LogMessage("[TradingStrategy] Starting history request for strategy " + this._name);
            _history.Start();
        }

        /// <summary>
        /// Tracks whether the request is still active and processes the queue once the request
        /// completes or is stopped.
        /// </summary>
        private void _history_HistoryStatus(History sender)
        {
            _historyRunning = sender.HistoryDisposition == HistoryDisposition.Active;

            // A completed request is stopped before the queued alerts are processed.
            if (sender.HistoryDisposition == HistoryDisposition.Completed)
            {
                _history.Stop();
                LoadHistoryQueue();
            }

            if (sender.HistoryDisposition == HistoryDisposition.Stopped) // this shouldn't happen, but just in case
            {
                LoadHistoryQueue();
            }
        }

        /// <summary>
        /// Replays queued history alerts through BrokerManager.ShouldTakeTrade, recording a Signal
        /// per accepted alert under its symbol so SignaledToday reports it, and setting the
        /// last-signal columns from each accepted alert in turn. It then marks history complete and
        /// restarts streaming. On an exception the queue is discarded and streaming still starts,
        /// unless history was already marked complete.
        /// </summary>
        private void LoadHistoryQueue()
        {
            try
            {
                int alertCount = _historyQueue.Count;

                GuiEnvironment.LogMessage("[TradingStrategy] Starting processing " + alertCount.ToString() + " alerts from strategy " + this._name);

                // One empty position list is created and the same list object is passed to every
                // ShouldTakeTrade call in this loop.
                List<Position> positions = new List<Position>();

                int processed = 0;
                // Iterates a copy of the queue so it can be cleared afterwards. Because
                // HistoryData inserts at the front, alerts run in the reverse of their arrival
                // order, and the last-signal columns end up set from the earliest-delivered
                // accepted alert.
                foreach (RowData rowData in _historyQueue.ToList())
                {
                    var symbol = CommonAlertFields.GetSymbol(rowData, "");

                    var take = BrokerManager.ShouldTakeTrade(rowData, this, positions, true); // do the same checking as we do on live alerts

                    if (take.TakeTrade)
                    {
                        // A symbol's signal set is created on its first accepted alert.
                        if (!_signalsBySymbol.ContainsKey(symbol))
                        {
                            _signalsBySymbol.Add(symbol, new HashSet<Signal>());
                        }

                        var dict = _signalsBySymbol[symbol];
                        var signal = GetSignal(rowData);
                        dict.Add(signal);

                        // grab the last signal and add some info about it to the strat
                        LastSymbol = CommonAlertFields.GetSymbol(rowData, "");
                        LastSignalTime = CommonAlertFields.GetTime(rowData);
                        LastSignalPrice = (decimal)CommonAlertFields.GetPrice(rowData);

                        processed++;
                    }
                }

                _historyQueue.Clear();
                _historyComplete = true;

                GuiEnvironment.LogMessage("[TradingStrategy] Done processing " + processed.ToString() + " trades out of " + alertCount.ToString() + " alerts from strategy " + this._name);

                StartStreamingAlerts();
            }
            catch (Exception ex)
            {
                var m= ex.StackTrace;
                GuiEnvironment.LogMessage("[TradingStrategy] Error processing history alerts from strategy " + this._name + ": " + ex.Message);
                // If history was already marked complete, the failure came after that point, and
                // streaming is not restarted a second time.
                if (!_historyComplete)
                {
                    _historyQueue.Clear();
                    _historyComplete = true;
                    StartStreamingAlerts();
                }
            }
        }

        /// <summary>
        /// True once LoadHistoryQueue has accepted a history alert for this exact symbol string
        /// today. Live alerts handled by ProcessAlert go into _symbolsToday instead and do not
        /// affect this result.
        /// </summary>
        public bool SignaledToday(string symbol)
        {
            return _signalsBySymbol.ContainsKey(symbol);
        }

        /// <summary>
        /// Wraps the alert row with its symbol, or an empty string when it has none, and this
        /// strategy.
        /// </summary>
        private Signal GetSignal(RowData rowData)
        {
            return new Signal()
            {
                Symbol = CommonAlertFields.GetSymbol(rowData, ""),
                Strategy = this,
                RowData = rowData
            };
        }

        /// <summary>
        /// Each alert is inserted at the front, so a batch A, B, C is stored as C, B, A, and a
        /// later batch goes ahead of earlier ones.
        /// </summary>
        private void _history_HistoryData(List<RowData> alerts, History sender)
        {
            foreach (var rowData in alerts)
            {
                _historyQueue.Insert(0, rowData);
            }

        }

        /// <summary>
        /// Rebuilds the internal-code to wire-name map whenever the stream reports its columns; for
        /// duplicate internal codes the first column listed wins.
        /// </summary>
        private void _mainAlerts_StreamingAlertsConfig(StreamingAlerts source)
        {
            source.Columns.ToString();
            _columnKeys.Clear();

            foreach (ColumnInfo columnInfo in source.Columns.ToList())
            {
                string name = columnInfo.WireName;
                string key = columnInfo.InternalCode;
                if (!_columnKeys.ContainsKey(key))
                {
                    _columnKeys.Add(key, name);
                }
            }
        }

        /// <summary>
        /// Finds the row key for a column code: the wire name from the current config when known,
        /// otherwise the code prefixed with 'c_' exactly once. For example, an unmapped 'Price'
        /// becomes 'c_Price', and an unmapped 'c_Price' is returned as is.
        /// </summary>
        public string GetRowDataKey(string internalCode)
        {

            if (this._columnKeys.ContainsKey(internalCode))
            {
                return this._columnKeys[internalCode];
            }
            else
            {
                if (internalCode.StartsWith("c_"))
                {
                    return internalCode;
                }
                else
                {
                    return "c_" + internalCode;
                }
            }

        }

        /// <summary>
        /// Signals accepted from today's history, grouped by symbol; cleared by ResetForNewDay.
        /// </summary>
        private Dictionary<string, HashSet<Signal>> _signalsBySymbol = new Dictionary<string, HashSet<Signal>>();

        /// <summary>
        /// Symbols seen by ProcessAlert today; it decides whether OneDailyChancePerSymbol blocks a
        /// last-signal update, and ResetForNewDay clears it.
        /// </summary>
        private HashSet<string> _symbolsToday = new HashSet<string>();

        /// <summary>
        /// Creates a strategy with only its connection; every setting keeps its field initializer,
        /// and no alert stream is created or started.
        /// </summary>
        public TradingStrategy(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        /// <summary>
        /// Loads a strategy from a saved TRADING_STRATEGY node, filling each setting from its XML
        /// key with a default when absent. It may request and start alert streams, so the
        /// connection master is stored before any of them is requested.
        /// </summary>
        public TradingStrategy(IConnectionMaster connectionMaster, XmlNode xml)
        {
            StreamingAlertsStarted = false;

            _connectionMaster = connectionMaster;

            // A missing or empty ID gets a fresh GUID, so every loaded strategy has an identity
            // for Equals and GetHashCode.
            _id = XmlHelper.Property(xml, "ID", "");

            if (_id == "")
            {
                _id = GenerateId();
            }

            _name = XmlHelper.Property(xml, "NAME", "");
            _long = XmlHelper.Property(xml, "LONG", true);

            _cfdEnabled = XmlHelper.Property(xml, "CFD_ENABLED", false);


            // Streams are created when no authorizations are known yet or oddsmaker is allowed;
            // StartStreamingAlerts applies the stricter test and does not start the main stream in
            // the first case.
            if (GuiEnvironment.Authorizations.Count == 0 || (GuiEnvironment.Authorizations.ContainsKey("oddsmaker") && GuiEnvironment.Authorizations["oddsmaker"] == true))
            {
                string mainAlerts = XmlHelper.Property(xml, "MAIN_ALERTS","");

                if (mainAlerts!="")
                {
                    // The Price and SmartStopD columns are added to the main config before the
                    // stream for it is requested.
                    mainAlerts = MakeConfigStringEdits(mainAlerts);
                    _mainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(mainAlerts, false);
                    StartStreamingAlerts();
                }
                
                string exitAlerts = XmlHelper.Property(xml, "EXIT_ALERTS","");
                if (exitAlerts != "")
                {
                    _exitAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(exitAlerts, false);
                    // Exit alerts are subscribed and started, but their data handler does nothing;
                    // their config is used as the exit condition in GetOddsMakerRequest.
                    _exitAlerts.StreamingAlertsData += _exitAlerts_StreamingAlertsData;
                    _exitAlerts.Start();
                }
            }

            _usingProfiles = XmlHelper.Property(xml, "USING_PROFILES", false);
            AllocationProfile = XmlHelper.Property(xml, "ALLOCATION_PROFILE", "");

            _accountName = XmlHelper.Property(xml, "ACCOUNT_NAME", "");

            // One stored account label is replaced by the name used at run time; Save maps it back
            // the other way.
            if (_accountName == "Simulated Trading Default")
            {
                _accountName = "TI Paper Trading";
            }

            _queueOrders = XmlHelper.Property(xml, "QUEUE_ORDERS", false);


            // Start time need to be verified in case these fields are missing.
            if (XmlHelper.Property(xml, "START_TIME_MINUTES_AFTER_OPEN", "").Count() > 0)
            {
                // A saved minute count takes precedence: the start is the local market open plus
                // that many minutes, with no time-zone conversion, unlike the
                // StartTimeMinutesFromOpen setter.
                _startTimeMinutesFromOpen = XmlHelper.Property(xml, "START_TIME_MINUTES_AFTER_OPEN", GetXmlValue("START_TIME_MINUTES_AFTER_OPEN", 5));
                _startTime = GuiEnvironment.GetMarketOpenLocalTime().AddMinutes(_startTimeMinutesFromOpen);
            }
            else if (XmlHelper.Property(xml, "START_TIME", "").Count() > 0)
            {
                // A START_TIME timestamp is used when no minute count is stored. If it fails to
                // parse, dt stays at DateTime's default value, which lies before the open and is
                // therefore clamped to the open below.
                DateTime dt;
                DateTime.TryParse(XmlHelper.Property(xml, "START_TIME", GuiEnvironment.GetMarketOpenLocalTime().ToString()), out dt);

                // The time is clamped to the session: before the open it becomes the open, after
                // the close it becomes the close. For example, with a 9:30 open and 16:00 close,
                // 8:00 becomes 9:30 and 17:00 becomes 16:00.
                int minutesAfterOpen = (int)(dt - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
                int minutesBeforeClose=(int) (dt - GuiEnvironment.GetMarketCloseLocalTime()).TotalMinutes;
                if (minutesAfterOpen < 0) {
                        _startTime = GuiEnvironment.GetMarketOpenLocalTime();
                    }
                    else if (minutesBeforeClose > 0)
                    {
                         _startTime = GuiEnvironment.GetMarketCloseLocalTime();
                    }
                    else
                    {
                        _startTime = dt;
                    }
                // The minute count is derived back from the clamped time so both forms agree;
                // 10:00 with a 9:30 open gives 30.
                _startTimeMinutesFromOpen = (int)(_startTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
            }
            else
            {
                // With neither key the start is the open, while _startTimeMinutesFromOpen keeps
                // its initializer value from the config or 5.
                _startTime = GuiEnvironment.GetMarketOpenLocalTime();
            }




            if (XmlHelper.Property(xml, "END_TIME_MINUTES_BEFORE_CLOSE", "").Count() > 0)
            {
                _endTimeMinutesFromClose = XmlHelper.Property(xml, "END_TIME_MINUTES_BEFORE_CLOSE", GetXmlValue("END_TIME_MINUTES_BEFORE_CLOSE", 15));
                // EndTime is set through its property, which only stores the value, so the minute
                // count read here stays as loaded.
                EndTime = GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(-_endTimeMinutesFromClose);
            }
            else if (XmlHelper.Property(xml, "END_TIME", "").Count() > 0)
            {
                // Same clamping as the start time; a failed parse leaves the default DateTime,
                // which clamps to the open.
                DateTime dt;
                DateTime.TryParse(XmlHelper.Property(xml, "END_TIME", GuiEnvironment.GetMarketCloseLocalTime().ToString()), out dt);

                int minutesAfterOpen = (int)(dt - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
                int minutesBeforeClose = (int)(dt - GuiEnvironment.GetMarketCloseLocalTime()).TotalMinutes;
                if (minutesAfterOpen < 0)
                {
                    _endTime = GuiEnvironment.GetMarketOpenLocalTime();
                }
                else if (minutesBeforeClose > 0)
                {
                    _endTime = GuiEnvironment.GetMarketCloseLocalTime();
                }
                else
                {
                    _endTime = dt;
                }
                // The minute count is measured back from the close; an end of 15:45 with a 16:00
                // close gives 15.
                _endTimeMinutesFromClose = (int)(GuiEnvironment.GetMarketCloseLocalTime() - _endTime).TotalMinutes;
                
            }
            else
            {
                // With neither key the end is the close, while the minute count keeps its
                // initializer value from the config or 15.
                EndTime = GuiEnvironment.GetMarketCloseLocalTime();
            }

            _maxDailyOrders = XmlHelper.Property(xml, "MAX_DAILY_ORDERS", GetXmlValue("MAX_DAILY_ORDERS", 10));

            _chartLongStrategy = XmlHelper.Property(xml, "CHART_LONG_DEFAULT", false);
            _chartShortStrategy = XmlHelper.Property(xml, "CHART_SHORT_DEFAULT", false);

            _useOrderThrottle = XmlHelper.Property(xml, "USE_ORDER_THROTTLE", true);

            // Sent-order throttling is read from XML only when the order throttle is on; otherwise
            // it is set to true.
            if (_useOrderThrottle)
            {
                _useSentOrderThrottling = XmlHelper.Property(xml, "USE_SENT_ORDER_THROTTLE", true);
            }
            else
            {
                _useSentOrderThrottling = true; // always use sent order throttling now
            }

            _useCustomRoute = XmlHelper.Property(xml, "USE_CUSTOM_ROUTE", false);
            _route = XmlHelper.Property(xml, "ROUTE", "SMART");
            _contra = XmlHelper.Property(xml, "CONTRA", "SMART");

            _positionSizing = XmlHelper.PropertyEnum<TradePositionSizing>(xml, "TRADE_POSITION_SIZING", TradePositionSizing.FixedShares);
            _positionSizeValue = XmlHelper.Property(xml, "POSITION_SIZE_VALUE", GetXmlValue("POSITION_SIZE_VALUE", 10000));

            _tradeEntryType = XmlHelper.PropertyEnum<TradeEntryType>(xml, "TRADE_ENTRY_TYPE", TradeEntryType.Market);
            _tradeEntryLimitReference = XmlHelper.PropertyEnum<TradeEntryLimitReference>(xml, "LIMIT_REFERENCE", TradeEntryLimitReference.Last);
            // The offset is read as a double and converted to decimal; its config fallback goes
            // through the decimal overload of GetXmlValue and back to double.
            LimitOrderOffset = (decimal)XmlHelper.Property(xml, "LIMIT_ORDER_OFFSET", (double)GetXmlValue("LIMIT_ORDER_OFFSET", -0.02));
            LimitOffsetType = XmlHelper.PropertyEnum<TradeEntryLimitOffsetType>(xml, "LIMIT_OFFSET_TYPE", TradeEntryLimitOffsetType.Dollars);
            LimitRelativeOffset = XmlHelper.Property(xml, "LIMIT_RELATIVE_OFFSET", 0d);
            LimitOrderFilter = XmlHelper.Property(xml, "LIMIT_ORDER_FILTER", "");
            EntryStopOrderFilter = XmlHelper.Property(xml, "ENTRY_STOP_ORDER_FILTER", "");
            _timeInForce = XmlHelper.Property(xml, "TIME_IN_FORCE", "DAY");
            // XML without LIMIT_GOOD_FOR_SECONDS falls back to the config value or 120, whereas
            // the field initializer falls back to 300.
            _limitGoodForSeconds = XmlHelper.Property(xml, "LIMIT_GOOD_FOR_SECONDS", GetXmlValue("LIMIT_GOOD_FOR_SECONDS", 120));

            _stopLossType = XmlHelper.PropertyEnum<TradeStopLossType>(xml, "TRADE_STOP_LOSS_TYPE", TradeStopLossType.None);
            _stopLossOffset = (decimal)XmlHelper.Property(xml, "STOP_LOSS_OFFSET", 0d);
            _stopLossFilter = XmlHelper.Property(xml, "STOP_LOSS_FILTER", "");
            _useLastAsReference = XmlHelper.Property(xml, "USE_LAST_AS_REFERENCE", true);

            _timeStopType = XmlHelper.PropertyEnum<TradeTimeStopType>(xml, "TRADE_TIME_STOP_TYPE", TradeTimeStopType.None);
            _timeStopMinutesAfterOpen = XmlHelper.Property(xml, "TIME_STOP_MINUTES_AFTER_OPEN", GetXmlValue("TIME_STOP_MINUTES_AFTER_OPEN", 375));
            _timeStopDuration = XmlHelper.Property(xml, "TIME_STOP_DURATION", GetXmlValue("TIME_STOP_DURATION", 60));
            _timeStopDays = XmlHelper.Property(xml, "TIME_STOP_DAYS", 0);

            _trailingStopType = XmlHelper.PropertyEnum<TradeStopLossType>(xml, "TRADE_TRAILING_STOP_TYPE", TradeStopLossType.None);

            if (_stopLossType != TradeStopLossType.None)
            {
                _trailingStopType = TradeStopLossType.None; // don't allow trailing stop if also using fixed stop loss
            }

            _trailingStopOffset = (decimal)XmlHelper.Property(xml, "TRAILING_STOP_OFFSET", 0d);
            _trailingStopFilter = XmlHelper.Property(xml, "TRAILING_STOP_FILTER", "");

            _targetType = XmlHelper.PropertyEnum<TradeStopLossType>(xml, "TRADE_TARGET_TYPE", TradeStopLossType.None);
            _targetOffset = (decimal)XmlHelper.Property(xml, "TARGET_OFFSET", 0d);
            _targetFilter = XmlHelper.Property(xml, "TARGET_FILTER", "");

            _scaleType = XmlHelper.PropertyEnum<TradeStopLossType>(xml, "SCALE_TYPE", TradeStopLossType.None);
            _scaleStart = XmlHelper.Property(xml, "SCALE_START", 0);
            _scaleFilter = XmlHelper.Property(xml, "SCALE_FILTER", "");

            _oneDailyChancePerSymbol = XmlHelper.Property(xml, "ONE_DAILY_CHANCE_PER_SYMBOL", true);
            _allowDuplicateOrders = XmlHelper.Property(xml, "ALLOW_DUPLICATE_ORDERS", false);
            _customDisplaySize = XmlHelper.Property(xml, "CUSTOM_DISPLAY_SIZE", 0);

            _tags = XmlHelper.Property(xml, "TAGS", "");

            _destination = XmlHelper.Property(xml, "DESTINATION", "");
        }

        /// <summary>
        /// Copies the settings of another strategy under a new GUID, so the copy is a distinct
        /// strategy for Equals and GetHashCode. Runtime state such as orders, signals, balances,
        /// profit bars, backtest results and history flags starts from the field initializers, as
        /// do the chart-default flags and the stored account name.
        /// </summary>
        public TradingStrategy(TradingStrategy strategy)
        {
            _connectionMaster = strategy.ConnectionMaster;

            _id = GenerateId();
            _name = strategy.Name;
            _cfdEnabled = strategy.CfdEnabled;
            _useLastAsReference = strategy.UseLastAsReference;
            _long = strategy.Long;
            // The streams are assigned to the fields rather than through MainAlerts, so
            // StartStreamingAlerts is not called and none of this copy's handlers are attached to
            // them.
            _mainAlerts = strategy.MainAlerts;
            _exitAlerts = strategy.ExitAlerts;
            _queueOrders = strategy.QueueOrders;

            // Times go through the plain StartTime and EndTime setters first, then the minute
            // counts are copied into their fields, so neither is recomputed from the other.
            StartTime = strategy.StartTime;
            EndTime = strategy.EndTime;
            _startTimeMinutesFromOpen = strategy.StartTimeMinutesFromOpen;
            _endTimeMinutesFromClose = strategy.EndTimeMinutesFromClose;
            _timeInForce = strategy.TimeInForce;
            _useCustomRoute = strategy.UseCustomRoute;
            _route = strategy.Route;
            _contra = strategy.Contra;

            _maxDailyOrders = strategy.MaxDailyOrders;
            _useOrderThrottle = strategy.UseOrderThrottle;

            _useSentOrderThrottling = strategy.UseSentOrderThrottling;


            _positionSizing = strategy.PositionSizing;
            _positionSizeValue = strategy.PositionSizeValue;

            _tradeEntryType = strategy.TradeEntryType;
            _tradeEntryLimitReference = strategy.TradeEntryLimitReference;
            LimitOrderFilter = strategy.LimitOrderFilter;
            EntryStopOrderFilter = strategy.EntryStopOrderFilter;
            LimitOrderOffset = strategy.LimitOrderOffset;
            LimitOffsetType = strategy.LimitOffsetType;
            LimitRelativeOffset = strategy.LimitRelativeOffset;
            _limitGoodForSeconds = strategy.LimitGoodForSeconds;

            _stopLossType = strategy.StopLossType;
            _stopLossOffset = strategy.StopLossOffset;
            _stopLossFilter = strategy.StopLossFilter;

            _timeStopType = strategy.TimeStopType;

            _timeStopMinutesAfterOpen = strategy.TimeStopMinutesAfterOpen;
            _timeStopDuration = strategy.TimeStopDuration;
            _timeStopDays = strategy.TimeStopDays;

            _trailingStopType = strategy.TrailingStopType;

            if (_stopLossType != TradeStopLossType.None)
            {
                _trailingStopType = TradeStopLossType.None; // don't allow trailing stop if also using fixed stop loss
            }

            _trailingStopOffset = strategy.TrailingStopOffset;
            _trailingStopFilter = strategy.TrailingStopFilter;

            _targetType = strategy.TargetType;
            _targetOffset = strategy.TargetOffset;
            _targetFilter = strategy.TargetFilter;

            _scaleType = strategy.ScaleType;
            _scaleStart = strategy.ScaleStart;
            _scaleFilter = strategy.ScaleFilter;

            _oneDailyChancePerSymbol = strategy.OneDailyChancePerSymbol;
            _allowDuplicateOrders = strategy.AllowDuplicateOrders;
            _customDisplaySize = strategy.CustomDisplaySize;

            // The Account object is copied, so AccountName on the copy comes from it rather than
            // from a stored name.
            Account = strategy.Account;
            AllocationProfile = strategy.AllocationProfile;
            _usingProfiles = strategy.UsingProfiles;

            _tags = strategy.Tags;

            _destination = strategy.Destination;
        }

        /// <summary>
        /// Returns a new random GUID string to serve as a strategy Id.
        /// </summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Clears per-day counters, order sets and signal records, and marks history incomplete so
        /// the next StartStreamingAlerts after the open backfills the new day. Profit totals,
        /// per-instrument balances, profit bars, positions and last-signal columns are left as they
        /// are.
        /// </summary>
        public void ResetForNewDay()
        {
            _tradesSoFarToday = 0;

            _sentOrders.Clear();
            _ordersBeingSent.Clear();
            _ordersSentTowardsMax.Clear();
            _entryOrders.Clear();
            _allOrders.Clear();

            _symbolsToday.Clear();

            _signalsBySymbol.Clear();

            _historyComplete = false;

        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Ids '1' and '-1' get a fixed set of row values, with TradingEnabled always true and the
        /// strategy itself under both 'AdvancedExitsEnabled' and 'object'; any other Id is turned
        /// into a row by RowDataHelper.GetRowDataFromObject.
        /// </summary>
        public RowData ToRowData()
        {
            if (Id == "1" || Id=="-1")
            {
                return new RowData()
                {
                    Data = {
                { "Name", _name },
                { "Long", _long },
                { "OpenProfit", _openProfit },
                { "ClosedProfit", _closedProfit },
                { "TotalProfit", TotalProfit },
                {"TradesSoFarToday", this._tradesSoFarToday },
                { "TradingEnabled", true },
                { "AdvancedExitsEnabled", this },
                { "object", this }
            }
                };
            }
            else
            {
                return RowDataHelper.GetRowDataFromObject(this);
            }
            
        }

        /// <summary>
        /// Writes the settings as properties of a new TRADING_STRATEGY node made under parent,
        /// using the keys the XML constructor reads. Times are saved as minute counts only, so
        /// START_TIME and END_TIME are never written. An exception partway through stops writing,
        /// and the partly filled node is still returned.
        /// </summary>
        public XmlNode Save(XmlNode parent)
        {
            XmlNode strategyNode = XmlHelper.NewNode(parent, "TRADING_STRATEGY");

            try
            {
                XmlHelper.SetProperty(strategyNode, "NAME", _name);
                XmlHelper.SetProperty(strategyNode, "LONG", _long);
                XmlHelper.SetProperty(strategyNode, "CFD_ENABLED", _cfdEnabled);

                // Alert configs are written only for oddsmaker users; loading also takes them when
                // no authorizations are known yet.
                if (GuiEnvironment.Authorizations.ContainsKey("oddsmaker") && GuiEnvironment.Authorizations["oddsmaker"] == true)
                {
                    if (_mainAlerts != null)
                    {
                        XmlHelper.SetProperty(strategyNode, "MAIN_ALERTS", _mainAlerts.Config);
                    }

                    if (_exitAlerts != null)
                    {
                        XmlHelper.SetProperty(strategyNode, "EXIT_ALERTS", _exitAlerts.Config);
                    }
                }
                XmlHelper.SetProperty(strategyNode, "QUEUE_ORDERS", _queueOrders);
                XmlHelper.SetProperty(strategyNode, "ID", _id);

                // The constructor reads these minute keys before the timestamp keys, so a saved
                // file always takes the minute path on load.
                XmlHelper.SetProperty(strategyNode, "START_TIME_MINUTES_AFTER_OPEN", _startTimeMinutesFromOpen);
                XmlHelper.SetProperty(strategyNode, "END_TIME_MINUTES_BEFORE_CLOSE", _endTimeMinutesFromClose);

                XmlHelper.SetProperty(strategyNode, "USE_CUSTOM_ROUTE", _useCustomRoute);
                XmlHelper.SetProperty(strategyNode, "ROUTE", _route);
                XmlHelper.SetProperty(strategyNode, "CONTRA", _contra);
                XmlHelper.SetProperty(strategyNode, "MAX_DAILY_ORDERS", _maxDailyOrders);
                XmlHelper.SetProperty(strategyNode, "USE_ORDER_THROTTLE", _useOrderThrottle);
                XmlHelper.SetProperty(strategyNode, "CHART_LONG_DEFAULT", _chartLongStrategy);
                XmlHelper.SetProperty(strategyNode, "CHART_SHORT_DEFAULT", _chartShortStrategy);

                // Mirrors the load rule: with the order throttle off, true is stored.
                if (_useOrderThrottle)
                {
                    XmlHelper.SetProperty(strategyNode, "USE_SENT_ORDER_THROTTLE", _useSentOrderThrottling);
                }
                else
                {
                    XmlHelper.SetProperty(strategyNode, "USE_SENT_ORDER_THROTTLE", true); // always use sent order throttling now
                }

                XmlHelper.SetProperty(strategyNode, "TRADE_POSITION_SIZING", _positionSizing);
                XmlHelper.SetProperty(strategyNode, "POSITION_SIZE_VALUE", _positionSizeValue);

                XmlHelper.SetProperty(strategyNode, "TRADE_ENTRY_TYPE", _tradeEntryType);
                XmlHelper.SetProperty(strategyNode, "LIMIT_REFERENCE", _tradeEntryLimitReference);
                XmlHelper.SetProperty(strategyNode, "LIMIT_ORDER_OFFSET", LimitOrderOffset);
                XmlHelper.SetProperty(strategyNode, "LIMIT_OFFSET_TYPE", LimitOffsetType);
                XmlHelper.SetProperty(strategyNode, "LIMIT_ORDER_FILTER", LimitOrderFilter);
                XmlHelper.SetProperty(strategyNode, "ENTRY_STOP_ORDER_FILTER", EntryStopOrderFilter);
                XmlHelper.SetProperty(strategyNode, "LIMIT_RELATIVE_OFFSET", LimitRelativeOffset);

                XmlHelper.SetProperty(strategyNode, "TIME_IN_FORCE", _timeInForce);
                XmlHelper.SetProperty(strategyNode, "LIMIT_GOOD_FOR_SECONDS", _limitGoodForSeconds);

                XmlHelper.SetProperty(strategyNode, "TRADE_STOP_LOSS_TYPE", _stopLossType);
                XmlHelper.SetProperty(strategyNode, "STOP_LOSS_OFFSET", _stopLossOffset);
                XmlHelper.SetProperty(strategyNode, "STOP_LOSS_FILTER", _stopLossFilter);
                XmlHelper.SetProperty(strategyNode, "USE_LAST_AS_REFERENCE", _useLastAsReference);

                XmlHelper.SetProperty(strategyNode, "TRADE_TIME_STOP_TYPE", _timeStopType);
                XmlHelper.SetProperty(strategyNode, "TIME_STOP_MINUTES_AFTER_OPEN", _timeStopMinutesAfterOpen);
                XmlHelper.SetProperty(strategyNode, "TIME_STOP_DURATION", _timeStopDuration);
                XmlHelper.SetProperty(strategyNode, "TIME_STOP_DAYS", _timeStopDays);

                XmlHelper.SetProperty(strategyNode, "TRADE_TRAILING_STOP_TYPE", _trailingStopType);
                XmlHelper.SetProperty(strategyNode, "TRAILING_STOP_OFFSET", _trailingStopOffset);
                XmlHelper.SetProperty(strategyNode, "TRAILING_STOP_FILTER", _trailingStopFilter);

                XmlHelper.SetProperty(strategyNode, "TRADE_TARGET_TYPE", _targetType);
                XmlHelper.SetProperty(strategyNode, "TARGET_OFFSET", _targetOffset);
                XmlHelper.SetProperty(strategyNode, "TARGET_FILTER", _targetFilter);

                XmlHelper.SetProperty(strategyNode, "SCALE_TYPE", _scaleType);
                XmlHelper.SetProperty(strategyNode, "SCALE_START", _scaleStart);
                XmlHelper.SetProperty(strategyNode, "SCALE_FILTER", _scaleFilter);

                XmlHelper.SetProperty(strategyNode, "ONE_DAILY_CHANCE_PER_SYMBOL", _oneDailyChancePerSymbol);
                XmlHelper.SetProperty(strategyNode, "ALLOW_DUPLICATE_ORDERS", _allowDuplicateOrders);
                XmlHelper.SetProperty(strategyNode, "CUSTOM_DISPLAY_SIZE", _customDisplaySize);

                XmlHelper.SetProperty(strategyNode, "TAGS", _tags);
                XmlHelper.SetProperty(strategyNode, "USING_PROFILES", _usingProfiles);
                XmlHelper.SetProperty(strategyNode, "ALLOCATION_PROFILE", AllocationProfile);

                if (Account != null)
                {
                    // Stores the account under its saved label, reversing the name mapping applied
                    // on load.
                    var accountName = Account.Name == "TI Paper Trading" ? "Simulated Trading Default" : Account.Name;
                    XmlHelper.SetProperty(strategyNode, "ACCOUNT_NAME", accountName);
                }
                else if (!string.IsNullOrEmpty(_accountName))
                {
                    // Without an Account object the name read at load time is written back
                    // unchanged, so it is kept until an account is assigned.
                    XmlHelper.SetProperty(strategyNode, "ACCOUNT_NAME", _accountName);
                }

                XmlHelper.SetProperty(strategyNode, "DESTINATION", _destination);
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return strategyNode;
        }

        /// <summary>
        /// Exit alert data arrives here and is ignored.
        /// </summary>
        private void _exitAlerts_StreamingAlertsData(List<RowData> data, StreamingAlerts source)
        {
        }

        /// <summary>
        /// Each batch from the main stream is handled alert by alert in the order received.
        /// </summary>
        private void _mainAlerts_StreamingAlertsData(List<RowData> data, StreamingAlerts source)
        {
            ProcessAlerts(data);
        }

        private void ProcessAlerts(List<RowData> data)
        {
            foreach (var rowData in data)
            {
                ProcessAlert(rowData);
            }
        }

        /// <summary>
        /// Handles one live alert: rows flagged historical are skipped, the last-signal columns are
        /// updated when the symbol is new today or repeats are allowed, the symbol is recorded for
        /// the day, and onNewAlertReceived is raised with the row and this strategy.
        /// </summary>
        public void ProcessAlert(RowData rowData)
        {
            // Rows marked historical with '1' return before the event, so subscribers never
            // receive them.
            if (rowData.GetAsString(CommonAlertFields.HISTORICAL, "") == "1")
            {
                return;
            }

            if (CommonAlertFields.GetSymbol(rowData, "") != "")
            {
                string symbol = CommonAlertFields.GetSymbol(rowData, "");

                // With OneDailyChancePerSymbol set, a symbol's second and later alerts today leave
                // the last-signal columns unchanged.
                if (!this._symbolsToday.Contains(symbol) || this.OneDailyChancePerSymbol == false)
                {
                    LastSymbol = symbol;
                    double price = CommonAlertFields.GetPrice(rowData);
                    // A zero price keeps the previous LastSignalPrice instead of showing 0.
                    if (price != 0)
                    {
                        LastSignalPrice = (decimal)price;
                    }

                    // Rows without a time fall back to the server clock.
                    if (CommonAlertFields.GetTime(rowData) != null)
                    {
                        LastSignalTime = CommonAlertFields.GetTime(rowData);
                    }
                    else
                    {
                        LastSignalTime = CyleNia.MiscSupport.ServerFormats.Now;
                    }
                }

                // The symbol is recorded only after the check above, so its first alert of the day
                // always updates the columns.
                if (!this._symbolsToday.Contains(symbol))
                {
                    _symbolsToday.Add(symbol);
                }

            }

            // The event fires for every non-historical alert, including repeat symbols and rows
            // without a symbol.
            if (onNewAlertReceived != null)
            {
                onNewAlertReceived(rowData, this);
            }
        }

        /// <summary>
        /// Subscribers receive each live alert after the strategy has updated its own last-signal
        /// fields.
        /// </summary>
        public event NewAlertHandler onNewAlertReceived = null;

        /// <summary>
        /// Translates the entry window, stop, target, time stop and exit settings into a backtest
        /// request that asks for a CSV of trades. Returns null when there is no main alert stream,
        /// since its config is the entry condition.
        /// </summary>
        private OddsMakerRequest GetOddsMakerRequest()
        {
            OddsMakerRequest request = new OddsMakerRequest();

            request.SuccessDirectionUp = _long;

            // Test length comes from the general info of the connection master found through
            // GuiEnvironment, not from this strategy's own connection.
            request.DaysOfTest = GuiEnvironment.GetGeneralInfo(GuiEnvironment.FindConnectionMaster().SendManager).GetOddsMakerDays();
            request.SkipDays = 0;

            if (_mainAlerts != null)
            {
                request.EntryCondition = _mainAlerts.Config;
            }
            else
            {
                return null;
            }

            // Entry window in minutes: start after the open and end before the close. For example,
            // a 9:35 start with a 9:30 open gives 5, and a 15:45 end with a 16:00 close gives
            // -(-15) = 15.
            request.EntryTimeStart = (int)(_startTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
            request.EntryTimeEnd = -(int)(_endTime - GuiEnvironment.GetMarketCloseLocalTime()).TotalMinutes;

            request.Location = SelectedLocation.USAO;
            // The success type is percent when either the stop or the target is in percent; both
            // offsets are sent as their raw numbers.
            request.SuccessTypePercent = _stopLossType == TradeStopLossType.Percent || _targetType == TradeStopLossType.Percent;
            request.SuccessMinMove = 0.01;

            // Dollars and Percent targets send the offset, a Filter target sends its filter name
            // only when one is set, and any other type leaves the request's target unset; the stop
            // below follows the same rule.
            if (_targetType == TradeStopLossType.Dollars || _targetType == TradeStopLossType.Percent)
            {
                request.ProfitTarget = (double)_targetOffset;
            }
            else if (_targetType == TradeStopLossType.Filter && _targetFilter != "")
            {
                request.UseTargetFilter = true;
                request.TargetFilter = _targetFilter;
            }

            if (_stopLossType == TradeStopLossType.Dollars || _stopLossType == TradeStopLossType.Percent)
            {
                request.StopLoss = (double)_stopLossOffset;
            }
            else if (_stopLossType == TradeStopLossType.Filter && _stopLossFilter != "")
            {
                request.UseStopFilter = true;
                request.StopFilter = _stopLossFilter;
            }

            request.StopLossWiggle = false;

            // Time stops become timeout types: a fixed duration after the signal, or, for time of
            // day, one of the three forms chosen below; with no time stop the timeout is left
            // unset.
            if (_timeStopType == TradeTimeStopType.TimeAfterSignal)
            {
                request.TimeoutType = TimeoutType.MinutesAfterSignal;
                request.TimeoutMinutes = _timeStopDuration;
            }
            else if (_timeStopType == TradeTimeStopType.TimeOfDay)
            {
                // Zero minutes after open with a day count exits at the open after that many days.
                if (_timeStopMinutesAfterOpen == 0 && _timeStopDays > 0)
                {
                    request.TimeoutType = TimeoutType.MarketOpenOnDayCount;
                    request.AtOpenDays = _timeStopDays;
                }
                else if (_timeStopDays > 0 && _timeStopMinutesAfterOpen >= 385)
                {
                    // A day count with 385 or more minutes after open exits at the close after
                    // that many days.
                    request.TimeoutType = TimeoutType.MarketCloseOnDayCount;
                    request.AtCloseDays = _timeStopDays;
                }
                else
                {
                    // Otherwise minutes after open become minutes before close as 390 minus the
                    // value, so the default 375 gives 15.
                    request.TimeoutType = TimeoutType.MinutesBeforeClose;
                    request.BeforeCloseMinutes = 390 - _timeStopMinutesAfterOpen;
                }
            }

            request.XmlMode = true;

            // Exit alerts take priority as a signal-in-reverse exit; a percent trailing stop is
            // sent only when there are no exit alerts, and any other trailing type sends no exit
            // condition.
            if (_exitAlerts != null)
            {
                request.ExitConditionAlert = _exitAlerts.Config;
                request.ExitConditionType = ExitConditionType.SignalInReverse;
            }
            else if (_trailingStopType == TradeStopLossType.Percent)
            {
                request.ExitConditionType = ExitConditionType.TrailingStop;
                request.ExitConditionTrailingStop = (double)_trailingStopOffset;
            }
            else
            {
                request.ExitConditionType = ExitConditionType.None;
            }

            // The returned CSV is what oddsMaker_OddsMakerCSV parses into trade statistics.
            request.RequestCsvFile = true;


            return request;

        }

        /// <summary>
        /// Runs one backtest at a time, guarded by _oddsMakerIsRunning. The progress, CSV and
        /// status handlers are attached before the start check, and the flag is cleared again when
        /// the backtest cannot start.
        /// </summary>
        public void RunOddsMaker()
        {
            if (!_oddsMakerIsRunning)
            {
                _oddsMakerIsRunning = true;

                OddsMakerRequest request = GetOddsMakerRequest();
                OddsMaker oddsMaker = _connectionMaster.OddsMakerManager.GetOddsMaker(request);
                oddsMaker.OddsMakerProgressXml += oddsMaker_OddsMakerProgressXml;
                oddsMaker.OddsMakerCSV += oddsMaker_OddsMakerCSV;
                oddsMaker.OddsMakerStatus += oddsMaker_OddsMakerStatus;

                if (oddsMaker.CanStart())
                {
                    // Old CSV text is cleared first so the status handler can tell when a run
                    // completes without any CSV.
                    _oddsMakerCsv = "";
                    oddsMaker.Start();
                }
                else
                {
                    _oddsMakerIsRunning = false;
                }
            }
        }

        /// <summary>
        /// Progress updates without a PERCENT_COMPLETE value read as -1 and leave the last known
        /// progress unchanged.
        /// </summary>
        private void oddsMaker_OddsMakerProgressXml(XmlNode progress, OddsMaker sender)
        {
            double percentComplete = XmlHelper.Property(progress, "PERCENT_COMPLETE", -1d);

            if (percentComplete != -1)
            {
                _oddsMakerProgress = percentComplete;
            }
        }

        /// <summary>
        /// Keeps the running flag in step with the backtest's state. On completion progress becomes
        /// 100, and if no CSV text was stored the results become an empty run: no win rate or
        /// profit factor and zero trades.
        /// </summary>
        private void oddsMaker_OddsMakerStatus(OddsMaker sender)
        {
            if (sender.OddsMakerDisposition == OddsMakerDisposition.Completed || sender.OddsMakerDisposition == OddsMakerDisposition.Stopped)
            {
                _oddsMakerIsRunning = false;
            }
            else if (sender.OddsMakerDisposition == OddsMakerDisposition.Active)
            {
                _oddsMakerIsRunning = true;
            }

            if (sender.OddsMakerDisposition == OddsMakerDisposition.Completed)
            {
                if (_oddsMakerCsv == "")
                {
                    _winrate = null;
                    _omTrades = 0;
                    _profitFactor = null;
                }

                _oddsMakerProgress = 100;
                _oddsMakerIsRunning = false;
            }
        }

        /// <summary>
        /// Parses the backtest CSV, with a header row, into trade records and derives the trade
        /// count, win rate, profit factor and a per-weekday profit thermograph. Any exception is
        /// swallowed, leaving fields set before the failure in place and the running flag
        /// unchanged.
        /// </summary>
        private void oddsMaker_OddsMakerCSV(string csv, OddsMaker sender)
        {

            try
            {
                _oddsMakerCsv = csv;

                var reader = new CsvReader(new StringReader(csv), true);

                List<OddsMakerTradeRecord> trades = new List<OddsMakerTradeRecord>();

                while (reader.ReadNextRecord())
                {
                    // Records that cannot be turned into a trade come back null and are skipped;
                    // the strategy side and whether a stop and a target are set are passed with
                    // each record.
                    OddsMakerTradeRecord trade = OddsMakerResults.GetTradeFromCsvRecord(reader, _long, _stopLossType != TradeStopLossType.None, _targetType != TradeStopLossType.None);

                    if (trade != null)
                    {
                        trades.Add(trade);
                    }
                }

                _omTrades = trades.Count;

                // A trade with zero profit counts as losing here but is left out of the gross and
                // average losses below, which use strictly negative profits.
                int winningTrades = trades.Where(x => x.ProfitDollars() > 0).Count();
                int losingTrades = trades.Where(x => x.ProfitDollars() <= 0).Count();

                double grossWinnings = 0;
                double avgWinnings = 0;
                if (winningTrades > 0)
                {
                    grossWinnings = trades.Where(x => x.ProfitDollars() > 0).Sum(w => w.ProfitDollars());
                    avgWinnings = trades.Where(x => x.ProfitDollars() > 0).Average(w => w.ProfitDollars());
                }

                double grossLosses = 0;
                double avgLosses = 0;
                if (trades.Where(x => x.ProfitDollars() < 0).Count() > 0)
                {
                    grossLosses = Math.Abs(trades.Where(x => x.ProfitDollars() < 0).Sum(w => w.ProfitDollars()));
                    avgLosses = trades.Where(x => x.ProfitDollars() < 0).Average(w => w.ProfitDollars());
                }



                // Win rate is a percentage with one decimal: 6 winners out of 8 trades gives 75.0.
                // With no trades the double division 0/0 gives NaN.
                _winrate = Math.Round((double)winningTrades / (double)_omTrades.Value * 100, 1);

                // Profit factor is gross wins over gross losses, rounded to two places: 1200 won
                // and 400 lost gives 3.00. With no losing trades the double division gives
                // infinity, or NaN when there were no wins either.
                _profitFactor = Math.Round(grossWinnings / grossLosses, 2);

                // Groups trades by the calendar date of their entry time, in the order each date
                // first appears in the CSV, and summarizes each day; only each group's date and
                // profit are used below.
                var trudays = trades.GroupBy(n => n.EntryTime.ToString("yyyy-MM-dd")).Select(g =>
                     new
                     {
                         day = g.Key,
                         date = g.First().EntryTime,
                         trades = g.Count(),
                         profit = g.Sum(x => x.ProfitDollars()),
                         winningTrades = g.Count(x => x.ProfitDollars() > 0),
                         winnings = g.Where(x => x.ProfitDollars() > 0).Sum(x => x.ProfitDollars()),
                         losses = Math.Abs(g.Where(x => x.ProfitDollars() < 0).Sum(x => x.ProfitDollars())),
                         winrate = Math.Round((double)g.Count(x => x.ProfitDollars() > 0) / (double)g.Count() * 100, 1),
                         profitPercent = g.Average(x => x.ProfitPercent()),
                         avgProfitD = g.Average(x => x.ProfitDollars()),
                         totalProfitPercent = g.Sum(x => x.ProfitPercent()),
                         totalProfitD = g.Sum(x => x.ProfitDollars())
                     }
                 );

                if (trudays.Count() > 0)
                {
                    double thermoMax = trudays.Max(x => x.profit);
                    double thermoMin = trudays.Min(x => x.profit);

                    // The thermograph range is symmetric around zero and set by the largest daily
                    // gain or loss: day totals 200 and -500 give bounds -500 to 500.
                    var thermoAbs = Math.Max(Math.Abs(thermoMax), Math.Abs(thermoMin));

                    var tvalues = new List<double>();

                    // The walk runs from the first group's entry time up to midnight after the
                    // last group's date, so when groups appear in date order it visits each
                    // calendar day from first to last.
                    var start = trudays.First().date;
                    var end = trudays.Last().date.AddDays(1);
                    var end2 = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0);
                    for (var day = start; day <= end2; day = day.AddDays(1))
                    {
                        var td = trudays.Where(x => x.date.ToString("yyyy-MM-dd") == day.ToString("yyyy-MM-dd"));
                        // Weekends are skipped and weekdays without trades add a zero, so Values
                        // holds one entry per weekday in the range.
                        if (day.DayOfWeek != DayOfWeek.Sunday && day.DayOfWeek != DayOfWeek.Saturday)
                        {
                            if (td.Count() > 0)
                            {
                                tvalues.Add(td.First().profit);
                            }
                            else
                            {
                                tvalues.Add(0);
                            }
                        }
                    }

                    OddsMakerThermograph = new Thermograph()
                    {
                        Max = thermoAbs,
                        Min = -thermoAbs,
                        Mid = 0,
                        Values = tvalues
                    };
                }

                // Only a successful parse marks the backtest as no longer running here.
                _oddsMakerIsRunning = false;
            }
            catch (Exception ex)
            {
                var m = ex.Message;
            }



        }

        /// <summary>
        /// Looks up the VALUE of the key's node under ROBOT in GuiEnvironment.XmlConfig, passing
        /// def as the fallback for XmlHelper.Property.
        /// </summary>
        private static int GetXmlValue(string key, int def)
        {
            var node = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT"), key);
            return XmlHelper.Property(node, "VALUE", def);
        }

        /// <summary>
        /// Same lookup for decimal settings: the value is read as a double and converted, so 10000d
        /// arrives as 10000m.
        /// </summary>
        private static decimal GetXmlValue(string key, double def)
        {
            var node = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "ROBOT"), key);
            return (decimal)XmlHelper.Property(node, "VALUE", def);
        }

        private bool AnyFiltersRequired()
        {
            return FiltersRequired().Count > 0;
        }

        /// <summary>
        /// True when the settings need no filter values, or when the row carries a value for every
        /// filter FilterValuesNeeded checks.
        /// </summary>
        internal bool RequiredFiltersAvailable(RowData rowData)
        {
            if (!AnyFiltersRequired())
            {
                return true;
            }
            else
            {
                return FilterValuesNeeded(rowData).Count == 0;
            }
        }

        /// <summary>
        /// Lists the required filter names whose 'c_'-prefixed column reads as NaN, the fallback
        /// used when the row gives no value, listing each name once even if several settings use
        /// it.
        /// </summary>
        public List<string> FilterValuesNeeded(RowData rowData)
        {
            var requiredFilters = FiltersRequired();

            List<string> needed = new List<string>();

            foreach (string required in requiredFilters)
            {
                if (double.IsNaN(rowData.GetAsDouble("c_" + required, double.NaN)) && !needed.Contains(required))
                {
                    needed.Add(required);
                }
            }
            return needed;
        }

        /// <summary>
        /// Collects the filter names that the entry, stop, trailing-stop and target settings read
        /// from alert rows. A limit reference of Filter adds LimitOrderFilter even when it is
        /// empty, while the entry stop filter is added only when set; duplicates are removed by
        /// FilterValuesNeeded.
        /// </summary>
        private List<string> FiltersRequired()
        {
            List<string> requiredFilters = new List<string>();

            if (TradeEntryLimitReference == TradeEntryLimitReference.Filter)
            {
                requiredFilters.Add(LimitOrderFilter);
            }
            // Both Stop and StopLimit entries need the entry stop filter when one is set.
            if ((TradeEntryType == TradeEntryType.StopLimit && EntryStopOrderFilter != "") || (TradeEntryType == TradeEntryType.Stop && EntryStopOrderFilter != ""))
            {
                requiredFilters.Add(EntryStopOrderFilter);
            }
            if (StopLossType == TradeStopLossType.Filter)
            {
                requiredFilters.Add(_stopLossFilter);
            }
            if (TrailingStopType == TradeStopLossType.Filter)
            {
                requiredFilters.Add(_trailingStopFilter);
            }
            if (TargetType == TradeStopLossType.Filter)
            {
                requiredFilters.Add(_targetFilter);
            }

            return requiredFilters;
        }

        /// <summary>
        /// Strategies are equal when their Id strings match; null or any object that is not a
        /// TradingStrategy is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TradingStrategy p = obj as TradingStrategy;
            if ((object)p == null)
                return false;

            return (this._id == p._id);
        }

        /// <summary>
        /// Typed overload with the same Id rule.
        /// </summary>
        public bool Equals(TradingStrategy c)
        {
            if (c == null)
                return false;
            return (this._id == c._id);
        }

        /// <summary>
        /// The hash uses only the Id to match Equals, so Id must not change while the strategy is a
        /// key in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
    }
}
