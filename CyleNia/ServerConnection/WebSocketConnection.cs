/*
 * Wraps a ClientWebSocket as a blocking Stream. Open connects synchronously. Write only gathers
 * bytes in memory, and Flush sends them as one binary message. Read refills a fixed 8192-byte
 * buffer from ReceiveAsync and hands out its bytes across calls. Read returns 0, the end of the
 * stream, once the socket is no longer open or a close message arrives. Close sends a normal
 * close, waiting at most a second, then disposes the socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// A connection to the data server over a WebSocket: what is written between two flushes goes
    /// as one binary message, and the bytes of the messages received are read in order.
    /// </summary>
    public class WebSocketConnection : Stream
    {
        private readonly ClientWebSocket _socket;
        /// <summary>
        /// Replaced by a new stream after each send rather than cleared.
        /// </summary>
        private MemoryStream _outgoing = new MemoryStream();
        /// <summary>
        /// The bytes from _incomingOffset up to _incomingLength are not yet read; both start at 0,
        /// so the first Read receives.
        /// </summary>
        private readonly byte[] _incoming = new byte[8192];
        private int _incomingOffset;
        private int _incomingLength;

        private WebSocketConnection(ClientWebSocket socket)
        {
            _socket = socket;
        }

        /// <summary>Opens the WebSocket, waiting at most HttpConnection.Timeout.</summary>
        public static WebSocketConnection Open(string url)
        {
            ClientWebSocket socket = new ClientWebSocket();
            // If the timeout cancels ConnectAsync, GetResult throws and no connection is returned.
            using (CancellationTokenSource timeout = new CancellationTokenSource(HttpConnection.Timeout))
                socket.ConnectAsync(new Uri(url), timeout.Token).GetAwaiter().GetResult();
            return new WebSocketConnection(socket);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // This loops rather than testing once, because a receive can yield zero bytes, as with
            // an empty message.
            while (_incomingOffset >= _incomingLength)
            {
                if (_socket.State != WebSocketState.Open)
                    return 0;
                // A message larger than 8192 bytes arrives over several receives, and message
                // boundaries are not kept for the reader.
                WebSocketReceiveResult result = _socket.ReceiveAsync(new ArraySegment<byte>(_incoming), CancellationToken.None).GetAwaiter().GetResult();
                if (result.MessageType == WebSocketMessageType.Close)
                    return 0;
                _incomingOffset = 0;
                _incomingLength = result.Count;
            }
            // For example, after a 300-byte receive, Read(buf, 0, 100) copies bytes 0 to 99 and
            // leaves the offset at 100, and the next call continues from there.
            int n = Math.Min(count, _incomingLength - _incomingOffset);
            Buffer.BlockCopy(_incoming, _incomingOffset, buffer, offset, n);
            _incomingOffset += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Nothing leaves here; the bytes wait for Flush.
            lock (_outgoing)
                _outgoing.Write(buffer, offset, count);
        }

        /// <summary>Sends the bytes written since the last flush as one binary message.</summary>
        public override void Flush()
        {
            lock (_outgoing)
            {
                // An empty flush sends nothing, so no empty messages go out.
                if (_outgoing.Length == 0)
                    return;
                // endOfMessage is true, so everything written since the last flush is one message.
                _socket.SendAsync(new ArraySegment<byte>(_outgoing.ToArray()), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
                _outgoing = new MemoryStream();
            }
        }

        public override void Close()
        {
            try
            {
                // The close is bounded by Wait(1000), and any failure is swallowed so that Dispose
                // still runs.
                if (_socket.State == WebSocketState.Open)
                    _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
            }
            catch (Exception)
            {
                // Already broken.
            }
            _socket.Dispose();
            base.Close();
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
