/*
 * Adapters that connect the money-machine port interfaces to a Robot or a PositionsGrid passed in
 * at construction. Each call is forwarded to that object. With a null robot, calls do nothing or
 * return false, null or an empty list, and the grid host skips every call once its grid is
 * disposed. The position and order books copy the robot's list on each call and then filter it by
 * symbol (case-sensitive ==) and AccountKey. Several order queries count only orders whose entry
 * method is "Money Machine".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine.Adapters
{
    internal sealed class RobotWindow : IMoneyMachineWindow
    {
        private readonly Robot _robot;
        public RobotWindow(Robot robot) { _robot = robot; }

        public bool BrokerInitializing()
        {
            // A null robot reports that the broker is not initializing.
            return _robot?.BrokerInitializing() ?? false;
        }

        public void Submit(string symbol, Account account, TradeType tradeType, bool buy, decimal shares, MoneyMachineEntryOptions entry)
        {
            _robot?.MoneyMachine_TradeSubmitted(symbol, account, tradeType, buy, shares, entry);
        }

        public void Cancel(string symbol, Account account, TradeType tradeType, bool buy, decimal shares)
        {
            _robot?.MoneyMachine_CancelOpenOrder(symbol, account, tradeType, buy, shares);
        }

        public bool TryGetQuote(string symbol, out decimal bid, out decimal ask, out decimal last, out decimal tick)
        {
            // The instrument is looked up with the "STK" type. A null robot passes null, so Read
            // returns false with zero prices.
            return Quotes.Read(_robot?.GetInstrument(symbol, "STK"), out bid, out ask, out last, out tick);
        }

        public MoneyMachineTreemapControl GetTreemap(string accountName)
        {
            return _robot?.GetMoneyMachineTreemapControl(accountName);
        }

        public void ShowTreemap(string accountName)
        {
            _robot?.StartWidget(BrokerManagerWidget.MoneyMachineTreemapChart,
                BrokerManagerWidgetStartType.Tab, accountName);
        }

        public void ShowMessages()
        {
            _robot?.OpenMoneyMachineMessagesTab();
        }
    }

    static class Quotes
    {
        /// <summary>
        /// All outputs are reset first, and tick defaults to 0.01 unless MinMove is positive
        /// (MinMove 0.25 gives tick 0.25). The quote counts as usable when any one price is
        /// positive; for example bid 0, ask 0, last 12.5 returns true.
        /// </summary>
        public static bool Read(Instrument instrument, out decimal bid, out decimal ask, out decimal last, out decimal tick)
        {
            bid = ask = last = 0m;
            tick = 0.01m;
            if (instrument == null)
            {
                return false;
            }
            bid = instrument.Bid;
            ask = instrument.Ask;
            last = instrument.Last;
            if (instrument.MinMove.HasValue && instrument.MinMove.Value > 0d)
            {
                tick = (decimal)instrument.MinMove.Value;
            }
            return bid > 0m || ask > 0m || last > 0m;
        }
    }

    internal sealed class RobotJournal : IMoneyMachineJournal
    {
        private readonly Robot _robot;
        public RobotJournal(Robot robot) { _robot = robot; }

        /// <summary>
        /// The line goes to the robot's message list only when a robot exists, but it is always
        /// added to the process-wide journal log.
        /// </summary>
        public void Write(Account account, string message)
        {
            _robot?.AddMoneyMachineMessage(account, message);
            MoneyMachineJournalLog.Add(account, message);
        }
    }

    internal sealed class PositionsGridHost : IMoneyMachineHost
    {
        private readonly PositionsGrid _grid;
        public PositionsGridHost(PositionsGrid grid) { _grid = grid; }

        public bool IsAlive { get { return _grid != null && !_grid.IsDisposed; } }

        /// <summary>
        /// When the grid is gone, the action is dropped without running. Callers get no signal that
        /// it was skipped.
        /// </summary>
        public void Invoke(Action action)
        {
            if (IsAlive)
            {
                MiscHelper.InvokeIfRequired(_grid, new MethodInvoker(() => action()));
            }
        }

        public void BeginInvoke(Action action)
        {
            if (IsAlive)
            {
                MiscHelper.BeginInvokeIfRequired(_grid, new MethodInvoker(() => action()));
            }
        }

        public void Activate()
        {
            if (!IsAlive)
            {
                return;
            }
            // Only a parent of type WindowDocumentDock is activated; any other parent form is left
            // as it is.
            Form dock = _grid.ParentForm;
            if (dock is WindowDocumentDock)
            {
                MiscHelper.BeginInvokeIfRequired(dock, new MethodInvoker(() => dock.Activate()));
            }
        }

        public void SessionStarted()
        {
            if (IsAlive)
            {
                _grid.MoneyMachineStarted();
            }
        }

        // The grid's start/stop toggle takes a forced stop, not the running state: a session that
        // runs on (a broker disconnect) leaves the grid showing it running; a stopped one is
        // toggled off there.
        public void SetRunning(bool running) { if (IsAlive && !running) _grid.StartStopMoneyMachine(); }
        public void PendingStatusChanged() { if (IsAlive) _grid.UpdateMoneyMachinePendingStatus(); }
        public void StartCountdown() { if (IsAlive) _grid.StartMoneyMachineCountdownTimer(); }
        /// <summary>
        /// Reads false once the grid is disposed.
        /// </summary>
        public bool RaceLoadAborted { get { return IsAlive && _grid.RaceCloudLinkLoadAborted; } }

        public void CloseExitPrompts(string symbol)
        {
            if (IsAlive)
            {
                _grid.CloseMoneyMachineExitPositionForms(symbol);
            }
        }

        /// <summary>
        /// With no grid to host the dialog, the request is settled through StopNewTrades. None of
        /// its other actions run.
        /// </summary>
        public void ShowLossCheckPrompt(LossCheckRequest r)
        {
            if (r == null)
            {
                return;
            }
            if (!IsAlive)
            {
                r.StopNewTrades?.Invoke();
                return;
            }
            // The dialog opens asynchronously, so this returns before the user answers.
            BeginInvoke(delegate { MmLossCheckDialog.Show(_grid, r); });
        }

        public void ShowExitPrompt(ExitPromptRequest r)
        {
            // Unlike the loss check, an exit prompt with no grid is dropped and none of its
            // actions run.
            if (!IsAlive || r == null)
            {
                return;
            }
            _grid.ShowMoneyMachineExitPositionForm(r.Symbol, r.IsLong, r.Shares, r.MinutesInPosition,
                r.PercentGainLoss, r.UnrealizedProfit, r.SecondsToRespond, r.ExitPosition, r.StayInPosition,
                r.TightenStop, r.ForcedStopPriceUpdated);
        }
    }

    internal sealed class RobotPositionBook : IPositionBook
    {
        private readonly Robot _robot;
        public RobotPositionBook(Robot robot) { _robot = robot; }

        private List<Position> Snapshot()
        {
            // Each query works on a fresh copy of the robot's list. A null robot yields an empty
            // list.
            return _robot != null ? _robot.PositionsList.ToList() : new List<Position>();
        }

        public Position Find(string symbol, AccountKey account)
        {
            // Returns the first match for the symbol and account, whatever its share count,
            // including a flat position.
            return Snapshot().FirstOrDefault(p => p.Symbol == symbol && account.Matches(p.Account));
        }

        public List<Position> Open(AccountKey account)
        {
            return Snapshot().Where(p => p.Shares != 0 && account.Matches(p.Account)).ToList();
        }

        public List<Position> Flat(AccountKey account)
        {
            return Snapshot().Where(p => p.Shares == 0 && account.Matches(p.Account)).ToList();
        }

        public List<Position> All()
        {
            return Snapshot();
        }
    }

    internal sealed class RobotOrderBook : IOrderBook
    {
        private readonly Robot _robot;
        public RobotOrderBook(Robot robot) { _robot = robot; }

        public bool HasOpenOrder(string symbol, AccountKey account, decimal shares, TradeType tradeType)
        {
            // Either side matches. The order must have exactly these shares and this trade type,
            // be in Submitted status and have the "Money Machine" entry method.
            return Snapshot().Any(o => Matches(o, symbol, account, shares, tradeType));
        }

        public bool HasOpenOrder(string symbol, AccountKey account, bool buy, decimal shares, TradeType tradeType)
        {
            return Snapshot().Any(o => o.Buy == buy && Matches(o, symbol, account, shares, tradeType));
        }

        public bool HasAnyOpenOrder(string symbol, AccountKey account)
        {
            // Only Submitted "Money Machine" orders count here, while HasAnyWorkingOrder below
            // accepts any entry method whose status MoneyMachineOrders.IsWorking accepts.
            return Snapshot().Any(o => o.Symbol == symbol && account.Matches(o.Account) &&
                o.Status == TradeOrderStatus.Submitted && o.EntryMethod == "Money Machine");
        }

        public bool HasAnyWorkingOrder(string symbol, AccountKey account)
        {
            return Snapshot().Any(o => o.Symbol == symbol && account.Matches(o.Account) &&
                MoneyMachineOrders.IsWorking(o.Status));
        }

        public bool HasPartFilledOrder(string symbol, AccountKey account, bool buy)
        {
            // An order counts when it is partly filled, either by status or by FilledShares above
            // 0, is still working and is a "Money Machine" entry.
            return Snapshot().Any(o => o.Buy == buy && o.Symbol == symbol && account.Matches(o.Account) &&
                (TradeOrderStatus.PartiallyFilled == o.Status || o.FilledShares > 0) &&
                MoneyMachineOrders.IsWorking(o.Status) && o.EntryMethod == "Money Machine");
        }

        public List<TradeOrder> OrdersFor(string symbol, AccountKey account)
        {
            // Orders of every status and entry method are returned; null entries are skipped.
            return Snapshot().Where(o => o != null && o.Symbol == symbol && account.Matches(o.Account)).ToList();
        }

        private List<TradeOrder> Snapshot()
        {
            return _robot != null ? _robot.OrdersList.ToList() : new List<TradeOrder>();
        }

        private static bool Matches(TradeOrder order, string symbol, AccountKey account, decimal shares, TradeType tradeType)
        {
            return order.Symbol == symbol && account.Matches(order.Account) && order.Shares == shares &&
                order.TradeType == tradeType && order.Status == TradeOrderStatus.Submitted &&
                order.EntryMethod == "Money Machine";
        }
    }

    internal sealed class RobotAccountBook : IAccountBook
    {
        private readonly Robot _robot;
        public RobotAccountBook(Robot robot) { _robot = robot; }

        public Account Find(AccountKey account)
        {
            // Returns null when there is no robot or no account matches.
            return _robot?.AccountsList.ToList().FirstOrDefault(a => account.Matches(a));
        }
    }
}
