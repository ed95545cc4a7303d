using System;
using System.Drawing;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The definition of one quick trade button of Brokerage Plus: its label and colours, which
    /// positions it acts on, the order it sends (side, type, quantity and its units, price, time
    /// in force), and the stop loss, profit target and time stop that go with it. The program
    /// keeps its buttons (GuiEnvironment.BPlus*Buttons) as JSON in the user's settings.
    /// </summary>
    public class QuickButtonSetup
    {
        /// <summary>
        /// Tells buttons apart: the active copy of a button is found by it. A new button gets a
        /// new one.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString("N");

        public string ButtonName { get; set; } = "";
        public Color BackgroundColor { get; set; } = SystemColors.Control;
        public Color TextColor { get; set; } = SystemColors.ControlText;

        /// <summary>
        /// One of the program's own buttons, which the user cannot delete.
        /// </summary>
        public bool DefaultButton { get; set; }

        /// <summary>
        /// "Selected Positions", "All Positions", "Long Positions", "Short Positions" or
        /// "Symbol Linking".
        /// </summary>
        public string OrderApplyTo { get; set; } = "Selected Positions";

        /// <summary>
        /// "Buy", "Sell" or "Reverse".
        /// </summary>
        public string OrderSide { get; set; } = "Buy";

        /// <summary>
        /// "Market", "Limit", "Stop" or "Stop Limit".
        /// </summary>
        public string OrderType { get; set; } = "Market";

        /// <summary>
        /// How much: a number of OrderQuantityUnits.
        /// </summary>
        public decimal OrderQuantity { get; set; } = 1;

        /// <summary>
        /// "Position", "1/2 Pos.", "1/4 Pos.", "Shares" or "Dollars".
        /// </summary>
        public string OrderQuantityUnits { get; set; } = "Shares";

        /// <summary>
        /// The price of a limit or stop order: "Last", "Bid", "Ask" or "Prompt" (ask the user).
        /// </summary>
        public string OrderDefaultPrice { get; set; } = "Last";

        /// <summary>
        /// For a stop limit order, how far the limit lies from the stop price.
        /// </summary>
        public decimal OrderLimitPriceOffset { get; set; }

        /// <summary>
        /// The time in force: "Day", "GTC" ... or "Custom" (TIFCustomValue TIFCustomIncrement).
        /// </summary>
        public string TIFSetting { get; set; } = "Day";
        public int TIFCustomValue { get; set; }

        /// <summary>
        /// "Seconds", "Minutes", "Hours" or "Days".
        /// </summary>
        public string TIFCustomIncrement { get; set; } = "Minutes";
        public bool TIFFillAfterHours { get; set; }

        public bool StopLoss { get; set; }

        /// <summary>
        /// "$" (StopLossValue is dollars) or "%" (a percentage of the price).
        /// </summary>
        public string StopLossType { get; set; } = "$";
        public decimal StopLossValue { get; set; }

        public bool ProfitTarget { get; set; }

        /// <summary>
        /// "$" (ProfitTargetValue is dollars) or "%" (a percentage of the price).
        /// </summary>
        public string ProfitTargetType { get; set; } = "$";
        public decimal ProfitTargetValue { get; set; }

        /// <summary>
        /// "After Open" or "Before Close": when TimeStopMinutes is above 0, the position is
        /// closed that many minutes after the open or before the close, TimeStopDays days on.
        /// </summary>
        public string TimeStopSetting { get; set; } = "Before Close";
        public int TimeStopMinutes { get; set; }
        public int TimeStopDays { get; set; }

        /// <summary>
        /// A new button with the same settings (and a new ID).
        /// </summary>
        public QuickButtonSetup Copy()
        {
            QuickButtonSetup copy = (QuickButtonSetup)MemberwiseClone();
            copy.ID = Guid.NewGuid().ToString("N");
            return copy;
        }
    }
}
