/*
 * Shared enumerations with fixed numbers, several of which give a second or third name to an
 * existing value so that different terms map onto one number. Because an alias is the same value,
 * a switch may list only one of the names per value, and ToString on such a value can return any
 * of them.
 */
namespace EvvoTia
{
    public enum AccountUpdateType
    {
        AccountValue = 0,
        BuyingPower = 1,
        BuyingPowerInUse = 2,
        RealizedProfit = 3,
        UnrealizedProfit = 4,
        AvailableFunds = 5,
        /// <summary>IB reports the account value as its net liquidation.</summary>
        NetLiquidation = AccountValue,
        /// <summary>QuadaRo reports the account value as its cash balance.</summary>
        CashBalance = AccountValue,
        /// <summary>The paper broker's name for the realized profit.</summary>
        ClosedProfit = RealizedProfit,
        /// <summary>The paper broker's name for the unrealized profit.</summary>
        OpenProfit = UnrealizedProfit,
    }

    public enum AiTradingMode
    {
        RiskOff = 0,
        RiskOn = 1,
    }

    public enum BrokerManagerWidget
    {
        Strategies = 0,
        Positions = 1,
        Orders = 2,
        Executions = 3,
        Messages = 4,
        Accounts = 5,
        Summary = 6,
        Holly = 7,
        Calendar = 8,
        Performance = 9,
        DailyProfitLossSummaryChart = 10,
        DailyProfitLossDetailChart = 11,
        MoneyMachineMessages = 12,
        MoneyMachineTreemapChart = 13,
        /// <summary>The strategy grid, under the names some pieces use for it.</summary>
        StrategyManager = Strategies,
        /// <summary>
        /// Strategies, StrategyManager and TradingStrategies are all 0, so code comparing against
        /// any of them matches the same widget.
        /// </summary>
        TradingStrategies = Strategies,
    }

    public enum BrokerManagerWidgetStartType
    {
        Window = 0,
        Tab = 1,
    }

    public enum CommissionType
    {
        PerShare = 0,
        PerTrade = 1,
    }

    public enum LoadStrategyFromCloudType
    {
        ReplaceAll = 0,
        Add = 1,
        ReplaceByName = 2,
        /// <summary>
        /// Replace is ReplaceAll, not ReplaceByName.
        /// </summary>
        Replace = ReplaceAll,
    }

    public enum PositionTypeFilter
    {
        Open = 0,
        Closed = 1,
        Long = 2,
        Short = 3,
    }

    public enum SignalStatus
    {
        None = 0,
        Sent = 1,
        Filled = 2,
        PartiallyFilled = 3,
        Exited = 4,
    }

    public enum TradeEntryLimitOffsetType
    {
        Dollars = 0,
        Percent = 1,
    }

    public enum TradeEntryLimitReference
    {
        Last = 0,
        Filter = 1,
        /// <summary>The limit is offset from the last trade price.</summary>
        LastTradePrice = Last,
        /// <summary>
        /// Offset also means Last, so Filter at 1 is the only other reference.
        /// </summary>
        Offset = Last,
    }

    public enum TradeEntryType
    {
        Limit = 0,
        Market = 1,
        StopLimit = 2,
        Stop = 3,
    }

    /// <summary>
    /// The numbers do not follow an order's lifecycle: PendingSubmit is 11 and Staged 12, after
    /// Filled at 10, so a range test such as status &lt; Filled does not mean not yet filled.
    /// </summary>
    public enum TradeOrderStatus
    {
        None = 0,
        Rejected = 1,
        PendingCancel = 2,
        Canceled = 3,
        Held = 4,
        Accepted = 5,
        New = 6,
        Queued = 7,
        Submitted = 8,
        PartiallyFilled = 9,
        Filled = 10,
        PendingSubmit = 11,
        Staged = 12,
        Unknown = 13,
        /// <summary>The brokers' other names for the states above.</summary>
        Cancelled = Canceled,
        Failed = Rejected,
        Partial = PartiallyFilled,
        PartFilled = PartiallyFilled,
        PreSubmitted = New,
        Placed = Submitted,
        Open = Submitted,
    }

    public enum TradePositionSizing
    {
        FixedShares = 0,
        FixedDollars = 1,
        BasedOnStopLoss = 2,
        Fraction = 3,
        /// <summary>
        /// These let either spelling parse to the same value, e.g. Enum.Parse of Dollars gives
        /// FixedDollars, which is 1.
        /// </summary>
        Share = FixedShares,
        Dollar = FixedDollars,
        Dollars = FixedDollars,
    }

    public enum TradeSource
    {
        Auto = 0,
        Custom = 1,
    }

    public enum TradeTimeStopType
    {
        None = 0,
        TimeOfDay = 1,
        TimeAfterSignal = 2,
        AtOpenDays = 3,
        AtCloseDays = 4,
        /// <summary>
        /// Disabled and None are both 0, which is also what an unset TradeTimeStopType holds.
        /// </summary>
        Disabled = None,
    }
}
