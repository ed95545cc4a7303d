using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DalneVia.Clients.MarketData
{
    /// <summary>
    /// Decides whether a repeated log line is worth writing, and how long to wait
    /// before the next time.
    ///
    /// The rule, per message:
    ///   - The first <see cref="DefaultFreeLines"/> occurrences are always written.
    ///   - After that the wait starts at <see cref="DefaultFirstWait"/>, doubles each
    ///     time, and stops growing at <see cref="DefaultLongestWait"/>.
    ///   - A message not seen for <see cref="DefaultForgetAfter"/> starts over.
    ///
    /// So an error seen twice prints twice and briefly, and one that keeps repeating
    /// is heard less and less often rather than turned off. 
    /// Thread-safe. The clock and each constant are parameters so the tests don't
    /// have to wait in real time.
    /// </summary>
    public sealed class LogThrottle
    {
        public static readonly TimeSpan DefaultFirstWait = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan DefaultLongestWait = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan DefaultForgetAfter = TimeSpan.FromMinutes(30);

        public const int DefaultFreeLines = 3;
        public const int DefaultMaxMessages = 200;

        /// <summary>
        /// One key for everything past the cap. The cap is there so a bug can't
        /// leak memory.
        /// </summary>
        private const string OverflowKey = "\u0001other";

        private static readonly Stopwatch ProcessClock = Stopwatch.StartNew();

        private readonly Func<TimeSpan> _clock;
        private readonly int _freeLines;
        private readonly TimeSpan _firstWait;
        private readonly TimeSpan _longestWait;
        private readonly TimeSpan _forgetAfter;
        private readonly int _maxMessages;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        public LogThrottle()
            : this(null, DefaultFreeLines, DefaultFirstWait, DefaultLongestWait,
                   DefaultForgetAfter, DefaultMaxMessages) { }

        public LogThrottle(Func<TimeSpan> clock, int freeLines,
                           TimeSpan firstWait, TimeSpan longestWait,
                           TimeSpan forgetAfter, int maxMessages)
        {
            _clock = clock ?? (() => ProcessClock.Elapsed);
            // At least one free line, so the first occurrence of a message is always written.
            _freeLines = Math.Max(1, freeLines);
            _firstWait = firstWait;
            // Keeps the cap from ever undercutting the first wait, so doubling never shrinks the
            // gap.
            _longestWait = longestWait < firstWait ? firstWait : longestWait;
            _forgetAfter = forgetAfter;
            _maxMessages = Math.Max(1, maxMessages);
        }

        /// <summary>
        /// True when the caller should write the line. heldSinceLast is how many
        /// times this same message came up since the line that was last written, so
        /// the caller can say "4 more times since" instead of dropping the detail.
        ///
        /// Keyed on the exact text given, so change what you pass as the key and
        /// it counts as a different message. A value that changes on every call
        /// (a timestamp, the epoch number) means each one writes.
        /// </summary>
        public bool ShouldLog(string key, out int heldSinceLast)
        {
            heldSinceLast = 0;
            if (key == null) key = string.Empty; // Dictionary rejects null, and one bad caller kills the thread that logs

            lock (_lock)
            {
                // The clock is read inside the lock so entries see non-decreasing times in call
                // order.
                TimeSpan now = _clock();
                // Find may hand back the shared overflow entry, so unrelated new messages throttle
                // together once the cap is hit.
                Entry e = Find(key, now);

                // It had gone quiet, so start over.
                if (e.Written > 0 && now - e.LastSeen >= _forgetAfter)
                {
                    e.Written = 0;
                    e.Wait = TimeSpan.Zero;
                    e.NextAllowed = TimeSpan.Zero;
                }
                e.LastSeen = now;

                if (e.Written >= _freeLines && now < e.NextAllowed)
                {
                    // Counted so the next written line can report how many were swallowed.
                    e.Held++;
                    return false;
                }

                // This is a write. The count of free lines decides where the gap starts.
                e.Written++;
                if (e.Written == _freeLines)
                {
                    // With the defaults, writes 1 to 3 are free, and write 3 sets a 20 s gap.
                    e.Wait = _firstWait;            // last free line: _firstWait from here
                }
                else if (e.Written > _freeLines)
                {
                    TimeSpan doubled = e.Wait + e.Wait;
                    // With the defaults, the gaps after writes 3, 4, 5 and onward are 20 s, 40 s,
                    // 80 s, 160 s, 320 s, then 600 s for good.
                    e.Wait = doubled > _longestWait ? _longestWait : doubled;
                }
                // Before the last free line NextAllowed stays zero, so nothing is held.
                if (e.Written >= _freeLines)
                    e.NextAllowed = now + e.Wait;

                heldSinceLast = e.Held;
                e.Held = 0;
                return true;
            }
        }

        /// <summary>How many messages are tracked right now.</summary>
        public int MessageCount { get { lock (_lock) { return _entries.Count; } } }

        /// <summary>
        /// Finds, or makes room to make, the entry for a key. lock held.
        /// </summary>
        private Entry Find(string key, TimeSpan now)
        {
            Entry e;
            if (_entries.TryGetValue(key, out e)) return e;

            // Stale entries are only swept when the cap is reached, not on every call.
            if (_entries.Count >= _maxMessages) Forget(now);
            if (_entries.Count >= _maxMessages)
            {
                // Everything tracked is still live, so fold the new ones together.
                if (!_entries.TryGetValue(OverflowKey, out e))
                {
                    e = new Entry();
                    // The overflow entry takes a slot past the cap, so the count can reach the cap
                    // plus one.
                    _entries[OverflowKey] = e;
                }
                return e;
            }

            e = new Entry();
            _entries[key] = e;
            return e;
        }

        private void Forget(TimeSpan now)
        {
            List<string> gone = null;
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (KeyValuePair<string, Entry> kv in _entries)
            {
                if (now - kv.Value.LastSeen >= _forgetAfter)
                {
                    if (gone == null) gone = new List<string>();
                    gone.Add(kv.Key);
                }
            }
            if (gone != null)
                foreach (string k in gone)
                    _entries.Remove(k);
        }

        private sealed class Entry
        {
            public int Written;
            public int Held;
            public TimeSpan Wait;
            public TimeSpan NextAllowed;
            public TimeSpan LastSeen;
        }
    }
}
