/*
 * Public websocket message asking to change the market data types for a set of symbols. Like the
 * subscribe message, it keeps the given lists by reference and serializes both alongside its
 * message type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalneVia.Models
{

    [JsonObject]
    public class MarketDataTypeChange : WebSocketMessageBase
    {
        [JsonProperty]
        public override WebSocketMessageType MessageType => WebSocketMessageType.MarketDataTypeChange;

        [JsonProperty]
        public IReadOnlyList<MarketDataType> DataTypes { get; set; }

        [JsonProperty]
        public IReadOnlyList<string> Symbols { get; set; }

        public MarketDataTypeChange(IReadOnlyList<MarketDataType> dataTypes, IReadOnlyList<string> symbols)
        {
            Symbols = symbols;
            DataTypes = dataTypes;
        }

    }

}
