using System.Globalization;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One OddsMaker backtest of an OddsMakerRequest, made by OddsMakerManager.GetOddsMaker. Start sends it:
    /// OddsMakerStatus says Active, OddsMakerProgressXml tells how far it has come (when the request's XmlMode
    /// is set), OddsMakerCSV brings the trades (when its RequestCsvFile is set), and OddsMakerStatus says
    /// Completed at the end, or Stopped when the server refused the test or the connection was lost. The
    /// events come on the connection's thread.
    /// <para>The CSV has a header row and one row a trade: Symbol, Entry Time, Entry Price, Exit Time, Exit
    /// Price, Exit Reason (target, stop or timeout), Profit $ and Profit % (the gain of one share, in the
    /// trade's direction). Times are the exchange's, written yyyy-MM-dd HH:mm:ss; numbers are invariant.</para>
    /// <para>On the wire: command "oddsmaker", streaming, with the request's fields (entry_condition,
    /// success_direction_up, days_of_test, skip_days, entry_time_start, entry_time_end, location,
    /// success_type_percent, success_min_move, profit_target, use_target_filter, target_filter, stop_loss,
    /// use_stop_filter, stop_filter, stop_loss_wiggle, timeout_type, timeout_minutes, before_close_minutes,
    /// at_open_days, at_close_days, exit_condition_type, exit_condition_alert,
    /// exit_condition_trailing_stop, xml_mode, request_csv_file). Each reply is &lt;API type="oddsmaker"&gt;
    /// with a PROGRESS node, a CSV node whose text is the CSV, or COMPLETE="1".</para>
    /// </summary>
    public class OddsMaker
    {
        private readonly ISendManager _sendManager;
        private readonly OddsMakerRequest _request;
        private readonly TalkWithServer.CancelToken _cancelToken = new TalkWithServer.CancelToken();
        private readonly object _lock = new object();

        internal OddsMaker(ISendManager sendManager, OddsMakerRequest request)
        {
            _sendManager = sendManager;
            _request = request;
        }

        /// <summary>
        /// Where the test stands.
        /// </summary>
        public OddsMakerDisposition OddsMakerDisposition { get; private set; } = OddsMakerDisposition.NotStarted;

        /// <summary>
        /// Progress of the test.
        /// </summary>
        public event OddsMakerProgressXmlHandler OddsMakerProgressXml;

        /// <summary>
        /// The trades of the test.
        /// </summary>
        public event OddsMakerCSVHandler OddsMakerCSV;

        /// <summary>
        /// OddsMakerDisposition changed.
        /// </summary>
        public event OddsMakerStatusHandler OddsMakerStatus;

        /// <summary>
        /// True when Start would send the test: it has not been started and it has entry alerts.
        /// </summary>
        public bool CanStart()
        {
            return OddsMakerDisposition == OddsMakerDisposition.NotStarted && null != _request
                && !string.IsNullOrWhiteSpace(_request.EntryCondition);
        }

        /// <summary>
        /// Sends the test; does nothing unless CanStart.
        /// </summary>
        public void Start()
        {
            if (!CanStart())
                return;
            SetDisposition(OddsMakerDisposition.Active);
            OddsMakerRequest r = _request;
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "oddsmaker",
                    "entry_condition", r.EntryCondition,
                    "success_direction_up", r.SuccessDirectionUp,
                    "days_of_test", r.DaysOfTest,
                    "skip_days", r.SkipDays,
                    "entry_time_start", r.EntryTimeStart,
                    "entry_time_end", r.EntryTimeEnd,
                    "location", r.Location.ToString(),
                    "success_type_percent", r.SuccessTypePercent,
                    "success_min_move", r.SuccessMinMove,
                    "profit_target", Number(r.ProfitTarget),
                    "use_target_filter", r.UseTargetFilter,
                    "target_filter", r.TargetFilter,
                    "stop_loss", Number(r.StopLoss),
                    "use_stop_filter", r.UseStopFilter,
                    "stop_filter", r.StopFilter,
                    "stop_loss_wiggle", r.StopLossWiggle,
                    "timeout_type", r.TimeoutType.ToString(),
                    "timeout_minutes", r.TimeoutMinutes,
                    "before_close_minutes", r.BeforeCloseMinutes,
                    "at_open_days", r.AtOpenDays,
                    "at_close_days", r.AtCloseDays,
                    "exit_condition_type", r.ExitConditionType.ToString(),
                    "exit_condition_alert", r.ExitConditionAlert,
                    "exit_condition_trailing_stop", r.ExitConditionTrailingStop,
                    "xml_mode", r.XmlMode,
                    "request_csv_file", r.RequestCsvFile),
                OnResponse, true, null, _cancelToken);
        }

        /// <summary>
        /// Stops a running test; no event comes after this returns.
        /// </summary>
        public void Stop()
        {
            _sendManager.CancelMessage(_cancelToken);
            lock (_lock)
            {
                if (OddsMakerDisposition == OddsMakerDisposition.Active || OddsMakerDisposition == OddsMakerDisposition.NotStarted)
                    OddsMakerDisposition = OddsMakerDisposition.Stopped;
            }
        }

        private void OnResponse(byte[] body, object clientId)
        {
            XmlNode api = null == body ? null : XmlHelper.Get(body)?.DocumentElement;
            if (null == api || XmlHelper.Property(api, "type", "") != "oddsmaker")
            {
                _sendManager.CancelMessage(_cancelToken);
                SetDisposition(OddsMakerDisposition.Stopped);
                return;
            }
            XmlNode progress = api.SelectSingleNode("PROGRESS");
            if (null != progress)
                OddsMakerProgressXml?.Invoke(progress, this);
            XmlNode csv = api.SelectSingleNode("CSV");
            if (null != csv)
                OddsMakerCSV?.Invoke(csv.InnerText, this);
            if (XmlHelper.Property(api, "COMPLETE", 0) == 1)
            {
                // The test is over: the streaming request is closed at both ends.
                _sendManager.CancelMessage(_cancelToken);
                SetDisposition(OddsMakerDisposition.Completed);
            }
        }

        private void SetDisposition(OddsMakerDisposition disposition)
        {
            lock (_lock)
            {
                if (OddsMakerDisposition == disposition || OddsMakerDisposition == OddsMakerDisposition.Stopped && disposition != OddsMakerDisposition.Active)
                    return;
                OddsMakerDisposition = disposition;
            }
            OddsMakerStatus?.Invoke(this);
        }

        private static string Number(double? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }
    }
}
