/*
 * Numbers the message kinds and market data levels used by the market data code.
 */
namespace DalneVia.Models
{
    public enum WebSocketMessageType
    {
        MarketDataSubscription = 1,
        MarketDataUnsubscription = 2,
        MarketDataTypeChange = 3,

        Connected = 30,
        Heartbeat = 31,

        TradeMessage = 51,
        QuoteMessage = 52,
        TradeQuoteMessage = 53,

        AccountMessage = 60,
        OrderMessage = 61,
    };

    /// <summary>
    /// Order matters: Subscription and SubscriptionManager take the highest value as a symbol's
    /// effective type.
    /// </summary>
    public enum MarketDataType
    {
        Trades = 1,
        Quotes = 2,
        TradeQuotes = 3,
        TradeQuotesPlus = 4,
    }
}
