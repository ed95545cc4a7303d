namespace DalneVia.Clients.MarketData
{
    /// <summary>
    /// One in-flight connect at a time, told apart by epoch. Starts and stops can run on
    /// different threads and interleave, so running and number are only ever looked at
    /// together under the lock. A worker's epoch was always its own, so comparing
    /// it is the whole point.
    /// </summary>
    public sealed class ConnectionWorkerGate
    {
        private readonly object _lock = new object();
        private int _epoch;
        private bool _running;

        /// <summary>0 means another connect is already in flight and this one loses.</summary>
        public int TryStart()
        {
            lock (_lock)
            {
                if (_running) return 0;
                _running = true;
                // The epoch only moves forward, so a worker from an earlier start never matches
                // again even after a later one finishes.
                return ++_epoch;
            }
        }

        public bool IsCurrent(int epoch)
        {
            // A stopped gate answers false for every epoch, including the current one.
            lock (_lock) return _running && epoch == _epoch;
        }

        /// <summary>Cancel: no worker is current after this, whatever its epoch.</summary>
        public void Stop()
        {
            lock (_lock) _running = false;
        }

        /// <summary>The worker's own cleanup. It only clears what is still its own.</summary>
        public void Finished(int epoch)
        {
            lock (_lock)
            {
                // A stale worker finishing late leaves a newer run marked as running.
                if (epoch == _epoch) _running = false;
            }
        }

        /// <summary>
        /// Read under the lock so it pairs with the last TryStart seen by other threads.
        /// </summary>
        public int Epoch { get { lock (_lock) { return _epoch; } } }

        public bool IsRunning { get { lock (_lock) { return _running; } } }
    }
}
