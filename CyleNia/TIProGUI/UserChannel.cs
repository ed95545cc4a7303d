using System.Drawing;
using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One of the channels the user set up for the channel bar (GuiEnvironment.UserChannelList):
    /// its node of the user's custom_channels.xml, and the image that the main window fetches
    /// for it (channel_image_N.png) once the list is loaded.
    /// </summary>
    public class UserChannel
    {
        public UserChannel(XmlNode settings)
        {
            Settings = settings;
        }

        /// <summary>The channel's node of custom_channels.xml.</summary>
        public XmlNode Settings { get; }

        /// <summary>The channel's image; null until it arrives, or when the user has none.</summary>
        public Image baseImage { get; set; }
    }
}
