// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

using System.Threading;

namespace IBApi
{
    /// <summary>
    /// Tells the thread that processes messages that some have arrived. A signal given while nobody
    /// waits is kept until the next wait.
    /// </summary>
    public class EReaderMonitorSignal
    {
        private readonly object _lock = new object();
        private bool _signalled;

        /// <summary>Blocks until a signal is given, and takes it.</summary>
        public void waitForSignal()
        {
            lock (_lock)
            {
                while (!_signalled)
                {
                    Monitor.Wait(_lock);
                }
                _signalled = false;
            }
        }

        public void issueSignal()
        {
            lock (_lock)
            {
                _signalled = true;
                Monitor.PulseAll(_lock);
            }
        }
    }
}
