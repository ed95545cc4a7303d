/*
 * Holds the settings of one order as plain properties, so the same order data can be filled either
 * from an order entry control or from a chart bracket request. The first CreateFrom copies the
 * control's fields one to one. The second turns the bracket model's loose strings for order type,
 * time in force and quote type into typed values, and converts a dollar amount into shares through
 * the host's instrument lookup. That second path returns null when no share count can be found, so
 * callers must check the result.
 */
using System;
using System.Linq;
using CyleNia.TIProData;

namespace EvvoTia
{
    public class OrderEntryModel 
    {
        /*
        * This exists so the order entry form has the same API available in multiple different contexts, 
        * including within TImer scripts.  It can be a subset of the full order entry control API. 
        */
        public Account OrderAccount { get; set; }
        
        public TradeType TradeType { get; set; }
        
        public string Symbol { get; set; }
        
        public string TimeInForce { get; set; }
        
        public String StopLossFilter { get; set; }
        
        public String TargetOrderFilter { get; set; }
        
        public int LimitGoodForSeconds { get; set; }

        public bool Buy { get; set; }
        
        public bool FillPrePostMarket { get; set; }
        
        public DateTime? TimeStop { get; set; }
        
        public DateTime? GoodUntilTime { get; set; }
        
        public Nullable<decimal> Shares { get; set; }
        
        public Nullable<decimal> Price { get; set; }

        public Nullable<decimal> StopPrice { get; set; }

        public decimal StopLossStopPrice { get; set; }
        
        public decimal TargetOrderPrice { get; set; }
        
        public CyleNia.TIProGUI.TradeStopLossType StopLossTradeStopLossType { get; set; }
        
        public CyleNia.TIProGUI.TradeStopLossType TargetOrderTradeStopLossType { get; set; }
        
        public OcaGroup OcaGroup { get; set; }
        
        /// <summary>
        /// Chart bracket controls set this so they can be grouped
        /// </summary>
        public CyleNia.TIProGUI.TradeOrderSource? TradeOrderSource { get; set; }
        
        /// <summary>
        /// Null: Honor trade settings (default)
        /// 0 (false): Don't automatically send
        /// Non 0 (true): automatically send
        /// </summary>
        public bool? AutoSend { get; set; }
        
        /// <summary>
        /// Robot should try to execute the trade it was about to wait to execute as a market if the initial trade was canceled
        /// </summary>
        public Action OnCanceledExecuteTradeImmediately { get; set; }

        public OrderEntryModel()
        {
            
        }

        /*
         * Imports the values from an order entry control instance.
         */
        public static OrderEntryModel CreateFrom(IOrderEntryControl orderEntryControl)
        {
            // OcaGroup, TradeOrderSource, AutoSend and OnCanceledExecuteTradeImmediately are not
            // read from the control, so they stay null in the copy.
            return new OrderEntryModel()
            {
                OrderAccount = orderEntryControl.OrderAccount,
                TradeType = orderEntryControl.TradeType,
                Symbol = orderEntryControl.Symbol,
                TimeInForce = orderEntryControl.TimeInForce,
                StopLossFilter = orderEntryControl.StopLossFilter,
                TargetOrderFilter = orderEntryControl.TargetOrderFilter,
                LimitGoodForSeconds = orderEntryControl.LimitGoodForSeconds,
                Buy = orderEntryControl.Buy,
                FillPrePostMarket = orderEntryControl.FillPrePostMarket,
                TimeStop = orderEntryControl.TimeStop,
                GoodUntilTime = orderEntryControl.GoodUntilTime,
                Shares = orderEntryControl.Shares,
                Price = orderEntryControl.Price,
                StopPrice = orderEntryControl.StopPrice,
                StopLossStopPrice = orderEntryControl.StopLossStopPrice,
                TargetOrderPrice = orderEntryControl.TargetOrderPrice,
                StopLossTradeStopLossType = orderEntryControl.StopLossTradeStopLossType,
                TargetOrderTradeStopLossType = orderEntryControl.TargetOrderTradeStopLossType,
            };
        }

