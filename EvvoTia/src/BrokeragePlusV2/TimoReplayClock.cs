using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // One owner of replay time. Glides can be interrupted (they restart from the current presented moment) and are
    // idempotent (asking again for the same target while one is in flight changes nothing).
    public sealed class TimoReplayClock
    {
        public static readonly TimeSpan Sweep = TimeSpan.FromSeconds(3);
        public static readonly TimeSpan Glide = TimeSpan.FromSeconds(1.2);

        private readonly DateTime _first;
        private readonly DateTime _last;
        private DateTime _from, _to, _started;
        private TimeSpan _duration;

        public TimoReplayClock(DateTime first, DateTime last)
        {
            _first = first;
            // A last moment before first is treated as first, so the replay span is never
            // negative.
            _last  = last < first ? first : last;
            _from = _to = _first;
            _started = DateTime.MinValue;
            _duration = TimeSpan.Zero;
        }

        public DateTime First { get { return _first; } }
        public DateTime Last  { get { return _last;  } }
        public DateTime Target { get { return _to;   } }

        public void GlideTo(DateTime target, TimeSpan duration, DateTime now)
        {
            var presented = At(now);
            if (target > _last) target = _last;
            // Clamping to _to and never to the presented moment means an interrupted glide still
            // ends at or past its earlier target.
            if (target < _to) target = _to;   // replay does not run backwards
            // A repeat request for the current target while a glide is in flight returns here, so
            // that glide is not restarted. A request after the glide has settled restarts from the
            // presented moment, but with _from equal to _to nothing moves.
            if (target == _to && Moving(now)) return;
            // The new glide starts from the moment shown right now, not from the old _from, so an
            // interruption does not jump.
            _from = presented; _to = target; _started = now;
            _duration = duration <= TimeSpan.Zero ? TimeSpan.Zero : duration;
        }

        // The presented moment: an ease-out glide, so time decelerates into the target. Deterministic in `now`.
        public DateTime At(DateTime now)
        {
            // A zero duration, or a glide that has finished, snaps to the target. This check also
            // keeps the division below from ever using a zero duration.
            if (_duration <= TimeSpan.Zero || now >= _started + _duration) return _to;
            if (now <= _started) return _from;
            var t = (now - _started).TotalMilliseconds / _duration.TotalMilliseconds;
            // Cubic ease-out, 1-(1-t)^3, moves fast at the start and slows into the target. At
            // t=0.5 it has covered 87.5% of the span, and at t=1 it has covered all of it.
            var eased = 1 - Math.Pow(1 - t, 3);
            return _from + TimeSpan.FromTicks((long)((_to - _from).Ticks * eased));
        }

        public bool Moving(DateTime now) { return _duration > TimeSpan.Zero && now < _started + _duration && _from != _to; }
        public bool AtEnd(DateTime now) { return !Moving(now) && _to >= _last; }

        // The moment the action began: the first sample whose signal is nonzero, or the earliest sample if none is.
        public static DateTime StartOfAction(IList<KeyValuePair<DateTime, double>> curve)
        {
            if (curve == null || curve.Count == 0) return DateTime.MinValue;
            foreach (var p in curve.OrderBy(p => p.Key))
            {
                // Any value of magnitude 0.5 or more counts as nonzero, so small noise does not
                // mark the start of the action.
                if (Math.Abs(p.Value) >= 0.5) return p.Key;
            }
            return curve.Min(p => p.Key);
        }

        // How far the warm-up may run: up to the first drawn line when it lies ahead, otherwise a tenth of the way.
        // Without a line the warm-up may go all the way.
        public static DateTime SweepTarget(DateTime start, DateTime last, DateTime? firstMoment)
        {
            if (firstMoment == null) return last;
            if (firstMoment.Value > start) return firstMoment.Value > last ? last : firstMoment.Value;
            // For example, with 100 minutes between start and last, the warm-up stops 10 minutes
            // in. If last is before start, the step is zero.
            return start + TimeSpan.FromTicks(Math.Max(0, (last - start).Ticks / 10));
        }

        // The earliest moment a line is drawn. MaxValue marks a line with no start of its own; such a line does not
        // count.
        public static DateTime? FirstMoment(IEnumerable<DateTime?> lineMoments)
        {
            var moments = (lineMoments ?? Enumerable.Empty<DateTime?>())
                .Where(m => m.HasValue && DateTime.MaxValue != m.Value).Select(m => m.Value).ToList();
            return moments.Count > 0 ? moments.Min() : (DateTime?)null;
        }
    }
}
