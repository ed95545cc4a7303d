/*
 * Tests MibeVioManager's broker against MibeVioService running in this process. The constructor
 * builds a Brokerage over a Market and a sign-in desk that knows one app key and one user, starts
 * the service on port 0 and reads the port it got, then points the MIBEVIO global settings at it,
 * blanks the part's saved settings and attaches the ETRS broker to a BrokerHost. Connect first
 * runs a full token sign-in and saves the tokens, as an earlier session would have, and only then
 * connects the broker. PlacedEarlier puts orders straight into the Brokerage to play the part of
 * earlier sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using BrokerInterfaceMibeVio;
using BrokerInterfaceMibeVio.Api;
using CyleNia.TIProGUI;
using EvvoTia;
using MibeVioServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.BrokersB
{
    /// <summary>
    /// The MibeVio part (001) as the Robot loads it and listens to it, against the stand-in for
    /// the broker's REST API and sign-in service (stubs/MibeVioServer), which the MIBEVIO global
    /// setting names on this machine. The user signed in at the broker in an earlier session:
    /// the access token of that sign-in is the one saved in the part's settings.
    /// </summary>
    public class MibeVioBrokerTests : IDisposable
    {
        /// <summary>
        /// The sign-in desk accepts this key and secret, and the same pair goes into the settings
        /// as the sandbox key and secret.
        /// </summary>
        private const string Key = "test-app-key";
        private const string Secret = "test-app-secret";
        private const string User = "trader";

        /// <summary>
        /// Read at construction so Dispose can put back the global settings this instance replaces.
        /// </summary>
        private readonly List<XmlNode> _globalSettings = GuiEnvironment.GlobalSettings;
        /// <summary>
        /// Disposed in Dispose after the service.
        /// </summary>
        private readonly Market _market = new Market(TimeSpan.FromMilliseconds(200));
        private readonly Brokerage _brokerage;
        private readonly MibeVioService _service;
        /// <summary>
        /// Built with the user name the desk knows, so accounts it reports belong to that user.
        /// </summary>
        private readonly BrokerHost _host = new BrokerHost(User);
        private readonly IBroker _sandbox;

        public MibeVioBrokerTests()
        {
            _brokerage = new Brokerage(_market);
            // One app, Key with Secret, and one user, "trader" with the password "trader".
            _service = new MibeVioService(new SignInDesk(new Dictionary<string, string> { { Key, Secret } }, new Dictionary<string, string> { { User, "trader" } }), _brokerage);
            _service.Start(0);
            var address = "http://127.0.0.1:" + _service.Port;
            var document = new XmlDocument();
            // The sandbox and production hosts both point at the same local service, and so does
            // the authorization page.
            document.LoadXml("<GLOBAL_SETTINGS><MIBEVIO>" +
                "<API_HOST_SANDBOX>" + address + "</API_HOST_SANDBOX><API_HOST_PRODUCTION>" + address + "</API_HOST_PRODUCTION>" +
                "<AUTHORIZATION_URL>" + address + "/authorize</AUTHORIZATION_URL>" +
                "<SANDBOX_KEY>" + Key + "</SANDBOX_KEY><SANDBOX_SECRET>" + Secret + "</SANDBOX_SECRET>" +
                "</MIBEVIO></GLOBAL_SETTINGS>");
            GuiEnvironment.GlobalSettings = new List<XmlNode> { document.DocumentElement };
            // Blanks any sign-in left by another run; this must come before the brokers are
            // loaded.
            SaveSettings("", "");

            var brokers = MibeVioManager.GetBrokerExtensions(null).Cast<IBroker>().ToList();
            _sandbox = brokers.Single(b => b.InternalCode() == "ETRS");
            _host.Attach(_sandbox);
        }

        public void Dispose()
        {
            _host.Dispose();
            // Blanked again because SaveSettings writes to disk, so tokens from this test would
            // otherwise remain for later tests.
            SaveSettings("", "");
            _service.Dispose();
            _market.Dispose();
            GuiEnvironment.GlobalSettings = _globalSettings;
        }

        /// <summary>The part's saved sign-in, and no saved links or held orders.</summary>
        private static void SaveSettings(string accessToken, string accessTokenSecret)
        {
            // The settings class lives in the part's own assembly, so it is reached by name
            // through its Default instance.
            var type = typeof(MibeVioManager).Assembly.GetType("BrokerInterfaceMibeVio.Properties.Settings");
            var settings = type.GetProperty("Default").GetValue(null);
            type.GetProperty("accessToken").SetValue(settings, accessToken);
            type.GetProperty("accessTokenSecret").SetValue(settings, accessTokenSecret);
            type.GetProperty("localOrders").SetValue(settings, "");
            type.GetProperty("linkedAccounts").SetValue(settings, "");
            // Save persists the values, unlike the IB helper, which sets them in memory only.
            type.GetMethod("Save").Invoke(settings, null);
        }

        /// <summary>
        /// The sign-in of an earlier session: the request token, the user signing in on the
        /// authorization page, the verifier traded for the access token, which is saved.
        /// </summary>
        private void SignInEarlier()
        {
            // The same sign-in class with the sandbox environment and the key and secret the desk
            // accepts.
            var session = new MibeVioOAuthSession(MibeVioEnvironmet.Sandbox, Key, Secret);
            // GetRequestToken returns the authorization page address, with the request token in
            // its query.
            var page = new Uri(session.GetRequestToken());
            string answer;
            using (var browser = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "token", HttpUtility.ParseQueryString(page.Query)["token"] }, { "user", User }, { "password", "trader" }
                });
                // Posts the token, user and password to the page's path without its query,
                // blocking until the answer's text arrives.
                answer = browser.PostAsync(page.GetLeftPart(UriPartial.Path), form).Result.Content.ReadAsStringAsync().Result;
            }
            // Takes the text of the element with id "verifier" from the answer; with no such
            // element it is empty and Authorize must fail.
            var verifier = Regex.Match(answer, "id=\"verifier\">([^<]+)<").Groups[1].Value;
            Assert.True(session.Authorize(verifier));
            // The access token and secret are saved, so the broker's Connect finds an earlier
            // sign-in.
            SaveSettings(session.AccessToken, session.AccessTokenSecret);
        }

        private Account Connect()
        {
            SignInEarlier();
            Assert.True(_sandbox.Connect());
            // Waits until the broker is connected and a positions end has been reported.
            Assert.True(BrokerHost.WaitFor(() => _sandbox.IsConnected() && _host.PositionsEndCount > 0, TimeSpan.FromSeconds(20)));
            var account = Assert.Single(_host.Accounts);
            Assert.Same(_sandbox, account.Broker);
            return account;
        }

        /// <summary>An order the user placed at the broker in an earlier session.</summary>
        private HeldOrder PlacedEarlier(string symbol, string action, string priceType, int quantity, decimal? stopPrice = null)
        {
            var account = _brokerage.Account(User);
            // An order body with one instrument; a MARKET order is good for the day, any other
            // price type good until cancelled.
            var detail = JObject.FromObject(new
            {
                priceType,
                orderTerm = priceType == "MARKET" ? "GOOD_FOR_DAY" : "GOOD_UNTIL_CANCEL",
                stopPrice,
                Instrument = new[] { new { Product = new { symbol }, orderAction = action, quantity } }
            });
            // Previews then places the order directly at the Brokerage, with no broker involved.
            return _brokerage.Place(account, _brokerage.Preview(account, detail), null, detail);
        }

        [Fact]
        public void SavedSignInConnectsAndDownloadsTheAccount()
        {
            var account = Connect();

            Assert.Equal(1, _host.AccountsCompleteCount);
            Assert.Equal("84000001", account.Name);
            Assert.Equal((double)BrokerAccount.StartingCash, account.AccountValue);
            Assert.Equal((double)BrokerAccount.StartingCash, account.AvailableFunds);
            // Buying power is reported at twice the starting cash.
            Assert.Equal(2 * (double)BrokerAccount.StartingCash, account.BuyingPower);
        }

        [Fact]
        public void MarketOrderIsFilledAndReportedBack()
        {
            var account = Connect();

            _sandbox.SubmitOrder(account, "MVFILL", true, TradeType.Market, 10, source: TradeOrderSource.button);

            // Polls up to 30 seconds for the first execution.
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Count > 0, TimeSpan.FromSeconds(30)));
            var order = Assert.Single(_host.CreatedOrders);
            var (execution, filled) = Assert.Single(_host.Executions);
            Assert.Same(order, filled);
            Assert.Equal(TradeOrderStatus.Filled, order.Status);
            Assert.True(execution.IsBuy);
            Assert.Equal(10m, execution.Shares);
            Assert.True(execution.Price > 0);
            Assert.Equal(account, execution.Account);
            // The position update may trail the execution, so it has its own wait.
            Assert.True(BrokerHost.WaitFor(() => _host.PositionUpdates.Any(p => p.Symbol == "MVFILL" && p.Shares == 10), TimeSpan.FromSeconds(30)));
            Assert.Equal((decimal)execution.Price, _host.GetPosition("MVFILL", _sandbox, account).AverageCost);
            // Available funds drop by 10 × the fill price: a fill at 12.34 lowers them by 123.40,
            // compared within 0.001.
            Assert.Contains(_host.AccountUpdates, u => u.Type == AccountUpdateType.AvailableFunds
                && Math.Abs(u.Value - ((double)BrokerAccount.StartingCash - 10 * execution.Price)) < 0.001);
        }

        [Fact]
        public void WorkingOrderIsCancelled()
        {
            var account = Connect();

            // A buy limit at a dollar does not fill at the stand-in's prices (10 dollars and up).
            _sandbox.SubmitOrder(account, "MVCANCEL", true, TradeType.Limit, 10, limitPrice: 1m, source: TradeOrderSource.button);
            // Waits for any Submitted update; this order is the only one, so it is this order's.
            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Status == TradeOrderStatus.Submitted), TimeSpan.FromSeconds(30)));
            var order = Assert.Single(_host.CreatedOrders);

            _sandbox.CancelOrder(order, TradeOrderSource.button);

            // The cancellation shows on the order's own status.
            Assert.True(BrokerHost.WaitFor(() => order.Status == TradeOrderStatus.Canceled, TimeSpan.FromSeconds(30)));
            Assert.Empty(_host.Executions);
        }

        [Fact]
        public void ChangedOrderReplacesTheWorkingOne()
        {
            var account = Connect();
            _sandbox.SubmitOrder(account, "MVCHANGE", true, TradeType.Limit, 10, limitPrice: 1m, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Status == TradeOrderStatus.Submitted), TimeSpan.FromSeconds(30)));
            var order = Assert.Single(_host.CreatedOrders);

            order.LimitPrice = 2m;
            // The limit is changed on the order object, then ModifyOrder sends the change.
            _sandbox.ModifyOrder(order);

            // The change ends with a second created order and the first order cancelled.
            Assert.True(BrokerHost.WaitFor(() => _host.CreatedOrders.Count == 2 && order.Status == TradeOrderStatus.Canceled, TimeSpan.FromSeconds(30)));
            var changed = _host.CreatedOrders.Last();
            Assert.NotEqual(order.OrderId, changed.OrderId);
            Assert.Equal(2m, changed.LimitPrice);
            // The replacement has its own id, the new limit of 2 and the original 10 shares.
            Assert.Equal(10m, changed.Shares);
            Assert.True(BrokerHost.WaitFor(() => changed.Status == TradeOrderStatus.Submitted, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void OrderBeyondTheBuyingPowerIsRejected()
        {
            var account = Connect();

            // A million shares at market, beyond the account's buying power.
            _sandbox.SubmitOrder(account, "MVBIG", true, TradeType.Market, 1000000, source: TradeOrderSource.button);

            Assert.True(BrokerHost.WaitFor(() => _host.CreatedOrders.Count > 0, TimeSpan.FromSeconds(30)));
            var order = Assert.Single(_host.CreatedOrders);
            // The order is created first and then rejected, so the wait is on its status.
            Assert.True(BrokerHost.WaitFor(() => order.Status == TradeOrderStatus.Rejected, TimeSpan.FromSeconds(5)));
            Assert.Contains("buying power", order.ErrorReason);
            Assert.Empty(_host.Executions);
        }

        [Fact]
        public void ExitOfAnEarlierPositionOnAnUnwatchedSymbolCancelsItsRestingStop()
        {
            // Bought and protected by a stop in an earlier session; no chart watches the symbol now.
            PlacedEarlier("MVEXIT", "BUY", "MARKET", 10);
            // The stop is kept to check its status after the exit.
            var stop = PlacedEarlier("MVEXIT", "SELL", "STOP", 10, 1m);
            var account = Connect();
            // The broker's private _api field is read through reflection, so the exit goes
            // straight to the API.
            var api = (MibeVioApi)typeof(MibeVioManager).GetField("_api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_sandbox);

            api.ExitPosition(new OrderWrapper
            {
                Method = "New", AccountId = account.Name, Symbol = "MVEXIT", OrderType = "EQ", OrderAction = "SELL",
                PriceType = "MARKET", OrderedQuantity = 10, OrderTerm = "GOOD_FOR_DAY", PlacedTime = DateTime.Now, UpdatedTime = DateTime.Now
            });

            // Polls the Brokerage until the account holds no MVEXIT shares.
            Assert.True(BrokerHost.WaitFor(() => _brokerage.Account(User).Held("MVEXIT") == 0, TimeSpan.FromSeconds(30)));
            // The resting stop placed earlier ends CANCELLED.
            Assert.Equal("CANCELLED", stop.Status);
        }

        [Fact]
        public void WatchedSymbolTicksTheRobot()
        {
            Connect();

            _sandbox.StartMarketFeed(_host.GetInstrument("MVQUOTE"));

            Assert.True(BrokerHost.WaitFor(() => _host.Ticks.Count(t => t.Symbol == "MVQUOTE") >= 3, TimeSpan.FromSeconds(10)));
            // Takes the first three ticks; ToDictionary throws if two share a type, so those three
            // must be one last, one bid and one ask.
            var ticks = _host.Ticks.Where(t => t.Symbol == "MVQUOTE").Take(3).ToDictionary(t => t.Type, t => t.Price);
            Assert.Equal(ticks[Robot.PriceType.Last] - 0.01m, ticks[Robot.PriceType.Bid]);
            // Bid and ask sit a cent either side of last: a last of 20.00 gives a bid of 19.99 and
            // an ask of 20.01.
            Assert.Equal(ticks[Robot.PriceType.Last] + 0.01m, ticks[Robot.PriceType.Ask]);
        }

        [Fact]
        public void QuietReconnectWithAnUnknownSignInAsksForANewOne()
        {
            // Saves tokens the desk never issued, in place of a real earlier sign-in.
            SaveSettings("token-of-another-service", "its-secret");

            // The quiet reconnect fails and reports that a new sign-in is needed, leaving the
            // broker disconnected.
            Assert.False(((IReconnectsQuietly)_sandbox).ReconnectQuietly(out var needsSignIn));

            Assert.True(needsSignIn);
            Assert.False(_sandbox.IsConnected());
        }
    }
}
