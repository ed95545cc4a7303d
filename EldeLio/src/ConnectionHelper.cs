/*
 * Builds a map from connection names to connection factories out of the CONNECTION nodes in the
 * application settings. It then picks which one to use from the name stored in the user's
 * settings. Each node becomes a WebSocket, HTTP or TCP/IP factory depending on its flags.
 * FindSavedConnection falls back to any configured entry, then to the default host and port.
 * SaveConnection only records a name, and UpdateConnection only replaces factories that the
 * constructor already created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// Helps with connection setup. Includes reading the settings and serializing the user's choice.
    /// </summary>
    public class ConnectionHelper
    {
        public ConnectionHelper(ConfigSettings userSettings, List<XmlNode> applicationSettings)    
        {
            _userSettings = userSettings;
            // Each node is keyed by its TEXT value, defaulting to "Primary", so two nodes with the
            // same name leave only the later one in the map.
            foreach (var node in XmlHelper.Enum(XmlHelper.Node(applicationSettings, "CONNECTION")))
            {
                IConnectionFactory factory;
                // The WebSocket flag is tested first, so a node that sets both tunnel flags gets a
                // WebSocket factory.
                if (XmlHelper.Property(node, "WEBSOCKET_TUNNEL", false))
                {
                    factory = new WebSocketConnectionFactory(XmlHelper.Property(node, "URL", null));

                }
                else if (XmlHelper.Property(node, "HTTP_TUNNEL", false))
                {
                    factory = new HttpConnectionFactory(XmlHelper.Property(node, "URL", null));

                }
                else
                {
                    factory = new TcpIpConnectionFactory(XmlHelper.Property(node, "HOST_NAME", GuiEnvironment.DEFAULT_CONECCTION_HOST), XmlHelper.Property(node, "PORT", GuiEnvironment.DEFAULT_CONECCTION_PORT));
                }
                var name = XmlHelper.Property(node, "TEXT", "Primary");
                _connections[name] = factory;
            }
        }

        public IConnectionFactory FindSavedConnection() {

            var saved = _userSettings.ConnectionName;
            if (_connections.ContainsKey(saved)) {
                return _connections[saved];
            }
            // This runs only when the saved name is not configured, and it returns whichever entry
            // the dictionary enumerates first.
            foreach (var entry in _connections.ToList()) {

                return entry.Value;
            }

            // Reached only when no CONNECTION nodes were configured at all.
            return new TcpIpConnectionFactory(GuiEnvironment.DEFAULT_CONECCTION_HOST, GuiEnvironment.DEFAULT_CONECCTION_PORT);
        }

        public Dictionary<string, IConnectionFactory> Connections {
            get {
                return _connections;
            }
        }

        public void SaveConnection(string name) {
            _userSettings.ConnectionName = name;
        }

        /// <summary>
        /// Names not already present are ignored, so this cannot add new connections.
        /// </summary>
        public void UpdateConnection(string connectionName, IConnectionFactory connectionFactory) {
            if (_connections.ContainsKey(connectionName)) {
                _connections[connectionName] = connectionFactory;
            }
        }

        private ConfigSettings _userSettings;
        private Dictionary<string, IConnectionFactory> _connections = new Dictionary<string, IConnectionFactory>();
    }
}
