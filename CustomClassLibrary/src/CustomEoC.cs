/*
 * Shows a live grid of alerts for one alert category. Setting Category subscribes NewAlert to the
 * connection's traditional alerts manager. Each message for that category is parsed, given derived
 * volume-percent and position-in-range fields, checked against the user's FilterValues, spoken or
 * acted on through Actions, and inserted at the top of the bound list. Columns come from a fixed
 * XML column list (a shorter one for preview categories) and are built once, when the form first
 * becomes visible. SaveLayout and Restore carry the category, pin state, window name, filter
 * limits, column state, actions and symbol linking through the layout XML, while a marketing panel
 * covers the grid unless the account is authorized.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using System.Xml;
using System.Collections.Generic;
using static CyleNia.TIProGUI.DataCell;
using System.Windows.Input;

namespace CustomClassLibrary
{
    /// <summary>
    /// One alert window for one category; its interface members are grouped in regions named after
    /// the interfaces they answer.
    /// </summary>
    public class CustomEoC : System.Windows.Forms.Form, ISaveLayout, ISnapToGrid, IRowSelect, IGrid, IFont, IAccountStatusChanged, IClearData, IContextMenuStrip, ISymbolLinkingChannel
    {
        /// <summary>
        /// True from the constructor until the first VisibleChanged, so the column build and the
        /// row-select, grid-line and font setup run once per form.
        /// </summary>
        private bool _justCreated;

        #region ISaveLayout
        /// <summary>
        /// Invoked by SaveLayout before the base node is written; SaveLayoutCode is invoked after,
        /// with the new node.
        /// </summary>
        public Action<Form> PreSaveLayoutCode { get; set; }
        public Action<Form, XmlNode> SaveLayoutCode { get; set; }
        /// <summary>
        /// Set by the restore rule in RegisterLayout after Restore has run, to the node the window
        /// was restored from.
        /// </summary>
        public XmlNode RestoredLayout { get; set; }

        /// <summary>
        /// Static, so every window of this type shares one cache keyed by FORM_TYPE; the
        /// constructor calls SetIcon on it.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        public bool InPreviewMode
        {
            get
            {
                return _inPreviewMode;
            }
            set
            {
                _inPreviewMode = value;
            }
        }
        public string UseCasePrefix
        {
            get
            {
                return _useCasePrefix;
            }
            set
            {
                _useCasePrefix = value;
            }
        }
        #endregion ISaveLayout

        #region IContextMenuStrip
        /// <summary>
        /// The grid's menu is contextMenuStrip1, as wired in InitializeComponent.
        /// </summary>
        public ContextMenuStrip MyContextMenuStrip
        {
            get
            {
                return dataGridView1.ContextMenuStrip;
            }
        }
        #endregion IContextMenuStrip

        private bool _inPreviewMode;
        private bool _pinned;
        /// <summary>
        /// Created in the constructor before SetAuthorizedStatus runs, because that method calls
        /// setAllowed on it.
        /// </summary>
        public Actions _actions;
        /// <summary>
        /// Set to null when the form closes.
        /// </summary>
        private ISendManager _sendManager;
        /// <summary>
        /// File name without directory from the last Save As, offered again as the default name
        /// next time.
        /// </summary>
        private string _fileNameSaved;
        private readonly IConnectionMaster _connectionMaster;

        private System.ComponentModel.IContainer components = null;
        private Informacija.FormSnapper formSnapper1;
        private DataGridView dataGridView1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem pinnedToolStripMenuItem;
        private ToolStripMenuItem saveToCloudToolStripMenuItem;
        private ToolStripMenuItem duplicateToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem customizeToolStripMenuItem;
        private ToolStripMenuItem actionsToolStripMenuItem;
        private CustomPanel pnlMarketing;
        private Label lblMessage;
        private LinkLabel linkLabel;
        private ToolStripMenuItem sendSymbolToToolStripMenuItem;
        private ToolStripMenuItem dummyToolStripMenuItem;
        private ToolStripMenuItem symbolLinkingToolStripMenuItem;

        /// <summary>
        /// Key shared by the restore rule, LayoutManager.SaveBase, the column infos, the icon cache
        /// and column-state restore.
        /// </summary>
        private const string FORM_TYPE = "END_OF_CANDLE";
        /// <summary>
        /// Full column list; each element's CODE names the RowData field shown. volPercent and RD
        /// are filled by this form, not by the alert message.
        /// </summary>
        private string _xmlString = "<COLUMNS><TIME CODE=\"D_Time\" DESCRIPTION=\"Time\" FORMAT=\"\" TEXT_FIELD=\"1\" TEXT_HEADER=\"1\" /><symbol CODE=\"D_Symbol\" DESCRIPTION=\"Symbol\" FORMAT=\"\" TEXT_FIELD=\"1\" TEXT_HEADER=\"1\" /><entry CODE=\"Entry\" DESCRIPTION=\"Entry\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><stop CODE=\"Stop\" DESCRIPTION=\"Stop\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><prev_close CODE=\"prev_close\" DESCRIPTION=\"Previous Close\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><tvol CODE=\"tvol\" DESCRIPTION=\"Today's Volume\" FORMAT=\"0\" UNITS=\"Shares\" TEXT_HEADER=\"1\" /><advol CODE=\"advol\" DESCRIPTION=\"Average Daily Volume\" FORMAT=\"0\" UNITS=\"Shares / Day\" TEXT_HEADER=\"1\" /><volPercent CODE=\"volPercent\" DESCRIPTION=\"Volume Percent\" FORMAT=\"2\" UNITS=\"%\" GRAPHICS=\"RBCone\" TEXT_HEADER=\"1\" /><RD CODE=\"RD\" DESCRIPTION=\"Position in Range\" FORMAT=\"1\" UNITS=\"%\" GRAPHICS=\"%R\" TEXT_HEADER=\"1\" /><rel_vol CODE=\"rel_vol\" DESCRIPTION=\"Relative Volume\" FORMAT=\"2\" UNITS=\"Ratio\" TEXT_HEADER=\"1\" /></COLUMNS>";
        /// <summary>
        /// Preview column list: the same as the full list without the RD and rel_vol columns.
        /// </summary>
        private string _xmlStringPreview = "<COLUMNS><TIME CODE=\"D_Time\" DESCRIPTION=\"Time\" FORMAT=\"\" TEXT_FIELD=\"1\" TEXT_HEADER=\"1\" /><symbol CODE=\"D_Symbol\" DESCRIPTION=\"Symbol\" FORMAT=\"\" TEXT_FIELD=\"1\" TEXT_HEADER=\"1\" /><entry CODE=\"Entry\" DESCRIPTION=\"Entry\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><stop CODE=\"Stop\" DESCRIPTION=\"Stop\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><prev_close CODE=\"prev_close\" DESCRIPTION=\"Previous Close\" FORMAT=\"p\" UNITS=\"$\" TEXT_HEADER=\"1\" /><tvol CODE=\"tvol\" DESCRIPTION=\"Today's Volume\" FORMAT=\"0\" UNITS=\"Shares\" TEXT_HEADER=\"1\" /><advol CODE=\"advol\" DESCRIPTION=\"Average Daily Volume\" FORMAT=\"0\" UNITS=\"Shares / Day\" TEXT_HEADER=\"1\" /><volPercent CODE=\"volPercent\" DESCRIPTION=\"Volume Percent\" FORMAT=\"2\" UNITS=\"%\" GRAPHICS=\"RBCone\" TEXT_HEADER=\"1\" /></COLUMNS>";
        /// <summary>
        /// Reused for each column build; LoadXml replaces whatever it held.
        /// </summary>
        private XmlDocument _xmlDoc = new XmlDocument();
        private LinkLabel.Link _link = new LinkLabel.Link();
        /// <summary>
        /// Holds the window name and filter limits; the Customize dialog replaces the whole object
        /// on OK.
        /// </summary>
        private FilterValues _filterValues = new FilterValues();

        /// <summary>
        /// Used both to read column order and state from the grid or XML and to write it to the
        /// other side.
        /// </summary>
        private ColumnListState _columnListState = new ColumnListState();
        /// <summary>
        /// Only appended to; since the build runs once per form, it holds one copy of the column
        /// list.
        /// </summary>
        private List<ColumnInfo> _columnInfoList = new List<ColumnInfo>();
        /// <summary>
        /// Newest alert at index 0. The handlers index it with the grid's row index, treating grid
        /// rows and list items as being in the same order.
        /// </summary>
        private readonly BindingList<RowData> _bindingList = new BindingList<RowData>();

        /// <summary>
        /// Builds the grid's columns from the XML list: every child of COLUMNS becomes a
        /// ColumnInfo, and each info turns into a grid column with a text header that wraps.
        /// </summary>
        private void reloadTheColumnsFromColumnInfos()
        {
            dataGridView1.RowTemplate.DefaultCellStyle.Padding = new Padding(0);
            // Row height is the font's text height plus 3; e.g. if "X" measures 13 pixels tall,
            // rows are 16.
            dataGridView1.RowTemplate.Height = TextRenderer.MeasureText("X", dataGridView1.Font).Height + 3;
            dataGridView1.EnableHeadersVisualStyles = false;

            dataGridView1.Columns.Clear();

            // Matches any category containing "preview"; Restore's default category
            // "tipro-preview_GBI5" does, so a layout without CATEGORY gets the shorter list.
            if (_category.Contains("preview"))
            {
                _xmlDoc.LoadXml(_xmlStringPreview);
            }
            else
            {
                _xmlDoc.LoadXml(_xmlString);
            }


            // The element order in the XML is the starting left-to-right column order.
            foreach (XmlNode n in XmlHelper.Enum(XmlHelper.Node(_xmlDoc, "COLUMNS")))
            {
                _columnInfoList.Add(new ColumnInfo(n, FORM_TYPE));
            }

            foreach (ColumnInfo o in _columnInfoList)
            {
                // Forced on for every column, whatever the XML says.
                o.TextHeader = true;
                DataGridViewColumn column = GetColumn(o, _connectionMaster, this, null, false, null, null, SymbolPlusLayoutType.Name);
                column.HeaderCell.Style.WrapMode = DataGridViewTriState.True;
                dataGridView1.Columns.Add(column);
            }
        }

        private string _category = "";
        /// <summary>
        /// Changes only when the value differs. A non-empty new value subscribes NewAlert under it,
        /// and the window name held in the filter values is set to the resulting title.
        /// </summary>
        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (value != _category)
                {
                    _category = value;
                    if (_category != null && "" != _category)
                    {
                        _connectionMaster.TraditionalAlertsManager.Subscribe(_category, NewAlert);
                    }
                    // The title is replaced only while it is still a default: empty, "CustomEoC",
                    // or the category's code plus " (EOC)". E.g. for "x_GBI5", a title of "GBI5
                    // (EOC)" becomes "GBI5", while a user-chosen name is kept.
                    if (this.Text == "" || this.Text == getFilterCode(_category) + " (EOC)" || this.Text == "CustomEoC")
                    {
                        this.Text = getFilterCode(_category);
                    }
                    _filterValues.setWindowName(this.Text);
                }
            }
        }

        /// <summary>
        /// Values for the alert template's placeholders. DESCRIPTION is "GBI" when the category
        /// contains GBI (checked last, so it wins over RBI), "RBI" when it contains only RBI, else
        /// empty. PRICE is the row's entry field, not its price field.
        /// </summary>
        private Dictionary<string, string> GetSubstitutionRules(RowData data, string category)
        {
            Dictionary<string, string> substitutionRules = new Dictionary<string, string>();
            string description = "";
            if (category.Contains("RBI"))
            {
                description = "RBI";
            }
            if (category.Contains("GBI"))
            {
                description = "GBI";
            }
            substitutionRules.Add("DESCRIPTION", description);
            substitutionRules.Add("SYMBOL", CommonAlertFields.GetSymbol(data));
            substitutionRules.Add("WINDOW_NAME", this.Text);
            substitutionRules.Add("PRICE", data.GetAsDouble("entry").ToString());
            return substitutionRules;
        }

        /// <summary>
        /// Uses the window-specific template when one is set, otherwise the default one.
        /// </summary>
        private string GetAlertTemplate()
        {
            if (string.IsNullOrEmpty(GuiEnvironment.RBI_GBIWindowAlertTemplate))
            {
                return GuiEnvironment.DefaultAlertTemplate;
            }
            else
            {
                return GuiEnvironment.RBI_GBIWindowAlertTemplate;
            }
        }

        private string _useCasePrefix = "";
        /// <summary>
        /// Starts on the default channel; changed from the Symbol Linking submenu or the interface,
        /// and passed with every symbol send.
        /// </summary>
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;
        /// <summary>
        /// Handles one alert message. InvokeIfRequired moves the work to the form's thread, which
        /// is why the constructor creates the handle. Messages whose category is not the current
        /// one are ignored.
        /// </summary>
        private void NewAlert(string category, string message)
        {
            this.InvokeIfRequired(delegate () {
                if (_category == category)
                {
                    RowData data = TraditionalAlertsManager.ParseOneRow(message);
                    // The derived fields are added before the filter runs, since the filter limits
                    // include minimum volume percent and position in range.
                    data = computeVolumePercentData(data);
                    RowData formattedData = computePositionInRangeData(data);
                    if (_filterValues.willRowBeDisplayed(formattedData))
                    {
                        string symbol = CommonAlertFields.GetSymbol(formattedData);
                        // Asks the symbol details cache for the symbol; doSymbolLinking later
                        // reads the exchange from the same cache.
                        _connectionMaster.SymbolDetailsCacheManager.Request(symbol);
                        List<string> actions = new List<string>();
                        // The template is filled from the substitution rules, and the text is
                        // handed to Actions as a one-item list.
                        string text = _actions.GetTextToSpeak(GetAlertTemplate(), GetSubstitutionRules(formattedData, category));
                        actions.Add(text);
                        _actions.Perform(actions);
                        // Inserting at 0 keeps the newest alert on top; the view is then scrolled
                        // back to the top row.
                        _bindingList.Insert(0, formattedData);
                        dataGridView1.FirstDisplayedScrollingRowIndex = 0;

                        DataGridViewRow row = dataGridView1.Rows[0];
                        // The grid sizes its rows to their cells (AllCells), but Mono's does not
                        // for the rows that it makes again when the binding list inserts one, and
                        // draws no text in a row of the template's height.
                        dataGridView1.AutoResizeRows();
                        // Rows of categories containing RBI are lime green; every other row, GBI
                        // included, is orange.
                        if (_category.Contains("RBI"))
                        {
                            row.DefaultCellStyle.BackColor = Color.LimeGreen;
                        }
                        else
                        {
                            row.DefaultCellStyle.BackColor = Color.Orange;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds volPercent as tvol / advol × 100, written with at most six decimals and no trailing
        /// zeros. E.g. tvol 150000 and advol 600000 give "25". If either field is missing or not a
        /// number, the value is an empty string and the cell stays blank.
        /// </summary>
        private RowData computeVolumePercentData(RowData data)
        {
            double tvol = data.GetAsDouble("tvol", double.NaN);
            double advol = data.GetAsDouble("advol", double.NaN);
            if (double.IsNaN(advol) || double.IsNaN(tvol))
            {
                data.Data.Add("volPercent", "");
            }
            else
            {
                double volPercent = tvol/advol * 100;
                string volPercentString = string.Format("{0:0.######}", volPercent);
                data.Data.Add("volPercent", volPercentString);
            }

            return data;
        }

        /// <summary>
        /// Adds RD, where the last price sits between the day's low and high, in percent. E.g.
        /// price 10.5, low 10 and high 12 give (0.5 / 2) × 100 = "25". The same RowData is changed
        /// and returned.
        /// </summary>
        private RowData computePositionInRangeData(RowData data)
        {
            double lastPrice = data.GetAsDouble("price", double.NaN);
            double high = data.GetAsDouble("high", double.NaN);
            double low = data.GetAsDouble("low", double.NaN);
            
            if (double.IsNaN(lastPrice) || double.IsNaN(high) || double.IsNaN(low))
            {
                data.Data.Add("RD", "");
                return data;
            }

            // A zero-width range would divide by zero, so RD is left blank.
            if (high == low)
            {
                data.Data.Add("RD", "");
                return data;
            }

            double positionInRange = (lastPrice - low) / (high - low) * 100;
            string positionInRangeString = string.Format("{0:0.######}", positionInRange);
            data.Data.Add("RD", positionInRangeString);

            return data;
        }

        /// <summary>
        /// Turns a category into a short window title. With exactly one '_', it returns the part
        /// after it: "tipro-preview_GBI5" gives "GBI5", because this rule is tried before the dash
        /// rule. Otherwise, with exactly one '-', it returns "Confirmed " plus the part after it:
        /// "abc-RBI" gives "Confirmed RBI". Anything else, such as "a_b_c", gives an empty string.
        /// </summary>
        private string getFilterCode(string input)
        {
            string[] splits = input.Split('_');
            if (splits.Length == 2)
            {
                return splits[1];
            }
            splits = input.Split('-');
            if (splits.Length == 2)
            {
                return "Confirmed " + splits[1];
            }
            return "";
        }

        /// <summary>
        /// Re-runs the authorization check whenever the account status changes.
        /// </summary>
        public void onAccountStatusChanged()
        {
            SetAuthorizedStatus();
        }

        /// <summary>
        /// The grid and the marketing panel both fill the form, so z-order decides which one shows.
        /// The grid shows, with actions allowed, only for a TIPro account holding a true rbi_gbi
        /// authorization. Otherwise the panel covers it. Without a TIPro status the panel reads "No
        /// Connection" and the Actions allowance is left as it was.
        /// </summary>
        private void SetAuthorizedStatus()
        {
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.TIPro)
            {
                if (GuiEnvironment.Authorizations.Count != 0 && GuiEnvironment.Authorizations.ContainsKey("rbi_gbi") && GuiEnvironment.Authorizations["rbi_gbi"])
                {
                    pnlMarketing.SendToBack();
                    _actions.setAllowed(true);
                }
                else
                {
                    pnlMarketing.BringToFront();
                    _actions.setAllowed(false);
                    lblMessage.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
                    linkLabel.Visible = true;
                }
            }
            else
            {
                pnlMarketing.BringToFront();
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }
        }

        /// <summary>
        /// Construction order matters: InitializeComponent must create the controls before they are
        /// configured, and _actions must exist before SetAuthorizedStatus calls setAllowed on it.
        /// </summary>
        public CustomEoC(IConnectionMaster connectionMaster)
        {
            _justCreated = true;
            _symbolLinking = new SymbolLinking(this);
            _connectionMaster = connectionMaster;
            _sendManager = _connectionMaster.SendManager;
            InitializeComponent();
            dataGridView1.DoubleBufferedDatagrid(true);
            lblMessage.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");

            _link = new LinkLabel.Link();
            _actions = new Actions(this);
            // The link target is the marketing link plus the user's marketing data plus
            // "product=rbi"; it is built again on each click.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=rbi";
            linkLabel.Links.Add(_link);
            SetAuthorizedStatus();
            saveToCloudToolStripMenuItem.Image = SaveToCloud.WindowIconCache.MenuImage;

            WindowIconCache.SetIcon(this);

            // Manual placement lets a position set during layout restore take effect instead of a
            // default one.
            StartPosition = FormStartPosition.Manual;
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            // The binding list becomes the grid's data source before the columns are built. The
            // columns are built later, when the form first becomes visible, from the column infos
            // alone: the grid makes none of its own for RowData's properties.
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.DataSource = _bindingList;
            // The window's handle exists before a category can be set, so that alerts that come
            // before the window is shown are handed to its thread (InvokeIfRequired).
            CreateHandle();
        }

        /// <summary>
        /// Records the entered row as both the current and the most recent row. The symbol is sent
        /// to the external connector only when up/down integration is on, the grid has focus and an
        /// arrow key is held, so keyboard moves link symbols while clicks go through CellClick and
        /// CellDoubleClick.
        /// </summary>
        private void dataGridView1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex;
            if (rowIndex != -1)
            {
                _mostRecentRowData = this._bindingList[rowIndex];
                _currentRowData = _bindingList[rowIndex];

                RowData rowData = _bindingList[e.RowIndex];
                string symbol = CommonAlertFields.GetSymbol(rowData);

                if (GuiEnvironment.IntegrationSupportUpDownKeys && dataGridView1.Focused)
                {
                    if (IsUpOrDownKeyDown())
                    {
                        GuiEnvironment.sendSymbolToExternalConnector(symbol, "NULL", "", this, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(this));
                    }
                }
            }
        }

        /// <summary>
        /// The arrow keys' state, read through WPF's Keyboard in a method of its own, so that the
        /// row handler needs the WPF assembly only when it asks (Mono has none).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsUpOrDownKeyDown()
        {
            return Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up);
        }

        /// <summary>
        /// Registers how windows of this type are rebuilt from a layout. The connection is looked
        /// up by the node's CONNECTION property, and no window is created when none is found.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
            {
                IConnectionMaster parent = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", ""));
                if (parent != null)
                {
                    CustomEoC window = new CustomEoC(parent);
                    window.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                    window.RestoredLayout = description;
                }
            });
        }

        /// <summary>
        /// Runs the pre-save hook, lets SaveBase create this window's node, and runs the post-save
        /// hook on that node. It then writes the category, pin state, window name and every filter
        /// limit, followed by columns, actions and symbol linking.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            if (PreSaveLayoutCode != null)
            {
                PreSaveLayoutCode.Invoke(this);
            }
            XmlNode node = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            if (SaveLayoutCode != null)
            {
                SaveLayoutCode.Invoke(this, node);
            }
            XmlHelper.SetProperty(node, "CATEGORY", Category);
            XmlHelper.SetProperty(node, "PINNED", _pinned);
            XmlHelper.SetProperty(node, "WINDOW_NAME", _filterValues.getWindowName());
            XmlHelper.SetProperty(node, "MIN_PRICE", _filterValues.getMinPrice());
            XmlHelper.SetProperty(node, "MAX_PRICE", _filterValues.getMaxPrice());
            XmlHelper.SetProperty(node, "MIN_VOLUME_TODAY", _filterValues.getMinVolToday());
            XmlHelper.SetProperty(node, "MIN_AV_DAILY_VOLUME", _filterValues.getMinAvDailyVolume());
            XmlHelper.SetProperty(node, "MIN_VOLUME_PERCENT", _filterValues.getMinVolumePercent());
            XmlHelper.SetProperty(node, "MIN_POSITION_IN_RANGE", _filterValues.getMinPosInRange());
            XmlHelper.SetProperty(node, "MAX_POSITION_IN_RANGE", _filterValues.getMaxPosInRange());
            // The state is read from the live grid first, so columns the user moved or resized are
            // saved as they are now.
            _columnListState.LoadFrom(dataGridView1);
            _columnListState.SaveTo(XmlHelper.NewNode(node, "COLUMNS"));
            _actions.Save(node);
            _symbolLinking.Save(node);
        }

        /// <summary>
        /// Category is set first, so the alert subscription and default title exist before the base
        /// restore. WINDOW_NAME then overrides the title, falling back to the category's filter
        /// code.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            string cat = XmlHelper.Property(description, "CATEGORY", "tipro-preview_GBI5");
            Category = cat;
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);

            _pinned = XmlHelper.Property(description, "PINNED", false);
            this.Text = XmlHelper.Property(description, "WINDOW_NAME", getFilterCode(cat));
            // A docked host shows this window's title, kept in step here and in
            // CustomEoC_TextChanged.
            Form parentForm = this.Parent as Form;
            if (parentForm != null && parentForm is WindowDocumentDock)
            {
                parentForm.Text = this.Text;
            }

            // A limit missing from the layout reads as NaN and is passed to FilterValues as its
            // ToString text.
            double min_vol_today = XmlHelper.Property(description, "MIN_VOLUME_TODAY", double.NaN);
            double min_av_daily_vol = XmlHelper.Property(description, "MIN_AV_DAILY_VOLUME", double.NaN);
            double max_price = XmlHelper.Property(description, "MAX_PRICE", double.NaN);
            double min_price = XmlHelper.Property(description, "MIN_PRICE", double.NaN);
            double min_volume_percent = XmlHelper.Property(description, "MIN_VOLUME_PERCENT", double.NaN);
            double min_pos_in_range = XmlHelper.Property(description, "MIN_POSITION_IN_RANGE", double.NaN);
            double max_pos_in_range = XmlHelper.Property(description, "MAX_POSITION_IN_RANGE", double.NaN);

            // Preview categories have no RD column, so their position-in-range limits are cleared
            // whatever was saved.
            if (cat.Contains("preview"))
            {
                min_pos_in_range = double.NaN;
                max_pos_in_range = double.NaN;
            }
            _filterValues.setMaxPrice(max_price.ToString());
            _filterValues.setMinPrice(min_price.ToString());
            _filterValues.setMinVolToday(min_vol_today.ToString());
            _filterValues.setMinAvDailyVolume(min_av_daily_vol.ToString());
            _filterValues.setMinVolumePercent(min_volume_percent.ToString());
            _filterValues.setMinPosInRange(min_pos_in_range.ToString());
            _filterValues.setMaxPosInRange(max_pos_in_range.ToString());
            _filterValues.setWindowName(this.Text);

            pinnedToolStripMenuItem.Checked = _pinned;

            XmlNode n = XmlHelper.Node(description, "COLUMNS");
            // For preview categories, entries for RD and rel_vol are dropped from the saved ORDER
            // and STATE lists, so columns missing from the preview list are not restored. Each
            // SelectSingleNode removes at most one match.
            if (cat.Contains("preview"))
            {
                XmlNode child = n.SelectSingleNode("//ORDER/COLUMN[@CODE='RD']");
                if (child != null)
                {
                    child.ParentNode.RemoveChild(child);
                }
                child = n.SelectSingleNode("//ORDER/COLUMN[@CODE='rel_vol']");
                if (child != null)
                {
                    child.ParentNode.RemoveChild(child);
                }
                child = n.SelectSingleNode("//STATE/COLUMN[@CODE='RD']");
                if (child != null)
                {
                    child.ParentNode.RemoveChild(child);
                }
                child = n.SelectSingleNode("//STATE/COLUMN[@CODE='rel_vol']");
                if (child != null)
                {
                    child.ParentNode.RemoveChild(child);
                }
            }


            // Loaded from the layout XML and then applied to the grid.
            _columnListState.LoadFrom(n);
            _columnListState.SaveTo(dataGridView1, FORM_TYPE);
            _actions.Load(description);
            // The checkmark shows whether any action is configured.
            actionsToolStripMenuItem.Checked = _actions.InUse();
            _symbolLinking.Load(description);
        }

        #region ISnapToGrid
        /// <summary>
        /// The Windows 10 size adjustments are set only when snapping is on under Windows 10;
        /// turning it off leaves them as they were.
        /// </summary>
        public void SetSnapToGrid(bool enabled)
        {
            formSnapper1.Enabled = enabled;
            if (GuiEnvironment.RunningWin10 & enabled)
            {
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }
        #endregion ISnapToGrid

        /// <summary>
        /// Explicit interface member returning the shared static cache.
        /// </summary>
        WindowIconCache ISaveLayout.WindowIconCache => WindowIconCache;

        public bool Pinned
        {
            get
            {
                return _pinned;
            }
            set
            {
                _pinned = value;
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled the item by the time Click fires, so its new state is
        /// copied into _pinned.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.Pinned", _sendManager);
            _pinned = pinnedToolStripMenuItem.Checked;
        }

        private void saveToCloudToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.SaveShareToCloud", _sendManager);
            SaveToCloud.DoIt(_sendManager, this, false);
        }

        /// <summary>
        /// Whole-row selection when grid-row highlighting is on, single cells otherwise.
        /// </summary>
        public void chooseRowSelect()
        {
            if (GuiEnvironment.HighlightGridRow)
            {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            else
            {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            }
        }

        public void setGridLines()
        {
            if (GuiEnvironment.ShowGridLines)
            {
                dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            }
            else
            {
                dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
            }
        }

        /// <summary>
        /// Row -1 is the header, and the count check keeps the index inside the list. With
        /// single-click integration on, a click links the symbol; otherwise CellDoubleClick does,
        /// so only one of the two acts for any setting.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex != -1 && _bindingList.Count > e.RowIndex)
            {
                if (GuiEnvironment.IntegrationSupportSingleClick)
                {
                    RowData rowData = _bindingList[e.RowIndex];
                    doSymbolLinking(rowData);
                }
            }
        }
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex != -1 && _bindingList.Count > e.RowIndex)
            {
                if (!GuiEnvironment.IntegrationSupportSingleClick)
                {
                    RowData rowData = _bindingList[e.RowIndex];
                    doSymbolLinking(rowData);
                }
            }
        }

        /// <summary>
        /// Sends the row's symbol on the current link channel, with the exchange taken from the
        /// symbol details cache, or empty when the cache has none.
        /// </summary>
        private void doSymbolLinking(RowData rowData)
        {
            string symbol = CommonAlertFields.GetSymbol(rowData);
            string time = rowData.GetAsString("time");
            string exchange = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";

            GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(this));

        }

        /// <summary>
        /// Applies the shared font to the form and menu and recomputes the row height from the
        /// grid's font, the same way as the column build.
        /// </summary>
        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = Font;
            dataGridView1.RowTemplate.Height = TextRenderer.MeasureText("X", dataGridView1.Font).Height + 3;
            dataGridView1.Refresh();
        }

        #region Menu Strip Methods
        private void duplicateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.Duplicate", _sendManager);
            LayoutManager.Instance().Duplicate(this);
        }

        /// <summary>
        /// Offers a .WTI save dialog, starting in the layout manager's directory when it has one.
        /// The default name is "RBI and GBI " or the last saved name. On OK only this window is
        /// saved, and its file name is kept for next time.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.SaveAs", _sendManager);
            LayoutManager instance = LayoutManager.Instance();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            if (instance.Directory != null)
            {
                saveFileDialog.InitialDirectory = instance.Directory;
            }
            saveFileDialog.Filter = "Northwind Window files|*.WTI|All files|*.*";
            saveFileDialog.DefaultExt = "WTI";

            string saveName = "";
            if (_fileNameSaved == null)
            {
                saveName = "RBI and GBI ";
            }
            else
            {
                saveName = _fileNameSaved;
            }
            saveFileDialog.FileName = FileNameMethod.QuoteFileName(saveName);

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                instance.SaveOne(this, saveFileDialog.FileName);
                _fileNameSaved = Path.GetFileName(saveFileDialog.FileName);
            }
            saveFileDialog.Dispose();
        }

        /// <summary>
        /// Empties the list; the grid follows through its data binding.
        /// </summary>
        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.Clear", _sendManager);
            _bindingList.Clear();
        }

        /// <summary>
        /// The dialog edits the current filter values, told whether the window is a preview one. On
        /// OK the returned object replaces them. A blank name falls back to the category's filter
        /// code (e.g. "GBI5") and becomes the title.
        /// </summary>
        private void customizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.Customize", _sendManager);
            RBIGBIConfig rBIGBIConfig = new RBIGBIConfig(_filterValues, _category.Contains("preview"));
            rBIGBIConfig.ShowDialog(this);
            if (rBIGBIConfig.DialogResult == DialogResult.OK)
            {
                _filterValues = rBIGBIConfig.getFilterValuesObject();
                string name = _filterValues.getWindowName().Trim();
                if (name == "")
                {
                    name = getFilterCode(_category);
                    _filterValues.setWindowName(name);
                }
                this.Text = name;
            }
            rBIGBIConfig.Dispose();
        }

        /// <summary>
        /// Goes through the menu item, so the use case is recorded just as for a user click.
        /// </summary>
        public void onClearData()
        {
            clearToolStripMenuItem.PerformClick();
        }

        private void actionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(_useCasePrefix + ".RightClick.Actions", _sendManager);
            _actions.ShowDialog();
            if (_actions.InUse() == true)
            {
                actionsToolStripMenuItem.Checked = true;
            }
            else
            {
                actionsToolStripMenuItem.Checked = false;
            }
        }
        #endregion Menu Strip Methods

        #region Marketing

        /// <summary>
        /// Refreshes the link data, then opens the clicked link's data with the shell.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=rbi";
            Process.Start(e.Link.LinkData as string);
        }
        #endregion Marketing

        #region Handle Closing Events

        /// <summary>
        /// Drops the alert subscription under the current category, detaches the layout manager's
        /// menu-opening handler and releases the send manager.
        /// </summary>
        private void CustomEoC_FormClosing(object sender, FormClosingEventArgs e)
        {
            // local event subscribers
            _connectionMaster.TraditionalAlertsManager.Unsubscribe(_category, NewAlert);

            // global event subscribers
            contextMenuStrip1.Opening -= new CancelEventHandler(LayoutManager.Instance().contextMenuStrip_Opening);

            _sendManager = null;
        }

        #endregion

        #region Send To
        /// <summary>
        /// Last row entered or hovered. It stays set after the pointer leaves, unlike
        /// _currentRowData, which CellMouseLeave clears so the menu can tell whether the pointer is
        /// over a row.
        /// </summary>
        private RowData _mostRecentRowData;
        private RowData _currentRowData;
        /// <summary>
        /// The Send To submenu starts with a single dummy item so it shows as a submenu. On first
        /// hover it is replaced by a makeSendToContextMenu built for the most recent row. Later
        /// hovers pass the selected rows when more than one is selected, else the most recent row;
        /// errors during that update are swallowed.
        /// </summary>
        private void sendToToolStripMenuItem_MouseEnter(object sender, EventArgs e)
        {
            if (sendSymbolToToolStripMenuItem.DropDownItems.Count == 1)
            {
                sendSymbolToToolStripMenuItem.DropDownItems.Clear();
                _sendToContextMenu = new makeSendToContextMenu(this, this, sendSymbolToToolStripMenuItem, _mostRecentRowData, _sendManager, "CUSTOM_EOC", _connectionMaster, true);
                if (_selectedRowsList.Count > 1)
                {
                    _sendToContextMenu.setRowDataList(_selectedRowsList);
                }
            }
            else
            {
                try
                {
                    if (_selectedRowsList.Count > 1)
                    {
                        _sendToContextMenu.setRowDataList(_selectedRowsList);
                    }
                    else
                    {
                        string exchange = CommonAlertFields.GetExchange(_mostRecentRowData);
                        string symbol = CommonAlertFields.GetSymbol(_mostRecentRowData);
                        _sendToContextMenu.setRowData(_mostRecentRowData, "", symbol, exchange, _connectionMaster);
                    }
                }
                catch { }
            }
        }
        #endregion Send To

        #region RobotStrategyContextMenuStrip Methods
        private makeSendToContextMenu _sendToContextMenu = null;


        /// <summary>
        /// Rebuilt each time the context menu opens.
        /// </summary>
        private List<RowData> _selectedRowsList = new List<RowData>();
        /// <summary>
        /// With more than one selected cell, the distinct rows owning them are collected; e.g.
        /// three cells spread over two rows give two RowData. Send To shows only while the pointer
        /// is over a row. The robot strategy menu code runs only when fewer than two rows are
        /// selected.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {

            _selectedRowsList = new List<RowData>();
            if (dataGridView1.SelectedCells.Count > 1)
            {
                foreach (var cell in dataGridView1.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct().ToList())
                {
                    _selectedRowsList.Add(_bindingList[cell.Index]);
                }
            }

            if (_currentRowData != null)
            {
                string symbol = CommonAlertFields.GetSymbol(_currentRowData);
                sendSymbolToToolStripMenuItem.Visible = true;
                ShowRowSpecificMenuItems();
            }
            else
            {
                sendSymbolToToolStripMenuItem.Visible = false;
            }

            if (GuiEnvironment.RobotStrategyMenuCode != null && _selectedRowsList.Count < 2)
            {
                string symbol = "";
                if (_currentRowData != null)
                {
                    symbol = CommonAlertFields.GetSymbol(_currentRowData);
                }
                GuiEnvironment.RobotStrategyMenuCode.Invoke(contextMenuStrip1, symbol, "RBIGBI", _currentRowData);
            }

            #region SymbolLinking
            symbolLinkingToolStripMenuItem.DropDown.Items.Clear();

            // True when the form has no dock window ID; in that case the dock-window channel is
            // left out of the list.
            bool isDockForm = string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(this));

            // The submenu is rebuilt on every opening, one item per channel in the channel's
            // colour, with the current channel checked.
            foreach (var channel in SymbolLinkChannels.Channels)
            {
                if (channel.Key == SymbolLinkChannels.DockWindowChannel && isDockForm)
                {
                    continue;
                }
                var menuItem = new ToolStripMenuItem(channel.Key, null, (object _, EventArgs __) =>
                {
                    SetLinkChannel(channel.Key);
                })
                {
                    BackColor = channel.Value
                };

                // The text colour is derived from the channel's background colour.
                Color color = GradientInfo.AltColor(channel.Value);
                menuItem.ForeColor = color;

                menuItem.Checked = _linkChannel == channel.Key;

                symbolLinkingToolStripMenuItem.DropDown.Items.Add(menuItem);
            }
            #endregion
        }

        #endregion

        #region ISymbolLinkingChannel

        void ISymbolLinkingChannel.SetLinkChannel(string linkChannel)
        {
            this.SetLinkChannel(linkChannel);
        }
        /// <summary>
        /// Stores the channel and redraws the form icon for it.
        /// </summary>
        private void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
            SymbolLinkingChannelsHelper.SetFormIcon(this, "Q", linkChannel);
        }

        string ISymbolLinkingChannel.GetLinkChannel()
        {
            return _linkChannel;
        }

        #endregion ISymbolLinkingChannel

        #region SymbolLinking
        /// <summary>
        /// Created first in the constructor; it saves and loads its own part of the layout node.
        /// </summary>
        private readonly ISymbolLinkingForOwner _symbolLinking;
        #endregion

        #region Helpers
        /// <summary>
        /// Sets the Send To caption from the hovered row's "symbol" field, e.g. "Send XYZ To". When
        /// several rows are selected, the symbol is left out of the caption. Any exception leaves
        /// the previous caption.
        /// </summary>
        private void ShowRowSpecificMenuItems()
        {
            try
            {
                if (_currentRowData != null)
                {
                    string sendToText = "Send {symbol} To";

                    if (sendToText == "---")
                    {
                        sendSymbolToToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        sendSymbolToToolStripMenuItem.Visible = true;
                    }

                    string sendToSymbol = _currentRowData.Data["symbol"].ToString();
                    if (_selectedRowsList.Count > 1)
                    {
                        sendToSymbol = "";
                    }

                    sendToText = sendToText.Replace("{symbol}", sendToSymbol);

                    sendSymbolToToolStripMenuItem.Text = sendToText;
                }
            }
            catch { }
        }
        #endregion Helpers

        #region Helper Methods
        /// <summary>
        /// Hovering a data row makes it both the current and the most recent row; the header row
        /// (-1) is skipped, and index errors are swallowed.
        /// </summary>
        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            
            int rowIndex = e.RowIndex;
            if (rowIndex != -1)
            {
                try
                {
                    _currentRowData = _bindingList[rowIndex];
                    _mostRecentRowData = _currentRowData;
                }
                catch { }
            }
        }

        private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            _currentRowData = null;
        }
        #endregion Helper Methods

        /// <summary>
        /// Builds the columns and applies row selection, grid lines and font the first time the
        /// form becomes visible only.
        /// </summary>
        private void CustomEoC_VisibleChanged(object sender, EventArgs e)
        {
            if (_justCreated)
            {
                _justCreated = false;
                reloadTheColumnsFromColumnInfos();
                chooseRowSelect();
                setGridLines();
                selectTheFont();
            }
        }

        /// <summary>
        /// Mirrors the title to a WindowDocumentDock parent when the form is hosted in one.
        /// </summary>
        private void CustomEoC_TextChanged(object sender, EventArgs e)
        {
            Form parentForm = this.Parent as Form;
            if (parentForm != null && parentForm is WindowDocumentDock)
            {
                parentForm.Text = this.Text;
            }
        }

        /// <summary>
        /// Disposes the designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The grid and the marketing panel both dock to fill the form;
        /// SetAuthorizedStatus later decides which one is in front. The grid is read-only, sizes
        /// rows to all their cells and has no row headers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomEoC));
            this.dataGridView1 = new DataGridView();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.customizeToolStripMenuItem = new ToolStripMenuItem();
            this.sendSymbolToToolStripMenuItem = new ToolStripMenuItem();
            this.dummyToolStripMenuItem = new ToolStripMenuItem();
            this.clearToolStripMenuItem = new ToolStripMenuItem();
            this.duplicateToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.actionsToolStripMenuItem = new ToolStripMenuItem();
            this.pinnedToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.saveAsToolStripMenuItem = new ToolStripMenuItem();
            this.saveToCloudToolStripMenuItem = new ToolStripMenuItem();
            this.formSnapper1 = new Informacija.FormSnapper(this.components);
            this.pnlMarketing = new CustomPanel();
            this.linkLabel = new LinkLabel();
            this.lblMessage = new Label();
            this.symbolLinkingToolStripMenuItem = new ToolStripMenuItem();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.pnlMarketing.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = Color.Gainsboro;
            this.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.Location = new Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new Size(477, 397);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.CellMouseEnter += new DataGridViewCellEventHandler(this.dataGridView1_CellMouseEnter);
            this.dataGridView1.CellMouseLeave += new DataGridViewCellEventHandler(this.dataGridView1_CellMouseLeave);
            this.dataGridView1.RowEnter += new DataGridViewCellEventHandler(this.dataGridView1_RowEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.customizeToolStripMenuItem,
            this.sendSymbolToToolStripMenuItem,
            this.symbolLinkingToolStripMenuItem,
            this.clearToolStripMenuItem,
            this.duplicateToolStripMenuItem,
            this.toolStripSeparator1,
            this.actionsToolStripMenuItem,
            this.pinnedToolStripMenuItem,
            this.toolStripSeparator2,
            this.saveAsToolStripMenuItem,
            this.saveToCloudToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(203, 236);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // customizeToolStripMenuItem
            // 
            this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
            this.customizeToolStripMenuItem.Size = new Size(202, 22);
            this.customizeToolStripMenuItem.Text = "Customize...";
            this.customizeToolStripMenuItem.Click += new EventHandler(this.customizeToolStripMenuItem_Click);
            // 
            // sendSymbolToToolStripMenuItem
            // 
            this.sendSymbolToToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.dummyToolStripMenuItem});
            this.sendSymbolToToolStripMenuItem.Name = "sendSymbolToToolStripMenuItem";
            this.sendSymbolToToolStripMenuItem.Size = new Size(202, 22);
            this.sendSymbolToToolStripMenuItem.Text = "Send To...";
            this.sendSymbolToToolStripMenuItem.MouseEnter += new EventHandler(this.sendToToolStripMenuItem_MouseEnter);
            // 
            // dummyToolStripMenuItem
            // 
            this.dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
            this.dummyToolStripMenuItem.Size = new Size(116, 22);
            this.dummyToolStripMenuItem.Text = "dummy";
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new Size(202, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // duplicateToolStripMenuItem
            // 
            this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
            this.duplicateToolStripMenuItem.Size = new Size(202, 22);
            this.duplicateToolStripMenuItem.Text = "Duplicate";
            this.duplicateToolStripMenuItem.Click += new EventHandler(this.duplicateToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(199, 6);
            // 
            // actionsToolStripMenuItem
            // 
            this.actionsToolStripMenuItem.Name = "actionsToolStripMenuItem";
            this.actionsToolStripMenuItem.Size = new Size(202, 22);
            this.actionsToolStripMenuItem.Text = "Actions...";
            this.actionsToolStripMenuItem.Click += new EventHandler(this.actionsToolStripMenuItem_Click);
            // 
            // pinnedToolStripMenuItem
            // 
            this.pinnedToolStripMenuItem.CheckOnClick = true;
            this.pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            this.pinnedToolStripMenuItem.Size = new Size(202, 22);
            this.pinnedToolStripMenuItem.Text = "Pinned";
            this.pinnedToolStripMenuItem.Click += new EventHandler(this.pinnedToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(199, 6);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new Size(202, 22);
            this.saveAsToolStripMenuItem.Text = "Save As...";
            this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // saveToCloudToolStripMenuItem
            // 
            this.saveToCloudToolStripMenuItem.Name = "saveToCloudToolStripMenuItem";
            this.saveToCloudToolStripMenuItem.Size = new Size(202, 22);
            this.saveToCloudToolStripMenuItem.Text = "Save or Share to Cloud...";
            this.saveToCloudToolStripMenuItem.Click += new EventHandler(this.saveToCloudToolStripMenuItem_Click);
            // 
            // formSnapper1
            // 
            this.formSnapper1.ContainerControl = this;
            this.formSnapper1.Enabled = false;
            this.formSnapper1.FamilyName = "";
            this.formSnapper1.SnapDistance = 20;
            this.formSnapper1.Win10HeightAdjustment = 0;
            this.formSnapper1.Win10WidthAdjustment = 0;
            // 
            // pnlMarketing
            // 
            this.pnlMarketing.BackgroundImage = ((Image)(resources.GetObject("pnlMarketing.BackgroundImage")));
            this.pnlMarketing.BackgroundImageLayout = ImageLayout.Stretch;
            this.pnlMarketing.Controls.Add(this.linkLabel);
            this.pnlMarketing.Controls.Add(this.lblMessage);
            this.pnlMarketing.Dock = DockStyle.Fill;
            this.pnlMarketing.Location = new Point(0, 0);
            this.pnlMarketing.Name = "pnlMarketing";
            this.pnlMarketing.Size = new Size(477, 397);
            this.pnlMarketing.TabIndex = 1;
            // 
            // linkLabel
            // 
            this.linkLabel.Anchor = AnchorStyles.None;
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = Color.Transparent;
            this.linkLabel.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel.Location = new Point(90, 231);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new Size(110, 25);
            this.linkLabel.TabIndex = 1;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "linkLabel1";
            this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = AnchorStyles.None;
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = Color.Transparent;
            this.lblMessage.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Location = new Point(48, 159);
            this.lblMessage.MaximumSize = new Size(400, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(146, 25);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "labelMessage";
            // 
            // symbolLinkingToolStripMenuItem
            // 
            this.symbolLinkingToolStripMenuItem.Name = "symbolLinkingToolStripMenuItem";
            this.symbolLinkingToolStripMenuItem.Size = new Size(202, 22);
            this.symbolLinkingToolStripMenuItem.Text = "Symbol Linking";
            // 
            // CustomEoC
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(477, 397);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.pnlMarketing);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CustomEoC";
            this.Text = "CustomEoC";
            this.FormClosing += new FormClosingEventHandler(this.CustomEoC_FormClosing);
            this.TextChanged += new EventHandler(this.CustomEoC_TextChanged);
            this.VisibleChanged += new EventHandler(this.CustomEoC_VisibleChanged);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.pnlMarketing.ResumeLayout(false);
            this.pnlMarketing.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
