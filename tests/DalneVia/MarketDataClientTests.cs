/*
 * Tests the process-wide MarketDataClient singleton that the shared fixture has signed in: the
 * token its logon gives the session, quotes streamed for a subscribed symbol and checked against
 * the fixture's MarketBook, and the reconnect after the service restarts. The singleton outlives
 * each test. So each test removes its quote handler and drops its subscription source in a finally
 * block, or a later test would still get quotes through them.
 */
using System;
using System.Collections.Concurrent;
using CyleNia.ServerConnection;
using DalneVia.Clients.MarketData;
using Xunit;

namespace Tests.DalneVia
{
    /// <summary>
    /// Shares the one DalneViaStandIn fixture, and with it the signed-in singleton, with the other
    /// class in that collection.
    /// </summary>
    [Collection("DalneVia")]
    public class MarketDataClientTests
    {
        private readonly DalneViaStandIn _standIn;

        public MarketDataClientTests(DalneViaStandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void LogonGivesTheSessionItsTokenAndOpensTheFeed()
        {
            Assert.True(DalneViaStandIn.WaitFor(() => MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(20)));

            Assert.False(string.IsNullOrEmpty(MarketDataClient.Instance.AccessToken));
            // The logon copies the token into TIUserSession, where the rest of the program reads
            // it.
            Assert.Equal(MarketDataClient.Instance.AccessToken, TIUserSession.Token);
            Assert.NotNull(TIUserSession.TokenDateTime);
            Assert.Equal("Connected", MarketDataClient.Instance.Status);
        }

        [Fact]
        public void SubscribedSymbolGetsStreamedQuotes()
        {
            var quotes = new ConcurrentQueue<TradeQuote>();
            // Every handler gets every symbol's quotes, so this one keeps only AAPL; the queue is
            // concurrent because quotes may come in on other threads.
            Action<TradeQuote> onQuote = q => { if (q.Symbol == "AAPL") quotes.Enqueue(q); };
            MarketDataClient.Instance.OnTradeQuoteAdd(onQuote);
            try
            {
                // The subscription is filed under the source name "tests", which UnsubscribeSource
                // uses below to drop it.
                Assert.True(MarketDataClient.Instance.SubscribeTradeQuote("tests", "AAPL"));

                // The first quote answers the subscribe; the next ones follow the market's trades.
                Assert.True(DalneViaStandIn.WaitFor(() => quotes.Count >= 2, TimeSpan.FromSeconds(20)));
            }
            finally
            {
                MarketDataClient.Instance.OnTradeQuoteRemove(onQuote);
                MarketDataClient.Instance.UnsubscribeSource("tests");
            }

            var book = _standIn.Market.Find("AAPL");
            foreach (var quote in quotes)
            {
                // Each quote must hold to the book: a price within the day's range, bid and ask
                // one cent on either side, and a change from the previous close. For example, a
                // trade at 101.50 with a previous close of 100.00 has a bid of 101.49, an ask of
                // 101.51 and a change of 1.50.
                Assert.InRange(quote.TradePrice, book.Low, book.High);
                Assert.Equal(quote.TradePrice - 0.01m, quote.Bid);
                Assert.Equal(quote.TradePrice + 0.01m, quote.Ask);
                Assert.Equal(book.PreviousClose, quote.PreviousClosePrice);
                Assert.Equal(quote.TradePrice - book.PreviousClose, quote.DollarChange);
            }
            // MessageCount is read after the quotes, so it must already be above zero.
            Assert.True(MarketDataClient.Instance.MessageCount > 0);
        }

        /// <summary>
        /// When the service drops the feed, the client logs on again, opens a new socket and
        /// subscribes again to what it held, so quotes come back without a new subscribe.
        /// </summary>
        [Fact]
        public void DroppedFeedReconnectsAndResubscribes()
        {
            var quotes = new ConcurrentQueue<TradeQuote>();
            Action<TradeQuote> onQuote = q => { if (q.Symbol == "IBM") quotes.Enqueue(q); };
            MarketDataClient.Instance.OnTradeQuoteAdd(onQuote);
            try
            {
                Assert.True(DalneViaStandIn.WaitFor(() => MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(20)));
                // A source name of its own, so that dropping it in the finally block does not
                // touch any other test's subscription.
                MarketDataClient.Instance.SubscribeTradeQuote("tests-reconnect", "IBM", global::DalneVia.Models.MarketDataType.TradeQuotesPlus);
                Assert.True(DalneViaStandIn.WaitFor(() => quotes.Count > 0, TimeSpan.FromSeconds(20)));
                // Kept so the test can prove that the reconnect made a new logon rather than
                // reusing the old session.
                var tokenBefore = MarketDataClient.Instance.AccessToken;

                // The restart drops the sockets and tokens; waiting for Connected to go false
                // shows the client saw the drop.
                _standIn.RestartService();
                Assert.True(DalneViaStandIn.WaitFor(() => !MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(10)));
                // Quotes from before the drop are thrown away, so the next wait passes only on
                // quotes from after the drop.
                while (quotes.TryDequeue(out _)) { }

                Assert.True(DalneViaStandIn.WaitFor(() => quotes.Count > 0, TimeSpan.FromSeconds(30)));
                // A different token shows a fresh logon, and the session must carry the new token
                // too.
                Assert.NotEqual(tokenBefore, MarketDataClient.Instance.AccessToken);
                Assert.Equal(MarketDataClient.Instance.AccessToken, TIUserSession.Token);
            }
            finally
            {
                MarketDataClient.Instance.OnTradeQuoteRemove(onQuote);
                MarketDataClient.Instance.UnsubscribeSource("tests-reconnect");
            }
        }
    }
}
