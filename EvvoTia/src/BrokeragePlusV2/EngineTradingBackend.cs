/*
 * Adapts a BrokeragePlusV2Engine, fetched anew from a factory on each use, to the ticket's
 * ITradingBackend. Engine accounts, positions and open orders become ticket records keyed by
 * KeyOf, and a ticket request becomes an OrderEntryModel that the engine submits. Changed
 * listeners are fed by ListChanged handlers on the engine's account, position and order lists;
 * these are attached with the first listener and detached with the last. Quote subscriptions share
 * one market-data subscription per symbol through a reference count. Each member that reads the
 * engine gives an empty, null or refused result, or does nothing, while the factory yields no
 * engine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.TradeTicket;
using DalneVia.Clients.MarketData;
using DalneVia.Models;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The seam between the trade ticket and the engine that actually trades: accounts, quotes, positions,
    /// working orders, sending and cancelling.
    ///
    /// Accounts rank connected first.  The names go through <see cref="Privacy"/>.
    /// </summary>
    public sealed class EngineTradingBackend : ITradingBackend
    {
        /// <summary>
        /// The same source tag is passed when subscribing and when unsubscribing, so the pair
        /// matches up.
        /// </summary>
        internal const string QuoteSource = "TradeTicket";

        /// <summary>
        /// Invoked on every access through Engine, so each call works with whatever engine the
        /// factory returns at that moment, or with none.
        /// </summary>
        private readonly Func<BrokeragePlusV2Engine> _engine;
        /// <summary>
        /// The engine whose three lists currently carry Engine_ListChanged; null while nothing is
        /// hooked.
        /// </summary>
        private BrokeragePlusV2Engine _hooked;
        private Action _changed;
        /// <summary>
        /// Number of live subscriptions per trimmed, upper-cased symbol, compared ordinally; an
        /// entry is removed when its count reaches zero.
        /// </summary>
        private readonly Dictionary<string, int> _quoteSubscribers = new Dictionary<string, int>(StringComparer.Ordinal);

        public EngineTradingBackend(Func<BrokeragePlusV2Engine> engine) { _engine = engine; }

        private BrokeragePlusV2Engine Engine => _engine?.Invoke();

        /// <summary>One account's identity: the broker's code and the account's name.</summary>
        public static string KeyOf(Account account) =>
            account == null ? null : (account.Broker?.InternalCode() ?? "?") + ":" + account.Name;

        /// <summary>"PAP" is the broker code paper accounts carry.</summary>
        public static bool IsSim(Account account) => account?.Broker?.InternalCode() == "PAP";

        /// <summary>
        /// Connected is false when the account has no broker, so such accounts sort with the
        /// disconnected ones.
        /// </summary>
        private static TicketAccount Describe(Account account) => new TicketAccount
        {
            Key = KeyOf(account),
            Name = Privacy.ShownName(account),
            IsSim = IsSim(account),
            Connected = account.Broker?.IsConnected() == true,
        };

        public IReadOnlyList<TicketAccount> Accounts
        {
            get
            {
                // Read once so the whole list comes from a single engine instance.
                var engine = Engine;
                if (engine == null) return new TicketAccount[0];
                // The list is copied before projecting, and LINQ ordering is stable, so connected
                // accounts come first and each group keeps the engine's own order.
                return engine.AccountsList.ToList().Select(Describe)
                    .OrderByDescending(a => a.Connected).ToList();
            }
        }

        /// <summary>
        /// Send sets ChartTradeAccount after a successful submit, so the next ticket defaults to
        /// the account last traded; this is null when there is no engine or no such account.
        /// </summary>
        public string DefaultAccountKey => KeyOf(Engine?.ChartTradeAccount);

        private Account FindAccount(BrokeragePlusV2Engine engine, string key)
        {
            if (engine == null || string.IsNullOrEmpty(key)) return null;
            // Matching is by the broker-code:name key, so an account named X on the paper broker
            // is found by "PAP:X".
            return engine.AccountsList.ToList().FirstOrDefault(a => KeyOf(a) == key);
        }

        public event Action Changed
        {
            // Every add calls Hook, which does nothing if the current engine is already hooked and
            // moves the handlers if the factory now returns another engine.
            add { _changed += value; Hook(); }
            // Handlers stay on the engine while at least one listener remains.
            remove { _changed -= value; if (_changed == null) Unhook(); }
        }

        // Unhooked when the last listener leaves.
        private void Hook()
        {
            var engine = Engine;
            // Prevents attaching the same handler twice, which would raise Changed twice per list
            // change.
            if (ReferenceEquals(engine, _hooked)) return;
            // Drops the handlers from a previously hooked engine before moving to the new one.
            Unhook();
            if (engine == null) return;
            _hooked = engine;
            engine.AccountsList.ListChanged += Engine_ListChanged;
            engine.PositionsList.ListChanged += Engine_ListChanged;
            engine.OrdersList.ListChanged += Engine_ListChanged;
        }

        private void Unhook()
        {
            if (_hooked == null) return;
            _hooked.AccountsList.ListChanged -= Engine_ListChanged;
            _hooked.PositionsList.ListChanged -= Engine_ListChanged;
            _hooked.OrdersList.ListChanged -= Engine_ListChanged;
            _hooked = null;
        }

        /// <summary>
        /// Any add, remove or item change in any of the three lists is reported as a single
        /// argument-less Changed.
        /// </summary>
        private void Engine_ListChanged(object sender, ListChangedEventArgs e) => _changed?.Invoke();

        /// <summary>
        /// One instrument's market data for the ticket.  The trade-quote subscription is made once per
        /// symbol and released with its last subscriber.
        /// </summary>
        public IDisposable SubscribeQuote(string symbol, Action<TicketQuote> onQuote)
        {
            // Normalised first, so " abc " and "ABC" share one counter entry and one market-data
            // subscription.
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            var engine = Engine;
            // The returned object has no action, so disposing it changes no count.
            if (symbol.Length == 0 || engine == null || onQuote == null) return new Subscription(null);

            int count;
            // TryGetValue leaves count at 0 for a symbol not yet seen, so the first subscriber
            // stores 1.
            _quoteSubscribers.TryGetValue(symbol, out count);
            _quoteSubscribers[symbol] = count + 1;

            // One SubscribeTradeQuote per symbol, so two tickets on the same symbol share it.
            if (count == 0 && MarketDataClient.Created)
                MarketDataClient.Instance.SubscribeTradeQuote(QuoteSource, symbol, MarketDataType.TradeQuotesPlus);

            Instrument instrument = engine.GetInstrument(symbol, "STK");
            void OnData(Instrument i) => onQuote(QuoteOf(engine, i));
            instrument.InstrumentDataReady += OnData;
            // Delivers current data at once when some already exists, rather than waiting for the
            // next InstrumentDataReady.
            if (engine.LatestQuote(symbol) != null || instrument.Last > 0) onQuote(QuoteOf(engine, instrument));

            return new Subscription(() =>
            {
                instrument.InstrumentDataReady -= OnData;
                int left;
                // The decrement applies only when the symbol is still counted; at zero the entry
                // is removed and the shared market-data subscription released, otherwise the
                // lowered count is stored.
                if (_quoteSubscribers.TryGetValue(symbol, out left) && --left <= 0)
                {
                    _quoteSubscribers.Remove(symbol);
                    if (MarketDataClient.Created) MarketDataClient.Instance.UnSubscribeTradeQuote(QuoteSource, new List<string> { symbol });
                }
                else if (left > 0) _quoteSubscribers[symbol] = left;
            });
        }

        /// <summary>
        /// Each price prefers the engine's latest trade quote and falls back to the instrument's
        /// own field when the quote is missing or not positive. With a quote bid of 0 and an
        /// instrument bid of 10.05, Bid is 10.05. A null quote makes the lifted comparison false,
        /// so the instrument value is used.
        /// </summary>
        private static TicketQuote QuoteOf(BrokeragePlusV2Engine engine, Instrument instrument)
        {
            TradeQuote quote = engine.LatestQuote(instrument.Symbol);

            return new TicketQuote
            {
                Bid = quote?.Bid > 0 ? quote.Bid : instrument.Bid,
                Ask = quote?.Ask > 0 ? quote.Ask : instrument.Ask,
                Last = quote?.TradePrice > 0 ? quote.TradePrice : instrument.Last,
                PreviousClose = quote?.PreviousClosePrice ?? 0,
                BidSize = quote?.BidSize ?? instrument.BidSize,
                AskSize = quote?.AskSize ?? instrument.AskSize,
                BidCount = quote?.BidParticipantCount ?? 0,
                AskCount = quote?.AskParticipantCount ?? 0,
                TradeTime = quote != null && quote.TradeTime != default(DateTime) ? (DateTime?)quote.TradeTime : null,
                TradeSize = quote?.TradeSize ?? 0,
            };
        }

        /// <summary>
        /// Returns the first position on the symbol with non-zero shares; a null accountKey matches
        /// any account.
        /// </summary>
        public TicketPosition GetPosition(string symbol, string accountKey)
        {
            var engine = Engine;
            if (engine == null || string.IsNullOrEmpty(symbol)) return null;
            Position p = engine.PositionsList.ToList().FirstOrDefault(x =>
                x.Symbol == symbol && x.Shares != 0 && (accountKey == null || KeyOf(x.Account) == accountKey));
            return p == null ? null : new TicketPosition
            {
                Symbol = p.Symbol,
                AccountKey = KeyOf(p.Account),
                Shares = p.Shares,
                AverageCost = p.AverageCost,
                TodayProfit = p.TodayProfit,
            };
        }

        public IReadOnlyList<TicketWorkingOrder> WorkingOrders(string symbol, string accountKey)
        {
            var engine = Engine;
            if (engine == null || string.IsNullOrEmpty(symbol)) return new TicketWorkingOrder[0];
            // The broker's own working set for the symbol.
            var working = engine.OpenOrders(symbol).Where(o => o != null && (accountKey == null || KeyOf(o.Account) == accountKey))
                .ToList();
            // The filtered list is materialised first, so protective siblings are searched only
            // among orders shown for the same symbol and account filter.
            return working.Select(o => new TicketWorkingOrder
            {
                OrderId = o.OrderId,
                AccountKey = KeyOf(o.Account),
                Buy = o.Buy,
                Shares = o.Shares,
                LimitPrice = o.LimitPrice,
                StopPrice = o.StopPrice,
                IsProtective = IsProtectiveOrder(o),
                CanBulkCancel = o.TradeType == TradeType.Market || o.TradeType == TradeType.Limit,
                CancelTakesProtective = ProtectiveSibling(o, working) != null,
                ProtectiveSaid = SaidOf(ProtectiveSibling(o, working)),
                ProtectiveShares = Math.Abs(ProtectiveSibling(o, working)?.Shares ?? 0),
            }).ToList();
        }

        /// <summary>
        /// Stop, stop-limit and trailing-stop orders count as protective; every other trade type
        /// does not.
        /// </summary>
        private static bool IsProtectiveOrder(TradeOrder o) =>
            o != null && (o.TradeType == TradeType.Stop || o.TradeType == TradeType.StopLimit || o.TradeType == TradeType.TrailingStop);

        /// <summary>Whether this broker cancels a bracket leg's siblings itself; only the "ETR" broker is
        /// treated so.</summary>
        private static bool CancelsOcaSiblings(string brokerInternalCode) => "ETR" == brokerInternalCode;

        /// <summary>When cancelling <paramref name="order"/> would also drop a protective its bracket brings
        /// down with it, that protective - otherwise null.</summary>
        private static TradeOrder ProtectiveSibling(TradeOrder order, List<TradeOrder> working)
        {
            // Only non-protective orders in a named OCA group can take a protective down with
            // them.
            string group = order?.OcaGroup?.Name;
            if (string.IsNullOrEmpty(group) || IsProtectiveOrder(order)) return null;

            // The order's own broker is preferred, with its account's broker as the fallback.
            var broker = order.Broker ?? order.Account?.Broker;
            if (!CancelsOcaSiblings(broker?.InternalCode())) return null;

            // The sibling must be a different order, on the same buy or sell side, in the same
            // group, and protective; the first such order wins.
            return working.FirstOrDefault(other => other != null && !ReferenceEquals(other, order)
                && other.OrderId != order.OrderId && other.Buy == order.Buy
                && group == other.OcaGroup?.Name && IsProtectiveOrder(other));
        }

        private static string SaidOf(TradeOrder protective)
        {
            if (protective == null) return null;
            // The "C" format follows the current culture, so a stop of 12.5 reads "its stop at
            // $12.50" under a US culture.
            return protective.StopPrice == null ? "its stop" : "its stop at " + protective.StopPrice.Value.ToString("C");
        }

        /// <summary>
        /// The engine's order model for a ticket request.  <b>AutoSend</b> is set so the order goes out
        /// without another confirmation, and the request's <b>Source</b> is carried onto the order.
        /// Extended hours apply only to limit orders.
        /// </summary>
        public static OrderEntryModel ToOrderEntryModel(TicketOrderRequest request, Account account)
        {
            // A market request yields TradeType Market, a null Price, and FillPrePostMarket false
            // even when PrePost is set; only limit requests carry the limit price and extended
            // hours.
            return new OrderEntryModel
            {
                Symbol = request.Symbol,
                Buy = request.Buy,
                Shares = request.Shares,
                FillPrePostMarket = request.PrePost && request.Kind == TicketOrderKind.Limit,
                TradeType = request.Kind == TicketOrderKind.Limit ? TradeType.Limit : TradeType.Market,
                Price = request.Kind == TicketOrderKind.Limit ? request.LimitPrice : (decimal?)null,
                OrderAccount = account,
                TimeInForce = request.TimeInForce,
                TradeOrderSource = request.Source,
                AutoSend = true,
            };
        }

        public TicketSendResult Send(TicketOrderRequest request)
        {
            // Checks run in order: request, engine, known account, connected broker. The first
            // that fails gives the refusal text.
            if (request == null) return TicketSendResult.Refused("Nothing to send");

            var engine = Engine;
            if (engine == null) return TicketSendResult.Refused("No broker connected");

            Account account = FindAccount(engine, request.AccountKey);
            if (account == null) return TicketSendResult.Refused("Select an account");
            if (account.Broker == null || !account.Broker.IsConnected())
                return TicketSendResult.Refused(Privacy.ShownName(account) + " is not connected");

            // Submitted only after every check has passed, through the model built from the
            // request and the resolved account.
            engine.orderEntry_TradeSubmitted2(ToOrderEntryModel(request, account));

            // The account the order went to becomes the watched one.
            engine.ChartTradeAccount = account;

            // The confirmation text names the account through Privacy.ShownName, as the refusal
            // above does.
            return TicketSendResult.Ok(TicketOrderPlanner.SentText(request, Privacy.ShownName(account)));
        }

        public void Cancel(IEnumerable<string> orderIds)
        {
            var engine = Engine;
            // A null id list or a missing engine cancels nothing.
            if (engine == null || orderIds == null) return;
            // Only orders the broker still reports as working.
            var ids = new HashSet<string>(orderIds.Where(id => !string.IsNullOrEmpty(id)), StringComparer.Ordinal);
            // Ids the engine no longer lists as open are skipped without notice.
            foreach (var working in engine.OpenOrders(null).Where(o => ids.Contains(o.OrderId)))
                engine.SendCancel(working, TradeOrderSource.BPlusV2);
        }

        /// <summary>Disposing a second time does nothing.</summary>
        private sealed class Subscription : IDisposable
        {
            /// <summary>
            /// Cleared before invoking, so a second Dispose finds null and a symbol's count is
            /// never lowered twice by one subscription.
            /// </summary>
            private Action _dispose;
            public Subscription(Action dispose) { _dispose = dispose; }
            public void Dispose() { Action action = _dispose; _dispose = null; action?.Invoke(); }
        }
    }
}
