using System;
using System.IO;
using System.Net;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// A connection to the data server tunnelled through HTTP, for networks that let only web
    /// traffic out. The bytes of the conversation go up as POST bodies to the tunnel URL and come
    /// down as the bodies of GET polls, both with a "session" query value that ties them to one
    /// conversation. The server holds a poll open a short while when it has nothing to send, and
    /// answers 404 once the session has ended. Closing posts "close=1".
    /// </summary>
    public class HttpConnection : Stream
    {
        /// <summary>How long one HTTP request may take, in milliseconds, for every tunnel.</summary>
        public static int Timeout { get; set; } = 30000;

        private readonly string _url;
        private MemoryStream _outgoing = new MemoryStream();
        private byte[] _incoming = new byte[0];
        private int _incomingOffset;
        private volatile bool _closed;

        public HttpConnection(string url)
        {
            string session = Guid.NewGuid().ToString("N");
            _url = url + (url.Contains("?") ? "&" : "?") + "session=" + session;
            // The first poll checks that the tunnel answers, so a wrong URL fails here.
            _incoming = Exchange("GET", _url, null);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (_incomingOffset >= _incoming.Length)
            {
                if (_closed)
                    return 0;
                _incoming = Exchange("GET", _url, null);
                _incomingOffset = 0;
            }
            int n = Math.Min(count, _incoming.Length - _incomingOffset);
            Buffer.BlockCopy(_incoming, _incomingOffset, buffer, offset, n);
            _incomingOffset += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_outgoing)
                _outgoing.Write(buffer, offset, count);
        }

        /// <summary>Posts the bytes written since the last flush.</summary>
        public override void Flush()
        {
            lock (_outgoing)
            {
                if (_outgoing.Length == 0)
                    return;
                Exchange("POST", _url, _outgoing.ToArray());
                _outgoing = new MemoryStream();
            }
        }

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                try
                {
                    Exchange("POST", _url + "&close=1", new byte[0]);
                }
                catch (Exception)
                {
                    // The server forgets an idle session by itself.
                }
            }
            base.Close();
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        private static byte[] Exchange(string method, string url, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            request.KeepAlive = false;
            if (body != null)
            {
                request.ContentType = "application/octet-stream";
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                    requestStream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                MemoryStream result = new MemoryStream();
                responseStream.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
