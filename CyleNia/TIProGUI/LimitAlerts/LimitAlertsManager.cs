using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// The user's price alerts, kept on the server. Add, Delete and RequestList change or ask for
    /// them; StartListening asks the server to tell when one goes off. Every message from the
    /// server comes to MessageReceived (on the connection's thread); the receiver hands it back to
    /// HandleMessage (on its own thread), which brings Alerts up to date and then raises
    /// MessageProcessed.
    /// <para>On the wire: command "limit_alert_command" with subcommand "add" (symbol, price,
    /// long, strategy), "delete" (id), "list", each answered with the list, and "listen"
    /// (streaming), answered whenever alerts go off. Each reply is &lt;API type="limit_alert"
    /// subtype="list" or "alert"&gt; with a LIMIT_ALERT for each alert (LimitAlert).</para>
    /// </summary>
    public class LimitAlertsManager
    {
        private const string COMMAND = "limit_alert_command";

        private readonly IConnectionMaster _connectionMaster;
        private readonly object _lock = new object();
        private List<LimitAlert> _alerts = new List<LimitAlert>();
        private TalkWithServer.CancelToken _listening;

        public LimitAlertsManager(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        /// <summary>A message came from the server (on the connection's thread).</summary>
        public event LimitAlertMessageReceivedHandler MessageReceived;

        /// <summary>HandleMessage took a message into Alerts.</summary>
        public event LimitAlertMessageReceivedHandler MessageProcessed;

        /// <summary>The user's alerts as last heard from the server.</summary>
        public List<LimitAlert> Alerts
        {
            get
            {
                lock (_lock)
                {
                    return new List<LimitAlert>(_alerts);
                }
            }
        }

        /// <summary>
        /// Asks the server to tell when alerts go off, and for the list of alerts. Listening again
        /// ends the earlier request, so each alert is told once.
        /// </summary>
        public void StartListening()
        {
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken old;
            lock (_lock)
            {
                old = _listening;
                _listening = cancelToken;
            }
            if (null != old)
                _connectionMaster.SendManager.CancelMessage(old);
            Listen(cancelToken);
            RequestList();
        }

        /// <summary>Stops the server's telling of alerts that go off.</summary>
        public void StopListening()
        {
            TalkWithServer.CancelToken old;
            lock (_lock)
            {
                old = _listening;
                _listening = null;
            }
            if (null != old)
                _connectionMaster.SendManager.CancelMessage(old);
        }

        /// <summary>
        /// Sets an alert: long goes off when the price rises to price, short when it falls to it.
        /// </summary>
        public void Add(string symbol, double price, bool isLong, string moneyMachineStrategy = "")
        {
            Send(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "add", "symbol", symbol,
                "price", price.ToString(CultureInfo.InvariantCulture), "long", isLong ? "1" : "0",
                "strategy", moneyMachineStrategy ?? ""));
        }

        /// <summary>Removes an alert.</summary>
        public void Delete(LimitAlert alert)
        {
            if (null != alert)
                Send(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "delete", "id", alert.Id));
        }

        /// <summary>Asks for the user's alerts.</summary>
        public void RequestList()
        {
            Send(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "list"));
        }

        /// <summary>
        /// Takes a message of MessageReceived into Alerts: a list replaces them, alerts that went
        /// off replace the alerts of the same id. Then raises MessageProcessed.
        /// </summary>
        public void HandleMessage(string type, XmlNode message)
        {
            if (null == message)
                return;
            List<LimitAlert> received = message.SelectNodes("LIMIT_ALERT").Cast<XmlNode>().Select(LimitAlert.FromXml).ToList();
            lock (_lock)
            {
                if (type == "list")
                {
                    _alerts = received;
                }
                else
                {
                    List<LimitAlert> alerts = new List<LimitAlert>(_alerts);
                    foreach (LimitAlert alert in received)
                    {
                        int index = alerts.FindIndex(a => a.Id == alert.Id);
                        if (index < 0)
                            alerts.Add(alert);
                        else
                            alerts[index] = alert;
                    }
                    _alerts = alerts;
                }
            }
            MessageProcessed?.Invoke(type, message);
        }

        private void Listen(TalkWithServer.CancelToken cancelToken)
        {
            _connectionMaster.SendManager.SendMessage(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "listen"),
                (body, clientId) =>
                {
                    lock (_lock)
                    {
                        if (!ReferenceEquals(_listening, cancelToken))
                            return;
                    }
                    if (null == body)
                    {
                        // The connection was lost: listen again on the new one.
                        Listen(cancelToken);
                        return;
                    }
                    OnResponse(body);
                }, true, null, cancelToken);
        }

        private void Send(Dictionary<string, byte[]> message)
        {
            _connectionMaster.SendManager.SendMessage(message, (body, clientId) =>
            {
                if (null != body)
                    OnResponse(body);
            });
        }

        private void OnResponse(byte[] body)
        {
            XmlNode api = XmlHelper.Get(body)?.DocumentElement;
            if (null == api || api.Property("type", "") != "limit_alert")
                return;
            MessageReceived?.Invoke(api.Property("subtype", ""), api);
        }
    }
}
