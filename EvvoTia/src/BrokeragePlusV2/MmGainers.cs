using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The stocks gaining the most today, read from a one-off top list and kept for a few minutes.
    /// </summary>
    internal static class MmGainers
    {
        /// <summary>
        /// The top list: sorted by change from the previous close, price at least $2, five-day volume at
        /// least 250,000, on NYSE, ARCA, AMEX and Nasdaq, outside market hours too.
        /// </summary>
        private const string Config = "form=1&sort=MaxFCP&count=8&MinPrice=2&MinVol5D=250000"
            + "&X_NYSE=on&X_ARCA=on&X_AMEX=on&XN=on"
            + "&show0=D_Symbol&show1=Price&show2=FCP&col_ver=1&omh=1";

        private static readonly TimeSpan Fresh = TimeSpan.FromMinutes(3);

        private static bool _asking;
        private static List<Gainer> _last = new List<Gainer>();
        private static DateTime _at = DateTime.MinValue;
        /// <summary>
        /// Every caller who asked while the request was still out; they are all answered together.
        /// </summary>
        private static readonly List<Action<List<Gainer>>> _waiting = new List<Action<List<Gainer>>>();

        /// <summary>The gainers read last time.</summary>
        public static List<Gainer> Known => new List<Gainer>(_last);

        public sealed class Gainer
        {
            public string Symbol;
            public double ChangePercent;
            public double Price;
        }

        /// <summary>
        /// The usable gainers, largest change first - only stocks up at least MinimumGainPercent, one row
        /// per symbol. Pure (the rows in, the stocks out).
        /// </summary>
        public static List<Gainer> Pick(IEnumerable<Gainer> rows, int take = 3)
        {
            // Symbols are matched with case and spaces ignored, and the first row seen for each is
            // kept; the cut at MinimumGainPercent comes before that.
            return (rows ?? Enumerable.Empty<Gainer>())
                .Where(g => g != null && !string.IsNullOrWhiteSpace(g.Symbol)
                    && g.ChangePercent >= MinimumGainPercent)
                .GroupBy(g => g.Symbol.Trim().ToUpperInvariant())
                .Select(g => g.First())
                .OrderByDescending(g => g.ChangePercent)
                .Take(Math.Max(0, take))
                .ToList();
        }

        /// <summary>The smallest change from the previous close, in %, that counts as a gainer.</summary>
        public const double MinimumGainPercent = 0.5;

        /// <summary>
        /// Asks for the leading gainers, unless the last answer is still fresh. The callback is always run
        /// on the given dispatcher, with whatever (possibly nothing) came back; a request gets 8 seconds.
        /// </summary>
        public static void Warm(Dispatcher dispatcher, Action<List<Gainer>> done = null)
        {
            if (dispatcher == null)
                return;
            // A fresh answer is served from the cache, and the callback is still sent through the
            // dispatcher rather than run inline.
            if (DateTime.UtcNow - _at < Fresh)
            {
                if (done != null)
                    dispatcher.BeginInvoke((Action)(() => done(Known)));
                return;
            }
            // The callback is queued before the _asking check, so a caller who arrives mid-request
            // is answered by that same request.
            if (done != null)
                lock (_waiting)
                    _waiting.Add(done);
            if (_asking)
                return;
            // _asking is only set and cleared here and on the dispatcher, so Warm is expected to
            // be called on that dispatcher's thread.
            _asking = true;
            var timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher) { Interval = TimeSpan.FromSeconds(8) };
            TopListRequest.Token token = null;
            // Every way out below may be reached from a worker thread (the listener, the disconnect), so the
            // answer is claimed exactly once.
            bool finished = false;
            object gate = new object();
            // finish may be called by the timer, the listener, a disconnect or the catch; the gate
            // lets only the first of them through.
            Action<List<Gainer>> finish = rows =>
            {
                lock (gate)
                {
                    if (finished)
                        return;
                    finished = true;
                }
                dispatcher.BeginInvoke((Action)(() =>
                {
                    timer.Stop();
                    try { token?.Cancel(); } catch { /* the list can close on its own */ }
                    // A timeout or failure keeps the previous list and leaves _at unchanged, so
                    // the next Warm asks again.
                    if (rows != null)
                    {
                        _last = Pick(rows);
                        _at = DateTime.UtcNow;
                    }
                    _asking = false;
                    List<Action<List<Gainer>>> waiting;
                    lock (_waiting)
                    {
                        waiting = new List<Action<List<Gainer>>>(_waiting);
                        _waiting.Clear();
                    }
                    // The callbacks run outside the lock, so one of them can call Warm again
                    // without a deadlock.
                    foreach (var f in waiting)
                        f(Known);
                }));
            };
            timer.Tick += (s, e) => finish(null);
            timer.Start();
            try
            {
                var request = new TopListRequest
                {
                    Collaborate = Config,
                    OutsideMarketHours = true,
                    SaveToMru = false,
                    Streaming = true
                };
                var columns = request.AddExtraColumn("FCP");
                var listener = new Listener(columns, finish);
                // token is assigned only after Send returns; if finish runs before that, the
                // Cancel in finish sees null.
                token = request.Send(ConnectionMaster.First.SendManager, listener, "MmGainers");
            }
            catch
            {
                finish(null);
            }
        }

        private sealed class Listener : TopListRequest.Listener
        {
            private readonly string _change;
            private readonly Action<List<Gainer>> _done;

            public Listener(string change, Action<List<Gainer>> done)
            {
                _change = change;
                _done = done;
            }

            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                var gainers = new List<Gainer>();
                foreach (var row in rows ?? new List<RowData>())
                {
                    try
                    {
                        gainers.Add(new Gainer
                        {
                            Symbol = CommonAlertFields.GetSymbol(row, ""),
                            ChangePercent = row.GetAsDouble(_change, 0),
                            Price = CommonAlertFields.GetPrice(row, 0)
                        });
                    }
                    catch
                    {
                        // One malformed row must not throw the rest away.
                    }
                }
                // The first batch of rows answers the request; later streamed batches are dropped
                // by the finished flag.
                _done?.Invoke(gainers);
            }

            public void OnDisconnect(TopListRequest.Token token) => _done?.Invoke(null);

            public void OnMetaData(TopListRequest.Token token)
            {
            }
        }
    }
}
