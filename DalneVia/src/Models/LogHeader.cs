/*
 * Log entry envelope with user, broker, version, session, location, message and arbitrary data;
 * the JsonProperty attributes make Newtonsoft include these internal properties when serializing.
 */
using Newtonsoft.Json;

namespace DalneVia.Models
{
    [JsonObject]
    public class LogHeader
    {
        [JsonProperty]
        internal string userName { get; set; }
        [JsonProperty]
        internal string broker { get; set; }
        [JsonProperty]
        internal string version { get; set; }
        [JsonProperty]
        internal string sessionId { get; set; }
        [JsonProperty]
        internal string location { get; set; }
        [JsonProperty]
        internal string message { get; set; }
        [JsonProperty]
        internal object data { get; set; }
    }
}
