using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace DataServer
{
    /// <summary>
    /// One client connection: it reads request frames and hands each to its command's handler,
    /// writes the replies, and remembers who signed in on it.
    /// </summary>
    public class Session
    {
        private readonly Stream _stream;
        private readonly Server _server;
        private readonly object _lock = new object();
        private readonly HashSet<int> _cancelled = new HashSet<int>();
        private bool _ended;

        public Session(Server server, TcpClient client)
        {
            _server = server;
            _stream = client.GetStream();
        }

        /// <summary>The user signed in on this connection; null before a good login.</summary>
        public string UserName { get; set; }

        /// <summary>Reads requests on a new thread until the connection ends.</summary>
        public void Start()
        {
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>True when the client cancelled the request or the connection ended.</summary>
        public bool IsCancelled(int id)
        {
            lock (_lock)
                return _ended || _cancelled.Contains(id);
        }

        /// <summary>True once the session was ended (by the server, or after a broken connection).</summary>
        public bool HasEnded
        {
            get
            {
                lock (_lock)
                    return _ended;
            }
        }

        /// <summary>Writes one frame; a broken connection ends the session.</summary>
        public void Send(byte[] frame)
        {
            try
            {
                lock (_stream)
                {
                    _stream.Write(frame, 0, frame.Length);
                    _stream.Flush();
                }
            }
            catch (Exception)
            {
                End();
            }
        }

        /// <summary>Closes the connection; every open request counts as cancelled.</summary>
        public void End()
        {
            lock (_lock)
                _ended = true;
            try
            {
                _stream.Close();
            }
            catch (Exception)
            {
                // Already closed.
            }
        }

        private void ReadLoop()
        {
            try
            {
                byte kind;
                int id;
                byte[] rest;
                while (Frames.Read(_stream, out kind, out id, out rest))
                {
                    if (kind == Frames.CANCEL)
                    {
                        lock (_lock)
                            _cancelled.Add(id);
                    }
                    else if (kind == Frames.REQUEST)
                    {
                        _server.Dispatch(new Request(this, id, Frames.Fields(rest)));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!HasEnded)
                    Console.Error.WriteLine("DataServer: connection broke: " + ex.Message);
            }
            End();
        }
    }
}
