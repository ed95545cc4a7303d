using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The dock windows (MainDockForm) of the layouts: which one the user works in, making them,
    /// putting windows into them and closing them.
    /// </summary>
    public partial class LayoutManager
    {
        /// <summary>
        /// The dock window the user worked in last; new docked windows go there. Null for none.
        /// </summary>
        public MainDockForm DockPanelFormFocused { get; set; }

        /// <summary>
        /// The open dock windows, oldest first.
        /// </summary>
        public List<MainDockForm> MainDockFormList
        {
            get { return GuiEnvironment.OpenForms().OfType<MainDockForm>().Where(form => !form.IsDisposed).ToList(); }
        }

        /// <summary>
        /// Opens a new dock window, which becomes the focused one.
        /// </summary>
        public MainDockForm CreateDockPanelForm(string name, string title)
        {
            return CreateDockPanelForm(name, title, DockV2.DockLook.Classic);
        }

        /// <summary>
        /// Opens a new dock window drawn in the given look, which becomes the focused one.
        /// </summary>
        public MainDockForm CreateDockPanelForm(string name, string title, DockV2.DockLook look)
        {
            MainDockForm form = new MainDockForm(name, title, look);
            GuiEnvironment.SetWindowOpeningPosition(form, null);
            form.Show();
            DockPanelFormFocused = form;
            return form;
        }

        /// <summary>
        /// The dock window of that name: the focused one when it has the name, else the newest
        /// open one; null when none is open.
        /// </summary>
        internal MainDockForm FindDockPanelForm(string name)
        {
            if (DockPanelFormFocused != null && !DockPanelFormFocused.IsDisposed && DockPanelFormFocused.Name == name)
            {
                return DockPanelFormFocused;
            }
            return MainDockFormList.LastOrDefault(form => form.Name == name);
        }

        /// <summary>
        /// Puts a window into the dock window named dockName (opened with dockTitle when none
        /// is open) as a tab titled text, and shows it.
        /// </summary>
        public static void AddFormToDockPanelForm(Form form, string text, string dockName, string dockTitle, string dockPanelID = null)
        {
            LayoutManager manager = Instance();
            MainDockForm dock = manager.FindDockPanelForm(dockName) ?? manager.CreateDockPanelForm(dockName, dockTitle);
            dock.AddForm(form, text, dockPanelID);
            manager.DockPanelFormFocused = dock;
        }

        /// <summary>
        /// Closes the dock windows and the windows in them; with keepPinned the pinned ones stay.
        /// </summary>
        public void CloseDockPanelForms(bool keepPinned)
        {
            foreach (MainDockForm form in MainDockFormList)
            {
                if (keepPinned && form.Pinned)
                {
                    continue;
                }
                form.Close();
            }
            if (DockPanelFormFocused != null && DockPanelFormFocused.IsDisposed)
            {
                DockPanelFormFocused = null;
            }
        }

        /// <summary>
        /// True when a layout holds a dock window.
        /// </summary>
        public bool ContainsDockPanelForm(XmlNode layout)
        {
            XmlNode root = layout is XmlDocument ? ((XmlDocument)layout).DocumentElement : layout;
            return root != null && root.ChildNodes.OfType<XmlElement>()
                .Any(node => node.Name == WINDOW && node.GetAttribute(FORM_TYPE) == MainDockForm.FORM_TYPE);
        }

        /// <summary>
        /// Attached to the context menus of windows that may be docked: opening the menu of a
        /// docked window makes its dock window the focused one.
        /// </summary>
        public void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = sender as ContextMenuStrip;
            Form form = menu == null || menu.SourceControl == null ? null : menu.SourceControl.FindForm();
            WindowDocumentDock tab = form == null ? null : (form as WindowDocumentDock ?? form.ParentForm as WindowDocumentDock);
            MainDockForm dock = tab == null || tab.DockPanel == null ? null : tab.DockPanel.FindForm() as MainDockForm;
            if (dock != null)
            {
                DockPanelFormFocused = dock;
            }
        }

        /// <summary>
        /// The dock window holding a window, null when it floats.
        /// </summary>
        internal static MainDockForm DockOf(Form form)
        {
            WindowDocumentDock tab = form == null ? null : form.ParentForm as WindowDocumentDock;
            return tab == null || tab.DockPanel == null ? null : tab.DockPanel.FindForm() as MainDockForm;
        }
    }
}
