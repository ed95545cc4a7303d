// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System.Collections.Generic;
using System.Linq;

namespace MibeVioServer
{
    /// <summary>
    /// A margin account of the stand-in's brokerage: its cash, positions and orders. Its value is
    /// the cash and the positions at the market's last trades; half the gross position value is
    /// held as margin, and the buying power is twice what is left, less what open buy orders need.
    /// </summary>
    public sealed class BrokerAccount
    {
        public const decimal StartingCash = 100000m;

        public string Id { get; set; }
        public string Key { get; set; }
        public string User { get; set; }
        public decimal Cash { get; set; } = StartingCash;
        public decimal Realized { get; set; }
        public Dictionary<string, HeldPosition> Positions { get; } = new Dictionary<string, HeldPosition>();
        public List<HeldOrder> Orders { get; } = new List<HeldOrder>();

        public decimal MarketValue(Market market, HeldPosition position) => position.Quantity * market.Quote(position.Symbol).Last;

        public decimal LongValue(Market market) => Positions.Values.Where(p => p.Quantity > 0).Sum(p => MarketValue(market, p));

        public decimal ShortValue(Market market) => Positions.Values.Where(p => p.Quantity < 0).Sum(p => MarketValue(market, p));

        public decimal Value(Market market) => Cash + LongValue(market) + ShortValue(market);

        /// <summary>What the open buys and shorts would cost at their limits (or the ask).</summary>
        public decimal ForOpenOrders(Market market) => Orders
            .Where(o => o.IsOpen && (o.Action == "BUY" || o.Action == "SELL_SHORT"))
            .Sum(o => (o.Quantity - o.Filled) * (o.LimitPrice ?? market.Quote(o.Symbol).Ask));

        public decimal MarginBuyingPower(Market market) =>
            2 * (Value(market) - (LongValue(market) - ShortValue(market)) / 2) - ForOpenOrders(market);

        public decimal CashBuyingPower(Market market) => Cash - ForOpenOrders(market);

        public decimal Unrealized(Market market) => Positions.Values.Sum(p => p.Quantity * (market.Quote(p.Symbol).Last - p.Cost));

        public int Held(string symbol) => Positions.TryGetValue(symbol, out var position) ? position.Quantity : 0;
    }
}
