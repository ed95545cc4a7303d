using System.IO;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// Reaches the data server through a WebSocket at a URL (ws:// or wss://), one binary
    /// WebSocket message for each frame (see WebSocketConnection).
    /// </summary>
    public class WebSocketConnectionFactory : IConnectionFactory
    {
        private readonly string _url;

        public WebSocketConnectionFactory(string url)
        {
            _url = url;
        }

        /// <summary>The WebSocket starts as an HTTP request, so the HTTP timeout applies and the SOCKS settings do not.</summary>
        public bool UsesHTTP()
        {
            return true;
        }

        public bool UsesSocks()
        {
            return false;
        }

        public Stream Connect()
        {
            return WebSocketConnection.Open(_url);
        }

        public override string ToString()
        {
            return _url;
        }
    }
}
