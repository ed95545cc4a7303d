using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The indices on the main window's strip. The global settings name them (TOOLBAR_INDICES:
    /// one INDEX element an index, its SYMBOL and HIDDEN, in strip order); once they have
    /// arrived, SubscribeToUpdates asks the server's market data for each of them (a one-row
    /// top-list request) and hands the indices the market has a price for to receiveIndexEvent. The panels
    /// then follow their quotes themselves (IndexPanel). One manager for the program.
    /// </summary>
    public class IndexManager : TopListRequest.Listener
    {
        /// <summary>
        /// Receives the indices to show.
        /// </summary>
        public delegate void ReceiveIndexData(List<IndicesData> data);

        private const int SETTINGS_WAIT_MS = 1000;

        private static readonly IndexManager _instance = new IndexManager();

        private readonly object _lock = new object();
        private readonly List<TopListRequest.Token> _tokens = new List<TopListRequest.Token>();
        private readonly Dictionary<string, IndicesData> _found = new Dictionary<string, IndicesData>(StringComparer.OrdinalIgnoreCase);
        private IConnectionMaster _connectionMaster;
        private Timer _settingsWait;
        private readonly HashSet<IndicesData> _waiting = new HashSet<IndicesData>();

        private IndexManager()
        {
        }

        public static IndexManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True between SubscribeToUpdates and UnsubscribeToUpdates.
        /// </summary>
        public static bool IsSubscribed { get; private set; }

        /// <summary>
        /// The indices, once the market data for them has arrived.
        /// </summary>
        public event ReceiveIndexData receiveIndexEvent;

        /// <summary>
        /// The connection to ask; a subscription that is on asks again through a new one.
        /// </summary>
        public void setConnectionMaster(IConnectionMaster connectionMaster)
        {
            bool changed;
            lock (_lock)
            {
                changed = !ReferenceEquals(_connectionMaster, connectionMaster);
                _connectionMaster = connectionMaster;
            }
            if (changed && IsSubscribed)
            {
                UnsubscribeToUpdates();
                SubscribeToUpdates();
            }
        }

        public void SubscribeToUpdates()
        {
            lock (_lock)
            {
                if (IsSubscribed)
                {
                    return;
                }
                IsSubscribed = true;
                _settingsWait = new Timer(state => RequestWhenSettingsArrived(), null, 0, SETTINGS_WAIT_MS);
            }
        }

        public void UnsubscribeToUpdates()
        {
            List<TopListRequest.Token> tokens;
            lock (_lock)
            {
                IsSubscribed = false;
                _settingsWait?.Dispose();
                _settingsWait = null;
                tokens = _tokens.ToList();
                _tokens.Clear();
                _found.Clear();
                _waiting.Clear();
            }
            foreach (TopListRequest.Token token in tokens)
            {
                token.Cancel();
            }
        }

        /// <summary>
        /// Asks for the indices as soon as the global settings are there and there is a
        /// connection (called by the wait timer until then).
        /// </summary>
        private void RequestWhenSettingsArrived()
        {
            List<IndicesData> indices;
            ISendManager sendManager;
            lock (_lock)
            {
                sendManager = _connectionMaster?.SendManager;
                if (!IsSubscribed || _settingsWait == null || !GuiEnvironment.ReceivedGlobalSettings || sendManager == null)
                {
                    return;
                }
                _settingsWait.Dispose();
                _settingsWait = null;
                indices = IndicesFromSettings();
                _waiting.UnionWith(indices);
            }
            foreach (IndicesData index in indices)
            {
                TopListRequest request = new TopListRequest { SingleSymbol = index.Symbol, OutsideMarketHours = true };
                request.AddStandardRowDataColumns();
                TopListRequest.Token token = request.Send(sendManager, this, index);
                lock (_lock)
                {
                    _tokens.Add(token);
                }
            }
        }

        private static List<IndicesData> IndicesFromSettings()
        {
            List<IndicesData> indices = new List<IndicesData>();
            foreach (XmlElement node in XmlHelper.Enum(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TOOLBAR_INDICES")).Where(node => node.Name == "INDEX"))
            {
                string symbol = XmlHelper.Property(node, "SYMBOL", "").Trim();
                if (symbol != "" && !indices.Any(index => string.Equals(index.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                {
                    indices.Add(new IndicesData { Symbol = symbol, Order = indices.Count, Hidden = XmlHelper.Property(node, "HIDDEN", false) });
                }
            }
            return indices;
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            IndicesData index = (IndicesData)token.GetClientInfo();
            lock (_lock)
            {
                // A symbol the market has no price for is not shown.
                if (_waiting.Contains(index) && rows != null && rows.Any(row => row.GetAsDouble("c_Price").HasValue))
                {
                    _found[index.Symbol] = index;
                }
            }
            Answered(index);
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
        {
        }

        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
        {
            Answered((IndicesData)token.GetClientInfo());
        }

        /// <summary>
        /// One index has its answer; after the last one the indices found go to the listeners.
        /// </summary>
        private void Answered(IndicesData index)
        {
            List<IndicesData> found;
            lock (_lock)
            {
                if (!_waiting.Remove(index) || _waiting.Count > 0)
                {
                    return;
                }
                found = _found.Values.OrderBy(i => i.Order).ToList();
                _found.Clear();
                _tokens.Clear();
            }
            receiveIndexEvent?.Invoke(found);
        }
    }
}
