using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The channels on which windows send symbols to each other, each with the colour that marks
    /// its windows. A window sends on one channel and the windows listening on that channel
    /// follow (GuiEnvironment.sendSymbolToExternalConnector). DockWindowChannel links only the
    /// windows inside the same dock window.
    /// </summary>
    public static class SymbolLinkChannels
    {
        public const string DefaultLinkChannel = "Default";
        public const string DockWindowChannel = "Dock Window";

        private static Dictionary<string, Color> _channels = DefaultChannels();

        /// <summary>
        /// The channels by name, in menu order, with their colours.
        /// </summary>
        public static Dictionary<string, Color> Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Takes the channels of the configuration (GUI_LIB SYMBOL_LINKING_CHANNELS, one
        /// CHANNEL a channel with NAME and COLOR attributes) after the built-in ones. The default
        /// and the dock window channels are always there.
        /// </summary>
        public static void LoadChannels()
        {
            Dictionary<string, Color> channels = DefaultChannels();
            List<XmlNode> configured = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "GUI_LIB"), "SYMBOL_LINKING_CHANNELS");
            foreach (XmlElement channel in XmlHelper.Enum(configured).Where(node => node.Name == "CHANNEL"))
            {
                string name = XmlHelper.Property(channel, "NAME", "");
                string colorName = XmlHelper.Property(channel, "COLOR", "");
                Color color = string.IsNullOrEmpty(colorName) ? Color.Empty : ColorTranslator.FromHtml(colorName);
                if (name != "" && !color.IsEmpty)
                {
                    channels[name] = color;
                }
            }
            _channels = channels;
        }

        /// <summary>
        /// The colour of a channel; the default channel's colour for an unknown name.
        /// </summary>
        public static Color ColorOf(string channel)
        {
            Color color;
            return channel != null && _channels.TryGetValue(channel, out color) ? color : _channels[DefaultLinkChannel];
        }

        private static Dictionary<string, Color> DefaultChannels()
        {
            return new Dictionary<string, Color>
            {
                { DefaultLinkChannel, Color.White },
                { "Red", Color.Red },
                { "Green", Color.LimeGreen },
                { "Blue", Color.DodgerBlue },
                { "Yellow", Color.Gold },
                { "Purple", Color.MediumPurple },
                { "Orange", Color.Orange },
                { DockWindowChannel, Color.LightGray }
            };
        }
    }
}
