using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DalneViaServer
{
    /// <summary>
    /// The answer to one request: a status with a JSON or text body, or, for a WebSocket request
    /// that is accepted, the handler that takes over the upgraded socket.
    /// </summary>
    public class StandInResponse
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "application/json";
        public string Body { get; set; } = "";
        public Func<WebSocket, Task> WebSocketHandler { get; set; }

        public static StandInResponse Json(object value, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return new StandInResponse { StatusCode = statusCode, Body = JsonConvert.SerializeObject(value) };
        }

        /// <summary>
        /// The services' envelope for a successful answer: {Data, StatusCode, Message}.
        /// </summary>
        public static StandInResponse Result(object data)
        {
            return Json(new { Data = data, StatusCode = (int)HttpStatusCode.OK, Message = "" });
        }

        public static StandInResponse Error(HttpStatusCode statusCode, string message)
        {
            return new StandInResponse { StatusCode = statusCode, ContentType = "text/plain", Body = message };
        }

        public static StandInResponse Accept(Func<WebSocket, Task> handler)
        {
            return new StandInResponse { StatusCode = HttpStatusCode.SwitchingProtocols, WebSocketHandler = handler };
        }
    }
}
