using System;
using System.Drawing;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One quick trade button of Brokerage Plus: its label and colours, and the order it sends
    /// (side, type, quantity in OrderQuantityUnits, price, time in force, stop loss, profit
    /// target and time stop), to the selected positions or to the symbol (OrderApplyTo). The
    /// user's buttons are kept as JSON in the user's settings (GuiEnvironment.BPlus*Buttons).
    /// </summary>
    public class QuickButtonSetup
    {
        /// <summary>Tells buttons apart, also after a copy is edited.</summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public string ButtonName { get; set; } = "";
        public Color BackgroundColor { get; set; } = Color.LightGray;
        public Color TextColor { get; set; } = Color.Black;

        /// <summary>A button that ships with the program.</summary>
        public bool DefaultButton { get; set; }

        /// <summary>"Selected Positions" or the symbol of the ticket.</summary>
        public string OrderApplyTo { get; set; } = "Selected Positions";

        /// <summary>"Buy", "Sell" or "Reverse".</summary>
        public string OrderSide { get; set; } = "Buy";

        /// <summary>"Market", "Limit", "Stop", "Stop Limit".</summary>
        public string OrderType { get; set; } = "Market";

        public decimal OrderQuantity { get; set; }

        /// <summary>"Shares", "Dollars", "Position", "1/2 Pos." ...</summary>
        public string OrderQuantityUnits { get; set; } = "Shares";

        /// <summary>The price a limit order starts from: "Last", "Bid", "Ask".</summary>
        public string OrderDefaultPrice { get; set; } = "Last";
        public decimal OrderLimitPriceOffset { get; set; }

        public string TIFSetting { get; set; } = "Day";
        public int TIFCustomValue { get; set; }
        public string TIFCustomIncrement { get; set; } = "Minutes";
        public bool TIFFillAfterHours { get; set; }

        public bool StopLoss { get; set; }
        public decimal StopLossValue { get; set; }

        /// <summary>"$" or "%".</summary>
        public string StopLossType { get; set; } = "$";

        public bool ProfitTarget { get; set; }
        public decimal ProfitTargetValue { get; set; }
        public string ProfitTargetType { get; set; } = "$";

        public int TimeStopMinutes { get; set; }
        public string TimeStopSetting { get; set; } = "After Open";
        public int TimeStopDays { get; set; }

        /// <summary>
        /// A copy with the same ID, to edit without touching the original.
        /// </summary>
        public QuickButtonSetup Copy()
        {
            return (QuickButtonSetup)MemberwiseClone();
        }
    }
}
