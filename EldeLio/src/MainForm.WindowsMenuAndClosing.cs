/*
 * Handles the File menu's new-alert command, rebuilds the Windows menu each time it opens, closes
 * or clears open forms in bulk, exits, and reacts to account status changes. The new-alert command
 * takes its configuration from the clipboard, an account default file, a shared default file or a
 * localized phrase, in that order of preference. It then either restores the default file's window
 * node with the edited configuration or opens a plain AlertForm. The Show All and Minimize All
 * handlers share _handleWindowStateList through SaveWindowStateList and ChangeWindowState, so
 * windows recorded as maximized can come back maximized. closeWindows first gathers the forms to
 * close into a separate list and only then closes them, and the account-status handler moves
 * itself onto the GUI thread before starting, restarting or disconnecting the market data client.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProData;
using System.Linq;
using System.Configuration;
using CyleNia.TIProGUI;
using CyleNia.XML;
using CyleNia.Extensions;
using System.Xml;
using CyleNia.TIProData.Configuration;
using System.IO;
using CyleNia.MiscSupport;
using System.Drawing;
using DalneVia.Clients.MarketData;

namespace EldeLio

{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, CyleNia.TIProGUI.IDemoMode
    {

        /// <summary>
        /// A clipboard config that carries the alert base prefix and formats to a non-empty string
        /// opens an AlertForm at once and skips the dialog. Otherwise the config dialog is seeded
        /// from the account default file, then the shared default file, then the localized phrase,
        /// and a confirmed result is either restored through the layout manager or shown as a new
        /// AlertForm.
        /// </summary>
        private void newAlertWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewAlert", _sendManager);

            // The account default lives in the layout directory and is checked before the shared
            // copy under the shared defaults root and app name.
            string accountDefault = _layoutManager.Directory + @"\DEFAULT_ALERT.WTI";
            string sharedDefault = ProductIdentity.Current.SharedDefaultsRoot;
            string publicDefault = sharedDefault + "\\" + _appNameInternal + "\\DEFAULT_ALERT.WTI";
            XmlNode windowNode = null;
            // Fallback configuration taken from the culture phrase; it reads "***" when the phrase
            // is missing, and it is kept only when neither default file exists.
            string config = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_ALERT_WINDOW_DEFAULT"), "TEXT", "***");
            // Only one file is read: the account default wins when both exist. When neither exists
            // windowNode stays null, which later sends the confirmed config to a plain AlertForm
            // instead of a layout restore.
            if (File.Exists(accountDefault))
            {
                windowNode = _layoutManager.GetXmlFromFile(accountDefault);
            }
            else if (File.Exists(publicDefault))
            {
                windowNode = _layoutManager.GetXmlFromFile(publicDefault);
            }

            if (windowNode != null)
            {
                // The default file's CONFIG attribute on its WINDOW element replaces the phrase; a
                // missing attribute gives an empty config.
                config = XmlHelper.Property(XmlHelper.Node(windowNode, "WINDOW"), "CONFIG", "");
            }

            string getClipText = Clipboard.GetText().Trim();

            // Drops everything up to and including the first colon. IndexOf returns -1 when there
            // is no colon, so Substring(0) keeps the whole text; for "x:abc" the result is "abc".
            getClipText = getClipText.Substring(getClipText.IndexOf(":") + 1);

            string getBaseTypeString = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "ALERT_WINDOW"), "CONFIG_PREFIX"), "BASE", "***");
            // The base prefix is stripped the same way so both strings are compared in the same
            // form.
            getBaseTypeString = getBaseTypeString.Substring(getBaseTypeString.IndexOf(":") + 1);
            if (getClipText.StartsWith(getBaseTypeString))
            {
                // FormatConfigString is called here and again on the next line; an empty result
                // means the clipboard text is not used and the dialog is shown instead.
                if (CollaborateForm.FormatConfigString(getClipText) != "")
                {
                    var configFromClipboard = CollaborateForm.FormatConfigString(getClipText);
                    var alertForm = new AlertForm(_connectionMaster, configFromClipboard);
                    GuiEnvironment.SetWindowOpeningPosition(alertForm, null);
                    alertForm.Show();
                    // Returning here leaves the default files and the dialog unused for this
                    // command.
                    return;
                }

        
            }

            ConfigWindowWrapper newWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            newWindow.InitialConfig = config;
            newWindow.AllowOkayImmediately = true;
            newWindow.IsDefaultStrategy = true;  // Setting this flag will force the default strategy to update when pressing apply / okay    

            // The result is read right after ShowIt, and nothing is saved or opened when the
            // dialog reports Canceled.
            newWindow.ShowIt();
            if (!newWindow.Canceled)
                
            {
                
                config = newWindow.Strategy.MakeConfigString();
                // With a default file loaded, its node gets the new CONFIG and is restored through
                // the layout manager, so the file's other window settings come along;
                // CLICKED_MAIN_FORM_MENU is set before the restore call.
                if (windowNode != null)
                {
                    XmlHelper.SetProperty(XmlHelper.Node(windowNode, "WINDOW"), "CONFIG", config);
                    GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                    _layoutManager.Restore(windowNode, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
                }
                else
                {
                    // Without a default file there is no node to restore, so the config goes
                    // straight to a new positioned AlertForm.
                    var alertForm = new AlertForm(_connectionMaster, config);
                    GuiEnvironment.SetWindowOpeningPosition(alertForm, null);
                    alertForm.Show();

                }
            }
        }

        private void windowsToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Recursively adds a form's parent chain before the form itself, so every parent lands
        /// ahead of its children in targetFormList. Only forms present in sourceFormsList are added
        /// and none twice; for child C of parent P, visiting C adds P then C, and visiting P later
        /// adds nothing.
        /// </summary>
        private void AddFormToList(Form form, List<Form> sourceFormsList, List<Form> targetFormList)
        {
            if (form.ParentForm == null)
            {
                if (sourceFormsList.Contains(form) && !targetFormList.Contains(form))
                    targetFormList.Add(form);
            }
            else
            {
                AddFormToList(form.ParentForm, sourceFormsList, targetFormList);
                if (sourceFormsList.Contains(form) && !targetFormList.Contains(form))
                    targetFormList.Add(form);
            }
        }

        /// <summary>
        /// Builds the parent-first ordering over all open forms; each Contains call scans a list,
        /// so the work grows with the square of the number of forms.
        /// </summary>
        private List<Form> GetFormsProcessingList(List<Form> openForms)
        {
            List<Form> formProceesingList = new List<Form>();
            foreach (Form form in openForms)
            {
                AddFormToList(form, openForms, formProceesingList);
            }

            return formProceesingList;
        }

        /// <summary>
        /// The menu is emptied and rebuilt on every opening, so the window list and labels match
        /// the forms and culture at that moment. Clearing first keeps items from piling up across
        /// openings.
        /// </summary>
        private void windowsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            windowsToolStripMenuItem.DropDown.Items.Clear();
            // All labels below come from this phrases node, and each shows "***" when its phrase
            // is missing.
            List<XmlNode> phrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "WINDOWS_MENU"), "PHRASES");

            // Development mode adds an extra Fill Screen item at the top.
            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem mi = new ToolStripMenuItem();
                mi.Text = "Fill Screen";
                mi.Click +=
                    (object sender1, EventArgs e1) =>
                    {
                        ScreenFiller.FillScreens();
                    };
                windowsToolStripMenuItem.DropDown.Items.Add(mi);
            }

            ToolStripMenuItem miMaxAll = new ToolStripMenuItem();
            miMaxAll.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "SHOW_ALL"), "TEXT", "***");
            miMaxAll.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.ShowAll", _sendManager);
                    // The parent-first order means a parent is restored before its children in
                    // both passes below.
                    List<Form> processingList = GetFormsProcessingList(Application.OpenForms.Cast<Form>().ToList());
                    // First pass: a minimized form whose handle is recorded in
                    // _handleWindowStateList as maximized is maximized again and brought forward.
                    // The main form and the window titled ELDELIO_IS_RUNNING are skipped in both
                    // passes.
                    foreach (Form delayedChildForm in processingList)
                    {
                        if (delayedChildForm != this && !delayedChildForm.IsDisposed && delayedChildForm.WindowState == FormWindowState.Minimized && delayedChildForm.Text != GuiEnvironment.ELDELIO_IS_RUNNING)
                        {
                            // Iterates over a copy of the state list, matching entries by window
                            // handle.
                            foreach (WindowStateList ws in _handleWindowStateList.ToList())
                            {
                                if (ws.handle == delayedChildForm.Handle && ws.windowState == FormWindowState.Maximized)
                                {
                                    ChangeWindowState(delayedChildForm, FormWindowState.Maximized);
                                    delayedChildForm.BringToFront();
                                }
                            }
                        }
                    }

                    // Second pass: every remaining form that is not maximized is set to Normal. A
                    // minimized form recorded as maximized was maximized in pass one and is
                    // skipped here, while a minimized form with no such record ends up Normal.
                    foreach (Form form in processingList)
                    {
                        if (form != this 
                            && !form.IsDisposed 
                            && form.WindowState != FormWindowState.Maximized && form.Text != GuiEnvironment.ELDELIO_IS_RUNNING)
                        {
                            ChangeWindowState(form, FormWindowState.Normal);
                            form.BringToFront();
                        }
                    }

                    // The main form comes to the front last so it sits above the restored windows.
                    BringToFront();

                    SaveWindowStateList();
                };
            windowsToolStripMenuItem.DropDown.Items.Add(miMaxAll);

            ToolStripMenuItem miMinAll = new ToolStripMenuItem();
            miMinAll.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "MINIMIZE_ALL"), "TEXT", "***");
            miMinAll.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.MinimizeAll", _sendManager);
                    // The state list is saved before anything is minimized, so Show All can later
                    // tell which windows were maximized.
                    SaveWindowStateList();

                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                    {
                        // Only top-level forms are minimized; forms with a ParentForm follow their
                        // parent, and the main form and running-indicator window are left alone.
                        if (form != this
                            && form.Text != GuiEnvironment.ELDELIO_IS_RUNNING && form.ParentForm == null)
                        {
                            ChangeWindowState(form, FormWindowState.Minimized);
                        }
                    }

                };

            windowsToolStripMenuItem.DropDown.Items.Add(miMinAll);

            ToolStripMenuItem miMinMain = new ToolStripMenuItem();
            miMinMain.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "MINIMIZE_MAINFORM"), "TEXT", "***");
            miMinMain.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.MinimizeMain", _sendManager);
                    // The flag is set before the main form is minimized.
                    _mainFormMinimized = true;
                    ChangeWindowState(this, FormWindowState.Minimized);
                };


            windowsToolStripMenuItem.DropDown.Items.Add(miMinMain);

            ToolStripSeparator mis1 = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(mis1);

            ToolStripMenuItem miCloseAll = new ToolStripMenuItem();
            miCloseAll.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLOSE_ALL"), "TEXT", "***");
            miCloseAll.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseAll", _sendManager);
                    closeWindows(CloseWindows.All);
                };

            windowsToolStripMenuItem.DropDown.Items.Add(miCloseAll);

            ToolStripMenuItem miCloseUnpinned = new ToolStripMenuItem();
            miCloseUnpinned.Name = "closeAllUnpinnedToolStripMenuItem";
            miCloseUnpinned.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLOSE_ALL_UNPINNED"), "TEXT", "***");
            miCloseUnpinned.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.CloseUnpinned", _sendManager);
                    closeWindows(CloseWindows.Unpinned);
                };

            windowsToolStripMenuItem.DropDown.Items.Add(miCloseUnpinned);


            ToolStripMenuItem miClosePinned = new ToolStripMenuItem();
            miClosePinned.Name = "closeAllPinnedToolStripMenuItem";
            miClosePinned.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLOSE_ALL_PINNED"), "TEXT", "***");
            miClosePinned.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.ClosePinned", _sendManager);
                    closeWindows(CloseWindows.Pinned);
                };

            windowsToolStripMenuItem.DropDown.Items.Add(miClosePinned);

            if (GuiEnvironment.DevelopmentMode)
            {
                ToolStripMenuItem miCloseUnDocked = new ToolStripMenuItem();
                // These development-only items fall back to English text instead of "***" when
                // their phrases are missing.
                miCloseUnDocked.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLOSE_ALL_UNDOCKED"), "TEXT", "Close All Undocked");
                miCloseUnDocked.Click +=
                    (object sender1, EventArgs e1) =>
                    {
                        GuiEnvironment.RecordUseCase("Main.Windows.CloseUndocked", _sendManager);
                        closeWindows(CloseWindows.UnDocked);
                    };

                windowsToolStripMenuItem.DropDown.Items.Add(miCloseUnDocked);

                ToolStripMenuItem miCloseDocked = new ToolStripMenuItem();
                miCloseDocked.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLOSE_ALL_DOCKED"), "TEXT", "Close All Docked");
                miCloseDocked.Click +=
                    (object sender1, EventArgs e1) =>
                    {
                        GuiEnvironment.RecordUseCase("Main.Windows.CloseDocked", _sendManager);
                        closeWindows(CloseWindows.Docked);
                    };

                windowsToolStripMenuItem.DropDown.Items.Add(miCloseDocked);
            }

            ToolStripSeparator mis2 = new ToolStripSeparator();
            windowsToolStripMenuItem.DropDown.Items.Add(mis2);

            ToolStripMenuItem miClear = new ToolStripMenuItem();
            miClear.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CLEAR_ALL"), "TEXT", "***");
            miClear.Click +=
                (object sender1, EventArgs e1) =>
                {
                    GuiEnvironment.RecordUseCase("Main.Windows.ClearAll", _sendManager);
                    clearAllWindows();
                };

            windowsToolStripMenuItem.DropDown.Items.Add(miClear);

            ToolStripMenuItem miList = new ToolStripMenuItem();
            // The List submenu gets one entry per visible, undisposed form other than the main
            // form, with dock forms carrying a nested submenu of their children.
            miList.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "LIST"), "TEXT", "***"); ;

            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if ((form != this) && (!form.IsDisposed) && (form.Visible))
                {
                    // A MainDockForm gets its own entry whose submenu lists its ChildForms; the
                    // continue below keeps it out of the plain-form branch.
                    if (form is MainDockForm)
                    {
                        // A per-iteration local is captured so each click handler acts on its own
                        // form.
                        var saveForm = form;
                        ToolStripMenuItem miDockForm = new ToolStripMenuItem();

                        miDockForm.Text = form.Text;
                        if (form.WindowState == FormWindowState.Minimized)
                        {
                            // Minimized windows are shown in parentheses, for example "(Alerts)".
                            miDockForm.Text = "(" + miDockForm.Text + ")";
                        }
                        miDockForm.Click +=
                            (object sender1, EventArgs e1) =>
                            {
                                GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                                // The argument is an assignment: WindowState is set to Normal
                                // first and that same value is passed to ChangeWindowState.
                                ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                                saveForm.BringToFront();
                            };

                        if (form.Icon != null)
                        {
                            // The form's icon is scaled to a 16 by 16 image for the menu.
                            miDockForm.Image = new Icon(form.Icon, 16, 16).ToBitmap();
                        }

                        foreach (Form childForm in ((MainDockForm)form).ChildForms)
                        {
                            ToolStripMenuItem miChildForm = new ToolStripMenuItem();

                            miChildForm.Text = childForm.Text;
                            // An untitled child gets a localized generic name only when its exact
                            // type is AlertForm or TopListForm; subclasses and other types stay
                            // blank.
                            if (miChildForm.Text == "")
                            {
                                if (childForm.GetType() == typeof(AlertForm))
                                {

                                    miChildForm.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "ALERT_WINDOW"), "TEXT", "***");
                                }
                                else if (childForm.GetType() == typeof(TopListForm))
                                {
                                    miChildForm.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "TOP_LIST_WINDOW"), "TEXT", "***");
                                }                                    
                            }
                            // Clicking a child restores and raises its dock form, then activates
                            // the WindowDocumentDock that hosts the child.
                            miChildForm.Click +=
                                (object sender1, EventArgs e1) =>
                                {
                                    GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                                    ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                                    saveForm.BringToFront();
                                    var wdd = childForm.ParentForm as WindowDocumentDock;
                                    wdd.Activate();
                                };

                            if (childForm.Icon != null)
                            {
                                miChildForm.Image = new Icon(childForm.Icon, 16, 16).ToBitmap();
                            }

                            miDockForm.DropDown.Items.Add(miChildForm);

                        }

                        miList.DropDown.Items.Add(miDockForm);
                        continue;
                    }
                    else
                    {

                        // Forms that are WindowDocumentDock themselves, forms hosted in one, and
                        // EvvoTia.WindowDocumentDock instances get no top-level entry; hosted
                        // forms are listed under their dock form instead.
                        if (!(form is WindowDocumentDock))
                        {
                            if (form.ParentForm == null || !(form.ParentForm is WindowDocumentDock))
                            {
                                if (!(form is EvvoTia.WindowDocumentDock))
                                {

                                    if (!form.IsDisposed)
                                    {
                                        var saveForm = form;
                                        ToolStripMenuItem mi = new ToolStripMenuItem();

                                        mi.Text = form.Text;
                                        if (mi.Text == "")
                                        {
                                            if (form.GetType() == typeof(AlertForm))
                                            {

                                                mi.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "ALERT_WINDOW"), "TEXT", "***");
                                            }
                                            else if (form.GetType() == typeof(TopListForm))
                                            {
                                                mi.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "TOP_LIST_WINDOW"), "TEXT", "***");
                                            }
                                        }
                                        // The parentheses are applied after the generic-name
                                        // fallback, so an untitled minimized alert shows its
                                        // localized name in parentheses.
                                        if (form.WindowState == FormWindowState.Minimized)
                                        {
                                            mi.Text = "(" + mi.Text + ")";
                                        }
                                        mi.Click +=
                                            (object sender1, EventArgs e1) =>
                                            {
                                                GuiEnvironment.RecordUseCase("Main.Windows.OtherWindow", _sendManager);
                                                ChangeWindowState(saveForm, saveForm.WindowState = FormWindowState.Normal);
                                                saveForm.BringToFront();
                                            };

                                        if (form.Icon != null)
                                        {
                                            mi.Image = new Icon(form.Icon, 16, 16).ToBitmap();
                                        }

                                        miList.DropDown.Items.Add(mi);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            windowsToolStripMenuItem.DropDown.Items.Add(miList);

            // When no form qualified, a single disabled "none" item keeps the submenu from being
            // empty.
            if (miList.DropDown.Items.Count == 0)
            {
                ToolStripMenuItem mi = new ToolStripMenuItem();
                mi.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "NONE"), "TEXT", "***");
                mi.Enabled = false;
                miList.DropDown.Items.Add(mi);
            }
        }

        /// <summary>
        /// Selects which group of forms closeWindows closes.
        /// </summary>
        enum CloseWindows { All, Pinned, Unpinned, Docked, UnDocked };
        
        /// <summary>
        /// Collects the matching forms into closeWindowList first and only then closes them, since
        /// closing changes Application.OpenForms. Exceptions are caught and discarded, so a failure
        /// part-way leaves the remaining forms open and skips hiding the two shared windows.
        /// </summary>
        private void closeWindows(CloseWindows closeWindows)
        {
            try
            {
                // In dock panel mode, closing all starts by having the layout manager close the
                // dock panel forms.
                if ((_dockPanelMode) && (closeWindows == CloseWindows.All))
                {
                    _layoutManager.CloseDockPanelForms(false);
                }

                List<Form> closeWindowList = new List<Form>();
                // The Where and ToList take a snapshot of undisposed forms before any form is
                // closed.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    ISaveLayout sl = form as ISaveLayout;

                    switch (closeWindows)
                    {
                        // All closes only forms that implement ISaveLayout.
                        case CloseWindows.All:
                            if (sl != null)
                            {
                                closeWindowList.Add(form);
                            }
                            break;
                        case CloseWindows.Pinned:
                            // Pinned closes a pinned ISaveLayout form not hosted in a
                            // WindowDocumentDock, or a pinned MainDockForm; every other form hits
                            // continue.
                            if (!(sl != null && sl.Pinned && !(form.ParentForm is WindowDocumentDock)) && 
                                !((form as MainDockForm) != null && (form as MainDockForm).Pinned))
                                { continue; }
                                else
                            {  closeWindowList.Add(form); }
                            break;
                        case CloseWindows.Unpinned:
                            // Unpinned is the mirror rule: an unpinned ISaveLayout form outside a
                            // WindowDocumentDock, or an unpinned MainDockForm.
                            if (!(sl != null && !sl.Pinned && !(form.ParentForm is WindowDocumentDock)) &&
                                !((form as MainDockForm) != null && !(form as MainDockForm).Pinned))
                            { continue; }
                            else
                            { closeWindowList.Add(form); }
                            break;
                        case CloseWindows.Docked:
                            // Docked closes every MainDockForm, whether or not it implements
                            // ISaveLayout.
                            if (IsDockWindow(form))
                            {
                                closeWindowList.Add(form);
                            }
                            break;
                        case CloseWindows.UnDocked:
                            // UnDocked closes ISaveLayout forms that are neither a MainDockForm, a
                            // WindowDocumentDock, nor hosted inside one.
                            if (sl != null && !IsDockWindow(form) && !IsDockChildWindow(form))
                            {
                                closeWindowList.Add(form);
                            }
                            break;
                    }
                }
                foreach (Form x in closeWindowList)
                {
                    // When FormLayoutClosedCode is set, closing each form is left entirely to that
                    // hook and Close and Dispose are not called here.
                    if (GuiEnvironment.FormLayoutClosedCode != null)
                    {
                        GuiEnvironment.FormLayoutClosedCode(x);
                    }
                    else
                    {
                        x.Close();
                        // A form still undisposed after Close is disposed explicitly.
                        if (x != null && !x.IsDisposed)
                        {                          
                            x.Dispose();
                        }
                    }
                }
                // The shared symbol list and external linking windows are hidden after every close
                // command, whatever the group.
                GuiEnvironment.symbolListForm.Hide();
                GuiEnvironment.externalLinking.Hide();
            }
            catch 
            {
            }
         }

        private bool IsDockWindow(Form form)
        {
            return form is MainDockForm;
        }

        /// <summary>
        /// True for a WindowDocumentDock itself or for any form whose ParentForm is one.
        /// </summary>
        private bool IsDockChildWindow(Form form)
        {
            if (form is WindowDocumentDock)
            {
                return true;
            }
            else
            {
                return form.ParentForm != null && form.ParentForm is WindowDocumentDock;
            }
        }

        /// <summary>
        /// Calls onClearData on every open, undisposed form implementing IClearData; other forms
        /// are left alone, and no window is closed.
        /// </summary>
        private void clearAllWindows()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                IClearData cd = form as IClearData;
                if (cd != null)
                {
                    cd.onClearData();
                }
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the main form goes through its normal closing events.
            this.Close();
        }

        /// <summary>
        /// Off the GUI thread, the handler re-queues itself with BeginInvoke and returns without
        /// waiting, so the work always runs on the GUI thread.
        /// </summary>
        private void _LoginManager_AccountStatus(LoginManager source, AccountStatusArgs args)
        {
            if(this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => _LoginManager_AccountStatus(source, args)));
                return;
            }

            // A status arriving after the form is disposed is ignored.
            if (!this.IsDisposed)
            {
                SupportUploadLogger.Log(string.Format(
                    "MainForm._LoginManager_AccountStatus — account status received: {0}",
                    args.accountStatus));

                // Software that needs to see the account status is constantly watching this class.  :-(
                // And this method may end up being called on other threads.
                // To avoid that, I'm going to restart this on the GUI thread.
                // For naming clarity, I'm calling this function SetAccountStatusReal to
                // show that it's the real method that actually does the work.
                SetAccountStatusReal(args);

                // OKAY starts the market data client if needed and restarts it, DISABLED
                // disconnects it, and any other status changes nothing here.
                switch (args.accountStatus)
                {
                    case AccountStatus.OKAY:
                        // A creation failure is logged rather than thrown, so the account status
                        // handling still completes.
                        if (!MarketDataClient.Created)
                        {
                            try
                            {
                                GuiEnvironment.CreateMarketDataClient();
                            }
                            catch (Exception ex)
                            {
                                CyleNia.Logging.TILogger.Error(ex.Message, ex);
                            }
                        }

                        // Checked again because creation may have failed, in which case there is
                        // no instance to restart.
                        if (MarketDataClient.Created)
                        {
                            MarketDataClient.Instance.Restart();
                        }

                        break;
                    case AccountStatus.DISABLED:

                        if (MarketDataClient.Created)
                        {
                            MarketDataClient.Instance.Disconnect();
                        }

                        break;
                    default:
                        break;
                }
            }
        }
    }
}
