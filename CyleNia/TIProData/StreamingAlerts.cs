using System.Collections.Generic;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// A subscription to the alerts of one config ("Sh_NHP=on&amp;MinPrice=5&amp;show0=D_Symbol..."), made by
    /// StreamingAlertsManager.GetAlerts. After Start, StreamingAlertsConfig comes once the columns are known,
    /// and StreamingAlertsData with every batch of new alerts, until Stop. A lost connection subscribes again.
    /// <para>On the wire: command "alerts" with collaborate and save_to_mru, streaming; each reply is &lt;API&gt;
    /// with an optional METADATA and a DATA of ROWs (as for TopListRequest), each row an alert with SYMBOL,
    /// TYPE, DESCRIPTION, TIME and its columns.</para>
    /// </summary>
    public class StreamingAlerts
    {
        private readonly ISendManager _sendManager;
        private readonly bool _saveToMru;
        private readonly object _lock = new object();
        private TalkWithServer.CancelToken _cancelToken;

        internal StreamingAlerts(ISendManager sendManager, string config, bool saveToMru)
        {
            _sendManager = sendManager;
            Config = config ?? "";
            _saveToMru = saveToMru;
        }

        /// <summary>
        /// The alert config.
        /// </summary>
        public string Config { get; }

        /// <summary>
        /// The columns of the alerts; empty until StreamingAlertsConfig.
        /// </summary>
        public List<ColumnInfo> Columns { get; private set; } = new List<ColumnInfo>();

        /// <summary>
        /// True between Start and Stop.
        /// </summary>
        public bool Active
        {
            get
            {
                lock (_lock)
                    return null != _cancelToken;
            }
        }

        /// <summary>
        /// New alerts.
        /// </summary>
        public event StreamingAlertsDataHandler StreamingAlertsData;

        /// <summary>
        /// The columns are known.
        /// </summary>
        public event StreamingAlertsConfigHandler StreamingAlertsConfig;

        /// <summary>
        /// Subscribes; does nothing while already subscribed.
        /// </summary>
        public void Start()
        {
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                if (null != _cancelToken)
                    return;
                _cancelToken = cancelToken;
            }
            Subscribe(cancelToken);
        }

        /// <summary>
        /// Ends the subscription; no event comes after this returns.
        /// </summary>
        public void Stop()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                cancelToken = _cancelToken;
                _cancelToken = null;
            }
            if (null != cancelToken)
                _sendManager.CancelMessage(cancelToken);
        }

        private void Subscribe(TalkWithServer.CancelToken cancelToken)
        {
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "alerts",
                    "collaborate", Config,
                    "save_to_mru", _saveToMru),
                (body, clientId) => OnResponse(body, cancelToken), true, null, cancelToken);
        }

        private void OnResponse(byte[] body, TalkWithServer.CancelToken cancelToken)
        {
            lock (_lock)
            {
                if (!ReferenceEquals(cancelToken, _cancelToken))
                    return;
            }
            if (null == body)
            {
                // The connection was lost: the same token subscribes again once it is back.
                Subscribe(cancelToken);
                return;
            }
            XmlNode api = XmlHelper.Get(body)?.DocumentElement;
            if (null == api)
                return;
            XmlNode metaData = api.SelectSingleNode("METADATA");
            if (null != metaData)
            {
                Columns = TopListInfo.FromXml(metaData).Columns;
                StreamingAlertsConfig?.Invoke(this);
            }
            XmlNode data = api.SelectSingleNode("DATA");
            if (null != data)
            {
                List<RowData> rows = TopListRequest.ParseRows(data);
                if (rows.Count > 0)
                    StreamingAlertsData?.Invoke(rows, this);
            }
        }
    }
}
