using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace DalneViaServer
{
    /// <summary>
    /// One HTTP request as read off the socket: method, path, query, headers and body text.
    /// </summary>
    public class StandInRequest
    {
        public StandInRequest(string method, string target, Dictionary<string, string> headers, string body)
        {
            Method = method;
            Headers = headers;
            Body = body;
            var question = target.IndexOf('?');
            Path = question < 0 ? target : target.Substring(0, question);
            Query = HttpUtility.ParseQueryString(question < 0 ? "" : target.Substring(question + 1));
        }

        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public string Body { get; }

        /// <summary>
        /// Header names are matched without regard to case.
        /// </summary>
        public Dictionary<string, string> Headers { get; }

        public string Header(string name)
        {
            return Headers.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// The token of an "Authorization: Bearer" header, or null.
        /// </summary>
        public string BearerToken
        {
            get
            {
                var authorization = Header("Authorization");
                const string prefix = "Bearer ";
                if (authorization == null || !authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return null;
                return authorization.Substring(prefix.Length).Trim();
            }
        }

        public bool IsWebSocketRequest =>
            string.Equals(Header("Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase) && Header("Sec-WebSocket-Key") != null;
    }
}
