using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Holds back saves while a batch is open. The last scope to close saves once,
    /// and only if something asked to save in the meantime.
    /// </summary>
    public sealed class SaveBatch
    {
        /// <summary>
        /// Runs once, when the outermost scope closes, and only if Hold was called while a scope
        /// was open.
        /// </summary>
        private readonly Action _save;
        private int _depth;
        private bool _dirty;

        public SaveBatch(Action save)
        {
            _save = save;
        }

        public bool Active { get { return _depth > 0; } }

        public IDisposable Begin()
        {
            // Scopes nest. Only the closing that brings the depth back to zero may save.
            _depth++;
            return new Scope(this);
        }

        /// <summary>True when a batch is open and the save was deferred to its end.</summary>
        public bool Hold()
        {
            if (_depth <= 0) return false;
            _dirty = true;
            return true;
        }

        private void End()
        {
            // A scope closed after the depth is already zero is ignored, so the count never goes
            // negative.
            if (_depth <= 0) return;
            _depth--;
            if (_depth > 0 || !_dirty) return;
            // The flag is cleared before the save runs, so a save that throws does not leave a
            // pending save behind.
            _dirty = false;
            _save.Invoke();
        }

        private sealed class Scope : IDisposable
        {
            private SaveBatch _owner;

            public Scope(SaveBatch owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // Clearing the owner first makes Dispose idempotent. A scope disposed twice ends
                // the batch only once.
                var owner = _owner;
                _owner = null;
                if (owner == null) return;
                owner.End();
            }
        }
    }
}
