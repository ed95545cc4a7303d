using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One connection to the data server with the managers that use it. The program makes one
    /// and registers it under the empty name (GuiEnvironment.Add); the first one made is also
    /// ConnectionMaster.First.
    /// </summary>
    public class ConnectionMaster : IConnectionMaster
    {
        private static readonly object _firstLock = new object();
        private static ConnectionMaster _first;

        private readonly ConnectionBase _connectionBase;
        private readonly SendManager _sendManager;
        private readonly LoginManager _loginManager;
        private readonly PingManager _pingManager;

        public ConnectionMaster()
        {
            _connectionBase = new ConnectionBase();
            _sendManager = new SendManager(_connectionBase);
            _loginManager = new LoginManager(_connectionBase);
            _pingManager = new PingManager(_connectionBase, _sendManager);
            lock (_firstLock)
            {
                if (_first == null)
                    _first = this;
            }
        }

        /// <summary>The first ConnectionMaster made in this process; null before there is one.</summary>
        public static ConnectionMaster First
        {
            get { return _first; }
        }

        public ConnectionBase ConnectionBase
        {
            get { return _connectionBase; }
        }

        public LoginManager LoginManager
        {
            get { return _loginManager; }
        }

        public ISendManager SendManager
        {
            get { return _sendManager; }
        }

        public PingManager PingManager
        {
            get { return _pingManager; }
        }
    }
}
