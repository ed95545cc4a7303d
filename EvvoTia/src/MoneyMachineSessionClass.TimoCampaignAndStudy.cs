using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Today's trades on this page's account - the broker's own fills when it is there to ask,
        /// otherwise what we drove and saved to match.
        /// </summary>
        internal List<BrokeragePlusV2.CalrarelTrade> TimoCapitalTrades()
        {
            List<BrokeragePlusV2.CalrarelTrade> ours = TimoAccountTrades();
            List<BrokeragePlusV2.TimoBrokerTrades.Holding> held = TimoHeldFromBefore();
            if (held.Count == 0)
                return ours;
            // 9:30 in market time moved into local time by the current offset; capped at now so a
            // call before the open does not reach into the future.
            DateTime sessionOpen = DateTime.Today.AddHours(9.5) + BrokeragePlusV2.TimoMarket.LocalOffsetNow();
            if (sessionOpen > DateTime.Now)
                sessionOpen = DateTime.Now;
            // Case is ignored so the symbol spelling on the holding and on a trade still match.
            HashSet<string> names = new HashSet<string>(held.Select(h => h.Symbol), StringComparer.OrdinalIgnoreCase);
            // Our own saved trades on a name held overnight are dropped unless they came from the
            // broker, since Carried rebuilds those names from the fills and the carried holding,
            // and keeping both would count them twice.
            return ours.Where(t => t != null && (t.FromBroker || !names.Contains(t.Symbol)))
                .Concat(BrokeragePlusV2.TimoBrokerTrades.Carried(held, TimoBrokerFills(), sessionOpen)).ToList();
        }

        /// <summary>
        /// Did the price move afterwards? - stock by stock as they are bought, however the buys arrive, while
        /// the day's bars are still here. They are not, later.
        /// </summary>
        private void TimoCaptureFlushBuys()
        {
            // Only a live broker has real fills worth reading; paper accounts are skipped.
            if (!BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode))
                return;
            List<BrokeragePlusV2.TimoBrokerTrades.Fill> broker = TimoBrokerFills();
            Func<string, double> carriedNow = TimoCarriedFor();
            foreach (var group in broker.Where(f => f != null && !string.IsNullOrEmpty(f.Symbol)).GroupBy(f => f.Symbol, StringComparer.OrdinalIgnoreCase))
            {
                if (!TimoIsPersons(group.Key))
                    continue;
                double position = carriedNow(group.Key);
                int buys = 0;
                foreach (var fill in group.OrderBy(f => f.At))
                {
                    // A sell while flat or short, or a buy that covers a short, is not a buy; the
                    // position is stepped before the skip so later fills see the right side.
                    // Example: carried -100, buy 100 covers (not counted), then buy 50 from 0
                    // counts as buy 1.
                    bool isBuy = fill.IsBuy && position >= 0;
                    position += fill.IsBuy ? fill.Shares : -fill.Shares;
                    if (!isBuy)
                        continue;
                    buys++;
                    string id = BrokeragePlusV2.CalrarelFlushExample.IdFor(fill.Symbol, fill.At, fill.Shares, fill.Price);
                    if (_timoFlushLooked.ContainsKey(id))
                        continue;
                    List<BrokeragePlusV2.TimoBar> bars = TimoBarsFor(fill.Symbol);
                    if (bars == null || bars.Count == 0)
                        continue;
                    // Fill times are local, bar times Unix seconds; the kind is set to Local so
                    // the conversion does not treat it as unspecified.
                    long filledAt = new DateTimeOffset(DateTime.SpecifyKind(fill.At, DateTimeKind.Local)).ToUnixTimeSeconds();
                    // Bars ending more than a minute before the fill cannot show what came after
                    // it, so the fill is left for a later pass rather than marked looked.
                    if (bars[bars.Count - 1].T + 60 < filledAt)
                        continue;
                    // Marked only once bars cover the fill, so an example is read at most once per
                    // id even when Read returns null.
                    _timoFlushLooked[id] = 0;
                    double priceBefore;
                    BrokeragePlusV2.CalrarelFlushExample example = BrokeragePlusV2.CalrarelFlushExample.Read(
                        fill.Symbol, fill.At, filledAt, fill.Price, fill.Shares, buys, bars, TimoPrevCloseFromBars(fill.Symbol),
                        _timoRv.TryGetValue(fill.Symbol, out priceBefore) ? priceBefore : (double?)null);
                    if (example == null)
                        continue;
                    _timoFlushExamples[id] = example;
                    TimoPlayLog.RecordFlushExample(fill.At.Date, id, "in", example.ToJson("in", BrokeragePlusV2.TimoTradeRecord.LabelFor(_account?.Name, "Live account")));
                    // The journal line is written once per id, even if the play log is recorded
                    // again.
                    if (_timoFlushSaid.TryAdd(id, 0))
                        _journal.Write(_account, "TIGmo journal: " + example.SavedLine());
                }
            }
        }

        /// <summary>
        /// Did it run or did it die? - each example's outcome, written once its bars show one.
        /// </summary>
        private void TimoFlushOutcomes()
        {
            // Copied to a list so the dictionary can change while the loop runs.
            foreach (BrokeragePlusV2.CalrarelFlushExample example in _timoFlushExamples.Values.ToList())
            {
                List<BrokeragePlusV2.TimoBar> bars = TimoBarsFor(example.Symbol);
                if (bars == null || bars.Count == 0)
                    continue;
                example.ReadOutcome(bars, new DateTimeOffset(DateTime.SpecifyKind(example.At, DateTimeKind.Local)).ToUnixTimeSeconds());
                // MaxUp only has a value once ReadOutcome found an outcome; until then nothing is
                // written and the example is tried again next time.
                if (example.MaxUp.HasValue)
                    TimoPlayLog.RecordFlushExample(example.At.Date, example.Id, "out", example.ToJson("out", BrokeragePlusV2.TimoTradeRecord.LabelFor(_account?.Name, "Live account")));
            }
        }

        /// <summary>
        /// The day before's close, off our feed - short of it where the feed never ran.
        /// </summary>
        private double? TimoPrevCloseFromBars(string symbol)
        {
            if (!_timoBars.TryGetValue(symbol ?? "", out CalrarelBarsHeld held) || held?.All == null)
                return null;
            long open = TimoTodaysOpenTimeT();
            List<BrokeragePlusV2.TimoBar> before = held.All.Where(b => b.T < open).OrderBy(b => b.T).ToList();
            // A last close of zero or less is taken as no close; the negated test also turns a NaN
            // close into null.
            return before.Count != 0 && !(before[before.Count - 1].C <= 0) ? before[before.Count - 1].C : (double?)null;
        }

        /// <summary>
        /// What names are still free tonight and what a name done tonight says to do - for the
        /// window to draw, beside the open trades.
        /// </summary>
        internal List<BrokeragePlusV2.TimoCampaign.Board> TimoCampaignBoards() => _timoCampaignBoards;

        /// <summary>
        /// Every loop this names has done tonight and the market as it stands - the exits, while somebody is
        /// still in it, are a fill away from the table they are meant to come from.
        /// </summary>
        private void TimoCampaignPass()
        {
            DateTime now = DateTime.Now;
            string account = _account?.Name;
            // Throttled to one pass per TimoGuardAckSeconds; the account must be known because
            // fills are loaded and saved per account.
            if (string.IsNullOrEmpty(account) || (now - _timoCampaignAt).TotalSeconds < TimoGuardAckSeconds)
                return;
            _timoCampaignAt = now;
            if (_timoCampaignFills == null)
            {
                // Loaded once per page; the start time marks when seeding from positions may
                // begin.
                _timoCampaignFills = TimoPlayLog.LoadCampaignFills(account);
                _timoCampaignStarted = now;
            }
            List<BrokeragePlusV2.TimoCampaign.Fill> mine = BrokeragePlusV2.TimoCampaign.NewOnes(_timoCampaignFills,
                TimoBrokerFills().Select(f => new BrokeragePlusV2.TimoCampaign.Fill { Symbol = f.Symbol, IsBuy = f.IsBuy, Shares = f.Shares, Price = f.Price, At = f.At }));
            MarketMomentum momentum = MomentumFeed.Latest;
            // Momentum counts only when it is real, not a sample, and under five minutes old;
            // otherwise the readings are null rather than stale.
            bool fresh = momentum != null && !momentum.Sample && (now - momentum.Received).TotalMinutes < 5;
            double? m5 = fresh ? momentum.Last5m?.BullishPercent : null, m15 = fresh ? momentum.Last15m?.BullishPercent : null, mDay = fresh ? momentum.Session?.BullishPercent : null;
            // Only fills from the last two minutes take the current momentum, since older fills
            // happened under a market this reading no longer describes.
            foreach (var fill in mine.Where(x => (now - x.At).TotalMinutes <= 2))
            {
                fill.M5 = m5;
                fill.M15 = m15;
                fill.MDay = mDay;
            }
            List<Position> positions = (BrokeragePlusV2.BrokeragePlusV2Engine.Existing?.AllPositions() ?? new List<Position>())
                .Where(p => p.Instrument != null && !string.IsNullOrEmpty(p.Symbol) && string.Equals(p.Account?.Name, account, StringComparison.OrdinalIgnoreCase))
                .ToList();
            TimoExitWatchPass(account, positions, now, m5, m15, mDay);
            List<BrokeragePlusV2.TimoCampaign.Fill> seeded = new List<BrokeragePlusV2.TimoCampaign.Fill>();
            // Seeding from held positions waits OrphanEntrySeconds after loading, giving today's
            // fills time to arrive first so a position is not seeded as an entry it already has.
            if ((now - _timoCampaignStarted).TotalSeconds >= OrphanEntrySeconds)
                seeded = BrokeragePlusV2.TimoCampaign.Seeds(_timoCampaignFills.Concat(mine), positions.Select(p => new BrokeragePlusV2.TimoCampaign.Held
                {
                    Symbol = p.Symbol,
                    Shares = (double)(p.Shares - p.GetNetSharesTradedToday()),
                    Cost = (double)p.AverageCost,
                    Close = (double)p.YesterdayClose
                }), DateTime.Today);
            List<BrokeragePlusV2.TimoCampaign.Fill> recorded = mine.Concat(seeded).ToList();
            if (recorded.Count > 0)
            {
                // Appended to the log and to the list together so the next load and this session
                // agree.
                TimoPlayLog.AppendCampaignFills(account, recorded);
                _timoCampaignFills.AddRange(recorded);
            }
            Func<string, double?> price = s =>
            {
                // Only a position still held supplies a price; a zero or missing last gives null.
                Position p = positions.FirstOrDefault(x => x.Shares != 0 && string.Equals(x.Symbol, s, StringComparison.OrdinalIgnoreCase));
                return p != null && p.Last > 0 ? (double?)p.Last : null;
            };
            _timoCampaignBoards = BrokeragePlusV2.TimoCampaign.Score(_timoCampaignFills, price);
        }

        /// <summary>
        /// Whether this name was sold out earlier today - at what exit, and what coming back
        /// through the door would cost. The list is read once, here, and held until the day turns.
        /// </summary>
        private MoneyMachineLossLimits.SavedTrade TimoSoldEarlier(string symbol)
        {
            // Loaded once and kept; the comeback counts from the log are merged under the lock,
            // raising a name's count only, never lowering it.
            if (_timoSoldBefore == null)
            {
                string account = _account?.Name;
                if (string.IsNullOrEmpty(account))
                    return null;
                _timoSoldBefore = MoneyMachineLossLimits.DistinctTrades(TimoPlayLog.LoadTradesToday(account));
                lock (_timoComebacks)
                {
                    foreach (string name in _timoSoldBefore.Select(t => t.Symbol).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        int used = MoneyMachineLossLimits.ComebacksUsed(_timoSoldBefore, name);
                        if (used > 0 && (!_timoComebacks.TryGetValue(name, out int counted) || counted < used))
                            _timoComebacks[name] = used;
                    }
                }
            }
            return MoneyMachineLossLimits.LastExit(_timoSoldBefore, symbol);
        }

        /// <summary>
        /// Names sold out today are watched after - every fall after a sale is measured against the sale
        /// that started it. Off the live book each pass, so it works hands-off.
        /// </summary>
        private void TimoExitWatchPass(string account, List<Position> positions, DateTime now, double? m5, double? m15, double? mDay)
        {
            if (_timoExitWatch == null)
                _timoExitWatch = TimoPlayLog.LoadExitWatch(account);
            bool changed = false;
            List<BrokeragePlusV2.TimoBrokerTrades.Fill> history = TimoBrokerFills();
            Func<string, double> carriedNow = TimoCarriedFor();
            foreach (Position p in positions)
            {
                if (!p.DistanceFromExitPrice.HasValue || !p.LastExitPrice.HasValue || !p.LastExitTime.HasValue)
                    continue;
                DateTime exitTime = BrokeragePlusV2.TimoBrokerTrades.ToLocal(p.LastExitTime.Value, ServerFormats.CurrentTimeZone);
                // Only exits from today are watched.
                if (exitTime.Date != now.Date)
                    continue;
                // A sale that started with the position already on its shoulders is not a sale we made from
                // nothing - every dip under it is not a mistake.
                if (!BrokeragePlusV2.TimoExitWatch.IsSale(history, carriedNow(p.Symbol), p.Symbol, exitTime, (double)p.LastExitPrice.Value))
                    continue;
                changed |= BrokeragePlusV2.TimoExitWatch.Look(_timoExitWatch, p.Symbol, exitTime, (double)p.LastExitPrice.Value,
                    (double)p.DistanceFromExitPrice.Value, now, m5, m15, mDay) != null;
            }
            // Saves are held to one per TimoCancelWaitSeconds and only when something changed.
            if (!changed || (now - _timoExitWatchSaved).TotalSeconds < TimoCancelWaitSeconds)
                return;
            _timoExitWatchSaved = now;
            TimoPlayLog.SaveExitWatch(account, _timoExitWatch.Values);
        }

        /// <summary>
        /// The operator's own trades, read off the live book - every one of them, so a hand-closed trade is still in the
        /// day's book the next morning.
        /// </summary>
        private void TimoJournalPersonTrades()
        {
            if (!BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode))
                return;
            foreach (BrokeragePlusV2.CalrarelTrade trade in TimoAccountTrades())
            {
                // Only closed trades made by hand are journaled; open ones wait until they close.
                if (trade == null || !trade.Person || trade.Open)
                    continue;
                // Symbol, entry second and shares make the key, so each closed hand trade is
                // written once per session.
                string key = trade.Symbol + "|" + trade.EnteredAt.ToString("yyyyMMddHHmmss") + "|" + trade.Shares.ToString();
                lock (_timoPersonJournaled)
                {
                    if (!_timoPersonJournaled.Add(key))
                        continue;
                }
                TimoPlayLog.RecordPersonTrade(_account?.Name, new BrokeragePlusV2.TimoReview.Trade
                {
                    Symbol = trade.Symbol, Short = trade.Short, Shares = trade.Shares, Entry = trade.Entry,
                    Exit = trade.Exit, EnteredAt = trade.EnteredAt, ExitedAt = trade.ExitedAt, Profit = trade.Profit, Why = "your trade"
                });
            }
        }

        /// <summary>
        /// Today's fills for the account, straight off the engine's own execution book.
        /// Empty when there is no engine or book to ask.
        /// </summary>
        private List<BrokeragePlusV2.TimoBrokerTrades.Fill> TimoBrokerFills()
        {
            List<BrokeragePlusV2.TimoBrokerTrades.Fill> fills = new List<BrokeragePlusV2.TimoBrokerTrades.Fill>();
            string account = _account?.Name;
            if (string.IsNullOrEmpty(account))
                return fills;
            DateTime today = DateTime.Today;
            List<TradeExecution> all = BrokeragePlusV2.BrokeragePlusV2Engine.Existing?.ExecutionsList?.ToList() ?? new List<TradeExecution>();
            foreach (TradeExecution execution in all)
            {
                if (execution == null || string.IsNullOrEmpty(execution.Symbol))
                    continue;
                // A fill belongs to the account either by its account object or by the account
                // name as SameAccount matches it.
                if (!string.Equals(execution.Account?.Name, account, StringComparison.OrdinalIgnoreCase)
                    && !BrokeragePlusV2.TimoBrokerTrades.SameAccount(account, execution.AccountName))
                    continue;
                DateTime at = BrokeragePlusV2.TimoBrokerTrades.ToLocal(execution.FillTime, ServerFormats.CurrentTimeZone);
                // Only fills dated today in local time are kept.
                if (at.Date != today)
                    continue;
                fills.Add(new BrokeragePlusV2.TimoBrokerTrades.Fill
                {
                    Symbol = execution.Symbol,
                    IsBuy = execution.IsBuy,
                    Shares = (double)Math.Abs(execution.Shares),
                    Price = execution.Price,
                    At = at
                });
            }
            return fills;
        }

        /// <summary>
        /// What the last Study said - here while the page is up, for the window to show as it lands.
        /// </summary>
        internal BrokeragePlusV2.TimoStudy.Result TimoLastStudy { get; private set; }

        internal bool TimoLive => BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode);

        /// <summary>
        /// Study today - reconstruct every trade, find what was bleeding, and write down what would have been better.
        /// Safe to call as often as you like; proposes, never applies.
        /// </summary>
        internal BrokeragePlusV2.TimoStudy.Result TimoStudyToday(Dictionary<string, double> prices = null)
        {
            // First, so the examples' outcomes are written before the study.
            try { TimoFlushOutcomes(); } catch (Exception e) { e.ToString(); }
            // A price passed in wins; the top list price is asked only for names it lacks.
            BrokeragePlusV2.TimoStudy.Result result = TimoStudyStore.Run(DateTime.Today, _account?.Name, TimoTrades(),
                s => prices != null && prices.TryGetValue(s, out double held) ? (double?)held : GetTopListServiceSymbolLastPrice(s),
                DateTime.Now, TimoLive);
            // No result leaves the last study as it was and writes no journal line.
            if (result == null) return null;
            TimoLastStudy = result;
            _journal.Write(_account, "TIGmo journal: Study of " + result.Day + ": " + result.TradeCount
                + " trades, " + result.Findings.Count + " findings, " + result.Findings.Count(f => f.Change != null)
                + " changes proposed (none applied) - saved to study-" + result.Day + ".json.");
            return result;
        }

        private Dictionary<string, double> TimoPricesNow()
        {
            Dictionary<string, double> prices = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (string symbol in TimoTrades().Select(t => t.Symbol).Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    double? now = GetTopListServiceSymbolLastPrice(symbol);
                    // Missing or non-positive prices are left out, so the study falls back to its
                    // own lookup for them.
                    if (now.HasValue && now.Value > 0)
                        prices[symbol] = now.Value;
                }
            }
            catch (Exception e) { e.ToString(); }
            return prices;
        }

        /// <summary>Tapped a ladder and went no further - no fill came back, so the ladder must not pay for it.</summary>
        private static bool TimoNeverFilled(MoneyMachineSymbolPositionClass p) =>
            p != null && !p.Open && !p.EntryPriceUpdated && decimal.Zero == p.Shares;

        private BrokeragePlusV2.CalrarelTrade TimoTradeOf(MoneyMachineSymbolPositionClass p)
        {
            // Offset between local time and market time, added to the position's times so entry
            // and exit read in local time.
            TimeSpan offset = DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone();
            bool closed = !p.Open && p.ExitTime.HasValue;
            // The counted profit, for an open position too.
            double counted = RecordProfit(p);
            return new BrokeragePlusV2.CalrarelTrade
            {
                Symbol = p.Symbol,
                Short = p.ShortPosition,
                // What actually moved - not what the ladder asked for.
                Shares = (double)(p.EntryShares > 0 ? p.EntryShares : Math.Abs(p.Shares)),
                Entry = p.EntryPrice,
                Exit = closed ? p.ExitPrice : (double?)null,
                EnteredAt = p.EntryTime + offset,
                ExitedAt = closed ? p.ExitTime + offset : null,
                Profit = counted,
                Strategy = p.StrategyName,
                // How it ended.
                Why = !closed ? (string)null
                    : p.ManualExit ? "you closed it"
                    : p.TimoOpportunityExit && BrokeragePlusV2.TimoPullback.Lane.Thirds == p.TimoLane ? "thirds - 90 minutes up"
                    : p.TimoOpportunityExit ? "let go - no new high"
                    : p.TimeDecayExit ? "time decay"
                    : p.TrailingStopActivated ? "trailing stop"
                    : counted < 0 ? "stop" : "out with a profit",
                // The span of the trade, from the candles, long or short either way.
                MaxUpPercent = MovePercent(p.EntryPrice, p.TimoMark?.BestPrice, p.ShortPosition),
                MaxDownPercent = MovePercent(p.EntryPrice, p.TimoMark?.WorstPrice, p.ShortPosition),
                // Whether it was taken back on the other side.
                Reversed = TimoWasReversed(p),
                TopCall = p.TimoTopCall
            };
        }

        /// <summary>how far the price went from the price paid, as a percentage of that price.</summary>
        private static double? MovePercent(double entry, double? price, bool isShort) =>
            entry > 0 && price.HasValue && price.Value > 0 ? (isShort ? entry - price.Value : price.Value - entry) / entry * 100 : (double?)null;

        /// <summary>May an order be put out? The full-auto switch, or a live broker chosen by hand.</summary>
        private bool TimoMayDrive =>
            BrokeragePlusV2.TimoFullAuto.MayDrive(_moneyMachineSettings)
            || (TimoLiveByChoice && BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode));
    }
}
