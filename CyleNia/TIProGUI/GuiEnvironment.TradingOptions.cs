using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The trading options the user chose (Options, order entry tab and the AI and Money Machine
    /// sizes). The main program sets them from the user's settings at start and when the options
    /// change; the order entry windows, the Robot and the AI windows read them.
    /// </summary>
    public static partial class GuiEnvironment
    {
        #region Sizing

        /// <summary>
        /// How the Money Machine sizes its positions. The other names of each choice are the
        /// names that its windows use for the same choice.
        /// </summary>
        public enum MMPositionSizing
        {
            /// <summary>A dollar amount a position.</summary>
            Dollars = 0,
            /// <summary>A number of shares a position.</summary>
            Shares = 1,
            DollarsPerTrade = Dollars,
            DollarAmount = Dollars,
            FIXED_POSITION_SIZE_DOLLARS = Dollars,
            ABS = Dollars,
            SharesPerTrade = Shares,
            WholeShares = Shares,
            ShareSizeAndSetTightStopPercent = Shares
        }

        /// <summary>
        /// How a trade of an AI strategy is sized. The other names of each choice are the names
        /// that its windows use for the same choice.
        /// </summary>
        public enum AiPositionSizing
        {
            /// <summary>AiSharesPerTrade shares.</summary>
            Shares = 0,
            /// <summary>AiDollarsPerTrade dollars.</summary>
            Dollars = 1,
            /// <summary>AiRiskDollars at risk down to the stop loss.</summary>
            Risk = 2,
            ByShares = Shares,
            ByDollars = Dollars,
            RiskDollars = Risk,
            RiskBased = Risk
        }

        public static MMPositionSizing MMPositionSizingMode { get; set; } = MMPositionSizing.Dollars;
        public static int MMPositionSize { get; set; } = MMDefaultPositionSize;

        /// <summary>
        /// The Money Machine size a new user starts with.
        /// </summary>
        public const int MMDefaultPositionSize = 1000;

        public static AiPositionSizing AiPositionSizingType { get; set; } = AiPositionSizing.Shares;
        public static int AiSharesPerTrade { get; set; } = 100;
        public static double AiDollarsPerTrade { get; set; } = 1000;
        public static double AiRiskDollars { get; set; } = 100;

        #endregion

        #region Order entry defaults

        public static bool OEPShowOrderConfirmationPopup { get; set; } = true;

        /// <summary>The quantity a new order starts with, in OEPDefaultOrderQuantityUnits.</summary>
        public static decimal OEPDefaultOrderQuantity { get; set; }

        /// <summary>"Shares" or "Dollars".</summary>
        public static string OEPDefaultOrderQuantityUnits { get; set; } = "Shares";

        /// <summary>A new order starts with the size of the open position in its symbol.</summary>
        public static bool OEPOrderMatchPositions { get; set; }

        /// <summary>The steps of the quantity box; 0 for the box's own.</summary>
        public static decimal OEPOrderIncrementDollars { get; set; }
        public static int OEPOrderIncrementShares { get; set; }

        /// <summary>"Buy", "Sell" or "Neutral".</summary>
        public static string OEPDefaultOrderSide { get; set; } = "Neutral";

        /// <summary>"Market", "Limit", "Stop", "Stop Limit".</summary>
        public static string OEPDefaultOrderType { get; set; } = "Market";

        /// <summary>The price a limit order starts from: "Last", "Bid", "Ask" or "None".</summary>
        public static string OEPDefaultOrderPrice { get; set; } = "Last";

        /// <summary>Dollars a limit order is placed away from OEPDefaultOrderPrice.</summary>
        public static decimal OEPDefaultLimitPriceOffset { get; set; }

        /// <summary>"Day", "GTC" ... or a custom time.</summary>
        public static string OEPDefaultTIFSetting { get; set; } = "Day";
        public static int OEPDefaultTIFCustomValue { get; set; }
        public static string OEPDefaultTIFCustomIncrement { get; set; } = "Minutes";
        public static bool OEPTIFFillAfterHours { get; set; }

        /// <summary>A time stop minutes "After Open" or "Before Close", days later.</summary>
        public static int OEPDefaultTimeStopMinutes { get; set; }
        public static string OEPDefaultTimeStopSetting { get; set; } = "After Open";
        public static int OEPDefaultTimeStopDays { get; set; }

        /// <summary>A stop loss of OEPDefaultStopLossValue, in "$" or "%".</summary>
        public static bool OEPStopLoss { get; set; }
        public static decimal OEPDefaultStopLossValue { get; set; }
        public static string OEPDefaultStopLossType { get; set; } = "$";

        /// <summary>A profit target of OEPDefaultProfitTargetValue, in "$" or "%".</summary>
        public static bool OEPProfitTarget { get; set; }
        public static decimal OEPDefaultProfitTargetValue { get; set; }
        public static string OEPDefaultProfitTargetType { get; set; } = "$";

        /// <summary>The largest order allowed; 0 for no limit.</summary>
        public static decimal OEPOrderMaximumDollars { get; set; }
        public static int OEPOrderMaximumShares { get; set; }

        /// <summary>
        /// Called when the default trade size changes (quantity, units, what changed it), so the
        /// main program saves it and the order windows follow.
        /// </summary>
        public static Action<decimal, string, string> OnDefaultTradeSizeUpdated;

        #endregion

        #region Brokerage Plus buttons

        /// <summary>
        /// The quick buttons: those shown, those the user made, and those that ship with the
        /// program (the main program fills them in).
        /// </summary>
        public static List<QuickButtonSetup> BPlusActiveButtons { get; set; } = new List<QuickButtonSetup>();
        public static List<QuickButtonSetup> BPlusCustomButtons { get; set; } = new List<QuickButtonSetup>();
        public static List<QuickButtonSetup> BPlusDefaultButtons { get; set; } = new List<QuickButtonSetup>();

        #endregion

        #region Robot options

        /// <summary>Reconnect the brokers that were connected when the Robot last closed.</summary>
        public static bool AutoReconnectBrokers { get; set; }

        /// <summary>Profit and loss use the last trade price rather than bid and ask.</summary>
        public static bool UseLastForPlCalculation { get; set; }

        #endregion
    }
}
