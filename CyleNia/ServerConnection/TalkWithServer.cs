using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace CyleNia.ServerConnection
{
    /// <summary>
    /// One conversation with the data server over one open connection. Requests and replies are
    /// frames: a 4-byte big-endian length of the rest, a kind byte (1 request, 2 cancel, 3 reply),
    /// a 4-byte big-endian message id, and then for a request a 4-byte count of key/value pairs,
    /// each as a length-prefixed UTF-8 key and a length-prefixed value, and for a reply the body.
    /// A reply carries the id of its request. A streaming request keeps its id open, so each later
    /// reply with that id goes to the same callback, until it is cancelled or the connection ends.
    /// When the connection ends, every callback still waiting is called once with a null body.
    /// </summary>
    public class TalkWithServer
    {
        /// <summary>
        /// Receives one reply. A null body means the request failed and no reply will come.
        /// </summary>
        public delegate void Response(byte[] body, object clientId);

        /// <summary>
        /// Handed to SendMessage and later to CancelMessage. After the cancel the request's
        /// callback is not called again, not even with a null body.
        /// </summary>
        public class CancelToken
        {
            private readonly object _lock = new object();
            private bool _cancelled;
            private readonly List<Action> _onCancel = new List<Action>();

            /// <summary>True once the token has been cancelled.</summary>
            public bool Cancelled
            {
                get
                {
                    lock (_lock)
                        return _cancelled;
                }
            }

            /// <summary>
            /// Stops every request sent with this token. Each may be waiting in a queue or already
            /// be on the wire; the ones on the wire are cancelled at the server too.
            /// </summary>
            public void Cancel()
            {
                List<Action> actions;
                lock (_lock)
                {
                    if (_cancelled)
                        return;
                    _cancelled = true;
                    actions = new List<Action>(_onCancel);
                    _onCancel.Clear();
                }
                foreach (Action action in actions)
                    action();
            }

            /// <summary>
            /// Runs the action when the token is cancelled, or at once if it already is.
            /// </summary>
            internal void OnCancel(Action action)
            {
                lock (_lock)
                {
                    if (!_cancelled)
                    {
                        _onCancel.Add(action);
                        return;
                    }
                }
                action();
            }
        }

        public const byte KIND_REQUEST = 1;
        public const byte KIND_CANCEL = 2;
        public const byte KIND_REPLY = 3;

        private class Pending
        {
            public Response Response;
            public object ClientId;
            public bool Streaming;
        }

        private readonly Stream _stream;
        private readonly object _writeLock = new object();
        private readonly object _lock = new object();
        private readonly Dictionary<int, Pending> _pending = new Dictionary<int, Pending>();
        private readonly Action<TalkWithServer> _closed;
        private bool _isClosed;

        /// <summary>
        /// Starts reading replies from the stream on a background thread. The closed callback runs
        /// once when the conversation ends, before the waiting callbacks get their null body.
        /// </summary>
        public TalkWithServer(Stream stream, Action<TalkWithServer> closed)
        {
            _stream = stream;
            _closed = closed;
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Name = "TalkWithServer reader";
            reader.Start();
        }

        /// <summary>True once the connection has ended.</summary>
        public bool IsClosed
        {
            get
            {
                lock (_lock)
                    return _isClosed;
            }
        }

        /// <summary>
        /// Builds a request from alternating keys and values. Values go as UTF-8 text, except byte
        /// arrays (as they are), booleans ("1" or "0") and numbers and dates (invariant culture).
        /// A null value is kept as null and goes on the wire as an empty value.
        /// </summary>
        public static Dictionary<string, byte[]> CreateMessage(params object[] kv)
        {
            Dictionary<string, byte[]> message = new Dictionary<string, byte[]>();
            for (int i = 0; i + 1 < kv.Length; i += 2)
                message[Convert.ToString(kv[i], CultureInfo.InvariantCulture)] = ToBytes(kv[i + 1]);
            return message;
        }

        private static byte[] ToBytes(object value)
        {
            if (value == null)
                return null;
            if (value is byte[] bytes)
                return bytes;
            if (value is bool b)
                return Encoding.UTF8.GetBytes(b ? "1" : "0");
            if (value is IFormattable formattable)
                return Encoding.UTF8.GetBytes(formattable.ToString(null, CultureInfo.InvariantCulture));
            return Encoding.UTF8.GetBytes(value.ToString());
        }

        /// <summary>
        /// Puts one request on the wire. Returns false, without calling the callback, when the
        /// connection has already ended, so the caller can send it again elsewhere.
        /// </summary>
        public bool TrySend(int id, Dictionary<string, byte[]> message, Response response, bool streaming, object clientId)
        {
            lock (_lock)
            {
                if (_isClosed)
                    return false;
                if (response != null)
                    _pending[id] = new Pending { Response = response, ClientId = clientId, Streaming = streaming };
            }
            MemoryStream body = new MemoryStream();
            WriteInt(body, message.Count);
            foreach (KeyValuePair<string, byte[]> pair in message)
            {
                WriteBlock(body, Encoding.UTF8.GetBytes(pair.Key));
                WriteBlock(body, pair.Value ?? new byte[0]);
            }
            WriteFrame(KIND_REQUEST, id, body.ToArray());
            return true;
        }

        /// <summary>
        /// Forgets the callback of a request and tells the server to stop answering it.
        /// </summary>
        public void Cancel(int id)
        {
            lock (_lock)
            {
                if (_isClosed)
                    return;
                _pending.Remove(id);
            }
            WriteFrame(KIND_CANCEL, id, new byte[0]);
        }

        /// <summary>
        /// Ends the conversation: the stream is closed and every waiting callback gets null.
        /// </summary>
        public void Close()
        {
            try
            {
                _stream.Close();
            }
            catch (Exception)
            {
                // Already broken; the reader ends the conversation either way.
            }
            Ended();
        }

        private void WriteFrame(byte kind, int id, byte[] rest)
        {
            byte[] frame = new byte[9 + rest.Length];
            PutInt(frame, 0, 5 + rest.Length);
            frame[4] = kind;
            PutInt(frame, 5, id);
            Buffer.BlockCopy(rest, 0, frame, 9, rest.Length);
            try
            {
                lock (_writeLock)
                {
                    _stream.Write(frame, 0, frame.Length);
                    _stream.Flush();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void ReadLoop()
        {
            try
            {
                byte[] header = new byte[4];
                while (ReadFully(header))
                {
                    int length = GetInt(header, 0);
                    if (length < 5)
                        break;
                    byte[] frame = new byte[length];
                    if (!ReadFully(frame))
                        break;
                    if (frame[0] != KIND_REPLY)
                        continue;
                    int id = GetInt(frame, 1);
                    byte[] body = new byte[length - 5];
                    Buffer.BlockCopy(frame, 5, body, 0, body.Length);
                    Pending pending;
                    lock (_lock)
                    {
                        if (!_pending.TryGetValue(id, out pending))
                            continue;
                        if (!pending.Streaming)
                            _pending.Remove(id);
                    }
                    pending.Response(body, pending.ClientId);
                }
            }
            catch (Exception)
            {
                // A broken connection ends the conversation below.
            }
            Close();
        }

        private void Ended()
        {
            List<Pending> waiting;
            lock (_lock)
            {
                if (_isClosed)
                    return;
                _isClosed = true;
                waiting = new List<Pending>(_pending.Values);
                _pending.Clear();
            }
            _closed?.Invoke(this);
            foreach (Pending pending in waiting)
                pending.Response(null, pending.ClientId);
        }

        private bool ReadFully(byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int read = _stream.Read(buffer, done, buffer.Length - done);
                if (read <= 0)
                    return false;
                done += read;
            }
            return true;
        }

        private static void WriteBlock(Stream stream, byte[] bytes)
        {
            WriteInt(stream, bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteInt(Stream stream, int value)
        {
            byte[] bytes = new byte[4];
            PutInt(bytes, 0, value);
            stream.Write(bytes, 0, 4);
        }

        private static void PutInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        private static int GetInt(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
