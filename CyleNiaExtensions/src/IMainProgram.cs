using System;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace CyleNia.Extensions
{
    /// <summary>
    /// The host surface handed to each add-on factory.
    /// </summary>
    public interface IMainProgram
    {
        /// <summary>
        /// Adding an item to the list of menu items
        /// </summary>
        /// <param name="name">String name</param>
        /// <param name="callback">Method for some action</param>
        ToolStripMenuItem AddToToolsMenu(string name, Action callback);
        /// <summary>
        /// Add an item to the real-time tools list
        /// </summary>
        /// <param name="name">String name</param>
        /// <param name="callback">Method for some action</param>
        ToolStripMenuItem AddToRealToolsMenu(string name, Action callback);
        /// <summary>
        /// Add a button with a panel to the toolbar
        /// </summary>
        /// <param name="liveCallback">Real-time mode callback</param>
        /// <param name="simCallback">Simulator mode callback</param>
        ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback);
        /// <summary>
        /// Adds a control to the host's monitor area.
        /// </summary>
        void AddMonitorControl(System.Windows.Forms.Control control);
        /// <summary>
        /// Gives add-ons the host's connection.
        /// </summary>
        IConnectionMaster ConnectionMaster { get; }
        string AppNameInternal { get; }
        /// <summary>
        /// Dock panel members describe the main window layout for add-ons placing their own panels.
        /// </summary>
        bool DockPanelMode { get; }
        string MainDockPanelName { get; }
        string MainDockPanelTitle { get;}
        LayoutManager LayoutManager { get; }
    }
}
