using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// A request for a top list: the symbols that pass the filters of a config, ranked by its sort, with the
    /// columns asked for. Fill in the properties, then Send it; the rows go to a Listener. A streaming request
    /// keeps sending fresh rows until its Token is cancelled; a one-shot request answers once.
    /// A single-symbol request (SingleSymbol) gives one row for that symbol whatever the filters say, which is
    /// how the parts fetch a few column values for one symbol.
    /// <para>On the wire: command "top_list" with collaborate, columns (comma list of codes), streaming,
    /// single_symbol, count, outside_market_hours, skip_metadata, save_to_mru and use_database. Each reply is
    /// &lt;API&gt; with an optional &lt;METADATA&gt; (a COLUMNS list, see ColumnInfo) and an optional
    /// &lt;DATA START="time_t" END="time_t"&gt; whose &lt;ROW&gt; children carry SYMBOL and "c_" + code
    /// attributes.</para>
    /// </summary>
    public class TopListRequest
    {
        /// <summary>
        /// Receives what a top list request sends back. The calls come on the connection's thread.
        /// </summary>
        public interface Listener
        {
            /// <summary>
            /// One list of rows; start and end are the times the data covers, if the server says.
            /// </summary>
            void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, Token token);

            /// <summary>
            /// The list's columns are known: token.GetMetaData().
            /// </summary>
            void OnMetaData(Token token);

            /// <summary>
            /// The connection was lost or the server refused the request; no more rows come on this token.
            /// </summary>
            void OnDisconnect(Token token);
        }

        /// <summary>
        /// One sent request. Cancel it to stop its rows.
        /// </summary>
        public class Token
        {
            private readonly TopListRequest _request;
            private readonly Listener _listener;
            private readonly object _clientInfo;
            private readonly ISendManager _sendManager;
            private readonly TalkWithServer.CancelToken _cancelToken = new TalkWithServer.CancelToken();
            private volatile bool _cancelled;
            private TopListInfo _metaData;

            internal Token(TopListRequest request, ISendManager sendManager, Listener listener, object clientInfo)
            {
                _request = request;
                _sendManager = sendManager;
                _listener = listener;
                _clientInfo = clientInfo;
            }

            internal TalkWithServer.CancelToken CancelToken
            {
                get { return _cancelToken; }
            }

            /// <summary>
            /// The object given to Send, so a listener can tell its requests apart.
            /// </summary>
            public object GetClientInfo()
            {
                return _clientInfo;
            }

            /// <summary>
            /// The columns of the list; null until OnMetaData.
            /// </summary>
            public TopListInfo GetMetaData()
            {
                return _metaData;
            }

            /// <summary>
            /// The request this token was sent for; Send it again to start over.
            /// </summary>
            public TopListRequest GetRequest()
            {
                return _request;
            }

            /// <summary>
            /// Stops the request. No listener call comes after this returns. Calling it twice does nothing.
            /// </summary>
            public void Cancel()
            {
                if (_cancelled)
                    return;
                _cancelled = true;
                _sendManager.CancelMessage(_cancelToken);
            }

            /// <summary>
            /// Handles one reply: a null body is a lost connection.
            /// </summary>
            internal void OnResponse(byte[] body, object clientId)
            {
                if (_cancelled)
                    return;
                if (null == body)
                {
                    // A one-shot request ends with its answer; a lost one is reported once.
                    _cancelled = true;
                    _listener.OnDisconnect(this);
                    return;
                }
                XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                if (null == api || api.Name == "ERROR" || XmlHelper.Property(api, "type", "") == "error")
                {
                    _cancelled = true;
                    _listener.OnDisconnect(this);
                    return;
                }
                XmlNode metaData = api.SelectSingleNode("METADATA");
                if (null != metaData)
                {
                    _metaData = TopListInfo.FromXml(metaData);
                    if (!_cancelled)
                        _listener.OnMetaData(this);
                }
                XmlNode data = api.SelectSingleNode("DATA");
                if (null != data && !_cancelled)
                    _listener.OnRowData(ParseRows(data), Time(data, "START"), Time(data, "END"), this);
            }

            private static DateTime? Time(XmlNode node, string name)
            {
                long timeT = XmlHelper.Property(node, name, -1L);
                return timeT < 0 ? null : ServerFormats.FromTimeT(timeT);
            }
        }

        private readonly List<string> _columns = new List<string>();

        /// <summary>
        /// The config string of the list, e.g. "form=1&amp;sort=MaxFCP&amp;count=8&amp;MinPrice=2".
        /// </summary>
        public string Collaborate { get; set; } = "";

        /// <summary>
        /// True to keep receiving fresh rows until the token is cancelled.
        /// </summary>
        public bool Streaming { get; set; }

        /// <summary>
        /// Only this symbol, whatever the filters say; null or "" for the whole list.
        /// </summary>
        public string SingleSymbol { get; set; }

        /// <summary>
        /// The most rows wanted; null for the config's own count.
        /// </summary>
        public int? ResultCount { get; set; }

        /// <summary>
        /// True to get data outside market hours too.
        /// </summary>
        public bool OutsideMarketHours { get; set; }

        /// <summary>
        /// True when the server need not send the metadata.
        /// </summary>
        public bool SkipMetaData { get; set; } = true;

        /// <summary>
        /// True to keep the config in the user's most recently used list.
        /// </summary>
        public bool SaveToMru { get; set; }

        /// <summary>
        /// True to let the server answer from its stored values rather than live ones.
        /// </summary>
        public bool UseDatabase { get; set; }

        /// <summary>
        /// When rows last arrived; the listener sets it.
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Asks for one more column and gives the key its value will have in a row ("c_" + code).
        /// A column asked for twice is sent once.
        /// </summary>
        public string AddExtraColumn(string code)
        {
            if (!string.IsNullOrEmpty(code) && !_columns.Contains(code))
                _columns.Add(code);
            return "c_" + code;
        }

        /// <summary>
        /// Asks for the columns that CommonAlertFields reads: the symbol, its price and its company name.
        /// </summary>
        public void AddStandardRowDataColumns()
        {
            AddExtraColumn("D_Symbol");
            AddExtraColumn("Price");
            AddExtraColumn("D_Name");
        }

        /// <summary>
        /// Sends the request. clientInfo comes back from token.GetClientInfo().
        /// </summary>
        public Token Send(ISendManager sendManager, Listener listener, object clientInfo)
        {
            Token token = new Token(this, sendManager, listener, clientInfo);
            Dictionary<string, byte[]> message = TalkWithServer.CreateMessage(
                "command", "top_list",
                "collaborate", Collaborate ?? "",
                "columns", string.Join(",", _columns),
                "streaming", Streaming ? "1" : "0",
                "single_symbol", SingleSymbol ?? "",
                "count", ResultCount.HasValue ? ResultCount.Value.ToString() : "",
                "outside_market_hours", OutsideMarketHours ? "1" : "0",
                "skip_metadata", SkipMetaData ? "1" : "0",
                "save_to_mru", SaveToMru ? "1" : "0",
                "use_database", UseDatabase ? "1" : "0");
            sendManager.SendMessage(message, token.OnResponse, Streaming, clientInfo, token.CancelToken);
            return token;
        }

        /// <summary>
        /// The ROW children of a DATA element as RowData: every attribute of a row becomes a value under
        /// its name. Alerts and history come back the same way.
        /// </summary>
        internal static List<RowData> ParseRows(XmlNode data)
        {
            List<RowData> rows = new List<RowData>();
            foreach (XmlNode row in data.SelectNodes("ROW"))
            {
                RowData rowData = new RowData();
                foreach (XmlAttribute attribute in row.Attributes)
                    rowData.Data[attribute.Name] = attribute.Value;
                rows.Add(rowData);
            }
            return rows;
        }
    }
}
