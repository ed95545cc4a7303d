using System.Collections.Generic;
using System.Linq;

namespace EvvoTia
{
    /// <summary>
    /// The orders this process is sending right now, one entry per send.
    ///
    /// A count, not a flag: a second order can arrive while the first is still being sent, and finishing
    /// the first must not clear the second.
    /// </summary>
    public class OrdersInFlight
    {
        public int Count { get { lock (_gate) { return _sends.Count; } } }

        /// <summary>What is mid-send right now.</summary>
        public IList<string> Symbols
        {
            // A copy made under the lock, so callers may iterate it while sends start and finish.
            get { lock (_gate) { return _sends.Distinct().ToList(); } }
        }

        /// <summary>
        /// A null symbol is stored as "", so Started(null) and Finished(null) pair up.
        /// </summary>
        public void Started(string symbol) { lock (_gate) { _sends.Add(symbol ?? ""); } }
        /// <summary>
        /// Remove takes out one matching entry only, so two sends of one symbol need two Finished
        /// calls.
        /// </summary>
        public void Finished(string symbol) { lock (_gate) { _sends.Remove(symbol ?? ""); } }

        readonly object     _gate = new object();
        readonly List<string> _sends = new List<string>();
    }
}
