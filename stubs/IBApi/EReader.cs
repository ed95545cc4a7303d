// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

using System;
using System.Threading;

namespace IBApi
{
    /// <summary>
    /// Reads the workstation's messages of one connection. <see cref="Start"/> runs a thread that
    /// takes them off the connection as they come and signals each; <see cref="processMsgs"/>, run
    /// by the caller's own thread after the signal, hands them to the wrapper in order.
    /// </summary>
    public class EReader
    {
        private readonly EClientSocket _client;
        private readonly EReaderMonitorSignal _signal;

        public EReader(EClientSocket client, EReaderMonitorSignal signal)
        {
            _client = client;
            _signal = signal;
        }

        /// <summary>
        /// Starts reading the connection that is open now. The thread ends when the connection
        /// closes, with a last signal so that the processing loop sees the close.
        /// </summary>
        public void Start()
        {
            var wire = _client.Wire;
            if (wire == null)
            {
                return;
            }
            new Thread(() =>
            {
                foreach (var message in wire.GetConsumingEnumerable())
                {
                    _client.Received.Enqueue(message);
                    _signal.issueSignal();
                }
                _signal.issueSignal();
            })
            { IsBackground = true, Name = "IBApi reader" }.Start();
        }

        /// <summary>
        /// Calls the wrapper for every message read so far. A callback that throws is reported to
        /// the wrapper's error(Exception), and the messages after it are still delivered.
        /// </summary>
        public void processMsgs()
        {
            lock (_client.Received)
            {
                while (_client.Received.TryDequeue(out var message))
                {
                    try
                    {
                        message(_client.Wrapper);
                    }
                    catch (Exception e)
                    {
                        _client.Wrapper.error(e);
                    }
                }
            }
        }
    }
}
