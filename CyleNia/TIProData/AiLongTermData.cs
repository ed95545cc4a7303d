/*
 * Keeps one streaming server subscription for a long-term AI feed and passes each answer's CSV
 * text to the AiLongTermUpdateReceived listeners. SubscribeToUpdates stores a fresh cancel token
 * under the lock, and only a call made while none is stored sends. The callback drops every answer
 * whose token is no longer the stored one. Answers after UnsubscribeToUpdates, or to a replaced
 * subscription, are therefore ignored.
 */
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The IAiLongTermData of AiLongTermManager, on the first connection (ConnectionMaster.First);
    /// without one nothing is sent. A lost connection subscribes again.
    /// <para>On the wire: the feed's own command (the global setting AI_LONG_TERM/AI_LONG_TERM_COMMAND,
    /// "ai_long_term" by default) with window_id, streaming. Each answer is &lt;API type="ai_long_term"
    /// WINDOW_ID=".."&gt; whose CSV child holds the trades.</para>
    /// </summary>
    internal class AiLongTermData : IAiLongTermData
    {
        private readonly string _command;
        private readonly object _lock = new object();
        /// <summary>
        /// Null when not subscribed; its identity marks the current subscription.
        /// </summary>
        private TalkWithServer.CancelToken _cancelToken;

        internal AiLongTermData(string command)
        {
            // A null command is kept as "".
            _command = command ?? "";
        }

        public event AiLongTermUpdateReceivedHandler AiLongTermUpdateReceived;

        public void SubscribeToUpdates()
        {
            ISendManager sendManager = ConnectionMaster.First?.SendManager;
            if (null == sendManager)
                return;
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                // A second call while subscribed does nothing; the one stream serves all
                // listeners.
                if (null != _cancelToken)
                    return;
                _cancelToken = cancelToken;
            }
            Subscribe(sendManager, cancelToken);
        }

        public void UnsubscribeToUpdates()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                // Cleared under the lock, so an answer racing with this call fails the check in
                // Subscribe.
                cancelToken = _cancelToken;
                _cancelToken = null;
            }
            if (null != cancelToken)
                ConnectionMaster.First?.SendManager.CancelMessage(cancelToken);
        }

        private void Subscribe(ISendManager sendManager, TalkWithServer.CancelToken cancelToken)
        {
            // Streaming is true and the token is passed, so CancelMessage can end the request.
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", _command, "window_id", _command),
                (body, clientId) =>
                {
                    lock (_lock)
                    {
                        if (!ReferenceEquals(cancelToken, _cancelToken))
                            return;
                    }
                    // A null body is resent with the same token, which stays current, so the feed
                    // resumes.
                    if (null == body)
                    {
                        Subscribe(sendManager, cancelToken);
                        return;
                    }
                    XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                    // An answer with no CSV child raises no event.
                    XmlNode csv = api?.SelectSingleNode("CSV");
                    if (null != csv)
                        AiLongTermUpdateReceived?.Invoke(this, csv.InnerText, XmlHelper.Property(api, "WINDOW_ID", _command));
                }, true, null, cancelToken);
        }
    }
}
