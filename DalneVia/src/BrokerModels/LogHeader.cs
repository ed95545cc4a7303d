/*
 * Shapes a log entry for Newtonsoft.Json, which writes each marked property under its name as
 * written; data is typed object, so its runtime type decides its JSON.
 */
using Newtonsoft.Json;

namespace DalneVia.BrokerModels
{
    [JsonObject]
    public class LogHeader
    {
        [JsonProperty] public string userName { get; set; }
        [JsonProperty] public string broker { get; set; }
        [JsonProperty] public string version { get; set; }
        [JsonProperty] public string sessionId { get; set; }
        [JsonProperty] public string location { get; set; }
        [JsonProperty] public string message { get; set; }
        [JsonProperty] public object data { get; set; }
    }
}
