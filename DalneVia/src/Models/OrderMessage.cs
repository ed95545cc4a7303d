/*
 * Websocket order message pairing a BrokerOrder with an action, a text and a timestamp. These are
 * fixed by the constructor, while MessageId has a public setter and stays 0 until assigned.
 */
using Newtonsoft.Json;
using System;

namespace DalneVia.Models
{
    public class OrderMessage : WebSocketMessageBase
    {
        public override WebSocketMessageType MessageType => WebSocketMessageType.OrderMessage;

        public int MessageId { get; set; }

        public string Message { get; }
        public DateTime DateTime { get; }
        public string Action { get; }

        public BrokerOrder Order { get; }

        public OrderMessage(string message, DateTime dateTime, string action, BrokerOrder order)
        {
            Message = message;
            DateTime = dateTime;
            Action = action;
            Order = order;
        }
    }
}
