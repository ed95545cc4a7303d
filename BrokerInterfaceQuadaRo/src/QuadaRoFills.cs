using System;
using System.Collections.Generic;
using System.Linq;
using DalneVia.BrokerModels;

namespace BrokerInterfaceQuadaRo
{
    /// <summary>
    /// The fill book. QuadaRo reports an order's executions only as running totals (quantity
    /// executed, average execution price, commission, realized P/L), so a fill is the growth of
    /// those totals since the last report. The book remembers, per order number, how much has
    /// been reported, and holds back an execution whose price has not arrived yet.
    /// </summary>
    public class QuadaRoFills
    {
        /// <summary>
        /// One fill worked out from the growth of an order's totals.
        /// </summary>
        public class Fill
        {
            public string ExecId { get; set; }
            public decimal Shares { get; set; }
            public decimal Price { get; set; }
            public decimal Commission { get; set; }
            public decimal? RealizedPnl { get; set; }
        }

        /// <summary>
        /// What has been reported of one order so far.
        /// </summary>
        private class Counted
        {
            public decimal Shares;
            public decimal Value;
            public decimal Commission;
            public decimal? RealizedPnl;
        }

        private readonly object _gate = new object();
        private readonly Dictionary<string, Counted> _counted = new Dictionary<string, Counted>();
        /// <summary>
        /// Orders with an execution waiting for its price: order number or order id to symbol.
        /// </summary>
        private readonly Dictionary<string, string> _awaitingPrice = new Dictionary<string, string>();

        /// <summary>
        /// The order has executed shares but no average execution price yet.
        /// </summary>
        public static bool FilledWithoutPrice(BrokerOrder brokerOrder) =>
            brokerOrder != null && brokerOrder.QuantityExecuted > 0 && !HasFillPrice(brokerOrder);

        /// <summary>
        /// The order carries an average execution price.
        /// </summary>
        public static bool HasFillPrice(BrokerOrder brokerOrder) =>
            brokerOrder?.AverageExecutionPrice != null && brokerOrder.AverageExecutionPrice.Value > 0;

        /// <summary>
        /// The fills of the order not reported before. An execution without a price gives no
        /// fill: fillAwaitsPrice is set and the order is held as waiting until its price comes.
        /// </summary>
        public List<Fill> Take(BrokerOrder brokerOrder, out bool fillAwaitsPrice)
        {
            fillAwaitsPrice = false;
            var fills = new List<Fill>();
            if (string.IsNullOrEmpty(brokerOrder?.OrderNumber)) return fills;

            lock (_gate)
            {
                var counted = CountedFor(brokerOrder.OrderNumber);
                if (brokerOrder.QuantityExecuted <= counted.Shares) return fills;

                if (!HasFillPrice(brokerOrder))
                {
                    fillAwaitsPrice = true;
                    MarkAwaiting(brokerOrder);
                    return fills;
                }

                var shares = brokerOrder.QuantityExecuted - counted.Shares;
                var value = brokerOrder.AverageExecutionPrice.Value * brokerOrder.QuantityExecuted;
                // The price of these shares alone: the growth of the executed value. Rounding in
                // the average can make it stray, and then the average is used.
                var price = (value - counted.Value) / shares;
                if (price <= 0) price = brokerOrder.AverageExecutionPrice.Value;

                fills.Add(new Fill
                {
                    // The id names the order and the executed total it brings the order to, so a
                    // fill read again after a reconnect keeps its id.
                    ExecId = brokerOrder.OrderNumber + "-" + brokerOrder.QuantityExecuted.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture),
                    Shares = shares,
                    Price = Math.Round(price, 6),
                    Commission = brokerOrder.CommissionFee - counted.Commission,
                    RealizedPnl = brokerOrder.RealizedProfitLoss == null
                        ? (decimal?)null
                        : brokerOrder.RealizedProfitLoss.Value - (counted.RealizedPnl ?? 0)
                });

                Count(brokerOrder, counted);
            }

            return fills;
        }

        /// <summary>
        /// Whether the order (by order number or order id) has an execution waiting for its price.
        /// </summary>
        public bool AwaitingPrice(string orderId)
        {
            if (string.IsNullOrEmpty(orderId)) return false;
            lock (_gate) return _awaitingPrice.ContainsKey(orderId);
        }

        /// <summary>
        /// Whether any order in the symbol has an execution waiting for its price.
        /// </summary>
        public bool AwaitingPriceIn(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return false;
            lock (_gate)
                return _awaitingPrice.Values.Any(s => string.Equals(s, symbol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Take the order's fills as reported without reporting them (fills that lie before
        /// what CyleNia holds).
        /// </summary>
        public void AlreadyCounted(BrokerOrder brokerOrder)
        {
            if (string.IsNullOrEmpty(brokerOrder?.OrderNumber)) return;
            lock (_gate)
            {
                var counted = CountedFor(brokerOrder.OrderNumber);
                if (brokerOrder.QuantityExecuted > counted.Shares) Count(brokerOrder, counted);
            }
        }

        /// <summary>
        /// Whether the order has a priced fill that has not been reported.
        /// </summary>
        public bool HasNew(BrokerOrder brokerOrder)
        {
            if (string.IsNullOrEmpty(brokerOrder?.OrderNumber) || !HasFillPrice(brokerOrder)) return false;
            lock (_gate)
                return brokerOrder.QuantityExecuted >
                       (_counted.TryGetValue(brokerOrder.OrderNumber, out var counted) ? counted.Shares : 0);
        }

        public void Clear()
        {
            lock (_gate)
            {
                _counted.Clear();
                _awaitingPrice.Clear();
            }
        }

        private Counted CountedFor(string orderNumber)
        {
            if (!_counted.TryGetValue(orderNumber, out var counted))
                _counted[orderNumber] = counted = new Counted();
            return counted;
        }

        private void Count(BrokerOrder brokerOrder, Counted counted)
        {
            counted.Shares = brokerOrder.QuantityExecuted;
            counted.Value = (brokerOrder.AverageExecutionPrice ?? 0) * brokerOrder.QuantityExecuted;
            counted.Commission = brokerOrder.CommissionFee;
            counted.RealizedPnl = brokerOrder.RealizedProfitLoss;
            _awaitingPrice.Remove(brokerOrder.OrderNumber);
            if (!string.IsNullOrEmpty(brokerOrder.OrderId)) _awaitingPrice.Remove(brokerOrder.OrderId);
        }

        private void MarkAwaiting(BrokerOrder brokerOrder)
        {
            _awaitingPrice[brokerOrder.OrderNumber] = brokerOrder.Symbol ?? "";
            if (!string.IsNullOrEmpty(brokerOrder.OrderId)) _awaitingPrice[brokerOrder.OrderId] = brokerOrder.Symbol ?? "";
        }
    }
}
