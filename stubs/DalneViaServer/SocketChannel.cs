using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DalneViaServer
{
    /// <summary>
    /// The server end of one WebSocket: sends JSON text one message at a time, reads text messages
    /// until the client closes, and sends a heartbeat (message type 31) while it is open.
    /// </summary>
    public sealed class SocketChannel
    {
        private const int HEARTBEAT_TYPE = 31;

        private readonly WebSocket _webSocket;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly TimeSpan _heartbeatInterval;

        public SocketChannel(WebSocket webSocket, TimeSpan heartbeatInterval)
        {
            _webSocket = webSocket;
            _heartbeatInterval = heartbeatInterval;
        }

        public bool IsOpen => _webSocket.State == WebSocketState.Open;

        /// <summary>
        /// Sends one object as JSON text. A send on a socket that has gone is dropped.
        /// </summary>
        public async Task Send(object message)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (IsOpen)
                    await _webSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
                // The client went away; the read loop ends on its own.
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Reads until the client closes the socket, handing each text message to onMessage.
        /// </summary>
        public async Task Run(Action<string> onMessage)
        {
            _ = Task.Run(HeartbeatLoop);
            var buffer = new byte[8192];
            try
            {
                using (var message = new MemoryStream())
                {
                    while (IsOpen)
                    {
                        var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await _sendLock.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                            }
                            finally
                            {
                                _sendLock.Release();
                            }
                            break;
                        }
                        message.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;
                        var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                        message.SetLength(0);
                        try
                        {
                            onMessage?.Invoke(text);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Bad socket message: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
                // The client dropped the connection.
            }
            finally
            {
                _webSocket.Abort();
            }
        }

        private async Task HeartbeatLoop()
        {
            while (IsOpen)
            {
                await Task.Delay(_heartbeatInterval).ConfigureAwait(false);
                await Send(new { MessageType = HEARTBEAT_TYPE, Message = "Heartbeat", DateTime = DateTime.UtcNow }).ConfigureAwait(false);
            }
        }
    }
}
