using CyleNia.TIProGUI;

namespace AIStrategyWindow
{
    partial class StrategyTradesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the window: the marketing panel behind the working area (shown by
        /// SetAuthorizedStatus), the strategy and filter row with the profit summary, the trades
        /// grid beside the long-term trades, and the context menu with the history modes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlMarketing = new CustomPanel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1 = new DoubleBufferTableLayoutPanel();
            this.tableLayoutPanel2 = new DoubleBufferTableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.cboStrategies = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboFilters = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanelProfitHeader = new System.Windows.Forms.TableLayoutPanel();
            this.labelTotalProfit = new System.Windows.Forms.Label();
            this.labelTotalProfitValue = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.formSnapper1 = new Informacija.FormSnapper(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pinnedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveAsDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showStrategyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.segmentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.historySInMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showLongTermTradesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.symbolPlusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.actionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.duplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendSymbolToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.symbolLinkingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dummyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.liveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.todayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.yesterdayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lastWeekToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.last30DaysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.last60DaysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeFrameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMLiveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMTodayToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMYesterdayToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMLastWeekToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMLast30DaysToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMLast60DaysToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historySOutMTimeFrameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllLiveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllTodayToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllYesterdayToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllLastWeekToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllLast30DaysToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllLast60DaysToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.historyAllTimeFrameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlMarketing.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelProfitHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMarketing
            // 
            this.pnlMarketing.BackColor = System.Drawing.Color.FromArgb(1, 53, 79);
            this.pnlMarketing.Controls.Add(this.tableLayoutPanel1);
            this.pnlMarketing.Controls.Add(this.linkLabel);
            this.pnlMarketing.Controls.Add(this.lblMessage);
            this.pnlMarketing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarketing.Name = "pnlMarketing";
            // 
            // lblMessage
            // 
            // The message and the link sit behind the grid's table, which covers them unless the
            // account lacks the service (SetAuthorizedStatus hides the table).
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.ForeColor = System.Drawing.Color.White;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new System.Windows.Forms.Padding(10);
            this.lblMessage.Size = new System.Drawing.Size(800, 80);
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabel
            // 
            this.linkLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.linkLabel.Location = new System.Drawing.Point(300, 300);
            this.linkLabel.Size = new System.Drawing.Size(200, 30);
            this.linkLabel.LinkColor = System.Drawing.Color.White;
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.FromArgb(1, 53, 79);
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanelProfitHeader, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // 
            // tableLayoutPanelProfitHeader
            // 
            this.tableLayoutPanelProfitHeader.AutoSize = true;
            this.tableLayoutPanelProfitHeader.ColumnCount = 2;
            this.tableLayoutPanelProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelProfitHeader.Controls.Add(this.labelTotalProfit, 0, 0);
            this.tableLayoutPanelProfitHeader.Controls.Add(this.labelTotalProfitValue, 1, 0);
            this.tableLayoutPanelProfitHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelProfitHeader.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelProfitHeader.Name = "tableLayoutPanelProfitHeader";
            this.tableLayoutPanelProfitHeader.RowCount = 1;
            this.tableLayoutPanelProfitHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // 
            // labelTotalProfit
            // 
            this.labelTotalProfit.AutoSize = true;
            this.labelTotalProfit.BackColor = System.Drawing.Color.FromArgb(233, 233, 233);
            this.labelTotalProfit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelTotalProfit.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelTotalProfit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotalProfit.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotalProfit.Name = "labelTotalProfit";
            this.labelTotalProfit.Text = "Profit";
            this.labelTotalProfit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelTotalProfit.Click += new System.EventHandler(this.LabelAggressiveTotalProfit_Click);
            // 
            // labelTotalProfitValue
            // 
            this.labelTotalProfitValue.AutoSize = true;
            this.labelTotalProfitValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelTotalProfitValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotalProfitValue.ForeColor = System.Drawing.Color.White;
            this.labelTotalProfitValue.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotalProfitValue.Name = "labelTotalProfitValue";
            this.labelTotalProfitValue.Text = "$0.00";
            this.labelTotalProfitValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.cboStrategies);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.cboFilters);
            this.flowLayoutPanel1.Controls.Add(this.label2);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // cboStrategies
            // 
            this.cboStrategies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStrategies.Items.AddRange(new object[] { "All Strategies" });
            this.cboStrategies.Name = "cboStrategies";
            this.cboStrategies.Click += new System.EventHandler(this.cboStrategies_Click);
            // 
            // cboFilters
            // 
            this.cboFilters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFilters.Items.AddRange(new object[] { "None" });
            this.cboFilters.Name = "cboFilters";
            this.cboFilters.Click += new System.EventHandler(this.cboFilters_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            this.label1.Text = "Strategy";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Name = "label2";
            this.label2.Text = "Filter";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(800, 400);
            this.splitContainer1.SplitterDistance = 250;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.Black;
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseDown);
            this.dataGridView1.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellMouseEnter);
            this.dataGridView1.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellMouseLeave);
            this.dataGridView1.Click += new System.EventHandler(this.dataGridView1_Click);
            this.dataGridView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyUp);
            this.dataGridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseUp);
            this.dataGridView1.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_RowEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pinnedToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveAsDefaultToolStripMenuItem,
            this.showStrategyToolStripMenuItem,
            this.columnsToolStripMenuItem,
            this.segmentsToolStripMenuItem,
            this.historySInMToolStripMenuItem,
            this.historySOutMToolStripMenuItem,
            this.historyAllToolStripMenuItem,
            this.showLongTermTradesToolStripMenuItem,
            this.symbolPlusToolStripMenuItem,
            this.toolStripSeparator2,
            this.actionsToolStripMenuItem,
            this.duplicateToolStripMenuItem,
            this.sendSymbolToToolStripMenuItem,
            this.symbolLinkingToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // pinnedToolStripMenuItem
            // 
            this.pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            this.pinnedToolStripMenuItem.Text = "Pinned";
            this.pinnedToolStripMenuItem.Click += new System.EventHandler(this.pinnedToolStripMenuItem_Click);
            this.pinnedToolStripMenuItem.CheckOnClick = true;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // saveAsDefaultToolStripMenuItem
            // 
            this.saveAsDefaultToolStripMenuItem.Name = "saveAsDefaultToolStripMenuItem";
            this.saveAsDefaultToolStripMenuItem.Text = "Save As Default";
            this.saveAsDefaultToolStripMenuItem.Click += new System.EventHandler(this.saveAsDefaultToolStripMenuItem_Click);
            // 
            // showStrategyToolStripMenuItem
            // 
            this.showStrategyToolStripMenuItem.Name = "showStrategyToolStripMenuItem";
            this.showStrategyToolStripMenuItem.Text = "Show Strategies";
            this.showStrategyToolStripMenuItem.Click += new System.EventHandler(this.showStrategyToolStripMenuItem_Click);
            this.showStrategyToolStripMenuItem.CheckOnClick = true;
            // 
            // columnsToolStripMenuItem
            // 
            this.columnsToolStripMenuItem.Name = "columnsToolStripMenuItem";
            this.columnsToolStripMenuItem.Text = "Columns...";
            this.columnsToolStripMenuItem.Click += new System.EventHandler(this.columnsToolStripMenuItem_Click);
            // 
            // segmentsToolStripMenuItem
            // 
            this.segmentsToolStripMenuItem.Name = "segmentsToolStripMenuItem";
            this.segmentsToolStripMenuItem.Text = "Segments";
            // 
            // historySInMToolStripMenuItem
            // 
            this.historySInMToolStripMenuItem.Name = "historySInMToolStripMenuItem";
            this.historySInMToolStripMenuItem.Text = "History: Signals In The Money";
            this.historySInMToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.liveToolStripMenuItem,
            this.todayToolStripMenuItem,
            this.yesterdayToolStripMenuItem,
            this.lastWeekToolStripMenuItem,
            this.last30DaysToolStripMenuItem,
            this.last60DaysToolStripMenuItem,
            this.timeFrameToolStripMenuItem});
            // 
            // historySOutMToolStripMenuItem
            // 
            this.historySOutMToolStripMenuItem.Name = "historySOutMToolStripMenuItem";
            this.historySOutMToolStripMenuItem.Text = "History: Signals Out Of The Money";
            this.historySOutMToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.historySOutMLiveToolStripMenuItem1,
            this.historySOutMTodayToolStripMenuItem1,
            this.historySOutMYesterdayToolStripMenuItem1,
            this.historySOutMLastWeekToolStripMenuItem1,
            this.historySOutMLast30DaysToolStripMenuItem1,
            this.historySOutMLast60DaysToolStripMenuItem1,
            this.historySOutMTimeFrameToolStripMenuItem1});
            // 
            // historyAllToolStripMenuItem
            // 
            this.historyAllToolStripMenuItem.Name = "historyAllToolStripMenuItem";
            this.historyAllToolStripMenuItem.Text = "History: All Signals";
            this.historyAllToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.historyAllLiveToolStripMenuItem1,
            this.historyAllTodayToolStripMenuItem1,
            this.historyAllYesterdayToolStripMenuItem1,
            this.historyAllLastWeekToolStripMenuItem1,
            this.historyAllLast30DaysToolStripMenuItem1,
            this.historyAllLast60DaysToolStripMenuItem1,
            this.historyAllTimeFrameToolStripMenuItem1});
            // 
            // showLongTermTradesToolStripMenuItem
            // 
            this.showLongTermTradesToolStripMenuItem.Name = "showLongTermTradesToolStripMenuItem";
            this.showLongTermTradesToolStripMenuItem.Text = "Show Long Term Trades";
            this.showLongTermTradesToolStripMenuItem.CheckOnClick = true;
            this.showLongTermTradesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.showLongTermTradesToolStripMenuItem_CheckedChanged);
            // 
            // symbolPlusToolStripMenuItem
            // 
            this.symbolPlusToolStripMenuItem.Name = "symbolPlusToolStripMenuItem";
            this.symbolPlusToolStripMenuItem.Text = "Symbol Plus";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // actionsToolStripMenuItem
            // 
            this.actionsToolStripMenuItem.Name = "actionsToolStripMenuItem";
            this.actionsToolStripMenuItem.Text = "Actions...";
            this.actionsToolStripMenuItem.Click += new System.EventHandler(this.actionsToolStripMenuItem_Click);
            // 
            // duplicateToolStripMenuItem
            // 
            this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
            this.duplicateToolStripMenuItem.Text = "Duplicate";
            this.duplicateToolStripMenuItem.Click += new System.EventHandler(this.duplicateToolStripMenuItem_Click);
            // 
            // sendSymbolToToolStripMenuItem
            // 
            this.sendSymbolToToolStripMenuItem.Name = "sendSymbolToToolStripMenuItem";
            this.sendSymbolToToolStripMenuItem.Text = "Send Symbol To";
            this.sendSymbolToToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.dummyToolStripMenuItem });
            this.sendSymbolToToolStripMenuItem.MouseEnter += new System.EventHandler(this.sendSymbolToToolStripMenuItem_MouseEnter);
            // 
            // symbolLinkingToolStripMenuItem
            // 
            this.symbolLinkingToolStripMenuItem.Name = "symbolLinkingToolStripMenuItem";
            this.symbolLinkingToolStripMenuItem.Text = "Symbol Linking";
            // 
            // dummyToolStripMenuItem
            // 
            this.dummyToolStripMenuItem.Name = "dummyToolStripMenuItem";
            this.dummyToolStripMenuItem.Text = "dummy";
            // 
            // liveToolStripMenuItem
            // 
            this.liveToolStripMenuItem.Checked = true;
            this.liveToolStripMenuItem.Name = "liveToolStripMenuItem";
            this.liveToolStripMenuItem.Text = "Live";
            this.liveToolStripMenuItem.Click += new System.EventHandler(this.liveToolStripMenuItem_Click);
            // 
            // todayToolStripMenuItem
            // 
            this.todayToolStripMenuItem.Name = "todayToolStripMenuItem";
            this.todayToolStripMenuItem.Text = "Today";
            this.todayToolStripMenuItem.Click += new System.EventHandler(this.todayToolStripMenuItem_Click);
            // 
            // yesterdayToolStripMenuItem
            // 
            this.yesterdayToolStripMenuItem.Name = "yesterdayToolStripMenuItem";
            this.yesterdayToolStripMenuItem.Text = "Yesterday";
            this.yesterdayToolStripMenuItem.Click += new System.EventHandler(this.yesterdayToolStripMenuItem_Click);
            // 
            // lastWeekToolStripMenuItem
            // 
            this.lastWeekToolStripMenuItem.Name = "lastWeekToolStripMenuItem";
            this.lastWeekToolStripMenuItem.Tag = 7;
            this.lastWeekToolStripMenuItem.Text = "Last Week";
            this.lastWeekToolStripMenuItem.Click += new System.EventHandler(this.convenientTimeFrameToolStripMenuItem_Click);
            // 
            // last30DaysToolStripMenuItem
            // 
            this.last30DaysToolStripMenuItem.Name = "last30DaysToolStripMenuItem";
            this.last30DaysToolStripMenuItem.Tag = 30;
            this.last30DaysToolStripMenuItem.Text = "Last 30 Days";
            this.last30DaysToolStripMenuItem.Click += new System.EventHandler(this.convenientTimeFrameToolStripMenuItem_Click);
            // 
            // last60DaysToolStripMenuItem
            // 
            this.last60DaysToolStripMenuItem.Name = "last60DaysToolStripMenuItem";
            this.last60DaysToolStripMenuItem.Tag = 60;
            this.last60DaysToolStripMenuItem.Text = "Last 60 Days";
            this.last60DaysToolStripMenuItem.Click += new System.EventHandler(this.convenientTimeFrameToolStripMenuItem_Click);
            // 
            // timeFrameToolStripMenuItem
            // 
            this.timeFrameToolStripMenuItem.Name = "timeFrameToolStripMenuItem";
            this.timeFrameToolStripMenuItem.Text = "Time Frame...";
            this.timeFrameToolStripMenuItem.Click += new System.EventHandler(this.timeFrameToolStripMenuItem_Click);
            // 
            // historySOutMLiveToolStripMenuItem1
            // 
            this.historySOutMLiveToolStripMenuItem1.Checked = true;
            this.historySOutMLiveToolStripMenuItem1.Name = "historySOutMLiveToolStripMenuItem1";
            this.historySOutMLiveToolStripMenuItem1.Text = "Live";
            this.historySOutMLiveToolStripMenuItem1.Click += new System.EventHandler(this.historySOutMLiveToolStripMenuItem1_Click);
            // 
            // historySOutMTodayToolStripMenuItem1
            // 
            this.historySOutMTodayToolStripMenuItem1.Name = "historySOutMTodayToolStripMenuItem1";
            this.historySOutMTodayToolStripMenuItem1.Text = "Today";
            this.historySOutMTodayToolStripMenuItem1.Click += new System.EventHandler(this.historySOutMTodayToolStripMenuItem1_Click);
            // 
            // historySOutMYesterdayToolStripMenuItem1
            // 
            this.historySOutMYesterdayToolStripMenuItem1.Name = "historySOutMYesterdayToolStripMenuItem1";
            this.historySOutMYesterdayToolStripMenuItem1.Text = "Yesterday";
            this.historySOutMYesterdayToolStripMenuItem1.Click += new System.EventHandler(this.historySOutMYesterdayToolStripMenuItem1_Click);
            // 
            // historySOutMLastWeekToolStripMenuItem1
            // 
            this.historySOutMLastWeekToolStripMenuItem1.Name = "historySOutMLastWeekToolStripMenuItem1";
            this.historySOutMLastWeekToolStripMenuItem1.Tag = 7;
            this.historySOutMLastWeekToolStripMenuItem1.Text = "Last Week";
            this.historySOutMLastWeekToolStripMenuItem1.Click += new System.EventHandler(this.convenientSingsOutTimeFrameToolStripMenuItem_Click);
            // 
            // historySOutMLast30DaysToolStripMenuItem1
            // 
            this.historySOutMLast30DaysToolStripMenuItem1.Name = "historySOutMLast30DaysToolStripMenuItem1";
            this.historySOutMLast30DaysToolStripMenuItem1.Tag = 30;
            this.historySOutMLast30DaysToolStripMenuItem1.Text = "Last 30 Days";
            this.historySOutMLast30DaysToolStripMenuItem1.Click += new System.EventHandler(this.convenientSingsOutTimeFrameToolStripMenuItem_Click);
            // 
            // historySOutMLast60DaysToolStripMenuItem1
            // 
            this.historySOutMLast60DaysToolStripMenuItem1.Name = "historySOutMLast60DaysToolStripMenuItem1";
            this.historySOutMLast60DaysToolStripMenuItem1.Tag = 60;
            this.historySOutMLast60DaysToolStripMenuItem1.Text = "Last 60 Days";
            this.historySOutMLast60DaysToolStripMenuItem1.Click += new System.EventHandler(this.convenientSingsOutTimeFrameToolStripMenuItem_Click);
            // 
            // historySOutMTimeFrameToolStripMenuItem1
            // 
            this.historySOutMTimeFrameToolStripMenuItem1.Name = "historySOutMTimeFrameToolStripMenuItem1";
            this.historySOutMTimeFrameToolStripMenuItem1.Text = "Time Frame...";
            this.historySOutMTimeFrameToolStripMenuItem1.Click += new System.EventHandler(this.historySOutMTimeFrameToolStripMenuItem1_Click);
            // 
            // historyAllLiveToolStripMenuItem1
            // 
            this.historyAllLiveToolStripMenuItem1.Checked = true;
            this.historyAllLiveToolStripMenuItem1.Name = "historyAllLiveToolStripMenuItem1";
            this.historyAllLiveToolStripMenuItem1.Text = "Live";
            this.historyAllLiveToolStripMenuItem1.Click += new System.EventHandler(this.historyAllLiveToolStripMenuItem1_Click);
            // 
            // historyAllTodayToolStripMenuItem1
            // 
            this.historyAllTodayToolStripMenuItem1.Name = "historyAllTodayToolStripMenuItem1";
            this.historyAllTodayToolStripMenuItem1.Text = "Today";
            this.historyAllTodayToolStripMenuItem1.Click += new System.EventHandler(this.historyAllTodayToolStripMenuItem1_Click);
            // 
            // historyAllYesterdayToolStripMenuItem1
            // 
            this.historyAllYesterdayToolStripMenuItem1.Name = "historyAllYesterdayToolStripMenuItem1";
            this.historyAllYesterdayToolStripMenuItem1.Text = "Yesterday";
            this.historyAllYesterdayToolStripMenuItem1.Click += new System.EventHandler(this.historyAllYesterdayToolStripMenuItem1_Click);
            // 
            // historyAllLastWeekToolStripMenuItem1
            // 
            this.historyAllLastWeekToolStripMenuItem1.Name = "historyAllLastWeekToolStripMenuItem1";
            this.historyAllLastWeekToolStripMenuItem1.Tag = 7;
            this.historyAllLastWeekToolStripMenuItem1.Text = "Last Week";
            this.historyAllLastWeekToolStripMenuItem1.Click += new System.EventHandler(this.convenientAllTimeFrameToolStripMenuItem_Click);
            // 
            // historyAllLast30DaysToolStripMenuItem1
            // 
            this.historyAllLast30DaysToolStripMenuItem1.Name = "historyAllLast30DaysToolStripMenuItem1";
            this.historyAllLast30DaysToolStripMenuItem1.Tag = 30;
            this.historyAllLast30DaysToolStripMenuItem1.Text = "Last 30 Days";
            this.historyAllLast30DaysToolStripMenuItem1.Click += new System.EventHandler(this.convenientAllTimeFrameToolStripMenuItem_Click);
            // 
            // historyAllLast60DaysToolStripMenuItem1
            // 
            this.historyAllLast60DaysToolStripMenuItem1.Name = "historyAllLast60DaysToolStripMenuItem1";
            this.historyAllLast60DaysToolStripMenuItem1.Tag = 60;
            this.historyAllLast60DaysToolStripMenuItem1.Text = "Last 60 Days";
            this.historyAllLast60DaysToolStripMenuItem1.Click += new System.EventHandler(this.convenientAllTimeFrameToolStripMenuItem_Click);
            // 
            // historyAllTimeFrameToolStripMenuItem1
            // 
            this.historyAllTimeFrameToolStripMenuItem1.Name = "historyAllTimeFrameToolStripMenuItem1";
            this.historyAllTimeFrameToolStripMenuItem1.Text = "Time Frame...";
            this.historyAllTimeFrameToolStripMenuItem1.Click += new System.EventHandler(this.historyAllTimeFrameToolStripMenuItem1_Click);
            // 
            // formSnapper1
            // 
            this.formSnapper1.ContainerControl = this;
            // 
            // StrategyTradesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 428);
            this.Controls.Add(this.pnlMarketing);
            this.Name = "StrategyTradesForm";
            this.Text = "Strategy Trades";
            this.Activated += new System.EventHandler(this.StrategyTradesForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StrategyTradesForm_FormClosing);
            this.Shown += new System.EventHandler(this.StrategyTradesForm_Shown);
            this.TextChanged += new System.EventHandler(this.StrategyTradesForm_TextChanged);
            this.VisibleChanged += new System.EventHandler(this.StrategyTradesForm_VisibleChanged);
            this.pnlMarketing.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanelProfitHeader.ResumeLayout(false);
            this.tableLayoutPanelProfitHeader.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
