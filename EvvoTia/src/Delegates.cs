/*
 * Delegate types for the events the trading code raises and handles. Every IBroker event type
 * except PriceTickHandler carries the raising broker as its first argument, so one handler can
 * serve several brokers and tell them apart. The remaining types pass order-entry controls, tabs,
 * positions, signal rows or strategies directly.
 */
using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// AccountDownloadHandler and AccountReceivedHandler have the same parameters but are distinct
    /// delegate types, so an instance of one cannot be assigned to an event of the other without
    /// wrapping it; a method group fits either.
    /// </summary>
    public delegate void AccountDownloadHandler(IBroker broker, Account account);
    public delegate void AccountReceivedHandler(IBroker broker, Account account);
    /// <summary>
    /// A handler switching on accountUpdateType sees NetLiquidation and CashBalance as AccountValue
    /// and ClosedProfit as RealizedProfit, because those names share numbers.
    /// </summary>
    public delegate void AccountUpdatedHandler(IBroker broker, Account account, AccountUpdateType accountUpdateType, double value);
    public delegate void AccountsCompleteHandler(IBroker broker);
    public delegate void AddPositionHandler(Account account, string symbol, double avg_price, DateTime entryTime, short isLong, int shares);
    public delegate void AdvancedExitTriggeredHandler(RowData rowData);
    public delegate void AllocationProfilesReceivedHandler(IBroker broker, List<string> profiles);
    public delegate void CancelOrdersHandler(Instrument instrument, TradeOrderSource tradeOrderSource);
    public delegate void CommissionReportedHandler(IBroker broker, string execId, double commission, double realizedPnl);
    public delegate void ConnectedEventHandler(IBroker broker);
    public delegate void CreatePositionQuickButtonHandler(string symbol, Account account, QuickButtonSetup quickButtonSetup, TradeOrderSource source);
    public delegate void DebugStatusChangedHandler(IBroker broker, bool enabled);
    public delegate void DisconnectedEventHandler(IBroker broker);
    public delegate void ExecutionReportedHandler(IBroker broker, TradeExecution tradeExecution, TradeOrder tradeOrder);
    public delegate void ExecutionsEndHandler(IBroker broker);
    public delegate void LimitOutHandler(Position position, decimal offset);
    public delegate void ManagedAccountsHandler(IBroker broker, string[] managedAccounts);
    public delegate void MessageSentHandler(IBroker broker, string message, string source, bool recordUseCase);
    public delegate void ModifyPositionHandler(Position position, double percentage, TradeOrderSource source);
    public delegate void ModifyPositionQuickButtonHandler(Position position, QuickButtonSetup quickButtonSetup, TradeOrderSource source);
    public delegate void NewAlertHandler(RowData rowData, TradingStrategy strategy);
    public delegate void NewMonthSelectedHandler(DateTime selectedMonth);
    public delegate void OcaGroupReceivedHandler(IBroker broker, OcaGroup ocaGroup);
    /// <summary>
    /// IBroker exposes this type as its OrderCreated event, not as an event named OrderSent.
    /// </summary>
    public delegate void OrderSentHandler(IBroker broker, TradeOrder tradeOrder);
    public delegate void OrderUpdatedHandler(IBroker broker, TradeOrder tradeOrder);
    public delegate void PositionUpdatedHandler(IBroker broker, Position position);
    public delegate void PositionsEndHandler(IBroker broker);
    /// <summary>
    /// The STK default belongs to the delegate type: invoking through PriceTickHandler without the
    /// argument passes STK, whatever default a subscribed method declares.
    /// </summary>
    public delegate void PriceTickHandler(decimal price, Robot.PriceType priceType, string symbol, string secType = "STK");
    public delegate void RobotMessageSentHandler(string message, string source);
    public delegate void ShowStatusHandler(OrderEntry orderEntry, bool showStatus);
    /// <summary>
    /// The two SymbolEntered types differ only in the sender, OrderEntry against OrderEntryControl,
    /// as do the two TradeSubmitted types.
    /// </summary>
    public delegate void SymbolEnteredHandler(OrderEntry orderEntry, string symbol);
    public delegate void SymbolEnteredHandler2(OrderEntryControl orderEntryControl, string symbol);
    public delegate void TITabClosedHandler(TITab tiTab);
    public delegate void TITabSelectedHandler(TITab tiTab);
    public delegate void TradeSignalHandler(RowData rowData);
    public delegate void TradeStrategySignalInitiatedHandler(RowData rowData, TradingStrategy strategy);
    public delegate void TradeSubmittedHandler(OrderEntry orderEntry);
    public delegate void TradeSubmittedHandler2(OrderEntryControl orderEntryControl);
    public delegate void TradingStrategyUserChangedHandler(TradingStrategy strategy, string changeType);
}
