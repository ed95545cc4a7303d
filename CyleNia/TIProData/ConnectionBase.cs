using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyleNia.ServerConnection;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The connection to the data server. It opens a connection through ConnectionFactory when
    /// there is something to send, and opens a new one, after a pause, when a connection fails
    /// and something is waiting again. Requests made while there is no connection wait in a queue
    /// and go out when one opens; when an attempt to connect fails, each waiting request is
    /// failed (its callback gets null), so that its sender can decide to send it again.
    /// The factory can be swapped at any time; a swap takes effect at the next connection, which
    /// Reset brings about at once.
    /// </summary>
    public class ConnectionBase
    {
        /// <summary>The pause after a failed or dropped connection before the next attempt.</summary>
        private const int RECONNECT_DELAY_MS = 2000;

        internal sealed class Outgoing
        {
            public int Id;
            public Dictionary<string, byte[]> Message;
            public TalkWithServer.Response Response;
            public bool Streaming;
            public object ClientId;
            public TalkWithServer.CancelToken CancelToken;
        }

        private readonly object _lock = new object();
        private readonly LinkedList<Outgoing> _queue = new LinkedList<Outgoing>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private IConnectionFactory _connectionFactory;
        private TalkWithServer _talk;
        private Thread _connector;
        private DateTime _nextAttemptUtc = DateTime.MinValue;
        private int _lastId;

        /// <summary>How the server is reached. Set before the first request, or swap and call Reset.</summary>
        public IConnectionFactory ConnectionFactory
        {
            get
            {
                lock (_lock)
                    return _connectionFactory;
            }
            set
            {
                lock (_lock)
                    _connectionFactory = value;
                _wake.Set();
            }
        }

        /// <summary>True while a connection is open.</summary>
        public bool IsConnected
        {
            get
            {
                lock (_lock)
                    return _talk != null && !_talk.IsClosed;
            }
        }

        /// <summary>
        /// Drops the open connection: every request waiting for a reply gets null, and the next
        /// request opens a new connection through the current factory.
        /// </summary>
        public void Reset()
        {
            TalkWithServer talk;
            lock (_lock)
            {
                talk = _talk;
                _talk = null;
                _nextAttemptUtc = DateTime.MinValue;
            }
            talk?.Close();
            _wake.Set();
        }

        /// <summary>
        /// Sends a request now when a connection is open, otherwise queues it; first puts it ahead
        /// of the other waiting requests (the login).
        /// </summary>
        internal void Send(Dictionary<string, byte[]> message, TalkWithServer.Response response, bool streaming, object clientId, TalkWithServer.CancelToken cancelToken, bool first)
        {
            if (cancelToken != null && cancelToken.Cancelled)
                return;
            Outgoing outgoing = new Outgoing
            {
                Id = Interlocked.Increment(ref _lastId),
                Message = message,
                Response = response,
                Streaming = streaming,
                ClientId = clientId,
                CancelToken = cancelToken,
            };
            TalkWithServer talk;
            lock (_lock)
            {
                talk = _talk;
                if (talk == null)
                {
                    Enqueue(outgoing, first);
                    return;
                }
            }
            if (!SendOn(talk, outgoing))
            {
                lock (_lock)
                    Enqueue(outgoing, first);
            }
        }

        private void Enqueue(Outgoing outgoing, bool first)
        {
            if (first)
                _queue.AddFirst(outgoing);
            else
                _queue.AddLast(outgoing);
            if (outgoing.CancelToken != null)
            {
                LinkedListNode<Outgoing> node = first ? _queue.First : _queue.Last;
                outgoing.CancelToken.OnCancel(() =>
                {
                    lock (_lock)
                    {
                        if (node.List == _queue)
                            _queue.Remove(node);
                    }
                });
            }
            if (_connector == null)
            {
                _connector = new Thread(ConnectLoop);
                _connector.IsBackground = true;
                _connector.Name = "ConnectionBase connector";
                _connector.Start();
            }
            _wake.Set();
        }

        private static bool SendOn(TalkWithServer talk, Outgoing outgoing)
        {
            if (!talk.TrySend(outgoing.Id, outgoing.Message, outgoing.Response, outgoing.Streaming, outgoing.ClientId))
                return false;
            outgoing.CancelToken?.OnCancel(() => talk.Cancel(outgoing.Id));
            return true;
        }

        private void ConnectLoop()
        {
            while (true)
            {
                _wake.WaitOne(RECONNECT_DELAY_MS);
                IConnectionFactory factory;
                lock (_lock)
                {
                    if (_talk != null || _queue.Count == 0 || _connectionFactory == null)
                        continue;
                    if (DateTime.UtcNow < _nextAttemptUtc)
                        continue;
                    factory = _connectionFactory;
                }
                Stream stream = null;
                try
                {
                    stream = factory.Connect();
                }
                catch (Exception)
                {
                    stream = null;
                }
                List<Outgoing> toSend = new List<Outgoing>();
                TalkWithServer talk = null;
                lock (_lock)
                {
                    _nextAttemptUtc = DateTime.UtcNow.AddMilliseconds(RECONNECT_DELAY_MS);
                    if (stream != null)
                        talk = _talk = new TalkWithServer(stream, Closed);
                    toSend.AddRange(_queue);
                    _queue.Clear();
                }
                foreach (Outgoing outgoing in toSend)
                {
                    if (outgoing.CancelToken != null && outgoing.CancelToken.Cancelled)
                        continue;
                    if (talk == null || !SendOn(talk, outgoing))
                        outgoing.Response?.Invoke(null, outgoing.ClientId);
                }
            }
        }

        private void Closed(TalkWithServer talk)
        {
            lock (_lock)
            {
                if (_talk == talk)
                    _talk = null;
            }
            _wake.Set();
        }
    }
}
