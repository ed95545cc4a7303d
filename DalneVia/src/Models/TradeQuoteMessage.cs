/*
 * Websocket message typed TradeQuoteMessage, holding a list of untyped data items in Data.
 */
using System.Collections.Generic;

namespace DalneVia.Models
{

    internal class TradeQuoteMessage : WebSocketMessageBase
    {
        public override WebSocketMessageType MessageType => WebSocketMessageType.TradeQuoteMessage;

        public List<object> Data { get; set; }

    }

}
