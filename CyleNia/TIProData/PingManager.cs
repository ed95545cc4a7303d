using System;
using System.Diagnostics;
using System.Threading;
using CyleNia.ServerConnection;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Pings the data server at a fixed interval while a connection is open, and reports each
    /// round-trip time through PingUpdate. It never opens a connection by itself.
    /// </summary>
    public class PingManager
    {
        /// <summary>Time between two pings.</summary>
        private const int PING_INTERVAL_MS = 10000;

        private readonly ConnectionBase _connectionBase;
        private readonly SendManager _sendManager;
        private readonly Timer _timer;

        /// <summary>Raised with the round-trip time of each answered ping.</summary>
        public event PingUpdate PingUpdate;

        public PingManager(ConnectionBase connectionBase, SendManager sendManager)
        {
            _connectionBase = connectionBase;
            _sendManager = sendManager;
            _timer = new Timer(state => PingNow(), null, PING_INTERVAL_MS, PING_INTERVAL_MS);
        }

        /// <summary>Sends one ping when a connection is open.</summary>
        public void PingNow()
        {
            if (!_connectionBase.IsConnected)
                return;
            Stopwatch stopwatch = Stopwatch.StartNew();
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "ping"), (body, clientId) =>
            {
                if (body != null)
                    PingUpdate?.Invoke(stopwatch.Elapsed);
            });
        }
    }
}
