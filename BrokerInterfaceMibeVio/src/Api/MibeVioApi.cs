/*
 * Connects a trading client to a broker's REST service over OAuth. It loads the linked accounts
 * with their positions and orders, and places, changes and cancels equity orders for them. Connect
 * must succeed before GetUserPortfolio, which fills the shared account list and then starts three
 * pool threads: one polls order status and refreshes accounts, one polls quotes, and one fires
 * locally held orders when their time or price comes. Orders the broker should not hold yet stay
 * in memory with a trigger type and are saved to the application settings after each change.
 * Per-symbol gates, locks and an in-flight count keep placements, cancels and readers in step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using BrokerInterfaceMibeVio.Api.Models;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia;
using DalneVia.Clients.MarketData;
using System.Reflection;
using System.Windows.Forms;

namespace BrokerInterfaceMibeVio.Api
{
    /// <summary>
    /// One instance serves one broker session. The account list, the symbol table and the quote
    /// queue are shared between callers' threads and the pool workers. The workers hold
    /// _ordersLocker around each pass, and PlaceOrder, ModifyOrReplaceOrder and CancelOrder take
    /// the lock of the symbol's entry in _activeSymbols.
    /// </summary>
    public class MibeVioApi
    {
        /// <summary>
        /// Opens the authorisation page and asks for the verifier code on the UI thread.
        /// </summary>
        public static string CaptureVerifierCode( string url )
        {
            // The prompt runs through UiThread.Ask, which hands it an owner window, and its string
            // is passed straight back. The result is empty when the dialog was not confirmed or
            // the box was left empty.
            return UiThread.Ask( owner => AskForVerifierCode( url , owner ) );
        }

        /// <summary>
        /// Hands the authorisation URL to Process.Start, then shows a modal box for the code. While
        /// the box is open, a clipboard listener fills it whenever five non-blank characters are
        /// copied, so no paste is needed. Connect, or Enter, returns the box's text. Cancel or
        /// closing the window returns an empty string.
        /// </summary>
        private static string AskForVerifierCode( string url , IWin32Window owner )
        {
            Process.Start( url );

            var prompt = new Form
            {
                Width = 300 ,
                Height = 125 ,
                FormBorderStyle = FormBorderStyle.FixedDialog ,
                Text = "Connect to E*TRADE" ,
                StartPosition = FormStartPosition.CenterScreen
            };

            var verifierCodeTextBox = new TextBox { Left = 25 , Top = 25 , Width = 225 };
            var label = new Label { Left = 23 , Top = 7 , Text = "Enter Verifier Code" };
            // Setting DialogResult on both buttons is what ends ShowDialog with OK or Cancel. The
            // Click handler on Connect closes the form as well.
            var connectButton = new Button { Text = "Connect" , Left = 95 , Width = 75 , Top = 50 , DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel" , Left = 175 , Width = 75 , Top = 50 , DialogResult = DialogResult.Cancel };

            connectButton.Click += (sender , e) => { prompt.Close(); };

            prompt.Controls.Add( verifierCodeTextBox );
            prompt.Controls.Add( label );
            prompt.Controls.Add( connectButton );
            prompt.Controls.Add( cancelButton );

            // Makes Enter in the text box act as a click on Connect.
            prompt.AcceptButton = connectButton;

            // The listener lives only as long as the dialog: both objects are disposed as soon as
            // ShowDialog returns.
            using ( prompt )
            using ( var clipboard = new ClipboardNotification() )
            {
                clipboard.ClipboardUpdate += (a , e) =>
                {
                    string text;
                    try
                    {
                        text = Clipboard.GetText( TextDataFormat.Text );
                    }
                    catch ( ExternalException )
                    {
                        // The clipboard can be busy: it is only a convenience.
                        return;
                    }
                    // Only text of exactly five characters is taken. For example, copying "AB12C"
                    // fills the box, while copying a sentence leaves the box as it was.
                    if ( !string.IsNullOrWhiteSpace( text ) && text.Length == 5 )
                    {
                        verifierCodeTextBox.Text = text;
                    }
                };

                // OK returns the box's text even when it is empty, and Connect treats an empty
                // result and a null one alike.
                return prompt.ShowDialog(owner) == DialogResult.OK ? verifierCodeTextBox.Text : "";
            }
        }

        /// <summary>
        /// Replaced in Connect by a client whose BaseAddress is the session's API host. SendRequest
        /// passes relative paths, so requests resolve only after a successful Connect.
        /// </summary>
        private HttpClient _httpClient;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Set by each Connect call before any renewal, so it holds the last attempt's session even
        /// when that attempt returned false. SendRequest signs every request through it.
        /// </summary>
        private MibeVioOAuthSession _session;
        /// <summary>
        /// The callbacks are set by the fluent On methods. _onOrderAction, _onAccountUpdate and
        /// _onTokenExpired are invoked without a null check, and so is _onMessage inside
        /// PlaceOrders and ExitPosition. They must therefore be registered before orders are sent
        /// or the workers start.
        /// </summary>
        private Action<Quote> _onQuote;
        private Action<string , OrderWrapper> _onOrderAction;
        private Action<MibeVioAccount> _onAccountUpdate;
        private Action<string> _onTokenExpired;
        private Action<string> _onMessage;
        private Action<OrderWrapper , string , bool> _onExitRefused;

        // Placements in flight. A placement runs on a task of its own, so without a count the
        // strategy could read a position that landed while its own stop was still on its way.
        private readonly OrdersInFlight _inFlight;
        /// <summary>
        /// Read from the caller's thread while placements run on tasks. The value comes from the
        /// OrdersInFlight object, which the constructor may have received from the caller and
        /// shares with it.
        /// </summary>
        public int OrdersInFlight
        {
            get { return _inFlight.Count; }
        }
        public IList<string> SymbolsInFlight
        {
            get { return _inFlight.Symbols; }
        }

        /// <summary>
        /// Stamped on every log header. The constructor builds it from the persisted counter, for
        /// example "sid42" when the stored value was 41.
        /// </summary>
        private string _sessionId;
        private Action _onSettings;
        /// <summary>
        /// Each worker checks this at the top of every pass. GetUserPortfolio sets it just before
        /// queuing the workers. Disconnect and an expired or rejected token clear it, and each loop
        /// then ends once its current pass finishes.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Counts quoteWorker exceptions and is never reset here. With MAX_ERRORS_TO_LOG at 15,
        /// only the first 14 are logged: the 15th raises the count to 15 and fails the check.
        /// </summary>
        private int _errorCounter;
        const int MAX_ERRORS_TO_LOG = 15;
        /// <summary>
        /// quoteWorker asks for at most this many symbols per request. For example, 60 subscribed
        /// symbols become three requests of 25, 25 and 10.
        /// </summary>
        const int MAX_INTRADAY_SYMBOLS = 25;
        /// <summary>
        /// How long PlaceOrder and ModifyOrReplaceOrder wait for a symbol's gate before forcing it
        /// open and going ahead.
        /// </summary>
        const int ORDER_PROCESSING_WAIT_MS = 10000;
        /// <summary>
        /// ordersWithLaterPages follows at most this many markers, so one query yields up to 11
        /// pages counting the first.
        /// </summary>
        const int MAX_ORDER_PAGES = 10;
        /// <summary>
        /// The status PlaceOrder gives an order it could not confirm after two attempts.
        /// IsUnconfirmed looks for it together with a GatewayTimeout status.
        /// </summary>
        private const string Unconfirmed = "UNCONFIRMED";
        /// <summary>
        /// TimeZoneNow converts UTC into this zone. Every date range sent in an orders query here
        /// is built from that clock, not from the machine's.
        /// </summary>
        private TimeZoneInfo _timeZoneInfo;

        /// <summary>
        /// Fifty entries per level for the life of the object. logit counts every call and nothing
        /// resets the count, so the 51st Info message and all later ones are dropped. Debug has a
        /// quota, but logit never writes Debug.
        /// </summary>
        private Dictionary<LogType , LoggingQuota> _loggingQuotas = new Dictionary<LogType , LoggingQuota> {
                { LogType.Debug, new LoggingQuota(50) }, 
                { LogType.Info, new LoggingQuota(50) },
                { LogType.Warn, new LoggingQuota(50) },
                { LogType.Error, new LoggingQuota(50) }
            };

        /// <summary>
        /// Filled only by GetUserPortfolio, which clears it first. The workers, the order methods
        /// and getAccount all read this list, and getAccount returns null for an account missing
        /// from it.
        /// </summary>
        private List<MibeVioAccount> _mibeVioAccounts = new List<MibeVioAccount>();
        /// <summary>
        /// Held by portfolioWorker and executionWorker for a whole pass over the accounts, so a
        /// status update and a triggered order are never handled at the same time.
        /// </summary>
        private object _ordersLocker = new object();
        /// <summary>
        /// Serialises NextOrderId's counter increment and saveLocalOrdersDetails' write, both of
        /// which end in Settings.Save.
        /// </summary>
        private object _orderIdLocker = new object();
        /// <summary>
        /// Held only while SendRequest signs a request, so concurrent workers and tasks sign
        /// through the shared session one at a time. The network call itself runs outside the lock.
        /// </summary>
        private object _sessionLocker = new object();
        /// <summary>
        /// Holds quotes for symbols that have an open price-triggered local order. quoteWorker and
        /// NewTradeQuote feed it, and executionWorker takes one quote per pass. The queue has no
        /// bound.
        /// </summary>
        private BlockingCollection<QuoteData> _bcqQuotes = new BlockingCollection<QuoteData>( new ConcurrentQueue<QuoteData>() );
        /// <summary>
        /// One Symbol per subscribed symbol, and its keys are the symbols quoteWorker polls. Its
        /// object is the lock the order methods take. Its manualResetEvent is a gate: PlaceOrder
        /// closes it for a market order, and ModifyOrReplaceOrder and cancelOrder close it for any
        /// order, until the broker reports the order settled.
        /// </summary>
        private ConcurrentDictionary<string , Symbol> _activeSymbols = new ConcurrentDictionary<string , Symbol>();

        // The orders being canceled right now, per order id. A second request for an id listed
        // here yields to the request that is already in flight.
        private readonly HashSet<string> _cancelOrderRequests = new HashSet<string>();
        private readonly object _cancelOrderRequestsLock = new object();
        /// <summary>
        /// The user name and version are copied into every log header and into nothing else.
        /// </summary>
        private string _userName = string.Empty;
        private string _version = string.Empty;
        /// <summary>
        /// Ids already logged as phantom orders, kept so each is logged once. portfolioWorker also
        /// skips a stale new order the first time it flags one. Nothing here ever clears the list.
        /// </summary>
        private List<string> _phantomOrders = new List<string>();
        /// <summary>
        /// Starts signalled, and SettingsClosed signals it again.
        /// </summary>
        public ManualResetEvent _manualResetEventSettings = new ManualResetEvent( true );

        /// <summary>
        /// When false, Connect only renews the saved token and never opens the browser or the code
        /// prompt.
        /// </summary>
        public bool SignInAllowed { get; set; } = true;

        // True when the last connect was to the production environment.
        public bool RealMoney { get; private set; } = true;

        /// <summary>
        /// log4net logger for this class. logit writes through it under the quotas, while
        /// PlaceOrder's unconfirmed note and quoteWorker's error logging call it directly and are
        /// not counted.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// The in-flight counter can be shared with the caller by passing one in; otherwise a
        /// private one is made. Each construction bumps and saves the persisted session counter.
        /// The first HttpClient has no base address, so requests need Connect before they can be
        /// sent.
        /// </summary>
        public MibeVioApi( string userName , string version , OrdersInFlight inFlight = null )
        {
            _version = version;
            _userName = userName;
            _sessionId = "sid" + NextSessionId();
            _inFlight = inFlight ?? new OrdersInFlight();
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds( 30 ) };
            _cultureInfo = new CultureInfo( "en-US" );
            // This setting is process-wide: it applies to every ServicePointManager-based
            // connection in the process, not only to this client's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The zone is named as Windows names it; TZConvert finds it on any system.
            _timeZoneInfo = TimeZoneConverter.TZConvert.GetTimeZoneInfo( "Eastern Standard Time" );
        }

        /// <summary>
        /// Cleared at the start of every Connect. It is set only by a quiet connect whose renewal
        /// the session reports as needing a fresh sign-in.
        /// </summary>
        public bool NeedsSignIn { get; private set; }

        /// <summary>
        /// Renews the saved access token first. Only when renewal fails and sign-in is allowed does
        /// it run the full OAuth flow: request token, verifier prompt, authorisation, then saving
        /// the new token and secret to settings for the next start. Each failure is reported
        /// through _onMessage and returns false. An exception is caught and reported with its type
        /// and method name. On success, a new HttpClient aimed at the session's API host replaces
        /// the old one.
        /// </summary>
        public bool Connect( bool isProduction , string apiKey , string apiSecret , bool isDumpLogging )
        {
            RealMoney = isProduction;
            NeedsSignIn = false;

            try
            {
                _session = new MibeVioOAuthSession( isProduction ? MibeVioEnvironmet.Production : MibeVioEnvironmet.Sandbox , apiKey , apiSecret );

                logit( LogType.Info , getApiLogHeader( "Renewing Token" ) );
                if ( !_session.Renew( Properties.Settings.Default.accessToken , Properties.Settings.Default.accessTokenSecret ) )
                {
                    // A quiet connect renews the saved token or stops here. It never opens the
                    // browser or the code box.
                    if ( !SignInAllowed )
                    {
                        NeedsSignIn = _session.LastRenewNeedsSignIn;
                        logit( LogType.Info , getApiLogHeader( NeedsSignIn ? "Quiet Reconnect: Sign In Needed" : "Quiet Reconnect: Renew Failed" ) );
                        _onMessage?.Invoke( NeedsSignIn
                            ? "The saved E*TRADE sign-in has ended, so E*TRADE needs you to sign in again. Nothing was opened - use Sign in when you are ready."
                            : "E*TRADE could not be reached to renew the saved sign-in - trying again later." );
                        return false;
                    }

                    _onMessage?.Invoke( "The saved E*TRADE token could not be renewed - asking you to authorise again." );

                    var url = _session.GetRequestToken();

                    // A null URL from GetRequestToken skips the prompt and ends in the same stop
                    // as an empty code.
                    var verifierCode = url == null ? null : CaptureVerifierCode( url );
                    if ( String.IsNullOrEmpty( verifierCode ) )
                    {
                        logit( LogType.Info , getApiLogHeader( "Invalid Verifier Code" ) );
                        _onMessage?.Invoke( "No E*TRADE verification code was returned, so the connect stopped there. That is the code window being closed or cancelled, or never reaching E*TRADE at all." );
                        return false;
                    }

                    if ( !_session.Authorize( verifierCode ) )
                    {
                        logit( LogType.Info , getApiLogHeader( "Failed to Authorize" ) );
                        _onMessage?.Invoke( "E*TRADE refused the verification code. It is single use and short lived, so a code that has already been used or has been sitting a while will do this." );
                        return false;
                    }

                    // Saved only after Authorize succeeds, so a failed sign-in leaves the previous
                    // token in settings.
                    Properties.Settings.Default.accessToken = _session.AccessToken;
                    Properties.Settings.Default.accessTokenSecret = _session.AccessTokenSecret;
                    Properties.Settings.Default.Save();
                }
                logit( LogType.Info , getApiLogHeader( "Token Renewed" ) );

                // Built once the token is in hand, using the host of the environment chosen above.
                // Every path SendRequest sends is relative to this address.
                _httpClient = new HttpClient { BaseAddress = new Uri( _session.ApiHost ) , Timeout = TimeSpan.FromSeconds( 30 ) };

                return true;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                // TargetSite may be null, and in that case only the exception's message is shown.
                _onMessage?.Invoke( "E*TRADE connect failed: " + e.Message + ( null == e.TargetSite? "" : " [" + e.GetType().Name + " in " + e.TargetSite.Name + "]") );
                return false;
            }
        }

        /// <summary>
        /// Clears _running only: the session, accounts and symbols stay. Each worker ends after its
        /// current pass, and for executionWorker that pass can include a wait of up to two seconds
        /// for a quote.
        /// </summary>
        public void Disconnect()
        {
            // Stops the worker loops only.
            _running = false;
        }

        public void SettingsClosed()
        {
            _manualResetEventSettings.Set();
        }

        /// <summary>
        /// Feeds a trade from another quote source into the queue quoteWorker fills, but only for a
        /// symbol with an open price-triggered local order. The last trade, bid and ask are copied
        /// into a QuoteData, so executionWorker treats it like a polled quote. Other symbols and
        /// any error are dropped without a message.
        /// </summary>
        public void NewTradeQuote( TradeQuote tradeQuote )
        {
            try
            {
                if ( anyWorkingOrders( tradeQuote.Symbol ) )
                {
                    _bcqQuotes.Add( new QuoteData { Product = new Product { symbol = tradeQuote.Symbol } , Intraday = new Intraday { lastTrade = tradeQuote.TradePrice , bid = tradeQuote.Bid , ask = tradeQuote.Ask } } );
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Rebuilds the account list from scratch: accounts, balances, positions with their lots,
        /// recent and open orders, position entry times and saved local orders. It then saves the
        /// local orders back and starts the three workers. Every call requests each account's data
        /// afresh. Any exception is logged and rethrown as a generic one, so the detail is only in
        /// the log.
        /// </summary>
        public IReadOnlyCollection<MibeVioAccount> GetUserPortfolio()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Cleared first so a second call does not duplicate accounts. Readers on other
                // threads can see the list empty or partly filled while the load runs.
                _mibeVioAccounts?.Clear();

                logit( LogType.Info , getApiLogHeader( "Starting Portofolio Load..." ) );
                var accounts = SendRequest<AccountsResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/list" , "application/json" );

                var linkedAccounts = GetLinkedAccountsSettings();

                var linkedFound = false;
                foreach ( var account in accounts.Data.AccountListResponse.Accounts.Account )
                {
                    if ( linkedAccounts.Contains( account.accountId ) )
                    {
                        linkedFound = true;
                        break;
                    }
                }

                // If none of the saved linked ids is among the accounts returned, the saved list
                // is treated as stale and emptied. An empty list then links every account and is
                // saved. For example, saved ids A and B against returned accounts C and D link
                // both C and D.
                if ( !linkedFound )
                {
                    linkedAccounts.Clear();
                }

                if ( linkedAccounts.Count == 0 )
                {
                    foreach ( var account in accounts.Data.AccountListResponse.Accounts.Account )
                    {
                        linkedAccounts.Add( account.accountId );
                    }
                    SaveLinkedAccountsSettings( linkedAccounts );
                }

                foreach ( var account in accounts.Data.AccountListResponse.Accounts.Account )
                {
                    if ( linkedAccounts.Contains( account.accountId ) )
                    {
                        // Taken once per account. The orders query below covers one day before
                        // this time up to it.
                        var etaTime = TimeZoneNow;

                        var balances = SendRequest<AccountBalanceResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/balance?instType=" + account.institutionType + "&realTimeNAV=true" , "application/json" );
                        // An account whose balance request fails is left out entirely. One whose
                        // balance body cannot be read is logged and skipped as a non-trading
                        // account.
                        if ( balances.IsSuccess )
                        {
                            MibeVioAccount eta = new MibeVioAccount( account );

                            try
                            {
                                eta.BalanceDetail = balances.Data.BalanceResponse;
                            }
                            catch ( Exception e )
                            {
                                logit( LogType.Warn , getApiLogHeader( "Non-Trading Account Type" , new LogData { content = account.accountType } ) );
                                logit( LogType.Warn , getApiLogHeader( "Non-Trading Account Type" , balances ) );
                                continue;
                            }

                            var portoflio = SendRequest<PortfolioResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/portfolio?view=QUICK&totalsRequired=true&lotsRequired=true" , "application/json" );
                            // SendRequest reports every refusal except an expired or rejected
                            // token as Conflict. So only a call that threw, reported as 500, drops
                            // the account here, and an account whose portfolio was refused still
                            // gets its orders loaded.
                            if ( portoflio.IsSuccess || portoflio.Status != HttpStatusCode.InternalServerError ) //NotFound is a possible response when the account has no postions
                            {
                                if ( portoflio.IsSuccess )
                                {
                                    try
                                    {
                                        eta.RealizedProfitLoss = portoflio.Data.PortfolioResponse.Totals.todaysGainLoss;
                                        eta.UnRealizedProfitLoss = portoflio.Data.PortfolioResponse.Totals.totalGainLoss;
                                    }
                                    catch ( Exception e )
                                    {
                                        logit( LogType.Warn , getApiLogHeader( "Non-Trading Account Type" , new LogData { content = account.accountType } ) );
                                        logit( LogType.Warn , getApiLogHeader( "Non-Trading Account Type" , balances ) );
                                    }

                                    var positions = portoflio.Data.PortfolioResponse.AccountPortfolio;

                                    foreach ( var ports in positions ?? Enumerable.Empty<AccountPortfolio>() )
                                    {
                                        foreach ( var position in ports.Position )
                                        {
                                            // A 10 ms pause between positions spaces out the
                                            // per-position lot requests.
                                            Thread.Sleep( 10 );
                                            // Only equity positions get lot details. Other
                                            // positions are skipped here and are also left out of
                                            // AddPositions below.
                                            if ( position.Product.securityType != "EQ" )
                                            {
                                                continue;
                                            }

                                            var positionDetail = SendRequest<PositionLotsResponseWrapper>( _session , HttpMethod.Get , string.Format( @"/v1/accounts/{0}/portfolio/{1}" , account.accountIdKey , position.positionId ) , "application/json" );
                                            try
                                            {
                                                // A lot request that fails leaves PositionLot
                                                // unchanged, and a warning is logged instead.
                                                position.PositionLot = positionDetail.Data.PositionLotsResponse.PositionLot;
                                            }
                                            catch ( Exception e )
                                            {
                                                logit( LogType.Warn , getApiLogHeader( "Account Type Record" , new LogData { content = account.accountType } ) );
                                            }
                                        }
                                        eta.AddPositions( ports.Position.Where( p => p.Product != null && p.Product.securityType == "EQ" ).ToList() );
                                    }
                                }

                                // Covers the previous day through today on the broker-zone clock.
                                // ordersWithLaterPages follows the paging markers, then tossOrders
                                // drops what was placed, or executed, before today. Each remaining
                                // order is fetched again on its own for its Events, which
                                // makeOrderWrapper uses for UpdatedTime.
                                var oneWeekRequest = string.Format( @"/v1/accounts/{0}/orders?count=100&fromDate={1:MMddyyyy}&toDate={2:MMddyyyy}" , account.accountIdKey , etaTime.AddDays( -1 ) , etaTime );
                                var oneWeekOrders = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , oneWeekRequest , "application/json" );
                                if ( oneWeekOrders.Data != null )
                                {
                                    oneWeekOrders.Data.OrdersResponse.Order = ordersWithLaterPages( oneWeekRequest , oneWeekOrders.Data.OrdersResponse );
                                    tossOrders( oneWeekOrders.Data.OrdersResponse.Order , TimeZoneNow );
                                    foreach ( var etOrder in oneWeekOrders.Data.OrdersResponse.Order )
                                    {
                                        try
                                        {
                                            var moreOrderDetail = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , @"/v1/accounts/" + account.accountIdKey + "/orders/" + etOrder.orderId , "application/json" );
                                            etOrder.Events = moreOrderDetail.Data.OrdersResponse.Order[0].Events;
                                            eta.AddOrder( makeOrderWrapper( eta.Id , etOrder ) );
                                        }
                                        catch ( Exception e )
                                        {
                                            logit( LogType.Warn , getApiLogHeader( $"{e.Message} | accountIdKey: {account?.accountIdKey ?? "NULL"} | orderId: {etOrder?.orderId ?? "NULL"}" , new LogData { content = "Order Lookup Error" } ) );
                                        }
                                    }
                                }

                                // Open orders of any age are added only if the dated query above
                                // did not list them. An order still working from before today was
                                // tossed above and comes back in through this list.
                                var openOrders = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/orders?status=OPEN" , "application/json" );
                                if ( openOrders.Data != null )
                                {
                                    foreach ( var order in openOrders.Data.OrdersResponse.Order )
                                    {
                                        try
                                        {
                                            bool orderFoundIn7Days = oneWeekOrders.Data != null && oneWeekOrders.Data.OrdersResponse.Order.Any( o => o.orderId == order.orderId );
                                            if ( orderFoundIn7Days )
                                            {
                                                continue;
                                            }
                                            eta.AddOrder( makeOrderWrapper( eta.Id , order ) );
                                        }
                                        catch ( Exception e )
                                        {
                                            logit( LogType.Warn , getApiLogHeader( e.Message ?? "" , new LogData { content = "Make Order Wrapper" } ) );
                                        }
                                    }
                                }

                                // Each position's entry time comes from the order number on its
                                // first lot. A loaded order gives its ExecutedTime. Otherwise the
                                // order is fetched and its first detail's executed time is used,
                                // or the current time when nothing comes back. A position without
                                // lots throws at PositionLot[0]; the exception is logged and the
                                // position keeps whatever entry time it had.
                                var positions2 = eta.Positions;

                                foreach ( var pos in positions2 ?? Enumerable.Empty<ePosition>() )
                                {
                                    try
                                    {
                                        var order = eta.getOrder( pos.PositionLot[0].orderNo.ToString() );
                                        if ( order == null )
                                        {
                                            // An order number of 0 is changed to 1 before the
                                            // lookup and kept that way on the lot.
                                            if ( pos.PositionLot[0].orderNo == 0 )
                                            {
                                                pos.PositionLot[0].orderNo = 1;
                                            }

                                            var orderDetail = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , string.Format( @"/v1/accounts/{0}/orders/{1}" , account.accountIdKey , pos.PositionLot[0].orderNo ) , "application/json" );
                                            if ( orderDetail.Data == null )
                                            {
                                                pos.entryTime = DateTime.Now;
                                            }
                                            else
                                            {
                                                var placedTime = orderDetail.Data.OrdersResponse.Order.First().OrderDetail.First().executedTime;
                                                pos.entryTime = ServerFormats.FromTimeT( placedTime.GetValueOrDefault() / 1000 ).Value;
                                            }
                                        }
                                        else
                                        {
                                            pos.entryTime = order.ExecutedTime.Value;
                                        }
                                    }
                                    catch ( Exception e )
                                    {
                                        logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                                    }
                                }

                                // Local orders come back from settings as JSON. When duplicates
                                // share an OrderId, the first one is kept.
                                var localOrders = JsonConvert.DeserializeObject<List<OrderWrapper>>( Properties.Settings.Default.localOrders );

                                if ( localOrders != null && localOrders.Count > 0 )
                                {
                                    try
                                    {
                                        localOrders = localOrders.GroupBy( x => x.OrderId )
                                                             .Select( g => g.First() )
                                                             .ToList();
                                    }
                                    catch ( Exception )
                                    {
                                    }

                                    // Dropped before loading: orders of other accounts, finished
                                    // ones, time orders whose time has already passed, and broker
                                    // orders not among those just loaded. A trigger-1 order whose
                                    // good-at time passed while the program was closed is
                                    // therefore discarded, not fired.
                                    localOrders?.RemoveAll( lo => lo.AccountId != eta.Id ||
                                                                  lo.Status == "CANCELLED" ||
                                                                  lo.Status == "EXPIRED" ||
                                                                  lo.Status == "REJECTED" ||
                                                                  (lo.LocalOrderTriggerType == 1 && lo.GoodAtDateTime.HasValue && ( lo.GoodAtDateTime.Value - DateTime.Now.ToLocalTime() ).TotalMilliseconds <= 0) || 
                                                                  (lo.LocalOrderTriggerType == 2 && lo.GoodUntilDateTime.HasValue && (lo.GoodUntilDateTime.Value - DateTime.Now.ToLocalTime() ).TotalMilliseconds <= 0) || 
                                                                  ( !lo.IsLocalOrder() &&
                                                                    !eta.Orders.Any( o => lo.OrderId == o.OrderId ) ) );
                                }

                                if ( localOrders != null && localOrders.Count > 0 )
                                {
                                    try
                                    {
                                        // One quote request covers every symbol in the remaining
                                        // local set. Price-triggered orders whose price the
                                        // current quote has already reached are dropped rather
                                        // than fired on load. If the lookup fails, for example
                                        // because a symbol is missing from the reply, the error is
                                        // logged and the load continues.
                                        var commaseparatedSymbols = string.Join( "," , localOrders.GroupBy( o => o.Symbol ).Select( g => g.Key ).ToList() );
                                        var eaQuote = SendRequest<QuoteResponseWrapper>( _session , HttpMethod.Get , "/v1/market/quote/" + commaseparatedSymbols + "/?detailFlag=INTRADAY" , "application/json" );
                                        var eaQuotes = eaQuote.Data.QuoteResponse.QuoteData.ToDictionary( q => q.Product.symbol , q => q );
                                        localOrders?.RemoveAll( lo => lo.LocalOrderTriggerType == 3 && isOrderTriggered( lo , eaQuotes[lo.Symbol] ) );
                                    }
                                    catch ( Exception e )
                                    {
                                        logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                                    }
                                }

                                foreach ( var localOrder in localOrders ?? Enumerable.Empty<OrderWrapper>() )
                                {
                                    logit( LogType.Info , getApiLogHeader( "Load Portfolio Local Order" , scrubObject( localOrder ) ) );
                                    // Time and price orders (1 and 3) are added as orders of their
                                    // own. Good-until and one-cancels-another entries (2 and 4)
                                    // only copy their trigger fields onto the broker order loaded
                                    // under the same id, and are skipped when there is none.
                                    switch ( localOrder.LocalOrderTriggerType )
                                    {
                                        case 1: //Time Good At Push To Trade
                                            eta.AddOrder( localOrder );
                                            break;
                                        case 2: //Time Good Until Store to Cancel
                                            int o2i = eta.getOrderIndex( localOrder.OrderId );
                                            if ( o2i < 0 )
                                            {
                                                continue;
                                            }
                                            eta.Orders[o2i].LocalOrderTriggerType = localOrder.LocalOrderTriggerType;
                                            eta.Orders[o2i].GoodUntilDateTime = localOrder.GoodUntilDateTime;
                                            eta.Orders[o2i].OrderAction = localOrder.OrderAction;
                                            eta.Orders[o2i].OrderReference = localOrder.OrderReference;
                                            break;
                                        case 3: //Price Trigger - STOP / LIMIT
                                            eta.AddOrder( localOrder );
                                            break;
                                        case 4: //One Cancels Another
                                            int o4i = eta.getOrderIndex( localOrder.OrderId );
                                            if ( o4i < 0 )
                                            {
                                                continue;
                                            }
                                            eta.Orders[o4i].LocalOrderTriggerType = localOrder.LocalOrderTriggerType;
                                            eta.Orders[o4i].OrderAction = localOrder.OrderAction;
                                            eta.Orders[o4i].OrderReference = localOrder.OrderReference;
                                            eta.Orders[o4i].OcaGroup = localOrder.OcaGroup;
                                            eta.Orders[o4i].ParentOrderId = localOrder.ParentOrderId;
                                            break;
                                    }
                                }

                                logit( LogType.Info , getApiLogHeader( "Completed Portofolio Load..." ) );

                                _mibeVioAccounts.Add( eta );
                            }
                        }
                    }
                }

                // Rewrites the saved set from what was just loaded, so entries filtered out above
                // are removed from settings too.
                saveLocalOrdersDetails();

                // Set before the workers are queued, so that none of them finds it false and
                // ends at once.
                _running = true;
                // Each call queues a fresh set of three workers.
                ThreadPool.QueueUserWorkItem( portfolioWorker );
                ThreadPool.QueueUserWorkItem( executionWorker );
                ThreadPool.QueueUserWorkItem( quoteWorker );

                sw.Stop();

                // A read-only view over the live list, which a later load clears and refills.
                return _mibeVioAccounts.AsReadOnly();
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                throw new Exception( "Error loading user portfolio" );
            }
        }

        /// <summary>
        /// Fresh positions for the reconnect reconciliation. Null when an account cannot be
        /// read right now - a position that cannot be seen must not be reported as closed.
        /// </summary>
        public List<Tuple<string , string , decimal>> GetPositionsNow( out List<string> notAnswered )
        {
            // Covers every account, not only the linked ones, with one quick portfolio request
            // each. Returns the account id, symbol and quantity of each equity position, or of a
            // position with no type. An account that does not answer, has more than one page, or
            // shows a position it cannot read goes into notAnswered and adds nothing, so the
            // caller can tell "not read" from "holds nothing". notAnswered is created first and is
            // never null.
            notAnswered = new List<string>();

            try
            {
                var accounts = SendRequest<AccountsResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/list" , "application/json" );
                if ( !accounts.IsSuccess )
                {
                    return null;
                }

                var held = new List<Tuple<string , string , decimal>>();
                foreach ( var account in accounts.Data.AccountListResponse.Accounts.Account )
                {
                    var portfolio = SendRequest<PortfolioResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/portfolio?view=QUICK" , "application/json" , null , null );
                    if ( !portfolio.IsSuccess )
                    {
                        notAnswered.Add( account.accountId );
                        continue;
                    }

                    var positions = portfolio.Data?.PortfolioResponse?.AccountPortfolio ?? new List<AccountPortfolio>();

                    // A page of positions that was not read is not a page that came back empty.
                    if ( positions.Any( p => p != null && p.totalPages > 1 ) )
                    {
                        notAnswered.Add( account.accountId );
                        continue;
                    }
                    // One unreadable position marks the whole account unanswered, rather than
                    // dropping just that row.
                    if ( positions.Any( p => p?.Position?.Any( CannotRead ) == true ) )
                    {
                        notAnswered.Add( account.accountId );
                        continue;
                    }

                    foreach ( var ports in positions )
                    {
                        foreach ( var position in ports?.Position ?? Enumerable.Empty<ePosition>() )
                        {
                            // A blank security type is kept as if it were an equity.
                            if ( !string.IsNullOrEmpty( position.Product.securityType ) && "EQ" != position.Product.securityType )
                            {
                                continue;
                            }
                            held.Add( Tuple.Create( account.accountId , position.Product.symbol , position.quantity ) );
                        }
                    }
                }

                return held;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "GetPositionsNow" ) , e );
                return null;
            }
        }

        /// <summary>
        /// True for a null position, a missing product or symbol, or a quantity of exactly zero.
        /// For example, a row that has a symbol but a quantity of 0 counts as unreadable.
        /// </summary>
        private static bool CannotRead( ePosition etp )
        {
            return string.IsNullOrEmpty( etp?.Product?.symbol ) || decimal.Zero == etp.quantity;
        }

        /// <summary>
        /// Returns a separate list: per account, one balance request and one portfolio request,
        /// with no lot or order queries. Nothing here adds broker orders to the new account before
        /// the saved local orders are filtered. So every non-local entry is dropped, and only time
        /// (1) and price (3) orders are added. Accounts whose balance fails or cannot be read are
        /// left out, and linked ones are flagged.
        /// </summary>
        public IReadOnlyCollection<MibeVioAccount> GetUserPortfolioSnapshot()
        {
            try
            {
                var linkedAccounts = GetLinkedAccountsSettings();

                List<MibeVioAccount> ret = new List<MibeVioAccount>();

                var accounts = SendRequest<AccountsResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/list" , "application/json" );
                // The snapshot reads every account and marks the linked ones. It does not start
                // workers or touch _mibeVioAccounts.
                foreach ( var account in accounts.Data.AccountListResponse.Accounts.Account )
                {
                    var etaTime = TimeZoneNow;

                    var balances = SendRequest<AccountBalanceResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/balance?instType=" + account.institutionType + "&realTimeNAV=true" , "application/json" );
                    if ( balances.IsSuccess )
                    {
                        MibeVioAccount eta = new MibeVioAccount( account );

                        try
                        {
                            eta.BalanceDetail = balances.Data.BalanceResponse;
                        }
                        catch
                        {
                            continue;
                        }

                        var portoflio = SendRequest<PortfolioResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.accountIdKey + "/portfolio?view=QUICK&totalsRequired=true&lotsRequired=true" , "application/json" );
                        if ( portoflio.IsSuccess || portoflio.Status != HttpStatusCode.InternalServerError ) //NotFound is a possible response when the account has no postions
                        {
                            if ( portoflio.IsSuccess )
                            {
                                try
                                {
                                    eta.RealizedProfitLoss = portoflio.Data.PortfolioResponse.Totals.todaysGainLoss;
                                    eta.UnRealizedProfitLoss = portoflio.Data.PortfolioResponse.Totals.totalGainLoss;
                                }
                                catch
                                {
                                }

                                var positions = portoflio.Data.PortfolioResponse.AccountPortfolio;

                                foreach ( var ports in positions ?? Enumerable.Empty<AccountPortfolio>() )
                                {
                                    // Every position is added here, not only equities as in
                                    // GetUserPortfolio.
                                    eta.AddPositions( ports.Position );
                                }
                            }

                            var localOrders = JsonConvert.DeserializeObject<List<OrderWrapper>>( Properties.Settings.Default.localOrders );
                            localOrders = localOrders?.GroupBy( x => x.OrderId )
                                                                 .Select( g => g.First() )
                                                                 .ToList();

                            localOrders?.RemoveAll( lo => lo.AccountId != eta.Id ||
                                                          lo.Status == "CANCELLED" ||
                                                          lo.Status == "EXPIRED" ||
                                                          lo.Status == "REJECTED" ||
                                                          (lo.LocalOrderTriggerType == 1 && lo.GoodAtDateTime.HasValue && (lo.GoodAtDateTime.Value - DateTime.Now.ToLocalTime()).TotalMilliseconds <= 0) || 
                                                          (lo.LocalOrderTriggerType == 2 && lo.GoodUntilDateTime.HasValue && (lo.GoodUntilDateTime.Value - DateTime.Now.ToLocalTime()).TotalMilliseconds <= 0) || 
                                                          ( !lo.IsLocalOrder() &&
                                                            !eta.Orders.Any( o => lo.OrderId == o.OrderId ) ) );

                            foreach ( var localOrder in localOrders ?? Enumerable.Empty<OrderWrapper>() )
                            {
                                switch ( localOrder.LocalOrderTriggerType )
                                {
                                    case 1:
                                    case 3:
                                        eta.AddOrder( localOrder );
                                        break;
                                }
                            }

                            if ( linkedAccounts.Contains( eta.Id ) )
                            {
                                eta.Linked = true;
                            }

                            ret.Add( eta );
                        }
                    }
                }
                return ret.AsReadOnly();
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                throw new Exception( "Error loading user portfolio snapshot" );
            }
        }

        /// <summary>
        /// Each On method stores one callback, replacing any earlier one, and returns this so
        /// registrations can be chained.
        /// </summary>
        public MibeVioApi OnTokenExpired( Action<string> onTokenExpired )
        {
            _onTokenExpired = onTokenExpired;
            return this;
        }

        public MibeVioApi OnMessage( Action<string> onMessage )
        {
            _onMessage = onMessage;
            return this;
        }

        public MibeVioApi OnQuote( Action<Quote> onQuote )
        {
            _onQuote = onQuote;
            return this;
        }

        public MibeVioApi OnOrderAction( Action<string , OrderWrapper> onOrderAction )
        {
            _onOrderAction = onOrderAction;
            return this;
        }

        public MibeVioApi OnAccountUpdate( Action<MibeVioAccount> onAccountUpdate )
        {
            _onAccountUpdate = onAccountUpdate;
            return this;
        }

        /// <summary>
        /// Called when E*TRADE turns an exit order away. The last argument is true when E*TRADE
        /// answered neither way - the order may be there all the same.
        /// </summary>
        public MibeVioApi OnExitRefused( Action<OrderWrapper , string , bool> onExitRefused )
        {
            _onExitRefused = onExitRefused;
            return this;
        }

        /// <summary>
        /// Increments and saves the persisted counter under _orderIdLocker, so ids stay unique
        /// across threads and restarts. A stored 1000 yields "L1001". It is called for every local
        /// order, every rejected placement and every preview request's clientOrderId, and each call
        /// writes the settings file.
        /// </summary>
        public string NextOrderId()
        {
            lock ( _orderIdLocker )
            {
                Properties.Settings.Default.orderId++;
                Properties.Settings.Default.Save();

                return string.Format( "L{0}" , Properties.Settings.Default.orderId );
            }
        }
        /// <summary>
        /// Writes the broker's raw view of each account to the log at Warn level. That covers open
        /// orders from the latest recorded open order's placed time up to yesterday, the past day's
        /// orders, the balance and the full portfolio. Each reply passes through scrubObject first.
        /// Any error ends the dump without a message.
        /// </summary>
        private void dumpPortfolios()
        {
            try
            {
                var now = TimeZoneNow;
                var oneDayAgo = now.AddDays(-1);
                foreach ( var account in _mibeVioAccounts )
                {
                    var orders = account.getOrders( true , "OPEN" , TimeZoneNow );
                    if ( orders != null && orders.Count > 0 )
                    {
                        var oldest = orders.Select( o => o.PlacedTime ).Max();

                        var openOrders = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , string.Format( @"/v1/accounts/{0}/orders?status=OPEN&fromDate={1:MMddyyyy}&toDate={2:MMddyyyy}" , account.IdKey , oldest , now.AddDays( -1 ) ) , "application/json" );
                        logit( LogType.Warn , getApiLogHeader( "Portfolio Dump - Open Orders" , scrubObject( openOrders ) ) );
                    }

                    var eOrders = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , string.Format( @"/v1/accounts/{0}/orders?fromDate={1:MMddyyyy}&toDate={2:MMddyyyy}" , account.IdKey , oneDayAgo , now ) , "application/json" );
                    logit( LogType.Warn , getApiLogHeader( "Portfolio Dump - Orders" , scrubObject( eOrders ) ) );

                    var balances = SendRequest<AccountBalanceResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.IdKey + "/balance?instType=" + account.InstitutionType + "&realTimeNAV=true" , "application/json" );
                    logit( LogType.Warn , getApiLogHeader( "Portfolio Dump - Balance" , scrubObject( balances ) ) );

                    var portoflio = SendRequest<PortfolioResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.IdKey + "/portfolio?totalsRequired=true&lotsRequired=true" , "application/json" );
                    logit( LogType.Warn , getApiLogHeader( "Portfolio Dump - Positions" , scrubObject( portoflio ) ) );

                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Adds a symbol to the polled set and returns true when it was added. An already
        /// subscribed symbol returns false, and a symbol containing "/" returns true but is not
        /// added. The value "---DP" is not treated as a symbol: it runs dumpPortfolios and returns
        /// false. PlaceOrder, ModifyOrReplaceOrder, CancelOrder and cancelOrder call this just
        /// before indexing _activeSymbols, relying on it to create the entry.
        /// </summary>
        public bool SubscribeMarketData( string symbol )
        {
            try
            {
                if ( symbol == "---DP" )
                {
                    dumpPortfolios();
                    return false;
                }
                else if ( _activeSymbols.Keys.Contains( symbol ) )
                {
                    return false;
                }
                else if ( !symbol.Contains( "/" ) )
                {
                    _activeSymbols.TryAdd( symbol , new Symbol( symbol ) );
                    return true;
                }
                return true;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                return false;
            }
        }

        /// <summary>
        /// Removing the entry also discards its lock object and gate, and a later subscribe makes a
        /// new Symbol. Removing a symbol that is not there still returns true.
        /// </summary>
        public bool UnSubscribeMarketData( string symbol )
        {
            try
            {
                _activeSymbols.TryRemove( symbol , out _ );
                return true;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                return false;
            }
        }

        /// <summary>
        /// Sends a batch one order at a time on a single background task and returns at once.
        /// Results come back only through _onMessage and _onOrderAction. Method "New" goes to
        /// PlaceOrder and "Modify" to ModifyOrReplaceOrder. Any other value is skipped with no
        /// message.
        /// </summary>
        public void PlaceOrders( List<OrderWrapper> orders )
        {
            if ( orders == null )
            {
                logit( LogType.Error , getApiLogHeader( "PlaceOrders called with no list" ) );
                _onMessage?.Invoke( "Order NOT sent: nothing was handed to PlaceOrders." );
                return;
            }

            var batch = orders.ToList();

            // Released one by one as each order reaches an answer, and in one piece when the
            // batch dies - whatever list remains is still owed.
            var owed = new List<string>();
            // Every symbol is counted before the task starts, so a reader sees the whole batch in
            // flight at once. Orders are counted one by one: a batch of ABC, ABC and XYZ puts ABC
            // in owed twice, and each ReleaseOne removes one copy and releases once.
            foreach ( var order in batch )
            {
                var symbol = SymbolOf( order );
                _inFlight.Started( symbol );
                owed.Add( symbol );
            }
            // Set only after Task.Run has returned. If starting the task throws, the finally below
            // releases the whole batch itself.
            var handedOver = false;

            try
            {
            Task.Run(() =>
            {
                try
                {
                    foreach (var o in batch)
                    {
                        Response<OrderWrapper> newOrder = null;
                        Response<string> modifiedOrder = null;

                        switch (o.Method)
                        {
                            case "New":
                                newOrder = PlaceOrder(o, false, false);
                                break;
                            case "Modify":
                                modifiedOrder = ModifyOrReplaceOrder(o.ReplacingOrderId, o, o.Replacing.GetValueOrDefault());
                                break;
                        }

                        // Released right after each attempt, success or not. PlaceOrder and
                        // ModifyOrReplaceOrder hold their own count while they run.
                        ReleaseOne( owed , SymbolOf( o ) );

                        if ( newOrder != null && !newOrder.IsSuccess )
                        {
                            // Only a Conflict raises REJECTED: PlaceOrder attaches a REJECTED
                            // order to a Conflict on preview. Other failures, including the
                            // unconfirmed GatewayTimeout, are reported as messages only.
                            if ( newOrder.Status == HttpStatusCode.Conflict )
                            {
                                // A refusal without its own reason gets the response's message, so
                                // the raised order carries one.
                                if ( newOrder.Data != null && string.IsNullOrEmpty(newOrder.Data.ErrorReason) )
                                {
                                    newOrder.Data.ErrorReason = newOrder.ErrorMessage;
                                }
                                _onMessage.Invoke( "Order rejected: " + newOrder.ErrorMessage );
                                _onOrderAction.Invoke( "REJECTED" , newOrder.Data );
                            }
                            else
                            {
                                _onMessage.Invoke( "Order entry exception: " + newOrder.ErrorMessage );
                            }
                        }
                        else if ( modifiedOrder != null && !modifiedOrder.IsSuccess)
                        {
                            _onMessage.Invoke( "Order entry exception: " + modifiedOrder.ErrorMessage );
                        }
                    }

                    return;
                }
                catch ( Exception e )
                {
                    ReleaseRemaining( owed );
                    logit( LogType.Error , getApiLogHeader( "PlaceOrders failed" ) , e );
                    string classAndMethod = null == e.TargetSite ? "" : " [" + e.GetType().Name + " in " + e.TargetSite.Name + "]";
                    _onMessage.Invoke( "Order NOT sent: " + e.Message + classAndMethod );
                    return;
                }
                finally
                {
                    // Whatever was owed and never answered must not keep a symbol blocked
                    // until restart.
                    ReleaseRemaining(owed);
                }
            } );
                handedOver = true;
            }
            finally
            {
                if ( !handedOver )
                {
                    ReleaseRemaining( owed );
                }
            }
        }

        /// <summary>
        /// Gives a blank key for a null order or a missing symbol, so counting never throws; all
        /// such orders share that key.
        /// </summary>
        private static string SymbolOf( OrderWrapper order )
        {
            return null == order || string.IsNullOrEmpty( order.Symbol ) ? "" : order.Symbol;
        }

        /// <summary>
        /// Releases only when the symbol is still owed, so a symbol already released in bulk is
        /// never released a second time.
        /// </summary>
        private void ReleaseOne( List<string> owed , string symbol )
        {
            if ( owed.Remove( symbol ) )
            {
                _inFlight.Finished( symbol );
            }
        }

        /// <summary>
        /// Clearing the list makes a second call a no-op. That is why PlaceOrder's early release in
        /// its local branch and the finally that follows do not release the same symbol twice.
        /// </summary>
        private void ReleaseRemaining( List<string> owed )
        {
            foreach ( var symbol in owed )
            {
                _inFlight.Finished( symbol );
            }
            owed.Clear();
        }

        /// <summary>
        /// Runs on a background task and returns at once. It cancels every unfinished order on the
        /// same symbol and action, local or at the broker, unless that order's cancel is already in
        /// flight. It then places the exit through PlaceOrder. Each broker cancel closes the
        /// symbol's gate, so the exit waits in PlaceOrder for up to ten seconds for the portfolio
        /// worker to see the cancel settle.
        /// </summary>
        public void ExitPosition( OrderWrapper order )
        {
            // The resting orders for the symbol and action are canceled first, then the exit
            // is placed.
            var symbol = SymbolOf( order );
            var owed = new List<string> { symbol };
            _inFlight.Started( symbol );
            var handedOver = false;

            try
            {
            Task.Run(() =>
            {
                var refusals = new List<Response<string>>();
                try
                {
                    var account = getAccount( order.AccountId );

                    var goodExit = getExitOrders( account , order.Symbol , order.OrderAction );
                    if ( goodExit != null && goodExit.Count > 0 )
                    {
                        foreach ( var id in goodExit )
                        {
                            // One already being canceled needs no second request.
                            if ( CancelInFlight( id ) )
                            {
                                continue;
                            }
                            refusals.Add( cancelOrder( account , id , order.Symbol ) );
                        }
                    }

                    // processResponse false means that an exit kept locally raises a NEW order
                    // action.
                    var exitResult = PlaceOrder( order , false );
                    ReleaseOne( owed , SymbolOf( order ) );
                    if ( !exitResult.IsSuccess )
                    {
                        // For example, two resting orders canceled before a refused exit add a
                        // note giving the count 2 and the symbol, and warning that the position
                        // may be left without a stop.
                        var protection = ( goodExit != null && goodExit.Count > 0 )
                            ? " The " + goodExit.Count + " resting order(s) on " + order.Symbol + " - its stop and target - were canceled before this exit was sent (a cancel that failed is reported separately), so the position may have no stop now."
                            : "";

                        if ( exitResult.Status == HttpStatusCode.Conflict )
                        {
                            if ( null != exitResult.Data && string.IsNullOrEmpty( exitResult.Data.ErrorReason ) )
                            {
                                exitResult.Data.ErrorReason = exitResult.ErrorMessage;
                            }
                            _onMessage.Invoke( "Order rejected: " + exitResult.ErrorMessage + protection );
                            _onOrderAction.Invoke( "REJECTED" , exitResult.Data );
                        }
                        else
                        {
                            _onMessage.Invoke( "Order entry exception: " + exitResult.ErrorMessage + protection );
                        }
                    }
                }
                catch ( Exception e )
                {
                    logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                    // An exception anywhere above is reported together with the cancel refusals
                    // below, as a 500 with a fixed text.
                    refusals.Add( new Response<string>( HttpStatusCode.InternalServerError , "Error exiting position, please review logs." ) );
                }
                finally
                {
                    // Whatever the symbol projected and never settled must not keep it blocked
                    // until restart.
                    ReleaseRemaining( owed );
                }

                // Reported after the placement, outside its try block. An answer with no
                // reason still says what came back.
                foreach ( var refusal in refusals )
                {
                    if ( !refusal.IsSuccess )
                    {
                        var why = string.IsNullOrWhiteSpace( refusal.ErrorMessage )
                            ? string.Format( "no reason given by E*TRADE (HTTP {0} {1})" , (int)refusal.Status , refusal.Status )
                            : refusal.ErrorMessage;
                        _onMessage?.Invoke( "Cancel Order Exception: " + why );
                    }
                }

                return;
            } );
                handedOver = true;
            }
            finally
            {
                if ( !handedOver )
                {
                    ReleaseRemaining( owed );
                }
            }
        }

        /// <summary>
        /// True when PlaceOrder could not confirm the order either way after its retry.
        /// </summary>
        private static bool IsUnconfirmed( Response<OrderWrapper> response )
        {
            // Matches exactly what PlaceOrder returns after its second failed attempt. Both the
            // GatewayTimeout status and the UNCONFIRMED data status are required.
            return null != response
                && HttpStatusCode.GatewayTimeout == response.Status
                && Unconfirmed == response.Data?.Status;
        }

        /// <summary>
        /// One attempt as the client recorded it: the status and any reason given.
        /// </summary>
        private static string Recorded( Base response )
        {
            // For example, a Conflict with the message "Bad price" reads "Conflict - Bad price",
            // and one with no message reads just "Conflict".
            return null == response
                ? "no answer recorded"
                : response.Status + ( string.IsNullOrWhiteSpace( response.ErrorMessage ) ? "" : " - " + response.ErrorMessage );
        }

        /// <summary>
        /// Places one order synchronously under the symbol's lock. Time orders, forced-local orders
        /// and exits that match a resting broker stop or limit are kept locally through
        /// addLocalOrder. Other orders wait for the symbol's gate, are previewed, may be resent as
        /// a limit, and are placed with the preview ids, with one retry after a second. On success
        /// the broker id goes on the order, its watch triggers are set and local orders are saved.
        /// The response's Data is the order itself.
        /// </summary>
        public Response<OrderWrapper> PlaceOrder( OrderWrapper orderWrapper , bool processResponse , bool forceLocal = false )
        {
            // Counted in flight until the placement ends.
            var owed = new List<string> { SymbolOf( orderWrapper ) };
            _inFlight.Started( owed[ 0 ] );
            try
            {
            // Makes sure _activeSymbols holds the entry that is locked on the next line.
            SubscribeMarketData( orderWrapper.Symbol );

            lock ( _activeSymbols[orderWrapper.Symbol] )
            {
                try
                {
                    MibeVioAccount account = getAccount( orderWrapper.AccountId );

                    // For example, an order with a GoodAtDateTime is held locally whatever its
                    // price type, and addLocalOrder makes it a time order if it is MARKET.
                    if ( forceLocal || ( orderWrapper.GoodAtDateTime.HasValue || stopOrLimitExists( account, orderWrapper ) ) )
                    {
                        ReleaseRemaining( owed );
                        return addLocalOrder( orderWrapper , !processResponse );
                    }
                    else
                    {
                        // Waits up to ten seconds for a gate that a pending market order, change
                        // or cancel on this symbol closed. On timeout the gate is forced open, a
                        // warning is logged and the order goes ahead.
                        var lockAcquired = _activeSymbols[orderWrapper.Symbol].manualResetEvent.WaitOne( ORDER_PROCESSING_WAIT_MS );
                        if ( !lockAcquired )
                        {
                            _activeSymbols[orderWrapper.Symbol].manualResetEvent.Set();
                            logit( LogType.Warn , getApiLogHeader( "Place Order Event Timeout for " + orderWrapper.Symbol ) );
                        }
                        // Only a market order closes the gate here. After a successful placement
                        // it stays closed until the portfolio worker sees the order CANCELLED,
                        // REJECTED or EXECUTED, or until another placement times out waiting.
                        if ( orderWrapper.PriceType == "MARKET" )
                        {
                            _activeSymbols[orderWrapper.Symbol].manualResetEvent.Reset();
                        }
                    }

                    var previewOrderRequest = makePreviewOrderRequest( orderWrapper );

                    var requestWrapper = new PreviewOrderRequestWrapper( previewOrderRequest );
                    // Null fields are left out of the JSON, so an unset stop or limit price is
                    // omitted rather than sent as null.
                    string content = JsonConvert.SerializeObject( requestWrapper , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );

                    logit( LogType.Info , getApiLogHeader( "Sending Preview Order Request" ) );
                    var previewOrderReponse = SendRequest<PreviewOrderResponseWrapper>( _session , HttpMethod.Post , "/v1/accounts/" + account.IdKey + "/orders/preview" , "application/json" , "application/json" , content );

                    // An exit E*TRADE refuses because it takes only limit orders for it is said
                    // again as a limit (or stop-limit) through the market.
                    var retried = resendLimitOnlyExit( orderWrapper , previewOrderReponse , true ,
                        request => SendRequest<PreviewOrderResponseWrapper>( _session , HttpMethod.Post , "/v1/accounts/" + account.IdKey + "/orders/preview" , "application/json" , "application/json" , PreviewJson( request ) ) ,
                        out var retriedOn );
                    // The retried request is kept only when its preview succeeded, because the
                    // preview ids belong to that request. A failed retry's answer still replaces
                    // the first refusal, so its reason is the one reported.
                    if ( null != retried )
                    {
                        previewOrderReponse = retried;
                        if ( retried.IsSuccess )
                        {
                            previewOrderRequest = retriedOn;
                        }
                    }

                    if ( !previewOrderReponse.IsSuccess )
                    {
                        // Any refusal reopens the gate, since no order went out.
                        _activeSymbols[orderWrapper.Symbol].manualResetEvent.Set();

                        var f = new Response<OrderWrapper>( previewOrderReponse.Status , previewOrderReponse.ErrorMessage );

                        // A Conflict means the broker refused the order with a reason. The order
                        // is given a local id and REJECTED status so callers can raise it. Other
                        // failures return no order.
                        if ( previewOrderReponse.Status == HttpStatusCode.Conflict )
                        {
                            orderWrapper.LocalOrderId = NextOrderId();
                            orderWrapper.OrderId = orderWrapper.LocalOrderId;
                            orderWrapper.PlacedTime = DateTime.Now.ToLocalTime();
                            orderWrapper.UpdatedTime = DateTime.Now.ToLocalTime();
                            orderWrapper.Status = "REJECTED";
                            orderWrapper.ErrorReason = previewOrderReponse.ErrorMessage;
                            f.Data = orderWrapper;
                        }

                        // Every refused non-entry order goes to exitRefused, with unconfirmed left
                        // false.
                        if ( !orderWrapper.IsEntryOrder() )
                        {
                            exitRefused( orderWrapper , previewOrderReponse.ErrorMessage );
                        }

                        return f;
                    }
                    else
                    {
                        // The place request repeats the previewed clientOrderId, order type and
                        // order, and adds the preview ids, so what is placed is exactly what was
                        // previewed.
                        var placeOrderRequestWrapper = new PlaceOrderRequestWrapper( new PlaceOrderRequest()
                        {
                            clientOrderId = previewOrderRequest.clientOrderId ,
                            orderType = previewOrderRequest.orderType ,
                            Order = previewOrderRequest.Order ,
                            PreviewIds = previewOrderReponse.Data.PreviewOrderResponse.PreviewIds
                        } );

                        content = JsonConvert.SerializeObject( placeOrderRequestWrapper , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );

                        logit( LogType.Info , getApiLogHeader( "Sending Order Request" , scrubObject( orderWrapper ) ) );
                        var placeOrderResponse = SendRequest<PlaceOrderResponseWrapper>( _session , HttpMethod.Post , "/v1/accounts/" + account.IdKey + "/orders/place" , "application/json" , "application/json" , content );

                        if ( !placeOrderResponse.IsSuccess )
                        {
                            // One retry only, with the same previewed request.
                            Thread.Sleep( 1000 );
                            // The first answer is kept so the note can quote both attempts.
                            var firstTime = placeOrderResponse;
                            placeOrderResponse = SendRequest<PlaceOrderResponseWrapper>( _session , HttpMethod.Post , "/v1/accounts/" + account.IdKey + "/orders/place" , "application/json" , "application/json" , content );
                            if ( !placeOrderResponse.IsSuccess )
                            {
                                _activeSymbols[orderWrapper.Symbol].manualResetEvent.Set();

                                // The order's state at the broker is unknown: the first attempt
                                // may have been accepted and the retry refused as a duplicate.
                                var note = "Order may not have reached E*TRADE: no confirmation after two attempts. CHECK THE ORDERS TAB AT E*TRADE BEFORE SENDING IT AGAIN - the first attempt may have been accepted and the retry refused as a duplicate. (" +
                                    orderWrapper.Symbol + " " + orderWrapper.OrderAction + ", as this client recorded the two attempts: " + Recorded( firstTime ) + "; then " + Recorded( placeOrderResponse ) + ")";
                                try
                                {
                                    log.Error( getApiLogHeader( note , scrubObject( orderWrapper ) ) );
                                }
                                catch ( Exception )
                                {
                                }

                                // UNCONFIRMED together with GatewayTimeout is the pair
                                // IsUnconfirmed checks for. The gate was reopened above, and the
                                // order is not added to the account.
                                orderWrapper.Status = Unconfirmed;
                                orderWrapper.ErrorReason = note;

                                if ( !orderWrapper.IsEntryOrder() )
                                {
                                    exitRefused( orderWrapper , placeOrderResponse.ErrorMessage , true );
                                }

                                return new Response<OrderWrapper>( HttpStatusCode.GatewayTimeout , note ) { Data = orderWrapper };
                            }
                        }

                        // getOrder picks the broker's order out of the place reply. Its id either
                        // converts the local order or becomes the order's id.
                        var eOrder = placeOrderResponse.Data.PlaceOrderResponse.getOrder();

                        //the Data Object could be from either a placed from a local order object or from an mibevio order object
                        if ( orderWrapper.IsLocalOrder() )
                        {
                            logit( LogType.Info , getApiLogHeader( "Converting Local Order" , scrubObject( orderWrapper ) ) );
                            account.ConvertOrder( orderWrapper, eOrder.orderId );
                        }
                        else
                        {
                            orderWrapper.OrderId = eOrder.orderId;
                            account.AddOrder( orderWrapper );
                        }

                        // An order with a GoodUntilDateTime is watched so it can be canceled when it expires.
                        if ( orderWrapper.GoodUntilDateTime.HasValue )
                        {
                            // Trigger 2 hands the order to executionWorker's expiry check. It wins
                            // over the one-cancels-another trigger 4 below, which is set only when
                            // no trigger is present.
                            orderWrapper.LocalOrderTriggerType = 2;
                        }

                        if ( !string.IsNullOrEmpty( orderWrapper.OcaGroup ) )
                        {
                            if ( !orderWrapper.LocalOrderTriggerType.HasValue )
                            {
                                orderWrapper.LocalOrderTriggerType = 4;//one cancel another
                            }
                        }

                        // Saved after the trigger fields are set, so they survive a restart.
                        saveLocalOrdersDetails();

                        return new Response<OrderWrapper>( placeOrderResponse.Status , placeOrderResponse.ErrorMessage ) { Data = orderWrapper };
                    }
                }
                catch ( Exception e )
                {
                    logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                    // An exception inside the lock returns a 500, and the gate stays in whatever
                    // state it had reached.
                    return new Response<OrderWrapper>( HttpStatusCode.InternalServerError , "Error placing order, please review logs." );
                }
                finally
                {

                }
            }
            }
            finally
            {
                // Whatever the symbol projected and never settled must not keep it blocked
                // until restart.
                ReleaseRemaining(owed);
            }
        }

        /// <summary>
        /// Changes an order under the symbol's lock. A local order is edited in memory: the
        /// quantity always, the good-at time for time orders, stop and limit for price orders, with
        /// ORDER_MODIFIED raised only for those trigger types. A broker order goes through change
        /// preview and change place. With replacing true, the reply's order joins the account as a
        /// new one; otherwise the other orders in its group are canceled. An unknown id throws and
        /// returns a 500.
        /// </summary>
        public Response<string> ModifyOrReplaceOrder( string orderId , OrderWrapper newOrder , bool replacing )
        {
            var owed = new List<string> { SymbolOf( newOrder ) };
            _inFlight.Started( owed[ 0 ] );
            try
            {
            SubscribeMarketData( newOrder.Symbol );

            lock ( _activeSymbols[newOrder.Symbol] )
            {
                try
                {
                    MibeVioAccount account = getAccount( newOrder.AccountId );

                    var existingOrderIndex = account.getOrderIndex( orderId );
                    if ( existingOrderIndex < 0 )
                    {
                        throw new Exception( "Order not found" );
                    }

                    if ( account.Orders[existingOrderIndex].IsLocalOrder() )
                    {
                        ReleaseRemaining( owed );
                        logit( LogType.Info , getApiLogHeader( "Modify Local Order " + orderId ) );
                        account.Orders[existingOrderIndex].OrderedQuantity = newOrder.OrderedQuantity;

                        if ( account.Orders[existingOrderIndex].LocalOrderTriggerType == 1 || account.Orders[existingOrderIndex].LocalOrderTriggerType == 2 )
                        {
                            if ( newOrder.GoodAtDateTime.HasValue )
                            {
                                account.Orders[existingOrderIndex].GoodAtDateTime = newOrder.GoodAtDateTime.Value;
                            }
                            account.Orders[existingOrderIndex].UpdatedTime = DateTime.Now.ToLocalTime();
                            _onOrderAction.Invoke( "ORDER_MODIFIED" , account.Orders[existingOrderIndex] );
                        }
                        else if( account.Orders[existingOrderIndex].LocalOrderTriggerType == 3 )
                        {
                            account.Orders[existingOrderIndex].UpdatedTime = DateTime.Now.ToLocalTime();
                            if ( newOrder.StopPrice.HasValue )
                            {
                                account.Orders[existingOrderIndex].StopPrice = newOrder.StopPrice;
                            }
                            if ( newOrder.LimitPrice.HasValue )
                            {
                                account.Orders[existingOrderIndex].LimitPrice = newOrder.LimitPrice;
                            }
                            _onOrderAction.Invoke( "ORDER_MODIFIED" , account.Orders[existingOrderIndex] );
                        }
                        saveLocalOrdersDetails();

                        return new Response<string>( HttpStatusCode.OK , "" );
                    }
                    else
                    {
                        var lockAcquired = _activeSymbols[newOrder.Symbol].manualResetEvent.WaitOne( ORDER_PROCESSING_WAIT_MS );
                        if ( !lockAcquired )
                        {
                            _activeSymbols[newOrder.Symbol].manualResetEvent.Set();
                            logit( LogType.Warn , getApiLogHeader( "Place Order Event Timeout for " + newOrder.Symbol ) );
                        }
                        // Unlike in PlaceOrder, the gate is closed for any change, not only for
                        // market orders.
                        _activeSymbols[newOrder.Symbol].manualResetEvent.Reset();

                        // Marked before the change is sent. When the portfolio worker later sees
                        // this order CANCELLED, Replacing stops it from marking the order
                        // cancelled or ending its group.
                        account.Orders[existingOrderIndex].Replacing = replacing;

                        // A market exit whose change is refused is reported as a refused exit.
                        var werePart = "MARKET" == newOrder.PriceType && !newOrder.IsEntryOrder();
                        // werePart holds only for a market exit. Only such a change reports a
                        // refusal through exitRefused.
                        var previewOrderRequest = makePreviewOrderRequest( newOrder );

                        var requestWrapper = new PreviewOrderRequestWrapper( previewOrderRequest );
                        string content = JsonConvert.SerializeObject( requestWrapper , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );

                        logit( LogType.Info , getApiLogHeader( "Sending Change Preview Request" ) );
                        var previewOrderReponse = SendRequest<PreviewOrderResponseWrapper>( _session , HttpMethod.Put , "/v1/accounts/" + account.IdKey + "/orders/" + orderId + "/change/preview" , "application/json" , "application/json" , content );

                        // Passing false means a refused stop is not resent here; only a market
                        // exit is.
                        var retried = resendLimitOnlyExit( newOrder , previewOrderReponse , false ,
                            request => SendRequest<PreviewOrderResponseWrapper>( _session , HttpMethod.Put , "/v1/accounts/" + account.IdKey + "/orders/" + orderId + "/change/preview" , "application/json" , "application/json" , PreviewJson( request ) ) ,
                            out var retriedOn );
                        if ( null != retried )
                        {
                            previewOrderReponse = retried;
                            if ( retried.IsSuccess )
                            {
                                previewOrderRequest = retriedOn;
                            }
                        }

                        if ( !previewOrderReponse.IsSuccess )
                        {
                            _activeSymbols[newOrder.Symbol].manualResetEvent.Set();
                            if ( werePart )
                            {
                                exitRefused( newOrder , previewOrderReponse.ErrorMessage );
                            }
                            return new Response<string>( previewOrderReponse.Status , previewOrderReponse.ErrorMessage );
                        }
                        else
                        {
                            var placeOrderRequestWrapper = new PlaceOrderRequestWrapper( new PlaceOrderRequest()
                            {
                                clientOrderId = previewOrderRequest.clientOrderId ,
                                orderType = previewOrderRequest.orderType ,
                                Order = previewOrderRequest.Order ,
                                PreviewIds = previewOrderReponse.Data.PreviewOrderResponse.PreviewIds
                            } );

                            content = JsonConvert.SerializeObject( placeOrderRequestWrapper , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );

                            logit( LogType.Info , getApiLogHeader( "Sending Change Place Request" ) );
                            var placeOrderResponse = SendRequest<PlaceOrderResponseWrapper>( _session , HttpMethod.Put , "/v1/accounts/" + account.IdKey + "/orders/" + orderId + "/change/place" , "application/json" , "application/json" , content );
                            if ( !placeOrderResponse.IsSuccess )
                            {
                                _activeSymbols[newOrder.Symbol].manualResetEvent.Set();
                                if ( werePart )
                                {
                                    exitRefused( newOrder , placeOrderResponse.ErrorMessage , true );
                                }
                            }

                            if ( placeOrderResponse.IsSuccess )
                            {
                                var order = placeOrderResponse.Data.PlaceOrderResponse.getOrder();

                                // The broker's new id goes on newOrder, which joins the account as
                                // a separate order. The old order stays until the worker reports
                                // its status.
                                if ( replacing )
                                {
                                    newOrder.OrderId = order.orderId;

                                    if ( !string.IsNullOrEmpty( newOrder.OcaGroup ) )
                                    {
                                        if ( !newOrder.LocalOrderTriggerType.HasValue )
                                        {
                                            newOrder.LocalOrderTriggerType = 4;//one cancel another
                                        }
                                    }

                                    account.AddOrder( newOrder );
                                }                                
                                else
                                {
                                    //Handle Local to E-Trade Order Conversions
                                    if ( newOrder.IsLocalOrder() )
                                    {
                                        logit( LogType.Info , getApiLogHeader( "Converting Local Order" , scrubObject( newOrder ) ) );
                                        account.ConvertOrder( newOrder , order.orderId );
                                    }

                                    // After the change, the other unfinished members of the group,
                                    // whether children or OCA siblings, are canceled. The changed
                                    // order itself is kept under either of its ids.
                                    foreach ( var id in getGroupOrders( account , newOrder.OrderId ) )
                                    {
                                        if ( id != orderId && id != newOrder.OrderId )
                                        {
                                            cancelOrder( account , id , newOrder.Symbol );
                                        }
                                    }
                                }
                                saveLocalOrdersDetails();
                            }
                            return new Response<string>( placeOrderResponse.Status , placeOrderResponse.ErrorMessage );
                        }
                    }
                }
                catch ( Exception e )
                {
                    logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                    return new Response<string>( HttpStatusCode.InternalServerError , "Error canceling order, please review logs." );
                }
                finally
                {

                }
            }
            }
            finally
            {
                // Whatever the symbol projected and never settled must not keep it blocked
                // until restart.
                ReleaseRemaining(owed);
            }
        }
        
        /// <summary>
        /// Returns at once and runs the cancels on a background task. Under the symbol's lock, the
        /// order and its group are canceled one by one, skipping any already in flight. The group
        /// is its children or, for an OCA member, the unfinished siblings with the same action.
        /// Local orders are saved afterwards, and each failure is reported through _onMessage.
        /// </summary>
        public void CancelOrder( string accountId , string orderId , string symbol )
        {
            // A request for an order whose cancel is already in flight yields to it.
            if ( CancelInFlight( orderId ) )
            {
                _onMessage?.Invoke( "Cancel already in progress for " + symbol + " order " + orderId );
                logit( LogType.Info , getApiLogHeader( "Cancel ignored, one already in flight: " + orderId ) );
                return;
            }

            SubscribeMarketData( symbol );

            Task.Run( () =>
            {
                var cancelOrderReponses = new List<Response<string>>();
                try
                {
                    lock ( _activeSymbols[symbol] )
                    {
                        MibeVioAccount account = getAccount( accountId );

                        var otherOrders = getGroupOrders( account , orderId );

                        foreach ( var id in otherOrders )
                        {
                            if ( CancelInFlight( id ) )
                            {
                                continue;
                            }

                            cancelOrderReponses.Add( cancelOrder( account , id , symbol ) );
                        }
                    }
                }
                catch ( Exception e )
                {
                    logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                    cancelOrderReponses.Add( new Response<string>( HttpStatusCode.InternalServerError , "Error placing order, please review logs." ) );
                }
                // Saved even after an exception, so cancels that did go through are kept.
                saveLocalOrdersDetails();

                foreach ( var response in cancelOrderReponses )
                {
                    if ( !response.IsSuccess )
                    {
                        // Never empty: an answer with no body still says what came back.
                        var why = string.IsNullOrWhiteSpace( response.ErrorMessage )
                            ? string.Format( "no reason given by E*TRADE (HTTP {0} {1})" , (int)response.Status , response.Status )
                            : response.ErrorMessage;
                        _onMessage?.Invoke("Cancel Order Exception: " + why);
                    }
                }
            } );
        }

        /// <summary>
        /// cancelOrder marks an id here for the whole request and clears it in its finally, so an
        /// id is listed only while some thread is sending its cancel.
        /// </summary>
        private bool CancelInFlight( string orderId )
        {
            lock ( _cancelOrderRequestsLock )
            {
                return _cancelOrderRequests.Contains( orderId );
            }
        }

        private void MarkCancelInFlight( string orderId )
        {
            lock ( _cancelOrderRequestsLock )
            {
                _cancelOrderRequests.Add( orderId );
            }
        }

        private void ClearCancelInFlight( string orderId )
        {
            lock ( _cancelOrderRequestsLock )
            {
                _cancelOrderRequests.Remove( orderId );
            }
        }

        /// <summary>
        /// Opens the symbol's gate, so a failed cancel does not leave the symbol suspended.
        /// Set on an already-set event is a no-op.
        /// </summary>
        private void ReleaseSymbolGate( string symbol )
        {
            try
            {
                // A null or unsubscribed symbol is ignored, and any error here is swallowed.
                if ( null != symbol && _activeSymbols.TryGetValue( symbol , out var gate ) )
                {
                    gate.manualResetEvent.Set();
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Cancels one order synchronously. A local order is only marked CANCELLED. A broker order
        /// gets a cancel request with its numeric id after the symbol's gate is closed. An unknown
        /// id throws and returns a 500. The id is listed as in flight for the whole call, local
        /// orders included.
        /// </summary>
        private Response<string> cancelOrder( MibeVioAccount account , string orderId , string symbol )
        {
            try
            {
                // Held for the whole cancel.
                MarkCancelInFlight( orderId );

                var canceledOrderIndex = account.getOrderIndex( orderId );
                if ( canceledOrderIndex < 0 )
                {
                    throw new Exception( "Order not found" );
                }

                if ( account.Orders[canceledOrderIndex].IsLocalOrder() )
                {
                    cancelLocalOrder( account , canceledOrderIndex );
                    return new Response<string>( HttpStatusCode.OK , "" );
                }

                // Only the part before any dot is sent, so "12345.1" becomes 12345. A non-numeric
                // id makes Convert.ToInt64 throw and comes back as a 500.
                var cancelOrderRequestWrapper = new CancelOrderRequestWrapper( new CancelOrderRequest( Convert.ToInt64( ParseOrderId( orderId ) ) ) );
                string content = JsonConvert.SerializeObject( cancelOrderRequestWrapper );

                logit( LogType.Info , getApiLogHeader( "Sending Cancel Order " + orderId + " Request") );
                // The gate is closed before the request, so a quote-triggered order for the symbol
                // waits for the cancel to settle. A symbol never subscribed, such as one held from
                // an earlier session, gets its entry first.
                SubscribeMarketData( symbol );
                _activeSymbols[symbol].manualResetEvent.Reset();
                var response = SendRequest<CancelOrderResponseWrapper>( _session , HttpMethod.Put , "/v1/accounts/" + account.IdKey + "/orders/cancel" , "application/json" , "application/json" , content );
                var result = new Response<string>( response.Status , response.ErrorMessage );

                // A refused request must not leave the symbol suspended. A success keeps the
                // gate closed until the next update confirms the cancel.
                if ( !result.IsSuccess && HttpStatusCode.InternalServerError != result.Status )
                {
                    ReleaseSymbolGate( symbol );
                }

                return result;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                return new Response<string>( HttpStatusCode.InternalServerError, "Error placing order, please review logs." );
            }
            finally
            {
                ClearCancelInFlight( orderId );
            }
        }

        /// <summary>
        /// Changes only the in-memory status and raises CANCELLED. Nothing is sent to the broker,
        /// even when cancelGroupOrders calls this for a broker order. The status check ignores
        /// case, so "cancelled" also counts as done.
        /// </summary>
        private void cancelLocalOrder( MibeVioAccount account, int orderIndex )
        {
            try
            {
                // A cancel that lands late must never report a canceled order again.
                if ( string.Equals( account.Orders[orderIndex].Status , "CANCELLED" , StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                account.Orders[orderIndex].Status = "CANCELLED";
                _onOrderAction.Invoke( "CANCELLED" , account.Orders[orderIndex] );
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
        }

        private DateTime TimeZoneNow
        {
            // Converts the current UTC time into the broker zone from _timeZoneInfo, so date
            // ranges do not depend on the machine's own zone.
            get { return TimeZoneInfo.ConvertTimeFromUtc( DateTime.UtcNow , _timeZoneInfo ); }
        }

        /// <summary>
        /// Sends one signed request synchronously and folds every outcome into a Response without
        /// throwing. A 2xx body that contains an &lt;Error&gt; element is still treated as a
        /// Conflict. Any non-2xx answer becomes a Conflict, except an expired or rejected token:
        /// that keeps its real status, stops the workers and calls _onTokenExpired. An exception
        /// becomes a 500 with its message. A refusal whose body has no &lt;Error&gt; element
        /// carries no ErrorMessage, so callers such as CancelOrder print the status instead.
        /// </summary>
        private Response<T> SendRequest<T>( MibeVioOAuthSession session , HttpMethod method , string endpoint , string acceptType = null , string contentType = null , string content = null )
        {
            Response<T> response = new Response<T>();
            string responseString = string.Empty;

            try
            {
                var httpRequestMessage = new HttpRequestMessage( method , endpoint );

                lock (_sessionLocker)
                {
                    session.SetAuthorizationHeaderContent( httpRequestMessage );
                }

                if ( !string.IsNullOrEmpty( acceptType ) )
                {
                    httpRequestMessage.Headers.Add( "Accept" , acceptType );
                }

                // A body is attached only when a content type is given. GET calls pass none and go
                // out without one.
                if ( contentType != null )
                {
                    httpRequestMessage.Content = new StringContent( content , Encoding.UTF8 , contentType );
                }

                var eResponseMessage = _httpClient.SendAsync( httpRequestMessage ).GetAwaiter().GetResult();

                if ( eResponseMessage.IsSuccessStatusCode )
                {
                    responseString = eResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                    // A string type returns the raw body without parsing it.
                    if ( typeof( T ) == typeof( string ) )
                    {
                        response.Data = (T)(object)responseString;
                    }
                    else if ( responseString.Contains( "<Error>" ) )
                    {
                        try
                        {
                            var o = XmlDeserialize<Error>( responseString );
                            response.ErrorMessage = o.message;
                        }
                        catch ( Exception )
                        {
                            response.ErrorMessage = responseString;
                        }
                        // This Conflict marks a refusal that came inside a successful HTTP answer.
                        response.Status = HttpStatusCode.Conflict;
                    }
                    else
                    {
                        response.Data = JsonConvert.DeserializeObject<T>( responseString );
                        response.Status = HttpStatusCode.OK;
                    }
                }
                else
                {
                    string message = eResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The check is a plain substring search, so any error body containing either
                    // word stops all workers, not only this request.
                    if ( message.Contains( "token_expired" ) || message.Contains( "token_rejected" ) )
                    {
                        response.Status = eResponseMessage.StatusCode;
                        _running = false;
                        _onTokenExpired.Invoke( "token_expired" );
                    }
                    else
                    {
                        response.Status = HttpStatusCode.Conflict;
                        if( message.Contains( "<Error>" ) )
                        {
                            try
                            {
                                var o = XmlDeserialize<Error>( message );
                                response.ErrorMessage = o.message;
                            }
                            catch ( Exception )
                            {
                                response.ErrorMessage = message;
                            }
                        }
                    }
                    // The warning logs the request body, not the reply; the reply's text is part
                    // of the message.
                    logit( LogType.Warn , getApiLogHeader( "API Error Response:" + message , new LogData { endpoint = endpoint , content = content } ) );
                }
            }
            catch ( Exception e )
            {
                // responseString is empty here unless the body had been read before the exception.
                logit( LogType.Error , getApiLogHeader( "API Error Response:" + e.Message , new LogData { endpoint = endpoint , content = responseString } ) );
                response.ErrorMessage = e.Message;
                response.Status = HttpStatusCode.InternalServerError;
            }

            return response;
        }

        private string ParseOrderId( string value )
        {
            // "12345.1" becomes "12345", and an id without a dot comes back unchanged. A null
            // value throws.
            int index = value.IndexOf( '.' );
            if ( index > -1 )
            {
                return value.Substring( 0 , index );
            }
            return value;
        }

        /// <summary>
        /// True when E*TRADE turned a market or stop exit away because it takes only limit
        /// orders for it.
        /// </summary>
        internal static bool IsLimitOnlyExitRefusal( OrderWrapper order , HttpStatusCode status , string error )
        {
            // All conditions must hold: a Conflict status, a MARKET or STOP order, a SELL or
            // BUY_TO_COVER action, and the refusal text found in the error, ignoring case. A
            // market SELL refused with "only limit orders are accepted for this security" matches;
            // a BUY entry with the same text does not.
            return null != order
                && HttpStatusCode.Conflict == status
                && ( "MARKET" == order.PriceType || "STOP" == order.PriceType )
                && ( "SELL" == order.OrderAction || "BUY_TO_COVER" == order.OrderAction )
                && null != error
                && error.IndexOf( LimitOnlyRefusalText , StringComparison.OrdinalIgnoreCase ) >= 0;
        }

        internal const string LimitOnlyRefusalText = "Only limit orders are accepted";

        /// <summary>How far past the price the retried limit may print - below for a sell, above for a buy.</summary>
        internal const decimal LimitOnlyExitThroughPercent = 5m;

        /// <summary>
        /// The retried limit's price: LimitOnlyExitThroughPercent through the given price, a
        /// sell rounded down and a buy rounded up, to four places below a dollar and two above.
        /// Null when there is no price to go through.
        /// </summary>
        internal static decimal? LimitThroughLast( decimal last , bool sell )
        {
            // Zero or a negative price returns null, and so does a result that rounds to zero,
            // such as a sell at 0.00001.
            if ( last <= 0m )
            {
                return null;
            }

            // A sell at 20.00 gives 20 × 95 / 100 = 19.00. A buy at 12.345 gives 12.96225, which
            // rounds up to 12.97.
            var through = last * ( sell
                ? 100m - LimitOnlyExitThroughPercent
                : 100m + LimitOnlyExitThroughPercent ) / 100m;

            // The places follow the moved price, not the input. A sell at 1.03 becomes 0.9785 and
            // keeps four places, and a sell at 0.8513 gives 0.808735, floored to 0.8087.
            var places = through < 1m ? 10000m : 100m;
            var floored = sell
                ? Math.Floor( through * places ) / places
                : Math.Ceiling( through * places ) / places;

            return floored > 0m ? floored : (decimal?)null;
        }

        private static string PriceText( decimal price )
        {
            // Below a dollar four places, otherwise two, always with a dot: 0.5 prints "0.5000"
            // and 12.3 prints "12.30".
            return price.ToString( price < 1m ? "0.0000" : "0.00" , CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// Last trade for a symbol, straight from the market data service. Null when the quote
        /// cannot be read or shows no trade.
        /// </summary>
        private decimal? lastTradeFor( string symbol )
        {
            try
            {
                // Asks for one symbol's intraday quote and takes the last trade from the entry
                // whose symbol matches, ignoring case.
                var quote = SendRequest<QuoteResponseWrapper>( _session , HttpMethod.Get , "/v1/market/quote/" + symbol + "/?detailFlag=INTRADAY" , "application/json" );
                var last = quote.IsSuccess
                    ? quote.Data?.QuoteResponse?.QuoteData?.FirstOrDefault( q => string.Equals( q?.Product?.symbol , symbol , StringComparison.OrdinalIgnoreCase ) )?.Intraday?.lastTrade
                    : null;
                // A lifted comparison: a missing price compares false, so null, zero and negative
                // prices all return null.
                return last > 0m ? last : null;
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                return null;
            }
        }

        /// <summary>
        /// One retry of a refused exit, the order said again as a limit through the market -
        /// a stop becomes a stop-limit past its stop, a market a limit past the last trade.
        /// Null when the refusal was not about the order's kind, or the retry does not apply.
        /// </summary>
        private Response<PreviewOrderResponseWrapper> resendLimitOnlyExit( OrderWrapper order , Response<PreviewOrderResponseWrapper> refused , bool stops , Func<PreviewOrderRequest , Response<PreviewOrderResponseWrapper>> preview , out PreviewOrderRequest sent )
        {
            // Changes the order to its limit form before previewing it through the given delegate,
            // so each caller keeps its own endpoint. On success the order keeps its new type and
            // limit, and sent holds the previewed request to place. On failure the type and limit
            // are put back. The stop branch prices off the stop; the market branch prices off a
            // fresh last trade.
            sent = null;
            if ( !IsLimitOnlyExitRefusal( order , refused.Status , refused.ErrorMessage ) )
            {
                return null;
            }

            var sell = "SELL" == order.OrderAction;
            var priceType = order.PriceType;
            var limitPrice = order.LimitPrice;

            string recorded;
            if ( "STOP" == priceType )
            {
                if ( !stops )
                {
                    return null;
                }
                // For example, a refused sell stop at 40.00 is sent again as a stop-limit with
                // stop 40.00 and limit 38.00.
                var through = order.StopPrice.HasValue ? LimitThroughLast( order.StopPrice.Value , sell ) : null;
                if ( !through.HasValue )
                {
                    logit( LogType.Warn , getApiLogHeader( "Limit-only refusal of a stop for " + order.Symbol + " not sent again, stop " + ( order.StopPrice.HasValue ? PriceText( order.StopPrice.Value ) : "unknown" ) ) );
                    return null;
                }
                order.PriceType = "STOP_LIMIT";
                order.LimitPrice = through;
                recorded = string.Format( "E*TRADE refused a stop {0} of {1:0.####} {2} at {3} (it takes only limit orders for it)." , order.OrderAction , order.OrderedQuantity , order.Symbol , PriceText( order.StopPrice.Value ) )
                         + string.Format( " Sent again as a stop-limit, stop {0} and limit {1}, {2:0}% past the stop." , PriceText( order.StopPrice.Value ) , PriceText( through.Value ) , LimitOnlyExitThroughPercent );
            }
            else
            {
                var last = lastTradeFor( order.Symbol );
                var through = last.HasValue ? LimitThroughLast( last.Value , sell ) : null;
                if ( !through.HasValue )
                {
                    logit( LogType.Warn , getApiLogHeader( "Limit-only refusal for " + order.Symbol + " not sent again, last trade " + ( last.HasValue ? PriceText( last.Value ) : "unknown" ) ) );
                    return null;
                }
                order.PriceType = "LIMIT";
                order.LimitPrice = through;
                recorded = string.Format( "E*TRADE refused a market {0} of {1:0.####} {2} (it takes only limit orders for it)." , order.OrderAction , order.OrderedQuantity , order.Symbol )
                         + string.Format( " Sent again as a limit at {0}, {1:0}% through the last trade of {2}." , PriceText( through.Value ) , LimitOnlyExitThroughPercent , PriceText( last.Value ) );
            }

            // The message goes out before the retry, so it is sent whether or not the retry is
            // accepted.
            _onMessage?.Invoke( recorded );

            // makePreviewOrderRequest draws a new client order id, so the retry never reuses the
            // refused request's id.
            sent = makePreviewOrderRequest( order );
            var answered = preview( sent );
            if ( !answered.IsSuccess )
            {
                order.PriceType = priceType;
                order.LimitPrice = limitPrice;
            }
            return answered;
        }

        private static string PreviewJson( PreviewOrderRequest request )
        {
            // Serialised like the first preview, leaving out nulls, so the retried preview has the
            // same shape.
            return JsonConvert.SerializeObject( new PreviewOrderRequestWrapper( request ) , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );
        }

        private void exitRefused( OrderWrapper order , string reason , bool unconfirmed = false )
        {
            try
            {
                // A throwing callback is logged and swallowed, so an exception in the caller's
                // handler cannot end a placement.
                _onExitRefused?.Invoke( order , reason , unconfirmed );
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
        }

        private PreviewOrderRequest makePreviewOrderRequest( OrderWrapper orderWrapper )
        {
            // Builds a single-leg equity order that is not all-or-none. It uses the extended
            // session when OutsideRth is set, and the regular one otherwise. Every call takes a
            // new id from NextOrderId. Convert.ToInt32 rounds a fractional quantity to the nearest
            // whole number, with halves going to even: 2.5 becomes 2 and 3.5 becomes 4.
            return new PreviewOrderRequest()
            {
                orderType = "EQ" ,
                clientOrderId = NextOrderId() ,
                Order = new List<OrderDetail> {
                new OrderDetail {
                    allOrNone = false ,
                    orderTerm = orderWrapper.OrderTerm ,
                    marketSession = orderWrapper.OutsideRth ? "EXTENDED" : "REGULAR" ,
                    priceType = orderWrapper.PriceType ,
                    limitPrice = orderWrapper.LimitPrice ,
                    stopPrice = orderWrapper.StopPrice ,
                    offsetType = orderWrapper.OffsetType ,
                    offsetValue = orderWrapper.OffsetValue ,
                    Instrument = new List<eInstrument> {
                    new eInstrument {
                        orderAction = orderWrapper.OrderAction,
                        quantityType = "QUANTITY",
                        quantity = Convert.ToInt32(orderWrapper.OrderedQuantity),
                        Product = new Product {
                            symbol = orderWrapper.Symbol,
                            securityType = "EQ",
                        },
                    }}}}
            };
        }

        private OrderWrapper makeOrderWrapper( string accountId , eOrder order )
        {
            // Only the first detail and its first instrument are read, so a multi-leg order is
            // represented by its first leg.
            var orderDetail = order.OrderDetail.First();
            var orderInstrument = orderDetail.Instrument.First();

            // Every timestamp is divided by 1000 before FromTimeT. UpdatedTime is the time of the
            // last event, or the placed time when the order has no Events.
            var orderWrapper = new OrderWrapper()
            {
                AccountId = accountId ,
                OrderId = order.orderId ,
                OrderType = order.orderType ,
                Symbol = orderInstrument.Product.symbol ,
                OrderAction = orderInstrument.orderAction ,
                OrderedQuantity = orderInstrument.orderedQuantity ,
                FilledQuantity = orderInstrument.filledQuantity ,
                AverageExecutionPrice = orderInstrument.averageExecutionPrice ,
                EstimatedCommission = orderInstrument.estimatedCommission ,
                Status = orderDetail.status ,
                PriceType = orderDetail.priceType ,
                StopPrice = orderDetail.stopPrice ,
                LimitPrice = orderDetail.limitPrice ,
                TrailPrice = orderDetail.trailPrice ,
                OffsetType = orderDetail.offsetType ,
                OffsetValue = orderDetail.offsetValue ,
                PlacedTime = ServerFormats.FromTimeT( orderDetail.placedTime.GetValueOrDefault() / 1000 ).Value ,
                UpdatedTime = order.Events == null ?
                                    ServerFormats.FromTimeT( orderDetail.placedTime.GetValueOrDefault() / 1000 ).Value :
                                    ServerFormats.FromTimeT( order.Events.Event.Last().dateTime.Value / 1000 ).Value , //Interval order do not contain events!
                ExecutedTime = orderDetail.executedTime == null ? (DateTime?) null : ServerFormats.FromTimeT( orderDetail.executedTime.Value / 1000 ).Value ,
                OrderTerm = orderDetail.orderTerm
            };

            // A missing price type is recorded as MARKET.
            if (string.IsNullOrEmpty(orderWrapper.PriceType))
            {
                orderWrapper.PriceType = "MARKET";
            }

            return orderWrapper;
        }

        private void updateOrderWrapper( OrderWrapper existingOrder , eOrder order )
        {
            // Copies fills, status, prices, offsets, times and term from the broker's first
            // detail. The id, symbol, action, quantity, price type and local trigger fields are
            // left as they were, so local bookkeeping survives the refresh.
            var orderDetail = order.OrderDetail.First();
            var orderInstrument = orderDetail.Instrument.First();

            existingOrder.FilledQuantity = orderInstrument.filledQuantity;
            existingOrder.AverageExecutionPrice = orderInstrument.averageExecutionPrice;
            existingOrder.EstimatedCommission = orderInstrument.estimatedCommission;
            existingOrder.Status = orderDetail.status;
            existingOrder.StopPrice = orderDetail.stopPrice;
            existingOrder.LimitPrice = orderDetail.limitPrice;
            existingOrder.OffsetType = orderDetail.offsetType;
            existingOrder.OffsetValue = orderDetail.offsetValue;
            existingOrder.PlacedTime = ServerFormats.FromTimeT( orderDetail.placedTime.GetValueOrDefault() / 1000 ).Value;
            existingOrder.UpdatedTime = order.Events == null ? //Interval order do not contain events!
                ServerFormats.FromTimeT( orderDetail.placedTime.GetValueOrDefault() / 1000 ).Value : 
                ServerFormats.FromTimeT( order.Events.Event.Last().dateTime.Value / 1000 ).Value;
            existingOrder.ExecutedTime = orderDetail.executedTime == null ? (DateTime?)null : ServerFormats.FromTimeT( orderDetail.executedTime.Value / 1000 ).Value;
            existingOrder.OrderTerm = orderDetail.orderTerm;
        }

        private MibeVioAccount getAccount( string accountId )
        {
            // Null when no loaded account has this id. Callers that go on to use the account then
            // throw, and their own catch handles it.
            return _mibeVioAccounts.FirstOrDefault( a => a.Id == accountId );
        }

        /// <summary>
        /// Follows the marker until the end of the list, up to MAX_ORDER_PAGES more pages.
        /// </summary>
        private List<eOrder> ordersWithLaterPages( string request , OrdersResponse first )
        {
            // For example, a first page with a marker followed by three pages, only the last
            // without a marker, gives four pages in one list. A failed or empty page stops the
            // walk and keeps what was gathered. A null first page starts from an empty list. The
            // marker is appended with "&", so the query must already hold a "?".
            var pages = new List<eOrder>( first.Order ?? new List<eOrder>() );
            var marker = first.marker;
            for ( int iterations = 0 ; !string.IsNullOrEmpty( marker ) && iterations < MAX_ORDER_PAGES ; iterations++ )
            {
                var next = SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , request + "&marker=" + marker , "application/json" );
                if ( !next.IsSuccess )
                {
                    break;
                }
                if ( null == next.Data?.OrdersResponse?.Order )
                {
                    break;
                }
                pages.AddRange( next.Data.OrdersResponse.Order );
                marker = next.Data.OrdersResponse.marker;
            }
            return pages;
        }

        /// <summary>
        /// Removes, in place, orders from before the filter's date: executed ones by execution
        /// date, all others by placed date. An executed order without an execution time is kept.
        /// With logem set, orders at least two days older are logged once each as phantoms. An
        /// exception is logged and leaves the list untouched, since removal happens only at the
        /// end.
        /// </summary>
        private void tossOrders( List<eOrder> orders, DateTime filter , bool logem = false)
        {
            try
            {
                var ordersToToss = new List<string>();

                foreach ( var order in orders )
                {
                    var placedTime = ServerFormats.FromTimeT( order.OrderDetail[0].placedTime.GetValueOrDefault() / 1000 ).Value;
                    var executedTime = order.OrderDetail[0].executedTime == null ? (DateTime?)null : ServerFormats.FromTimeT( order.OrderDetail[0].executedTime.Value / 1000 ).Value;

                    if ( order.OrderDetail[0].status.Contains( "EXECUTED" ) )
                    {
                        if ( executedTime.HasValue )
                        {
                            if ( executedTime.Value.Date < filter.Date )
                            {
                                ordersToToss.Add( order.orderId );

                                if ( logem )
                                {
                                    if ( executedTime.Value.Date < filter.Date.AddDays( -1 ) )
                                    {
                                        if ( !_phantomOrders.Contains( order.orderId ) )
                                        {
                                            _phantomOrders.Add( order.orderId );
                                            logit( LogType.Warn , getApiLogHeader( "Phantom Order" , scrubObject( order ) ) );
                                        }
                                    }
                                }
                            }
                        }
                     }
                    else if ( placedTime.Date < filter.Date )
                    {
                        ordersToToss.Add( order.orderId );

                        if ( logem )
                        {
                            if ( placedTime.Date < filter.Date.AddDays( -1 ) )
                            {
                                if ( !_phantomOrders.Contains( order.orderId ) )
                                {
                                    _phantomOrders.Add( order.orderId );
                                    logit( LogType.Warn , getApiLogHeader( "Phantom Order" , scrubObject( order ) ) );
                                }
                            }
                        }
                    }
                }

                orders.RemoveAll( o => ordersToToss.Contains(o.orderId) );
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
        }

        /// <summary>
        /// Fetches the orders the portfolio worker compares, using up to two parallel requests.
        /// When account.getOrders(false, "OPEN", ...) returns orders, the first request asks for
        /// open orders from the latest of their placed times up to yesterday. Any of those orders
        /// missing from that reply is fetched by id, so its new status is seen. The other request
        /// asks for the past day through today. Errors are logged, and whatever was gathered is
        /// returned.
        /// </summary>
        private List<eOrder> getOrders2( MibeVioAccount account )
        {
            var ordersTimeFrameEnd = TimeZoneNow.Date;
            var ordersTimeFrameStart = ordersTimeFrameEnd.AddDays( -1 );
            var pastOpenOrderMaxTime = DateTime.MinValue;
            List<eOrder> refreshOrders = new List<eOrder>();
            List<Task<Response<OrdersResponseWrapper>>> reponses = new List<Task<Response<OrdersResponseWrapper>>>();

            try
            {
                var pastOpenOrders = account.getOrders( false , "OPEN" , TimeZoneNow );
                if ( pastOpenOrders != null && pastOpenOrders.Count > 0 )
                {
                    pastOpenOrderMaxTime = pastOpenOrders.Select( o => o.PlacedTime ).Max();

                    reponses.Add(  Task.Run(() => { return SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , string.Format( @"/v1/accounts/{0}/orders?status=OPEN&fromDate={1:MMddyyyy}&toDate={2:MMddyyyy}" , account.IdKey , pastOpenOrderMaxTime , ordersTimeFrameEnd.AddDays( -1 ) ) , "application/json" ); } ) );
                }

                var ordersRequest = string.Format( @"/v1/accounts/{0}/orders?count=100&fromDate={1:MMddyyyy}&toDate={2:MMddyyyy}" , account.IdKey , ordersTimeFrameStart , ordersTimeFrameEnd );
                reponses.Add( Task.Run( () => { return SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , ordersRequest , "application/json" ); } ) );

                var tasks = reponses.ToArray();
                Task.WaitAll( tasks );
                for ( int i = 0 ; i < reponses.Count ; i++ )
                {
                    if ( reponses[i].Result.IsSuccess && reponses[i].Result.Data != null )
                    {
                        var taskOrders = reponses[i].Result.Data.OrdersResponse.Order;
                        // The dated request is always added last, so the index tells the two
                        // replies apart.
                        if ( i == reponses.Count - 1 )
                        {
                            taskOrders = ordersWithLaterPages( ordersRequest , reponses[i].Result.Data.OrdersResponse );
                            // After following its pages, the dated reply keeps only orders placed
                            // on today's date that are not among the earlier open orders, which
                            // the other branch covers.
                            taskOrders = taskOrders.Where( o => ServerFormats.FromTimeT( o.OrderDetail[0].placedTime.GetValueOrDefault() / 1000 ).Value.Date == ordersTimeFrameEnd && !pastOpenOrders.Any( po => po.OrderId == o.orderId ) ).ToList();
                            refreshOrders.AddRange( taskOrders );
                        }
                        else
                        {
                            var pastOpenNotContainingOrders = pastOpenOrders.Where( o => !taskOrders.Any( oc => oc.orderId == o.OrderId ) );
                            if ( pastOpenNotContainingOrders != null && pastOpenNotContainingOrders.Count() > 0 )
                            {
                                List<Task<Response<OrdersResponseWrapper>>> reponses2 = new List<Task<Response<OrdersResponseWrapper>>>();

                                foreach ( var order in pastOpenNotContainingOrders )
                                {
                                    reponses2.Add( Task.Run( () => { return SendRequest<OrdersResponseWrapper>( _session , HttpMethod.Get , @"/v1/accounts/" + account.IdKey + "/orders/" + order.OrderId , "application/json" ); } ) );
                                }

                                tasks = reponses2.ToArray();
                                Task.WaitAll( tasks );
                                foreach ( var response2 in reponses2 )
                                {
                                    if ( response2.Result.IsSuccess && response2.Result.Data != null )
                                    {
                                        refreshOrders.AddRange( response2.Result.Data.OrdersResponse.Order );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }

            return refreshOrders;
        }

        /// <summary>
        /// An executed order whose average price arrived after the fill was first reported.
        /// </summary>
        private static bool isLateFillPrice( OrderWrapper order , OrderDetail detail )
        {
            // True when both sides already say EXECUTED, the recorded average price is zero or
            // missing, and the broker now reports one above zero. For example, a fill recorded at
            // 0 that the broker later reports at 15.20 matches once; after the update the stored
            // price is no longer zero.
            return "EXECUTED" == detail.status
                && order.Status == detail.status
                && order.AverageExecutionPrice.GetValueOrDefault() <= 0m
                && detail.Instrument?.FirstOrDefault()?.averageExecutionPrice > 0m;
        }

        /// <summary>
        /// Once a second, under _ordersLocker, compares each account's fetched orders with the
        /// recorded ones. A changed status is logged and copied in, and opens the symbol's gate on
        /// CANCELLED, REJECTED or EXECUTED. A cancel that is not part of a replace also ends the
        /// order's group. New orders are added unless they executed over an hour ago. Each change
        /// is raised through _onOrderAction. An executed entry activates its children; an executed
        /// exit ends its group and books realised profit. Fills, late prices and pending retries
        /// then refresh balance and positions.
        /// </summary>
        private void portfolioWorker( Object state )
        {
            // Carries a refresh that failed, or that UpdateAccount2 flagged, into the next pass.
            // It is read only when that pass fetches at least one order, so a pending refresh
            // waits until one arrives.
            var portoflioRefreshInterval = false;

            while ( _running )
            {
                lock ( _ordersLocker )
                {
                    try
                    {
                        foreach ( var account in _mibeVioAccounts )
                        {
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            var orders = getOrders2( account );
                            sw.Stop();

                            if ( orders != null && orders.Count >= 1 )
                            {
                                var refreshPortfolioFromOrder = portoflioRefreshInterval;

                                // Once an account's RefreshAfter time has passed, it forces one
                                // refresh and is cleared.
                                if ( account.RefreshAfter.HasValue )
                                {
                                    if ( DateTime.Now >= account.RefreshAfter.Value )
                                    {
                                        account.RefreshAfter = null;
                                        refreshPortfolioFromOrder = true;
                                    }
                                }

                                foreach ( var order in orders )
                                {
                                    var orderStatus = string.Empty;
                                    var orderIndex = -1;
                                    if ( account.Orders != null )
                                    {
                                        orderIndex = account.getOrderIndex( order.orderId );
                                    }

                                    if ( orderIndex > -1 )
                                    {
                                        // Only the first detail whose status differs is handled
                                        // before the loop breaks. While the statuses match, each
                                        // detail is checked for a late fill price.
                                        foreach ( var detail in order.OrderDetail )
                                        {
                                            if ( account.Orders[orderIndex].Status != detail.status )
                                            {
                                                if ( _activeSymbols.ContainsKey( account.Orders[orderIndex].Symbol ) )
                                                {
                                                    if ( detail.status == "CANCELLED" || detail.status == "REJECTED" || detail.status == "EXECUTED" )
                                                    {
                                                        _activeSymbols[account.Orders[orderIndex].Symbol].manualResetEvent.Set();
                                                    }
                                                }

                                                logit( LogType.Info , getApiLogHeader( "Order " + order.orderId + " status from " + account.Orders[orderIndex].Status + " to " + detail.status ) );

                                                orderStatus = detail.status;

                                                if ( orderStatus == "CANCELLED" )
                                                {
                                                    // In a replace, the group is left alone and the
                                                    // trigger is kept. The status is still copied by
                                                    // updateOrderWrapper below.
                                                    if ( !account.Orders[orderIndex].Replacing.GetValueOrDefault() )
                                                    {
                                                        if ( account.Orders[orderIndex].LocalOrderTriggerType == 2 )
                                                        {
                                                            account.Orders[orderIndex].LocalOrderTriggerType = null;
                                                        }

                                                        account.Orders[orderIndex].Status = orderStatus;

                                                        cancelGroupOrders( account , order.orderId );
                                                    }
                                                }

                                                updateOrderWrapper( account.Orders[orderIndex] , order );
                                                break;
                                            }

                                            if ( isLateFillPrice( account.Orders[orderIndex] , detail ) )
                                            {
                                                logit( LogType.Info , getApiLogHeader( "Order " + order.orderId + " price arrived after the fill" ) );
                                                updateOrderWrapper( account.Orders[orderIndex] , order );
                                                _onOrderAction.Invoke( "PRICE" , account.Orders[orderIndex] );

                                                if ( !account.Orders[orderIndex].IsEntryOrder() )
                                                {
                                                    account.updatePositionRealizedProfitLoss( account.Orders[orderIndex] );
                                                }

                                                refreshPortfolioFromOrder = true;
                                                break;
                                            }
                                        }
                                    }
                                    else // orderIndex == -1
                                    {
                                        logit( LogType.Info , getApiLogHeader( "New Order " + order.orderId + " Received" ) );

                                        var e_order = makeOrderWrapper( account.Id , order );
                                        // An order first seen here that executed more than 60
                                        // minutes before TimeZoneNow is flagged and is neither
                                        // added nor raised.
                                        if ( e_order.ExecutedTime.HasValue && e_order.ExecutedTime < TimeZoneNow.AddMinutes( -60 ) && !_phantomOrders.Contains( order.orderId ) )
                                        {
                                            _phantomOrders.Add( order.orderId );
                                            logit( LogType.Warn , getApiLogHeader( "Phantom Order " + order.orderId + " Received" , scrubObject( order ) ) );
                                            continue;
                                        }

                                        orderIndex = account.AddOrder( e_order );
                                        orderStatus = account.Orders[orderIndex].Status;
                                    }

                                    // orderStatus is set only for a status change or a newly added
                                    // order, so a late price or an unchanged order raises nothing
                                    // here.
                                    if ( !string.IsNullOrEmpty( orderStatus ) )
                                    {
                                        if ( orderIndex > -1 )
                                        {
                                            _onOrderAction.Invoke( orderStatus , account.Orders[orderIndex] );
                                        }
                                        else
                                        {
                                            _onOrderAction.Invoke( orderStatus , makeOrderWrapper( account.Id , order ) );
                                        }

                                        if ( orderStatus == "EXECUTED" )
                                        {
                                            if ( account.Orders[orderIndex].IsEntryOrder() )
                                            {
                                                logit( LogType.Warn , getApiLogHeader( "Activating Child Orders for " + order.orderId ) );
                                                activateChildOrders( account , account.Orders[orderIndex] );
                                            }
                                            else
                                            {
                                                logit( LogType.Info , getApiLogHeader( "Canceling Group Order for " + order.orderId ) );

                                                cancelGroupOrders( account , order.orderId );

                                                account.updatePositionRealizedProfitLoss( account.Orders[orderIndex] );
                                            }
                                            refreshPortfolioFromOrder = true;
                                        }
                                    }
                                }

                                if ( refreshPortfolioFromOrder )
                                {
                                    logit( LogType.Info , getApiLogHeader( "Refreshing Accounts" ) );
                                    portoflioRefreshInterval = false;

                                    var balance = SendRequest<AccountBalanceResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.IdKey + "/balance?instType=" + account.InstitutionType + "&realTimeNAV=true" , "application/json" );
                                    if ( balance.IsSuccess )
                                    {
                                        var portfolio = SendRequest<PortfolioResponseWrapper>( _session , HttpMethod.Get , "/v1/accounts/" + account.IdKey + "/portfolio?totalsRequired=true&lotsRequired=true" , "application/json" );
                                        if ( portfolio.Status != HttpStatusCode.InternalServerError )
                                        {
                                            // UpdateAccount2 always runs first. While it returns
                                            // true and the account has counted fewer than five
                                            // issues, the positions are logged and the refresh is
                                            // retried on a later pass instead of being raised.
                                            // From the fifth issue on, the update is raised
                                            // whatever UpdateAccount2 returns.
                                            if ( account.UpdateAccount2( balance.Data.BalanceResponse , portfolio?.Data?.PortfolioResponse ) && account.PortfolioRefreshIssues < 5 )
                                            {
                                                logit( LogType.Warn , getApiLogHeader( "Portfolio Dump - Positions" , scrubObject( portfolio ) ) );
                                                account.PortfolioRefreshIssues++;
                                                portoflioRefreshInterval = true;
                                            }
                                            else
                                            {
                                                _onAccountUpdate.Invoke( account );
                                            }
                                        }
                                        else
                                        {
                                            logit( LogType.Info , getApiLogHeader( "Rescheduling Refresh-Portfolio" ) );
                                            portoflioRefreshInterval = true;
                                        }
                                    }
                                    else
                                    {
                                        logit( LogType.Info , getApiLogHeader( "Rescheduling Refresh-Balance" ) );
                                        portoflioRefreshInterval = true;
                                    }
                                }
                            }
                        }
                    }
                    catch ( Exception e )
                    {
                        logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                    }
                }

                // The sleep is outside the lock, so executionWorker can take the lock between
                // passes.
                Thread.Sleep( 1000 );
            }
        }

        /// <summary>
        /// Every 1.5 seconds, asks for intraday quotes of all subscribed symbols in groups of
        /// MAX_INTRADAY_SYMBOLS. Each quote is raised through _onQuote, and it is queued for
        /// executionWorker when its symbol has an open price-triggered local order. A reply without
        /// data throws, which ends that pass; the exception is counted and logged while under the
        /// limit.
        /// </summary>
        private void quoteWorker( Object state )
        {
            while ( _running )
            {
                try
                {
                    Thread.Sleep( 1500 );
                    if ( _activeSymbols.Count() == 0 )
                    {
                        continue;
                    }

                    // The keys are read again for each group, so a symbol added or removed
                    // mid-pass can shift which symbols a later group covers.
                    for ( int symbolGroup = 0 ; symbolGroup < _activeSymbols.Count() ; symbolGroup += MAX_INTRADAY_SYMBOLS )
                    {
                        var commaseparatedSymbols = string.Join( "," , _activeSymbols.Keys.Skip( symbolGroup ).Take( MAX_INTRADAY_SYMBOLS ) );
                        var quote = SendRequest<QuoteResponseWrapper>( _session , HttpMethod.Get , "/v1/market/quote/" + commaseparatedSymbols + "/?detailFlag=INTRADAY" , "application/json" );
                        foreach ( var quoted in quote.Data.QuoteResponse.QuoteData )
                        {
                            Quote q = new Quote( quoted.Product.symbol , quoted.Intraday.lastTrade , quoted.Intraday.bid , quoted.Intraday.ask );

                            _onQuote?.Invoke( q );

                            if ( anyWorkingOrders( quoted.Product.symbol ) )
                            {
                                _bcqQuotes.Add( quoted );
                            }
                        }
                    }
                }
                catch ( Exception e )
                {
                    _errorCounter++;
                    if ( _errorCounter < MAX_ERRORS_TO_LOG )
                    {
                        log.Error( getApiLogHeader( "Exception" ) , e );
                        try
                        {
                            log.Info( getApiLogHeader( "Exception" , new LogData { content = string.Join( "," , _activeSymbols.Keys ) } ) );
                        }
                        catch ( Exception )
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any account holds an OPEN price-triggered (type 3) order for the symbol; only
        /// such symbols' quotes are queued. An error is logged and returns false.
        /// </summary>
        private bool anyWorkingOrders( string symbol )
        {
            try
            {
                foreach ( var account in _mibeVioAccounts )
                {
                    if ( account.Orders.Any( o => o.LocalOrderTriggerType == 3 && o.Status == "OPEN" && o.Symbol == symbol ) )
                    {
                        return true;
                    }
                }
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
            return false;
        }

        /// <summary>
        /// Keeps an order locally. It gets a new local id, replacing any id it had, plus the
        /// account key and current times. Its status becomes OPEN unless one was set. MARKET
        /// becomes a time order (1); STOP, LIMIT and TRAILING_STOP_CNST become price orders (3);
        /// other types keep their trigger. The order is added, saved, optionally raised as NEW and
        /// returned. An unknown account throws and gives a 500.
        /// </summary>
        private Response<OrderWrapper> addLocalOrder( OrderWrapper orderWrapper , bool raiseOrderAction )
        {
            try
            {
                orderWrapper.OrderId = NextOrderId();
                var account = getAccount( orderWrapper.AccountId );

                orderWrapper.AccountKey = account.IdKey;
                orderWrapper.PlacedTime = DateTime.Now.ToLocalTime();
                orderWrapper.UpdatedTime = DateTime.Now.ToLocalTime();

                if ( string.IsNullOrEmpty( orderWrapper.Status ) )
                {
                    orderWrapper.Status = "OPEN";
                }

                switch ( orderWrapper.PriceType )
                {
                    case "MARKET": orderWrapper.LocalOrderTriggerType = 1; break;//Market Trigger
                    case "STOP":
                    case "LIMIT":
                    case "TRAILING_STOP_CNST": orderWrapper.LocalOrderTriggerType = 3; break;//Price Trigger
                }

                account.AddOrder( orderWrapper );

                saveLocalOrdersDetails();

                if ( raiseOrderAction )
                {
                    _onOrderAction.Invoke( "NEW" , orderWrapper );
                }

                logit( LogType.Info , getApiLogHeader( "Added Local Order" , scrubObject( orderWrapper ) ) );

                logit( LogType.Info , getApiLogHeader( "Local Order Has Subscription for: " + orderWrapper.Symbol ) );

                return new Response<OrderWrapper>( HttpStatusCode.OK , string.Empty ) { Data = orderWrapper };
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                return new Response<OrderWrapper>( HttpStatusCode.InternalServerError , "Error placing order, please review logs." );
            }
        }

        /// <summary>
        /// For example, a SELL LIMIT exit of 100 shares, on a symbol where a broker SELL STOP of
        /// 100 is still OPEN, is held locally. With 50 shares, or as a MARKET order, it is sent.
        /// </summary>
        private bool stopOrLimitExists( MibeVioAccount account , OrderWrapper orderWrapper )
        {
            // A non-market exit that matches a resting stop or limit at the broker is held
            // locally rather than sent alongside it.
            return account.Orders.Any( o => orderWrapper.PriceType != "MARKET" && !orderWrapper.IsEntryOrder() && !o.IsLocalOrder() && o.Status != "CANCELLED" && o.Status != "EXECUTED" && o.Status != "EXPIRED" && o.OrderId != orderWrapper.OrderId && o.Symbol == orderWrapper.Symbol && o.OrderAction == orderWrapper.OrderAction && o.OrderedQuantity == orderWrapper.OrderedQuantity && (o.PriceType == "LIMIT" || o.PriceType == "STOP" || o.PriceType == "STOP_LIMIT" || o.PriceType == "TRAILING_STOP_CNST") );
        }

        /// <summary>
        /// Marks every other unfinished member of the order's group CANCELLED in memory and raises
        /// it, skipping ids no longer in the account. No cancel request goes to the broker for any
        /// member. Local orders are saved even after an error.
        /// </summary>
        private void cancelGroupOrders( MibeVioAccount account , string orderId )
        {
            try
            {
                var groupOrders = getGroupOrders( account , orderId );
                groupOrders.Remove( orderId );

                foreach ( var id in groupOrders )
                {
                    var groupOrderIndex = account.getOrderIndex( id ); //Save as mibeVio order not found on refresh, was blowing up here
                    if ( groupOrderIndex < 0 )
                    {
                        continue;
                    }
                    if ( account.Orders[groupOrderIndex].Status != "CANCELLED" )
                    {
                        cancelLocalOrder( account , groupOrderIndex );
                    }
                }
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
            saveLocalOrdersDetails();
        }

        private void SayTheOtherExitsAreHeld( Response<OrderWrapper> response )
        {
            // Adds to the unconfirmed note that the other exits stay armed locally and could fill
            // alongside this one.
            _onMessage?.Invoke( response.ErrorMessage + " Any other stop or target still waiting for this position stays armed in TI Pro, and TI Pro sends it to E*TRADE AT MARKET if its price is reached (a time stop, when its time comes). Check E*TRADE's own orders: if this exit is working there, cancel the others in TI Pro, or both may fill. TI Pro then shows this exit as canceled too, but nothing is sent to E*TRADE for it: if it is working there it stays working - manage it in E*TRADE." );
        }

        /// <summary>
        /// Runs when an entry executes. Of its children, the first trailing stop, stop and limit
        /// are taken in that order. The first child placed at the broker, or left unconfirmed, sets
        /// stopOrderAllowed, and each later child is then only opened locally, as status OPEN
        /// raised, for the price trigger. For example, with a stop and a limit and no trailing
        /// stop, the stop is placed and the limit just opened; if the stop is refused, the limit is
        /// placed instead. A time stop is always opened locally.
        /// </summary>
        private void activateChildOrders( MibeVioAccount account , OrderWrapper orderWrapper )
        {
            try
            {
                // When TestBuildGuard refuses live orders for this environment, the method returns
                // before placing, opening or saving anything.
                if ( TestBuildGuard.RefusesLiveOrders( RealMoney ) )
                {
                    return;
                }

                var childOrders = account.Orders.Where( o => o.ParentOrderId == orderWrapper.OrderId ).ToList();
                if ( 0 == childOrders.Count )
                {
                    return;
                }

                bool stopOrderAllowed = false;

                var trailingStopOrder = childOrders.FirstOrDefault( o => o.PriceType == "TRAILING_STOP_CNST" );
                if ( trailingStopOrder != null )
                {
                    trailingStopOrder.Status = "NEW";
                    var placeOrder = PlaceOrder( trailingStopOrder , false );
                    if ( placeOrder.IsSuccess )
                    {
                        stopOrderAllowed = true;
                    }
                    else if ( IsUnconfirmed( placeOrder ) )
                    {
                        // Not proven refused: treated as placed, with its outcome stated.
                        stopOrderAllowed = true;
                        SayTheOtherExitsAreHeld( placeOrder );
                    }
                }

                var stopOrder = childOrders.FirstOrDefault( o => o.PriceType == "STOP" );
                if ( stopOrder != null )
                {
                    var index = account.getOrderIndex( stopOrder.OrderId );

                    if ( stopOrderAllowed )
                    {
                        account.Orders[index].Status = "OPEN";
                        _onOrderAction.Invoke( "OPEN" , account.Orders[index] );
                    }
                    else
                    {
                        stopOrder.Status = "NEW";
                        var placeOrder = PlaceOrder( stopOrder , false );
                        if ( placeOrder.IsSuccess )
                        {
                            stopOrderAllowed = true;
                        }
                        else if ( IsUnconfirmed( placeOrder ) )
                        {
                            stopOrderAllowed = true;
                            SayTheOtherExitsAreHeld( placeOrder );
                        }
                    }
                }

                var limitOrder = childOrders.FirstOrDefault( o => o.PriceType == "LIMIT" );
                if ( limitOrder != null )
                {
                    var index = account.getOrderIndex( limitOrder.OrderId );

                    if ( stopOrderAllowed )
                    {
                        account.Orders[index].Status = "OPEN";
                        _onOrderAction.Invoke( "OPEN" , account.Orders[index] );
                    }
                    else
                    {
                        limitOrder.Status = "NEW";
                        var placeOrder = PlaceOrder( limitOrder , false );
                        if ( placeOrder.IsSuccess )
                        {
                            stopOrderAllowed = true;
                        }
                        else if ( IsUnconfirmed( placeOrder ) )
                        {
                            stopOrderAllowed = true;
                            SayTheOtherExitsAreHeld( placeOrder );
                        }
                    }
                }

                //A time stop is a market order of its own: it is opened, not placed.
                var timeStop = childOrders.FirstOrDefault( o => o.PriceType == "MARKET" && o.IsTimeStop() );
                if ( timeStop != null )
                {
                    var index = account.getOrderIndex( timeStop.OrderId );
                    account.Orders[index].Status = "OPEN";
                    _onOrderAction.Invoke( "OPEN" , account.Orders[index] );
                }
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
            saveLocalOrdersDetails();
        }

        /// <summary>
        /// The given id always comes first. For an order outside any OCA group, the rest are its
        /// unfinished children. For an OCA member, they are the unfinished orders of the same group
        /// and action. An unknown id yields a list holding only itself.
        /// </summary>
        private List<string> getGroupOrders( MibeVioAccount account , string orderId )
        {
            List<string> groupOrders = new List<string>();

            groupOrders.Add( orderId );

            var order = account.getOrder( orderId );

            if ( order != null )
            {
                if ( string.IsNullOrEmpty( order.OcaGroup ) )
                {
                    groupOrders.AddRange( account.Orders.Where( o => o.Status != "CANCELLED" && o.Status != "EXECUTED" && o.ParentOrderId == orderId ).Select( o => o.OrderId ).ToList() );
                }
                else
                {
                    groupOrders.AddRange( account.Orders.Where( o => o.OrderId != orderId && o.Status != "CANCELLED" && o.Status != "EXECUTED" && o.OcaGroup == order.OcaGroup && o.OrderAction == order.OrderAction ).Select( o => o.OrderId ).ToList() );
                }
            }

            return groupOrders;
        }

        private List<string> getExitOrders( MibeVioAccount account , string symbol , string action )
        {
            // Every unfinished order with this symbol and action, whether local or at the broker
            // and whatever its price type.
            List<string> groupOrders = new List<string>();

            groupOrders.AddRange( account.Orders.Where( o => o.Status != "CANCELLED" && o.Status != "EXECUTED" && o.Symbol == symbol && o.OrderAction == action ).Select( o => o.OrderId ).ToList() );

            return groupOrders;
        }

        /// <summary>
        /// Returns the MibeVio order associated with an order's Group
        /// </summary>
        /// <param name="account"></param>
        /// <param name="orderId"></param>
        private OrderWrapper getMibeVioGroupOrder( MibeVioAccount account , string orderId )
        {
            // Finds the first OPEN broker stop, limit or stop-limit that matches the order's
            // symbol, action and quantity, or null. executionWorker changes that resting order
            // into the triggered one instead of placing a second order.
            OrderWrapper egroupOrder = null;
            var order = account.getOrder( orderId );

            egroupOrder = account.Orders.FirstOrDefault( o => o.Status == "OPEN" && !o.IsLocalOrder() && ( o.PriceType == "STOP" || o.PriceType == "LIMIT" || o.PriceType == "STOP_LIMIT") && o.Symbol == order.Symbol && o.OrderAction == order.OrderAction && o.OrderedQuantity == order.OrderedQuantity );

            return egroupOrder;
        }

        /// <summary>
        /// Sends local orders that have come due: expired good-until orders are canceled,
        /// good-at orders and triggered stop / limit orders go out at market.
        /// </summary>
        /// <param name="state"></param>
        private void executionWorker( Object state )
        {
            // Each pass waits up to two seconds for one queued quote, then walks a copy of every
            // account's orders under _ordersLocker. Expired good-until orders are canceled. Due
            // good-at orders, and price orders the quote triggers, become market orders. A pass
            // that times out still handles time orders, with a null quote. A triggered order
            // changes a matching resting broker order when getMibeVioGroupOrder finds one;
            // otherwise it is placed.
            while ( _running )
            {
                try
                {
                    _bcqQuotes.TryTake( out QuoteData quote , 2000 );

                    // A test build never sends a local order that has come due.
                    if ( TestBuildGuard.RefusesLiveOrders( RealMoney ) )
                    {
                        continue;
                    }

                    lock ( _ordersLocker )
                    {
                        foreach ( var account in _mibeVioAccounts )
                        {
                            // A copy, since the cancels and placements below can change the
                            // account's list.
                            foreach ( var order in account.Orders.ToList() )
                            {
                                bool triggerOrder = false;

                                if ( order.Status == "OPEN" && order.LocalOrderTriggerType == 2 ) //Time Good Until
                                {
                                    // A null GoodUntilDateTime compares false, so such an order
                                    // never expires here.
                                    if ( DateTime.Now.ToLocalTime() > order.GoodUntilDateTime )
                                    {
                                        logit( LogType.Info , getApiLogHeader( "Execution Worker: Cancel Expired Order " + order.OrderId ) );

                                        cancelOrder( account , order.OrderId , order.Symbol );
                                        continue;
                                    }
                                }

                                if ( order.Status == "OPEN" && order.LocalOrderTriggerType == 1 ) //Time Good At
                                {
                                    if ( DateTime.Now.ToLocalTime() > order.GoodAtDateTime )
                                    {
                                        triggerOrder = true;
                                        // Cleared before placing, so PlaceOrder does not keep the
                                        // order local again because of its GoodAtDateTime. The
                                        // WORKING status stops the next pass from firing it a
                                        // second time.
                                        order.GoodAtDateTime = null;
                                        order.Status = "WORKING";
                                        order.LocalOrderTriggerType = null;
                                    }
                                }

                                if ( quote != null && order.Status == "OPEN" && order.LocalOrderTriggerType == 3 && order.Symbol == quote.Product.symbol ) //Price Triggered - Stop / Limit
                                {
                                    triggerOrder = isOrderTriggered( order , quote );
                                }

                                if ( triggerOrder )
                                {
                                    logit( LogType.Info , getApiLogHeader( string.Format( "Execution Worker: Trigger Order {0} @ {1}" , order.OrderId , quote?.Intraday.lastTrade ) , scrubObject( order ) ) ); //Trigger Log

                                    var groupOrder = getMibeVioGroupOrder( account , order.OrderId );

                                    // As a MARKET order with no prices, the order also cannot be
                                    // held locally by stopOrLimitExists.
                                    order.PriceType = "MARKET";
                                    order.StopPrice = null;
                                    order.LimitPrice = null;

                                    if ( groupOrder != null )
                                    {
                                        ModifyOrReplaceOrder( groupOrder.OrderId , order , false );
                                    }
                                    else
                                    {
                                        PlaceOrder( order , false );
                                    }
                                }
                            }
                        }
                    }
                }
                catch ( Exception e )
                {
                    logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
                }
            }
        }

        /// <summary>
        /// Whether the last trade has reached a local stop or limit order's price.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="quote"></param>
        /// <returns></returns>
        private bool isOrderTriggered( OrderWrapper order , QuoteData quote )
        {
            // On the buy side a limit fires at or below its price and a stop at or above it; the
            // sell side is the reverse. For example, a SELL STOP at 50.00 fires on a last trade of
            // 49.90 or 50.00, and a BUY LIMIT at 20.00 does not fire on 20.01. A missing price
            // compares false, and other price types or actions never fire.
            var triggerOrder = false;
            switch ( order.OrderAction )
            {
                case "BUY":
                case "BUY_TO_COVER":
                    switch ( order.PriceType )
                    {
                        case "LIMIT":
                            if ( quote.Intraday.lastTrade <= order.LimitPrice )
                            {
                                triggerOrder = true;
                            }
                            break;
                        case "STOP":
                            if ( quote.Intraday.lastTrade >= order.StopPrice )
                            {
                                triggerOrder = true;
                            }
                            break;
                    }
                    break;
                case "SELL":
                case "SELL_SHORT":
                    switch ( order.PriceType )
                    {
                        case "LIMIT":
                            if ( quote.Intraday.lastTrade >= order.LimitPrice )
                            {
                                triggerOrder = true;
                            }
                            break;
                        case "STOP":
                            if ( quote.Intraday.lastTrade <= order.StopPrice )
                            {
                                triggerOrder = true;
                            }
                            break;
                    }
                    break;
            }

            return triggerOrder;
        }

        /// <summary>
        /// Dumps the current pending market orders to settings for next app load
        /// </summary>
        private void saveLocalOrdersDetails()
        {
            // Saves every order, in any account, that carries a trigger type and is not CANCELLED
            // or EXECUTED, leaving out null fields. Expired or rejected orders are kept while they
            // still carry a trigger.
            try
            {
                List<OrderWrapper> localOrders = new List<OrderWrapper>();
                foreach ( var account in _mibeVioAccounts )
                {
                    foreach ( var order in account.Orders )
                    {
                        if ( order.LocalOrderTriggerType.HasValue && order.Status != "CANCELLED" && order.Status != "EXECUTED" )
                        {
                            localOrders.Add( order );
                        }
                    }
                }

                // The whole set is rewritten each time. An order not in memory is dropped from
                // disk. The write is held under NextOrderId's lock, so the two saves of the
                // settings file cannot collide and fail an order being placed.
                lock ( _orderIdLocker )
                {
                    Properties.Settings.Default.localOrders = JsonConvert.SerializeObject( localOrders , new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } );
                    Properties.Settings.Default.Save();
                }
            }
            catch ( Exception e )
            {
                logit( LogType.Error , getApiLogHeader( "Exception" ) , e );
            }
        }

        public void SaveLinkedAccountsSettings( List<string> linkedAccounts )
        {
            // Stored as one comma-joined string, for example "A,B".
            Properties.Settings.Default.linkedAccounts = String.Join( "," , linkedAccounts );
            Properties.Settings.Default.Save();
        }

        public List<string> GetLinkedAccountsSettings()
        {
            // Splits on commas and drops empty parts, so an empty setting gives an empty list and
            // "A,,B" gives A and B.
            return Properties.Settings.Default.linkedAccounts.Split( ",".ToCharArray() , StringSplitOptions.RemoveEmptyEntries ).ToList();
        }

        public MibeVioApi OnSetttings( Action onSettings )
        {
            _onSettings = onSettings;
            return this;
        }

        /// <summary>
        /// Deserializes a XmlSerialized object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns>xml object</returns>
        private static T XmlDeserialize<T>( string xml )
        {
            var serializer = new XmlSerializer( typeof( T ) );
            // DTD processing is prohibited and no resolver is set, so an error body that carries a
            // DTD fails to parse instead of being expanded. SendRequest then keeps the raw body as
            // the message.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit , XmlResolver = null };
            using ( TextReader textReader = new StringReader( xml ) )
            using ( var reader = XmlReader.Create( textReader , settings ) )
            {
                return (T)serializer.Deserialize( reader );
            }
        }

        /// <summary>
        /// Matched as substrings, ignoring case, so "accessTokenSecret" and "verifierCode" are both
        /// caught.
        /// </summary>
        private readonly static string[] NeverLog = new[] { "token", "secret", "password", "passwd", "authorization", "apikey", "api_key", "verifier" };

        /// <summary>
        /// Converts the object to JSON without null fields and redacts it. It returns null when
        /// conversion fails, so the log line then carries no data rather than the raw object.
        /// </summary>
        private object scrubObject( object o )
        {
            try
            {
                var token = JToken.FromObject( o , JsonSerializer.Create( new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore } ) );
                Redact( token );
                return token;
            }
            catch ( Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the value of every property whose name suggests a credential.
        /// </summary>
        private static void Redact( JToken token )
        {
            // When a property's name matches, its whole value is replaced, nested objects
            // included. Other properties and every array element are searched recursively. The
            // properties are copied to a list before any value is replaced.
            if ( token is JObject obj )
            {
                foreach ( var property in obj.Properties().ToList() )
                {
                    if ( NeverLog.Any( n => property.Name.IndexOf( n , StringComparison.OrdinalIgnoreCase ) >= 0 ) )
                    {
                        property.Value = "[redacted]";
                    }
                    else
                    {
                        Redact( property.Value );
                    }
                }
            }
            else if ( token is JArray arr )
            {
                foreach ( var item in arr )
                {
                    Redact( item );
                }
            }
        }

        /// <summary>
        /// Our logging helper with a couple extra parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private LogHeader getApiLogHeader( string message , object data = null )
        {
            return getLogHeader( message , data , "Api" );
        }

        /// <summary>
        /// Our base logging helper - sets most things that are constant to the logging header
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        private LogHeader getLogHeader( string message , object data , string location )
        {
            // Every header carries the user, version, session id, broker tag and a location: "Api"
            // for this class's own entries and "Interface" from getIntegfaceLogHeader.
            return new LogHeader { userName = _userName, version = _version,
                                   broker = "MibeVio" , sessionId = _sessionId , location = location , message = message , 
                                   data = data
                                 };
        }

        /// <summary>
        /// Id for broker's interface for this object
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public LogHeader getIntegfaceLogHeader( string message , object data = null)
        {
            return getLogHeader( message , data, "Interface" );
        }

        /// <summary>
        /// Sequence for logging header
        /// </summary>
        /// <returns></returns>
        public string NextSessionId()
        {
            // Public and persisted, so each call, not only the constructor's, uses up a number and
            // writes the settings file.
            Properties.Settings.Default.sessionId = Properties.Settings.Default.sessionId + 1;
            Properties.Settings.Default.Save();
            return Properties.Settings.Default.sessionId.ToString();
        }

        /// <summary>
        /// Writes to the log, up to a fixed number of entries per level.
        /// </summary>
        private void logit( LogType logType , object message , Exception exception = null )
        {
            // Counts the call before checking the quota, so a suppressed message also uses quota.
            // Debug has no case and is never written. Exceptions raised while logging are
            // swallowed.
            try
            {
                _loggingQuotas[logType].Count++;

                if ( _loggingQuotas[logType].Count > _loggingQuotas[logType].Max )
                {
                    return;
                }

                switch ( logType )
                {
                    case LogType.Info:
                        log.Info( message );
                        break;
                    case LogType.Warn:
                        log.Warn( message );
                        break;
                    case LogType.Error:
                        log.Error( message , exception );
                        break;
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Max is fixed at construction, and Count only ever rises.
        /// </summary>
        class LoggingQuota
        {
            public LoggingQuota( int max )
            {
                Max = max;
            }

            public int Max { get; }

            public int Count { get; set; }
        }

        /// <summary>
        /// The keys of _loggingQuotas. All four values have an entry there, so logit's dictionary
        /// lookup always finds one.
        /// </summary>
        enum LogType
        {
            Debug,
            Info,
            Warn,
            Error
        }
    }
}
