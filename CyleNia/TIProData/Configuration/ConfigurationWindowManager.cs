using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData.Configuration
{
    /// <summary>
    /// The alerts and filters the server offers for one kind of configuration, and a config read against
    /// them. LoadFromServer asks the server; once the answer is in, Loaded is true, FiltersInOrder and the
    /// alerts are filled in, CurrentSettings holds the config given, and the callback runs (on the
    /// connection's thread). Abandon drops a load that is no longer wanted.
    /// <para>On the wire: command "config_window" with type (the ConfigurationType's name) and config. The
    /// reply is &lt;API type="config_window"&gt; with &lt;FILTERS&gt;&lt;FILTER CODE="Price" DESCRIPTION="Price"
    /// LONG_DESCRIPTION="Price ($)" UNITS="$" /&gt;...&lt;/FILTERS&gt; and &lt;ALERTS&gt;&lt;ALERT CODE="NHP"
    /// DESCRIPTION="New high" FILTER_DESCRIPTION="..." /&gt;...&lt;/ALERTS&gt;, each in the server's order.</para>
    /// </summary>
    public class ConfigurationWindowManager
    {
        private readonly object _lock = new object();
        private readonly List<Alert> _alerts = new List<Alert>();
        private TalkWithServer.CancelToken _cancelToken;
        private ISendManager _sendManager;
        private IConnectionMaster _connectionMaster;
        private bool _abandoned;

        /// <summary>
        /// The kind of configuration last asked for.
        /// </summary>
        public ConfigurationType ConfigurationType { get; private set; }

        /// <summary>
        /// True once the server's definitions are in.
        /// </summary>
        public bool Loaded { get; private set; }

        /// <summary>
        /// The filters, in the order the server lists them; empty until Loaded.
        /// </summary>
        public List<Filter> FiltersInOrder { get; private set; } = new List<Filter>();

        /// <summary>
        /// The alert types, in the order the server lists them; empty until Loaded.
        /// </summary>
        public List<Alert> AlertsInOrder
        {
            get
            {
                lock (_lock)
                    return _alerts.ToList();
            }
        }

        /// <summary>
        /// The config given to LoadFromServer, read against the definitions; null until Loaded.
        /// </summary>
        public ConfigurationSettings CurrentSettings { get; private set; }

        /// <summary>
        /// True when the icons of every alert and filter (under its Min and Max keys) are asked of the
        /// connection's ImageCacheManager as soon as the definitions are in, so a window shows them at once.
        /// </summary>
        public bool PreloadImages { get; private set; }

        /// <summary>
        /// Asks the server for the alerts and filters of the configuration type. onLoaded gets this manager
        /// once they are in; onFailed, if given, gets it when the server could not answer. A null connection
        /// loads nothing.
        /// </summary>
        public void LoadFromServer(IConnectionMaster connectionMaster, ConfigurationType configurationType,
            Action<ConfigurationWindowManager> onLoaded, string config = null,
            Action<ConfigurationWindowManager> onFailed = null, bool preloadImages = true)
        {
            if (null == connectionMaster)
                return;
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                _cancelToken?.Cancel();
                _cancelToken = cancelToken;
                _sendManager = connectionMaster.SendManager;
                _connectionMaster = connectionMaster;
                _abandoned = false;
            }
            ConfigurationType = configurationType;
            PreloadImages = preloadImages;
            _sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", "config_window",
                    "type", configurationType.ToString(),
                    "config", config ?? ""),
                (body, clientId) => OnResponse(body, cancelToken, config, onLoaded, onFailed),
                false, null, cancelToken);
        }

        /// <summary>
        /// Drops a load still under way: its callback will not run.
        /// </summary>
        public void Abandon()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                _abandoned = true;
                cancelToken = _cancelToken;
                _cancelToken = null;
            }
            if (null != cancelToken)
                _sendManager?.CancelMessage(cancelToken);
        }

        /// <summary>
        /// The alert type with this code (e.g. "NHP"), or null.
        /// </summary>
        public Alert FindAlert(string internalCode)
        {
            lock (_lock)
                return _alerts.FirstOrDefault(a => a.InternalCode == internalCode);
        }

        /// <summary>
        /// The filter that a config key names: its minimum ("MinPrice"), its maximum ("MaxPrice") or its
        /// code ("Price"); null when none does.
        /// </summary>
        public Filter FindFilter(string key)
        {
            return FiltersInOrder.FirstOrDefault(f => f.MinCode == key || f.MaxCode == key)
                ?? FiltersInOrder.FirstOrDefault(f => f.InternalCode == key);
        }

        private void OnResponse(byte[] body, TalkWithServer.CancelToken cancelToken, string config,
            Action<ConfigurationWindowManager> onLoaded, Action<ConfigurationWindowManager> onFailed)
        {
            lock (_lock)
            {
                if (_abandoned || !ReferenceEquals(cancelToken, _cancelToken))
                    return;
                _cancelToken = null;
            }
            XmlNode api = null == body ? null : XmlHelper.Get(body)?.DocumentElement;
            if (null == api || XmlHelper.Property(api, "type", "") != "config_window")
            {
                onFailed?.Invoke(this);
                return;
            }
            List<Filter> filters = new List<Filter>();
            foreach (XmlNode node in api.SelectNodes("FILTERS/FILTER"))
            {
                filters.Add(new Filter
                {
                    InternalCode = XmlHelper.Property(node, "CODE", ""),
                    Description = XmlHelper.Property(node, "DESCRIPTION", ""),
                    LongDescription = XmlHelper.Property(node, "LONG_DESCRIPTION", XmlHelper.Property(node, "DESCRIPTION", "")),
                    Units = XmlHelper.Property(node, "UNITS", "")
                });
            }
            List<Alert> alerts = new List<Alert>();
            foreach (XmlNode node in api.SelectNodes("ALERTS/ALERT"))
            {
                alerts.Add(new Alert
                {
                    InternalCode = XmlHelper.Property(node, "CODE", ""),
                    Description = XmlHelper.Property(node, "DESCRIPTION", ""),
                    FilterDescription = XmlHelper.Property(node, "FILTER_DESCRIPTION", "")
                });
            }
            lock (_lock)
            {
                _alerts.Clear();
                _alerts.AddRange(alerts);
            }
            FiltersInOrder = filters;
            CurrentSettings = new ConfigurationSettings(this, config);
            Loaded = true;
            ImageCacheManager images = PreloadImages ? _connectionMaster?.ImageCacheManager : null;
            if (null != images)
            {
                foreach (Alert alert in alerts)
                    images.GetAlert(alert.InternalCode);
                foreach (Filter filter in filters)
                {
                    images.GetFilter(filter.MinCode);
                    images.GetFilter(filter.MaxCode);
                }
            }
            onLoaded?.Invoke(this);
        }
    }
}
