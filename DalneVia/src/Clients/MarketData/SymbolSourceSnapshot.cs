/*
 * Plain JSON-mapped models for market data: halt and resume events, halt status changes, and a
 * per-symbol snapshot with the list of sources that supplied it and each source's data type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DalneVia.Models;

namespace DalneVia.Clients.MarketData
{
    public class HaltResume
	{
        /// <summary>
        /// The JsonProperty names fix the camelCase wire keys, so renaming a C# property does not
        /// change the JSON it reads or writes.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("exchange")]
        public string Exchange { get; set; }
        [JsonProperty("symbol")]
        public string Symbol { get; set; }
        [JsonProperty("typeId")]
        public int TypeId { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("reason")]
        public string Reason { get; set; }
        [JsonProperty("price")]
        public Decimal Price { get; set; }
        [JsonProperty("time")]
        public DateTime Time { get; set; }
    }

    public class HaltStatusUpdate
    {
        public string Symbol { get; set; }
        public string HaltStatus { get; set; }
        public DateTime HaltStatusTime { get; set; }
    }

    public class SourceMarketDataInfo
	{
        public string SourceId { get; set; }
        public MarketDataType MarketDataType { get; set; }
    }

    /// <summary>
    /// Holds one symbol's last trade or quote with its creation time, message count and the list of
    /// contributing sources.
    /// </summary>
    public class SymbolSourceSnapshot
    {
        public DateTime FirstCreationTime { get; set; }
        public Int32 MessageCount { get; set; }
        public string Symbol { get; set; }
        public MarketDataType MarketDataType { get; set; }
        public TradeQuote LastTradeQuote { get; set; }

        public List<SourceMarketDataInfo> Sources { get; set; }
    }
}
