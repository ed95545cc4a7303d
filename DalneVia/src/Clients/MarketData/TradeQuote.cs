/*
 * Holds per-symbol subscription state and parses positional market data rows into quotes.
 * Subscription records which source asked for which MarketDataType, plus message counts, the
 * latest quote and throttling fields that are only stored here; it has no locking and relies on
 * its caller for that. TradeQuote reads a List<object> by fixed positions, and later fields are
 * read only when the list is long enough to hold them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalneVia.Models;

namespace DalneVia.Clients.MarketData
{
    public class Subscription
    {
        public string Symbol { get; }
        public int MessageCount { get; set; }
        public int TradeSequenceIdentifier { get; set; }
        public TradeQuote LastTradeQuote { get; set; }
        public DateTime CreatedTime { get; }
        public object LockObj { get; } = new object();

        // Market data type requested per source id
        private readonly Dictionary<string, MarketDataType> _sources = new();

        // Throttle support (per subscription)
        public DateTime LastTradeEmitTimeUtc { get; set; } = DateTime.MinValue;
        public DateTime LastTradeThrottledTime { get; set; }
        public TradeQuote PendingFlushQuote { get; set; } // latest suppressed trade (if any)
        public bool FlushScheduled { get; set; }

        public Subscription(string symbol)
        {
            Symbol = symbol;
            // Local time from DateTime.Now, not UTC.
            CreatedTime = DateTime.Now;
        }

        /// <summary>
        /// Returns the live dictionary behind a read-only interface, so later AddOrUpdateSource or
        /// RemoveSource calls show through to any holder.
        /// </summary>
        public IReadOnlyDictionary<string, MarketDataType> GetSources() => _sources;

        public int SourceCount => _sources.Count;

        public MarketDataType EffectiveType
        {
            get
            {
                // With no sources the result is default, which is 0 and not a named member;
                // otherwise the highest value wins, so sources at Trades and TradeQuotes give
                // TradeQuotes.
                if (_sources.Count == 0) return default;
                return _sources.Values.Max();
            }
        }

        public void AddOrUpdateSource(string sourceId, MarketDataType type)
        {
            _sources[sourceId] = type; // overwrite with latest type for source
        }

        public void RemoveSource(string sourceId)
        {
            _sources.Remove(sourceId);
        }

        public bool HasSource(string sourceId) => _sources.ContainsKey(sourceId);

        public override string ToString() => $"{Symbol} ({EffectiveType}) Sources:{_sources.Count}";
    }

    #region TradeQuote


    public class TradeQuote
    {
        /// <summary>
        /// Fields 0 to 8 are required; a shorter list makes the indexer throw
        /// ArgumentOutOfRangeException. Fields 9 and 10 are never read.
        /// </summary>
        public TradeQuote(List<object> data)
        {
            Symbol = data[0].ToString();
            // SpecifyKind only relabels the Kind; the clock value from Convert.ToDateTime is kept
            // as is, and string input is parsed with the current culture.
            TradeTime = DateTime.SpecifyKind(Convert.ToDateTime(data[1]), DateTimeKind.Unspecified);
            TradeSize = Convert.ToInt32(data[2]);
            TradePrice = Convert.ToDecimal(data[3]);
            QuoteTime = DateTime.SpecifyKind(Convert.ToDateTime(data[4]), DateTimeKind.Unspecified);
            BidSize = Convert.ToInt32(data[5]);
            Bid = Convert.ToDecimal(data[6]);
            AskSize = Convert.ToInt32(data[7]);
            Ask = Convert.ToDecimal(data[8]);

            // Trade Quote Plus fields
            if (data.Count >= 12)
            {
                TradeTimeUTC = DateTime.SpecifyKind(Convert.ToDateTime(data[11]), DateTimeKind.Utc);

                if (data.Count >= 13)
                {
                    PreviousClosePrice = Convert.ToDecimal(data[12]);
                    // Skipping a zero close avoids decimal division by zero, which would throw;
                    // both change fields then stay 0. Example: TradePrice 102 and close 100 give
                    // DollarChange 2 and PercentChange 2.
                    if (PreviousClosePrice != 0)
                    {
                        DollarChange = TradePrice - PreviousClosePrice;
                        PercentChange = (DollarChange / PreviousClosePrice) * 100;
                    }
                }

                // indices 13-14 are the halt/resume status and time
                if (data.Count >= 14)
                {
                    if (data[13] != null)
                        HaltResumeStatus = data[13].ToString();

                    // An unparseable time leaves HaltResumeTime null instead of failing the whole
                    // quote.
                    if (data.Count >= 15 && data[14] != null && DateTime.TryParse(data[14].ToString(), out var parsed))
                        HaltResumeTime = CyleNia.MiscSupport.ServerFormats.FromUtc(parsed);
                }

                // indices 15-20 are 6 individual rows per trade quote plus
                if (data.Count >= 21)
                {
                    // This block runs only with 21 or more fields, so a list of 15 to 20 fields
                    // leaves every exchange and participant value at its default. A null at 15 or
                    // 16 throws, whereas Convert.ToInt32 turns a null into 0.
                    BidExchange = data[15].ToString();
                    AskExchange = data[16].ToString();

                    BidParticipantCount = Convert.ToInt32(data[17]);
                    BidParticipantSize = Convert.ToInt32(data[18]);
                    AskParticipantCount = Convert.ToInt32(data[19]);
                    AskParticipantSize = Convert.ToInt32(data[20]);
                    // Field 21 is optional; without it the sequence number stays 0, which
                    // SubscriptionManager.Pump then stores.
                    if (data.Count >= 22)
                        TradeSequenceIdentifier = Convert.ToInt32(data[21]);
                }
            }
        }

        public string Symbol { get; set; }
        public DateTime TradeTime { get; set; }
        public DateTime TradeTimeUTC { get; set; }
        public int TradeSize { get; set; }
        public decimal TradePrice { get; set; }
        public DateTime QuoteTime { get; set; }
        public int BidSize { get; set; }
        public decimal Bid { get; set; }
        public int AskSize { get; set; }
        public decimal Ask { get; set; }

        public decimal PreviousClosePrice { get; set; }
        public decimal DollarChange { get; set; }
        public decimal PercentChange { get; set; }
        /// <summary>
        /// Volume is not set by the constructor, so it is 0 unless assigned afterward.
        /// </summary>
        public decimal Volume { get; set; }
        public string HaltResumeStatus { get; set; }
        public DateTime? HaltResumeTime { get; set; }
        public string BidExchange { get; set; }
        public string AskExchange { get; set; }
        public int BidParticipantCount { get; set; }
        public int BidParticipantSize { get; set; }
        public int AskParticipantCount { get; set; }
        public int AskParticipantSize { get; set; }
        public int TradeSequenceIdentifier { get; set; }
    }

    #endregion TradeQuote
}
