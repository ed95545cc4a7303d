/*
 * Connects the view's limit-order matrix chart to the order rows, live quotes and money-machine
 * sessions, and runs the action bar in the chart's upper right. EnsureOrdersMatrix builds the
 * chart once and gives it callbacks for prices, origin attribution, single moves and cancels, and
 * bargain-mark buttons; EnsureCancelAllBar then builds the bar in the same host. While the bar is
 * watched, a 100 ms background timer calls UpdateCancelAll and RefreshTimoMarks. Hold-to-confirm
 * pills lead to CancelAllInMatrix or MoveAllInMatrix, which share the _matrixMoves batch, and
 * every bar operation reports through the _cancelAllSent/_cancelAllSentAt receipt.
 * StopOrdersMatrix stops the chart, drops any batch, stops the timer and drops the quote
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EvvoTia.MoneyMachine;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;
using CyleNia.MiscSupport;
using DalneVia.Clients.MarketData;
using DalneVia.Models;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        private void EnsureOrdersMatrix()
        {
            // Returning early means the chart, its handlers and its place in the host are created
            // only once, however often the view asks.
            if (_ordersMatrix != null) return;
            _ordersMatrix = new LimitOrderMatrixChart();
            _ordersMatrix.SetPriceSource(MatrixPrice);
            _ordersMatrix.SetClock(() => ServerFormats.Now);
            _ordersMatrix.SetRows(Orders);
            // RefreshTimoMarks later clears and refills this same list object rather than calling
            // SetMarks again.
            _ordersMatrix.SetMarks(_timoMarks);
            _ordersMatrix.MarkPriceOf = MatrixSymbolPrice;
            // Clicks on a null row or a row that isn't selectable do nothing.
            _ordersMatrix.BubbleClicked += row =>
            {
                if (row != null && row.IsSelectable) SelectOrderRow(row);
            };
            // The account comes through an "as" cast, so a value that isn't an Account reaches
            // LinkOrderSymbol as null.
            _ordersMatrix.SymbolLinkRequested = (symbol, account) => LinkOrderSymbol(symbol, account as Account);
            // A plain drag-move uses the default reason text of MoveOrderLimitFromMatrix; Fill now
            // below passes its own reason through the same method.
            _ordersMatrix.MoveRequested = (row, price) => MoveOrderLimitFromMatrix(row, price);
            _ordersMatrix.CancelRequested = CancelOrderFromMatrix;
            // Uses the same target calculation as the bar's Fill now hold, so the price the chart
            // offers matches what a hold would send.
            _ordersMatrix.FillNowPriceOf =
                order => MatrixHoldTarget(OrdersHeaderText.MatrixAction.FillNow, order);
            _ordersMatrix.FillNowRequested = (row, price) => MoveOrderLimitFromMatrix(
                row, price, OrdersHeaderText.ActionWhy(OrdersHeaderText.MatrixAction.FillNow));
            // If no running session owns the mark's account, or the session call returns null, the
            // chart gets the "gone" text instead.
            _ordersMatrix.MarkMoveRequested = (mark, price) =>
                BargainSessionFor(mark)?.TimoBargainMove(mark.Symbol, price) ?? "That bargain is gone.";
            _ordersMatrix.MarkSendNowRequested = mark =>
                BargainSessionFor(mark)?.TimoBargainSendNow(mark.Symbol) ?? "That bargain is gone.";
            _ordersMatrix.MarkCancelRequested = mark =>
                BargainSessionFor(mark)?.TimoBargainCancel(mark.Symbol) ?? "That bargain is gone.";
            _ordersMatrix.OriginOf = order => MatrixOriginOf(order);
            // A null order has no strategy text; otherwise the origin, the order's own strategy
            // name and the position's strategy name for that symbol and account are combined by
            // OriginText.
            _ordersMatrix.StrategyOf = order => order == null ? null : LimitOrderMatrixMath.OriginText(
                MatrixOriginOf(order), order.TradingStrategy?.Name, PositionStrategyName(order.Symbol, order.Account?.Name));
            // The action bar is built straight after and added to this same host.
            ordersMatrixHost.Children.Add(_ordersMatrix);
            EnsureCancelAllBar();
        }

        private void RefreshTimoMarks()
        {
            // Throttle: the 100 ms heartbeat calls this on every tick, but a rebuild happens only
            // once StrategiesCompactSideBelow milliseconds have passed since the last one.
            if ((DateTime.UtcNow - _timoMarksAt).TotalMilliseconds < StrategiesCompactSideBelow) return;
            // The time is taken before the work, so a rebuild that throws still waits out the full
            // interval before the next try.
            _timoMarksAt = DateTime.UtcNow;
            var marks = new List<MatrixMark>();
            var drawn = TimoMatrixMarks.DrawnSessions(Register?.Sessions);
            // With no robot or no drawn session, marks stays empty and the shared list below ends
            // up cleared.
            if (_robot != null && drawn.Count > 0)
            {
                var now = ServerFormats.Now;
                // offset is server time minus market-zone time, and utcOffset is server time minus
                // local machine time; both are handed on to the mark builders.
                var offset = now - CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                var utcOffset = now - DateTime.Now;
                // Keys like "A1|XYZ|True" for every live stop, stop-limit or trailing-stop order,
                // compared case-insensitively; a null account name turns into "" in the key, which
                // matches the accountName used in the lookup below.
                var brokerStops = new HashSet<string>(
                    _robot.OrdersList.ToList()
                        .Where(o => o != null && o.IsLive &&
                                    (o.TradeType == TradeType.Stop || o.TradeType == TradeType.StopLimit ||
                                     o.TradeType == TradeType.TrailingStop))
                        .Select(o => o.Account?.Name + "|" + o.Symbol + "|" + o.Buy),
                    StringComparer.OrdinalIgnoreCase);
                foreach (var session in drawn)
                {
                    var session_account = session.Account;
                    var accountName = session_account?.Name ?? "";
                    List<TimoMatrix.Seen> planned;
                    // A failure reading planned entries leaves an empty list, so the session's
                    // positions still produce marks.
                    try { planned = session.TimoPlannedEntries(); }
                    catch (Exception) { planned = new List<TimoMatrix.Seen>(); }
                    marks.AddRange(TimoMatrixMarks.FromSession(
                        session.MoneyMachineSymbolPositions?.ToList(),
                        planned,
                        session_account,
                        accountName,
                        session.TimoShortSide,
                        offset,
                        utcOffset,
                        now,
                        (symbol, isBuy) => brokerStops.Contains(accountName + "|" + symbol + "|" + isBuy)));
                    // Bargain marks that fail are dropped for this session only; marks already
                    // added from it are kept.
                    try { marks.AddRange(session.TimoBargainMarks(session_account, accountName, utcOffset)); }
                    catch (Exception error) { error.ToString(); }
                }
                // Keep only the chosen account's, like every other marker on the matrix.
                marks = this.ByChosenAccount(marks, ordersAccountCombo, m => m.Account as Account).ToList();
                // Substring match ignoring case: a filter of "ap" keeps marks for "AAPL".
                if (!string.IsNullOrWhiteSpace(_ordersSymbolFilter))
                    marks = marks.Where(m => m.Symbol.IndexOf(_ordersSymbolFilter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            // Filled in place, so the list the chart was given in EnsureOrdersMatrix gets the new
            // marks.
            _timoMarks.Clear();
            _timoMarks.AddRange(marks);
        }

        // The running session for the account the mark belongs to, so the bargain marks'
        // moves and button presses land on the session that owns them.
        private static MoneyMachineSessionClass BargainSessionFor(MatrixMark mark)
        {
            // First running session whose account name equals the mark's; null names on either
            // side compare as "", and a null mark gives null, which the callers turn into the
            // "gone" text.
            return mark == null ? null : (Register?.Sessions
                ?? new List<MoneyMachineSessionClass>())
                .FirstOrDefault(s => s != null && s.AutoTradingRunning &&
                    (s.Account?.Name ?? "") == (mark.AccountName ?? ""));
        }
        private decimal? MatrixSymbolPrice(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return null;
            // HashSet.Add is true only for a new symbol, so each symbol is subscribed once until
            // StopOrdersMatrix clears the set; if the client isn't created yet the symbol isn't
            // recorded, so it can still be subscribed later.
            if (MarketDataClient.Created && _matrixQuoteSymbols.Add(symbol))
                MarketDataClient.Instance.SubscribeTradeQuote(MatrixQuoteSource, symbol, MarketDataType.TradeQuotes);
            // A positive latest trade price wins; zero or negative prices count as no quote.
            var quote = _robot?.LatestQuote(symbol);
            if (quote != null && quote.TradePrice > 0) return quote.TradePrice;
            // Fallback: the last price of the first position whose symbol matches exactly
            // (case-sensitive); no position or a non-positive last gives null.
            var position = (_robot?.PositionsList.ToList() ?? new List<Position>())
                .FirstOrDefault(p => p.Symbol == symbol);
            var instrument = position?.Instrument;
            if (instrument == null || instrument.Last <= 0) return null;
            return instrument.Last;
        }
        private decimal? MatrixPrice(TradeOrder order)
        {
            var symbol = order?.Symbol;
            if (string.IsNullOrEmpty(symbol)) return null;
            // Shares the subscription set with MatrixSymbolPrice, so one symbol is never
            // subscribed twice by the two methods.
            if (MarketDataClient.Created && _matrixQuoteSymbols.Add(symbol))
                MarketDataClient.Instance.SubscribeTradeQuote(MatrixQuoteSource, symbol, MarketDataType.TradeQuotes);
            var quote = _robot?.LatestQuote(symbol);
            if (quote != null && quote.TradePrice > 0) return quote.TradePrice;
            // Unlike MatrixSymbolPrice, the fallback here is the order's own instrument, not a
            // position's.
            var last = order.Instrument?.Last ?? 0m;
            if (last <= 0) return null;
            return last;
        }

        // The matrix's attribution rule, applied to the bot's order list.
        private LimitOrderMatrixMath.OrderOrigin MatrixOriginOf(TradeOrder order)
        {
            // An order that is absent counts as manual.
            if (order == null) return LimitOrderMatrixMath.OrderOrigin.Manual;
            var isMachine = MoneyMachineOrders.IsMoneyMachineOrder(order);
            var isStrategy = order.TradingStrategy != null
                             || order.Source == TradeOrderSource.TradingStrategy;
            // Engine orders are those that carried no marking and whose broker, taken from the
            // order or else from its account, is not one that marks money-machine orders itself.
            var isEngine = MoneyMachineOrders.SaidNothing(order)
                           && !LimitOrderMatrixMath.BrokerMarksMoneyMachine(
                               (order.Broker ?? order.Account?.Broker)?.InternalCode());
            // How the three flags rank against each other is settled by OriginOf.
            return LimitOrderMatrixMath.OriginOf(isMachine, isStrategy, isEngine);
        }

        /// <summary>
        /// The single source of rows that the bar counts, cancels and moves, so all three act on
        /// the same set.
        /// </summary>
        private List<OrderRowViewModel> MatrixWorkingRows() =>
            Orders.Where(o => LimitOrderMatrixChart.IsWorkingLimit(o.Model)).ToList();

        private void WatchCancelAllBar(bool on)
        {
            // Turning off only stops the timer; it is kept for reuse when the bar is watched
            // again.
            if (!on) { _cancelAllHeartbeat?.Stop(); return; }
            // Created once so the two Tick handlers are attached only once; starting again reuses
            // them.
            if (_cancelAllHeartbeat == null)
            {
                _cancelAllHeartbeat = new DispatcherTimer(DispatcherPriority.Background)
                { Interval = TimeSpan.FromMilliseconds(100) };
                _cancelAllHeartbeat.Tick += delegate { UpdateCancelAll(); };
                // Mark refresh failures are swallowed here, so one bad tick doesn't stop the
                // heartbeat; UpdateCancelAll has no such guard.
                _cancelAllHeartbeat.Tick += delegate { try { RefreshTimoMarks(); } catch (Exception error) { error.ToString(); } };
            }
            _cancelAllHeartbeat.Start();
            // Runs straight away so the bar is correct before the first tick 100 ms later.
            UpdateCancelAll();
        }

        // The bar lives inside the chart, at its upper right. Built once; its pills are
        // re-drawn only when what they show changes.
        private void EnsureCancelAllBar()
        {
            if (_cancelAllBar != null) return;
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            // The four verbs in fixed order; all share one GroupName, so checking one unchecks the
            // others.
            foreach (var choice in new[] { OrdersHeaderText.MatrixAction.Cancel,
                                            OrdersHeaderText.MatrixAction.Closer,
                                            OrdersHeaderText.MatrixAction.Further,
                                            OrdersHeaderText.MatrixAction.FillNow })
            {
                var radio = new RadioButton
                {
                    Content = choice == OrdersHeaderText.MatrixAction.FillNow
                        ? "Fill now" : choice.ToString(),
                    GroupName = "OrdersMatrixAction",
                    Style = (Style)FindResource("SettingsSegment"),
                    Padding = new Thickness(8, 2, 8, 2),
                    IsChecked = choice == _matrixAction,
                    Focusable = false,
                    ToolTip = choice == OrdersHeaderText.MatrixAction.FillNow
                        ? "Move each limit just past the quote so it fills now - never more than 0.5% through"
                        : choice == OrdersHeaderText.MatrixAction.Further
                        ? "Move each limit a tenth of a percent away from the price"
                        : choice == OrdersHeaderText.MatrixAction.Closer
                            ? "Move each limit a tenth of a percent toward the price"
                            : "Cancel the orders",
                };
                var chosen = choice;
                // The verb is part of the pill key in UpdateCancelAll, so changing it rebuilds the
                // pills with the new colour and action.
                radio.Checked += delegate { _matrixAction = chosen; UpdateCancelAll(); };
                row.Children.Add(radio);
            }
            _verbGroup = new Border
            {
                Style = (Style)FindResource("SettingsSegmentGroup"),
                Padding = new Thickness(1),
                Margin = new Thickness(0, 0, 8, 0),
                Child = row,
            };
            _cancelAllCaption = new TextBlock
            {
                FontSize = 10.5,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
            };
            _cancelAllCaption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _cancelAllPills = new StackPanel { Orientation = Orientation.Horizontal };
            // Starts collapsed; UpdateCancelAll decides when it appears.
            _cancelAllBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 1, 4, 0),
                Visibility = Visibility.Collapsed,
                ToolTip = "Press and hold a pill - let go early and nothing is sent",
            };
            var flipButton = new HoldToConfirmButton("AccentBrushSoft", "AccentBrush")
            {
                Text = "⇅ Flip",
                Margin = new Thickness(0, 0, 8, 0),
                ToolTip = "Press and hold: TIGmo's watched orders switch sides, and only "
                          + "its losing positions are closed and reversed at half size. Winners stay.",
            };
            // Each running session with TimoPacing set is flipped in turn; a failure in one is
            // swallowed and the rest still run.
            flipButton.Confirmed += () =>
            {
                // Only sessions TIGmo is actually driving.
                var results = new List<string>();
                foreach (var session in (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                             .Where(x => x != null && x.AutoTradingRunning
                                         && (x.MoneyMachineSettings?.TimoPacing ?? false)))
                {
                    try { results.Add(session.TimoFlipAll()); }
                    catch (Exception error) { error.ToString(); }
                }
                // Only the first session's result is shown as the receipt.
                _cancelAllSent = results.Count == 0 ? "TIGmo isn't driving - nothing to flip." : results[0];
                _cancelAllSentAt = DateTime.UtcNow;
                UpdateCancelAll();
            };
            _flipButton = flipButton;
            // Left to right: flip button, verb segment, caption, pills.
            _cancelAllBar.Children.Add(flipButton);
            _cancelAllBar.Children.Add(_verbGroup);
            _cancelAllBar.Children.Add(_cancelAllCaption);
            _cancelAllBar.Children.Add(_cancelAllPills);
            ordersMatrixHost.Children.Add(_cancelAllBar);
        }

        private void UpdateCancelAll()
        {
            // Does nothing until both the chart and the bar exist.
            if (_cancelAllBar == null || _ordersMatrix == null) return;
            // With the matrix hidden, count is zero, hiding the verbs and pills, though the bar
            // can still show for a receipt or a driving session.
            var repriceable = _ordersMatrixShowing ? MatrixWorkingRows() : new List<OrderRowViewModel>();
            var count = repriceable.Count;
            // A receipt stays up for CancelAllSaidFor after the last announcement.
            var saidRecently = _cancelAllSent != null && DateTime.UtcNow - _cancelAllSentAt < CancelAllSaidFor;
            // The same filter as the flip handler, so the flip button shows exactly when a flip
            // has sessions to act on.
            var driving = (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .Any(x => x != null && x.AutoTradingRunning
                          && (x.MoneyMachineSettings?.TimoPacing ?? false));
            if (_flipButton != null)
                _flipButton.Visibility = driving ? Visibility.Visible : Visibility.Collapsed;
            _verbGroup.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
            _cancelAllBar.Visibility = count > 0 || saidRecently || driving ? Visibility.Visible : Visibility.Collapsed;
            // While the receipt is on display the verb caption steps aside.
            var captionText = saidRecently ? _cancelAllSent
                              : count > 0 ? OrdersHeaderText.ActionCaption(_matrixAction) : "";
            // Only move the caption when it changes - this heartbeat runs every 100ms.
            if (_cancelAllCaption.Text != captionText) _cancelAllCaption.Text = captionText;
            // Pills by origin: the machine's orders can be acted on apart from your own.
            var groups = repriceable.GroupBy(r => MatrixOriginOf(r.Model))
                .OrderBy(g => g.Key)
                .Select(g => new KeyValuePair<LimitOrderMatrixMath.OrderOrigin, int>(g.Key, g.Count())).ToList();
            // For example, action Closer with three rows, two Manual and one of another origin,
            // gives "Closer:3:Manual=2,<other>=1"; the pills are rebuilt only when this text
            // changes.
            var pillsKey = _matrixAction + ":" + count + ":"
                           + string.Join(",", groups.Select(k => k.Key + "=" + k.Value));
            // Rebuilding on every tick would replace a pill while it is being held.
            if (pillsKey != _cancelAllPillsShown)
            {
                _cancelAllPillsShown = pillsKey;
                _cancelAllPills.Children.Clear();
                // The count pill carries no origin, so it acts on every working limit.
                if (count > 0)
                    _cancelAllPills.Children.Add(ActionPill(OrdersHeaderText.CancelAllPill(count), null));
                // One pill per origin, only when there is more than one origin.
                if (groups.Count > 1)
                    foreach (var group in groups)
                        _cancelAllPills.Children.Add(ActionPill(
                            LimitOrderMatrixMath.OriginName(group.Key) + " " + group.Value,
                            group.Key));
            }
            // Sized from the bar's real width because the pills' width isn't known until they draw.
            // Zero when there's nothing to host - the legend keeps the corner it always had,
            // rather than sitting under a bar that isn't there.
            var reserve = count == 0 && !saidRecently && !driving ? 0d
                          : Math.Max(count > 0 || saidRecently ? 380d : 90d,
                              _cancelAllBar.ActualWidth + TightTitleRow);
            // Only when it changes - writing LegendRightReserve redraws the whole chart.
            if (_ordersMatrix.LegendRightReserve != reserve)
            {
                // With only the flip button showing and a bar 60 wide, the reserve is the larger
                // of 90 and 60 plus TightTitleRow; any working rows or a receipt raise the floor
                // to 380.
                _ordersMatrix.LegendRightReserve = reserve;
                _ordersMatrix.InvalidateVisual();
            }
        }

        private HoldToConfirmButton ActionPill(string text, LimitOrderMatrixMath.OrderOrigin? kind)
        {
            // The verb picks the colour and the action behind the same hold-to-confirm.
            var action = _matrixAction;
            // The Cancel verb gets the red pill; the other verbs share the accent pill below.
            if (action == OrdersHeaderText.MatrixAction.Cancel)
                return CancelPill(text, kind); // the big destructive cancels stay red
            var probing = new HoldToConfirmButton("AccentBrushSoft", "AccentBrush")
            {
                Text = text,
            };
            // The verb is captured when the pill is built; a verb change rebuilds the pills, so a
            // pill's captured verb is the current one.
            probing.Confirmed += () => MoveAllInMatrix(action, kind);
            return probing;
        }

        // One pill that cancels every working limit of that origin - or, with no origin, every
        // working limit on the chart.
        private HoldToConfirmButton CancelPill(string text, LimitOrderMatrixMath.OrderOrigin? kind)
        {
            var pill = new HoldToConfirmButton("LossSoftBrush", "LossBrush")
            {
                Text = text,
            };
            // A null origin cancels every working limit on the chart.
            pill.Confirmed += () => CancelAllInMatrix(kind);
            return pill;
        }

        private void CancelAllInMatrix(LimitOrderMatrixMath.OrderOrigin? kind = null)
        {
            // Clearing the batch makes a running move sequence stop at its next step, so cancels
            // and moves don't interleave.
            _matrixMoves = null;
            var rows = MatrixWorkingRows();
            rows = rows.Where(r => !kind.HasValue || MatrixOriginOf(r.Model) == kind.Value).ToList();
            // Nothing matched: no cancel is sent and no receipt is shown.
            if (rows.Count == 0) return;
            int sent = 0;
            // Without a robot nothing is sent and no notice is written, but the receipt below
            // still reports zero sent.
            if (_robot != null)
            {
                foreach (var row in rows)
                    // Honest count: a cancel only counts what the chokepoint actually sent.
                    if (_robot.SendCancel(row.Model, TradeOrderSource.LimitOrderMatrix)) sent++;
                // Five rows with three sent reads "Canceling 3 orders... 2 NOT sent - the journal
                // says why."
                OrdersNotice = "Canceling " + sent + (1 == sent ? " order..." : " orders...")
                               + (sent < rows.Count ? " " + (rows.Count - sent) + " NOT sent - the journal says why." : "");
            }
            // The bar owns its receipt.
            _cancelAllSent = OrdersHeaderText.CancelSentText(sent, kind.HasValue ? LimitOrderMatrixMath.OriginName(kind.Value) : null);
            _cancelAllSentAt = DateTime.UtcNow;
            UpdateCancelAll();
        }

        // Every working limit the bar acts on, each sent through the one chokepoint, one at a
        // time across dispatcher cycles.
        private void MoveAllInMatrix(OrdersHeaderText.MatrixAction action, LimitOrderMatrixMath.OrderOrigin? kind)
        {
            // Only one batch runs at a time; a second hold during a batch is turned away with a
            // message.
            if (_matrixMoves != null) { SayInMatrixBar("Still moving the last hold"); return; }
            var rows = MatrixWorkingRows();
            rows = rows.Where(r => !kind.HasValue || MatrixOriginOf(r.Model) == kind.Value).ToList();
            if (rows.Count == 0) return;
            var kindName = kind.HasValue ? LimitOrderMatrixMath.OriginName(kind.Value) : null;
            // The field and the local refer to the same queue, and the identity check in each step
            // relies on that.
            var moves = _matrixMoves = new Queue<OrderRowViewModel>(rows);
            int done = 0, refused = 0;
            var why = OrdersHeaderText.ActionWhy(action);
            SayInMatrixBar("Moving " + rows.Count + "...");
            // Declared first so the lambda can schedule itself.
            Action next = null;
            next = () =>
            {
                // Cancel, stop, or a later batch replaces or clears the field, and this stale step
                // then stops without a receipt.
                if (moves != _matrixMoves) return; // a new batch superseded this one
                // Never empty here: the first step runs with at least one row, and later steps are
                // scheduled only while rows remain.
                var row = moves.Dequeue();
                var order = row.Model;
                // Only a working limit order may be moved by the hold.
                var target = LimitOrderMatrixChart.IsWorkingLimit(order)
                    ? MatrixHoldTarget(action, order)
                    : null;
                if (target != null)
                {
                    string outcome;
                    // A thrown move leaves an empty outcome, which counts as refused below.
                    try { outcome = MoveOrderLimitFromMatrix(row, target.Value, why); }
                    catch (Exception error)
                    {
                        outcome = "";
                        _robot?.Note("Move of " + order.Symbol + " failed: " + error.Message);
                    }
                    if (outcome.StartsWith("Sent")) done++;       // actually sent
                    else if (!outcome.StartsWith("Same price")) refused++; // came back No
                    // "Same price" is skipped silently: already where it should be isn't
                    // something the user gets a message for.
                }
                // One order per dispatcher cycle at Background priority, so the UI keeps drawing
                // between moves.
                if (moves.Count > 0)
                    Dispatcher.BeginInvoke(next, DispatcherPriority.Background);
                else
                {
                    // Clearing the field frees the bar for the next hold.
                    _matrixMoves = null;
                    if (refused > 0)
                        OrdersNotice = refused + " NOT sent - the journal says why.";
                    // The bar owns its receipt, including the zero case.
                    SayInMatrixBar(OrdersHeaderText.ActionDoneText(action, done, kindName));
                }
            };
            // The first move runs at once, inside the hold's Confirmed handler.
            next();
        }

        // One operation announces itself in the bar.
        private void SayInMatrixBar(string text)
        {
            // Sets the receipt and refreshes at once, so the message appears without waiting for
            // the next tick.
            _cancelAllSent = text;
            _cancelAllSentAt = DateTime.UtcNow;
            UpdateCancelAll();
        }

        private decimal? MatrixHoldTarget(OrdersHeaderText.MatrixAction action, TradeOrder order)
        {
            // No limit price means there is nothing to move, so there is no target.
            if (order?.LimitPrice == null) return null;
            var quote = _robot?.LatestQuote(order.Symbol);
            // A zero or negative bid or ask is passed as missing, and the last price comes from
            // MatrixPrice, which also subscribes the symbol.
            var bid = quote != null && quote.Bid > 0 ? quote.Bid : (decimal?)null;
            var ask = quote != null && quote.Ask > 0 ? quote.Ask : (decimal?)null;
            return LimitOrderMatrixMath.HoldTarget(action, order.Buy, order.LimitPrice.Value,
                                                   bid, ask, MatrixPrice(order));
        }

        private string MoveOrderLimitFromMatrix(OrderRowViewModel row, decimal newLimit,
                                                string why = "from the Limit Order Matrix")
        {
            var order = row?.Model;
            if (order == null) return "";
            // A mover set on _matrixMover comes before the robot; the returned text is what
            // MoveAllInMatrix checks for "Sent" or "Same price".
            if (_matrixMover != null) return _matrixMover(order, newLimit, why);
            if (_robot != null) return _robot.MoveLimitPrice(order, newLimit, why);
            return "Not connected";
        }

        private string CancelOrderFromMatrix(OrderRowViewModel row)
        {
            var order = row?.Model;
            if (order == null) return "";
            // Checked in order: no order, no robot, then no longer live, each with its own text
            // before any cancel is tried.
            if (_robot == null) return "Not connected";
            if (!order.IsLive) return "It is no longer working";
            // The one cancel path.
            if (!_robot.SendCancel(order, TradeOrderSource.LimitOrderMatrix)) return "Cancel NOT sent - the journal says why";
            return "Cancel sent";
        }

        private void StopOrdersMatrix()
        {
            // Stops the chart and drops any running batch, which then ends at its next step.
            _ordersMatrix?.Stop();
            _matrixMoves = null;
            WatchCancelAllBar(false);
            // The whole quote source is dropped at once, and only if something was subscribed;
            // clearing the set lets the next price lookup subscribe afresh.
            if (_matrixQuoteSymbols.Count > 0 && MarketDataClient.Created)
                MarketDataClient.Instance.UnsubscribeSource(MatrixQuoteSource);
            _matrixQuoteSymbols.Clear();
        }
    }
}
