using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DalneViaServer
{
    /// <summary>
    /// A small HTTP/1.1 server on a TCP listener that serves plain requests and WebSocket upgrades
    /// on the same port, as the services do. Mono's HttpListener cannot accept WebSockets, so the
    /// requests are read here; each plain request is answered and its connection closed.
    /// </summary>
    public sealed class StandInHttpServer
    {
        private const string WEBSOCKET_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const int MAX_HEAD_BYTES = 65536;

        private readonly Func<StandInRequest, StandInResponse> _handle;
        private readonly ConcurrentDictionary<TcpClient, bool> _socketClients = new ConcurrentDictionary<TcpClient, bool>();
        private TcpListener _listener;

        public StandInHttpServer(Func<StandInRequest, StandInResponse> handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// The port listened on; with port 0 given to Start, the one the system chose.
        /// </summary>
        public int Port { get; private set; }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // A server started again on the same port must not wait for the old connections to
            // time out.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Stops listening and drops the open WebSocket connections, as a service going down does.
        /// </summary>
        public void Stop()
        {
            _listener?.Stop();
            foreach (var client in _socketClients.Keys)
            {
                client.Close();
            }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            var handedToWebSocket = false;
            try
            {
                var stream = client.GetStream();
                var request = await ReadRequest(stream).ConfigureAwait(false);
                if (request == null)
                    return;

                StandInResponse response;
                try
                {
                    response = _handle(request);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error answering " + request.Path + ": " + ex.Message);
                    response = StandInResponse.Error(HttpStatusCode.InternalServerError, ex.Message);
                }

                if (response.WebSocketHandler != null && request.IsWebSocketRequest)
                {
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(
                        Encoding.ASCII.GetBytes(request.Header("Sec-WebSocket-Key").Trim() + WEBSOCKET_GUID)));
                    await WriteAscii(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                        "Sec-WebSocket-Accept: " + accept + "\r\n\r\n").ConfigureAwait(false);
                    var webSocket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                    handedToWebSocket = true;
                    _socketClients[client] = true;
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await response.WebSocketHandler(webSocket).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Socket " + request.Path + " ended: " + ex.Message);
                        }
                        finally
                        {
                            _socketClients.TryRemove(client, out _);
                            client.Close();
                        }
                    });
                    return;
                }

                var body = Encoding.UTF8.GetBytes(response.Body ?? "");
                await WriteAscii(stream, "HTTP/1.1 " + (int)response.StatusCode + " " + response.StatusCode + "\r\n" +
                    "Content-Type: " + response.ContentType + "; charset=utf-8\r\n" +
                    "Content-Length: " + body.Length + "\r\n" +
                    "Connection: close\r\n\r\n").ConfigureAwait(false);
                await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                await stream.FlushAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // The caller went away.
            }
            finally
            {
                if (!handedToWebSocket)
                    client.Close();
            }
        }

        /// <summary>
        /// Reads the request line, the headers and a body of Content-Length bytes. A client that
        /// asks for "100-continue" is told to go on before the body is read.
        /// </summary>
        private static async Task<StandInRequest> ReadRequest(NetworkStream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!EndsWithBlankLine(head))
            {
                if (head.Count > MAX_HEAD_BYTES)
                    return null;
                if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0)
                    return null;
                head.Add(one[0]);
            }

            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2)
                return null;

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon > 0)
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }

            var body = "";
            if (headers.TryGetValue("Content-Length", out var lengthText) && int.TryParse(lengthText, out var length) && length > 0)
            {
                if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    await WriteAscii(stream, "HTTP/1.1 100 Continue\r\n\r\n").ConfigureAwait(false);

                var bytes = new byte[length];
                var read = 0;
                while (read < length)
                {
                    var count = await stream.ReadAsync(bytes, read, length - read).ConfigureAwait(false);
                    if (count == 0)
                        return null;
                    read += count;
                }
                body = Encoding.UTF8.GetString(bytes);
            }

            return new StandInRequest(requestLine[0], requestLine[1], headers, body);
        }

        private static bool EndsWithBlankLine(List<byte> head)
        {
            var n = head.Count;
            return n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n';
        }

        private static Task WriteAscii(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
