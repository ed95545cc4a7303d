using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that LayoutManager.SaveAll writes into a layout. Its restore rule is registered
    /// with LayoutManager.AddRestoreRule under the same FORM_TYPE.
    /// </summary>
    public interface ISaveLayout
    {
        /// <summary>
        /// Writes the window under parent, usually starting with LayoutManager.SaveBase.
        /// </summary>
        void SaveLayout(XmlNode parent);

        /// <summary>
        /// A pinned window is kept by "Close Unpinned" and closed by "Close Pinned".
        /// </summary>
        bool Pinned { get; set; }

        /// <summary>
        /// The icon of this kind of window.
        /// </summary>
        WindowIconCache WindowIconCache { get; }
    }
}
