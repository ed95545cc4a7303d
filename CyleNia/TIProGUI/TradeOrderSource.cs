namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Where an order came from: a button, a window, a strategy, the Money Machine, the
    /// program itself ... Brokers and logs tell orders apart by it. The parts spell some
    /// sources in several ways; each spelling is an alias with the value of its source.
    /// </summary>
    public enum TradeOrderSource
    {
        Unknown = 0,
        SOURCE_UNKNOWN = Unknown,
        None,

        // Buttons of the positions grid, the order entry and Brokerage+.
        button,
        ButtonDouble,
        Double = ButtonDouble,
        button_double = ButtonDouble,
        ButtonHalf,
        Half = ButtonHalf,
        button_half = ButtonHalf,
        ButtonReverse,
        Reverse = ButtonReverse,
        button_reverse = ButtonReverse,
        ButtonFlatten,
        Flatten = ButtonFlatten,
        CloseButton,
        OnAfterMarketButton,
        QuickButtonPositionGrid,

        // The user, through a window.
        User,
        UserInterface,
        DirectFromWindow,
        MANUAL_TIPRO,
        MANUAL_BROKERAGE_PLUS_SHORTCUT,
        ai_manual,
        Chart,
        OrderChart,
        LimitOrderMatrix,
        BPlusV2,
        LOCK_POSITION,

        // Automatic trading.
        Auto,
        Automatic,
        AutoTrading,
        ALERTS_TRADING,
        Robot,
        Strategy,
        TradingStrategy,
        StrategyStop,
        StrategyTarget,
        StrategyTimeExit,
        MoneyMachine,
        TradeRS,
        UmmStop,
        UmmTakeProfit,
        UmmCancelAllOrders,
        TIPRO_ENGINE_STOP_LOSS,
        TIPRO_ENGINE_TAKE_PROFIT,
        TIPRO_ENGINE_TIME_STOP,
        AutoStopPeggingExt,

        // The program itself.
        DirectFromProgram,
        ProgramInvalidPriceBreach,
        ForceToClose,
        Halt,
        RestoreOrders,
        CYLENIA_UNENTERED_ORDERS
    }
}
