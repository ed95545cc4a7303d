using System;
using System.Threading;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The market snapshot feed: the market's breadth (see MarketSnapshotWindows), pushed by the server
    /// while subscribed. Subscribe starts it; SnapshotReceived gets each push on the connection's thread;
    /// HeartBeat renews the subscription every HEART_BEAT_MS and reports on it; Dispose ends it. A lost
    /// connection subscribes again.
    /// <para>On the wire: command "market_snapshot" with subcommand subscribe (subscription_id,
    /// streaming) or heartbeat (subscription_id). A push is &lt;API type="market_snapshot" AS_OF="time_t"
    /// MARKET_STATE="open"&gt; with a WINDOW NAME="session", "last15m" or "last5m" for each stretch it has
    /// figures for (BULLISH_PERCENT, BEARISH_PERCENT, NEW_HIGHS, NEW_LOWS). A heartbeat's answer is
    /// &lt;API type="market_snapshot_heartbeat" ACTIVE="1"&gt; (0 when the server had dropped the
    /// subscription).</para>
    /// </summary>
    public class MarketSnapshotFeedManager : IDisposable
    {
        /// <summary>
        /// How often the subscription is renewed.
        /// </summary>
        public const int HEART_BEAT_MS = 30000;

        private readonly ISendManager _sendManager;
        private readonly object _lock = new object();
        private readonly string _subscriptionId = Guid.NewGuid().ToString("N");
        private TalkWithServer.CancelToken _cancelToken;
        private Timer _heartBeatTimer;
        private bool _disposed;

        public MarketSnapshotFeedManager(IConnectionMaster connectionMaster)
        {
            _sendManager = connectionMaster.SendManager;
        }

        /// <summary>
        /// A push of the feed.
        /// </summary>
        public event Action<MarketSnapshotPayload> SnapshotReceived;

        /// <summary>
        /// The subscription's heartbeat.
        /// </summary>
        public MarketSnapshotHeartBeat HeartBeat { get; } = new MarketSnapshotHeartBeat();

        /// <summary>
        /// Starts the feed; does nothing while it runs or after Dispose.
        /// </summary>
        public void Subscribe()
        {
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                if (_disposed || null != _cancelToken)
                    return;
                _cancelToken = cancelToken;
                if (null == _heartBeatTimer)
                    _heartBeatTimer = new Timer(state => SendHeartBeat(), null, HEART_BEAT_MS, HEART_BEAT_MS);
            }
            Send(cancelToken);
        }

        /// <summary>
        /// Ends the feed; no event comes after this returns.
        /// </summary>
        public void Dispose()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                _disposed = true;
                cancelToken = _cancelToken;
                _cancelToken = null;
                _heartBeatTimer?.Dispose();
                _heartBeatTimer = null;
            }
            if (null != cancelToken)
                _sendManager.CancelMessage(cancelToken);
        }

        private void Send(TalkWithServer.CancelToken cancelToken)
        {
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "market_snapshot", "subcommand", "subscribe", "subscription_id", _subscriptionId),
                (body, clientId) => OnPush(body, cancelToken), true, null, cancelToken);
        }

        private bool IsCurrent(TalkWithServer.CancelToken cancelToken)
        {
            lock (_lock)
                return !_disposed && ReferenceEquals(cancelToken, _cancelToken);
        }

        private void OnPush(byte[] body, TalkWithServer.CancelToken cancelToken)
        {
            if (!IsCurrent(cancelToken))
                return;
            if (null == body)
            {
                Send(cancelToken);
                return;
            }
            XmlNode api = XmlHelper.Get(body)?.DocumentElement;
            if (null == api || XmlHelper.Property(api, "type", "") != "market_snapshot")
                return;
            MarketSnapshotPayload payload = new MarketSnapshotPayload
            {
                MarketState = XmlHelper.Property(api, "MARKET_STATE", ""),
            };
            long asOf = XmlHelper.Property(api, "AS_OF", -1L);
            if (asOf >= 0)
                payload.AsOf = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(asOf);
            MarketSnapshotWindows windows = new MarketSnapshotWindows();
            foreach (XmlNode node in api.SelectNodes("WINDOW"))
            {
                MarketSnapshotWindow window = new MarketSnapshotWindow
                {
                    BullishPercent = Number(node, "BULLISH_PERCENT"),
                    BearishPercent = Number(node, "BEARISH_PERCENT"),
                    NewHighs = Number(node, "NEW_HIGHS"),
                    NewLows = Number(node, "NEW_LOWS"),
                };
                switch (XmlHelper.Property(node, "NAME", ""))
                {
                    case "session":
                        windows.Session = window;
                        payload.HasData = true;
                        break;
                    case "last15m":
                        windows.Last15m = window;
                        payload.HasData = true;
                        break;
                    case "last5m":
                        windows.Last5m = window;
                        payload.HasData = true;
                        break;
                }
            }
            if (payload.HasData)
                payload.Data = windows;
            SnapshotReceived?.Invoke(payload);
        }

        private void SendHeartBeat()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
                cancelToken = _cancelToken;
            if (null == cancelToken)
                return;
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "market_snapshot", "subcommand", "heartbeat", "subscription_id", _subscriptionId),
                (body, clientId) =>
                {
                    XmlNode api = null == body ? null : XmlHelper.Get(body)?.DocumentElement;
                    if (null == api || !IsCurrent(cancelToken))
                        return;
                    if (XmlHelper.Property(api, "ACTIVE", 0) == 1)
                    {
                        HeartBeat.OnAcknowledged(_subscriptionId);
                        return;
                    }
                    // The server dropped the subscription: a new one replaces it.
                    TalkWithServer.CancelToken fresh = new TalkWithServer.CancelToken();
                    lock (_lock)
                    {
                        if (!ReferenceEquals(cancelToken, _cancelToken))
                            return;
                        _cancelToken = fresh;
                    }
                    _sendManager.CancelMessage(cancelToken);
                    HeartBeat.OnLost(_subscriptionId);
                    Send(fresh);
                });
        }

        private static double? Number(XmlNode node, string name)
        {
            double value;
            return ServerFormats.TryParse(XmlHelper.Property(node, name, ""), out value) ? value : (double?)null;
        }
    }
}
