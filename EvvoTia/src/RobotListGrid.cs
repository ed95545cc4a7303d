using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using Timer = System.Windows.Forms.Timer;

namespace EvvoTia
{
    /// <summary>
    /// The common part of the Robot's list grids (orders, executions, messages, money machine
    /// messages, trading summary): a DataGridView over one of the Robot's binding lists, shown
    /// through RowData rows built from each item's ColumnInfo properties, in the way the accounts
    /// grid works. The rows are rebuilt when the list changes and repainted every second. The
    /// context menu closes the tab, pins the window, saves the layout as default and hides or
    /// shows columns (the header menu).
    /// </summary>
    public class RobotListGrid<T> : UserControl, IRobotSaveable, IFont where T : IRowDataCapable
    {
        protected const string FORM_TYPE = "TRADING_STRATEGY_GRID";

        private readonly string _defaultLayoutFile;
        private readonly List<ColumnInfo> _columns;
        private readonly Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();
        private readonly ColumnListState _columnListState = new ColumnListState();
        private readonly BindingList<RowData> _rowDatas = new BindingList<RowData>();
        private readonly Timer _refreshTimer = new Timer();
        private BindingList<T> _items = new BindingList<T>();
        private bool _pinned;
        private bool _usingPinnedCheckBox;

        protected readonly IConnectionMaster _connectionMaster;
        protected readonly DataGridView dataGridView1 = new DataGridView();
        protected readonly ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip();
        private readonly ToolStripMenuItem closeTabToolStripMenuItem = new ToolStripMenuItem("Close Tab");
        private readonly ToolStripMenuItem pinnedToolStripMenuItem = new ToolStripMenuItem("Pinned");
        private readonly ToolStripMenuItem saveAsDefaultToolStripMenuItem = new ToolStripMenuItem("Save as Default");
        protected string _linkChannel = "1";
        protected Form _parentForm;

        /// <param name="connectionMaster">The connection the grid's columns belong to.</param>
        /// <param name="text">The title of the grid's tab or window.</param>
        /// <param name="defaultLayoutFile">Where "Save as Default" writes the layout.</param>
        protected RobotListGrid(IConnectionMaster connectionMaster, string text, string defaultLayoutFile)
        {
            _connectionMaster = connectionMaster;
            _defaultLayoutFile = defaultLayoutFile;
            _columns = RowDataHelper.GetColumnInfoFromClass(typeof(T), FORM_TYPE);
            Text = text;

            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToOrderColumns = true;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.ContextMenuStrip = contextMenuStrip1;
            dataGridView1.CellClick += DataGridView1_CellClick;
            if (GuiEnvironment.autosizeColumns)
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }
            dataGridView1.DoubleBufferedDatagrid(true);

            closeTabToolStripMenuItem.Click += (sender, e) => TabPageWithSingleControl.RemoveTabFromParent(Parent);
            pinnedToolStripMenuItem.CheckOnClick = true;
            pinnedToolStripMenuItem.Click += PinnedToolStripMenuItem_Click;
            saveAsDefaultToolStripMenuItem.Click += (sender, e) => Robot.SaveToolLayoutToFile(this, _defaultLayoutFile);
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { closeTabToolStripMenuItem, pinnedToolStripMenuItem, saveAsDefaultToolStripMenuItem });
            contextMenuStrip1.Opening += ContextMenuStrip1_Opening;

            Controls.Add(dataGridView1);
            InstallColumns();
            dataGridView1.DataSource = _rowDatas;
            selectTheFont();

