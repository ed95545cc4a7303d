using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The past alerts of a HistoryRequest, made by HistoryManager.GetHistory. Start sends the request:
    /// HistoryStatus says Active, HistoryData brings the alerts, and HistoryStatus says Completed when all have
    /// come (or Stopped when the connection was lost).
    /// <para>On the wire: command "alert_history" with collaborate, start_time and end_time (time_t, empty
    /// for none) and max_count. The reply is &lt;API COMPLETE="1"&gt; with a DATA of ROWs.</para>
    /// </summary>
    public class History
    {
        private readonly ISendManager _sendManager;
        private readonly HistoryRequest _request;
        private readonly TalkWithServer.CancelToken _cancelToken = new TalkWithServer.CancelToken();

        internal History(ISendManager sendManager, HistoryRequest request)
        {
            _sendManager = sendManager;
            _request = request;
        }

        /// <summary>
        /// Where the request stands.
        /// </summary>
        public HistoryDisposition HistoryDisposition { get; private set; } = HistoryDisposition.NotStarted;

        /// <summary>
        /// A batch of past alerts.
        /// </summary>
        public event HistoryDataHandler HistoryData;

        /// <summary>
        /// HistoryDisposition changed.
        /// </summary>
        public event HistoryStatusHandler HistoryStatus;

        /// <summary>
        /// Sends the request; only the first call does anything.
        /// </summary>
        public void Start()
        {
            if (HistoryDisposition != HistoryDisposition.NotStarted)
                return;
            SetDisposition(HistoryDisposition.Active);
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "alert_history",
                    "collaborate", _request.Config ?? "",
                    "start_time", ServerFormats.ToTimeT(_request.StartTime),
                    "end_time", ServerFormats.ToTimeT(_request.EndTime),
                    "max_count", _request.MaxCount),
                OnResponse, false, null, _cancelToken);
        }

        /// <summary>
        /// Stops a request that is still running; no event comes after this returns.
        /// </summary>
        public void Stop()
        {
            _sendManager.CancelMessage(_cancelToken);
            if (HistoryDisposition == HistoryDisposition.Active || HistoryDisposition == HistoryDisposition.NotStarted)
                HistoryDisposition = HistoryDisposition.Stopped;
        }

        private void OnResponse(byte[] body, object clientId)
        {
            XmlNode api = null == body ? null : XmlHelper.Get(body)?.DocumentElement;
            XmlNode data = api?.SelectSingleNode("DATA");
            if (null != data)
                HistoryData?.Invoke(TopListRequest.ParseRows(data), this);
            SetDisposition(XmlHelper.Property(api, "COMPLETE", 0) == 1 ? HistoryDisposition.Completed : HistoryDisposition.Stopped);
        }

        private void SetDisposition(HistoryDisposition disposition)
        {
            HistoryDisposition = disposition;
            HistoryStatus?.Invoke(this);
        }
    }
}
