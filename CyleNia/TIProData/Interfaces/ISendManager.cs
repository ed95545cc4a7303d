using System.Collections.Generic;
using CyleNia.ServerConnection;

namespace CyleNia.TIProData.Interfaces
{
    /// <summary>
    /// Sends requests to the data server and hands each reply to the request's callback.
    /// </summary>
    public interface ISendManager
    {
        /// <summary>
        /// Sends a request made by TalkWithServer.CreateMessage. The response gets each reply with
        /// the clientId, on a network thread; a null body means the request failed (for instance
        /// the connection dropped), and no further reply comes. A streaming request gets every
        /// reply the server sends until it is cancelled or fails; any other request gets one.
        /// The cancelToken, when given, lets CancelMessage stop it.
        /// </summary>
        void SendMessage(Dictionary<string, byte[]> message, TalkWithServer.Response response = null, bool streaming = false, object clientId = null, TalkWithServer.CancelToken cancelToken = null);

        /// <summary>
        /// Stops the requests sent with the token: their callbacks are not called again, not even
        /// with null, and the server stops answering them.
        /// </summary>
        void CancelMessage(TalkWithServer.CancelToken cancelToken);
    }
}
