// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.
// The simulated workstation's instruments, prices and market data.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace IBApi
{
    internal partial class Workstation
    {
        private const int StepMilliseconds = 1000;
        private const int TickBid = 1;
        private const int TickAsk = 2;
        private const int TickLast = 4;
        private const int TickBidSize = 0;
        private const int TickAskSize = 3;
        private const int TickLastSize = 5;

        /// <summary>
        /// The one market rule of the workstation, used on every exchange: steps of 0.0001 up to
        /// a dollar and of a cent above it.
        /// </summary>
        private const int StockMarketRule = 1;
        private static readonly PriceIncrement[] StockIncrements = { new PriceIncrement(0, 0.0001), new PriceIncrement(1, 0.01) };

        private readonly Timer _timer;
        private readonly Random _random = new Random();
        private readonly Dictionary<string, SimulatedQuote> _quotes = new Dictionary<string, SimulatedQuote>();
        private readonly Dictionary<(EClientSocket, int), SimulatedQuote> _marketDataSubscribers = new Dictionary<(EClientSocket, int), SimulatedQuote>();
        private int _nextConId = 100001;

        /// <summary>The data-server stand-in's market, which prices the symbols it holds.</summary>
        private readonly DataServer.MarketData _market = new DataServer.MarketData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData", "MarketData.xml"));

        /// <summary>
        /// The price step at a price: the increment of the highest band of the market rule whose
        /// lower edge is below the price.
        /// </summary>
        internal static double TickAt(double price)
        {
            return StockIncrements.Last(band => band.LowEdge < price || band.LowEdge == 0).Increment;
        }

        /// <summary>True when the price is a whole number of steps.</summary>
        private static bool Conforms(double price)
        {
            var steps = price / TickAt(price);
            return Math.Abs(steps - Math.Round(steps)) < 1e-6;
        }

        /// <summary>
        /// The instrument's quote, made on first use with a contract id of its own (stocks in
        /// dollars, listed on NYSE unless the contract names another exchange) and a starting
        /// price: the data-server stand-in's (MarketData.PriceAt) for a symbol of its market, else
        /// one between 10 and 200 taken from its symbol.
        /// </summary>
        private SimulatedQuote QuoteFor(Contract contract)
        {
            var secType = string.IsNullOrEmpty(contract.SecType) ? "STK" : contract.SecType;
            var key = (contract.Symbol ?? "").ToUpperInvariant() + "/" + secType;
            if (!_quotes.TryGetValue(key, out var quote))
            {
                var listed = new Contract
                {
                    ConId = _nextConId++,
                    Symbol = contract.Symbol,
                    SecType = secType,
                    Currency = string.IsNullOrEmpty(contract.Currency) ? "USD" : contract.Currency,
                    PrimaryExch = string.IsNullOrEmpty(contract.PrimaryExch) ? "NYSE" : contract.PrimaryExch,
                    Exchange = "SMART",
                };
                uint hash = 2166136261;
                foreach (var c in key)
                {
                    hash = (hash ^ c) * 16777619;
                }
                quote = new SimulatedQuote(listed, _market.PriceAt(contract.Symbol, DateTime.UtcNow) ?? 10 + hash % 19000 / 100.0);
                _quotes.Add(key, quote);
            }
            return quote;
        }

        /// <summary>The workstation's contract for what the caller sent, routed where the caller asked.</summary>
        private Contract Describe(Contract contract)
        {
            var described = QuoteFor(contract).Contract.Copy();
            if (!string.IsNullOrEmpty(contract.Exchange))
            {
                described.Exchange = contract.Exchange;
            }
            return described;
        }

        public void SendContractDetails(EClientSocket client, int reqId, Contract contract)
        {
            lock (_lock)
            {
                var described = Describe(contract);
                var details = new ContractDetails
                {
                    Contract = described,
                    MarketName = described.Symbol,
                    MinTick = StockIncrements.Min(band => band.Increment),
                    ValidExchanges = "SMART," + described.PrimaryExch,
                    MarketRuleIds = StockMarketRule + "," + StockMarketRule,
                };
                client.Post(w => w.contractDetails(reqId, details));
                client.Post(w => w.contractDetailsEnd(reqId));
            }
        }

        public void SendMarketRule(EClientSocket client, int marketRuleId)
        {
            lock (_lock)
            {
                if (marketRuleId == StockMarketRule)
                {
                    var increments = StockIncrements.ToArray();
                    client.Post(w => w.marketRule(marketRuleId, increments));
                }
                else
                {
                    Error(client, -1, 321, $"Unknown market rule id {marketRuleId}.");
                }
            }
        }

        public void SubscribeMarketData(EClientSocket client, int tickerId, Contract contract, bool snapshot)
        {
            lock (_lock)
            {
                var quote = QuoteFor(contract);
                SendTicks(client, tickerId, quote);
                if (snapshot)
                {
                    client.Post(w => w.tickSnapshotEnd(tickerId));
                }
                else
                {
                    _marketDataSubscribers[(client, tickerId)] = quote;
                }
            }
        }

        public void CancelMarketData(EClientSocket client, int tickerId)
        {
            lock (_lock)
            {
                _marketDataSubscribers.Remove((client, tickerId));
            }
        }

        private static void SendTicks(EClientSocket client, int tickerId, SimulatedQuote quote)
        {
            var bid = quote.Bid;
            var ask = quote.Ask;
            var last = quote.Last;
            var bidSize = quote.BidSize;
            var askSize = quote.AskSize;
            var lastSize = quote.LastSize;
            client.Post(w =>
            {
                w.tickPrice(tickerId, TickBid, bid, new TickAttrib());
                w.tickSize(tickerId, TickBidSize, bidSize);
                w.tickPrice(tickerId, TickAsk, ask, new TickAttrib());
                w.tickSize(tickerId, TickAskSize, askSize);
                w.tickPrice(tickerId, TickLast, last, new TickAttrib());
                w.tickSize(tickerId, TickLastSize, lastSize);
            });
        }

        /// <summary>
        /// Every second: each price moves (to the data-server stand-in's price of the moment, or a
        /// random step for a symbol its market lacks), subscribers get the new ticks, and the
        /// working orders are checked against the new prices.
        /// </summary>
        private void Step()
        {
            lock (_lock)
            {
                foreach (var quote in _quotes.Values)
                {
                    quote.Step(_random, _market.PriceAt(quote.Contract.Symbol, DateTime.UtcNow));
                }
                foreach (var subscription in _marketDataSubscribers)
                {
                    SendTicks(subscription.Key.Item1, subscription.Key.Item2, subscription.Value);
                }
                WorkOrders();
            }
        }
    }
}
