using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// An order with its bracket (profit target and stop loss) that the user placed on a chart,
    /// handed to the Robot through GuiEnvironment.ChartBracketOrderTradeInitiated.
    /// </summary>
    public class ChartBracketOrderEntryModel
    {
        public string Symbol { get; set; }
        public bool IsBuy { get; set; }

        /// <summary>"LMT"/"limit", "STP"/"stop" or "MKT"/"market".</summary>
        public string OrderType { get; set; }

        /// <summary>The limit or stop price; none for a market order.</summary>
        public double? Price { get; set; }

        /// <summary>Shares, or dollars when QuoteType is "dollars".</summary>
        public double QuoteQuantity { get; set; }
        public string QuoteType { get; set; }

        /// <summary>"day" or "week".</summary>
        public string Tif { get; set; }

        public string AccountName { get; set; }
        public string OcaGroup { get; set; }
        public TradeOrderSource? Source { get; set; }

        /// <summary>Send without showing the order first; null leaves it to the user's setting.</summary>
        public bool? AutoSend { get; set; }

        /// <summary>Runs when the user cancels the confirmation, to trade at once instead.</summary>
        public Action OnCanceledExecuteTradeImmediately { get; set; }

        public double TargetOrderPrice { get; set; }
        public string TargetOrderFilter { get; set; }
        public TradeStopLossType TargetOrderTradeStopLossType { get; set; }

        public double StopLossStopPrice { get; set; }
        public string StopLossFilter { get; set; }
        public TradeStopLossType StopLossTradeStopLossType { get; set; }
    }
}