        /// <summary>
        /// Starts from a limit order carrying the bracket's auto-send choice and cancel callback,
        /// then overrides fields from the model; FillPrePostMarket, TimeStop and GoodUntilTime are
        /// never set here.
        /// </summary>
        public static OrderEntryModel CreateFrom(CyleNia.TIProGUI.ChartBracketOrderEntryModel model, ITradingHost robot, Account account)
        {
            var result = new OrderEntryModel()
            {
                TradeType = TradeType.Limit,
                AutoSend = model.AutoSend,
                OnCanceledExecuteTradeImmediately = model.OnCanceledExecuteTradeImmediately,
            };

            // Order type strings match without regard to case: "stop" or "stp" gives Stop,
            // "market" or "mkt" gives Market, and any other text keeps the Limit default.
            if (model.OrderType.EqualsIgnoreCase("stop") || model.OrderType.EqualsIgnoreCase("stp"))
            {
                result.TradeType = TradeType.Stop;
            }
            else if (model.OrderType.EqualsIgnoreCase("market") || model.OrderType.EqualsIgnoreCase("mkt"))
            {
                result.TradeType = TradeType.Market;
            }

            // Only "week" maps to GTD, with 604800 seconds (7 × 86400) stored in
            // LimitGoodForSeconds; every other value becomes a DAY order.
            if (model.Tif.EqualsIgnoreCase("week"))
            {
                result.TimeInForce = "GTD";
                result.LimitGoodForSeconds = 604800;
            }
            else
            {
                result.TimeInForce = "DAY";
            }
            
            // A dollar quote is turned into shares for the symbol's stock instrument. The cast to
            // int drops the fractional part, so 1500.75 dollars is sized as 1500.
            if (model.QuoteType.EqualsIgnoreCase("dollars") || model.QuoteType.EqualsIgnoreCase("dlrs"))
            {
                var shares = OrderEntryControl.CalculateSharesFromQuantity(robot.GetInstrument(model.Symbol, "STK"), (int)model.QuoteQuantity);
                if (!shares.HasValue)
                {
                    // When no share count can be derived from the dollar amount, the whole
                    // conversion yields null instead of an order.
                    return null;
                }
                result.Shares = shares.Value;
            }
            else
            {
                // Any other quote type treats the quantity directly as a share count.
                result.Shares = (decimal)model.QuoteQuantity;
            }
            
            result.OrderAccount = account;

            // The bracket price goes into Price for limit orders and into StopPrice for stop
            // orders, and is ignored for market orders; for the first two, model.Price must hold a
            // value.
            if (result.TradeType == TradeType.Limit)
            {
                result.Price = (decimal)model.Price.Value;
            } else if (result.TradeType == TradeType.Stop)
            {
                result.StopPrice = (decimal)model.Price.Value;
            }

            result.Symbol = model.Symbol;
            
            result.Buy = model.IsBuy;

            // An OCA group is made only for a non-empty name, so an empty string leaves OcaGroup
            // null.
            if (!string.IsNullOrEmpty(model.OcaGroup))
            {
                result.OcaGroup = new OcaGroup(model.OcaGroup);
            }

            if (model.Source.HasValue)
            {
                result.TradeOrderSource = model.Source.Value;
            }
            
            // Target and stop-loss settings are copied whatever the order type.
            result.TargetOrderPrice = (decimal)model.TargetOrderPrice;
            result.TargetOrderFilter = model.TargetOrderFilter;
            result.TargetOrderTradeStopLossType = model.TargetOrderTradeStopLossType;
            result.StopLossStopPrice = (decimal)model.StopLossStopPrice;
            result.StopLossFilter = model.StopLossFilter;
            result.StopLossTradeStopLossType = model.StopLossTradeStopLossType;
            
            return result;

        }
    }
}
