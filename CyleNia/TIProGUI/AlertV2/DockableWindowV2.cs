using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.AlertV2
{
    /// <summary>
    /// The base of the v2 windows: a window that opens floating or as a tab of a dock window
    /// (DockOnOpening), can be moved between the two from its dock menu (BuildDockChoices,
    /// ApplyDockChoice), keeps a caption of its own name and a note, and saves its layout under
    /// the FORM_TYPE of the subclass (SaveLayout).
    /// </summary>
    public class DockableWindowV2 : Form, ISaveLayout, ISnapToGrid
    {
        private static readonly WindowIconCache DefaultIcon = new WindowIconCache("DOCKABLE_WINDOW_V2");
        private string _ownName = "";
        private string _captionNote = "";
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        public DockableWindowV2()
        {
            StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// The dock window the window is a tab of, or null while it floats.
        /// </summary>
        public MainDockForm CurrentDock
        {
            get { return LayoutManager.Instance().MainDockFormList.FirstOrDefault(dock => !dock.IsDisposed && dock.ChildForms.Contains(this)); }
        }

        /// <summary>
        /// The smallest size of the floating window.
        /// </summary>
        protected virtual Size FloatingMinimum
        {
            get { return new Size(200, 120); }
        }

        /// <summary>
        /// The client size a new window opens with, at 96 DPI.
        /// </summary>
        protected virtual Size DefaultClientSize
        {
            get { return new Size(400, 300); }
        }

        /// <summary>
        /// DefaultClientSize for the screen's DPI.
        /// </summary>
        protected Size ScaledDefaultClientSize
        {
            get
            {
                // The screen's DPI; Control.DeviceDpi (.NET 4.7) is missing under Mono.
                double scale;
                using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
                    scale = Math.Max(96, screen.DpiX) / 96.0;
                return new Size((int)(DefaultClientSize.Width * scale), (int)(DefaultClientSize.Height * scale));
            }
        }

        /// <summary>
        /// The window's size as a layout keeps it: its normal size, whether or not it is
        /// minimized or maximized.
        /// </summary>
        protected Size ActualSize
        {
            get { return WindowState == FormWindowState.Normal ? Size : RestoreBounds.Size; }
        }

        /// <summary>
        /// The symbol linking channel the window follows.
        /// </summary>
        protected virtual string LinkChannel
        {
            get { return _linkChannel; }
            set { _linkChannel = value; }
        }

        public bool Pinned { get; set; }

        public virtual WindowIconCache WindowIconCache
        {
            get { return DefaultIcon; }
        }

        /// <summary>
        /// The FORM_TYPE the window's layout node is saved under.
        /// </summary>
        protected virtual string FormType
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Writes the window's node: FormType, place, PINNED, then SaveSettings.
        /// </summary>
        public virtual void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FormType, ActualSize, null);
            description.SetProperty("PINNED", Pinned);
            SaveSettings(description);
        }

        /// <summary>
        /// Adds the window's own settings to its layout node.
        /// </summary>
        protected virtual void SaveSettings(XmlNode description)
        {
        }

        /// <summary>
        /// Registers the restore rule of a v2 window type: make builds the window from its node
        /// and the node's connection (CONNECTION); its place and PINNED are restored after.
        /// </summary>
        protected static void AddRestoreRule(string formType, Func<IConnectionMaster, XmlNode, DockableWindowV2> make)
        {
            LayoutManager.Instance().AddRestoreRule(formType, (description, ignorePosition, cascadePosition, dockPanelMode, dockName, dockTitle, dockPanelID) =>
            {
                IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(description.Property("CONNECTION", ""));
                DockableWindowV2 window = make(connectionMaster, description);
                window.Pinned = description.Property("PINNED", false);
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, dockName, dockTitle, dockPanelID);
            });
        }

        /// <summary>
        /// The first open window of the type, or null.
        /// </summary>
        protected static T FindOpenWindow<T>() where T : DockableWindowV2
        {
            return GuiEnvironment.OpenForms().OfType<T>().FirstOrDefault(window => !window.IsDisposed);
        }

        public virtual void SetSnapToGrid(bool enabled)
        {
        }

        /// <summary>
        /// Sets the name at the start of the caption.
        /// </summary>
        protected void SetOwnName(string name)
        {
            _ownName = name ?? "";
            UpdateCaption();
        }

        /// <summary>
        /// Sets the note after the name in the caption ("Name - note"); empty for none.
        /// </summary>
        protected void SetCaptionNote(string note)
        {
            _captionNote = note ?? "";
            UpdateCaption();
        }

        private void UpdateCaption()
        {
            Text = _captionNote == "" ? _ownName : _ownName + " - " + _captionNote;
            CurrentDock?.ChangeWindowTitleWhenIdle();
        }

        /// <summary>
        /// Opens the window as a tab of the dock window of that name (made with the title when
        /// none is open).
        /// </summary>
        public void DockOnOpening(string mainDockPanelName, string mainDockPanelTitle)
        {
            LayoutManager.AddFormToDockPanelForm(this, Text, mainDockPanelName, mainDockPanelTitle);
        }

        /// <summary>
        /// Opens the window as a tab of that dock window.
        /// </summary>
        public void DockOnOpening(MainDockForm dock)
        {
            dock.AddForm(this, Text, null);
            LayoutManager.Instance().DockPanelFormFocused = dock;
        }

        /// <summary>
        /// Brings the window to the user: its tab to the front of its dock window, or the window
        /// itself, restored if minimized.
        /// </summary>
        public void ShowForUse()
        {
            MainDockForm dock = CurrentDock;
            Form host = dock ?? (Form)this;
            if (host.WindowState == FormWindowState.Minimized)
                host.WindowState = FormWindowState.Normal;
            host.Show();
            host.BringToFront();
            host.Activate();
            if (null != dock)
            {
                Form tab = Parent?.FindForm();
                tab?.BringToFront();
                tab?.Activate();
            }
        }

        /// <summary>
        /// The choices of the dock menu and its title (where the window is now).
        /// </summary>
        protected void BuildDockChoices(out string title, out IReadOnlyList<DockMenuItem> choices)
        {
            MainDockForm current = CurrentDock;
            title = null == current ? "Floating window" : "In " + current.Text;
            List<DockMenuItem> items = new List<DockMenuItem>();
            if (null != current)
                items.Add(new DockMenuItem("Float as a window", DockGroup.Float, "float"));
            foreach (MainDockForm dock in LayoutManager.Instance().MainDockFormList.Where(d => !d.IsDisposed && d != current))
                items.Add(new DockMenuItem("Move to " + dock.Text, DockGroup.OpenDock, "dock:" + dock.Name));
            items.Add(new DockMenuItem("Move to a new dock window", DockGroup.NewDock, "new"));
            choices = items;
        }

        /// <summary>
        /// Carries out a choice of the dock menu: the window leaves its dock window, if any, and
        /// floats or goes into the chosen one.
        /// </summary>
        protected void ApplyDockChoice(DockMenuItem item)
        {
            MainDockForm target = null;
            if (item.Action == "new")
            {
                target = LayoutManager.Instance().CreateDockPanelForm("DockForm" + Guid.NewGuid().ToString("N"), "Dock Window");
            }
            else if (item.Action.StartsWith("dock:"))
            {
                string name = item.Action.Substring("dock:".Length);
                target = LayoutManager.Instance().MainDockFormList.FirstOrDefault(dock => !dock.IsDisposed && dock.Name == name);
                if (null == target)
                    throw new InvalidOperationException("The dock window is no longer open.");
            }
            else if (item.Action != "float")
            {
                throw new ArgumentException("Unknown dock choice: " + item.Action);
            }
            MoveToDock(target);
        }

        /// <summary>
        /// The window leaves its dock window, if any, and goes into that one; with null it floats.
        /// </summary>
        public void MoveToDock(MainDockForm target)
        {
            MainDockForm current = CurrentDock;
            if (null != current)
            {
                current.ChildForms.Remove(this);
                Parent?.Controls.Remove(this);
                TopLevel = true;
                FormBorderStyle = FormBorderStyle.Sizable;
            }
            if (null != target)
            {
                target.Show();
                DockOnOpening(target);
            }
            else
            {
                MinimumSize = FloatingMinimum;
                Show();
            }
        }
    }
}
