/*
 * Looks up a per-symbol stop distance in dollars through single-symbol streaming top-list
 * requests, and turns it into a percent of price or a stop price. Fetch answers what it can from
 * SmartStopCache and sends one request for each remaining symbol. It gathers answers under a lock
 * until every symbol has replied or one shared timer fires. Either way, finish runs once: it
 * cancels the tokens and hands a copy of the answers to the callback through the dispatcher.
 * FetchPercent does the same for one symbol, and OneSymbol relays each row or disconnect as
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    internal static class SmartStopLookup
    {
        /// <summary>
        /// Code is the column added to each request; Wire is the key the value is read back under
        /// in each row.
        /// </summary>
        public const string Code = "SmartStopD";
        private const string Wire = "c_SmartStopD";
        private const double DefaultTimeoutSeconds = 6.0;

        /// <summary>The column's dollars for each symbol, or nothing - not zero,
        /// NOTHING - when the server never answered inside the deadline. Empty for
        /// a ticker the server has never seen.</summary>
        public static void Fetch(
            Dispatcher dispatcher,
            IEnumerable<string> symbols,
            Action<Dictionary<string, double>> done,
            double timeoutSeconds = DefaultTimeoutSeconds)
        {
            // Without a dispatcher or a callback there is nowhere to report, so nothing is sent
            // and no callback ever runs.
            if (dispatcher == null || done == null)
                return;

            // Trimming and upper-casing before Distinct makes " aapl" and "AAPL" a single request
            // and a single answer key.
            var wanted = (symbols ?? Enumerable.Empty<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim().ToUpperInvariant())
                .Distinct()
                .ToList();
            var answers = new Dictionary<string, double>();

            // Only what is not already here goes to the server, and a cache hit
            // never costs a millisecond of answering time.
            var wanted2 = new List<string>();
            double cached = 0.0;
            foreach (var s in wanted)
            {
                // A cache hit, looked up with 300.0, is answered here and never sent; only misses
                // go on to wanted2.
                if (SmartStopCache.TryGet(s, ref cached, 300.0))
                    answers[s] = cached;
                else
                    wanted2.Add(s);
            }
            // Even when the cache answered everything, the callback is posted through the
            // dispatcher rather than called inline, as on the network path.
            if (wanted2.Count == 0)
            {
                var copy = new Dictionary<string, double>(answers);
                dispatcher.BeginInvoke(new Action(() => done(copy)));
                return;
            }
            wanted = wanted2;

            // gate guards finished, replied and answers, which the reply handlers, the timer and
            // the send failures all touch.
            var gate = new object();
            var replied = new HashSet<string>();
            var tokens = new List<TopListRequest.Token>();
            var finished = false;

            // ONE deadline for the whole request, not one per symbol.
            var timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
            {
                Interval = TimeSpan.FromSeconds(timeoutSeconds)
            };
            // finish can be reached from the timer, from the last reply or from the check after
            // the send loop; the finished flag lets only the first call cancel and deliver.
            var finish = new Action(() =>
            {
                lock (gate)
                {
                    if (finished) return;
                    finished = true;
                }
                timer.Stop();
                foreach (var token in tokens)
                {
                    try
                    {
                        if (token != null)
                            token.Cancel();
                    }
                    catch
                    {
                    }
                }
                Dictionary<string, double> copy;
                // The callback gets its own copy, taken under the lock.
                lock (gate)
                    copy = new Dictionary<string, double>(answers);
                dispatcher.BeginInvoke(new Action(() => done(copy)));
            });
            timer.Tick += (s, e) => finish();
            timer.Start();

            foreach (var symbol in wanted)
            {
                var listener = new OneSymbol(symbol);
                listener.Answered += (sym, dollars) =>
                {
                    lock (gate)
                    {
                        if (finished)
                            return;
                        // A zero answer, from a disconnect, an empty row or a missing column,
                        // still counts as a reply but adds no entry, so the symbol is absent
                        // rather than zero.
                        if (dollars > 0.0)
                        {
                            answers[sym] = dollars;
                            SmartStopCache.Note(sym, dollars);
                        }
                        replied.Add(sym);
                        // Example: with 3 symbols sent, the third distinct reply completes the
                        // set. A repeated streaming reply for the same symbol leaves the count
                        // unchanged, because replied is a set.
                        if (replied.Count < wanted.Count)
                            return;
                    }
                    finish();
                };
                try
                {
                    // Streaming, not a snapshot.
                    var request = new TopListRequest
                    {
                        SingleSymbol = symbol,
                        Streaming = true,
                        // Asked outside market hours too.
                        OutsideMarketHours = true
                    };
                    request.AddExtraColumn(Code);
                    tokens.Add(request.Send(ConnectionMaster.First.SendManager, listener, symbol));
                }
                catch
                {
                    // A symbol whose send throws counts as replied, so the lookup can still
                    // complete without it.
                    lock (gate)
                        replied.Add(symbol);
                }
            }

            // If every send threw, no listener will ever call finish, so this check delivers at
            // once instead of waiting for the timer; a second call to finish does nothing.
            bool complete;
            lock (gate)
                complete = replied.Count >= wanted.Count;
            if (complete)
                finish();
        }

        /// <summary>The stop's dollars as a PERCENT of the price.
        ///
        /// Null unless the ticker's answer AND the price are both real, so the
        /// hint line falls back to the dollar figure instead of reporting "0.0%".</summary>
        public static void FetchPercent(
            Dispatcher dispatcher,
            string symbol,
            Action<double?> done,
            double timeoutSeconds = DefaultTimeoutSeconds)
        {
            if (dispatcher == null || done == null)
                return;
            if (string.IsNullOrWhiteSpace(symbol))
            {
                dispatcher.BeginInvoke(new Action(() => done(null)));
                return;
            }
            symbol = symbol.Trim().ToUpperInvariant();
            var gate = new object();
            var finished = false;
            TopListRequest.Token token = null;
            var timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
            {
                Interval = TimeSpan.FromSeconds(timeoutSeconds)
            };
            // Stopping the timer, cancelling the token and calling done all happen in one action
            // posted to the dispatcher, after the finished flag is set.
            var finish = new Action<double?>(percent =>
            {
                lock (gate)
                {
                    if (finished) return;
                    finished = true;
                }
                dispatcher.BeginInvoke(new Action(() =>
                {
                    timer.Stop();
                    try { token?.Cancel(); } catch { }
                    done(percent);
                }));
            });
            timer.Tick += (s, e) => finish(null);
            timer.Start();

            var listener = new OneSymbol(symbol);
            // The first answer settles the result: a positive stop and a positive price give a
            // percent, anything else gives null. Example: 0.50 dollars on a 25.00 price gives 0.50
            // / 25.00 * 100 = 2.0, and only then is the dollar figure cached.
            listener.AnsweredWithPrice += (sym, dollars, price) =>
            {
                if (dollars > 0.0 && price > 0.0)
                {
                    SmartStopCache.Note(sym, dollars);
                    finish(dollars / price * 100.0);
                }
                else
                    finish(null);
            };
            try
            {
                var request = new TopListRequest
                {
                    SingleSymbol = symbol,
                    Streaming = true,
                    OutsideMarketHours = true
                };
                request.AddExtraColumn(Code);
                token = request.Send(ConnectionMaster.First.SendManager, listener, symbol);
            }
            catch
            {
                // A send that throws delivers null right away instead of waiting out the timer.
                finish(null);
            }
        }

        /// <summary>The stop PRICE: the entry, moved against the position by the
        /// dollars. Null when there is no price or no dollars, or when the stop
        /// would not be above zero - a stop of zero is a market order.</summary>
        public static decimal? StopPriceFor(bool isLong, decimal price, double dollars)
        {
            // Example: long at 10.00 with 0.75 dollars gives 9.25 and short gives 10.75. Long at
            // 0.50 with 0.75 gives -0.25, which returns null.
            if (price <= 0m || dollars <= 0.0)
                return null;
            var stop = isLong ? price - (decimal)dollars : price + (decimal)dollars;
            return stop > 0m ? stop : (decimal?)null;
        }

        /// <summary>
        /// Adapts the top-list listener callbacks to two events: Fetch listens to Answered and
        /// FetchPercent to AnsweredWithPrice.
        /// </summary>
        private sealed class OneSymbol : TopListRequest.Listener
        {
            private readonly string _symbol;
            public event Action<string, double> Answered;
            public event Action<string, double, double> AnsweredWithPrice;

            public OneSymbol(string symbol)
            {
                _symbol = symbol;
            }

            public void OnDisconnect(TopListRequest.Token token)
            {
                // A disconnect reports zeros, so a waiting lookup counts the symbol as answered
                // instead of holding out for the timer.
                Answered?.Invoke(_symbol, 0.0);
                AnsweredWithPrice?.Invoke(_symbol, 0.0, 0.0);
            }

            public void OnMetaData(TopListRequest.Token token)
            {
            }

            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                // Only the first row is read; a missing row, column or price becomes 0.0, which
                // both handlers treat as no answer.
                var row = rows?.FirstOrDefault();
                Answered?.Invoke(_symbol, row == null ? 0.0 : row.GetAsDouble(Wire, 0.0));
                AnsweredWithPrice?.Invoke(
                    _symbol,
                    row == null ? 0.0 : row.GetAsDouble(Wire, 0.0),
                    row == null ? 0.0 : CommonAlertFields.GetPrice(row, 0.0));
            }
        }
    }
}
