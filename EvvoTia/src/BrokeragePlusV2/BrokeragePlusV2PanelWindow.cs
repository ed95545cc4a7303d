using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.XML;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// One Brokerage+ pane popped out of the view into a window of its own, which floats or sits
    /// as a tab in a dock window like any other window of the program. The view owns the pane's
    /// content and hands it in with SetContent; the window tells the view when it is asked to
    /// return, moved or docked. Open windows are kept by pane instance id so the view, and a
    /// layout restore, can find them again.
    /// </summary>
    public class BrokeragePlusV2PanelWindow : Form, ISaveLayout
    {
        public const string FORM_TYPE = "BROKERAGE_PLUS_V2_PANEL";
        private const string InstanceNode = "PANE";
        private const string DefaultDockName = "MainDockForm";
        private const string DefaultDockTitle = "CyleNia Pro Dock";

        private static readonly List<BrokeragePlusV2PanelWindow> _open = new List<BrokeragePlusV2PanelWindow>();
        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly ElementHost _host;
        private bool _quiet;
        private bool _lastDocked;

        /// <summary>Raised for each window a layout restore brings back, so the view can fill it.</summary>
        public static event Action<BrokeragePlusV2PanelWindow> Restored;

        /// <summary>The user asked for the pane to go back into Brokerage+ (closing the window).</summary>
        public Action<BrokeragePlusV2PanelWindow> ReturnRequested;

        /// <summary>The floating window moved or was resized; its new screen bounds.</summary>
        public Action<BrokeragePlusV2PanelWindow, Rectangle> FloatingBoundsChanged;

        /// <summary>The window went into a dock window (true) or out of one (false).</summary>
        public Action<BrokeragePlusV2PanelWindow, bool> DockedChanged;

        private BrokeragePlusV2PanelWindow(string instanceId, string title)
        {
            InstanceId = instanceId;
            Text = title ?? "";
            Icon = BrokeragePlusV2Window.AppIcon;
            StartPosition = FormStartPosition.Manual;
            _host = new ElementHost { Dock = DockStyle.Fill };
            Controls.Add(_host);
            _open.Add(this);
            Move += (s, e) => TellBounds();
            Resize += (s, e) => TellBounds();
            ParentChanged += (s, e) => TellDocked();
            FormClosed += OnClosed;
        }

        /// <summary>The pane instance this window shows.</summary>
        public string InstanceId { get; }

        /// <summary>True while the window is a tab in a dock window.</summary>
        public bool Docked { get { return ParentForm is DockContent; } }

        /// <summary>The dock window holding this window, or null while it floats.</summary>
        public MainDockForm CurrentDock { get { return (ParentForm as DockContent)?.DockPanel?.FindForm() as MainDockForm; } }

        public bool Pinned { get; set; }

        /// <summary>Window pixels per device-independent pixel on the window's screen.</summary>
        public double DipScale { get { return DeviceDpi / 96.0; } }

        public WindowIconCache WindowIconCache { get { return _windowIconCache; } }

        /// <summary>How many pane windows are open.</summary>
        public static int OpenCount { get { return _open.Count(w => !w.IsDisposed); } }

        /// <summary>The open window for a pane instance, or null.</summary>
        public static BrokeragePlusV2PanelWindow Find(string instanceId)
        {
            return _open.FirstOrDefault(w => !w.IsDisposed && w.InstanceId == instanceId);
        }

        /// <summary>
        /// Opens a window for a pane: in the dock window that holds the host form (or the main
        /// one) when docked, else floating at the bounds given.
        /// </summary>
        public static BrokeragePlusV2PanelWindow Open(string instanceId, string title, Rectangle bounds, Form hostForm, bool docked)
        {
            var window = new BrokeragePlusV2PanelWindow(instanceId, title);
            if (docked)
            {
                MainDockForm dock = hostForm?.ParentForm is DockContent tab ? tab.DockPanel?.FindForm() as MainDockForm : null;
                window.DockInto(dock);
            }
            else
            {
                window.Bounds = bounds;
                LayoutManager.MakeFullyVisible(window, null);
                window.Show();
            }
            return window;
        }

        /// <summary>The dock windows open now, the targets a pane window can be sent to.</summary>
        public static IEnumerable<MainDockForm> OpenDocks()
        {
            return LayoutManager.Instance().MainDockFormList.Where(d => d != null && !d.IsDisposed).ToList();
        }

        /// <summary>Moves a pane's window into the given dock window; false when it can't.</summary>
        public static bool MoveToDock(string instanceId, MainDockForm dock)
        {
            BrokeragePlusV2PanelWindow window = Find(instanceId);
            if (window == null || dock == null || dock.IsDisposed || window.CurrentDock == dock)
                return false;
            window.DockInto(dock);
            return true;
        }

        /// <summary>Moves a pane's window into a new dock window of its own.</summary>
        public static bool MoveToNewDock(string instanceId)
        {
            BrokeragePlusV2PanelWindow window = Find(instanceId);
            if (window == null)
                return false;
            LayoutManager manager = LayoutManager.Instance();
            MainDockForm dock = manager.CreateDockPanelForm(DefaultDockName + "_" + Guid.NewGuid().ToString("N"), DefaultDockTitle);
            dock.Show();
            window.DockInto(dock);
            return true;
        }

        /// <summary>Closes every pane window without asking for the panes back (the view is going away).</summary>
        public static void CloseAllQuietly()
        {
            foreach (BrokeragePlusV2PanelWindow window in _open.ToList())
                window.CloseQuietly();
        }

        /// <summary>Gives every pane window the colours of the current theme.</summary>
        public static void RetintCaptions()
        {
            foreach (BrokeragePlusV2PanelWindow window in _open.Where(w => !w.IsDisposed).ToList())
                window.Retint();
        }

        /// <summary>Restores pane windows saved in a layout; each is announced through Restored.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE,
                delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
                {
                    string instanceId = XmlHelper.Property(XmlHelper.Node(description, InstanceNode), "ID", "");
                    if (string.IsNullOrEmpty(instanceId) || Find(instanceId) != null)
                        return;
                    var window = new BrokeragePlusV2PanelWindow(instanceId, XmlHelper.Property(XmlHelper.Node(description, InstanceNode), "TITLE", ""));
                    LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                    Restored?.Invoke(window);
                    // Without a ver2 view yet (the layout holds the panels alone), the shared view is
                    // built; it fills the window as it attaches. Not while the classic window holds the accounts.
                    if (BrokeragePlusV2View.Existing == null && !Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
                        BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(GuiEnvironment.FindConnectionMaster(string.Empty)));
                });
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode baseNode = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            if (baseNode?.OwnerDocument == null)
                return;
            XmlElement pane = baseNode.OwnerDocument.CreateElement(InstanceNode);
            pane.SetAttribute("ID", InstanceId);
            pane.SetAttribute("TITLE", Text);
            baseNode.AppendChild(pane);
        }

        /// <summary>Shows the pane's content in this window.</summary>
        public void SetContent(System.Windows.FrameworkElement content)
        {
            _host.Child = content;
            Retint();
        }

        /// <summary>Lets go of the content so the view can put it back in its own tree.</summary>
        public void ClearContent()
        {
            _host.Child = null;
        }

        public void SetTitle(string title)
        {
            Text = title ?? "";
            if (ParentForm is DockContent tab)
                tab.Text = Text;
        }

        /// <summary>Closes the window without asking for the pane back.</summary>
        public void CloseQuietly()
        {
            _quiet = true;
            ClearContent();
            if (ParentForm is DockContent tab)
                tab.Close();
            if (!IsDisposed)
                Close();
        }

        private void DockInto(MainDockForm dock)
        {
            if (WindowState != FormWindowState.Normal)
                WindowState = FormWindowState.Normal;
            Hide();
            if (ParentForm is DockContent old)
            {
                old.Controls.Remove(this);
                (old.DockPanel?.FindForm() as MainDockForm)?.ChildForms.Remove(this);
                old.Close();
            }
            LayoutManager.AddFormToDockPanelForm(this, Text, dock?.Name ?? DefaultDockName, dock?.Text ?? DefaultDockTitle);
            TellDocked();
        }

        private void Retint()
        {
            System.Windows.Media.Brush brush = ThemePalette.Current?["ChromeBrush"];
            if (brush is System.Windows.Media.SolidColorBrush solid)
            {
                BackColor = Color.FromArgb(solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B);
                _host.BackColor = BackColor;
            }
        }

        private void TellBounds()
        {
            if (!Docked && WindowState == FormWindowState.Normal && Visible)
                FloatingBoundsChanged?.Invoke(this, Bounds);
        }

        private void TellDocked()
        {
            bool docked = Docked;
            if (docked == _lastDocked)
                return;
            _lastDocked = docked;
            DockedChanged?.Invoke(this, docked);
        }

        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            _open.Remove(this);
            // A window the user closes sends its pane home; one closed quietly does not.
            if (!_quiet)
                ReturnRequested?.Invoke(this);
            _host.Child = null;
        }
    }
}
