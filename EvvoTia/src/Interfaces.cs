/*
 * Contracts between the trading host and its broker connections, order-entry controls, exits and
 * saved parts. IBroker is the main broker contract: commands such as SubmitOrder, Connect and
 * StartMarketFeed go in, and its events report connections, orders, executions, accounts and
 * positions. Smaller single-purpose interfaces such as IReconnectsQuietly, IReportsOrdersInFlight,
 * IPositionAudit and IUnregistersUser declare extra abilities a class can add beside it, and
 * ITradingHost offers the account, position and instrument lookups plus the Invoke helpers the
 * other parts call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public interface IAdvancedExit
    {
        Position Position { get; set; }
        bool Triggered { get; }
        void Evaluate();
    }

    public interface IBroker
    {
        void BrokerInit();
        string Name();
        string InternalCode();
        event ConnectedEventHandler Connected;
        event DisconnectedEventHandler Disconnected;
        event MessageSentHandler MessageSent;
        event OrderSentHandler OrderCreated;
        event OrderUpdatedHandler OrderUpdated;
        event ExecutionReportedHandler ExecutionReported;
        event AccountReceivedHandler AccountReceived;
        event AccountsCompleteHandler AccountsComplete;
        event PositionUpdatedHandler PositionUpdated;
        event PositionsEndHandler PositionsEnd;
        event ExecutionsEndHandler ExecutionsEnd;
        event AccountDownloadHandler AccountDownload;
        event CommissionReportedHandler CommissionReported;
        event AccountUpdatedHandler AccountUpdated;
        event OcaGroupReceivedHandler OcaGroupReceived;
        event DebugStatusChangedHandler DebugStatusChanged;
        event AllocationProfilesReceivedHandler AllocationProfilesReceived;
        event PriceTickHandler PriceTick;
        /// <summary>
        /// Defaults here come from the interface: a call made through an IBroker reference with
        /// arguments omitted passes nulls, default(TradeOrderSource), secType STK and timeInForce
        /// GTC, whatever defaults the implementing class declares.
        /// </summary>
        void SubmitOrder(Account account, string symbol, bool buy, TradeType tradeType, decimal shares, decimal? limitPrice = null, decimal? stopPrice = null, TradingStrategy strategy = null, DateTime? goodAfterTime = null, int? localOrderId = null, OcaGroup ocaGroup = null, DateTime? goodUntilTime = null, List<TradeOrder> exitOrders = null, TradeOrderSource source = default(TradeOrderSource), string secType = "STK", string timeInForce = "GTC");
        /// <summary>
        /// Same parameter types as AddPositionHandler, so this method can be hooked to an event of
        /// that type.
        /// </summary>
        void AddPosition(Account account, string symbol, double avgPrice, DateTime entryTime, short isLong, int shares);
        void SubmitOrders(Account account, Instrument instrument, RowData rowData, TradingStrategy strategy);
        void CancelOrder(TradeOrder order, TradeOrderSource source);
        void ModifyOrder(TradeOrder order);
        void AddAccount(string name, int value);
        void DeleteAccount(int accountId);
        bool IsConnected();
        bool Connect();
        Image ImageOff();
        Image ImageOn();
        Image Image();
        Image ImageSettings();
        Image ImageReporting();
        bool HasSettings();
        bool HasReporting();
        bool HasPaperTrading();
        void ShowSettings();
        void ShowReporting();
        void AuthenticationToken(string token);
        void SetAuthenticationTokenResponse(bool success);
        void ResetConnection();
        void BrokerLoaded();
        bool Disconnect();
        void StartMarketFeed(Instrument instrument);
        void StopMarketFeed(Instrument instrument);
        void InstrumentUpdate(Instrument instrument);
        void ChangeDebugStatus(bool enabled);
        bool ProvidesPositionPL();
        bool ProvidesPreviousDayUnrealizedProfit();
        bool SupportsImmediateReversal();
        bool SupportsAllocationProfiles();
        void RobotClosing();
        void SetDefaultAccount(Account account);
    }

    /// <summary>
    /// Repeats BrokerInit and Name with IBroker's exact signatures, so a class implementing both
    /// interfaces meets both with one public method each.
    /// </summary>
    public interface IBrokerInit
    {
        void BrokerInit();
        string Name();
    }

    public interface IConnectionClosed
    {
        void ConnectionClosed();
    }

    public interface IOrderEntryControl
    {
        Account OrderAccount { get; set; }
        TradeType TradeType { get; }
        string Symbol { get; }
        string TimeInForce { get; set; }
        string StopLossFilter { get; }
        string TargetOrderFilter { get; }
        int LimitGoodForSeconds { get; set; }
        bool Buy { get; set; }
        bool FillPrePostMarket { get; }
        DateTime? TimeStop { get; set; }
        DateTime? GoodUntilTime { get; set; }
        /// <summary>
        /// Shares, Price and StopPrice are nullable and settable, while StopLossStopPrice and
        /// TargetOrderPrice are plain read-only decimals, so those two always have a value to read.
        /// </summary>
        decimal? Shares { get; set; }
        decimal? Price { get; set; }
        decimal? StopPrice { get; set; }
        decimal StopLossStopPrice { get; }
        decimal TargetOrderPrice { get; }
        TradeStopLossType StopLossTradeStopLossType { get; }
        TradeStopLossType TargetOrderTradeStopLossType { get; }
    }

    public interface IPositionAudit
    {
        /// <summary>
        /// The audit hands back its holdings through the done callback rather than a return value,
        /// so the results are only at hand where done is invoked.
        /// </summary>
        void AuditPositions(Action<List<AuditedHolding>> done);
        void CorrectPosition(Account account, string symbol, int shares);
    }

    public interface IReconnectsQuietly
    {
        /// <summary>
        /// An implementation must assign needsSignIn on every path before returning, including when
        /// it returns true.
        /// </summary>
        bool ReconnectQuietly(out bool needsSignIn);
    }

    public interface IReportsOrdersInFlight
    {
        IList<string> SymbolsInFlight { get; }
        string ReportOrdersInFlight();
    }

    public interface IRobotHelper
    {
        event TradeSignalHandler TradeSignal;
        List<ICandleDataHandler> CandleDataHandlers();
        void HandleExecution(TradeExecution tradeExecution, TradeOrder tradeOrder);
    }

    public interface IRobotSaveable
    {
        void Restore(XmlNode source);
        void Save(XmlNode destination);
    }

    public interface ITradingHost
    {
        /// <summary>
        /// Three overloads: by name alone, by broker and name, or by broker and numeric id, the
        /// same pair RemoveAccount takes.
        /// </summary>
        Account GetAccount(string accountName);
        Account GetAccount(IBroker broker, string accountName);
        Account GetAccount(IBroker broker, int accountId);
        /// <summary>
        /// secType defaults to STK here and in GetInstrument, so stock lookups can omit it; any
        /// other security type must be passed.
        /// </summary>
        Position GetPosition(string symbol, IBroker broker, Account account, string secType = "STK");
        void RemovePositionFromPendingActionsList(Position position);
        void RemoveAccount(IBroker broker, int accountId);
        Instrument GetInstrument(string symbol, string secType = "STK");
        void BeginInvokeIfRequired(Action action);
        void InvokeIfRequired(Action action);
        string Username { get; }
    }

    public interface IUnregistersUser
    {
        void UnregisterUser();
    }
}
