/*
 * Subscribe message naming which market data types to receive for which symbols. The constructor
 * stores both lists by reference, so later changes to a mutable list passed in show up in this
 * message.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalneVia.Models
{

    [JsonObject]
    internal class MarketDataSubscription : WebSocketMessageBase
    {
        [JsonProperty]
        public override WebSocketMessageType MessageType => WebSocketMessageType.MarketDataSubscription;

        [JsonProperty]
        internal IReadOnlyList<MarketDataType> DataTypes { get; set; }

        [JsonProperty]
        internal IReadOnlyList<string> Symbols { get; set; }

        internal MarketDataSubscription(IReadOnlyList<MarketDataType> dataTypes, IReadOnlyList<string> symbols)
        {
            Symbols = symbols;
            DataTypes = dataTypes;
        }

    }

}
