using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Run <paramref name="work"/> once for the newest
    /// <see cref="Want"/> value. A value that arrives while the work is queued
    /// replaces what that work is given; one that arrives while it runs queues
    /// another run.
    /// </summary>
    public sealed class LatestOnly<T>
    {
        readonly Action<Action> _post;
        readonly Action<T> _work;
        T _pending;
        bool _outstanding;

        public LatestOnly(Action<Action> post, Action<T> work)
        {
            if (post == null) throw new ArgumentNullException("post");
            if (work == null) throw new ArgumentNullException("work");
            _post = post;
            _work = work;
        }

        /// <summary>Record <paramref name="value"/> as wanted; start work if idle.</summary>
        public void Want(T value)
        {
            // The newest value always overwrites the pending one, even while a run is already
            // queued.
            _pending = value;
            if (_outstanding) return;
            _outstanding = true;
            // Run is posted and never called directly, so the work always happens in whatever
            // context post supplies.
            _post(Run);
        }

        /// <summary>
        /// Drop anything still waiting — used when the whole page’s data is
        /// replaced and detail for the old page would be wasted.
        /// </summary>
        public void Forget()
        {
            _pending = default(T);
        }

        void Run()
        {
            // Cleared before the work runs, so a Want made during the work posts another Run
            // instead of being lost.
            _outstanding = false;
            T value = _pending;
            // Clear before work so a Want during work queues the next value.
            _pending = default(T);
            // A value equal to null means nothing is wanted, for example after Forget. Reference
            // types therefore cannot request work for null.
            if (value == null) return;
            _work(value);
        }
    }
}
