using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CyleNia.TIProData;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    /// <summary>
    /// The session's bookkeeping: the positions it manages, the symbols on their way in or out,
    /// and the per-symbol notes the TIGmo rules keep. Each collection is created with the session
    /// and cleared by StartAutoTrading/StopAutoTrading where the other pieces say so.
    /// </summary>
    public partial class MoneyMachineSessionClass
    {
        #region Positions and orders in flight

        /// <summary>Every position the Money Machine has opened in this session, open or closed.</summary>
        private List<MoneyMachineSymbolPositionClass> _moneyMachineSymbolPositions = new List<MoneyMachineSymbolPositionClass>();
        /// <summary>Symbols whose entry order has gone out and whose position has not yet been seen.</summary>
        private readonly List<string> _enteringSymbolPositions = new List<string>();
        /// <summary>TradeWave entries being built, with their rank on the list.</summary>
        private readonly List<TradeWaveSymbolPosition> _enteringTradeWavePositions = new List<TradeWaveSymbolPosition>();
        /// <summary>Positions whose exit order has gone out; kept a few seconds so the exit is not sent twice.</summary>
        private readonly List<ExitingSymbolPosition> _exitingPositions = new List<ExitingSymbolPosition>();
        /// <summary>Symbols halted at the exchange; no exit is sent for them until they resume.</summary>
        private List<string> _haltedSymbols = new List<string>();
        /// <summary>Symbols whose time decay exit prompt is showing.</summary>
        private readonly List<string> _timeDecayExitingPositions = new List<string>();
        /// <summary>Symbols whose broker position is flat right now (rebuilt by CreateZeroSymbolPositionsList).</summary>
        private readonly List<string> _zeroSymbolPositions = new List<string>();
        /// <summary>Existing positions the session leaves alone.</summary>
        private readonly List<string> _skippedPositions = new List<string>();
        /// <summary>Symbols skipped because one share costs more than the position size.</summary>
        private readonly List<string> _skippedTooDear = new List<string>();
        /// <summary>Symbols passed over while the session was full; said once each.</summary>
        private readonly HashSet<string> _passedOver = new HashSet<string>();
        /// <summary>TradeWave adds being tried, and those skipped, per symbol.</summary>
        private readonly List<string> _tryAddingTradeWavePositions = new List<string>();
        private readonly List<string> _skippedAddingTradeWavePositions = new List<string>();
        /// <summary>Filled entries not yet seen in the position book; reported once each.</summary>
        private readonly HashSet<string> _entryNotSeen = new HashSet<string>();
        /// <summary>Exits that wait for the open; the note is written once per symbol.</summary>
        private readonly HashSet<string> _exitWaitingForOpen = new HashSet<string>();
        /// <summary>Profit-take sell orders sent and not yet settled.</summary>
        private readonly Dictionary<string, ProfitTakeInFlight> _profitTakesInFlight = new Dictionary<string, ProfitTakeInFlight>();
        /// <summary>Symbols waiting for their first stop, with the time the wait began.</summary>
        private readonly Dictionary<string, DateTime> _awaitingStop = new Dictionary<string, DateTime>();
        /// <summary>Stop dollars a row of the feed asked for, by StopKey(code, symbol).</summary>
        private readonly Dictionary<string, double> _customStops = new Dictionary<string, double>();
        /// <summary>Which armed strategy claimed a symbol's entry first.</summary>
        private readonly Dictionary<string, string> _entryClaims = new Dictionary<string, string>();
        /// <summary>"symbol|strategy" pairs whose refused claim was already journaled.</summary>
        private readonly HashSet<string> _claimsNoted = new HashSet<string>();
        /// <summary>Symbols whose decline was already journaled this run.</summary>
        private readonly HashSet<string> _declineSaid = new HashSet<string>();
        /// <summary>Arms whose entry cut-off was already noted.</summary>
        private readonly HashSet<string> _cutoffNoted = new HashSet<string>();
        /// <summary>Symbols whose paused-entries message was already written.</summary>
        private readonly HashSet<string> _pausedSaid = new HashSet<string>();
        /// <summary>Entry failures in a row per symbol, and the time (market time) a backed-off symbol may be tried again.</summary>
        private readonly Dictionary<string, int> _entryFailures = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DateTime> _entryBackoff = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The sizing an entry was made with (full size, stop dollars, max loss, size within the loss), by symbol.</summary>
        private readonly Dictionary<string, Tuple<decimal, decimal, decimal, decimal>> _entrySizing = new Dictionary<string, Tuple<decimal, decimal, decimal, decimal>>();
        private readonly Dictionary<string, decimal> _entrySizingSaid = new Dictionary<string, decimal>();
        /// <summary>Price alerts already used for an entry, with the strategy they were used for.</summary>
        private readonly List<UsedPriceAlert> _alertsUsedForMoneyMachinePositions = new List<UsedPriceAlert>();
        /// <summary>Guards the sweep over positions the Money Machine does not manage.</summary>
        private readonly object _nonManagedGate = new object();
        /// <summary>When the broker-down note was last written.</summary>
        private DateTime _lastBrokerDownNote;
        /// <summary>Held exits of a broker outage, the loss they may still take, and which were said.</summary>
        private readonly OutageExitBook _outageExits = new OutageExitBook();
        private readonly Dictionary<string, decimal> _outageRebase = new Dictionary<string, decimal>();
        private readonly HashSet<RefusedExit> _outageSuppressSaid = new HashSet<RefusedExit>();

        #endregion

        #region Arms, feeds and chart

        /// <summary>The strategies armed on this session.</summary>
        private readonly ArmList _armed = new ArmList();
        /// <summary>The top lists that arms are watching.</summary>
        private readonly List<TopListArm> _topListArms = new List<TopListArm>();
        /// <summary>The per-symbol top list feeds that keep last prices coming.</summary>
        private readonly List<SymbolTopListDataFeed> _symbolTopListDataFeeds = new List<SymbolTopListDataFeed>();
        /// <summary>The columns added to the top list request (the filter column among them).</summary>
        private readonly List<ColumnInfo> _additionalColumns = new List<ColumnInfo>();
        /// <summary>Whether the positions are drawn on the chart.</summary>
        private bool _showChart = true;

        #endregion

        #region TIMO

        private readonly HashSet<string> _timoExtended = new HashSet<string>();
        private readonly Dictionary<string, double> _timoExtendedPending = new Dictionary<string, double>();
        private readonly Dictionary<string, MoneyMachineSymbolPositionClass> _timoWinnerBackPending = new Dictionary<string, MoneyMachineSymbolPositionClass>();
        private readonly Dictionary<string, DateTime> _timoNoDipPending = new Dictionary<string, DateTime>();
        private readonly HashSet<string> _timoWideBid = new HashSet<string>();
        private readonly HashSet<string> _timoReversingNow = new HashSet<string>();
        private readonly HashSet<string> _timoLimitOnly = new HashSet<string>();
        private readonly HashSet<string> _timoStartHeld = new HashSet<string>();
        private readonly HashSet<string> _timoFromPerson = new HashSet<string>();
        private readonly HashSet<string> _timoStopByPerson = new HashSet<string>();
        private readonly HashSet<string> _timoTopShorted = new HashSet<string>();
        private readonly HashSet<string> _timoSpreadSaid = new HashSet<string>();
        private readonly HashSet<string> _timoPivotUsed = new HashSet<string>();
        private readonly HashSet<string> _timoHaltedToday = new HashSet<string>();
        private readonly HashSet<string> _timoTradesJournaled = new HashSet<string>();
        private readonly HashSet<string> _timoDiscountUsed = new HashSet<string>();
        private readonly HashSet<string> _timoDiscountPass = new HashSet<string>();
        private readonly List<string> _timoTakeOverSoon = new List<string>();
        private readonly HashSet<string> _timoRefusedSaid = new HashSet<string>();
        private readonly HashSet<string> _timoPersonJournaled = new HashSet<string>();
        private readonly HashSet<string> _timoNoStopSaid = new HashSet<string>();
        private readonly HashSet<string> _timoGoodExitSaid = new HashSet<string>();
        private readonly HashSet<string> _timoClosedEntrySaid = new HashSet<string>();
        private readonly HashSet<string> _timoChartSaid = new HashSet<string>();
        private readonly HashSet<string> _timoTypeRetried = new HashSet<string>();
        private readonly HashSet<string> _timoTopShortHeldSaid = new HashSet<string>();
        private readonly HashSet<string> _timoShakeoutSaid = new HashSet<string>();
        private readonly HashSet<string> _timoRefusalsSeen = new HashSet<string>();
        private readonly HashSet<string> _timoLiveSaid = new HashSet<string>();
        private readonly HashSet<string> _timoAuditSaidSide = new HashSet<string>();

        private readonly ConcurrentDictionary<string, CalrarelBargainWatch> _timoBargains = new ConcurrentDictionary<string, CalrarelBargainWatch>();
        private readonly ConcurrentDictionary<string, bool> _timoBargainHit = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, decimal> _timoDiscountRest = new ConcurrentDictionary<string, decimal>();
        private readonly ConcurrentDictionary<string, TimoHand> _timoHands = new ConcurrentDictionary<string, TimoHand>();
        private readonly ConcurrentDictionary<string, CalrarelLanePending> _timoLanePending = new ConcurrentDictionary<string, CalrarelLanePending>();
        private readonly ConcurrentDictionary<string, CalrarelThirdsPlan> _timoThirdsPlan = new ConcurrentDictionary<string, CalrarelThirdsPlan>();
        private readonly ConcurrentDictionary<string, CalrarelBarsHeld> _timoBars = new ConcurrentDictionary<string, CalrarelBarsHeld>();
        private readonly ConcurrentDictionary<string, int> _timoWatchMissed = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, KeyValuePair<bool, DateTime>> _timoNotWorkingFlips = new ConcurrentDictionary<string, KeyValuePair<bool, DateTime>>();
        private readonly ConcurrentDictionary<string, DateTime> _timoCancelSentAt = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, DateTime> _timoPriceMissingSince = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, DateTime> _timoChaseNoBars = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, double[]> _timoLegsWritten = new ConcurrentDictionary<string, double[]>();
        private readonly ConcurrentDictionary<string, int> _timoSwingTooWideSaid = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, int> _timoFlushSaid = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, bool> _timoBigCapSeen = new ConcurrentDictionary<string, bool>();

        private readonly Dictionary<string, CalrarelRsWatch> _timoRs = new Dictionary<string, CalrarelRsWatch>();
        private readonly Dictionary<string, CalrarelCoachWatch> _timoCoach = new Dictionary<string, CalrarelCoachWatch>();
        private readonly Dictionary<string, CalrarelFlipWatch> _timoFlips = new Dictionary<string, CalrarelFlipWatch>();
        private readonly Dictionary<string, List<CalrarelEntryFacts>> _timoEntries = new Dictionary<string, List<CalrarelEntryFacts>>();
        private readonly Dictionary<string, CalrarelEntryFacts> _timoEntryFacts = new Dictionary<string, CalrarelEntryFacts>();
        private readonly Dictionary<string, int> _timoComebacks = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> _timoRv = new Dictionary<string, double>();
        private readonly Dictionary<string, double> _timoFcp = new Dictionary<string, double>();
        private readonly Dictionary<string, double> _timoVolScale = new Dictionary<string, double>();
        private readonly Dictionary<string, double> _timoDayMove = new Dictionary<string, double>();
        private readonly Dictionary<string, double?[]> _timoRecordPlans = new Dictionary<string, double?[]>();
        private readonly Dictionary<string, DateTime> _timoNotWorkingDone = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoPriceMissingSaid = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoPersonOwned = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoNoShortToday = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoFeedRetriedAt = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoExitSentAt = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _timoBarsAsked = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> _calrarelStaleTrailSaidAt = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, int> _timoFlushLooked = new Dictionary<string, int>();
        private readonly Dictionary<string, CalrarelFlushExample> _timoFlushExamples = new Dictionary<string, CalrarelFlushExample>();
        /// <summary>What the pass now running has seen on the list, and what the last whole pass saw.</summary>
        private Dictionary<string, TimoMatrix.Seen> _timoSeen = new Dictionary<string, TimoMatrix.Seen>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, TimoMatrix.Seen> _timoSeenPass = new Dictionary<string, TimoMatrix.Seen>(StringComparer.OrdinalIgnoreCase);
        private readonly List<CalrarelTrade> _timoBankedTrades = new List<CalrarelTrade>();
        private List<CalrarelBrokerAudit.Fix> _timoAuditPending = new List<CalrarelBrokerAudit.Fix>();
        private List<TimoCampaign.Board> _timoCampaignBoards = new List<TimoCampaign.Board>();
        private readonly TimoBook _timoBook = new TimoBook();
        private readonly CalrarelTape _timoTape = new CalrarelTape();
        private readonly object _timoExitStatesGate = new object();

        private DateTime _timoTideFlippedAt;
        private DateTime _timoTideNotedAt;
        private DateTime _timoAdoptUntil;
        private DateTime _timoBrokerQuietSince;
        private DateTime _timoBlindSince;
        private DateTime _timoAuditNext;
        private DateTime _timoStartFirstLook;
        private DateTime _timoSpreadSaidAt;
        private DateTime _timoPivotDay;
        private DateTime _timoHaltedDay;
        private DateTime _timoWashedSaidAt;
        private DateTime _timoPersonsLoaded;
        private DateTime _timoHandsLoaded;
        private DateTime _timoFloorTriedAt;
        private DateTime _timoFloorOtherAt;
        private DateTime _timoDiscountSaidAt;

        #endregion

        /// <summary>A price alert used for an entry, and the strategy it was used for.</summary>
        private sealed class UsedPriceAlert
        {
            public object LimitAlert;
            public MoneyMachineSettingsClass Position;
        }
    }
}
