using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A restore rule: rebuilds one window from the WINDOW node that its SaveLayout wrote.
    /// Registered with LayoutManager.AddRestoreRule under the window's FORM_TYPE.
    /// </summary>
    /// <param name="description">The window's node in the layout.</param>
    /// <param name="ignorePosition">True to open the window at the default position instead of the saved one.</param>
    /// <param name="cascadePosition">With ignorePosition, open the window in the next cascade position.</param>
    /// <param name="dockPanelMode">True when the window may go into a dock panel.</param>
    /// <param name="mainDockPanelName">The dock panel to use.</param>
    /// <param name="mainDockPanelTitle">The title of that dock panel.</param>
    /// <param name="dockPanelID">The id of the window's place in the dock panel.</param>
    public delegate void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID);
}
