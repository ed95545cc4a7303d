using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace Tests
{
    /// <summary>
    /// The main program's side of IMainProgram for the tests: it keeps what an extension adds
    /// (menu items and their callbacks, the toolbar panel's simulated-trading callback, monitor
    /// controls) so that a test can click them as the user would.
    /// </summary>
    public sealed class RecordingHost : IMainProgram
    {
        private readonly IConnectionMaster _master;

        /// <summary>The Tools menu's callbacks by item name.</summary>
        public readonly Dictionary<string, Action> ToolsMenu = new Dictionary<string, Action>();

        /// <summary>The real-time tools menu's callbacks by item name.</summary>
        public readonly Dictionary<string, Action> RealToolsMenu = new Dictionary<string, Action>();

        /// <summary>The items handed back by either menu, by name.</summary>
        public readonly Dictionary<string, ToolStripMenuItem> MenuItems = new Dictionary<string, ToolStripMenuItem>();

        /// <summary>The controls added to the monitor area.</summary>
        public readonly List<Control> MonitorControls = new List<Control>();

        /// <summary>The toolbar panel's simulated-trading callback.</summary>
        public Action SimulatedToolbarCallback { get; private set; }

        /// <param name="master">The connection the host hands the extensions.</param>
        public RecordingHost(IConnectionMaster master)
        {
            _master = master;
        }

        public ToolStripMenuItem AddToToolsMenu(string name, Action callback)
        {
            ToolsMenu[name] = callback;
            return MenuItems[name] = new ToolStripMenuItem(name);
        }

        public ToolStripMenuItem AddToRealToolsMenu(string name, Action callback)
        {
            RealToolsMenu[name] = callback;
            return MenuItems[name] = new ToolStripMenuItem(name);
        }

        public ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback)
        {
            SimulatedToolbarCallback = simCallback;
            return new ToolStripControlHost(new Panel());
        }

        public void AddMonitorControl(Control control)
        {
            MonitorControls.Add(control);
        }

        public IConnectionMaster ConnectionMaster { get { return _master; } }
        public string AppNameInternal { get { return "Test"; } }
        public bool DockPanelMode { get { return false; } }
        public string MainDockPanelName { get { return ""; } }
        public string MainDockPanelTitle { get { return ""; } }
        public LayoutManager LayoutManager { get { return LayoutManager.Instance(); } }
    }
}
