/*
 * Unsubscribe message naming the data types and symbols to stop. Three constructors cover the
 * different call shapes, and each leaves DataTypes and Symbols as lists, so the serialized form
 * looks the same whichever constructor the caller used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DalneVia.Models
{

    [JsonObject]
    internal class MarketDataUnSubscription : WebSocketMessageBase
    {
        [JsonProperty]
        public override WebSocketMessageType MessageType => WebSocketMessageType.MarketDataUnsubscription;

        [JsonProperty]
        internal IReadOnlyList<MarketDataType> DataTypes { get; set; }

        [JsonProperty]
        internal IReadOnlyList<string> Symbols { get; set; }

        internal MarketDataUnSubscription(IReadOnlyList<MarketDataType> dataTypes, IReadOnlyList<string> symbols)
        {
            Symbols = symbols;
            DataTypes = dataTypes;
        }

        /// <summary>
        /// Wraps the single data type in a one-element list; the symbol list is kept as given.
        /// </summary>
        internal MarketDataUnSubscription(MarketDataType dataType, IReadOnlyList<string> symbols)
        {
            Symbols = symbols;
            DataTypes = new List<MarketDataType> { dataType };
        }

        /// <summary>
        /// Wraps both the single data type and the single symbol in one-element lists.
        /// </summary>
        internal MarketDataUnSubscription(MarketDataType dataType, string symbol)
        {
            Symbols = new List<string> { symbol };
            DataTypes = new List<MarketDataType> { dataType };
        }

    }

}
