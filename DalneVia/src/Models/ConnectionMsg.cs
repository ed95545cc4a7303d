/*
 * A Connected websocket message whose Data holds the constructor's string, typed as object and
 * fixed after construction.
 */
namespace DalneVia.Models
{

    internal class ConnectionMsg : WebSocketMessageBase
    {
        public override WebSocketMessageType MessageType => WebSocketMessageType.Connected;
         
        public object Data { get; }

        public ConnectionMsg(string message)
        {
            Data = message;
        }
    }

}
