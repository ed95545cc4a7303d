/*
 * Tracks which sources want market data for which symbols and turns their requests into
 * notifications through three callbacks given at construction. Each symbol maps to a Subscription
 * whose effective type is the highest MarketDataType any of its sources asked for; onSubscribe
 * fires when a symbol gains its first source, onUnsubscribe when its last source leaves, and
 * onChange when the effective type rises on a subscribe or falls on an unsubscribe. Pump stores
 * each incoming quote and its sequence number on the matching Subscription for the lookup methods
 * to read. One lock guards this state, and Subscribe, Unsubscribe and UnsubscribeSource raise the
 * callbacks while holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalneVia.Models;

namespace DalneVia.Clients.MarketData
{
    public class SubscriptionManager
    {
        readonly private Dictionary<string, Subscription> _subscribedSymbols = new();
        /// <summary>
        /// Guards the dictionary and every Subscription inside it; Subscription has no locking of
        /// its own.
        /// </summary>
        private readonly object _lock = new();

        private readonly Action<IReadOnlyList<string>, MarketDataType> _onSubscribe;
        private readonly Action<IReadOnlyList<string>> _onUnsubscribe;
        private readonly Action<IReadOnlyList<string>, MarketDataType> _onChange;

        public SubscriptionManager(
            Action<IReadOnlyList<string>, MarketDataType> onSubscribe,
            Action<IReadOnlyList<string>> onUnsubscribe,
            Action<IReadOnlyList<string>, MarketDataType> onChange)
        {
            _onSubscribe = onSubscribe;
            _onUnsubscribe = onUnsubscribe;
            _onChange = onChange;
        }

        /// <summary>
        /// An unknown symbol yields default(MarketDataType), which is 0 and matches none of the
        /// named members, since they start at 1.
        /// </summary>
        public MarketDataType GetMaxMarketDataType(string symbol)
        {
            lock (_lock)
            {
                return _subscribedSymbols.TryGetValue(symbol, out var subscription)
                    ? subscription.EffectiveType
                    : default;
            }
        }

        public IReadOnlyList<string> GetSymbolsForSource(string sourceId)
        {
            lock (_lock)
            {
                return _subscribedSymbols
                    .Where(kvp => kvp.Value.HasSource(sourceId))
                    .Select(kvp => kvp.Key)
                    .ToList();
            }
        }
        /// <summary>
        /// Reads under the lock, like the other lookups.
        /// </summary>
        public Subscription GetSubscription(string symbol)
        {
            lock (_lock)
            {
                // The returned Subscription is the live object, so reading or changing it after
                // this returns happens outside _lock.
                return _subscribedSymbols.TryGetValue(symbol, out var subscription)
                    ? subscription
                    : null;
            }
        }


        /// <summary>
        /// Returns the shared instance that Pump replaces.
        /// </summary>
        public TradeQuote GetLastTradeQuote(string symbol)
        {
            lock (_lock)
            {
                if (_subscribedSymbols.TryGetValue(symbol, out var subscription) && subscription.LastTradeQuote != null)
                {
                    return subscription.LastTradeQuote;
                }
                return null;
            }
        }

        public IReadOnlyList<SymbolSourceSnapshot> GetSymbolSourceSnapshot()
        {
            lock (_lock)
            {
                // Each snapshot copies the counters and builds a fresh Sources list, but
                // LastTradeQuote is the same object the Subscription holds.
                var list = new List<SymbolSourceSnapshot>(_subscribedSymbols.Count);
                foreach (var subscription in _subscribedSymbols.Values)
                {
                    var snapshot = new SymbolSourceSnapshot
                    {
                        MessageCount = subscription.MessageCount,
                        FirstCreationTime = subscription.CreatedTime,
                        Symbol = subscription.Symbol,
                        LastTradeQuote = subscription.LastTradeQuote,
                        MarketDataType = subscription.EffectiveType,
                        Sources = subscription.GetSources()
                            .Select(s => new SourceMarketDataInfo { SourceId = s.Key, MarketDataType = s.Value })
                            .ToList()
                    };
                    list.Add(snapshot);
                }
                return list;
            }
        }

        /// <summary>
        /// Adds or updates one source's requested type for a symbol; a symbol's first source raises
        /// onSubscribe, and after that only a rise in the effective type raises onChange.
        /// </summary>
        public void Subscribe(string sourceId, string symbol, MarketDataType type)
        {
            lock (_lock)
            {
                bool isNewSymbol = false;
                bool isNewSourceForSymbol = false;

                if (!_subscribedSymbols.TryGetValue(symbol, out var subscription))
                {
                    subscription = new Subscription(symbol);
                    _subscribedSymbols[symbol] = subscription;
                    isNewSymbol = true;
                }

                var oldEffective = subscription.EffectiveType;
                // Must be read before AddOrUpdateSource, which would make the source look already
                // present.
                isNewSourceForSymbol = !subscription.HasSource(sourceId);

                subscription.AddOrUpdateSource(sourceId, type);
                var newEffective = subscription.EffectiveType;

                if (isNewSymbol)
                {
                    _onSubscribe([symbol], newEffective);
                    return;
                }

                if (!isNewSourceForSymbol && oldEffective == newEffective)
                {
                    return; // No change in effective subscription
                }
                // Example: source A holds Quotes (2) and source B adds Trades (1), so the
                // effective type stays 2 and nothing fires; if B instead adds TradeQuotesPlus (4),
                // the effective type goes from 2 to 4 and onChange gets TradeQuotesPlus.
                if (newEffective > oldEffective)
                {
                    _onChange([symbol], newEffective);
                    return;
                }
            }
        }

        /// <summary>
        /// An unknown symbol, or a source id not registered for the symbol, changes nothing and
        /// raises no callback.
        /// </summary>
        public void Unsubscribe(string sourceId, string symbol)
        {
            lock (_lock)
            {
                if (!_subscribedSymbols.TryGetValue(symbol, out var subscription))
                    return; // nothing to do

                var oldEffective = subscription.EffectiveType;
                subscription.RemoveSource(sourceId);

                // Dropping the last source removes the symbol entirely, so a later Subscribe
                // treats it as new and raises onSubscribe again.
                if (subscription.SourceCount == 0)
                {
                    _subscribedSymbols.Remove(symbol);
                    _onUnsubscribe([symbol]);
                    return;
                }

                var newEffective = subscription.EffectiveType;
                // Example: A at TradeQuotesPlus (4) and B at Quotes (2); removing A lowers the
                // effective type to 2, so onChange gets Quotes.
                if (newEffective < oldEffective)
                {
                    _onChange([symbol], newEffective);
                    return;
                }
            }
        }

        /// <summary>
        /// Public entry point for dropping a source from every symbol; it takes the lock that
        /// UnsubscribeSourceInternal expects to be held.
        /// </summary>
        public bool UnsubscribeSource(string sourceId)
        {
            lock (_lock)
            {
                return UnsubscribeSourceInternal(sourceId);
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold _lock; removes sourceId from every
        /// symbol, then reports removed symbols in one onUnsubscribe call and each downgraded
        /// symbol in its own onChange call, and returns whether anything was removed or downgraded.
        /// </summary>
        public bool UnsubscribeSourceInternal(string sourceId)
        {
            // Return immediately if no symbols have been subscribed
            if (_subscribedSymbols.Count == 0)
                return false;

            List<string> symbolsRemoved = new();
            List<(string Symbol, MarketDataType NewType)> changed = new();

            // Iterates over a copy of the entries, and removals wait for the loop below, so the
            // dictionary is not changed mid-enumeration.
            foreach (var kvp in _subscribedSymbols.ToList())
            {
                var subscription = kvp.Value;
                if (subscription.HasSource(sourceId))
                {
                    var oldEffective = subscription.EffectiveType;
                    subscription.RemoveSource(sourceId);
                    if (subscription.SourceCount == 0)
                    {
                        symbolsRemoved.Add(subscription.Symbol);
                        continue;
                    }
                    var newEffective = subscription.EffectiveType;
                    if (newEffective < oldEffective)
                    {
                        changed.Add((subscription.Symbol, newEffective));
                    }
                }
            }

            foreach (var sym in symbolsRemoved)
            {
                _subscribedSymbols.Remove(sym);
            }

            if (symbolsRemoved.Count > 0)
            {
                _onUnsubscribe(symbolsRemoved);
            }
            // Removing a source can only lower or keep the maximum, so changed holds downgrades
            // only.
            foreach (var ch in changed)
            {
                _onChange([ch.Symbol], ch.NewType);
            }

            return symbolsRemoved.Count > 0 || changed.Count > 0; // downgrades
        }

        // Snapshot: list of (symbol, effectiveType) snapshot of current effective subscriptions
        public IReadOnlyList<(string Symbol, MarketDataType Type)> GetEffectiveSubscriptionsSnapshot()
        {
            lock (_lock)
            {
                return _subscribedSymbols.Select(kvp => (kvp.Key, kvp.Value.EffectiveType)).ToList();
            }
        }

        // Grouped snapshot by effective type
        public Dictionary<MarketDataType, List<string>> GetGroupedEffectiveSubscriptions()
        {
            lock (_lock)
            {
                // Types that no symbol currently uses are absent from the result rather than
                // mapped to empty lists.
                return _subscribedSymbols.Values
                    .GroupBy(s => s.EffectiveType)
                    .ToDictionary(g => g.Key, g => g.Select(s => s.Symbol).ToList());
            }
        }

        /// <summary>
        /// Quotes for symbols with no subscription are dropped; a matched quote bumps MessageCount
        /// and replaces the stored sequence number and last quote.
        /// </summary>
        public void Pump(TradeQuote tradeQuote)
        {
            lock (_lock)
            {
                if (_subscribedSymbols
                .TryGetValue(tradeQuote.Symbol, out var subscription))
                {
                    subscription.MessageCount += 1;
                    // A quote built from fewer than 22 fields has TradeSequenceIdentifier 0, which
                    // then overwrites any earlier number.
                    subscription.TradeSequenceIdentifier = tradeQuote.TradeSequenceIdentifier;
                    subscription.LastTradeQuote = tradeQuote;
                }
            }
        }

        public int LastTradeSequenceIdentfier(string symbol)
        {
            lock (_lock)
            {
                // Returns 0 for an unknown symbol, the same value stored when a quote had no
                // sequence field.
                return _subscribedSymbols.TryGetValue(symbol, out var subscription)
                    ? subscription.TradeSequenceIdentifier
                    : 0;
            }
        }

        public IReadOnlyCollection<Subscription> AllValues()
        {
            lock (_lock)
            {
                // A new list of the live Subscription objects, so later additions or removals do
                // not alter it but changes to the objects show through.
                return _subscribedSymbols.Values.ToList();
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _subscribedSymbols.Count;
                }
            }
        }

        public override string ToString()
        {
            lock (_lock)
            {
                // Joins each Subscription's text with a trailing space, for example "XYZ (Quotes)
                // Sources:2 ".
                var sb = new StringBuilder();
                foreach (var sub in _subscribedSymbols.Values)
                {
                    sb.Append($"{sub} ");
                }
                return sb.ToString();
            }
        }
    }
}
