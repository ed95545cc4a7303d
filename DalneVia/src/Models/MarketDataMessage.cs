/*
 * Websocket message carrying a list of untyped data items; it reports the TradeQuoteMessage type,
 * as TradeQuoteMessage does.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalneVia.Models
{
    [JsonObject]
    internal class MarketDataMessage : WebSocketMessageBase
    {
        [JsonProperty]
        public override WebSocketMessageType MessageType => WebSocketMessageType.TradeQuoteMessage;

        [JsonProperty]
        public List<object> Data { get; set; }

    }

}
