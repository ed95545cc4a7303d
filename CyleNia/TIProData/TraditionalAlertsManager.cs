using System.Collections.Generic;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The alerts of the server's fixed categories (e.g. "tipro-RBI5"), as opposed to alerts of a config
    /// (IConnectionMaster.TraditionalAlertsManager). Windows subscribe to a category with a handler; the
    /// category is asked of the server once, while it has handlers, and each alert goes to every handler of
    /// its category as a message that ParseOneRow reads. A handler that joins after the server has answered
    /// asks it once more for itself, for the alerts that the earlier handlers got at first (the server sends
    /// each subscription the alerts in force, then the new ones). A lost connection subscribes again; a category the
    /// server refuses (not authorized) is dropped until subscribed again.
    /// <para>On the wire: command "traditional_alerts" with category, streaming. Each reply is
    /// &lt;API type="traditional_alerts"&gt; with a ROW for each alert, its fields as attributes (symbol,
    /// price, time ...); a ROW's XML is the message.</para>
    /// </summary>
    public class TraditionalAlertsManager
    {
        private class Subscription
        {
            public readonly List<TraditionalAlertHandler> Handlers = new List<TraditionalAlertHandler>();
            public TalkWithServer.CancelToken CancelToken;
            public bool Answered;
        }

        private readonly ISendManager _sendManager;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();

        public TraditionalAlertsManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// Sends the alerts of the category to the handler (on the connection's thread). A handler
        /// subscribed twice gets each alert twice.
        /// </summary>
        public void Subscribe(string category, TraditionalAlertHandler handler)
        {
            if (string.IsNullOrEmpty(category) || null == handler)
                return;
            TalkWithServer.CancelToken cancelToken = null;
            bool late;
            lock (_lock)
            {
                Subscription subscription;
                if (!_subscriptions.TryGetValue(category, out subscription))
                {
                    subscription = new Subscription();
                    _subscriptions[category] = subscription;
                }
                subscription.Handlers.Add(handler);
                if (null == subscription.CancelToken)
                {
                    cancelToken = new TalkWithServer.CancelToken();
                    subscription.CancelToken = cancelToken;
                }
                late = subscription.Answered && null == cancelToken;
            }
            if (null != cancelToken)
                Send(category, cancelToken);
            else if (late)
                SendOnce(category, handler);
        }

        /// <summary>
        /// Stops sending the category's alerts to the handler; the last handler gone ends the subscription.
        /// </summary>
        public void Unsubscribe(string category, TraditionalAlertHandler handler)
        {
            TalkWithServer.CancelToken cancelToken = null;
            lock (_lock)
            {
                Subscription subscription;
                if (null == category || !_subscriptions.TryGetValue(category, out subscription))
                    return;
                subscription.Handlers.Remove(handler);
                if (subscription.Handlers.Count > 0)
                    return;
                _subscriptions.Remove(category);
                cancelToken = subscription.CancelToken;
            }
            if (null != cancelToken)
                _sendManager.CancelMessage(cancelToken);
        }

        /// <summary>
        /// The fields of one alert message: each attribute of the ROW becomes a value under its name. A
        /// message that is not a ROW gives an empty row.
        /// </summary>
        public static RowData ParseOneRow(string message)
        {
            RowData row = new RowData();
            if (string.IsNullOrWhiteSpace(message))
                return row;
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(message);
            }
            catch (XmlException)
            {
                return row;
            }
            foreach (XmlAttribute attribute in document.DocumentElement.Attributes)
                row.Data[attribute.Name] = attribute.Value;
            return row;
        }

        private void Send(string category, TalkWithServer.CancelToken cancelToken)
        {
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "traditional_alerts", "category", category),
                (body, clientId) => OnResponse(category, cancelToken, body), true, null, cancelToken);
        }

        private void OnResponse(string category, TalkWithServer.CancelToken cancelToken, byte[] body)
        {
            List<TraditionalAlertHandler> handlers;
            lock (_lock)
            {
                Subscription subscription;
                if (!_subscriptions.TryGetValue(category, out subscription) || !ReferenceEquals(subscription.CancelToken, cancelToken))
                    return;
                handlers = new List<TraditionalAlertHandler>(subscription.Handlers);
            }
            if (null == body)
            {
                Send(category, cancelToken);
                return;
            }
            XmlNode api = XmlHelper.Get(body)?.DocumentElement;
            if (null == api || XmlHelper.Property(api, "type", "") != "traditional_alerts")
            {
                // Refused: the handlers stay, but nothing is asked until the category is subscribed again.
                lock (_lock)
                {
                    Subscription subscription;
                    if (_subscriptions.TryGetValue(category, out subscription) && ReferenceEquals(subscription.CancelToken, cancelToken))
                        subscription.CancelToken = null;
                }
                _sendManager.CancelMessage(cancelToken);
                return;
            }
            lock (_lock)
            {
                Subscription subscription;
                if (_subscriptions.TryGetValue(category, out subscription))
                    subscription.Answered = true;
            }
            foreach (XmlNode row in api.SelectNodes("ROW"))
                foreach (TraditionalAlertHandler handler in handlers)
                    handler(category, row.OuterXml);
        }

        /// <summary>
        /// The server's first answer to a request of the handler's own, to that handler only (while it is
        /// still subscribed); the request ends with it.
        /// </summary>
        private void SendOnce(string category, TraditionalAlertHandler handler)
        {
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "traditional_alerts", "category", category), (body, clientId) =>
            {
                _sendManager.CancelMessage(cancelToken);
                XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                Subscription subscription;
                lock (_lock)
                    if (null == api || !_subscriptions.TryGetValue(category, out subscription) || !subscription.Handlers.Contains(handler))
                        return;
                foreach (XmlNode row in api.SelectNodes("ROW"))
                    handler(category, row.OuterXml);
            }, true, null, cancelToken);
        }
    }
}
