namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// Which kind of window a configuration is for. It picks the filters and the form of the config string
    /// that the server offers (ConfigurationWindowManager.LoadFromServer) and the editor that a
    /// ConfigWindowWrapper shows.
    /// </summary>
    public enum ConfigurationType
    {
        /// <summary>An alert window: alert types plus filters, streamed alerts.</summary>
        Alerts,
        /// <summary>A top list: filters plus a sort, a ranked list.</summary>
        TopList,
        /// <summary>A list of symbols given by filters, as the money machine enters from.</summary>
        List,
        /// <summary>The entry scan of a trading strategy.</summary>
        Scan,
        /// <summary>The scanner whose filters give a money machine's filter codes.</summary>
        Scanner,
        /// <summary>The trading strategies' filters (formula filters).</summary>
        Strategies,
        /// <summary>The general configuration: every filter.</summary>
        Configuration,
        /// <summary>A custom column of a strategy grid.</summary>
        CustomColumn,
        /// <summary>The columns of the positions grid.</summary>
        POSITIONS,
        /// <summary>The columns of the accounts grid.</summary>
        CIW_COLUMN_CONFIG,
        /// <summary>The columns of the AI strategy grid.</summary>
        AiGrid,
        /// <summary>The columns of the AI strategy trades window.</summary>
        AI_STRATEGY_TRADES
    }
}
