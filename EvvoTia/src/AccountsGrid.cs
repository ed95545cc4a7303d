/*
 * A WinForms control that shows a bindable list of accounts in a grid and lets the user manage
 * simulated trading accounts from its context menu. Setting Accounts subscribes to the list's
 * change events, and every change rebuilds the grid's row list from each account's ToRowData. A
 * one-second timer repaints the grid. Mouse-enter and mouse-leave events record which account row
 * is under the pointer, and the context menu uses that row to enable deletion. Column layout and
 * the pinned flag are written to and read from XML through Save and Restore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using DataCell = CyleNia.TIProGUI.DataCell;
using Timer = System.Windows.Forms.Timer;

namespace EvvoTia
{
	public class AccountsGrid : UserControl, IRobotSaveable, IFont
	{
		private bool _hoveringOnHeader;
		private bool _pinned;

		public BindingList<Account> Accounts
		{
			get { return _accounts; }
			set
			{
				// The new list is stored before its handler is wired, so DoDataBinding below reads
				// the list just assigned.
				_accounts = value;
				// Removing the handler before adding it keeps a single subscription when the same
				// list is assigned again.
				_accounts.ListChanged -= _accounts_ListChanged;
				_accounts.ListChanged += _accounts_ListChanged;
				DoDataBinding();
			}
		}

		/// <summary>
		/// This starting list has no ListChanged handler until it is replaced through the Accounts
		/// setter.
		/// </summary>
		private BindingList<Account> _accounts = new BindingList<Account>();

		/// <summary>
		/// The grid's data source; DoDataBinding refills it wholesale.
		/// </summary>
		private readonly BindingList<RowData> _rowDatas = new BindingList<RowData>();

		/// <summary>
		/// Uses the same "TRADING_STRATEGY_GRID" key that Restore passes when applying saved column
		/// state to the grid.
		/// </summary>
		private readonly List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof (Account), "TRADING_STRATEGY_GRID");

		/// <summary>
		/// Filled with the same entries as the dictionary below; this one feeds the column
		/// configuration window.
		/// </summary>
		private readonly Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns =
			new Dictionary<ColumnInfo, DataGridViewColumn>();

		/// <summary>
		/// Passed to ApplyVisibleColumns after the configuration window closes.
		/// </summary>
		private readonly Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames =
			new Dictionary<ColumnInfo, DataGridViewColumn>();


		private readonly ColumnListState _columnListState = new ColumnListState();

		private IConnectionMaster _connectionMaster;
		/// <summary>
		/// The account under the mouse, or null when the pointer is on the header or outside the
		/// rows.
		/// </summary>
		private Account _currentAccount;

		public AccountsGrid(IConnectionMaster connectionMaster)
		{
			InitializeComponent();

			_connectionMaster = connectionMaster;


			// Lets saved column state show and hide grid columns, not just reorder them.
			_columnListState.ControlsColumnVisibility = true;

			if (GuiEnvironment.autosizeColumns)
			{
				dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			}

			dataGridView1.DoubleBufferedDatagrid(true);


			dataGridView1.AutoGenerateColumns = false;
			dataGridView1.AllowUserToOrderColumns = true;
			dataGridView1.ContextMenuStrip = contextMenuStrip1;
			Text = "Accounts";
			selectTheFont();
			dataGridView1.DataSource = _rowDatas;



			// Created on the components container, so it is disposed along with the other designer
			// components in Dispose.
			Timer refreshTimer = new Timer(components);
			refreshTimer.Interval = 1000;
			refreshTimer.Tick += refreshTimer_Tick;
			refreshTimer.Start();

			// With AutoGenerateColumns off, only the columns added here appear for the bound
			// RowData items.
			InstallColumns();
		}

		public sealed override string Text
		{
			get => base.Text;
			set => base.Text = value;
		}

		private void InstallColumns()
		{
			dataGridView1.SetGridDefaults();

			dataGridView1.MultiSelect = true;

			// Iterates over a copy of the column list.
			foreach (var columnInfo in _columns.ToList())
			{
				columnInfo.UseEmptyColor = false;

				var column = DataCell.GetColumn(columnInfo, _connectionMaster, this, null, false, CreateGraphics(), Font,
					default(DataCell.SymbolPlusLayoutType));

				column.HeaderCell.SetHeaderCellDefaults();
				// Only the "Strategy" column wraps its text; all others stay on one line.
				column.DefaultCellStyle.WrapMode = (columnInfo.InternalCode == "Strategy")
					? DataGridViewTriState.True
					: DataGridViewTriState.False;

				// The "FractionalTrading" column is built but not added, so neither the grid nor
				// the configuration window lists it.
				if (columnInfo.InternalCode != "FractionalTrading")
				{
					_dataGridViewColumns.Add(columnInfo, column);
					_dataGridViewColumnsNames.Add(columnInfo, column);
					dataGridView1.Columns.Add(column);
				}
			}
		}

		private void refreshTimer_Tick(object sender, EventArgs e)
		{
			UpdateGrid();
		}

		/// <summary>
		/// Repaints the existing rows so cells show current values; the row list itself is not
		/// rebuilt here.
		/// </summary>
		private void UpdateGrid()
		{
			MiscHelper.InvokeIfRequired(this, () =>
			{
				dataGridView1.Refresh();
			});
		}

		public void Restore(XmlNode description)
		{
			// Column state changes only when a COLUMNS node exists; PINNED is read either way and
			// is false when absent.
			if (XmlHelper.Node(description, "COLUMNS") != null)
			{
				_columnListState.LoadFrom(XmlHelper.Node(description, "COLUMNS"));
				// Marked as newer before SaveTo writes the loaded layout into the grid.
				_columnListState.isNewer = true;
				_columnListState.SaveTo(dataGridView1, "TRADING_STRATEGY_GRID");
			}

			Pinned = XmlHelper.Property(description, "PINNED", false);
		}

		public void Save(XmlNode parent)
		{
			// Captures the grid's current order and visibility first, so the saved XML reflects
			// what the user sees.
			_columnListState.LoadFrom(dataGridView1);
			_columnListState.SaveTo(XmlHelper.NewNode(parent, "COLUMNS"));

			XmlHelper.SetProperty(parent, "PINNED", Pinned);
		}

		private void CloseTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TabPageWithSingleControl.RemoveTabFromParent(this.Parent);
		}

		private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
			var robot = RobotUtils.FindExistingRobotForm();
			bool connected = false;
			if (robot != null)
			{
				connected = robot.SimulatedTradingConnected;
			}
			addNewSimulatedTradingAccountToolStripMenuItem.Enabled = connected;
			// Enabled only for a hovered account whose broker code is "PAP" and whose
			// UserAccountId is non-zero.
			deleteSimulatedTradingAccountToolStripMenuItem.Enabled = _currentAccount?.Broker.InternalCode() == "PAP" && _currentAccount?.UserAccountId != 0;
			// The Tag carries the account only while connected. For example, if a PAP account is
			// hovered while disconnected, the item is enabled but its Tag is null, so the click
			// handler returns without deleting.
			deleteSimulatedTradingAccountToolStripMenuItem.Tag = connected ? _currentAccount : null;

			// Right-clicking a header hides Close Tab; elsewhere it shows only when the parent is
			// a TabPageWithSingleControl.
			if (_hoveringOnHeader)
			{
				closeTabToolStripMenuItem.Available = false;
			}
			else
			{
				AddTabCloseMenuItemIfRequired();
			}
			if (UsingPinnedMenuItem)
			{
				pinnedToolStripMenuItem.Available = true;
				if (closeTabToolStripMenuItem.Available)
				{
					toolStripSeparator1.Available = true;
				}
			}
			else
			{
				pinnedToolStripMenuItem.Visible = false;
				toolStripSeparator1.Visible = false;
			}
			// Counts available items other than separators; with none, the menu is cancelled
			// rather than shown empty.
			int numberOfUsefulMenuItems = 0;
			foreach (ToolStripItem toolStripItem in contextMenuStrip1.Items)
			{
				if (toolStripItem.Available && !(toolStripItem is ToolStripSeparator))
				{
					numberOfUsefulMenuItems++;
				}
			}
			if (numberOfUsefulMenuItems == 0)
			{
				e.Cancel = true;
			}
		}

		private void AddTabCloseMenuItemIfRequired()
		{
			closeTabToolStripMenuItem.Visible = Parent is TabPageWithSingleControl;
		}

		private void DataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			// A RowIndex of -1 is the column header row.
			_hoveringOnHeader = e.RowIndex == -1;

			if (e.RowIndex == -1)
			{
				return;
			}
			RowData rowData = (dataGridView1.Rows[e.RowIndex].DataBoundItem as RowData);
			if (rowData != null)
			{
				// Each row's Data dictionary holds the source Account under the "object" key.
				if ((rowData.Data["object"] as Account) != null)
				{
					_currentAccount = (rowData.Data["object"] as Account);
				}
			}
		}

		private void DataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			_hoveringOnHeader = false;
			_currentAccount = null;
		}

		private void DataGridView1_Click(object sender, EventArgs e)
		{
			// Selection is cleared only when the click lands outside both the header and any
			// account row, such as the empty area below the last row.
			if (_hoveringOnHeader)
			{
				return;
			}
			if (_currentAccount != null)
			{
				return;
			}
			dataGridView1.ClearSelection();
		}

		public bool Pinned
		{
			get { return _pinned; }
			// Setting true checks the menu item; setting false leaves the item's check state as it
			// was.
			set
			{
				_pinned = value;

				if (_pinned)
				{
					pinnedToolStripMenuItem.Checked = true;
				}
			}
		}

		private void PinnedToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already toggled Checked before Click fires, so the item holds the
			// new value.
			_pinned = pinnedToolStripMenuItem.Checked;

			// Passes the state on to the hosting form only when that form is a
			// FormWithSingleControl.
			var parent = Parent as FormWithSingleControl;
			if (parent != null)
			{
				parent.Pinned = _pinned;
			}
		}

		public void selectTheFont()
		{
			Font = GuiEnvironment.FontSettings;

			contextMenuStrip1.Font = Font;
			dataGridView1.DefaultCellStyle.Font = Font;
			// Existing rows get the font as well, because a row-level style overrides the grid
			// default.
			foreach (var item in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
			{
				item.DefaultCellStyle.Font = Font;
			}
		}

		private void SaveAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Robot.SaveToolLayoutToFile(this, Robot.DEFAULT_ACCOUNTS_LAYOUT_FILE);
		}

		private void ColumnsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ConfigWindowWrapper ciw = new TraditionalConfigWindowWrapper(ConfigurationType.CIW_COLUMN_CONFIG, _connectionMaster);

			ciw.VisibleCustomColumns = _dataGridViewColumns.GetVisibleColumns();

			ciw.AllCustomColumns = _dataGridViewColumns.GetAllColumns();

			ciw.ShowIt();

			// These names are passed to ApplyVisibleColumns together with the user's choices.
			string[] columnsToHide = {"Strategy", "Profit", "L/S", "Last Symbol", "Last Signal Time", "Time Stop"};

			// A cancelled dialog leaves column visibility unchanged.
			if (!ciw.CanceledAIColumnConfig)
			{
				RowDataHelper.ApplyVisibleColumns(columnsToHide, _columns, ciw.VisibleCustomColumns, _dataGridViewColumnsNames);
			}
		}

		private void AddNewSimulatedTradingAccountToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var robot = RobotUtils.FindExistingRobotForm();
			if (robot == null || !robot.SimulatedTradingConnected)
			{
				return;
			}
			var simulatedTrading = robot.GetSimulatedTrading;
			if (simulatedTrading == null)
			{
				return;
			}
			// The dialog receives the upper-cased names of the existing PAP accounts.
			var accountForm = new AccountForm { CurrentSimulatedTradingAccounts = SimulatedTradingAccounts() };
            if (accountForm.ShowDialog() == DialogResult.OK)
			{
				simulatedTrading.AddAccount(accountForm.AccountName, accountForm.AccountValue);
			}
		}

		/// <summary>
		/// Keys are upper-cased account names of PAP accounts, so names differing only in case
		/// collapse to a single entry; every value is true.
		/// </summary>
		private Dictionary<string, bool> SimulatedTradingAccounts()
		{
			var dict = new Dictionary<string, bool>();
			foreach (Account a in Accounts)
			{
				a.Broker.InternalCode();
				if (a.Broker.InternalCode() == "PAP" && !dict.ContainsKey(a.Name.ToUpperInvariant()))
				{
					dict.Add(a.Name.ToUpperInvariant(),true);
				}
			}
			return dict;
		}

		private void DeleteSimulatedTradingAccountToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Set in ContextMenuStrip1_Opening from the hovered account, or null when not
			// connected.
			var account = deleteSimulatedTradingAccountToolStripMenuItem.Tag as Account;
			if (account == null)
			{
				return;
			}
			// Connection and the simulated trading object are checked again here, since either may
			// have changed after the menu opened.
			var robot = RobotUtils.FindExistingRobotForm();
			if (robot == null || !robot.SimulatedTradingConnected)
			{
				return;
			}
			var simulatedTrading = robot.GetSimulatedTrading;
			if (simulatedTrading == null)
			{
				return;
			}
			if (MessageBox.Show("Really delete account \"" + account.Name + "\"?", "Confirm Account Deletion",
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// Deletion is by UserAccountId, not by name.
				simulatedTrading.DeleteAccount(account.UserAccountId);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.DataGridView dataGridView1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem closeTabToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem pinnedToolStripMenuItem;
		private ToolStripMenuItem saveAsDefaultToolStripMenuItem;
		private ToolStripMenuItem columnsToolStripMenuItem;
		private ContextMenuStrip contextMenuStrip2;
		private ToolStripMenuItem addNewSimulatedTradingAccountToolStripMenuItem;
		private ToolStripMenuItem deleteSimulatedTradingAccountToolStripMenuItem;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			dataGridView1 = new System.Windows.Forms.DataGridView();
			contextMenuStrip1 = new ContextMenuStrip(components);
			closeTabToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			pinnedToolStripMenuItem = new ToolStripMenuItem();
			columnsToolStripMenuItem = new ToolStripMenuItem();
			saveAsDefaultToolStripMenuItem = new ToolStripMenuItem();
			addNewSimulatedTradingAccountToolStripMenuItem = new ToolStripMenuItem();
			deleteSimulatedTradingAccountToolStripMenuItem = new ToolStripMenuItem();
			contextMenuStrip2 = new ContextMenuStrip(components);
			((System.ComponentModel.ISupportInitialize)(dataGridView1)).BeginInit();
			contextMenuStrip1.SuspendLayout();
			SuspendLayout();
			// 
			// dataGridView1
			// 
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.AllowUserToDeleteRows = false;
			dataGridView1.AllowUserToOrderColumns = true;
			dataGridView1.AllowUserToResizeRows = false;
			dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			dataGridView1.Location = new System.Drawing.Point(0, 0);
			dataGridView1.Name = "dataGridView1";
			dataGridView1.RowHeadersVisible = false;
			dataGridView1.RowHeadersWidth = 62;
			dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			dataGridView1.Size = new System.Drawing.Size(668, 341);
			dataGridView1.TabIndex = 0;
			dataGridView1.CellMouseEnter += DataGridView1_CellMouseEnter;
			dataGridView1.CellMouseLeave += DataGridView1_CellMouseLeave;
			dataGridView1.Click += DataGridView1_Click;
			// 
			// contextMenuStrip1
			// 
			contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
			contextMenuStrip1.Items.AddRange(new ToolStripItem[] { closeTabToolStripMenuItem, toolStripSeparator1, pinnedToolStripMenuItem, columnsToolStripMenuItem, saveAsDefaultToolStripMenuItem, 
				addNewSimulatedTradingAccountToolStripMenuItem, deleteSimulatedTradingAccountToolStripMenuItem });
			contextMenuStrip1.Name = "contextMenuStrip1";
			contextMenuStrip1.Size = new System.Drawing.Size(279, 142);
			contextMenuStrip1.Opening += ContextMenuStrip1_Opening;
			// 
			// closeTabToolStripMenuItem
			// 
			closeTabToolStripMenuItem.Name = "closeTabToolStripMenuItem";
			closeTabToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			closeTabToolStripMenuItem.Text = "Close Tab";
			closeTabToolStripMenuItem.Click += CloseTabToolStripMenuItem_Click;
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(275, 6);
			toolStripSeparator1.Visible = false;
			// 
			// pinnedToolStripMenuItem
			// 
			pinnedToolStripMenuItem.CheckOnClick = true;
			pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
			pinnedToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			pinnedToolStripMenuItem.Text = "Pinned";
			pinnedToolStripMenuItem.Visible = false;
			pinnedToolStripMenuItem.Click += PinnedToolStripMenuItem_Click;
			// 
			// columnsToolStripMenuItem
			// 
			columnsToolStripMenuItem.Name = "columnsToolStripMenuItem";
			columnsToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			columnsToolStripMenuItem.Text = "Columns...";
			columnsToolStripMenuItem.Click += ColumnsToolStripMenuItem_Click;
			// 
			// saveAsDefaultToolStripMenuItem
			// 
			saveAsDefaultToolStripMenuItem.Name = "saveAsDefaultToolStripMenuItem";
			saveAsDefaultToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			saveAsDefaultToolStripMenuItem.Text = "Save as Default";
			saveAsDefaultToolStripMenuItem.Click += SaveAsDefaultToolStripMenuItem_Click;
			// 
			// addNewSimulatedTradingAccountToolStripMenuItem
			// 
			addNewSimulatedTradingAccountToolStripMenuItem.Name = "addNewSimulatedTradingAccountToolStripMenuItem";
			addNewSimulatedTradingAccountToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			addNewSimulatedTradingAccountToolStripMenuItem.Text = "Add New Simulated Trading Account...";
			addNewSimulatedTradingAccountToolStripMenuItem.Click += AddNewSimulatedTradingAccountToolStripMenuItem_Click;
			// 
			// deleteSimulatedTradingAccountToolStripMenuItem
			// 
			deleteSimulatedTradingAccountToolStripMenuItem.Name = "deleteSimulatedTradingAccountToolStripMenuItem";
			deleteSimulatedTradingAccountToolStripMenuItem.Size = new System.Drawing.Size(278, 22);
			deleteSimulatedTradingAccountToolStripMenuItem.Text = "Delete Simulated Trading Account...";
			deleteSimulatedTradingAccountToolStripMenuItem.Click += DeleteSimulatedTradingAccountToolStripMenuItem_Click;
			// 
			// contextMenuStrip2
			// 
			contextMenuStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
			contextMenuStrip2.Name = "contextMenuStrip2";
			contextMenuStrip2.Size = new System.Drawing.Size(61, 4);
			// 
			// AccountsGrid
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(dataGridView1);
			Name = "AccountsGrid";
			Size = new System.Drawing.Size(668, 341);
			((System.ComponentModel.ISupportInitialize)(dataGridView1)).EndInit();
			contextMenuStrip1.ResumeLayout(false);
			ResumeLayout(false);
		}

		public bool UsingPinnedMenuItem { get; set; }

		public bool AttachedToRobot { get; set; }

		/// <summary>
		/// Exposes the inner grid to callers outside the control.
		/// </summary>
		public DataGridView getDataGridView()
		{
			return dataGridView1;
		}

		#endregion


		private void DoDataBinding()
		{
			// Marshals to the UI thread, because ListChanged may be raised from another thread and
			// _rowDatas drives the grid.
			MiscHelper.InvokeIfRequired(this, () =>
			{
				SuspendLayout();
				_rowDatas.Clear();
				// Accounts are projected into a list first, then added one by one; any kind of
				// list change repeats this full rebuild.
				foreach (RowData rowData in _accounts.Select(x => x.ToRowData()).ToList())
				{
					_rowDatas.Add(rowData);
				}
				ResumeLayout();

			});
		}


		private void _accounts_ListChanged(object sender, ListChangedEventArgs e)
		{
			DoDataBinding();
		}
	}
}
