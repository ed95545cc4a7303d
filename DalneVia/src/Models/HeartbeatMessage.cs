/*
 * A Heartbeat websocket message holding a text and a timestamp, both set once by the constructor
 * and read-only afterwards.
 */
using Newtonsoft.Json;
using System;

namespace DalneVia.Models
{

    [JsonObject]
    internal class HeartbeatMessage : WebSocketMessageBase
    {
        public override WebSocketMessageType MessageType => WebSocketMessageType.Heartbeat;


        public string Message { get; }
        public DateTime DateTime { get; }

        public HeartbeatMessage(string message, DateTime dateTime)
        {
            Message = message;
            DateTime = dateTime;
        }
    }

}
