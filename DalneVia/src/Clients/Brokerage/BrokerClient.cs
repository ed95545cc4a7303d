/*
 * Links the app to one broker through a brokers web service. A blocking HTTP handshake picks the
 * environment and target instance; after that, a websocket streams account and order events to the
 * caller's callbacks, and async HTTP calls manage linked accounts and orders. Connect must run
 * first, because it sets the environment segment of every later path and the instance that
 * ConnectStreaming and both request helpers send along. All requests share one HttpClient and the
 * same optional headers: bearer token, target instance and target group. When the socket drops,
 * the disconnect handler retries ConnectStreaming every five seconds until it succeeds, Disconnect
 * sets the stop flag, or the attempt limit is passed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalneVia.Models;
using CyleNia.Logging;
using CyleNia.ServerConnection;

namespace DalneVia.Clients.Brokerage
{
    public class BrokerClient
    {
        /// <summary>
        /// Shared by both request helpers, so null properties of a request body are left out of the
        /// JSON instead of being sent as null.
        /// </summary>
        private readonly static JsonSerializerSettings _jsonSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
        /// <summary>
        /// Root segment of every endpoint, which is built as this path, then broker, then
        /// environment, then the action.
        /// </summary>
        private readonly string APPLICATION_PATH = $"BrokersWebService/v1";
        private readonly string _broker;
        private readonly string _userName;
        private readonly string _version;
        private readonly string _serviceDomain;
        private readonly bool _plainTransport;

        private const string CONTENT_TYPE_JSON = "application/json";
        private const string CONTENT_TYPE_FORM = "application/x-www-form-urlencoded";

        private string _accessToken;
        /// <summary>
        /// Limit on failed reconnect tries after a socket drop; OnWebSocketDisconnect treats -1 as
        /// no limit. With 30 and a 5 s pause after each failure, the loop gives up after the 31st
        /// failure, having waited 30 × 5 = 150 s plus the connect attempts themselves.
        /// </summary>
        private int _reconnectMaxAttempts = 30;

        private ClientWebSocketWrapper _ws;
        private System.Net.Http.HttpClient _httpClient;

        private Action<OrderMessage> _onOrderMessage;
        private Action<AccountMessage> _onAccountMessage;
        private Func<string> _onGetTokens;

        /// <summary>
        /// Set by Connect from the active-session lookup and from the connect reply. It is sent as
        /// the TI-Target-Instance header and query value so that later calls reach the same
        /// instance.
        /// </summary>
        private string _targetInstance;
        private string _targetGroup;

        private int _successfulReconnects = 0;// count the number of times the streaming socket
        // successfully reconnected - will be zero the first time
        private int _brokerUserSessionId;
        /// <summary>
        /// Reset by Connect and set by Disconnect; while true, a socket drop is not reconnected and
        /// a running retry loop stops.
        /// </summary>
        private bool _disconnecting;
        /// <summary>
        /// Set from outside through Connecting; while true, a socket drop skips reconnection
        /// entirely.
        /// </summary>
        private bool _connecting;
        public bool Connecting { get { return _connecting; } set { _connecting = value; } }
        /// <summary>
        /// Starts signaled, and SettingsClosed signals it again; nothing in this class waits on it
        /// or resets it.
        /// </summary>
        public ManualResetEvent _manualResetEventSettings = new ManualResetEvent(true);

        private string _accountSignupUrl;
        public string AccountSignupUrl { get { return _accountSignupUrl; } }

        private string _environment;

        public void SettingsClosed()
        {
            _manualResetEventSettings.Set();
        }

        /// <summary>
        /// Stores settings and callbacks without calling them; onGetTokens is used only by Connect,
        /// for brokers other than the two that open an authorization page.
        /// </summary>
        public BrokerClient(string broker, string serviceDomain, string targetGroup, string userName, string version,
            Action<AccountMessage> onAccountMessage, Action<OrderMessage> onOrderMessage, Func<string> onGetTokens,
            string accessToken)
        {
            _broker = broker;
            _accessToken = accessToken;
            _userName = userName;
            _version = version;
            // A domain named with http:// is a service without TLS (such as a stand-in on this
            // machine), reached over http and ws; a bare domain is reached over https and wss.
            _plainTransport = serviceDomain.StartsWith("http://");
            _serviceDomain = serviceDomain.Replace("http://", "");
            _targetGroup = targetGroup;

            // Relative endpoints resolve against this base address, and the two-minute timeout
            // covers every call, including the blocking ones in Connect and Disconnect.
            _httpClient = new System.Net.Http.HttpClient
			{
                BaseAddress = new Uri($"{(_plainTransport ? "http" : "https")}://{_serviceDomain}"),
                Timeout = TimeSpan.FromSeconds(120)
            };

            _onAccountMessage = onAccountMessage;
            _onOrderMessage = onOrderMessage;
            _onGetTokens = onGetTokens;
        }

        /// <summary>
        /// Returns true once the service reports a session that needs no further broker sign-in. It
        /// may post connect twice: first plainly, then, if the reply requires broker
        /// authentication, again with waitForAccessToken or with the caller's tokens. Any failed
        /// post returns false.
        /// </summary>
        public bool Connect(bool paperTrading)
        {
            // Environment segment used by every endpoint from here on, including streaming and
            // Disconnect.
            _environment = paperTrading ? "Paper" : "Live";
            // Cleared so that socket drops after a new Connect are retried again.
            _disconnecting = false;

            // Find current target instance active user session
            var activeSessionResult = SendRequest<BrokerActiveUserSession>(HttpMethod.Get, $"{APPLICATION_PATH}/{_broker}/{_environment}/active-session");
            // A failed lookup is not fatal; the connect request is still sent, carrying whatever
            // instance was set before.
            if (activeSessionResult.IsSuccess)
            {
                _targetInstance = activeSessionResult.Data.Instance;
            }

            //Connect broker
            var request = new BrokerConnectRequest
            {
                applicationId = 1,
                applicationVersion = _version,
                userName = _userName
            };

            var result = SendRequest<BrokerConnectResult>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/connect",
                request);
            if (!result.IsSuccess)
            {
                return false;
            }

            _accountSignupUrl = result.Data.AccountSignupUrl;
            // No broker sign-in is needed, so take the instance and session id from this reply and
            // finish.
            if (!result.Data.AuthenticationWithBrokerRequired)
            {
                _targetInstance = result.Data.TargetInstance;
                _brokerUserSessionId = result.Data.BrokerUserSessionId;
                return true;
            }

            // Authenticate if broker requires it before finishing connect

            if (_broker == "Alpaca")
            {
                // The broker's authorization page is opened through the shell, and the second
                // connect is flagged with waitForAccessToken instead of carrying tokens.
                Process.Start(result.Data.AuthorizationUrl);
                request.waitForAccessToken = true;
            }
            else if (_broker == "QuadaRo")
            {
                Process.Start(result.Data.AuthorizationUrl);
                request.waitForAccessToken = true;
            }
            else
            {
				// Other brokers get tokens from the caller; a null or empty string sends
				// authorized = false with no tokens.
				string tokens = _onGetTokens();

				if (!string.IsNullOrEmpty(tokens))
				{
					request.authorized = true;
					request.tokens = tokens;
				}
				else
				{
					request.authorized = false;
				}
			}

			result = SendRequest<BrokerConnectResult>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/connect", request);
            // A successful reply still counts as failure if it again asks for broker
            // authentication.
            if (!result.IsSuccess || result.Data.AuthenticationWithBrokerRequired)
            {
                return false; // if still trying to authenticate with broker
            }

            _targetInstance = result.Data.TargetInstance;
            _brokerUserSessionId = result.Data.BrokerUserSessionId;

            return true;
        }

        /// <summary>
        /// Opens the streaming socket, passing the access token and target instance in the query
        /// string because no headers are set here. Returns false and logs if creating or connecting
        /// the wrapper throws. Each call replaces _ws with a new wrapper.
        /// </summary>
        public async Task<bool> ConnectStreaming()
        {
            try
            {
                var url = $"{(_plainTransport ? "ws" : "wss")}://{_serviceDomain}/{APPLICATION_PATH}/{_broker}/{_environment}/streaming?api_key={_accessToken}&TI-Target-Instance={_targetInstance}";
                if(!string.IsNullOrEmpty(_targetGroup))
                {
                    url += $"&TI-Target-Group={_targetGroup}";
				}

                _ws = ClientWebSocketWrapper.Create(url);
                // Handlers are registered on every socket this method creates, including ones made
                // by reconnects, so each new socket has its own drop handler.
                _ws.OnMessage(OnWebSocketMessage);
                _ws.OnDisconnect(OnWebSocketDisconnect);

                await _ws.Connect();

				return true;
            }
            catch(Exception e)
            {
                TILogger.Error(e.Message, e, "", _broker, null);
            }

            return false;
        }

        /// <summary>
        /// Dispatches on the integer MessageType field. Account and order messages convert the
        /// whole object to their model and go to the matching callback. Heartbeats, unknown types
        /// and messages without the field are dropped. Parse and conversion errors are logged and
        /// not rethrown.
        /// </summary>
        private void OnWebSocketMessage(string message, ClientWebSocketWrapper cwsw)
        {
            try
            {
                JObject jsonObject = JObject.Parse(message);

                if (!jsonObject.TryGetValue("MessageType", out JToken messageTypeToken))
                {
                    return;
                }

                WebSocketMessageType messageType = (WebSocketMessageType)messageTypeToken.Value<int>();
                switch (messageType)
                {
                    case WebSocketMessageType.AccountMessage:
                        _onAccountMessage(jsonObject.ToObject<AccountMessage>());
                        break;
                    case WebSocketMessageType.OrderMessage:
                        _onOrderMessage(jsonObject.ToObject<OrderMessage>());
                        break;
                    case WebSocketMessageType.Heartbeat:
                        break;
                }
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "", _broker, null);
            }
        }

        /// <summary>
        /// Runs on each socket drop and blocks the calling thread while it retries
        /// ConnectStreaming. A success increments _successfulReconnects and leaves the new socket
        /// with its own drop handler.
        /// </summary>
        private void OnWebSocketDisconnect(ClientWebSocketWrapper cwsw)
        {
            int reconnectAttempts = 0;
            // Skips reconnecting after Disconnect or while Connecting is set.
            if(_disconnecting || _connecting)
            { 
                return;
			}
            try
            {

                while(true)
                {
                    // Checked on each pass, so a Disconnect during the retry pauses ends the loop.
                    if (_disconnecting)
                    {
                        break;
                    }
                    // Runs the async connect on the thread pool and waits for it, keeping this
                    // handler synchronous.
                    var connected = Task.Run(async () =>
                    {
                        return await ConnectStreaming();
                    }).GetAwaiter().GetResult();

                    if(connected)
                    {
                        _successfulReconnects++; // add to number of times reconnection happens
                        break; // connection restablished, so break out of while-loop and resume listening on socket
                    }
                    else
                    {
                        reconnectAttempts++;
                        // -1 disables the limit; otherwise the loop stops after limit + 1
                        // failures, for example 31 with the default 30.
                        if (_reconnectMaxAttempts != -1 && reconnectAttempts > _reconnectMaxAttempts)
                        {
                            break;
                        }
						Task.Delay(5000).Wait();
					}                    
                }
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "", _broker, null);
            }
        }

        /// <summary>
        /// Closes the current socket from a pool thread without setting _disconnecting, so any drop
        /// this causes goes through the normal reconnect path.
        /// </summary>
        public void KillWebSocketTest()
        {
            Task.Run(() => 
            { 
                _ws.Disconnect();
            });
        }


        /// <summary>
        /// Posts disconnect and ignores the reply, then sets _disconnecting before closing the
        /// socket so the drop this causes is not reconnected. It reads _ws without a null check, so
        /// ConnectStreaming must have run first. Always returns true.
        /// </summary>
        public bool Disconnect()
        {
            SendRequest<BrokerConnectResult>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/disconnect", null);

            _disconnecting = true;
            if (_ws.Connected)
            {
                _ws.Disconnect();
                _ws = null;
            }
            return true;
        }

        /// <summary>
        /// Posts the linked-accounts string wrapped in GenericRequest.data and returns true only
        /// when the result's IsSuccess is set.
        /// </summary>
        public async Task<bool> SaveLinkedAccountsSettings(string linkedAccounts)
        {
            var result = await SendAsyncRequest<bool>(HttpMethod.Post,
                $"{APPLICATION_PATH}/{_broker}/{_environment}/save-linked-accounts", new GenericRequest { data = linkedAccounts });
            if (result.IsSuccess)
			{
                return true;
			}

            return false;
        }

        public async Task<bool> RemoveToken()
        {
            var result = await SendAsyncRequest<bool>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/remove-token");
            return result.IsSuccess ? true : false;
        }

        /// <summary>
        /// Returns the whole WebResult, so callers can see the status code and message when the
        /// call fails.
        /// </summary>
        public async Task<WebResult<IEnumerable<BrokerAccount>>> GetPortfolioLinkedAccounts()
        {
            return await SendAsyncRequest<IEnumerable<BrokerAccount>>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/portfolio-linked");
        }

        /// <summary>
        /// Unlike the linked-accounts call, returns null on failure and drops the status and
        /// message.
        /// </summary>
        public async Task<IEnumerable<BrokerAccount>> GetPortfolioAllAccounts()
        {
            var result = await SendAsyncRequest<List<BrokerAccount>>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/portfolio-all");
            return result.IsSuccess ? result.Data : null;
        }

        /// <summary>
        /// Place, modify and cancel share one shape: post the request to its orders action, then
        /// return the response data, or null when IsSuccess is false.
        /// </summary>
        public async Task<BrokerOrderResponse> PlaceOrders(BrokerOrderRequest orderRequest)
        {
            var result = await SendAsyncRequest<BrokerOrderResponse>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/orders/place",
                orderRequest);
            if (result.IsSuccess)
            {
                return result.Data;
            }

            return null;
        }

        public async Task<BrokerOrderResponse> ModifyOrders(BrokerOrderRequest orderRequest)
        {
            var result = await SendAsyncRequest<BrokerOrderResponse>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/orders/modify",
                orderRequest);
            if (result.IsSuccess)
            {
                return result.Data;
            }

            return null;
        }

        public async Task<BrokerOrderResponse> CancelOrders(BrokerOrderRequest orderRequest)
        {
            var result = await SendAsyncRequest<BrokerOrderResponse>(HttpMethod.Post, $"{APPLICATION_PATH}/{_broker}/{_environment}/orders/cancel",
                orderRequest);
            if (result.IsSuccess)
            {
                return result.Data;
            }

            return null;
        }

        /// <summary>
        /// Adds the bearer token, target instance and target group headers when each is set, and a
        /// JSON body when content isn't null. A 2xx reply is parsed as WebResult&lt;T&gt;.
        /// Otherwise the status and raw body are kept and a warning is logged. A thrown exception
        /// becomes a result with status 500 and the exception text.
        /// </summary>
        private async Task<WebResult<T>> SendAsyncRequest<T>(HttpMethod method, string endpoint, object content = null)
        {
            var apiResponse = new WebResult<T>();

            try
            {
                var request = new System.Net.Http.HttpRequestMessage(method, endpoint);
                if (!string.IsNullOrEmpty(_accessToken))
                {
                    request.Headers.Add("Authorization", $"Bearer {_accessToken}");
                }
                if (!string.IsNullOrEmpty(_targetInstance))
                {
                    request.Headers.Add("TI-Target-Instance", _targetInstance);
                }
                if (!string.IsNullOrEmpty(_targetGroup))
                {
                    request.Headers.Add("TI-Target-Group", _targetGroup);
                }
                if (content != null)
                {
                    request.Content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(content, _jsonSettings), Encoding.UTF8, CONTENT_TYPE_JSON);
                }

                var response = await _httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    apiResponse = JsonConvert.DeserializeObject<WebResult<T>>(responseBody);
                    // The status comes from the HTTP outcome, whatever the body held.
                    apiResponse.StatusCode = System.Net.HttpStatusCode.OK;
				}
				else
				{
					apiResponse.StatusCode = response.StatusCode;
					apiResponse.Message = await response.Content.ReadAsStringAsync();
					TILogger.Warning($"Non-Success HTTP Response: StatusCode{apiResponse.StatusCode}, Message{apiResponse.Message}", "", _broker, endpoint);
				}
			}
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", _broker, endpoint);
                apiResponse.Message = ex.Message;
                apiResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            }

            return apiResponse;
        }

        /// <summary>
        /// Same headers and result rules as SendAsyncRequest, but it waits on each task. The caller
        /// is blocked for up to the client's 120 s timeout per request.
        /// </summary>
        private WebResult<T> SendRequest<T>(HttpMethod method, string endpoint, object content = null)
        {
            var apiResponse = new WebResult<T>();
            try
            {
                var request = new System.Net.Http.HttpRequestMessage(method, endpoint);
                if (!string.IsNullOrEmpty(_accessToken))
                {
                    request.Headers.Add("Authorization", $"Bearer {_accessToken}");
                }
                if (!string.IsNullOrEmpty(_targetGroup))
                {
                    request.Headers.Add("TI-Target-Group", _targetGroup);
                }
                if (!string.IsNullOrEmpty(_targetInstance))
                {
                    request.Headers.Add("TI-Target-Instance", _targetInstance);
                }
                if (content != null)
                {
                    request.Content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(content, _jsonSettings), Encoding.UTF8, CONTENT_TYPE_JSON);
                }

                var response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    apiResponse = JsonConvert.DeserializeObject<WebResult<T>>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    apiResponse.StatusCode = System.Net.HttpStatusCode.OK;
                }
                else
                {
                    apiResponse.StatusCode = response.StatusCode;
                    apiResponse.Message = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    TILogger.Warning($"Non-Success HTTP Response: StatusCode{apiResponse.StatusCode}, Message{apiResponse.Message}", "", _broker, endpoint);
				}
			}
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", _broker, endpoint);
                apiResponse.Message = ex.Message;
                apiResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
            }

            return apiResponse;
        }

        private LogHeader GetApiLogHeader(string message, object data = null){
            return GetLogHeader(message, data, "Api");
        }

        /// <summary>
        /// Ties a log entry to this user, version, broker and session. sessionId is the broker
        /// session id from Connect, and "0" before Connect sets it.
        /// </summary>
        private LogHeader GetLogHeader(string message, object data, string location)
        {
            return new LogHeader
            {
                userName = _userName,
                version = _version,
                broker = _broker,
                sessionId = $"{_brokerUserSessionId}",
                location = location,
                message = message,
                data = data
            };
        }

        /// <summary>
        /// Same header as the Api one, with the location "Interface".
        /// </summary>
        public LogHeader GetIntegfaceLogHeader(string message, object data = null)
        {
            return GetLogHeader(message, data, "Interface");
        }
    }
}
