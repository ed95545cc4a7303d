/*
 * Immutable WebSocket message that carries a text message, a timestamp, an action string and the
 * broker account involved. All four values are fixed when it is constructed.
 */
using System;

namespace DalneVia.Models
{
    public class AccountMessage : WebSocketMessageBase
    {
        /// <summary>
        /// Reports this message's kind as AccountMessage through the base class property.
        /// </summary>
        public override WebSocketMessageType MessageType => WebSocketMessageType.AccountMessage;
        // Properties of the AccountMessage class
        public string Message { get; }
        public DateTime DateTime { get; }
        public string Action { get; }
        public BrokerAccount Account { get; }

        // Constructor for initializing the properties
        public AccountMessage(string message, DateTime dateTime, string action, BrokerAccount account)
        {
            Message = message;
            DateTime = dateTime;
            Action = action;
            Account = account;
        }
    }
}
