using BrokerInterfaceMibeVio.Api.Models;
using System;

namespace BrokerInterfaceMibeVio.Api
{
    public class OrderWrapper
    {
        public String Method { get; set; }

        public String ReplacingOrderId { get; set; }
        public Boolean? Replacing { get; set; }
        public Boolean? ProcessResponse { get; set; }
        public String AccountKey { get; set; }
        public String AccountId { get; set; }
        public String OrderType { get; set; }//The order type for an equity or option order. Applies to new orders (case/space insensitive): EQ/BLIND_LIMIT, EQ/BLIND_MARKET, EQ/LIMIT, EQ/MARKET, EQ/NET_DEBIT, EQ/NET_CREDIT, EQ/NET_EVEN, EQ/NET_DEBIT_LONG_COMBO,EQ/NET_DEBIT_SHORT_COMBO, EQ/NET_CREDIT_LONG_COMBO, EQ/NET_CREDIT_SHORT_COMBO, EQ/MARKET_ON_OPEN, EQ/MARKET_ON_CLOSE, EQ/LIMIT_ON_OPEN, EQ/LIMIT_ON_CLOSE, OPT/MARKET, OPT/LIMIT, OPT/NET_DEBIT, OPT/NET_CREDIT, OPT/NET_EVEN. Required
        public String OrderId { get; set; } = null;
        public String LocalOrderId { get; set; }
        public String OrderNumber { get; set; }
        public String ParentOrderId { get; set; }
        public String OcaGroup { get; set; }
        public String OrderReference { get; set; }
        public DateTime? GoodAtDateTime { get; set; }
        public DateTime? GoodUntilDateTime { get; set; }
        public String PriceType { get; set; }//Limit Order: LIMIT, BLIND_LIMIT, NET_DEBIT, NET_CREDIT, NET_EVEN; Market order: MARKET, BLIND_MARKET; Market on Open order: MARKET_ON_OPEN; Market on Close order: MARKET_ON_CLOSE; Limit on Open order: LIMIT_ON_OPEN; Limit on Close order: LIMIT_ON_CLOSE. Required
        public Decimal? StopPrice { get; set; }
        public Decimal? LimitPrice { get; set; }
        public String OffsetType { get; set; }
        public Decimal? OffsetValue { get; set; }
        public Decimal? TrailPrice { get; set; }
        public String OrderTerm { get; set; }//The order term. Additional order processing rules. Applies to all orders, following values (case sensitive): GOOD_FOR_DAY - orders are good for the trading day until market close, GOOD_UNTIL_CANCEL - orders are good for 60 days unless canceled, IMMEDIATE_OR_CANCEL - any portion that cannot be filled immediately will be cancelled, FILL_OR_KILL - in order to be executed, all shares in the trade must be immediately available, GOOD_TILL_DATE - orders are good until a specified date. Required
        public DateTime PlacedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public DateTime? ExecutedTime { get; set; }
        public String Symbol { get; set; }
        public String OrderAction { get; set; }//* Required, applies to all orders except options orders: BUY, SELL, BUY_TO_COVER, SELL_SHORT - Required for option orders.
        public Decimal? OrderedQuantity { get; set; }
        public Decimal? FilledQuantity { get; set; }
        public Decimal? AverageExecutionPrice { get; set; }
        public Decimal? EstimatedCommission { get; set; }
        public String Status { get; set; }
        public String ErrorReason { get; set; }

        /// <summary>
        /// Any set GoodAtDateTime marks a time stop, whatever its value.
        /// </summary>
        public Boolean IsTimeStop() => GoodAtDateTime.HasValue ? true : false;
        /// <summary>
        /// An id starting with "L" marks a locally held order that has not been sent to the broker;
        /// an empty or null id counts as not local.
        /// </summary>
        public Boolean IsLocalOrder()
        {
            if (String.IsNullOrEmpty(OrderId))
                return false;

            return OrderId.Substring(0, 1) == "L";
        }

        /// <summary>
        /// Entry orders open a position: BUY for long, SELL_SHORT for short. SELL and BUY_TO_COVER
        /// close one.
        /// </summary>
        public Boolean IsEntryOrder() => OrderAction == "BUY" || OrderAction == "SELL_SHORT";

        /// <summary>
        /// Set only while the order is local; ConvertOrder clears it once the order is placed.
        /// </summary>
        public Int32? LocalOrderTriggerType { get; set; }

        public bool OutsideRth { get; set; } // whether to allow outside regular trading hours
    }
}
