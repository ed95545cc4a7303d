using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.DockV2;
using CyleNia.XML;
using WeifenLuo.WinFormsUI.Docking;
using WinFormsUI.ThemeVS2015;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A dock window: a window of its own whose dock panel holds other windows of the program as
    /// tabs (WindowDocumentDock). LayoutManager makes them (CreateDockPanelForm) and puts windows
    /// in them (AddFormToDockPanelForm); a layout saves the dock window itself, and each window
    /// in it saves itself with the dock window's name, so a restore puts it back. A dock window
    /// of the v2 look (DockLook.Style2k) has an Add menu with the windows registered in
    /// DockAddMenu.
    /// </summary>
    public class MainDockForm : Form, ISaveLayout
    {
        public const string FORM_TYPE = "DOCK_PANEL_FORM";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly string _title;
        private bool _titleChangePending;
        private bool _chartsHidden;

        /// <summary>
        /// The connection the windows of the dock windows use.
        /// </summary>
        public static IConnectionMaster ConnectionMaster { get; set; }

        /// <param name="name">The name that windows of a layout find the dock window by.</param>
        /// <param name="title">The title of the dock window.</param>
        /// <param name="look">How the dock window is drawn.</param>
        public MainDockForm(string name, string title, DockLook look = DockLook.Classic)
        {
            Name = name;
            Look = look;
            _title = title ?? "";
            Text = _title;
            IsMdiContainer = true;
            DockPanel = new DockPanel
            {
                Dock = DockStyle.Fill,
                DocumentStyle = DocumentStyle.DockingWindow,
                Theme = new VS2015BlueTheme()
            };
            Controls.Add(DockPanel);
            if (look == DockLook.Style2k)
            {
                AddMenu();
            }
            DockPanel.ActiveDocumentChanged += (sender, e) => ChangeWindowTitle();
            _windowIconCache.SetIcon(this);
        }

        /// <summary>
        /// How the dock window is drawn.
        /// </summary>
        public DockLook Look { get; }

        /// <summary>
        /// The Add menu: filled with the registered windows each time it opens, so that entries
        /// registered later (extensions) and texts that change show.
        /// </summary>
        private void AddMenu()
        {
            MenuStrip strip = new MenuStrip { Dock = DockStyle.Top };
            ToolStripMenuItem add = new ToolStripMenuItem("Add");
            // A placeholder item lets the menu open before it is filled.
            add.DropDownItems.Add(new ToolStripMenuItem(""));
            add.DropDownOpening += (sender, e) =>
            {
                add.DropDownItems.Clear();
                DockAddMenu.Fill(add.DropDownItems, this);
            };
            strip.Items.Add(add);
            Controls.Add(strip);
            MainMenuStrip = strip;
        }

        /// <summary>
        /// Tells this dock window apart from others of the same name (GuiEnvironment.GetDockWindowID).
        /// </summary>
        internal string DockID { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// True when a channel bar is among the windows (one dock window holds one at most).
        /// </summary>
        public bool ContainsChannelBarForm()
        {
            return ChildForms.Any(form => !form.IsDisposed && (form is ChannelBarForm || form.GetType().Name == "ChannelBarWindowV2"));
        }

        /// <summary>
        /// Hides the chart windows in the dock window while it is minimized (true) and shows
        /// them again (false), so that they do not draw out of sight.
        /// </summary>
        public void MinimizeRestoreCharts(bool minimize)
        {
            _chartsHidden = minimize;
            foreach (Form chart in ChildForms.Where(form => form is Charts && !form.IsDisposed))
            {
                chart.Visible = !minimize;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_chartsHidden && WindowState != FormWindowState.Minimized)
            {
                MinimizeRestoreCharts(false);
            }
        }

        /// <summary>
        /// The title without the name of the window in front.
        /// </summary>
        internal string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// The dock panel that holds the windows.
        /// </summary>
        public DockPanel DockPanel { get; }

        /// <summary>
        /// The windows in the dock window, in the order they came.
        /// </summary>
        public List<Form> ChildForms { get; } = new List<Form>();

        public bool Pinned { get; set; }

        public WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        /// <summary>
        /// Puts a window into the dock window as a tab and shows it.
        /// </summary>
        public WindowDocumentDock AddForm(Form form, string text, string id)
        {
            WindowDocumentDock tab = new WindowDocumentDock(form, id ?? "");
            if (!string.IsNullOrEmpty(text))
            {
                tab.Text = text;
            }
            ChildForms.Add(form);
            form.FormClosed += (sender, e) => ChildForms.Remove(form);
            tab.Show(DockPanel, DockState.Document);
            ChangeWindowTitle();
            return tab;
        }

        /// <summary>
        /// The title names the dock window and the window whose tab is in front.
        /// </summary>
        public void ChangeWindowTitle()
        {
            _titleChangePending = false;
            WindowDocumentDock active = DockPanel.ActiveDocument as WindowDocumentDock;
            Text = active == null || string.IsNullOrEmpty(active.Text) ? _title : _title + " - " + active.Text;
        }

        /// <summary>
        /// ChangeWindowTitle once the windows being added now are in.
        /// </summary>
        public void ChangeWindowTitleWhenIdle()
        {
            if (_titleChangePending)
            {
                return;
            }
            _titleChangePending = true;
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                Application.Idle -= handler;
                if (!IsDisposed)
                {
                    ChangeWindowTitle();
                }
            };
            Application.Idle += handler;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            LayoutManager.Instance().DockPanelFormFocused = this;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The windows close with their dock window.
            foreach (Form child in ChildForms.ToList())
            {
                if (!child.IsDisposed)
                {
                    child.Close();
                }
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Writes the dock window: its bounds, name, title and pin.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "NAME", Name);
            XmlHelper.SetProperty(description, "TITLE", _title);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "LOOK", Look);
        }

        /// <summary>
        /// The restore rule of dock windows: the dock window of that name is found or made and
        /// given its saved bounds.
        /// </summary>
        internal static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            string name = XmlHelper.Property(description, "NAME", mainDockPanelName);
            string title = XmlHelper.Property(description, "TITLE", mainDockPanelTitle);
            DockLook look = XmlHelper.PropertyEnum(description, "LOOK", DockLook.Classic);
            MainDockForm form = LayoutManager.Instance().FindDockPanelForm(name) ?? LayoutManager.Instance().CreateDockPanelForm(name, title, look);
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition);
        }
    }
}
