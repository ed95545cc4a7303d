/*
 * Wraps an Interactive Brokers API order in the platform's TradeOrder. The two-argument
 * constructor copies the platform-side fields from an existing order. Assigning Order derives the
 * id, trade type and prices from the broker order.
 */
using System;

using EvvoTia;


namespace BrokerInterfaceIB
{
    public class IBTradeOrder : TradeOrder
    {
        public IBTradeOrder()
            : base()
        {
        }
        /// <summary>
        /// The broker order is stored in the field directly, so the Order setter does not run and
        /// OrderId and LocalOrderId are not taken from it here.
        /// </summary>
        public IBTradeOrder(TradeOrder tradeOrder, IBApi.Order order)
        {
            _order = order;
            this.Instrument = tradeOrder.Instrument;
            this.Buy = tradeOrder.Buy;
            this.Shares = tradeOrder.Shares;
            this.TradeType = tradeOrder.TradeType;
            this.LimitPrice = tradeOrder.LimitPrice;
            this.StopPrice = tradeOrder.StopPrice;
            this.OcaGroup = tradeOrder.OcaGroup;
            this.TradingStrategy = tradeOrder.TradingStrategy;
            this.Broker = tradeOrder.Broker;
            this.Account = tradeOrder.Account;
            this.GoodAfterTime = tradeOrder.GoodAfterTime;
            this.GoodUntilTime = tradeOrder.GoodUntilTime;
            this.Position = tradeOrder.Position;
            this.TimeInForce = tradeOrder.TimeInForce;
            this.RowData = tradeOrder.RowData;
        }
        private IBApi.Order _order;
        public IBApi.Order Order { get => _order; 
            set 
            {
                _order = value;
                // Both ids become the decimal text of the broker's integer id, so 42 becomes "42".
                base.OrderId = _order.OrderId.ToString();
                base.LocalOrderId = base.OrderId;
                // Only these four type codes are mapped. Any other code leaves TradeType and the
                // prices as they were.
                if (_order.OrderType == "LMT")
                { 
                    base.TradeType = TradeType.Limit;
                    base.LimitPrice = Convert.ToDecimal( _order.LmtPrice );
                }
                else if (_order.OrderType == "MKT")
                {
                    base.TradeType = TradeType.Market;
                }
                else if (_order.OrderType == "STP")
                {
                     base.TradeType = TradeType.Stop;
                     base.StopPrice = Convert.ToDecimal(_order.AuxPrice );
                }
                else if (_order.OrderType == "TRAIL")
                {
                    base.TradeType = TradeType.TrailingStop;
                    // Zero is written first so that, if Convert.ToDecimal throws on NaN, infinity
                    // or out-of-range values, StopPrice ends at 0 instead of an older value.
                    Decimal val = 0;
                    base.StopPrice = val;
                    try {
                        base.StopPrice = Convert.ToDecimal( _order.TrailStopPrice ); 
                    } catch {}
                        
                    // The same zero fallback applies to the trailing distance, read from AuxPrice.
                    base.TrailingStopDistance=val;
                    try
                    {
                        base.TrailingStopDistance = Convert.ToDecimal( _order.AuxPrice);
                    }
                    catch { }
                }
            } 
        }
        
    }
}
