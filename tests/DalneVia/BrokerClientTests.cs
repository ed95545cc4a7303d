/*
 * Drives BrokerClient through the whole path of one market order against the service of the shared
 * DalneViaStandIn fixture, which xUnit injects through the constructor. The fixture's
 * MarketDataClient singleton must be signed in first, because its access token is handed to the
 * broker client. Order and account updates arrive through callbacks that may run on other threads,
 * so they are gathered in ConcurrentQueues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DalneVia.Clients.Brokerage;
using DalneVia.Clients.MarketData;
using DalneVia.Models;
using Xunit;

namespace Tests.DalneVia
{
    /// <summary>
    /// Puts the class in the collection that shares one DalneViaStandIn fixture, and xUnit does not
    /// run it in parallel with the other classes in that collection.
    /// </summary>
    [Collection("DalneVia")]
    public class BrokerClientTests
    {
        private readonly DalneViaStandIn _standIn;

        public BrokerClientTests(DalneViaStandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// The broker part's path: connect with the market-data token, open the stream, read the
        /// linked accounts, place a market order, and hear it filled on the stream; the portfolio
        /// then holds the position.
        /// </summary>
        [Fact]
        public void PlacedOrderIsReportedFilledAndHeldInThePortfolio()
        {
            // Waits up to 20 seconds, because the token read just below is only set once the logon
            // is done.
            Assert.True(DalneViaStandIn.WaitFor(() => MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(20)));
            var orderMessages = new ConcurrentQueue<OrderMessage>();
            var accountMessages = new ConcurrentQueue<AccountMessage>();
            // The queues' Enqueue methods become the account and order callbacks; the token is
            // read once, here.
            var client = new BrokerClient("Alpaca", _standIn.Endpoint, "", DalneViaStandIn.USER, "1.0",
                accountMessages.Enqueue, orderMessages.Enqueue, null, MarketDataClient.Instance.AccessToken);

            Assert.True(client.Connect(true));
            // The stream is opened before the order, so the test can expect the NEW message as
            // well as the FILL.
            Assert.True(client.ConnectStreaming().GetAwaiter().GetResult());
            var linked = client.GetPortfolioLinkedAccounts().GetAwaiter().GetResult();
            Assert.True(linked.IsSuccess);
            // The fixture's user must have exactly one linked account; the order is placed on it.
            var account = Assert.Single(linked.Data);

            var response = client.PlaceOrders(new BrokerOrderRequest
            {
                Macro = "DEFAULT",
                Orders = new List<BrokerOrder>
                {
                    new BrokerOrder
                    {
                        brokerAccountIdentifier = account.account_identifier,
                        symbol = "MSFT",
                        securityType = "EQ",
                        orderType = "simple",
                        priceType = "market",
                        orderAction = "BUY",
                        orderedQuantity = 10,
                        term = "GDA"
                    }
                }
            }).GetAwaiter().GetResult();
            Assert.NotNull(response);

            // Waits for the fill, then demands exactly two messages, NEW then FILL, so a partial
            // fill or any extra message fails the test.
            Assert.True(DalneViaStandIn.WaitFor(() => orderMessages.Any(m => m.Action == "FILL"), TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "NEW", "FILL" }, orderMessages.Select(m => m.Action).ToArray());
            var fill = orderMessages.Last().Order;
            Assert.Equal("MSFT", fill.symbol);
            // Both quantities must equal the 10 shares ordered, so the order filled in one piece.
            Assert.Equal(10m, fill.executionQuantity);
            Assert.Equal(10m, fill.filledQuantity);
            Assert.True(fill.averageExecutionPrice > 0);
            Assert.True(DalneViaStandIn.WaitFor(() => accountMessages.Count > 0, TimeSpan.FromSeconds(5)));

            var portfolio = client.GetPortfolioAllAccounts().GetAwaiter().GetResult().Single();
            var position = Assert.Single(portfolio.Positions, p => p.symbol == "MSFT");
            Assert.Equal(10m, position.shares);
            Assert.Equal(fill.averageExecutionPrice, position.average_open_price);
            // Funds start at 100000 and drop by the cost of the fill. For example, at an average
            // price of 400, the funds are 100000 - 10 * 400 = 96000, compared to 6 decimal places.
            Assert.Equal(100000d - (double)(10m * fill.averageExecutionPrice.Value), portfolio.available_funds, 6);

            // Disconnect must report success.
            Assert.True(client.Disconnect());
        }
    }
}
