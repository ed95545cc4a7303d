using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Keeps a window's link channel in its layout (see SymbolLinking).
    /// </summary>
    public interface ISymbolLinkingForOwner
    {
        /// <summary>Writes the owner's link channel into its layout node.</summary>
        void Save(XmlNode description);

        /// <summary>Gives the owner the link channel saved in its layout node.</summary>
        void Load(XmlNode description);
    }
}