            _refreshTimer.Interval = 1000;
            _refreshTimer.Tick += (sender, e) => RefreshTick();
            _refreshTimer.Start();
        }

        /// <summary>
        /// Runs every second: repaints the rows, whose cells read the items' current values.
        /// </summary>
        protected virtual void RefreshTick()
        {
            dataGridView1.Refresh();
        }

        public sealed override string Text
        {
            get => base.Text;
            set => base.Text = value;
        }

        private void InstallColumns()
        {
            dataGridView1.SetGridDefaults();
            foreach (ColumnInfo columnInfo in _columns.ToList())
            {
                columnInfo.UseEmptyColor = false;
                DataGridViewColumn column = DataCell.GetColumn(columnInfo, _connectionMaster, this, null, false, CreateGraphics(), Font);
                RowDataHelper.SetHeaderCellDefaults(column.HeaderCell);
                _dataGridViewColumns.Add(columnInfo, column);
                dataGridView1.Columns.Add(column);
            }
            // The header menu shows and hides columns. It looks the columns up by ColumnInfo, so
            // it needs a connection and ColumnInfo values that compare equal; without them the
            // grid goes on without the menu.
            if (GuiEnvironment.FindConnectionMaster("") != null)
            {
                try
                {
                    new RobotColumnHide(dataGridView1, _dataGridViewColumns, typeof(T).Name);
                }
                catch (KeyNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// The list the grid shows. Assigning a list shows it at once and follows its changes.
        /// </summary>
        protected BindingList<T> Items
        {
            get { return _items; }
            set
            {
                if (_items != null)
                {
                    _items.ListChanged -= Items_ListChanged;
                }
                _items = value ?? new BindingList<T>();
                _items.ListChanged += Items_ListChanged;
                DoDataBinding();
            }
        }

        private void Items_ListChanged(object sender, ListChangedEventArgs e)
        {
            DoDataBinding();
        }

        /// <summary>
        /// Whether an item of the list is shown; all are, unless a grid filters them.
        /// </summary>
        protected virtual bool Show(T item)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds every row, newest item first, on the UI thread.
        /// </summary>
        protected void DoDataBinding()
        {
            if (IsDisposed)
            {
                return;
            }
            MiscHelper.InvokeIfRequired(this, () =>
            {
                List<T> items = _items.ToList();
                items.Reverse();
                _rowDatas.RaiseListChangedEvents = false;
                _rowDatas.Clear();
                foreach (T item in items.Where(Show))
                {
                    _rowDatas.Add(item.ToRowData());
                }
                _rowDatas.RaiseListChangedEvents = true;
                _rowDatas.ResetBindings();
            });
        }

        public bool AttachedToRobot { get; set; }

        public void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
        }

        public void SetParentForm(Form form)
        {
            _parentForm = form;
        }

        public bool Pinned
        {
            get { return _pinned; }
            set
            {
                _pinned = value;
                pinnedToolStripMenuItem.Checked = value;
            }
        }

        /// <summary>
        /// Set when the grid has a window of its own: the menu then offers "Pinned".
        /// </summary>
        public bool UsingPinnedCheckBox
        {
            get { return _usingPinnedCheckBox; }
            set { _usingPinnedCheckBox = value; }
        }

        public bool UsingPinnedMenuItem
        {
            get { return _usingPinnedCheckBox; }
            set { _usingPinnedCheckBox = value; }
        }

        private void PinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
            if (Parent is FormWithSingleControl form)
            {
                form.Pinned = _pinned;
            }
        }

        private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            closeTabToolStripMenuItem.Visible = Parent is TabPageWithSingleControl || Parent is TITabPageWithSingleControl;
            pinnedToolStripMenuItem.Visible = _usingPinnedCheckBox;
        }

        /// <summary>
        /// A click on a row with a symbol sends the symbol to the linked windows.
        /// </summary>
        private void DataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= dataGridView1.Rows.Count)
            {
                return;
            }
            RowData rowData = dataGridView1.Rows[e.RowIndex].DataBoundItem as RowData;
            string symbol = rowData?.GetAsString("Symbol", "") ?? "";
            if (symbol != "")
            {
                GuiEnvironment.sendSymbolToExternalConnector(symbol, "", "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(ParentForm));
            }
        }

        public void Restore(XmlNode description)
        {
            XmlNode columns = XmlHelper.Node(description, "COLUMNS");
            if (columns != null)
            {
                _columnListState.LoadFrom(columns);
                _columnListState.isNewer = true;
                _columnListState.SaveTo(dataGridView1, FORM_TYPE);
            }
            Pinned = XmlHelper.Property(description, "PINNED", false);
        }

        public void Save(XmlNode parent)
        {
            _columnListState.LoadFrom(dataGridView1);
            _columnListState.SaveTo(XmlHelper.NewNode(parent, "COLUMNS"));
            XmlHelper.SetProperty(parent, "PINNED", Pinned);
        }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = Font;
            dataGridView1.DefaultCellStyle.Font = Font;
        }

        public DataGridView getDataGridView()
        {
            return dataGridView1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTimer.Stop();
                _refreshTimer.Dispose();
                if (_items != null)
                {
                    _items.ListChanged -= Items_ListChanged;
                }
            }
            base.Dispose(disposing);
        }
    }
}
