/*
 * Sends each request through one ConnectionBase and cancels it by its token, so OddsMaker and
 * StreamingAlerts can work through ISendManager alone.
 */
using System.Collections.Generic;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Sends requests through the ConnectionBase of its ConnectionMaster (see ISendManager).
    /// </summary>
    public class SendManager : ISendManager
    {
        private readonly ConnectionBase _connectionBase;

        public SendManager(ConnectionBase connectionBase)
        {
            _connectionBase = connectionBase;
        }

        public void SendMessage(Dictionary<string, byte[]> message, TalkWithServer.Response response = null, bool streaming = false, object clientId = null, TalkWithServer.CancelToken cancelToken = null)
        {
            // Every argument is passed on unchanged; the last one is always false.
            _connectionBase.Send(message, response, streaming, clientId, cancelToken, false);
        }

        public void CancelMessage(TalkWithServer.CancelToken cancelToken)
        {
            // A null token does nothing; cancelling goes to the token, not to the connection.
            cancelToken?.Cancel();
        }
    }
}
