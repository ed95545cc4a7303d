using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The IAiData of AiDataManager, on the program's connection (the one the windows use,
    /// registered under the empty name), else the first one made; without one nothing is sent. A request that gets no answer (a lost connection) is sent again.
    /// <para>On the wire, command ai_feed_command with subcommand
    /// ai_segments (answer &lt;API type="ai_segments"&gt; with SEGMENT CODE= NAME= children),
    /// ai_strategies and segment (answer &lt;API type="ai_strategies" segment= window_id=&gt; with
    /// STRATEGY children, passed on whole), and ai_subscribe with segment and window_id, streaming:
    /// each &lt;API type="ai_update" segment= epoch= window_id= historic="0|1"&gt; holds CSV trade
    /// records as its text, and &lt;API type="ai_refresh"&gt; asks for a reload.</para>
    /// </summary>
    internal class AiData : IAiData
    {
        private const string COMMAND = "ai_feed_command";
        private readonly string _segmentCode;
        private readonly string _windowId = Guid.NewGuid().ToString();
        private readonly object _lock = new object();
        private TalkWithServer.CancelToken _cancelToken;
        private Action<Action<IAiData, string, int, string, string>> _lastUpdate;

        /// <summary>
        /// The listeners of AiStrategiesReceived that have had no strategies since they began to
        /// listen. A window (re)starts listening before it asks, so the next answer goes to them
        /// only: one that holds the strategies already would add them again as new ones, and
        /// the feed's updates would then give it each trade a second time.
        /// </summary>
        private readonly List<Action<IAiData, string, string, string>> _awaitingStrategies = new List<Action<IAiData, string, string, string>>();

        /// <summary>
        /// The listeners of AiSegmentsReceived that have had no segments since they began to
        /// listen, in the same way: a window that has its segments already would drop its
        /// strategies and ask for them again when another window asks for the segments.
        /// </summary>
        private readonly List<Action<List<AiSegment>>> _awaitingSegments = new List<Action<List<AiSegment>>>();

        internal AiData(string segmentCode)
        {
            _segmentCode = segmentCode;
        }

        public event Action<List<AiSegment>> AiSegmentsReceived
        {
            add
            {
                lock (_lock)
                    _awaitingSegments.Add(value);
            }
            remove
            {
                lock (_lock)
                    _awaitingSegments.Remove(value);
            }
        }

        public event Action<IAiData, string, string, string> AiStrategiesReceived
        {
            add
            {
                lock (_lock)
                    _awaitingStrategies.Add(value);
            }
            remove
            {
                lock (_lock)
                    _awaitingStrategies.Remove(value);
            }
        }

        public event Action<IAiData, string, int, string, string> AiUpdateReceived;
        public event Action AiRefreshReceived;
        public event Action AiUpdateIfHistoric;

        private static ISendManager SendManager
        {
            get { return (CyleNia.TIProGUI.GuiEnvironment.FindConnectionMaster("") ?? ConnectionMaster.First)?.SendManager; }
        }

        public void RequestSegments()
        {
            ISendManager sendManager = SendManager;
            if (null == sendManager)
                return;
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "ai_segments"),
                (body, clientId) =>
                {
                    if (null == body)
                    {
                        RequestSegments();
                        return;
                    }
                    XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                    if (null == api || api.Property("type", "") != "ai_segments")
                        return;
                    List<AiSegment> segments = new List<AiSegment>();
                    foreach (XmlElement segment in api.Enum())
                        segments.Add(new AiSegment(segment.Property("NAME", ""), segment.Property("CODE", "")));
                    Each(TakeAwaiting(_awaitingSegments), handler => handler(segments));
                });
        }

        public void RequestStrategies(string segmentCode)
        {
            ISendManager sendManager = SendManager;
            if (null == sendManager)
                return;
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "ai_strategies",
                "segment", segmentCode, "window_id", _windowId),
                (body, clientId) =>
                {
                    if (null == body)
                    {
                        RequestStrategies(segmentCode);
                        return;
                    }
                    XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                    if (null == api || api.Property("type", "") != "ai_strategies")
                        return;
                    Each(TakeAwaiting(_awaitingStrategies), handler => handler(this, api.OuterXml, api.Property("segment", segmentCode), api.Property("window_id", _windowId)));
                });
        }

        public void SubscribeToUpdates(string segmentCode)
        {
            ISendManager sendManager = SendManager;
            if (null == sendManager)
                return;
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                if (null != _cancelToken)
                    return;
                _cancelToken = cancelToken;
            }
            Subscribe(sendManager, segmentCode, cancelToken);
        }

        public void UnsubscribeToUpdates()
        {
            // The feed is shared: the windows call this before they let go of their handlers, so
            // it ends when an update finds no handler left (see Subscribe).
            if (null == AiUpdateReceived)
                Stop();
        }

        private void Stop()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                cancelToken = _cancelToken;
                _cancelToken = null;
            }
            if (null != cancelToken)
                SendManager?.CancelMessage(cancelToken);
        }

        /// <summary>
        /// Hands the last update to the windows again (a new trade size changes what they show).
        /// </summary>
        internal void ResendLastUpdate()
        {
            Action<Action<IAiData, string, int, string, string>> update;
            lock (_lock)
                update = _lastUpdate;
            if (null != update)
                Each(AiUpdateReceived, update);
        }

        /// <summary>
        /// Tells the windows that show historical trades to load them again.
        /// </summary>
        internal void ReloadIfHistorical()
        {
            Each(AiUpdateIfHistoric, handler => handler());
        }

        /// <summary>
        /// The listeners that await an answer, all together; from now on they await none.
        /// </summary>
        private T TakeAwaiting<T>(List<T> awaiting) where T : class
        {
            lock (_lock)
            {
                Delegate all = Delegate.Combine(awaiting.Cast<Delegate>().ToArray());
                awaiting.Clear();
                return all as T;
            }
        }

        /// <summary>
        /// Calls each listener of a shared feed in turn: one that fails (a window closed while it
        /// still listened) does not keep the others from the news.
        /// </summary>
        private static void Each<T>(T handlers, Action<T> call) where T : class
        {
            Delegate all = handlers as Delegate;
            if (null == all)
                return;
            foreach (Delegate handler in all.GetInvocationList())
            {
                try
                {
                    call((T)(object)handler);
                }
                catch (Exception exception)
                {
                    CyleNia.TIProGUI.SupportUploadLogger.Log("AI feed: a listener failed: " + exception.Message);
                }
            }
        }

        private void Subscribe(ISendManager sendManager, string segmentCode, TalkWithServer.CancelToken cancelToken)
        {
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", COMMAND, "subcommand", "ai_subscribe",
                "segment", segmentCode, "window_id", _windowId),
                (body, clientId) =>
                {
                    lock (_lock)
                    {
                        if (!ReferenceEquals(cancelToken, _cancelToken))
                            return;
                    }
                    Action<IAiData, string, int, string, string> updateReceived = AiUpdateReceived;
                    if (null == updateReceived)
                    {
                        Stop();
                        return;
                    }
                    if (null == body)
                    {
                        Subscribe(sendManager, segmentCode, cancelToken);
                        return;
                    }
                    XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                    string type = api?.Property("type", "") ?? "";
                    if (type == "ai_refresh")
                    {
                        Each(AiRefreshReceived, handler => handler());
                    }
                    else if (type == "ai_update")
                    {
                        string csv = api.InnerText;
                        int epoch = api.Property("epoch", 0);
                        string segment = api.Property("segment", segmentCode);
                        string windowId = api.Property("window_id", _windowId);
                        Action<Action<IAiData, string, int, string, string>> update = handler => handler(this, csv, epoch, segment, windowId);
                        lock (_lock)
                            _lastUpdate = update;
                        Each(updateReceived, update);
                        if (api.Property("historic", 0) == 1)
                            Each(AiUpdateIfHistoric, handler => handler());
                    }
                }, true, null, cancelToken);
        }
    }
}
