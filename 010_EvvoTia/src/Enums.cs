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
    }

    public enum TradeEntryType
    {
        Limit = 0,
        Market = 1,
        StopLimit = 2,
        Stop = 3,
    }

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
    }

    public enum TradePositionSizing
    {
        FixedShares = 0,
        FixedDollars = 1,
        BasedOnStopLoss = 2,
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
    }
}
