using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The names and ids of the user's symbol lists, kept for the windows of one connection
    /// (GuiEnvironment.GetSymbolListsCacheManager). RefreshFromServer asks the server for them
    /// ("command symbol_list", subcommand get_lists; the answer is an API element with one LIST
    /// child a list, its ID and NAME attributes); until the answer, Ready is false. Changes go
    /// through the connection's ListManager, which sends them to the server; a deletion is
    /// "symbol_list" delete with list_id. It is a hidden control on the main window, so that its
    /// event comes on the UI thread.
    /// </summary>
    public class SymbolListsCacheManager : Control
    {
        /// <summary>
        /// One of the user's symbol lists.
        /// </summary>
        public class SymbolListInfo
        {
            public int Id { get; set; }
            public string Name { get; set; } = "";

            /// <summary>
            /// The symbols of the list, as the server last sent them.
            /// </summary>
            public List<string> Symbols { get; set; } = new List<string>();
        }

        private readonly IConnectionMaster _connectionMaster;
        private readonly object _lock = new object();
        private List<SymbolListInfo> _lists = new List<SymbolListInfo>();

        public SymbolListsCacheManager(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            Visible = false;
        }

        /// <summary>
        /// True once the lists have arrived.
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Raised when an answer to RefreshFromServer arrived.
        /// </summary>
        public event SymbolListsReadyUpdate SymbolListsReadyUpdate;

        /// <summary>
        /// Asks the server for the lists again.
        /// </summary>
        public void RefreshFromServer()
        {
            ISendManager sendManager = _connectionMaster == null ? null : _connectionMaster.SendManager;
            if (sendManager == null)
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "symbol_list", "subcommand", "get_lists"), Response);
        }

        private void Response(byte[] body, object clientId)
        {
            XmlDocument answer = XmlHelper.Get(body);
            if (answer != null && answer.DocumentElement != null && answer.DocumentElement.GetAttribute("type") != "error")
            {
                List<SymbolListInfo> lists = new List<SymbolListInfo>();
                foreach (XmlElement list in XmlHelper.Enum(answer.DocumentElement).Where(node => node.Name == "LIST"))
                {
                    int id;
                    if (int.TryParse(list.GetAttribute("ID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        lists.Add(new SymbolListInfo { Id = id, Name = list.GetAttribute("NAME"), Symbols = list.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList() });
                    }
                }
                lock (_lock)
                {
                    _lists = lists;
                }
                Ready = true;
            }
            if (IsHandleCreated && !IsDisposed)
            {
                this.BeginInvokeIfRequired(() => SymbolListsReadyUpdate?.Invoke(this));
            }
            else
            {
                SymbolListsReadyUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// A copy of the lists.
        /// </summary>
        public List<SymbolListInfo> GetSymbolLists()
        {
            lock (_lock)
            {
                return _lists.Select(list => new SymbolListInfo { Id = list.Id, Name = list.Name, Symbols = list.Symbols.ToList() }).ToList();
            }
        }

        /// <summary>
        /// Makes a new list with the next free id and returns the id; 0 before the lists have
        /// arrived (the id would not be known to be free).
        /// </summary>
        public int CreateList(string name)
        {
            if (!Ready || _connectionMaster == null || _connectionMaster.ListManager == null)
            {
                return 0;
            }
            int id;
            lock (_lock)
            {
                id = _lists.Count == 0 ? 1 : _lists.Max(list => list.Id) + 1;
                _lists.Add(new SymbolListInfo { Id = id, Name = name ?? "" });
            }
            _connectionMaster.ListManager.Find(id).Name = name ?? "";
            return id;
        }

        public void RenameList(int id, string name)
        {
            lock (_lock)
            {
                SymbolListInfo list = _lists.FirstOrDefault(l => l.Id == id);
                if (list != null)
                {
                    list.Name = name ?? "";
                }
            }
            if (_connectionMaster != null && _connectionMaster.ListManager != null)
            {
                _connectionMaster.ListManager.Find(id).Name = name ?? "";
            }
        }

        public void DeleteList(int id)
        {
            lock (_lock)
            {
                _lists.RemoveAll(list => list.Id == id);
            }
            if (_connectionMaster != null && _connectionMaster.SendManager != null)
            {
                _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "symbol_list", "subcommand", "delete", "list_id", id));
            }
        }

        /// <summary>
        /// The list holds exactly these symbols.
        /// </summary>
        public void SetAllSymbols(int id, IEnumerable<string> symbols)
        {
            symbols = (symbols ?? Enumerable.Empty<string>()).ToList();
            lock (_lock)
            {
                SymbolListInfo list = _lists.FirstOrDefault(l => l.Id == id);
                if (list != null)
                {
                    list.Symbols = symbols.ToList();
                }
            }
            if (_connectionMaster != null && _connectionMaster.ListManager != null)
            {
                _connectionMaster.ListManager.Find(id).SetAllSymbols(symbols);
            }
        }
    }
}
