/*
 * Shows the SymbolListsCacheManager's lists, sorted by name, in a list box, and the chosen list's
 * symbols in a text box. The symbols come separately. Each ShowLists asks the server for the
 * symbols of all lists, and the reply is parsed in the send callback into _symbolsOfList, a cache
 * keyed by list id and guarded by a lock because the callback and the UI thread both touch it.
 * Create, rename, delete and save go through the cache manager. Save and delete also update the
 * local cache at once, so the text box does not wait for the server. The cache manager's ready
 * event reruns ShowLists on the UI thread, and Dispose detaches it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Tells the main window that the symbol list window was closed while minimized, so that it
    /// makes a new one.
    /// </summary>
    public delegate void SymbolListFormCloseMinimizedHandler();

    /// <summary>
    /// The user's symbol lists, kept on the server: the lists (SymbolListsCacheManager) on the
    /// left, to add, rename and delete; the symbols of the chosen list on the right, one a line,
    /// saved with Save. There is one such window for the program: closing it hides it, except
    /// when it is minimized, when it closes and OnSymbolListFormCloseMinimized asks the main
    /// window for a new one. Its place and whether it shows are kept in the layout
    /// (SYMBOL_LIST_WINDOW, through LayoutManager.SpecialSaveLayout).
    /// </summary>
    public class SymbolListForm : Form
    {
        public const string FORM_TYPE = "SYMBOL_LIST_WINDOW";

        /// <summary>
        /// Static, so every instance and its copies share one icon cache under FORM_TYPE.
        /// </summary>
        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly SymbolListsCacheManager _cacheManager;
        private readonly ListBox _lists = new ListBox();
        private readonly TextBox _symbols = new TextBox();
        private readonly Button _saveButton = new Button();
        /// <summary>
        /// Holds each list id's symbols as newline-joined text. It is written by the server reply,
        /// SaveSymbols and DeleteList, read by ShowSymbols, and always used under its own lock.
        /// </summary>
        private readonly Dictionary<int, string> _symbolsOfList = new Dictionary<int, string>();

        public SymbolListForm(IConnectionMaster connectionMaster, SymbolListsCacheManager cacheManager)
        {
            _connectionMaster = connectionMaster;
            _cacheManager = cacheManager;
            Text = "Symbol Lists";
            Size = new Size(420, 360);
            _windowIconCache.SetIcon(this);
            BuildWindow();
            selectTheFont();
            if (_cacheManager != null)
            {
                // Detached again in Dispose; otherwise the cache manager's event would keep a
                // reference to the disposed window.
                _cacheManager.SymbolListsReadyUpdate += CacheManager_SymbolListsReadyUpdate;
            }
            ShowLists();
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        /// <summary>
        /// The window was closed while minimized.
        /// </summary>
        public event SymbolListFormCloseMinimizedHandler OnSymbolListFormCloseMinimized;

        /// <summary>
        /// A new window like this one, at its normal bounds (for a window that is minimized or
        /// maximized and hidden).
        /// </summary>
        public SymbolListForm CreateCopyFromRestoreBounds()
        {
            // The copy subscribes on its own and asks the server again; its symbol cache starts
            // empty.
            SymbolListForm copy = new SymbolListForm(_connectionMaster, _cacheManager);
            copy.StartPosition = FormStartPosition.Manual;
            // RestoreBounds gives the normal-state bounds even while this window is minimized or
            // maximized.
            copy.Bounds = RestoreBounds;
            return copy;
        }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings ?? Font;
        }

        #region Layout

        /// <summary>
        /// Writes the window's place and whether it shows (a LayoutManager.SpecialSaveLayout).
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            if (IsDisposed)
            {
                return;
            }
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            // A window hidden when the layout is saved is stored with VISIBLE false and restored
            // hidden.
            XmlHelper.SetProperty(description, "VISIBLE", Visible);
        }

        /// <summary>
        /// Takes the place saved in a layout and shows the window when it showed then (the
        /// restore rule of SYMBOL_LIST_WINDOW).
        /// </summary>
        public void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            if (IsDisposed)
            {
                return;
            }
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition);
            // A missing VISIBLE counts as true; only an explicit false hides the window.
            if (!XmlHelper.Property(description, "VISIBLE", true))
            {
                Hide();
            }
        }

        #endregion

        #region Lists

        private void CacheManager_SymbolListsReadyUpdate(object sender)
        {
            if (!IsDisposed)
            {
                // The event may arrive off the UI thread, so BeginInvokeIfRequired moves ShowLists
                // onto it.
                this.BeginInvokeIfRequired(ShowLists);
            }
        }

        private SymbolListsCacheManager.SymbolListInfo ChosenList
        {
            get { return _lists.SelectedItem as ListItem == null ? null : ((ListItem)_lists.SelectedItem).List; }
        }

        private void ShowLists()
        {
            // The chosen id is taken before Clear drops the selection, and the list with that id
            // is reselected after the rebuild; the id is 0 when nothing was chosen.
            int chosen = ChosenList?.Id ?? 0;
            _lists.Items.Clear();
            foreach (SymbolListsCacheManager.SymbolListInfo list in (_cacheManager?.GetSymbolLists() ?? new List<SymbolListsCacheManager.SymbolListInfo>()).OrderBy(l => l.Name))
            {
                int index = _lists.Items.Add(new ListItem(list));
                if (list.Id == chosen)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which calls ShowSymbols.
                    _lists.SelectedIndex = index;
                }
            }
            // Every rebuild of the lists fetches the symbols of all lists again.
            AskForSymbols();
        }

        /// <summary>
        /// Asks the server for the symbols of the lists ("symbol_list" get_lists: a LIST element
        /// a list, its symbols the text).
        /// </summary>
        private void AskForSymbols()
        {
            ISendManager sendManager = _connectionMaster?.SendManager;
            if (sendManager == null)
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "symbol_list", "subcommand", "get_lists"), (body, clientId) =>
            {
                XmlDocument answer = XmlHelper.Get(body);
                if (answer == null || answer.DocumentElement == null)
                {
                    return;
                }
                Dictionary<int, string> symbols = new Dictionary<int, string>();
                foreach (XmlElement list in answer.DocumentElement.ChildNodes.OfType<XmlElement>().Where(node => node.Name == "LIST"))
                {
                    int id;
                    if (int.TryParse(list.GetAttribute("ID"), out id))
                    {
                        // Splitting on whitespace and rejoining with line breaks turns "A B\tC"
                        // into three lines, A, B and C. A later LIST with the same ID replaces the
                        // earlier one.
                        symbols[id] = string.Join(Environment.NewLine, list.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                // With a handle, the reply is marshalled to the UI thread and shown. Without one,
                // it is only stored, so a later ShowSymbols still finds it.
                if (!IsDisposed && IsHandleCreated)
                {
                    this.BeginInvokeIfRequired(() => SymbolsReceived(symbols));
                }
                else
                {
                    lock (_symbolsOfList)
                    {
                        foreach (KeyValuePair<int, string> pair in symbols)
                        {
                            _symbolsOfList[pair.Key] = pair.Value;
                        }
                    }
                }
            });
        }

        private void SymbolsReceived(Dictionary<int, string> symbols)
        {
            lock (_symbolsOfList)
            {
                foreach (KeyValuePair<int, string> pair in symbols)
                {
                    _symbolsOfList[pair.Key] = pair.Value;
                }
            }
            ShowSymbols();
        }

        private void ShowSymbols()
        {
            SymbolListsCacheManager.SymbolListInfo list = ChosenList;
            string symbols = "";
            if (list != null)
            {
                lock (_symbolsOfList)
                {
                    // TryGetValue leaves symbols null for an id the server has not sent, which the
                    // ?? "" below covers.
                    _symbolsOfList.TryGetValue(list.Id, out symbols);
                }
            }
            _symbols.Text = symbols ?? "";
            // With no list chosen, the text box and Save are disabled.
            _symbols.Enabled = list != null;
            _saveButton.Enabled = list != null;
        }

        private void NewList()
        {
            string name = Microsoft.VisualBasic.Interaction.InputBox("Name of the new list:", Text, "");
            if (string.IsNullOrWhiteSpace(name) || _cacheManager == null)
            {
                return;
            }
            int id = _cacheManager.CreateList(name.Trim());
            // A returned id of 0 is handled as the lists not having arrived yet, as the message
            // says.
            if (id == 0)
            {
                new OkForm(Text, "The lists have not come from the server yet.").ShowDialog(this);
                return;
            }
            ShowLists();
            // The new list is selected by id after ShowLists rebuilds the items. If it is not
            // among them, FirstOrDefault gives null and nothing is selected.
            _lists.SelectedItem = _lists.Items.Cast<ListItem>().FirstOrDefault(item => item.List.Id == id);
        }

        private void RenameList()
        {
            SymbolListsCacheManager.SymbolListInfo list = ChosenList;
            if (list == null)
            {
                return;
            }
            string name = Microsoft.VisualBasic.Interaction.InputBox("New name of the list:", Text, list.Name);
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            _cacheManager.RenameList(list.Id, name.Trim());
            ShowLists();
        }

        private void DeleteList()
        {
            SymbolListsCacheManager.SymbolListInfo list = ChosenList;
            if (list == null || new YesNoForm(Text, "Delete the list " + list.Name + "?").ShowDialog(this) != DialogResult.Yes)
            {
                return;
            }
            _cacheManager.DeleteList(list.Id);
            lock (_symbolsOfList)
            {
                // Drops the local copy too, so a list recreated with the same id does not show
                // stale symbols.
                _symbolsOfList.Remove(list.Id);
            }
            ShowLists();
        }

        private void SaveSymbols()
        {
            SymbolListsCacheManager.SymbolListInfo list = ChosenList;
            if (list == null)
            {
                return;
            }
            // Splits on spaces, commas, tabs and line breaks, upper-cases each symbol and removes
            // duplicates: "a, b\nA" becomes A and B.
            List<string> symbols = _symbols.Text.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(symbol => symbol.Trim().ToUpperInvariant()).Distinct().ToList();
            _cacheManager.SetAllSymbols(list.Id, symbols);
            lock (_symbolsOfList)
            {
                // Stores the cleaned list, so the box shows it one symbol per line at once.
                _symbolsOfList[list.Id] = string.Join(Environment.NewLine, symbols);
            }
            ShowSymbols();
        }

        private class ListItem
        {
            public ListItem(SymbolListsCacheManager.SymbolListInfo list)
            {
                List = list;
            }

            public SymbolListsCacheManager.SymbolListInfo List { get; }

            public override string ToString()
            {
                // The ListBox displays ToString, so each item shows its list's name.
                return List.Name;
            }
        }

        #endregion

        private void BuildWindow()
        {
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 150 };
            _lists.Dock = DockStyle.Fill;
            // With IntegralHeight off, the list box fills its panel exactly instead of shrinking
            // to whole item rows.
            _lists.IntegralHeight = false;
            _lists.SelectedIndexChanged += (sender, e) => ShowSymbols();
            FlowLayoutPanel listButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            Button newButton = new Button { Text = "New...", AutoSize = true };
            newButton.Click += (sender, e) => NewList();
            Button renameButton = new Button { Text = "Rename...", AutoSize = true };
            renameButton.Click += (sender, e) => RenameList();
            Button deleteButton = new Button { Text = "Delete", AutoSize = true };
            deleteButton.Click += (sender, e) => DeleteList();
            listButtons.Controls.AddRange(new Control[] { newButton, renameButton, deleteButton });
            split.Panel1.Controls.Add(_lists);
            // The button panel is added after the list box, so it is docked first and takes the
            // bottom of the left panel.
            split.Panel1.Controls.Add(listButtons);

            _symbols.Dock = DockStyle.Fill;
            _symbols.Multiline = true;
            _symbols.ScrollBars = ScrollBars.Vertical;
            _symbols.AcceptsReturn = true;
            _symbols.CharacterCasing = CharacterCasing.Upper;
            _saveButton.Text = "Save";
            _saveButton.Dock = DockStyle.Bottom;
            _saveButton.Click += (sender, e) => SaveSymbols();
            split.Panel2.Controls.Add(_symbols);
            split.Panel2.Controls.Add(_saveButton);
            Controls.Add(split);
            // Runs before any list exists, so the text box and Save start disabled.
            ShowSymbols();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // When the user closes the window while it is minimized, the close goes through
                // and the main window is told to make a new one. Closes for other reasons, such as
                // the application exiting, are never cancelled.
                if (WindowState == FormWindowState.Minimized)
                {
                    OnSymbolListFormCloseMinimized?.Invoke();
                }
                else
                {
                    // The program keeps one symbol list window: closing it hides it.
                    e.Cancel = true;
                    Hide();
                }
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _cacheManager != null)
            {
                _cacheManager.SymbolListsReadyUpdate -= CacheManager_SymbolListsReadyUpdate;
            }
            base.Dispose(disposing);
        }
    }
}
