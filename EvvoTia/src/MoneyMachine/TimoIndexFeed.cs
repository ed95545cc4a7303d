/*
 * Tracks the market gauges' day-change percentages and SPY's intraday reading from one chart data
 * source that is built lazily through the injected factory. Percents subscribes to quotes when it
 * is polled, and it retries every 15 seconds until a quote from any gauge yields a percentage. Spy
 * requests one-minute bars at most once a minute and combines the bar-derived reading with the
 * first gauge's live percent. Quote and bar callbacks write shared fields that the polling methods
 * read. Dispose releases the subscriptions and the source, and after that no new requests start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI.ChartV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>Quote-data owner behind the market weather: subscribes to each
    /// gauge's quotes through a source built on demand, shows nothing until a
    /// quote has answered, and retries the subscriptions until one has.</summary>
    internal sealed class TimoIndexFeed : IDisposable
    {
        private const int RetrySeconds = 15;
        private const int BarSeconds = 60;

        private readonly Func<IChartDataSource> _make;
        private IChartDataSource _source;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Holds one slot per gauge in CalrarelWeather.Gauges order, and each slot stays null until
        /// that gauge's quote gives a change percent.
        /// </summary>
        private readonly double?[] _percents = new double?[CalrarelWeather.Gauges.Length];
        /// <summary>
        /// Set by the first usable quote from any gauge, which stops further resubscribing even
        /// while other slots are still null.
        /// </summary>
        private bool _quoted;
        private DateTime _nextTry = DateTime.MinValue;
        private bool _disposed;
        private DateTime _nextBars = DateTime.MinValue;
        private CalrarelWeather.Reading _intraday = new CalrarelWeather.Reading();

        public TimoIndexFeed(Func<IChartDataSource> make) { _make = make; }

        public double?[] Percents()
        {
            // Returns a copy, so callers cannot write into the array that the quote callbacks
            // update.
            if (!_quoted && !_disposed && DateTime.Now >= _nextTry) Subscribe();
            return (double?[])_percents.Clone();
        }

        /// <summary>SPY's reading: the day's change from the live quote, while
        /// FromOpen and Recent come from the session's one-minute bars since the
        /// open, asked for at most once a minute.</summary>
        public CalrarelWeather.Reading Spy()
        {
            // Spy never subscribes to quotes, so Day stays null unless Percents has been polled.
            if (!_disposed && DateTime.Now >= _nextBars) AskBars();
            // Taking a local snapshot keeps FromOpen and Recent from the same reading if a
            // callback replaces _intraday in the meantime.
            var intraday = _intraday;
            return new CalrarelWeather.Reading
            {
                Day = _percents[0],
                FromOpen = intraday.FromOpen,
                Recent = intraday.Recent,
            };
        }

        private void AskBars()
        {
            // The deadline is set before the request, so a failed or unanswered request still
            // waits a full minute before the next try.
            _nextBars = DateTime.Now.AddSeconds(BarSeconds);
            try
            {
                if (_source == null) _source = _make?.Invoke();
                // Computes the session start in Unix seconds as 9:30 on today's date, shifted by
                // TimoMarket.LocalOffsetNow() and then converted through the machine's local
                // offset.
                long open = new DateTimeOffset(
                    DateTime.Today.AddHours(9.5) + TimoMarket.LocalOffsetNow()).ToUnixTimeSeconds();
                _source?.RequestBars(new BarsRequest
                {
                    Symbol = CalrarelWeather.Gauges[0].Symbol,
                    Minutes = 1,
                    Extended = false,
                    RowCount = 400,
                }, result =>
                {
                    try
                    {
                        // A late, failed or empty result leaves the previous reading in place.
                        if (_disposed || result == null || result.Failed || result.Bars == null) return;
                        var session = result.Bars
                            .Where(b => b.TimeT >= open && b.Close > 0).ToList();
                        _intraday = session.Count == 0
                            ? new CalrarelWeather.Reading()
                            : CalrarelWeather.Intraday(session[0].Open,
                                session.Select(b => b.Close).ToList());
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                });
            }
            catch (Exception e) { e.ToString(); }
        }

        private void Subscribe()
        {
            // The deadline is set first, so an attempt that throws or finds no source is retried
            // 15 seconds later.
            _nextTry = DateTime.Now.AddSeconds(RetrySeconds);
            try
            {
                // Drops earlier subscriptions so that a retry does not stack duplicate handlers.
                Release();
                if (_source == null) _source = _make?.Invoke();
                if (_source == null) return;
                for (int i = 0; i < CalrarelWeather.Gauges.Length; i++)
                {
                    // Copies the index so that each callback writes its own slot rather than the
                    // final loop value.
                    int slot = i;
                    _subscriptions.Add(_source.SubscribeQuotes(CalrarelWeather.Gauges[i].Symbol, q =>
                    {
                        double? percent = CalrarelWeather.ChangePercent(q.Last, q.PreviousClose);
                        // A quote without a computable change leaves both the slot and _quoted
                        // unchanged.
                        if (percent == null) return;
                        _percents[slot] = percent;
                        _quoted = true;
                    }));
                }
            }
            catch (Exception e) { e.ToString(); }
        }

        private void Release()
        {
            foreach (var subscription in _subscriptions)
            {
                try { subscription?.Dispose(); } catch (Exception e) { e.ToString(); }
            }
            _subscriptions.Clear();
        }

        public void Dispose()
        {
            // This guard makes repeated Dispose calls harmless.
            if (_disposed) return;
            _disposed = true;
            Release();
            try { (_source as IDisposable)?.Dispose(); } catch (Exception e) { e.ToString(); }
            _source = null;
        }
    }
}
