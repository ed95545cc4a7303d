// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MibeVioServer
{
    /// <summary>
    /// The HTTP front of the stand-in, on 127.0.0.1: the sign-in service (/oauth/request_token,
    /// /authorize, /oauth/access_token, /oauth/renew_access_token) and the REST API under /v1 that
    /// 001's MibeVioApi calls (accounts, balance, portfolio and lots, orders, preview, place,
    /// change, cancel, quotes). Every API call must carry, in its OAuth header, an application key
    /// and an access token of that application; the token names the user, whose account it may
    /// use. A refused call gets an XML error body; a call without a valid token gets 401 with
    /// "oauth_problem=token_rejected".
    /// </summary>
    public sealed class MibeVioService : IDisposable
    {
        private readonly SignInDesk _desk;
        private readonly Brokerage _brokerage;
        private HttpListener _listener;

        public MibeVioService(SignInDesk desk, Brokerage brokerage)
        {
            _desk = desk;
            _brokerage = brokerage;
        }

        public int Port { get; private set; }

        /// <summary>Listens on the port; 0 takes a free one.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var answer = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query,
                    context.Request.Headers["Authorization"], body);
                var bytes = Encoding.UTF8.GetBytes(answer.Item3);
                context.Response.StatusCode = (int)answer.Item1;
                context.Response.ContentType = answer.Item2;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MibeVio stand-in: " + e.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>Status, content type and body for one request.</summary>
        private Tuple<HttpStatusCode, string, string> Handle(string method, string path, string query, string authorization, string body)
        {
            var oauth = OAuthParameters(authorization);
            var parameters = HttpUtility.ParseQueryString(query ?? "");
            oauth.TryGetValue("oauth_consumer_key", out var consumerKey);
            oauth.TryGetValue("oauth_token", out var token);
            switch (path)
            {
                case "/oauth/request_token":
                    var requestToken = _desk.RequestToken(consumerKey);
                    return requestToken == null
                        ? Text(HttpStatusCode.Unauthorized, "oauth_problem=consumer_key_unknown")
                        : Text(HttpStatusCode.OK, "oauth_token=" + requestToken.Item1 + "&oauth_token_secret=" + requestToken.Item2 + "&oauth_callback_confirmed=true");
                case "/authorize":
                    return SignInPage(method, parameters, HttpUtility.ParseQueryString(body ?? ""));
                case "/oauth/access_token":
                    oauth.TryGetValue("oauth_verifier", out var verifier);
                    var accessToken = _desk.AccessToken(consumerKey, token, verifier);
                    return accessToken == null
                        ? Text(HttpStatusCode.Unauthorized, "oauth_problem=token_rejected")
                        : Text(HttpStatusCode.OK, "oauth_token=" + accessToken.Item1 + "&oauth_token_secret=" + accessToken.Item2);
                case "/oauth/renew_access_token":
                    return _desk.UserOf(consumerKey, token) == null
                        ? Text(HttpStatusCode.Unauthorized, "oauth_problem=token_rejected")
                        : Text(HttpStatusCode.OK, "Access Token has been renewed");
            }
            if (!path.StartsWith("/v1/", StringComparison.Ordinal))
            {
                return Error(HttpStatusCode.NotFound, 404, "No such resource: " + path);
            }
            var user = _desk.UserOf(consumerKey, token);
            if (user == null)
            {
                return Text(HttpStatusCode.Unauthorized, "oauth_problem=token_rejected");
            }
            try
            {
                return Api(method, path.Substring(4).TrimEnd('/').Split('/'), parameters, body, _brokerage.Account(user));
            }
            catch (Refusal refusal)
            {
                return Error(HttpStatusCode.BadRequest, refusal.Code, refusal.Message);
            }
        }

        private Tuple<HttpStatusCode, string, string> Api(string method, string[] route, NameValueCollection parameters, string body, BrokerAccount account)
        {
            var market = _brokerage.Market;
            if (route.Length == 3 && route[0] == "market" && route[1] == "quote" && method == "GET")
            {
                var symbols = route[2].Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
                if (symbols.Count == 0 || symbols.Count > 25)
                    throw new Refusal(1002, "Between 1 and 25 symbols may be asked for.");
                lock (market.Lock)
                {
                    return Json(Wire.Quotes(symbols.Select(market.Quote).ToList()));
                }
            }
            if (route.Length == 2 && route[0] == "accounts" && route[1] == "list" && method == "GET")
            {
                return Json(Wire.AccountList(account));
            }
            if (route.Length < 3 || route[0] != "accounts" || route[1] != account.Key)
            {
                return Error(HttpStatusCode.NotFound, 404, "No such resource.");
            }
            lock (market.Lock)
            {
                switch (method + " " + string.Join("/", route.Skip(2)))
                {
                    case "GET balance":
                        return Json(Wire.Balance(account, market));
                    case "GET portfolio":
                        return Json(Wire.Portfolio(account, market));
                    case "GET orders":
                        return Orders(account, parameters);
                    case "POST orders/preview":
                        var preview = (JObject)JObject.Parse(body)["PreviewOrderRequest"];
                        var previewId = _brokerage.Preview(account, OneOrder(preview));
                        return Json(Wire.Preview(account, preview, previewId, market));
                    case "POST orders/place":
                        var place = (JObject)JObject.Parse(body)["PlaceOrderRequest"];
                        var previewIds = place["PreviewIds"] as JArray;
                        if (previewIds == null || previewIds.Count != 1)
                            throw new Refusal(1030, "A placed order needs the preview id of its preview.");
                        var placed = _brokerage.Place(account, (long)previewIds[0]["previewId"], (string)place["clientOrderId"], OneOrder(place));
                        return Json(Wire.Placed(account, placed));
                    case "PUT orders/cancel":
                        var cancelled = _brokerage.Cancel(account, (long)JObject.Parse(body)["CancelOrderRequest"]["orderId"]);
                        return Json(Wire.Cancelled(account, cancelled));
                }
                if (method == "PUT" && route.Length == 6 && route[2] == "orders" && route[4] == "change" && long.TryParse(route[3], out var changing))
                {
                    if (route[5] == "preview")
                    {
                        var change = (JObject)JObject.Parse(body)["PreviewOrderRequest"];
                        return Json(Wire.Preview(account, change, _brokerage.Preview(account, OneOrder(change), changing), market));
                    }
                    if (route[5] == "place")
                    {
                        var change = (JObject)JObject.Parse(body)["PlaceOrderRequest"];
                        var ids = change["PreviewIds"] as JArray;
                        if (ids == null || ids.Count != 1)
                            throw new Refusal(1030, "A placed order needs the preview id of its preview.");
                        return Json(Wire.Placed(account, _brokerage.Place(account, (long)ids[0]["previewId"], (string)change["clientOrderId"], OneOrder(change), changing)));
                    }
                }
                if (method == "GET" && route.Length == 4 && route[2] == "portfolio")
                {
                    var position = account.Positions.Values.FirstOrDefault(p => p.Id.ToString(CultureInfo.InvariantCulture) == route[3]);
                    return position == null ? Error(HttpStatusCode.NotFound, 404, "No such position.") : Json(Wire.Lots(position));
                }
                if (method == "GET" && route.Length == 4 && route[2] == "orders")
                {
                    var order = account.Orders.FirstOrDefault(o => o.Id.ToString(CultureInfo.InvariantCulture) == route[3]);
                    return order == null ? Error(HttpStatusCode.NotFound, 404, "No such order.") : Json(Wire.Orders(account, new[] { order }, null));
                }
            }
            return Error(HttpStatusCode.NotFound, 404, "No such resource.");
        }

        private static JObject OneOrder(JObject request)
        {
            var orders = request?["Order"] as JArray;
            if (orders == null || orders.Count != 1 || !((orders[0]["Instrument"] as JArray)?.Count == 1))
                throw new Refusal(1010, "An order request holds one order of one instrument.");
            return (JObject)orders[0];
        }

        /// <summary>
        /// The account's orders, newest first: of one status when asked (status=), placed or
        /// executed on the days fromDate to toDate (MMddyyyy, New York days) when asked, count at a
        /// time (25 unless asked, at most 100), from the marker of the page before.
        /// </summary>
        private static Tuple<HttpStatusCode, string, string> Orders(BrokerAccount account, NameValueCollection parameters)
        {
            IEnumerable<HeldOrder> orders = account.Orders.OrderByDescending(o => o.Id);
            var status = parameters["status"];
            if (!string.IsNullOrEmpty(status))
                orders = orders.Where(o => o.Status == status);
            var from = Day(parameters["fromDate"]);
            var to = Day(parameters["toDate"]);
            if (from.HasValue || to.HasValue)
            {
                orders = orders.Where(o => InRange(NewYorkDay(o.Placed), from, to) || (o.Executed.HasValue && InRange(NewYorkDay(o.Executed.Value), from, to)));
            }
            if (!int.TryParse(parameters["count"], out var count) || count <= 0)
                count = 25;
            count = Math.Min(count, 100);
            int.TryParse(parameters["marker"], out var start);
            var all = orders.ToList();
            var page = all.Skip(start).Take(count).ToList();
            var marker = start + page.Count < all.Count ? (start + page.Count).ToString(CultureInfo.InvariantCulture) : null;
            return Json(Wire.Orders(account, page, marker));
        }

        private static DateTime? Day(string text)
        {
            return DateTime.TryParseExact(text ?? "", "MMddyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : (DateTime?)null;
        }

        private static bool InRange(DateTime day, DateTime? from, DateTime? to)
        {
            return (!from.HasValue || day >= from.Value) && (!to.HasValue || day <= to.Value);
        }

        private static readonly TimeZoneInfo NewYork = FindNewYork();

        private static TimeZoneInfo FindNewYork()
        {
            foreach (var id in new[] { "America/New_York", "Eastern Standard Time" })
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(id);
                }
                catch (Exception)
                {
                }
            }
            return TimeZoneInfo.Utc;
        }

        private static DateTime NewYorkDay(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, NewYork).Date;

        /// <summary>
        /// The authorization page: a sign-in form for the request token (GET), and the verifier
        /// code once the user has signed in with a configured name and password (POST).
        /// </summary>
        private Tuple<HttpStatusCode, string, string> SignInPage(string method, NameValueCollection query, NameValueCollection form)
        {
            if (method == "POST")
            {
                var verifier = _desk.SignIn(form["token"], form["user"], form["password"]);
                return verifier == null
                    ? Html(HttpStatusCode.Unauthorized, "<p>The sign-in was refused.</p>")
                    : Html(HttpStatusCode.OK, "<p>Enter this code in the program:</p><p id=\"verifier\">" + verifier + "</p>");
            }
            var requestToken = query["token"];
            if (!_desk.IsPending(requestToken))
            {
                return Html(HttpStatusCode.BadRequest, "<p>This sign-in link is not valid any more.</p>");
            }
            return Html(HttpStatusCode.OK,
                "<form method=\"post\" action=\"/authorize\">" +
                "<input type=\"hidden\" name=\"token\" value=\"" + HttpUtility.HtmlAttributeEncode(requestToken) + "\"/>" +
                "<label>User <input name=\"user\"/></label> <label>Password <input name=\"password\" type=\"password\"/></label>" +
                "<button type=\"submit\">Sign in</button></form>");
        }

        /// <summary>The parameters of an "OAuth k="v",..." header, unescaped.</summary>
        private static Dictionary<string, string> OAuthParameters(string authorization)
        {
            var parameters = new Dictionary<string, string>();
            if (authorization == null || !authorization.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                return parameters;
            }
            foreach (var pair in authorization.Substring(6).Split(','))
            {
                var equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    parameters[pair.Substring(0, equals).Trim()] = Uri.UnescapeDataString(pair.Substring(equals + 1).Trim().Trim('"'));
                }
            }
            return parameters;
        }

        private static Tuple<HttpStatusCode, string, string> Json(JObject json) =>
            Tuple.Create(HttpStatusCode.OK, "application/json", json.ToString(Formatting.None));

        private static Tuple<HttpStatusCode, string, string> Text(HttpStatusCode status, string text) =>
            Tuple.Create(status, "text/plain", text);

        private static Tuple<HttpStatusCode, string, string> Html(HttpStatusCode status, string content) =>
            Tuple.Create(status, "text/html", "<html><body>" + content + "</body></html>");

        private static Tuple<HttpStatusCode, string, string> Error(HttpStatusCode status, int code, string message) =>
            Tuple.Create(status, "application/xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Error><code>" + code +
                "</code><message>" + System.Security.SecurityElement.Escape(message) + "</message></Error>");

        public void Dispose()
        {
            var listener = _listener;
            _listener = null;
            try
            {
                listener?.Stop();
                listener?.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
