using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace DataServer
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each connection as a Session. Requests go to the
    /// ICommandHandler of their "command" value; a command nobody handles gets an error reply.
    /// </summary>
    public class Server
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, ICommandHandler> _handlers = new Dictionary<string, ICommandHandler>();
        private readonly List<Session> _sessions = new List<Session>();
        private volatile bool _stopped;

        /// <summary>A server on 127.0.0.1:port (0 picks a free port) over the data.</summary>
        public Server(ServerData data, int port)
        {
            Data = data;
            _listener = new TcpListener(IPAddress.Loopback, port);
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsAbstract || !typeof(ICommandHandler).IsAssignableFrom(type))
                    continue;
                ConstructorInfo constructor = type.GetConstructor(new[] { typeof(ServerData) });
                if (constructor == null)
                    continue;
                ICommandHandler handler = (ICommandHandler)constructor.Invoke(new object[] { data });
                _handlers[handler.Command] = handler;
            }
        }

        /// <summary>The users, files and grants the server answers from.</summary>
        public ServerData Data { get; }

        /// <summary>The port listened on, once started.</summary>
        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>Starts listening and accepting connections on a background thread.</summary>
        public void Start()
        {
            _listener.Start();
            Thread acceptor = new Thread(AcceptLoop);
            acceptor.IsBackground = true;
            acceptor.Start();
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            lock (_sessions)
            {
                foreach (Session session in _sessions)
                    session.End();
                _sessions.Clear();
            }
        }

        /// <summary>Hands the request to the handler of its command.</summary>
        public void Dispatch(Request request)
        {
            string command = request.Get("command");
            ICommandHandler handler;
            if (!_handlers.TryGetValue(command, out handler))
            {
                request.ReplyError("unknown command: " + command);
                return;
            }
            try
            {
                handler.Handle(request);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DataServer: " + command + " failed: " + ex);
                request.ReplyError(ex.Message);
            }
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_stopped)
                        return;
                    continue;
                }
                client.NoDelay = true;
                Session session = new Session(this, client);
                lock (_sessions)
                    _sessions.Add(session);
                session.Start();
            }
        }
    }
}
