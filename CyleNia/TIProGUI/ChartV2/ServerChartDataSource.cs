/*
 * Fetches chart bars and streams live quotes from the data server. RequestBars sends one
 * chart_bars message per call and keeps its cancel token in _pending until the reply arrives. The
 * reply's XML is then parsed into bars sorted by time and handed over through Deliver.
 * SubscribeQuotes starts one streaming single-symbol top list per call, and each row becomes a
 * ChartQuote whose previous close is the price less the FCD change. Dispose cancels the waiting
 * requests and stops every listener; after it, RequestBars answers Failed and SubscribeQuotes
 * returns a listener that never starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The charts' data from the data server: bars through the "chart_bars" command (an API reply
    /// with one BAR element a bar: T (UTC epoch seconds), O, H, L, C, V), quotes through a streaming
    /// single-symbol top list of Price and FCD (the change from the close). Callbacks come on the UI
    /// thread of the control given, when it has one.
    /// </summary>
    public class ServerChartDataSource : IChartDataSource
    {
        private readonly IConnectionMaster _connectionMaster;
        private readonly Control _uiThread;
        /// <summary>
        /// Cancel tokens of bar requests still waiting for a reply; both the reply callback and
        /// Dispose change the list, so every use locks it.
        /// </summary>
        private readonly List<TalkWithServer.CancelToken> _pending = new List<TalkWithServer.CancelToken>();
        /// <summary>
        /// Listeners started and not yet disposed; a listener's own Dispose removes it under the
        /// same lock.
        /// </summary>
        private readonly List<QuoteListener> _quotes = new List<QuoteListener>();
        private bool _disposed;

        public ServerChartDataSource(IConnectionMaster connectionMaster, Control uiThread)
        {
            _connectionMaster = connectionMaster;
            _uiThread = uiThread;
        }

        public void RequestBars(BarsRequest request, Action<BarsResult> done)
        {
            ISendManager sendManager = _connectionMaster?.SendManager;
            // A disposed source, a missing connection or a blank symbol still answers done, with
            // Failed, rather than leaving it uncalled.
            if (_disposed || sendManager == null || request == null || string.IsNullOrWhiteSpace(request.Symbol))
            {
                Deliver(() => done?.Invoke(new BarsResult { Failed = true, Error = "No chart data" }));
                return;
            }
            var cancelToken = new TalkWithServer.CancelToken();
            // The token is listed before sending, so a Dispose that comes before the reply can
            // cancel the message.
            lock (_pending)
                _pending.Add(cancelToken);
            // Numbers go in invariant culture, extended as "1" or "0", and an absent BeforeTimeT
            // as an empty string.
            Dictionary<string, byte[]> message = TalkWithServer.CreateMessage(
                "command", "chart_bars",
                "symbol", request.Symbol.Trim().ToUpperInvariant(),
                "minutes", request.Minutes.ToString(CultureInfo.InvariantCulture),
                "extended", request.Extended ? "1" : "0",
                "count", request.RowCount.ToString(CultureInfo.InvariantCulture),
                "before", request.BeforeTimeT.HasValue ? request.BeforeTimeT.Value.ToString(CultureInfo.InvariantCulture) : "");
            sendManager.SendMessage(message, (body, clientId) =>
            {
                // The reply drops its own token first, so a later Dispose does not try to cancel a
                // message already answered.
                lock (_pending)
                    _pending.Remove(cancelToken);
                BarsResult result = Parse(body);
                Deliver(() => done?.Invoke(result));
            }, false, null, cancelToken);
        }

        /// <summary>The bars of a chart_bars reply, oldest first; Failed when there is no reply or it is an error.</summary>
        public static BarsResult Parse(byte[] body)
        {
            XmlNode api = XmlHelper.Get(body)?.DocumentElement;
            if (api == null)
                return new BarsResult { Failed = true, Error = "No answer from the server" };
            // An error reply becomes Failed, carrying the server's message when it has one.
            if (api.Property("type", "") == "error")
                return new BarsResult { Failed = true, Error = api.Property("message", "The server refused") };
            var result = new BarsResult();
            foreach (XmlElement node in api.Enum())
            {
                // Children other than BAR are skipped, and a missing attribute reads as 0.
                if (node.Name != "BAR")
                    continue;
                result.Bars.Add(new ChartBar
                {
                    TimeT = node.Property("T", 0L),
                    Open = node.Property("O", 0.0),
                    High = node.Property("H", 0.0),
                    Low = node.Property("L", 0.0),
                    Close = node.Property("C", 0.0),
                    Volume = node.Property("V", 0L)
                });
            }
            // Sorting makes the list oldest first whatever order the server sent: times 300, 100,
            // 200 come out as 100, 200, 300.
            result.Bars.Sort((a, b) => a.TimeT.CompareTo(b.TimeT));
            return result;
        }

        public IDisposable SubscribeQuotes(string symbol, Action<ChartQuote> onQuote)
        {
            // A listener is returned even when nothing can stream, so the caller always has a
            // handle to dispose; such a listener is never added or started.
            var listener = new QuoteListener(this, (symbol ?? "").Trim().ToUpperInvariant(), onQuote);
            ISendManager sendManager = _connectionMaster?.SendManager;
            if (_disposed || sendManager == null || listener.Symbol.Length == 0 || onQuote == null)
                return listener;
            lock (_quotes)
                _quotes.Add(listener);
            listener.Start(sendManager);
            return listener;
        }

        private void Deliver(Action action)
        {
            // Posts only to a live control with a handle, from another thread; on the control's
            // own thread, or with no usable control, the action runs inline.
            if (_uiThread != null && !_uiThread.IsDisposed && _uiThread.IsHandleCreated && _uiThread.InvokeRequired)
            {
                try
                {
                    _uiThread.BeginInvoke((MethodInvoker)(() => action()));
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            // Also reached when BeginInvoke throws InvalidOperationException, so the callback is
            // run here instead of being lost.
            action();
        }

        public void Dispose()
        {
            // Set first, so requests and subscriptions made from here on are refused.
            _disposed = true;
            List<TalkWithServer.CancelToken> pending;
            lock (_pending)
            {
                // Copies are taken under the lock and worked outside it, since each listener's
                // Dispose removes itself from _quotes while the loop runs.
                pending = new List<TalkWithServer.CancelToken>(_pending);
                _pending.Clear();
            }
            foreach (TalkWithServer.CancelToken token in pending)
                _connectionMaster?.SendManager?.CancelMessage(token);
            List<QuoteListener> quotes;
            lock (_quotes)
            {
                quotes = new List<QuoteListener>(_quotes);
                _quotes.Clear();
            }
            foreach (QuoteListener quote in quotes)
                quote.Dispose();
        }

        /// <summary>One symbol's quote stream; disposing it stops the top list.</summary>
        private sealed class QuoteListener : TopListRequest.Listener, IDisposable
        {
            private readonly ServerChartDataSource _owner;
            private readonly Action<ChartQuote> _onQuote;
            private TopListRequest.Token _token;
            private bool _stopped;

            public QuoteListener(ServerChartDataSource owner, string symbol, Action<ChartQuote> onQuote)
            {
                _owner = owner;
                Symbol = symbol;
                _onQuote = onQuote;
            }

            public string Symbol { get; }

            public void Start(ISendManager sendManager)
            {
                var request = new TopListRequest { SingleSymbol = Symbol, Streaming = true, OutsideMarketHours = true };
                request.AddExtraColumn("Price");
                request.AddExtraColumn("FCD");
                _token = request.Send(sendManager, this, Symbol);
            }

            void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                // Only the first row is read, and rows that arrive after the listener stopped are
                // dropped.
                if (_stopped || rows == null || rows.Count == 0)
                    return;
                double last = rows[0].GetAsDouble("c_Price", 0);
                // A row with no positive price is ignored rather than shown as a zero quote.
                if (last <= 0)
                    return;
                double change = rows[0].GetAsDouble("c_FCD", 0);
                // With Price 50.25 and FCD 1.25 the previous close comes out as 49.00.
                var quote = new ChartQuote { Symbol = Symbol, Last = last, PreviousClose = last - change };
                // _stopped is checked again when the post runs, since the listener may be disposed
                // between queuing and running.
                _owner.Deliver(() => { if (!_stopped) _onQuote(quote); });
            }

            void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
            {
            }

            void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
            {
            }

            public void Dispose()
            {
                _stopped = true;
                // _token is null when the listener was never started, so nothing is cancelled
                // then.
                _token?.Cancel();
                lock (_owner._quotes)
                    _owner._quotes.Remove(this);
            }
        }
    }
}
