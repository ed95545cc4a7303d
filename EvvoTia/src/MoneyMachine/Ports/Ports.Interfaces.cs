/*
 * Port interfaces through which the money-machine code reaches accounts, positions, orders, guard
 * stops, the journal, its host and its window. The books are keyed by AccountKey, and
 * IAccountBook.Find turns such a key into the Account that the guard-stop, journal and window
 * calls take.
 */
using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine.Ports
{
    public interface IAccountBook
    {
        Account Find(AccountKey account);
    }

    public interface IMoneyMachineAlertSource
    {
        string Description { get; }
        void Start(Action<List<RowData>> onRows);
        void Stop();
    }

    public interface IMoneyMachineGuardStops
    {
        List<CalrarelExitRules.Guard> GuardStops(Account account);
        void PlaceGuard(Account account, string symbol, bool buy, decimal shares, decimal stopPrice, string timeInForce);
        void MoveGuard(Account account, string orderId, decimal stopPrice, decimal shares);
        void CancelGuard(Account account, string orderId);
    }

    /// <summary>
    /// IsAlive and RaceLoadAborted are the only readable state; the rest are calls made into the
    /// host, including Invoke and BeginInvoke for handing it work.
    /// </summary>
    public interface IMoneyMachineHost
    {
        bool IsAlive { get; }
        void Invoke(Action action);
        void BeginInvoke(Action action);
        void Activate();
        void SessionStarted();
        void SetRunning(bool running);
        void PendingStatusChanged();
        void StartCountdown();
        bool RaceLoadAborted { get; }
        void CloseExitPrompts(string symbol);
        void ShowExitPrompt(ExitPromptRequest request);
        void ShowLossCheckPrompt(LossCheckRequest request);
    }

    public interface IMoneyMachineJournal
    {
        void Write(Account account, string message);
    }

    public interface IMoneyMachineWindow
    {
        bool BrokerInitializing();
        void Submit(string symbol, Account account, TradeType tradeType, bool buy, decimal shares, MoneyMachineEntryOptions entry);
        void Cancel(string symbol, Account account, TradeType tradeType, bool buy, decimal shares);
        /// <summary>
        /// TryGetQuote follows the Try pattern: the bool reports success, and the implementation
        /// must assign all four out values even when it fails.
        /// </summary>
        bool TryGetQuote(string symbol, out decimal bid, out decimal ask, out decimal last, out decimal tick);
        MoneyMachineTreemapControl GetTreemap(string accountName);
        void ShowTreemap(string accountName);
        void ShowMessages();
    }

    public interface IOrderBook
    {
        /// <summary>
        /// Two overloads: the second adds a buy flag to the symbol, account, shares and trade type
        /// of the first.
        /// </summary>
        bool HasOpenOrder(string symbol, AccountKey account, decimal shares, TradeType tradeType);
        bool HasOpenOrder(string symbol, AccountKey account, bool buy, decimal shares, TradeType tradeType);
        bool HasAnyOpenOrder(string symbol, AccountKey account);
        bool HasAnyWorkingOrder(string symbol, AccountKey account);
        bool HasPartFilledOrder(string symbol, AccountKey account, bool buy);
        List<TradeOrder> OrdersFor(string symbol, AccountKey account);
    }

    public interface IPositionBook
    {
        Position Find(string symbol, AccountKey account);
        List<Position> Open(AccountKey account);
        List<Position> Flat(AccountKey account);
        List<Position> All();
    }
}
