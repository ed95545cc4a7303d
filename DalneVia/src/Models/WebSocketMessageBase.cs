/*
 * Base for websocket messages; each subclass reports its own fixed MessageType.
 */
namespace DalneVia.Models
{
    public abstract class WebSocketMessageBase
    {
        public abstract WebSocketMessageType MessageType { get; }
    }

}
