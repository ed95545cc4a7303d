using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The user's symbol lists, kept on the server (IConnectionMaster.ListManager). Config strings name a
    /// list by its id, so a window can show the symbols of a list that the program fills in, such as the
    /// robot's list of held symbols. Each change to a List is sent to the server at once.
    /// <para>On the wire: command "symbol_list" with subcommand set_name (list_id, name), set_symbols
    /// (list_id, symbols: a Tcl list) or add_symbol (list_id, symbol). The answers are not waited for.</para>
    /// </summary>
    public class ListManager
    {
        /// <summary>
        /// One symbol list. The symbols are kept in upper case, each once.
        /// </summary>
        public class List
        {
            private readonly ListManager _owner;
            private readonly object _lock = new object();
            private readonly HashSet<string> _symbols = new HashSet<string>();
            private string _name = "";

            internal List(ListManager owner, int id)
            {
                _owner = owner;
                Id = id;
            }

            /// <summary>
            /// The list's id, as config strings name it.
            /// </summary>
            public int Id { get; }

            /// <summary>
            /// The list's name as the user sees it. Setting a new name saves it.
            /// </summary>
            public string Name
            {
                get
                {
                    lock (_lock)
                        return _name;
                }
                set
                {
                    lock (_lock)
                    {
                        if (_name == (value ?? ""))
                            return;
                        _name = value ?? "";
                    }
                    _owner.Send("set_name", "list_id", Id, "name", value ?? "");
                }
            }

            /// <summary>
            /// The symbols of the list.
            /// </summary>
            public List<string> Symbols
            {
                get
                {
                    lock (_lock)
                        return _symbols.OrderBy(s => s, StringComparer.Ordinal).ToList();
                }
            }

            /// <summary>
            /// Replaces every symbol of the list with these and saves the list.
            /// </summary>
            public void SetAllSymbols(IEnumerable<string> symbols)
            {
                StringBuilder list = new StringBuilder();
                lock (_lock)
                {
                    _symbols.Clear();
                    foreach (string symbol in symbols ?? Enumerable.Empty<string>())
                        if (!string.IsNullOrWhiteSpace(symbol))
                            _symbols.Add(symbol.Trim().ToUpperInvariant());
                    foreach (string symbol in _symbols)
                        TclList.LAppend(list, symbol);
                }
                _owner.Send("set_symbols", "list_id", Id, "symbols", list.ToString());
            }

            /// <summary>
            /// Adds one symbol to the list and saves it; a symbol already there is not sent again.
            /// </summary>
            public void AddSymbol(string symbol)
            {
                if (string.IsNullOrWhiteSpace(symbol))
                    return;
                symbol = symbol.Trim().ToUpperInvariant();
                lock (_lock)
                {
                    if (!_symbols.Add(symbol))
                        return;
                }
                _owner.Send("add_symbol", "list_id", Id, "symbol", symbol);
            }
        }

        private readonly ISendManager _sendManager;
        private readonly Dictionary<int, List> _lists = new Dictionary<int, List>();

        public ListManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// The list with this id, made empty the first time it is asked for.
        /// </summary>
        public List Find(int id)
        {
            lock (_lists)
            {
                List list;
                if (!_lists.TryGetValue(id, out list))
                {
                    list = new List(this, id);
                    _lists[id] = list;
                }
                return list;
            }
        }

        private void Send(string subcommand, params object[] fields)
        {
            object[] message = new object[fields.Length + 4];
            message[0] = "command";
            message[1] = "symbol_list";
            message[2] = "subcommand";
            message[3] = subcommand;
            Array.Copy(fields, 0, message, 4, fields.Length);
            _sendManager.SendMessage(TalkWithServer.CreateMessage(message));
        }
    }
}
