using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Writes something that is not an ISaveLayout window (the main window, the symbol list
    /// window ...) into a layout; see LayoutManager.SpecialSaveLayout.
    /// </summary>
    public delegate void SaveLayout(XmlNode parent);
}
