/*
 * Market schedule read from JSON, with minutes until open and the lengths of full-day, half-day,
 * pre-market and post-market sessions. Each property maps to its camelCase JSON name, and a number
 * missing from the JSON deserializes as zero.
 */
using Newtonsoft.Json;

namespace DalneVia.Models
{
    public class MarketScheduleModel
    {
        [JsonProperty("market")]
        public string Market { get; set; }

        [JsonProperty("minutesUntilOpen")]
        public int MinutesUntilOpen { get; set; }

        [JsonProperty("fullDayOpenMinutes")]
        public int FullDayOpenMinutes { get; set; }

        [JsonProperty("halfDayOpenMinutes")]
        public int HalfDayOpenMinutes { get; set; }

        [JsonProperty("preMarketMinutes")]
        public int PreMarketMinutes { get; set; }

        [JsonProperty("postMarketMinutes")]
        public int PostMarketMinutes { get; set; }
    }

}
