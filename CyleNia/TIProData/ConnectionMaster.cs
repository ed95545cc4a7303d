/*
 * Builds one ConnectionBase and every manager that works through it, then exposes each one through
 * a read-only property. The managers are wired in two layers: SendManager, LoginManager and
 * PingManager take the connection itself, and every other manager sends its requests through the
 * one SendManager (PingManager also takes it). The constructor's order matters, since the
 * SendManager must exist before anything that is handed it. A static slot, written under a lock,
 * records the first instance made in the process.
 */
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
        /// <summary>
        /// Serialises the check-and-set of _first, so that when two instances are constructed on
        /// different threads at once, only one of them becomes First.
        /// </summary>
        private static readonly object _firstLock = new object();
        /// <summary>
        /// Written only by the constructor and never cleared, so the first instance stays reachable
        /// through First for the rest of the process.
        /// </summary>
        private static ConnectionMaster _first;

        private readonly ConnectionBase _connectionBase;
        private readonly SendManager _sendManager;
        private readonly LoginManager _loginManager;
        private readonly PingManager _pingManager;
        private readonly StreamingAlertsManager _streamingAlertsManager;
        private readonly TraditionalAlertsManager _traditionalAlertsManager;
        private readonly HistoryManager _historyManager;
        private readonly SymbolDetailsCacheManager _symbolDetailsCacheManager;
        private readonly ImageCacheManager _imageCacheManager;
        private readonly ListManager _listManager;
        private readonly MoneyMachineManager _moneyMachineManager;
        private readonly OddsMakerManager _oddsMakerManager;

        public ConnectionMaster()
        {
            _connectionBase = new ConnectionBase();
            // Built before every line below that receives it; moving a manager above this line
            // would hand it null.
            _sendManager = new SendManager(_connectionBase);
            _loginManager = new LoginManager(_connectionBase);
            // The only manager given both the connection and the sender.
            _pingManager = new PingManager(_connectionBase, _sendManager);
            _streamingAlertsManager = new StreamingAlertsManager(_sendManager);
            _traditionalAlertsManager = new TraditionalAlertsManager(_sendManager);
            _historyManager = new HistoryManager(_sendManager);
            _symbolDetailsCacheManager = new SymbolDetailsCacheManager(_sendManager);
            _imageCacheManager = new ImageCacheManager(_sendManager);
            _listManager = new ListManager(_sendManager);
            _moneyMachineManager = new MoneyMachineManager(_sendManager);
            _oddsMakerManager = new OddsMakerManager(_sendManager);
            // This runs after every manager field is assigned, so an instance stored in _first
            // already has all its managers built.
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

        /// <summary>
        /// Typed as the interface rather than the class, so callers only reach SendMessage and
        /// CancelMessage through this property.
        /// </summary>
        public ISendManager SendManager
        {
            get { return _sendManager; }
        }

        public PingManager PingManager
        {
            get { return _pingManager; }
        }
    

        public StreamingAlertsManager StreamingAlertsManager
        {
            get { return _streamingAlertsManager; }
        }

        public TraditionalAlertsManager TraditionalAlertsManager
        {
            get { return _traditionalAlertsManager; }
        }

        public HistoryManager HistoryManager
        {
            get { return _historyManager; }
        }

        public SymbolDetailsCacheManager SymbolDetailsCacheManager
        {
            get { return _symbolDetailsCacheManager; }
        }

        public ImageCacheManager ImageCacheManager
        {
            get { return _imageCacheManager; }
        }

        public ListManager ListManager
        {
            get { return _listManager; }
        }

        public MoneyMachineManager MoneyMachineManager
        {
            get { return _moneyMachineManager; }
        }

        public OddsMakerManager OddsMakerManager
        {
            get { return _oddsMakerManager; }
        }
    }
}
