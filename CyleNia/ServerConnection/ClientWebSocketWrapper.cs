using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// One text WebSocket to a service, over System.Net.WebSockets.ClientWebSocket. Create names the
    /// address; Connect opens the socket and starts a receive loop that hands each whole text
    /// message to the OnMessage callback. When the socket closes, fails or is closed by Disconnect,
    /// the OnDisconnect callback is called once.
    /// </summary>
    public class ClientWebSocketWrapper
    {
        private const int RECEIVE_CHUNK_SIZE = 8192;

        private readonly Uri _uri;
        private readonly ClientWebSocket _ws = new ClientWebSocket();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private Action<string, ClientWebSocketWrapper> _onMessage;
        private Action<ClientWebSocketWrapper> _onDisconnect;
        private int _disconnectReported;

        private ClientWebSocketWrapper(string url)
        {
            _uri = new Uri(url);
        }

        /// <summary>
        /// Makes a wrapper for the address (ws:// or wss://); nothing is opened until Connect.
        /// </summary>
        public static ClientWebSocketWrapper Create(string url)
        {
            return new ClientWebSocketWrapper(url);
        }

        /// <summary>
        /// True while the socket is open.
        /// </summary>
        public bool Connected => _ws.State == WebSocketState.Open;

        /// <summary>
        /// Sets the callback for each text message; null unhooks it.
        /// </summary>
        public ClientWebSocketWrapper OnMessage(Action<string, ClientWebSocketWrapper> onMessage)
        {
            _onMessage = onMessage;
            return this;
        }

        /// <summary>
        /// Sets the callback for the end of the connection; null unhooks it.
        /// </summary>
        public ClientWebSocketWrapper OnDisconnect(Action<ClientWebSocketWrapper> onDisconnect)
        {
            _onDisconnect = onDisconnect;
            return this;
        }

        /// <summary>
        /// Opens the socket and starts reading. A failure to connect is thrown to the caller and
        /// raises no disconnect callback.
        /// </summary>
        public async Task Connect()
        {
            await _ws.ConnectAsync(_uri, _cancel.Token).ConfigureAwait(false);
            _ = Task.Run(ReceiveLoop);
        }

        /// <summary>
        /// Sends one text message. The caller sends one message at a time.
        /// </summary>
        public Task SendMessageAsync(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            return _ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cancel.Token);
        }

        /// <summary>
        /// Closes the socket. The disconnect callback is still called, once the read loop ends.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (_ws.State == WebSocketState.Open || _ws.State == WebSocketState.CloseReceived)
                {
                    // Only the close frame is sent here; the read loop is the one reader of the socket.
                    _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(TimeSpan.FromSeconds(5));
                }
            }
            catch (Exception)
            {
                // A socket that fails while closing is aborted below all the same.
            }
            finally
            {
                _cancel.Cancel();
                _ws.Abort();
                ReportDisconnect();
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[RECEIVE_CHUNK_SIZE];
            try
            {
                using (var message = new MemoryStream())
                {
                    while (_ws.State == WebSocketState.Open)
                    {
                        var result = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cancel.Token).ConfigureAwait(false);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            if (_ws.State == WebSocketState.CloseReceived)
                            {
                                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                            }
                            break;
                        }

                        message.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;

                        // Binary frames are not part of these services and are skipped.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                            _onMessage?.Invoke(text, this);
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                // A failed read ends the connection; the owner hears of it through the callback.
            }
            finally
            {
                ReportDisconnect();
            }
        }

        private void ReportDisconnect()
        {
            if (Interlocked.Exchange(ref _disconnectReported, 1) != 0)
                return;
            _onDisconnect?.Invoke(this);
        }
    }
}
