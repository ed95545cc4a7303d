/*
 * Tracks one symbol's market data subscription and its latest trade and quote figures, raising
 * PropertyChanged so bound views can refresh. Update copies a TradeQuote into the fields and
 * counts the message, and UpdateSubscription swaps the source list. Plain property setters raise
 * no event, so only these two methods notify listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DalneVia.Clients.MarketData;
using CyleNia.MiscSupport;

namespace DalneVia.Models
{
    internal class SymbolSubscription : INotifyPropertyChanged
    {
        public SymbolSubscription(string symbol, MarketDataType marketDataType, List<SourceMarketDataInfo> sources, int messageCount, DateTime subscribedWhen)
        {
            Symbol = symbol;
            Sources = sources;
            MessageCount = messageCount;
            SubscribedWhen = subscribedWhen;
            // The enum is stored as its name through ToString, since the MarketDataType property
            // here is a string.
            MarketDataType = marketDataType.ToString();
        }

        public string Symbol { get; set; }
        public string MarketDataType { get; set; }
        public DateTime SubscribedWhen { get; set; }
        public List<SourceMarketDataInfo> Sources { get; set; }
        public int MessageCount { get; set; }

        public DateTime? LastTradeTime { get; set; }
        public DateTime? LastQuoteTime { get; set; }
        public int? LastTradeSize { get; set; }
        public decimal? LastTradePrice { get; set; }
        public decimal? Bid { get; set; }
        public decimal? Ask { get; set; }
        public int BidParticipantCount { get; set; }
        public int BidParticipantSize { get; set; }
        public int AskParticipantCount { get; set; }
        public int AskParticipantSize { get; set; }

        public void NotifyPropertyChanged(string name)
        {
            // The null-conditional call does nothing when there are no subscribers; handlers run
            // synchronously on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns every field first and only then raises the eleven change events, so each handler
        /// sees the object fully updated. Times go through ServerFormats.FromUtc and other values
        /// are copied directly; for example, a quote with Bid 10.05 leaves Bid at 10.05 and
        /// MessageCount one higher.
        /// </summary>
        public void Update(TradeQuote tradeQuote)
        {
            MessageCount++;
            LastTradeTime = ServerFormats.FromUtc(tradeQuote.TradeTimeUTC);
            LastQuoteTime = ServerFormats.FromUtc(tradeQuote.QuoteTime);
            LastTradePrice = tradeQuote.TradePrice;
            LastTradeSize = tradeQuote.TradeSize;
            Bid = tradeQuote.Bid;
            Ask = tradeQuote.Ask;
            BidParticipantCount = tradeQuote.BidParticipantCount;
            BidParticipantSize = tradeQuote.BidParticipantSize;
            AskParticipantCount = tradeQuote.AskParticipantCount;
            AskParticipantSize = tradeQuote.AskParticipantSize;

            NotifyPropertyChanged(nameof(MessageCount));
            NotifyPropertyChanged(nameof(LastTradeTime));
            NotifyPropertyChanged(nameof(LastQuoteTime));
            NotifyPropertyChanged(nameof(LastTradePrice));
            NotifyPropertyChanged(nameof(LastTradeSize));
            NotifyPropertyChanged(nameof(Bid));
            NotifyPropertyChanged(nameof(Ask));
            NotifyPropertyChanged(nameof(BidParticipantCount));
            NotifyPropertyChanged(nameof(BidParticipantSize));
            NotifyPropertyChanged(nameof(AskParticipantCount));
            NotifyPropertyChanged(nameof(AskParticipantSize));
        }

        /// <summary>
        /// Replaces the whole source list reference and raises a single event for Sources.
        /// </summary>
        public void UpdateSubscription(List<SourceMarketDataInfo> sources)
        {
            Sources = sources;
            NotifyPropertyChanged(nameof(Sources));
        }
    }

}
