/*
 * Gathers user, broker, version, session, location, message and an arbitrary data object into one
 * record, and renders it as compact JSON through ToString.
 */
using Newtonsoft.Json;
using System;

namespace BrokerInterfaceMibeVio.Api
{
    public class LogHeader
    {
        public LogHeader() { }

        public String userName { get; set; }
        public String broker { get; set; }
        public String version { get; set; }
        public String sessionId { get; set; }
        public String location { get; set; }
        public String message { get; set; }
        public Object data { get; set; }

        public override string ToString()
        {
            try
            {
                // Convert the object to a JSON string
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // Null properties are omitted, so a record with only message set serializes as
                // that one key. If serialization throws, a hand-built JSON string with the message
                // and the exception text is returned instead.
                return JsonConvert.SerializeObject(this, Formatting.None, settings);
            }
            catch (Exception ex)
            {
                // If there is an error in serialization, return the manual string.
                return $"{{\"message\":\"{message}\",\"logError\":\"{ex.Message}\"}}";
            }
        }
    }
}
