using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Saves and restores the link channel of an ISymbolLinkingChannel window as the
    /// LINK_CHANNEL property of its layout node. A layout without one restores the default
    /// channel.
    /// </summary>
    public class SymbolLinking : ISymbolLinkingForOwner
    {
        private const string LINK_CHANNEL = "LINK_CHANNEL";

        private readonly ISymbolLinkingChannel _owner;

        public SymbolLinking(ISymbolLinkingChannel owner)
        {
            _owner = owner;
        }

        public void Save(XmlNode description)
        {
            XmlHelper.SetProperty(description, LINK_CHANNEL, _owner.GetLinkChannel());
        }

        public void Load(XmlNode description)
        {
            string channel = XmlHelper.Property(description, LINK_CHANNEL, SymbolLinkChannels.DefaultLinkChannel);
            if (!SymbolLinkChannels.Channels.ContainsKey(channel))
            {
                channel = SymbolLinkChannels.DefaultLinkChannel;
            }
            _owner.SetLinkChannel(channel);
        }
    }
}
