using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Saves and restores the windows of a layout.
    ///
    /// A layout is an XML document with a LAYOUT root and one WINDOW node a window. Each
    /// window writes its own node (ISaveLayout.SaveLayout, starting with SaveBase, which
    /// records FORM_TYPE, position, size and state); windows that are not ISaveLayout forms
    /// write theirs through SpecialSaveLayout. Restoring looks up the restore rule registered
    /// for each node's FORM_TYPE (AddRestoreRule) and lets it rebuild the window, which in
    /// turn calls RestoreBase to get its saved bounds back. A window file (.WTI) is a layout
    /// with a single window.
    /// </summary>
    public partial class LayoutManager
    {
        private static readonly LayoutManager _instance = new LayoutManager();

        public static LayoutManager Instance()
        {
            return _instance;
        }

        private LayoutManager()
        {
            AddRestoreRule(MainDockForm.FORM_TYPE, MainDockForm.RestoreLayout);
        }

        private const string LAYOUT = "LAYOUT";
        private const string WINDOW = "WINDOW";
        private const string FORM_TYPE = "FORM_TYPE";
        private const string BASE = "BASE";

        /// <summary>
        /// How far each window restored with cascadePosition is moved from the one before.
        /// </summary>
        private const int CASCADE_STEP = 25;

        private readonly Dictionary<string, RestoreLayout> _restoreRules = new Dictionary<string, RestoreLayout>();
        private int _cascadeIndex;

        /// <summary>
        /// How many restore rules are running (a dock window's rule restores the windows in it).
        /// </summary>
        private int _rulesRunning;

        /// <summary>
        /// The folder of the user's layout and window files.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// The number of windows restored by this manager so far. New windows take their ids
        /// after it, so they do not collide with restored ones.
        /// </summary>
        public int IDCount { get; private set; }

        /// <summary>
        /// Set from the account status: whether OddsMaker may be used, and how many trials are
        /// left (GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS for a subscription, 0 for none).
        /// </summary>
        public static bool OddsMakerAvailable { get; set; }
        public static int OddsMakerTrials { get; set; }

        /// <summary>
        /// Writers for the parts of a layout that are not ISaveLayout windows. SaveAll calls
        /// them before the windows.
        /// </summary>
        public event SaveLayout SpecialSaveLayout;

        /// <summary>
        /// Raised after Restore has rebuilt the windows of a layout.
        /// </summary>
        public event LayoutRestoreCompleteHandler LayoutRestoreComplete;

        /// <summary>
        /// Registers how windows of formType are rebuilt. A second rule for the same type
        /// replaces the first.
        /// </summary>
        public void AddRestoreRule(string formType, RestoreLayout restoreRule)
        {
            lock (_restoreRules)
            {
                _restoreRules[formType] = restoreRule;
            }
        }

        private RestoreLayout FindRestoreRule(string formType)
        {
            lock (_restoreRules)
            {
                RestoreLayout result;
                _restoreRules.TryGetValue(formType ?? "", out result);
                return result;
            }
        }

        #region Saving

        /// <summary>
        /// The layout of everything open now: the SpecialSaveLayout writers, then every open
        /// ISaveLayout window.
        /// </summary>
        public XmlDocument SaveAll()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(LAYOUT);
            document.AppendChild(root);
            SpecialSaveLayout?.Invoke(root);
            // Dock windows come first, so that a restore has them before the windows in them. A
            // window held inside another (not top-level) is its holder's to save.
            List<Form> forms = GuiEnvironment.OpenForms();
            List<MainDockForm> docks = forms.OfType<MainDockForm>().ToList();
            IEnumerable<Form> ordered = docks.Cast<Form>()
                .Concat(forms.Where(form => !(form is MainDockForm) && form.TopLevel))
                .Concat(docks.SelectMany(dock => dock.ChildForms))
                .Distinct();
            foreach (Form form in ordered)
            {
                ISaveLayout window = form as ISaveLayout;
                if (window != null && !form.IsDisposed)
                {
                    window.SaveLayout(root);
                }
            }
            return document;
        }

        /// <summary>
        /// Writes the layout of everything open now to fileName.
        /// </summary>
        public void SaveAll(string fileName)
        {
            SaveAll().Save(fileName);
        }

        /// <summary>
        /// Writes one window to a window file (a layout with that window only).
        /// </summary>
        public void SaveOne(ISaveLayout window, string fileName)
        {
            SaveOne(window).Save(fileName);
        }

        internal static XmlDocument SaveOne(ISaveLayout window)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(LAYOUT);
            document.AppendChild(root);
            window.SaveLayout(root);
            return document;
        }

        /// <summary>
        /// Opens a copy of a window: its layout is saved and restored at once, moved down and
        /// right so the copy does not cover the original.
        /// </summary>
        public void Duplicate(ISaveLayout window)
        {
            XmlDocument document = SaveOne(window);
            foreach (XmlElement description in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                XmlHelper.SetProperty(description, "Top", XmlHelper.Property(description, "Top", 0) + CASCADE_STEP);
                XmlHelper.SetProperty(description, "Left", XmlHelper.Property(description, "Left", 0) + CASCADE_STEP);
            }
            Restore(document.DocumentElement, false, false, false, "", "", 0);
        }

        /// <summary>
        /// Writes the common part of a window's node: a new WINDOW node under parent with the
        /// FORM_TYPE, the normal-state position and size (size, when given, replaces the
        /// form's own), the window state, and a BASE node with the dock panel layout. Returns
        /// the WINDOW node, to which the window adds its own settings.
        /// </summary>
        public static XmlNode SaveBase(XmlNode parent, Form form, string formType, Size? size = null, string dockPanelLayout = null)
        {
            XmlElement description = parent.OwnerDocument == null
                ? ((XmlDocument)parent).CreateElement(WINDOW)
                : parent.OwnerDocument.CreateElement(WINDOW);
            parent.AppendChild(description);
            description.SetAttribute(FORM_TYPE, formType);

            // Minimized and maximized windows report the bounds of that state; the normal
            // bounds are the ones to get back.
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            if (size.HasValue)
            {
                bounds.Size = size.Value;
            }
            int width = bounds.Width;
            int height = bounds.Height;
            if (GuiEnvironment.RunningWin10)
            {
                // RestoreBase adds the invisible border back.
                width -= GuiEnvironment.WIDTH_INCREASE;
                height -= GuiEnvironment.HEIGHT_INCREASE;
            }
            XmlHelper.SetProperty(description, "Top", bounds.Top);
            XmlHelper.SetProperty(description, "Left", bounds.Left);
            XmlHelper.SetProperty(description, "Height", height);
            XmlHelper.SetProperty(description, "Width", width);
            description.SetAttribute("WindowState", form.WindowState.ToString());
            description.SetAttribute("OWNED", (form.Owner != null).ToString());

            XmlElement baseNode = description.OwnerDocument.CreateElement(BASE);
            description.AppendChild(baseNode);
            if (dockPanelLayout != null)
            {
                baseNode.SetAttribute("DockPanelLayout", dockPanelLayout);
            }
            // A window in a dock window records which one, so that a restore puts it back.
            MainDockForm dock = DockOf(form);
            baseNode.SetAttribute("Docked", (dock != null).ToString());
            if (dock != null)
            {
                baseNode.SetAttribute("DockPanelName", dock.Name);
                baseNode.SetAttribute("DockPanelTitle", dock.Title);
                baseNode.SetAttribute("DockPanelID", ((WindowDocumentDock)form.ParentForm).ID ?? "");
            }
            return description;
        }

        /// <summary>
        /// Records in the default layout file how the program closed.
        /// </summary>
        public void UpdateDefaulLayout(string defaultLayoutFile, ApplicationClosingState closingState)
        {
            if (string.IsNullOrEmpty(defaultLayoutFile) || !System.IO.File.Exists(defaultLayoutFile))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.Load(defaultLayoutFile);
            if (document.DocumentElement == null)
            {
                return;
            }
            document.DocumentElement.SetAttribute("CLOSING_STATE", closingState.ToString());
            document.Save(defaultLayoutFile);
        }

        #endregion

        #region Restoring

        /// <summary>
        /// The root (LAYOUT) node of a layout or window file.
        /// </summary>
        public XmlNode GetXmlFromFile(string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            return document.DocumentElement;
        }

        /// <summary>
        /// Restores a layout or window file and returns its root node (the layout as it was
        /// loaded, to compare the windows with later).
        /// </summary>
        /// <param name="windowOffset">Kept for the callers; windows are placed from the file.</param>
        /// <param name="wholeLayout">Kept for the callers; clearPrevious decides whether open windows close.</param>
        /// <param name="visible">Kept for the callers; restored windows are shown.</param>
        /// <param name="asV2">Open the classic windows as their v2 kinds (LayoutConverter).</param>
        public XmlNode Restore(string fileName, bool clearPrevious, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, int windowOffset, bool wholeLayout, bool visible, bool asV2)
        {
            XmlNode layout = GetXmlFromFile(fileName);
            Restore(layout, clearPrevious, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, windowOffset, asV2);
            return layout;
        }

        /// <summary>
        /// Rebuilds every window of a layout through the restore rule of its FORM_TYPE.
        /// With clearPrevious the ISaveLayout windows open now are closed first. A node whose
        /// type has no rule, or whose rule fails, is skipped, so one bad window does not stop
        /// the rest. LayoutRestoreComplete is raised at the end.
        /// </summary>
        /// <param name="fillScreen">Afterwards, spread the windows over the screens (ScreenFiller).</param>
        /// <param name="windowOffset">Kept for the callers; windows are placed from the layout.</param>
        /// <param name="asV2">Open the classic windows as their v2 kinds (LayoutConverter); the
        /// report goes to LayoutV2Option.Publish once the windows are restored.</param>
        public void Restore(XmlNode layout, bool clearPrevious, bool fillScreen, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, int windowOffset = 0, bool asV2 = false)
        {
            if (layout == null)
            {
                return;
            }
            XmlNode root = layout is XmlDocument ? ((XmlDocument)layout).DocumentElement : layout;
            LayoutConversion.LayoutConversionReport report = null;
            if (asV2 && root != null)
            {
                root = LayoutConversion.LayoutConverter.ToV2(root, formType => FindRestoreRule(formType) != null, out report);
            }
            if (clearPrevious)
            {
                foreach (Form form in GuiEnvironment.OpenForms())
                {
                    if (form is ISaveLayout && !form.IsDisposed)
                    {
                        form.Close();
                    }
                }
            }
            _cascadeIndex = 0;
            foreach (XmlElement description in root.ChildNodes.OfType<XmlElement>().Where(node => node.Name == WINDOW).ToList())
            {
                RestoreLayout rule = FindRestoreRule(description.GetAttribute(FORM_TYPE));
                if (rule == null)
                {
                    continue;
                }
                try
                {
                    IDCount++;
                    RunRule(() => rule(description, false, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, ""));
                }
                catch (Exception ex)
                {
                    SupportUploadLogger.LogError("LayoutManager.Restore — " + description.GetAttribute(FORM_TYPE) + " could not be restored", ex);
                }
            }
            if (fillScreen)
            {
                ScreenFiller.FillScreens();
            }
            if (report != null)
            {
                LayoutConversion.LayoutV2Option.Publish(report);
            }
            LayoutRestoreComplete?.Invoke(clearPrevious);
        }

        /// <summary>
        /// Runs a restore rule, or the part of one that it left for later (StartupReveal): the
        /// windows that it restores are shown by RestoreBase.
        /// </summary>
        internal static void RunRule(Action rule)
        {
            _instance._rulesRunning++;
            try
            {
                rule();
            }
            finally
            {
                _instance._rulesRunning--;
            }
        }

        /// <summary>
        /// Gives a window rebuilt by a restore rule its saved bounds and state and shows it. A
        /// window that its caller restores outside a layout is shown by that caller, once it has
        /// set the window up further (Mono raises Shown within Show). With ignorePosition it
        /// keeps its saved size but opens at the default place (the next cascade position with
        /// cascadePosition). With restoreOwner a window that had an owner when saved gets owner
        /// (the main window when null) back.
        /// </summary>
        public static void RestoreBase(XmlNode description, Form form, bool ignorePosition, bool cascadePosition, Form owner = null, bool restoreOwner = false, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            XmlElement element = description as XmlElement;
            if (element == null || form == null)
            {
                return;
            }
            // In dock panel mode a window that was docked goes back into its dock window.
            XmlElement baseNode = element[BASE];
            if (dockPanelMode && baseNode != null && XmlHelper.Property(baseNode, "Docked", false))
            {
                string dockName = baseNode.HasAttribute("DockPanelName") ? baseNode.GetAttribute("DockPanelName") : mainDockPanelName;
                string dockTitle = baseNode.HasAttribute("DockPanelTitle") ? baseNode.GetAttribute("DockPanelTitle") : mainDockPanelTitle;
                string id = string.IsNullOrEmpty(dockPanelID) ? baseNode.GetAttribute("DockPanelID") : dockPanelID;
                AddFormToDockPanelForm(form, form.Text, dockName, dockTitle, id);
                return;
            }
            int width = XmlHelper.Property(element, "Width", form.Width);
            int height = XmlHelper.Property(element, "Height", form.Height);
            if (GuiEnvironment.RunningWin10 && element.HasAttribute("Width"))
            {
                width += GuiEnvironment.WIDTH_INCREASE;
                height += GuiEnvironment.HEIGHT_INCREASE;
            }
            form.StartPosition = FormStartPosition.Manual;
            form.Size = new Size(width, height);
            if (ignorePosition)
            {
                GuiEnvironment.SetWindowOpeningPosition(form, null);
                if (cascadePosition)
                {
                    int step = CASCADE_STEP * _instance._cascadeIndex++;
                    form.Location = new Point(form.Left + step, form.Top + step);
                }
            }
            else
            {
                form.Location = new Point(XmlHelper.Property(element, "Left", form.Left), XmlHelper.Property(element, "Top", form.Top));
            }
            MakeFullyVisible(form);

            if (restoreOwner && XmlHelper.Property(element, "OWNED", false))
            {
                Form newOwner = owner ?? GuiEnvironment.MAIN_FORM_OBJECT;
                if (newOwner != null && newOwner != form && !newOwner.IsDisposed)
                {
                    form.Owner = newOwner;
                }
            }

            FormWindowState state;
            if (!Enum.TryParse(element.GetAttribute("WindowState"), out state))
            {
                state = FormWindowState.Normal;
            }
            if (_instance._rulesRunning > 0)
            {
                form.Show();
            }
            form.WindowState = state;
        }

        #endregion

        #region Screens and menus

        /// <summary>
        /// Moves a window (and shrinks it where it is bigger than the screen) so that it lies
        /// wholly on a screen: the given one, else the one holding most of the window.
        /// </summary>
        public static void MakeFullyVisible(Form form, Screen screen = null)
        {
            if (form == null)
            {
                return;
            }
            Rectangle area = (screen ?? Screen.FromRectangle(form.Bounds)).WorkingArea;
            int width = Math.Min(form.Width, area.Width);
            int height = Math.Min(form.Height, area.Height);
            int left = Math.Max(area.Left, Math.Min(form.Left, area.Right - width));
            int top = Math.Max(area.Top, Math.Min(form.Top, area.Bottom - height));
            form.Bounds = new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// The context menu of a window: its IContextMenuStrip menu, else its own
        /// ContextMenuStrip; null when it has none.
        /// </summary>
        public static ContextMenuStrip GetContextMenu(Form form)
        {
            IContextMenuStrip owner = form as IContextMenuStrip;
            if (owner != null && owner.MyContextMenuStrip != null)
            {
                return owner.MyContextMenuStrip;
            }
            return form == null ? null : form.ContextMenuStrip;
        }

        #endregion
    }
}
