/*
 * Tracks exits in flight per position and handles several server requests: a queued daily batch
 * for each instrument's previous close that then queues a one-minute profit backfill, plus one-off
 * loads of strategy filters, alert configs from a cloud layout, and chart candles. It also finds
 * and sweeps accounts, positions, orders and executions. The exit lock is a map from position to
 * the last sent order, guarded by _exitLockGate. MarkExitPending fills it, ExitPending reads it
 * and expires stale entries, and ClearExitPending, ForgetBroker and ForgetAccount empty it. Each
 * queued request drains in one batch at a time, and its 'done' answer clears the in-progress flag
 * and drains again, so instrument changes are made through InvokeIfRequired from server callbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CyleNia.ServerConnection;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using LumenWorks.Framework.IO.Csv;
using CyleNia.XML;
using System.Xml;
using System.Windows.Forms;
using CyleNia.TIProData;
using System.IO;
using static CyleNia.TIProGUI.GuiEnvironment;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.Extensions;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        /// <summary>
        /// True while an exit (stop/target/close) is pending for this position: sent or triaged but not yet filled.
        /// Keeps target/safety-stop arming from firing a second time while the first exit is still being worked.
        /// </summary>
        private bool ExitPending(Position position)
        {
            // With no record for the position there is nothing to age or expire, so the answer is
            // simply false.
            if (PendingFor(position) is not { } pending)
                return false;
            // Age runs from the Sent time stamped in MarkExitPending. Inside the grace window the
            // && short-circuits, so workingRightNow is false without scanning the orders; only
            // after ExitPendingGrace is the order snapshot checked, and ExitLock.StillPending then
            // decides from the age and that flag.
            TimeSpan age = ServerFormats.Now - pending.Sent;
            bool workingRightNow = age >= ExitPendingGrace && ExitLock.AnyWorking(_orders.ToList(), pending);
            // When StillPending says no, the record is removed here as a side effect of reading
            // it. The log line gives the grace period in whole seconds plus the source and send
            // time, so a caller asking whether an exit is pending can both get false and see the
            // flag dropped.
            if (ExitLock.StillPending(age, ExitPendingGrace, workingRightNow))
                return true;
            // Clear ourselves rather than leak the flag if the Filled/Canceled/Rejected callback never lands.
            ClearExitPending(position, $"expired after {(int)ExitPendingGrace.TotalSeconds} s with no working order (sent {pending.Source} at {pending.Sent:HH:mm:ss}, never answered)");
            return false;
        }

        /// <summary>
        /// Record an exit as in flight. This is what arms <see cref="ExitPending"/>.
        /// Called after the order goes out, with the same source the order is tagged with.
        /// </summary>
        private void MarkExitPending(Position position, TradeOrderSource source, bool isBuy, decimal shares)
        {
            // A null position is ignored, so nothing is recorded and ExitPending keeps answering
            // false for it.
            if (position is null)
                return;
            // ClosesThePosition is fixed at send time from the share count then. Short -100 with a
            // BUY gives true == true, a close; long 100 with a SELL gives false == false, also a
            // close; long 100 with a BUY gives true == false, an entry; a flat position is never a
            // close.
            var sent = new ExitLock.SentOrder
            {
                Symbol = position.Symbol,
                Account = position.Account,
                IsBuy = isBuy,
                Shares = shares,
                Source = source,
                Sent = ServerFormats.Now,
                // A BUY closes a short, a SELL closes a long - anything else is an entry.
                ClosesThePosition = position.Shares != 0 && isBuy == position.Shares < 0
            };
            // One record per position: a later mark overwrites the earlier one, so the record
            // always describes the most recent order sent. Every read, write and removal of this
            // map takes _exitLockGate.
            lock (_exitLockGate)
                _actionPendingPositions[position] = sent;
        }

        /// <summary>
        /// Drop the exit-pending flag for just this position. Quiet if there wasn't one, so the many
        /// callers that sweep blindly (close, end-of-day, forget) don't spam the log for no-ops.
        /// </summary>
        private void ClearExitPending(Position position, string why)
        {
            if (position is null)
                return;
            bool was;
            // Remove's result tells whether there was anything to clear; the log line is written
            // only after the gate is released.
            lock (_exitLockGate)
                was = _actionPendingPositions.Remove(position);
            if (!was)
                return;
            AddMessage($"{position.Symbol} exit pending cleared: {why}");
        }

        /// <summary>
        /// Tell the trader their action was blocked AND why. Returns the headline to show.
        /// </summary>
        private string SayExitAlreadyPending(Position position)
        {
            // With no pending record the headline is built from a null record and not-working, and
            // nothing is logged; position may itself be null here, hence the null-conditional
            // symbol.
            if (!(PendingFor(position) is { } pending))
                return ExitLock.AlreadyPendingHeadline(position?.Symbol, null, false);
            // Working status is checked against an order snapshot with no grace period, unlike
            // ExitPending. The log says 'exit' when the pending order closes the position and
            // 'order' when it was an entry.
            bool working = ExitLock.AnyWorking(_orders.ToList(), pending);
            AddMessage($"Not sending: {position.Symbol} already has an {(pending.ClosesThePosition ? "exit" : "order")} " +
                       $"pending since {pending.Sent:HH:mm:ss} (sent {pending.Source}" +
                       (working ? ", working at the broker)" : ", no answer yet)"));
            return ExitLock.AlreadyPendingHeadline(position.Symbol, pending, working);
        }
        public void RemovePositionFromPendingActionsList(Position position)
        {
            // Public entry point used when the order has filled: it clears only this position's
            // record and logs it with the reason Filled, or stays silent if there was none.
            ClearExitPending(position, "Filled");
        }

        /// <summary>
        /// Drains the symbols waiting for their previous close into one batch. It does nothing
        /// while a batch is still out or when the queue is empty; the 'done' answer clears the
        /// in-progress flag and calls this again, so symbols queued meanwhile go out in the next
        /// batch.
        /// </summary>
        private void RequestYesterdayCloseData()
        {
            lock (_yesterdayCloseLock)
            {
                if (_yesterdayCloseRequestInProgress)
                    return;
                if (_yesterdayCloseRequestQueue.Count == 0)
                    return;
                List<string> queuedSymbols = new List<string>();
                while (_yesterdayCloseRequestQueue.Count > 0)
                    queuedSymbols.Add(_yesterdayCloseRequestQueue.Dequeue());
                // The send happens while _yesterdayCloseLock is still held, so no other drain can
                // start a second batch between emptying the queue and raising the in-progress
                // flag.
                RequestYesterdayCloseData(queuedSymbols);
            }
        }

        /// <summary>
        /// Builds and sends one batch for the given symbols. Any earlier request still registered
        /// under the cancel token is cancelled first, and every symbol goes into
        /// _requestedYesterdayClose, which the response handler checks before writing to an
        /// instrument.
        /// </summary>
        private void RequestYesterdayCloseData(List<string> symbols)
        {
            if (_yesterdayCloseRequestCancelToken != null)
            {
                ConnectionMaster.SendManager.CancelMessage(_yesterdayCloseRequestCancelToken);
            }
            foreach (string symbol in symbols)
                _requestedYesterdayClose.Add(symbol);
            // The server command name is read from the BROKERAGE_PLUS_SETTINGS node of the global
            // settings, with candles_command as the fallback.
            string batchCommand = XmlHelper.Property(XmlHelper.Node(GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");
            // Asks for ten daily rows per symbol carrying START, CLOSE and adjCLOSE. This is a
            // plain const, not an interpolated string, so the doubled braces are sent exactly as
            // written.
            const string batchPrototype =
                "daily {{START {{current(\"start\")}}} " +
                "{CLOSE {{}}} " +
                "{adjCLOSE {{if_empty(ref(0, \"CLOSE\"), ref(1, \"adjCLOSE\"))}}}} " +
                "{row_count 10 pack 1}";
            Dictionary<string, byte[]> batch = TalkWithServer.CreateMessage(new object[]
                {
                    "command", batchCommand,
                    "subcommand", "make_and_show",
                    "prototype", batchPrototype,
                    "symbols", string.Join(" ", symbols),
                    "show_errors", null,
                });
            // A fresh token replaces the old one, and the in-progress flag is raised before the
            // send so a drain arriving meanwhile returns early. The symbols travel as the client
            // id so a null answer can be resent.
            _yesterdayCloseRequestCancelToken = new TalkWithServer.CancelToken();
            _yesterdayCloseRequestInProgress = true;
            ConnectionMaster.SendManager.SendMessage(batch, GetYesterdayCloseResponse, true,
                new TiqRequest(symbols), _yesterdayCloseRequestCancelToken);
        }

        /// <summary>
        /// Handles each answer to the previous-close batch: a null body, a per-symbol 'result', or
        /// a 'done' that ends the batch; any other type is ignored.
        /// </summary>
        private void GetYesterdayCloseResponse(byte[] body, object clientId)
        {
            try
            {
                // A null body resends the same symbol list straight away, bypassing the queue and
                // the in-progress check; the resend registers a new cancel token.
                if (body == null)
                {
                    TiqRequest request = clientId as TiqRequest;
                    if (request != null)
                        RequestYesterdayCloseData(request.Symbols);
                    return;
                }
                XmlNode root = XmlHelper.Node(XmlHelper.Get(body), 0); //<!-- Get document from node 0 - disregard <?xml...>
                string symbol = XmlHelper.Property(root, "symbol", "");
                string resultType = XmlHelper.Property(root, "type", "");
                if (resultType == "result" && symbol != "")
                {
                    decimal lastClose = default, sessionClose = default;
                                // Remember which session those candles are from.
                                TradingSession.Session expected = TradingSession.Current(ServerFormats.Now);
                                // Rows are sorted by date against the current session's open date.
                                // With a session opening on a Tuesday, rows dated Monday or
                                // earlier feed lastClose, and only the Tuesday row can feed
                                // sessionClose.
                                DateTime sessionDate = expected.Open.Date;
                                using (TextReader tr = new StringReader(XmlHelper.Text(root)))
                                {
                                    using (CsvReader csv = new CsvReader(tr, hasHeaders: true))
                                    {
                                        while (csv.ReadNextRecord())
                                        {
                                            // Rows whose START does not parse to a positive number
                                            // are skipped. START is narrowed through int before it
                                            // becomes a time_t.
                                            ServerFormats.TryParse(csv["START"], out double start);
                                            if (start <= 0)
                                                continue;
                                            DateTime? dt = ServerFormats.FromTimeT((long)(int)start);
                                            // Each earlier-dated row overwrites lastClose, so the
                                            // value left is the CLOSE of the last such row read.
                                            // If no row is dated before the session, lastClose
                                            // stays at its default of 0, and that 0 is what gets
                                            // written as YesterdayClose.
                                            if (dt != null && (dt?.Date) < sessionDate)
                                            {
                                                ServerFormats.TryParse(csv["CLOSE"], ref lastClose);
                                                continue;
                                            }
                                            // Today's own close, only once the session has closed.
                                            if (dt != null && dt?.Date == sessionDate
                                                && ServerFormats.Now >= expected.Close.AddMinutes(1))
                                                ServerFormats.TryParse(csv["CLOSE"], ref sessionClose);
                                        }
                                    }
                                }
                                // A value is written only for a symbol this engine asked for and
                                // not yet marked resolved, so an answer arriving after the batch's
                                // 'done' cannot overwrite it. TodaysClose is filled only while
                                // still unknown and only when a session close was actually read.
                                InvokeIfRequired(() =>
                                {
                                    var i = _instruments.ToList().FirstOrDefault(x => x.Symbol == symbol);
                                    if (i != null
                                        && _requestedYesterdayClose.Contains(symbol)   // do not set the values if you did not ask for them.
                                        && !_yesterdayCloseResolved.Contains(symbol))
                                    {
                                        i.YesterdayClose = lastClose;
                                        if (i.TodaysClose == ServerFormats.UnknownOrNotApplicable
                                            && sessionClose != default)
                                            i.TodaysClose = sessionClose;
                                    }
                                });
                            }
                            else if (resultType == "done")
                            {
                                // 'done' ends the batch: the token's registration is cancelled and
                                // the in-progress flag dropped, outside _yesterdayCloseLock.
                                ConnectionMaster.SendManager.CancelMessage(_yesterdayCloseRequestCancelToken);
                                _yesterdayCloseRequestInProgress = false;
                                InvokeIfRequired(() =>
                                {
                                    // Every requested instrument not yet sent for backfill is
                                    // frozen as resolved and queued for its one-minute profit
                                    // backfill. The _requestedProfitBackfill check keeps an
                                    // instrument already sent for backfill from being queued again
                                    // in a later batch.
                                    foreach (var i in _instruments.ToList().Where(x => _requestedYesterdayClose.Contains(x.Symbol) && !_requestedProfitBackfill.Contains(x.Symbol)))
                                    {
                                        _yesterdayCloseResolved.Add(i.Symbol); // no later answer will overwrite this value
                                        RequestProfitBackfill(i.Symbol);
                                    }
                                });
                                // Mass background request
                                RequestYesterdayCloseData();
                            }
            }
            catch (Exception e)
            {
                // Any failure while reading or applying an answer is logged and swallowed, so the
                // exception never leaves this callback.
                AddMessage($"Exception in GetYesterdayCloseResponse: {e.Message}");
            }
        }

        /// <summary>
        /// Queues one symbol unless it is already waiting, then tries a drain. The duplicate check
        /// looks only at the queue, not at symbols already sent.
        /// </summary>
        private void RequestProfitBackfill(string symbol)
        {
            if (!_profitBackfillQueue.Contains(symbol))
            {
                _profitBackfillQueue.Enqueue(symbol);
                RequestProfitBackfill();
            }
        }
        /// <summary>
        /// Same drain pattern as the previous-close queue: nothing while a batch is out or the
        /// queue is empty, otherwise every queued symbol goes out together, still under
        /// _profitBackfillLock.
        /// </summary>
        private void RequestProfitBackfill()
        {
            lock (_profitBackfillLock)
            {
                if (_profitBackfillInProgress)
                    return;
                if (_profitBackfillQueue.Count == 0)
                    return;
                List<string> queuedSymbols = new List<string>();
                while (_profitBackfillQueue.Count > 0)
                    queuedSymbols.Add(_profitBackfillQueue.Dequeue());
                RequestProfitBackfill(queuedSymbols);
            }
        }
        /// <summary>
        /// Sends one intraday batch of one-minute bars, from premarket start up to now or up to the
        /// post-market end if that comes first.
        /// </summary>
        private void RequestProfitBackfill(List<string> symbols)
        {
            if (_profitBackfillCancelToken != null)
            {
                ConnectionMaster.SendManager.CancelMessage(_profitBackfillCancelToken);
            }
            foreach (string symbol in symbols)
                _requestedProfitBackfill.Add(symbol);
            DateTime now = ServerFormats.Now;
            var session = TradingSession.Current(now);
            // rangeEnd caps the window at the session's post-market end, so after hours the
            // request stops at the day's last candle instead of reaching past it.
            DateTime rangeEnd = now < session.PostEnd ? now : session.PostEnd;
            int fullDaySpanMinutes =
                CyleNia.TIProGUI.MarketHoursSettingsModel.PRE_MARKET_MINUTES
                + CyleNia.TIProGUI.MarketHoursSettingsModel.MARKET_OPEN_MINUTES_FULL_DAY
                + CyleNia.TIProGUI.MarketHoursSettingsModel.POST_MARKET_MINUTES;
            // count is the number of one-minute candles from premarket start to rangeEnd, rounded
            // up and clamped between 1 and the full extended day. For example, 330.5 minutes
            // elapsed gives 331; before premarket start the difference is negative and Math.Max
            // turns it into 1.
            int count = Math.Max(1,
                Math.Min((int)Math.Ceiling((rangeEnd - session.PremarketStart).TotalMinutes), fullDaySpanMinutes));

            string batchCommand = XmlHelper.Property(XmlHelper.Node(GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");
            // Only START, CLOSE and adjCLOSE are requested, one minute per candle, pack 0, with
            // pre- and post-market offsets. The leading pieces are plain strings, so their doubled
            // braces go out as written. The final piece is interpolated, so its trailing }}}
            // yields the offset value followed by a single }.
            string batchPrototype =
                "intraday {{START {{current(\"start\")}}} " +
                "{CLOSE {{}}} " +
                "{adjCLOSE {{if_empty(ref(0, \"CLOSE\"), ref(1, \"adjCLOSE\"))}}}} " +
                "{row_count " + count.ToString() + " pack 0 minutes_per_candle 1 " +
                          $"start_offset {CyleNia.TIProGUI.MarketHoursSettingsModel.PRE_MARKET_MINUTES} " +
                          $"end_offset {CyleNia.TIProGUI.MarketHoursSettingsModel.POST_MARKET_MINUTES}}}";

            Dictionary<string, byte[]> batch = TalkWithServer.CreateMessage(new object[]
                {
                    "command", batchCommand,
                    "subcommand", "make_and_show",
                    "prototype", batchPrototype,
                    "symbols", string.Join(" ", symbols),
                    "show_errors", "1",
                });
            // No client id is passed, so a null answer cannot be resent; ProfitBackfillResponse
            // just moves on to the next queued symbols.
            _profitBackfillCancelToken = new TalkWithServer.CancelToken();
            _profitBackfillInProgress = true;
            ConnectionMaster.SendManager.SendMessage(batch, ProfitBackfillResponse, true,
                null, _profitBackfillCancelToken);
        }

        /// <summary>
        /// Handles answers to the backfill batch in the same null/result/done pattern as the
        /// previous-close batch.
        /// </summary>
        private void ProfitBackfillResponse(byte[] body, object clientId)
        {
            try
            {
                // A failed backfill is not retried, but the in-progress flag is dropped so later
                // queued symbols still go out.
                if (body == null)
                {
                    _profitBackfillInProgress = false;
                    RequestProfitBackfill();
                    return;
                }

                XmlNode root = XmlHelper.Node(XmlHelper.Get(body), 0); //<!-- Get document from node 0 - disregard <?xml...>
                string resultType = XmlHelper.Property(root, "type", "");
                string symbol = XmlHelper.Property(root, "symbol", "");
                if (resultType == "result"
                    && symbol != "")
                {
                    // Each row becomes a flat bar whose open, high, low and close all equal the
                    // adjusted close, with zero volume. Rows without a positive START and adjCLOSE
                    // are dropped.
                    List<CyleNia.MiscSupport.Bar> backFillBars = new List<CyleNia.MiscSupport.Bar>();
                    using (TextReader tr = new StringReader(XmlHelper.Text(root)))
                    {
                        using (CsvReader csv = new CsvReader(tr, hasHeaders: true))
                        {
                            while (csv.ReadNextRecord())
                            {
                                ServerFormats.TryParse(csv["START"], out double start);
                                ServerFormats.TryParse(csv["adjCLOSE"], out double close);
                                if (start <= 0
                                    || close <= 0)
                                    continue;

                                // Unlike the previous-close reader, START is cast straight to long
                                // here, without passing through int.
                                DateTime? dt = ServerFormats.FromTimeT((long)start);
                                if (dt != null)
                                {
                                    backFillBars.Add(new CyleNia.MiscSupport.Bar(dt.Value, close, close, close, close, 0));
                                }
                            }
                        }
                    }
                    // An answer with no usable rows leaves the instrument's existing bars alone.
                    // Otherwise the new list replaces ProfitBarsPremarket wholesale, and only for
                    // a symbol this engine requested.
                    if (backFillBars.Count > 0)
                    {
                        InvokeIfRequired(() =>
                        {
                            var i = _instruments.ToList().FirstOrDefault(x => x.Symbol == symbol);
                            if (i != null
                            && _requestedProfitBackfill.Contains(symbol))
                            {
                                i.ProfitBarsPremarket = backFillBars;
                            }
                        });
                    }
                }
                else if (resultType == "done")
                {
                    // As with the previous-close batch, 'done' cancels the token's registration
                    // and clears the flag before the queue is drained again.
                    ConnectionMaster.SendManager.CancelMessage(_profitBackfillCancelToken);
                    _profitBackfillInProgress = false;
                    // Mass background request
                    RequestProfitBackfill();
                }
            }
            catch (Exception e)
            {
                AddMessage($"Exception in ProfitBackfillResponse: {e.Message}");
            }
        }

        /// <summary>
        /// Fetches the strategy filter list at most once while it is non-empty; it returns early if
        /// filters are already loaded or there is no server connection. The callback keeps only
        /// filters whose Units are $, % or empty, sorted by LongDescription, so if that leaves
        /// none, a later call asks the server again.
        /// </summary>
        private void LoadFormulaFilters()
        {
            if (Robot.FORMULA_FILTERS.Count > 0)
                return;
            if (ConnectionMaster == null)
                return;
            var configurationWindowManager = new ConfigurationWindowManager();
            try
            {
                configurationWindowManager.LoadFromServer(
                    ConnectionMaster,
                    ConfigurationType.Strategies,
                    delegate (ConfigurationWindowManager manager)
                    {
                        Robot.FORMULA_FILTERS = manager.FiltersInOrder.OrderBy(x => x.LongDescription)
                            .Where(x => x.Units == "$" || x.Units == "%" || x.Units == "").ToList();
                    },
                    null,
                    null,
                    false);
            }
            catch (Exception ex)
            {
                // A failure is logged and leaves FORMULA_FILTERS as it was, so the next call
                // retries.
                AddMessage($"Strategies: couldn't load the filter list - {ex.Message}");
            }
        }

        /// <summary>
        /// Downloads a layout shared through a cloud link and hands back the CONFIG of every alert
        /// window in it, or null if the link could not be read.
        /// </summary>
        /// <param name="cloudLink"></param>
        /// <param name="done"></param>
        internal void ImportCloudAlertConfigs(string cloudLink, Action<List<string>> done)
        {
            // The link is passed through LoadFromCloud.ScrubCloudLink and sent as the code of a
            // cloud_import command.
            Dictionary<string, byte[]> batch = TalkWithServer.CreateMessage(new object[]
                {
                    "command", "cloud_import",
                    "code", LoadFromCloud.ScrubCloudLink(cloudLink),
                });
            // done is always called through InvokeIfRequired. It gets null when no body arrives,
            // when the LAYOUT text yields no document, or when reading throws; otherwise it gets a
            // list, possibly empty.
            ConnectionMaster.SendManager.SendMessage(batch, delegate (byte[] body, object clientId)
            {
                List<string> configs = null;
                try
                {
                    if (body != null)
                    {
                        XmlNode root = XmlHelper.Node(XmlHelper.Get(body), 0);
                        // The LAYOUT node holds the layout as text, which is encoded as UTF-8 and
                        // parsed again as a separate XML document.
                        XmlNode layoutXml = XmlHelper.Node(root, "LAYOUT");
                        XmlDocument doc = XmlHelper.Get(Encoding.UTF8.GetBytes(XmlHelper.Text(layoutXml)));
                        if (doc != null)
                        {
                            configs = new List<string>();
                            // Any element at any depth with FORM_TYPE ALERT_WINDOW counts. Its
                            // CONFIG attribute is preferred, a CONFIG child element's text is the
                            // fallback, and forms with neither are skipped.
                            foreach (XmlNode form in doc.SelectNodes("//*[@FORM_TYPE='ALERT_WINDOW']"))
                            {
                                string config = (form as XmlElement)?.GetAttribute("CONFIG");
                                if (string.IsNullOrEmpty(config))
                                    config = form.SelectSingleNode("CONFIG")?.InnerText;
                                if (!string.IsNullOrEmpty(config))
                                    configs.Add(config);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AddMessage($"Exception reading cloud link: {e.Message}");
                    configs = null;
                }
                InvokeIfRequired(() => done(configs));
            }, false, null, null);
        }

        /// <summary>
        /// Candles for the chart. A minutesPerCandle of 0 or less asks for the daily series,
        /// anything else the intraday one, pack 0, so every candle carries its own time.
        /// `done` gets the candles oldest to newest; a failure delivers an empty list.
        /// </summary>
        internal void RequestCandles(string symbol, int minutesPerCandle, int count, bool extendedHours, Action<List<FocusCandle>> done)
        {
            // Without a symbol or a callback nothing is sent, and done is never called.
            if (string.IsNullOrEmpty(symbol) || done == null)
                return;
            string batchCommand = XmlHelper.Property(XmlHelper.Node(GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");
            // The daily form asks for count rows of OHLC and volume, pack 0, candle_size day. The
            // string is concatenated rather than interpolated, so its doubled braces are sent as
            // written.
            string DailyCandlesPrototype =
                "daily {{START {{current(\"start\")}}} " +
                "{OPEN {{}}} " +
                "{HIGH {{}}} " +
                "{LOW {{}}} " +
                "{CLOSE {{}}} " +
                "{VOLUME {{}}}} " +
                "{row_count " + count + " pack 0 candle_size day}";
            // Intraday start/end offsets are MINUTES around the market session.
            string candlesPrototype = minutesPerCandle <= 0 ? DailyCandlesPrototype : (
                "intraday {{START {{current(\"start\")}}} " +
                "{OPEN {{}}} " +
                "{HIGH {{}}} " +
                "{LOW {{}}} " +
                "{CLOSE {{}}} " +
                "{VOLUME {{}}}} " +
                "{row_count " + count + " pack 0 minutes_per_candle " + minutesPerCandle
                + " start_offset " + (extendedHours ? MarketHoursSettingsModel.PRE_MARKET_MINUTES : 0)
                + " end_offset " + (extendedHours ? MarketHoursSettingsModel.POST_MARKET_MINUTES : 0) + "}");
            // The single symbol is sent alone, and show_errors 1 asks for errors to be reported
            // back.
            object[] args = new object[]
            {
                "command", batchCommand,
                "subcommand", "make_and_show",
                "prototype", candlesPrototype,
                "symbols", symbol,
                "show_errors", "1",
            };
            // If the callback runs more than once for this request, delivered lets only the first
            // run hand anything to done. Later answers are dropped, so if the first answer is not
            // a 'result', done gets an empty list and a later result is ignored.
            bool delivered = false;
            ConnectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage(args), delegate (byte[] body, object clientId)
            {
                // The list starts empty and is handed over even when the body is null or parsing
                // throws, so done always receives a list once the first answer arrives.
                List<FocusCandle> candles = new List<FocusCandle>();
                try
                {
                    if (body != null)
                    {
                        XmlNode root = XmlHelper.Node(XmlHelper.Get(body), 0);
                        // Only a "result" answer is read; any other answer hands done the empty
                        // list.
                        if (XmlHelper.Property(root, "type", "") == "result")
                        using (TextReader tr = new StringReader(XmlHelper.Text(root)))
                        {
                            using (CsvReader csv = new CsvReader(tr, hasHeaders: true))
                            {
                                // VOLUME is requested alongside the OHLC, but the server may answer
                                // without the column - when it does not, the bars drawn from volume
                                // quietly draw nothing. Say it once.
                                bool hasVolume = csv.GetFieldHeaders().Any(h => "VOLUME" == h);
                                // _warnedNoCandleVolume makes this warning appear once for the
                                // engine, not once per request.
                                if (!hasVolume && !_warnedNoCandleVolume)
                                {
                                    _warnedNoCandleVolume = true;
                                    AddMessage("Chart candles came back without a VOLUME column - anything drawn from volume will be empty.");
                                }
                                while (csv.ReadNextRecord())
                                {
                                    ServerFormats.TryParse(csv["START"], out double start);
                                    ServerFormats.TryParse(csv["OPEN"], out double open);
                                    ServerFormats.TryParse(csv["HIGH"], out double high);
                                    ServerFormats.TryParse(csv["LOW"], out double low);
                                    ServerFormats.TryParse(csv["CLOSE"], out double close);
                                    double volume = 0;
                                    if (hasVolume)
                                        ServerFormats.TryParse(csv["VOLUME"], out volume);
                                    // A row is dropped when START is not positive or any of open,
                                    // high, low or close is zero or below. Volume is allowed to be
                                    // zero and is 0 whenever the column is missing.
                                    DateTime? dt = start <= 0 ? null : ServerFormats.FromTimeT((long)start);
                                    if (dt == null || open <= 0 || high <= 0 || low <= 0 || close <= 0)
                                        continue;
                                    candles.Add(new FocusCandle
                                    {
                                        Time = dt.Value,
                                        Open = open,
                                        High = high,
                                        Low = low,
                                        Close = close,
                                        Volume = volume,
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AddMessage($"Exception reading chart candles: {e.Message}");
                }
                if (delivered)
                    return;
                delivered = true;
                // Sorted by Time ascending so done sees oldest to newest whatever the server's row
                // order; the sort runs before the hand-off through InvokeIfRequired.
                candles.Sort((a, b) => a.Time.CompareTo(b.Time));
                InvokeIfRequired(() => done(candles));
            }, true, null, null);
        }

        /// <summary>
        /// Matches Name or PrivacyName over a snapshot of the accounts. The first hit wins, and the
        /// result is null when none match.
        /// </summary>
        public Account GetAccount(string accountName)
        {
            foreach (Account account in _accounts.ToList())
            {
                if (account.Name == accountName || account.PrivacyName == accountName)
                    return account;
            }
            return null;
        }

        /// <summary>
        /// Null when no account matches the name.
        /// </summary>
        public IBroker GetBroker(string accountName)
            => GetAccount(accountName)?.Broker;

        /// <summary>
        /// Same match as the name-only lookup, but only among accounts whose broker is the given
        /// one, compared by reference.
        /// </summary>
        public Account GetAccount(IBroker broker, string accountName)
        {
            foreach (Account account in _accounts.ToList())
            {
                if (account.Broker == broker)
                {
                    if (account.Name == accountName || account.PrivacyName == accountName)
                        return account;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches UserAccountId and broker together, so the same id under another broker is a
        /// different account.
        /// </summary>
        public Account GetAccount(IBroker broker, int accountId)
        {
            foreach (Account account in _accounts.ToList())
            {
                if (account.UserAccountId == accountId && account.Broker == broker)
                    return account;
            }
            return null;
        }

        /// <summary>
        /// Always returns a Position, never null.
        /// </summary>
        public Position GetPosition(string symbol, IBroker broker, Account account, string secType)
            => GetPositionCore(symbol, broker, account, secType);

        /// <summary>
        /// Finds or creates the one Position for an instrument and account in
        /// _positionsByInstrument. A position is built first with the profit bar gate set; if the
        /// map already holds one for that pair, that one is returned and the new one is discarded.
        /// When the instrument cannot be resolved or the account is null, the new position is
        /// returned without being stored, so each such call gets a different object.
        /// </summary>
        private Position GetPositionCore(string symbol, IBroker broker, Account account, string secType)
        {
            Instrument instrument = GetInstrument(symbol, secType);
            Position result = new Position()
            {
                Instrument = instrument,
                Account = account,
            };
            result.SetProfitBarGate(ProfitBarGate);
            if (instrument == null || account == null)
                return result;

            // The map has two levels, instrument then account. A missing inner entry is added to
            // the existing dictionary, and a missing instrument gets a new dictionary holding just
            // this account.
            if (_positionsByInstrument.TryGetValue(instrument, out var x))
            {
                if (x.TryGetValue(account, out var y))
                    result = y;
                else
                    x[account] = result;
            }
            else
                _positionsByInstrument.Add(instrument, new Dictionary<Account, Position>() { { account, result } });

            return result;
        }

        /// <summary>
        /// Reads the per position map of pending exits. Nothing is created: a position with no entry
        /// simply has nothing pending.
        /// </summary>
        private ExitLock.SentOrder PendingFor(Position position)
        {
            // A null position has nothing pending.
            if (position is null)
                return null;
            // Read under the same gate as every write, so a concurrent mark or clear is never seen
            // half done.
            lock (_exitLockGate)
                return _actionPendingPositions.TryGetValue(position, out var pending) ? pending : null;
        }

        /// <summary>
        /// Runs through InvokeIfRequired. An id this broker does not have is logged as not found
        /// and nothing else happens. Otherwise the account is dropped from the list, everything
        /// held for it is forgotten, and the chart-trade account choices are refreshed.
        /// </summary>
        public void RemoveAccount(IBroker broker, int accountId)
        {
            InvokeIfRequired(() =>
            {
                Account account = GetAccount(broker, accountId);
                PositionLog.Log(this, $"removeAccount id={accountId} broker={broker?.InternalCode() ?? "<null>"} " +
                    $"resolved={account?.Name ?? "<not found>"}");
                if (account == null)
                    return;
                _accounts.Remove(account);
                ForgetAccount(account);
                SetAccountsForChartTrade();
            });
        }

        /// <summary>
        /// Sweeps every kept position, order and execution for <paramref name="broker"/> and
        /// takes it out of the positions-by-instrument map.
        /// </summary>
        internal void ForgetBroker(IBroker broker)
        {
            // Snapshots are taken first so the live collections can be removed from while looping.
            if (broker == null)
                return;
            var positions = _positions.ToList();
            var orders = _orders.ToList();
            var executions = _executions.ToList();

            int droppedPositions = positions.Count(p => p?.Broker == broker);
            int droppedOrders = orders.Count(o => o?.Broker == broker);
            int droppedExecutions = executions.Count(x => x?.Broker == broker);
            // If nothing belongs to this broker, it returns before logging, sweeping the map or
            // republishing the shared lists.
            if (droppedPositions == 0 && droppedOrders == 0 && droppedExecutions == 0)
                return;

            PositionLog.Log(this, $"forget broker={broker.InternalCode() ?? "<null>"} " +
                $"dropping={droppedPositions} orders={droppedOrders} executions={droppedExecutions} " +
                $"held={_positions.Count}");

            foreach (Position position in positions)
            {
                if (position?.Broker == broker)
                {
                    // A dropped position's exit-pending record is removed directly rather than
                    // through ClearExitPending, so no 'exit pending cleared' message is logged for
                    // it.
                    lock (_exitLockGate)
                        _actionPendingPositions.Remove(position);
                    _positions.Remove(position);
                }
            }
            foreach (TradeOrder order in orders)
            {
                if (order?.Broker == broker)
                    _orders.Remove(order);
            }
            foreach (TradeExecution execution in executions)
            {
                if (execution?.Broker == broker)
                    _executions.Remove(execution);
            }

            // Keys are copied before looping because entries are removed during it. Entries are
            // matched by the stored position's broker, and an instrument left with no accounts is
            // removed entirely.
            foreach (var instrument in _positionsByInstrument.Keys.ToList())
            {
                var byAccount = _positionsByInstrument[instrument];
                foreach (var account in byAccount.Keys.ToList())
                {
                    if (byAccount[account]?.Broker == broker)
                        byAccount.Remove(account);
                }
                if (byAccount.Count == 0)
                    _positionsByInstrument.Remove(instrument);
            }

            // The shared executions, orders and positions are republished once, after every
            // removal.
            UpdateSharedExecutions(true);
            UpdateSharedOrders();
            UpdateSharedPositions();
        }

        /// <summary>
        /// Sweeps every kept position, order and execution for <paramref name="account"/> and
        /// takes it out of the positions-by-instrument map.
        /// </summary>
        internal void ForgetAccount(Account account)
        {
            if (account == null)
                return;
            // Unlike ForgetBroker there is no early return when nothing matches: the log line, the
            // map sweep, the republish and the ledger step always run.
            var positions = _positions.ToList();
            var orders = _orders.ToList();
            var executions = _executions.ToList();
            PositionLog.Log(this, $"forget acct={account.Name} " +
                $"dropping={positions.Count(p => p?.Account == account)} held={_positions.Count}");
            foreach (Position position in positions)
            {
                if (position?.Account == account)
                {
                    lock (_exitLockGate)
                        _actionPendingPositions.Remove(position);
                    _positions.Remove(position);
                }
            }
            foreach (TradeOrder order in orders)
            {
                if (order?.Account == account)
                    _orders.Remove(order);
            }
            foreach (TradeExecution execution in executions)
            {
                if (execution?.Account == account)
                    _executions.Remove(execution);
            }
            // Here the map is swept by account key rather than by the stored position's broker.
            foreach (var instrument in _positionsByInstrument.Keys.ToList())
            {
                var byAccount = _positionsByInstrument[instrument];
                byAccount.Remove(account);
                if (byAccount.Count == 0)
                    _positionsByInstrument.Remove(instrument);
            }
            UpdateSharedExecutions(true);
            UpdateSharedOrders();
            UpdateSharedPositions();

            // And the fill ledger. Without this, re-adding the same account name would let the new
            // account inherit the old account's recorded fills and suppress every one of its
            // notifications on its very first poll.
            int ledgerForgotten = Fills?.Forget(account.Name) ?? 0;
            // Fills may be null, in which case nothing is forgotten and the count is 0. The note
            // appears only for a positive count; 1 gives 'fill' and any other count 'fills'.
            if (ledgerForgotten > 0)
                Note($"[Accounts] Forgot {ledgerForgotten} recorded fill{(1 == ledgerForgotten ? "" : "s")} for {account.Name}.");
        }
    }
}
