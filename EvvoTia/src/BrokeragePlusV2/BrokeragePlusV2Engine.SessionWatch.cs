/*
 * Runs the engine's timed background work on the dispatcher thread: a 10-second halt scan that
 * cancels market orders, a 1-minute session clock, and a 5-second reconnect loop for simulated
 * brokers. The session clock spots a new trading day when the premarket start changes, then clears
 * the day's positions, orders and caches and reconnects the brokers. On other ticks it restores
 * saved minute bars and writes two CSV files per session date into a local folder: the closing
 * Today Profit snapshot and the per-minute profit bars. SessionTodayProfitAt reads those files
 * back, cached per date, to give a Today Profit after the post-market end. The rest routes
 * messages to the journal and the on-screen list, stubs host members, and installs or removes the
 * chart's paired-trade hooks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using CyleNia;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProGUI.FirstRunV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        // Every 10 seconds: working market orders on a halted symbol that
        // would open or add to a position are cancelled, so they can't fill
        // at the reopen at any price.
        private void StartHaltWatch()
        {
            // Ticks are raised on the thread of _dispatcher at Background priority. The scan runs
            // every 10 seconds whether or not any order is working.
            _haltTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromSeconds(10),
            };
            _haltTimer.Tick += (s, e) =>
            {
                // Any exception ends only this tick; the timer is never stopped here, so the next
                // tick tries the whole scan again.
                try
                {
                    // The open orders are read once per tick and used both to build the watch list
                    // and for the cancel pass.
                    List<TradeOrder> orders = OpenOrders(null);
                    // HaltWatch is given every symbol with a non-zero position plus the symbol of
                    // every open order, taken from the attached instrument when there is one.
                    // _positions is copied with ToList before it is filtered.
                    HaltWatch.Watch(_positions.ToList().Where(p => null != p
                        && decimal.Zero != p.Shares)
                        .Select(p => p.Symbol)
                        .Concat(orders.Select(order => order.Instrument is null ? order.Symbol : order.Instrument.Symbol)));
                    foreach (TradeOrder order in orders)
                    {
                        // Null entries and every non-market order are skipped; limit and other
                        // order types stay working through a halt.
                        if (order is null
                            || TradeType.Market != order.TradeType)
                            continue;
                        string symbol = order.Instrument is null ? order.Symbol : order.Instrument.Symbol;
                        if (HaltWatch.Halted(symbol) is true)
                        {
                            // The position is matched on both symbol and account, so the same
                            // symbol held in another account does not count. No match is treated
                            // as 0 shares.
                            Position position = _positions.ToList()
                                .FirstOrDefault(x => null != x
                                    && x.Symbol == symbol
                                    && x.Account == order.Account);
                            decimal shares = null == position ? 0 : position.Shares;
                            // Cancels when flat, or when the order's side matches the position's
                            // side (order.Buy == (shares > 0)). Long 100 with a sell order: false
                            // == true, so it is kept because it reduces the position. Short -50
                            // with a buy: true == false, also kept. Long 100 with a buy, or any
                            // order while flat: cancelled.
                            if (0 == shares
                                || order.Buy == shares > 0)
                            {
                                // Add returns false for an order already in the set. This sends
                                // the cancel and the message only once per order, even while the
                                // order stays in OpenOrders on later ticks. The set is accessed
                                // under a lock on itself.
                                lock (_haltCancelled)
                                    if (!_haltCancelled.Add(order))
                                        continue;
                                // The cancel is tagged with TradeOrderSource.Halt so it can be
                                // told apart from user cancels.
                                SendCancel(order, TradeOrderSource.Halt);
                                // Shares use the "N0" format in the current culture, so 1500 shows
                                // as "1,500" in an English culture.
                                AddMessage($"HALTED: {symbol} - your working market "
                                    + $"{(order.Buy ? "buy" : "sell")} of {order.Shares.ToString("N0")} was cancelled "
                                    + $"so it can't fill at the reopen at any price. Send it again after it "
                                    + $"reopens if you still want it.");
                            }
                        }
                    }
                }
                catch (Exception ce) { ce.ToString(); }
            };
            _haltTimer.Start();
        }

        // Daily session rollover lives below StartSessionWatch.
        private void StartSessionWatch()
        {
            // The halt scanner must run whether or not the panel is shown.
            if (null == _haltTimer)
                StartHaltWatch();
            // Stores the current session's premarket start before the timer starts. The first tick
            // then compares against today and does not roll over.
            _sessionPremarketStart = TradingSession.Current(ServerFormats.Now).PremarketStart;
            _sessionTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromMinutes(1),
            };
            _sessionTimer.Tick += (s, e) =>
            {
                // ServerFormats.Now is read once per tick, so every check below uses the same
                // instant.
                DateTime now = ServerFormats.Now;
                TradingSession.Session session = TradingSession.Current(now);
                // Returns straight after the rollover. Bar restore, snapshot and bar saving for
                // the new day start on the next tick, after the caches are empty.
                if (session.PremarketStart != _sessionPremarketStart)
                {
                    // A new trading day (weekends and holidays fall out of
                    // the session lines by themselves).
                    _sessionPremarketStart = session.PremarketStart;
                    RollOverToNewSession();
                    return;
                }
                // Positions that arrived since the last tick get the
                // minute bars saved earlier in this session.
                foreach (Position position in _positions.ToList())
                    if (!_barsRestored.Contains(position))
                        RestoreSavedBars(position);
                // The snapshot file is rewritten every minute until the cutoff, so it holds the
                // last value seen. With MarkToClose and a close at 16:00, a tick at 16:01 skips
                // the write. Without MarkToClose, writing continues until PostEnd.
                if (now < session.PostEnd
                    && !(MarkToClose && now >= session.Close))
                {
                    // Today Profit is the day's *final* number a few
                    // seconds after the close. A close being held for
                    // the snapshot stops updating at the close, so the
                    // snapshot is always the exit price and never a
                    // mid-way read.
                    SaveClosingSnapshot(session);
                }

                // 1-minute bars from premarket open to postmarket close,
                // saved so per-minute Today Profit can be rebuilt after
                // this machine restarts.
                if (now <= session.PostEnd.AddMinutes(1))
                    SaveSessionBars(session);
                // Runs on every tick that does not roll over, whatever the time of day.
                RequestSessionClosePrices(session, now);
            };
            _sessionTimer.Start();
        }

        /// <summary>
        /// Keeps the simulated trading broker connected, retrying on the
        /// schedule SimAlwaysOn sets.
        /// </summary>
        private void StartSimWatch()
        {
            // The check runs every 5 seconds, but actual attempts are paced by
            // SimAlwaysOn.RetryDue.
            _simTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromSeconds(5),
            };
            _simTimer.Tick += (s, e) =>
            {
                // No reconnect is started while the engine is shutting down.
                if (_shuttingDown)
                    return;
                // Only sim brokers that are neither connected nor already connecting are
                // candidates, so a connect in progress is not started twice.
                List<IBroker> sim = _brokerInterfaces.Values.Where(b => SimAlwaysOn.IsSim(b.InternalCode())
                    && !b.IsConnected() && !IsConnecting(b)).ToList();
                // When nothing is down, the attempt count resets and the clock is stamped. The
                // back-off after a later drop therefore starts from zero attempts, timed from the
                // last healthy tick.
                if (sim.Count == 0)
                {
                    _simFailedAttempts = 0;
                    _simLastAttempt = DateTime.UtcNow;
                    return;
                }
                // RetryDue decides from the number of failed attempts and the seconds since the
                // last attempt.
                if (!SimAlwaysOn.RetryDue(_simFailedAttempts, (DateTime.UtcNow - _simLastAttempt).TotalSeconds))
                    return;
                // One attempt is counted per round, however many sim brokers are down.
                _simFailedAttempts++;
                _simLastAttempt = DateTime.UtcNow;
                AddMessage("SIM is down - reconnecting (attempt " + _simFailedAttempts + ").");
                foreach (IBroker broker in sim)
                {
                    try
                    {
                        // Each broker's connect is tried on its own, so one throwing does not stop
                        // the rest.
                        BeginConnect(broker);
                    }
                    catch (Exception ce) { ce.ToString(); }
                }
            };
            _simTimer.Start();
        }

        // New trading day: drop the previous day's positions, orders,
        // executions and session caches, then reconnect the brokers so
        // everything is loaded again.
        private void RollOverToNewSession()
        {
            // Snapshot the connected brokers BEFORE any reset - the dump that
            // reloads everything arrives over these same connections.
            List<IBroker> reconnect = _brokerInterfaces.Values
                .Where(b => b.IsConnected()).ToList();
            // The list of connected brokers was taken before any disconnect, so the same brokers
            // are reconnected later.
            AddMessage("New trading day - reloading positions, orders and executions.");
            // Non-sim brokers with a non-empty code are marked as rolling over under
            // _connectingLock. The reconnect timer clears the mark after reconnecting.
            lock (_connectingLock)
                foreach (IBroker b in reconnect)
                {
                    string code = b.InternalCode();
                    if (!string.IsNullOrEmpty(code) && !SimAlwaysOn.IsSim(code))
                        _rollingOver.Add(code);
                }
            foreach (IBroker broker in reconnect)
            {
                // A broker that throws on disconnect is still reconnected later and does not stop
                // the other disconnects.
                try { broker.Disconnect(); }
                catch (Exception ce) { ce.ToString(); }
            }
            // ReadPortfolio adds, never removes, so tomorrow's
            // reconnect would add to stale yesterday rows.
            _positions.Clear();
            // Executions are cleared along with positions so today's averages and commissions
            // start empty.
            _executions.Clear();
            // Old fills would make the first window after the
            // rollover replay the previous day as "new" news.
            _liveFills.NewDay();
            // Yesterday's working orders are dropped; the reconnect loads the current ones again.
            _orders.Clear();
            // Session-scoped caches - a stale instrument or the
            // "requested" marker would blank or duplicate the
            // new day's rows.
            _positionsByInstrument.Clear();
            _startedMarketFeed.Clear();
            _latestQuotes.Clear();
            // The three yesterday-close structures are cleared together under one lock, so a
            // request cannot see one cleared and another not.
            lock (_yesterdayCloseLock)
            {
                _requestedYesterdayClose.Clear();
                _yesterdayCloseRequestQueue.Clear();
                _yesterdayCloseResolved.Clear();
            }
            // New CyleNia session date - yesterday's
            // momentum/full-move baselines no longer apply.
            lock (_profitBackfillLock)
            {
                // Profit backfill requests and queue are cleared under their own lock.
                _requestedProfitBackfill.Clear();
                _profitBackfillQueue.Clear();
            }
            // Cached after-hours Today Profit values keyed by position are dropped so
            // SessionTodayProfitAt recomputes them for the new session.
            _todayProfitCache.Clear();
            // The brokers come back empty twice a day while the
            // session lines roll over - the worker must not wipe
            // its memory of the session it has traded through.
            StrategyRunner?.ResetForNewDay();
            // Yesterday's CSV restore is per trading day, not per
            // launch: the next day's live bars must not be mixed
            // with yesterday's timeline.
            _barsRestored.Clear();
            // Resets the boundary between restored and live bars. SaveSessionBars writes only bars
            // from the minute after this instant; RestoreSavedBars restores only bars before it.
            _liveBarsSince = ServerFormats.Now;

            // A one-shot 5-second delay between the disconnects and the reconnects.
            DispatcherTimer reconnectTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromSeconds(5),
            };
            reconnectTimer.Tick += (s, e) =>
            {
                // Stopping first makes the timer fire once.
                reconnectTimer.Stop();
                foreach (IBroker broker in reconnect)
                {
                    // Each reconnect is tried on its own so one failure does not skip the rest.
                    try { ReconnectUnattended(broker); }
                    catch (Exception ce) { ce.ToString(); }
                }
                // The new day's positions are loaded - from here on a
                // dump is news again
                lock (_connectingLock)
                    _rollingOver.Clear();
            };
            reconnectTimer.Start();
        }

        /// <summary>
        /// Both the snapshot files and the bar files live in this local folder.
        /// </summary>
        private static string SessionDir
            => CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.LocalFolder("BPlusV2");

        /// <summary>
        /// Example: broker code X, account A1, symbol MSFT gives "X|A1|MSFT". A null broker or
        /// account leaves that segment empty, as in "|A1|MSFT".
        /// </summary>
        private static string SnapshotKey(Position p)
        {
            // The same identity key the other session files use: account and
            // symbol alone collide across brokers
            return $"{p.Broker?.InternalCode()}|{p.Account?.Name}|{p.Symbol}";
        }

        private static string SnapshotFile(DateTime sessionDate)
        {
            // One file per session date, named with the date as yyyyMMdd.
            return Path.Combine(SessionDir, $"session-{sessionDate:yyyyMMdd}.csv");
        }

        // One snapshot per trading day: every position's *final* Today
        // Profit for the day. Keys are broker|account|symbol so sessions on
        // other brokers (and a shared account name) never collide.
        private void SaveClosingSnapshot(TradingSession.Session session)
        {
            try
            {
                // Creates the folder on first use; this does nothing if it already exists.
                Directory.CreateDirectory(SessionDir);
                CultureInfo inv = CultureInfo.InvariantCulture;
                // Commas in the key become spaces because SnapshotValue splits each row on its
                // last comma. The value is written in invariant culture to match the invariant
                // parse.
                List<string> rows = _positions.ToList()
                    .Select(p => $"{SnapshotKey(p).Replace(",", " ")},{p.TodayProfit.ToString(inv)}")
                    .ToList();
                // The whole file is replaced on each call, keyed by the session's open date, so
                // the last call before the cutoff wins.
                File.WriteAllLines(SnapshotFile(session.Open.Date), rows);
                // Keep a week of snapshots.
                foreach (string file in Directory.GetFiles(SessionDir, "session-*.csv"))
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-7))
                        File.Delete(file);
            }
            catch (Exception ce) { ce.ToString(); }
        }

        // The saved closing Today Profit of a position for a trading day,
        // or null. The day's file is read once and kept.
        private static decimal? SnapshotValue(Position p, DateTime sessionDate)
        {
            // The parsed file is held in static fields per session date. Asking for another date
            // reloads; later rewrites of the file for the same date are not read again.
            if (_snapshotSessionDate != sessionDate)
            {
                _snapshotSessionDate = sessionDate;
                _snapshot = new Dictionary<string, decimal>();
                try
                {
                    string file = SnapshotFile(sessionDate);
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            // Splitting on the last comma leaves the rest of the line as the key.
                            // comma > 0 rejects lines with an empty key.
                            int comma = line.LastIndexOf(',');
                            // Lines whose value does not parse are skipped. A repeated key keeps
                            // the value of its last line.
                            if (comma > 0 && decimal.TryParse(line.Substring(comma + 1), NumberStyles.Number,
                                    CultureInfo.InvariantCulture, out decimal value))
                                _snapshot[line.Substring(0, comma)] = value;
                        }
                    }
                }
                catch (Exception ce) { ce.ToString(); }
            }
            // The key is transformed the same way as when it was written, so the lookup matches.
            if (!_snapshot.TryGetValue(SnapshotKey(p).Replace(",", " "), out decimal saved))
                return null;
            return saved;
        }

        private static string BarsFile(DateTime sessionDate)
        {
            return Path.Combine(SessionDir, $"bars-{sessionDate:yyyyMMdd}.csv");
        }

        /// <summary>
        /// Drops seconds and fractions, so 09:31:45.6 becomes 09:31:00. The result's Kind is
        /// Unspecified.
        /// </summary>
        private static DateTime Minute(DateTime t)
        {
            return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);
        }

        /// <summary>
        /// Returns the cached dictionary for the date. This same object is changed and written back
        /// by SaveSessionBars, so saved rows from before this launch are kept.
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> SavedBars(DateTime sessionDate)
        {
            if (null != _savedBars && _savedBarsSessionDate == sessionDate)
                return _savedBars;
            _savedBarsSessionDate = sessionDate;
            // A preload for this date is used if one exists; otherwise, or on a preload fault, the
            // file is read here on the calling thread.
            _savedBars = TakeSavedBarsPreload(sessionDate) ?? ReadSavedBars(BarsFile(sessionDate));
            return _savedBars;
        }

        // Reads today's saved bars in the background so the first restore
        // doesn't wait on the file.
        private void StartSavedBarsPreload()
        {
            try
            {
                DateTime sessionDate = TradingSession.Current(ServerFormats.Now).Open.Date;
                string file = BarsFile(sessionDate);
                _savedBarsPreloadDate = sessionDate;
                // The read runs on the thread pool. The date is stored so that a later request for
                // a different day ignores this result.
                _savedBarsPreload = Task.Run(() => ReadSavedBars(file));
            }
            catch (Exception ce) { ce.ToString(); }
        }

        private Dictionary<string, SortedDictionary<DateTime, double>> TakeSavedBarsPreload(DateTime sessionDate)
        {
            // Interlocked.Exchange takes the task and clears the field in one step, so a preload
            // is used at most once.
            Task<Dictionary<string, SortedDictionary<DateTime, double>>> preload =
                Interlocked.Exchange(ref _savedBarsPreload, null);
            if (null == preload || _savedBarsPreloadDate != sessionDate)
                return null;
            try
            {
                // Result blocks until the background read finishes. A faulted task returns null so
                // the caller falls back to a direct read.
                return preload.Result;
            }
            catch (Exception ce)
            {
                ce.ToString();
                return null;
            }
        }

        // Rows are key,yyyyMMddHHmm,value.
        internal static Dictionary<string, SortedDictionary<DateTime, double>> ReadSavedBars(string file)
        {
            // A missing or unreadable file gives an empty dictionary, never null.
            Dictionary<string, SortedDictionary<DateTime, double>> result =
                new Dictionary<string, SortedDictionary<DateTime, double>>();
            try
            {
                if (File.Exists(file))
                {
                    CultureInfo inv = CultureInfo.InvariantCulture;
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] fields = line.Split(',');
                        // Rows without exactly three fields, or with a bad time or value, are
                        // skipped; this is why keys are written with commas replaced. For a
                        // repeated key and minute, the later row wins.
                        if (fields.Length == 3
                            && DateTime.TryParseExact(fields[1], "yyyyMMddHHmm", inv, DateTimeStyles.None, out DateTime time)
                            && double.TryParse(fields[2], NumberStyles.Float, inv, out double value))
                        {
                            if (!result.TryGetValue(fields[0], out SortedDictionary<DateTime, double> bars))
                                result[fields[0]] = bars = new SortedDictionary<DateTime, double>();
                            bars[time] = value;
                        }
                    }
                }
            }
            catch (Exception ce) { ce.ToString(); }
            return result;
        }

        /// <summary>
        /// Merges this launch's live bars into the dictionary loaded from the file, then rewrites
        /// the whole file.
        /// </summary>
        private void SaveSessionBars(TradingSession.Session session)
        {
            try
            {
                Dictionary<string, SortedDictionary<DateTime, double>> saved = SavedBars(session.Open.Date);
                // Only the bars recorded live since this launch or rollover.
                DateTime since = Minute(_liveBarsSince).AddMinutes(1);
                foreach (Position position in _positions.ToList())
                {
                    List<Bar> bars;
                    // The bars are copied under the same lock that RestoreSavedBars and
                    // SessionTodayProfitAt take on ProfitBars.
                    lock (position.ProfitBars)
                        bars = position.ProfitBars.ToList();
                    string key = SnapshotKey(position).Replace(",", " ");
                    foreach (Bar bar in bars)
                    {
                        // A bar must also fall between premarket start and post end, so bars from
                        // outside the session are not stored.
                        if (bar.Date >= since
                            && bar.Date >= session.PremarketStart
                            && bar.Date <= session.PostEnd)
                        {
                            if (!saved.TryGetValue(key, out SortedDictionary<DateTime, double> minutes))
                                saved[key] = minutes = new SortedDictionary<DateTime, double>();
                            // Only each bar's close is kept, one value per minute.
                            minutes[Minute(bar.Date)] = bar.Close;
                        }
                    }
                }
                Directory.CreateDirectory(SessionDir);
                CultureInfo inv = CultureInfo.InvariantCulture;
                // The "R" format round-trips the double, so ReadSavedBars gets back the exact
                // value.
                File.WriteAllLines(BarsFile(session.Open.Date), saved.SelectMany(position =>
                    position.Value.Select(minute => position.Key + ","
                        + minute.Key.ToString("yyyyMMddHHmm", inv) + ","
                        + minute.Value.ToString("R", inv))));
                // Keep a week of bars.
                foreach (string file in Directory.GetFiles(SessionDir, "bars-*.csv"))
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-7))
                        File.Delete(file);
            }
            catch (Exception ce) { ce.ToString(); }
        }

        // Puts the saved bars from before this launch back into the
        // position's profit timeline; live bars win where both exist.
        private void RestoreSavedBars(Position position)
        {
            // Uses the current session's date, not the date of the position's bars.
            TradingSession.Session session = TradingSession.Current(ServerFormats.Now);
            if (!SavedBars(session.Open.Date).TryGetValue(SnapshotKey(position).Replace(",", " "),
                    out SortedDictionary<DateTime, double> saved))
                return;
            // A position whose key has no saved data is not marked, so the session tick tries it
            // again each minute.
            _barsRestored.Add(position);
            // Only minutes before since are restored; later minutes come from live recording. With
            // since = 10:08, a saved 10:07 point is restored and 10:08 is skipped.
            DateTime since = Minute(_liveBarsSince).AddMinutes(1);
            lock (position.ProfitBars)
            {
                Dictionary<DateTime, Bar> byMinute = new Dictionary<DateTime, Bar>();
                foreach (Bar bar in position.ProfitBars)
                    byMinute[Minute(bar.Date)] = bar;
                bool added = false;
                foreach (KeyValuePair<DateTime, double> point in saved)
                {
                    if (point.Key >= since)
                        continue;
                    // For a minute before since that already has a bar, that bar is set flat to
                    // the saved value.
                    if (byMinute.TryGetValue(point.Key, out Bar existing))
                    {
                        existing.Open = existing.High = existing.Low = existing.Close = point.Value;
                    }
                    else
                    {
                        // A missing minute is added with all four prices equal to the saved value
                        // and the last argument 0.
                        position.ProfitBars.Add(new Bar(point.Key, point.Value, point.Value, point.Value, point.Value, 0));
                        added = true;
                    }
                }
                // Restored points are appended at the end, so the list is sorted by date only when
                // something was added.
                if (added)
                    position.ProfitBars.Sort((a, b) => a.Date.CompareTo(b.Date));
            }
        }

        // Today Profit from prices: against the exit price when one is
        // given, otherwise the last trade (or yesterday's close).
        private static decimal? PriceBasedTodayProfit(Position p, decimal? exitPrice = null)
        {
            Instrument instrument = p.Instrument;
            // Without an instrument or a positive yesterday close there is no baseline, so the
            // result is null.
            if (null == instrument || instrument.YesterdayClose <= decimal.Zero)
                return null;
            // With an exit price, shares held and no executions: (exit - yesterday close) ×
            // shares. For 100 shares, a close of 50 and an exit of 52, that gives 200.
            if (exitPrice.HasValue && p.Shares != decimal.Zero && p.Executions.Count == 0)
                return (exitPrice.Value - instrument.YesterdayClose) * p.Shares;
            // With a positive average for today: (price - average) × shares - commissions. The
            // price is the exit price, else a positive sane last, else yesterday's close. Average
            // 10, last 11, 200 shares and commissions of 2 give 198.
            decimal average = (decimal)p.GetTodayAveragePrice();
            if (average > decimal.Zero)
            {
                decimal last = SaneLast(instrument);
                decimal price = exitPrice ?? (last > decimal.Zero ? last : instrument.YesterdayClose);
                return (price - average) * p.Shares - (decimal)p.GetCommissions();
            }
            // When flat, net shares traded today are valued at yesterday's close, then today's net
            // money and commissions are subtracted.
            if (p.Shares == decimal.Zero)
            {
                decimal netShares = p.GetNetSharesTradedToday();
                return (netShares != decimal.Zero ? instrument.YesterdayClose * netShares : decimal.Zero)
                       - (decimal)p.GetNetMoneyTradedToday() - (decimal)p.GetCommissions();
            }
            // Shares held with no usable average and no exit price: null.
            return null;
        }

        internal static bool TodayProfitReady(Position p)
        {
            // A null position counts as ready.
            return p == null || !p.PreviousDayBaselineMissing;
        }

        internal Func<Position, bool> ProfitBarGate => _profitBarGate;

        private bool RecordsProfitBar(Position position)
        {
            DateTime now = ServerFormats.Now;
            TradingSession.Session session = TradingSession.Current(now);
            // The decision rests on ProfitBarWindow with the current session's bounds and the
            // premarket start stored by the session clock.
            return ProfitBarWindow.Records(now, session.PostEnd, session.PremarketStart,
                _sessionPremarketStart);
        }

        internal static double? SymbolColumnValue(string symbol, string column)
        {
            // Null when the current robot is not this engine type or has no symbol columns.
            return (RobotUtils.Current as BrokeragePlusV2Engine)?.SymbolColumns?.Get(symbol, column);
        }

        internal static decimal SessionTodayProfit(Position position)
            => SessionTodayProfitAt(position, ServerFormats.Now);

        // The clock is a parameter so the session boundaries can be tested.
        internal static decimal SessionTodayProfitAt(Position position, DateTime now)
        {
            // A null position yields 0, not null.
            if (position == null)
                return 0;
            TradingSession.Session session = TradingSession.Current(now);
            // With MarkToClose after the close, profit is valued at the session close price. If
            // that price or the profit cannot be found, the code falls through to the checks
            // below.
            if (MarkToClose && now >= session.Close)
            {
                decimal? closePrice = SessionClosePrice(position.Symbol);
                decimal? closingProfit = closePrice.HasValue
                    ? PriceBasedTodayProfit(position, closePrice.Value)
                    : null;
                if (closingProfit.HasValue)
                    return closingProfit.Value;
            }
            // Before post end, the position's live value is returned.
            if (now < session.PostEnd)
                return position.TodayProfit;
            // After post end, a flat position uses profit from its fills when that is available.
            if (0 == position.Shares && position.TryTodayProfitFromFills(out decimal tradedProfit))
                return tradedProfit;
            // Results are cached per position and minute, so the snapshot file and price math run
            // at most once a minute for each position.
            DateTime minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            if (_todayProfitCache.TryGetValue(position, out (DateTime, decimal) cached)
                && cached.Item1 == minute)
                return cached.Item2;
            // The saved closing snapshot wins over the price-based value.
            decimal? snapshot = SnapshotValue(position, session.Open.Date);
            decimal? baseline = snapshot ?? PriceBasedTodayProfit(position);
            if (baseline.HasValue)
            {
                _todayProfitCache[position] = (minute, baseline.Value);
                return baseline.Value;
            }
            // Last resort: the session's latest profit bar.
            Bar latest = null;
            List<Bar> bars;
            // The bars are copied under their lock before scanning.
            lock (position.ProfitBars)
                bars = position.ProfitBars.ToList();
            // The latest bar inside the session window is taken; for equal times the later one in
            // the list wins because of >=.
            foreach (Bar bar in bars)
                if (bar.Date >= session.PremarketStart && bar.Date <= session.PostEnd
                    && (null == latest || bar.Date >= latest.Date))
                    latest = bar;
            // With no bar in the window, this falls back to the live TodayProfit, and that
            // fallback is cached too.
            decimal value = null != latest ? (decimal)latest.Close : position.TodayProfit;
            _todayProfitCache[position] = (minute, value);
            return value;
        }

        internal void ConnectSimulatedTrading()
        {
            // Every broker with this code that is not connected gets a connect started; connected
            // ones are left alone.
            foreach (IBroker broker in _brokerInterfaces.Values.ToList())
                if (broker.InternalCode() == "PAP" && !broker.IsConnected())
                    BeginConnect(broker);
        }

        public bool SimulatedTradingConnected
            => _brokerInterfaces.Values.Any(broker => broker.InternalCode() == "PAP" && broker.IsConnected());

        /// <summary>
        /// Null when no broker with this code is connected.
        /// </summary>
        public IBroker GetSimulatedTrading
            => _brokerInterfaces.Values.FirstOrDefault(broker => broker.InternalCode() == "PAP" && broker.IsConnected());

        private void AddMessage(string text)
        {
            try
            {
                // The journal gets the text before scrubbing; a logging failure does not stop the
                // on-screen message.
                _journalLogger.Value.Log("BPlusV2", text);
            }
            catch (Exception ce) { ce.ToString(); }
            string shown = Privacy.Scrub(text);
            // Only the scrubbed text is shown. It is inserted at index 0 so the newest message
            // comes first, and the insert is marshalled to the UI thread when needed.
            BeginInvokeIfRequired(() => _messages.Insert(0, new RobotMessage(shown)));
        }

        internal void Note(string text)
        {
            AddMessage(text);
        }

        public IConnectionMaster ConnectionMaster { get; }

        /// <summary>
        /// Empty string when there is no connection master, login manager or username.
        /// </summary>
        public string Username => ConnectionMaster?.LoginManager?.Username ?? "";

        public string AppNameInternal => "Robot";

        /// <summary>
        /// These host members report no dock panel, titles or layout, and the menu, toolbar and
        /// monitor hooks add nothing and return null.
        /// </summary>
        public bool DockPanelMode => false;

        public string MainDockPanelName => "";

        public string MainDockPanelTitle => "";

        public LayoutManager LayoutManager => null;

        public ToolStripMenuItem AddToToolsMenu(string name, Action callback)
        {
            return null;
        }

        public ToolStripMenuItem AddToRealToolsMenu(string name, Action callback)
        {
            return null;
        }

        public ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback)
        {
            return null;
        }

        public void AddMonitorControl(System.Windows.Forms.Control control)
        {
        }

        // Lets the chart place, watch, cancel and reprice paired trades
        // through this engine.
        private void StartRsTradeBridge()
        {
            // Installs this engine's methods as static hooks on ChartV2Environment, replacing any
            // hooks already there.
            ChartV2Environment.RsDefaultsSource = RsDefaultsFor;
            ChartV2Environment.RsPlace = RsPlacePair;
            ChartV2Environment.RsStatus = RsStatusOf;
            ChartV2Environment.RsCancel = RsCancelPair;
            ChartV2Environment.RsReprice = RsRepricePair;
        }

        // Only clears the hooks this engine installed.
        private void StopRsTradeBridge()
        {
            // Delegate equality compares target and method, so a hook is cleared only if it still
            // points at this instance's method. Hooks set by another instance or other code stay
            // in place.
            if (ChartV2Environment.RsDefaultsSource == new Func<string, RsTradeDefaults>(RsDefaultsFor))
                ChartV2Environment.RsDefaultsSource = null;
            if (ChartV2Environment.RsPlace == new Func<RsTradePlan, string, string>(RsPlacePair))
                ChartV2Environment.RsPlace = null;
            if (ChartV2Environment.RsStatus == new Func<string, RsPairStatus>(RsStatusOf))
                ChartV2Environment.RsStatus = null;
            if (ChartV2Environment.RsCancel == new Action<string>(RsCancelPair))
                ChartV2Environment.RsCancel = null;
            if (ChartV2Environment.RsReprice == new Func<string, RsTradePlan, string>(RsRepricePair))
                ChartV2Environment.RsReprice = null;
        }
    }
}
