using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using Informacija;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia
{
    partial class Robot
    {
        /// <summary>
        /// Builds the controls declared in Robot.cs: the menu (Brokers, New, Windows, Help), the
        /// three-row layout (menu, profit continuum, tabs - the constructor swaps the tab control
        /// for the dock panel) and the marketing panel shown in place of the menu when the user
        /// may not use the robot.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.formSnapper1 = new FormSnapper(this.components);
            this.tableLayoutPanel2 = new DBLayoutPanel();
            this.menuStrip1 = new MenuStrip();
            this.connectToolStripMenuItem = new ToolStripMenuItem();
            this.newToolStripMenuItem = new ToolStripMenuItem();
            this.tabToolStripMenuItem = new ToolStripMenuItem();
            this.strategiesGridToolStripMenuItem = new ToolStripMenuItem();
            this.positionsGridToolStripMenuItem = new ToolStripMenuItem();
            this.ordersGridToolStripMenuItem = new ToolStripMenuItem();
            this.executionsGridToolStripMenuItem = new ToolStripMenuItem();
            this.messagesToolStripMenuItem = new ToolStripMenuItem();
            this.accountsGridToolStripMenuItem = new ToolStripMenuItem();
            this.tradingSummaryTabToolStripMenuItem = new ToolStripMenuItem();
            this.hollyAITabToolStripMenuItem = new ToolStripMenuItem();
            this.calendarToolStripMenuItem = new ToolStripMenuItem();
            this.performanceTabToolStripMenuItem = new ToolStripMenuItem();
            this.dailyProfitLossSummaryChartTabToolStripMenuItem = new ToolStripMenuItem();
            this.dailyProfitLossDetailChartTabToolStripMenuItem = new ToolStripMenuItem();
            this.moneyMachineMessagesTabToolStripMenuItem = new ToolStripMenuItem();
            this.strategiesGridToolStripMenuItem1 = new ToolStripMenuItem();
            this.positionsGridToolStripMenuItem1 = new ToolStripMenuItem();
            this.ordersGridToolStripMenuItem1 = new ToolStripMenuItem();
            this.executionsGridToolStripMenuItem1 = new ToolStripMenuItem();
            this.messagesGridToolStripMenuItem = new ToolStripMenuItem();
            this.accountsGridToolStripMenuItem1 = new ToolStripMenuItem();
            this.tradingSummaryTabToolStripMenuItem1 = new ToolStripMenuItem();
            this.hollyAIToolStripMenuItem = new ToolStripMenuItem();
            this.calendarToolStripMenuItem1 = new ToolStripMenuItem();
            this.performanceToolStripMenuItem = new ToolStripMenuItem();
            this.dailyProfitLossSummaryChartToolStripMenuItem = new ToolStripMenuItem();
            this.dailyProfitLossDetailChartToolStripMenuItem = new ToolStripMenuItem();
            this.moneyMachineMessagesGridToolStripMenuItem = new ToolStripMenuItem();
            this.orderEntryNewToolStripMenuItem = new ToolStripMenuItem();
            this.orderEntryToolStripMenuItem = new ToolStripMenuItem();
            this.windowsToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.turnOnLighspeedDebuggingToolStripMenuItem = new ToolStripMenuItem();
            this.turnOffDebuggingToolStripMenuItem = new ToolStripMenuItem();
            this.tabControl1 = new TabControl();
            this.dockPanel = new DockPanel();
            this.splitContainer1 = new SplitContainer();
            this.pnlMarketing = new CustomPanel();
            this.customPanel1 = new CustomPanel();
            this.lblMessage = new Label();
            this.linkLabel = new LinkLabel();
            this.tableLayoutPanel2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.pnlMarketing.SuspendLayout();
            this.customPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // formSnapper1
            //
            this.formSnapper1.ContainerControl = this;
            this.formSnapper1.Enabled = false;
            this.formSnapper1.FamilyName = "";
            this.formSnapper1.SnapDistance = 20;
            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.menuStrip1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tabControl1, 0, 2);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.TabIndex = 1;
            this.tableLayoutPanel2.Paint += new PaintEventHandler(this.tableLayoutPanel2_Paint);
            //
            // menuStrip1
            //
            this.menuStrip1.BackgroundImageLayout = ImageLayout.Stretch;
            this.menuStrip1.Dock = DockStyle.Fill;
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.connectToolStripMenuItem,
                this.newToolStripMenuItem,
                this.windowsToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.TabIndex = 0;
            //
            // connectToolStripMenuItem: one entry per broker is added by AddBrokerToMenu.
            //
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Text = "Brokers";
            //
            // newToolStripMenuItem: a widget as a tab, or in its own window.
            //
            this.newToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.tabToolStripMenuItem,
                new ToolStripSeparator(),
                this.strategiesGridToolStripMenuItem1,
                this.positionsGridToolStripMenuItem1,
                this.ordersGridToolStripMenuItem1,
                this.executionsGridToolStripMenuItem1,
                this.messagesGridToolStripMenuItem,
                this.accountsGridToolStripMenuItem1,
                this.tradingSummaryTabToolStripMenuItem1,
                this.hollyAIToolStripMenuItem,
                this.calendarToolStripMenuItem1,
                this.performanceToolStripMenuItem,
                this.dailyProfitLossSummaryChartToolStripMenuItem,
                this.dailyProfitLossDetailChartToolStripMenuItem,
                this.moneyMachineMessagesGridToolStripMenuItem,
                new ToolStripSeparator(),
                this.orderEntryNewToolStripMenuItem,
                this.orderEntryToolStripMenuItem});
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.DropDownOpening += new System.EventHandler(this.newToolStripMenuItem_DropDownOpening);
            this.tabToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.strategiesGridToolStripMenuItem,
                this.positionsGridToolStripMenuItem,
                this.ordersGridToolStripMenuItem,
                this.executionsGridToolStripMenuItem,
                this.messagesToolStripMenuItem,
                this.accountsGridToolStripMenuItem,
                this.tradingSummaryTabToolStripMenuItem,
                this.hollyAITabToolStripMenuItem,
                this.calendarToolStripMenuItem,
                this.performanceTabToolStripMenuItem,
                this.dailyProfitLossSummaryChartTabToolStripMenuItem,
                this.dailyProfitLossDetailChartTabToolStripMenuItem,
                this.moneyMachineMessagesTabToolStripMenuItem});
            this.tabToolStripMenuItem.Name = "tabToolStripMenuItem";
            this.tabToolStripMenuItem.Text = "Tab";
            SetUpMenuItem(this.strategiesGridToolStripMenuItem, "Strategies", this.strategiesGridToolStripMenuItem_Click);
            SetUpMenuItem(this.positionsGridToolStripMenuItem, "Positions", this.positionsGridToolStripMenuItem_Click);
            SetUpMenuItem(this.ordersGridToolStripMenuItem, "Orders", this.ordersGridToolStripMenuItem_Click);
            SetUpMenuItem(this.executionsGridToolStripMenuItem, "Executions", this.executionsGridToolStripMenuItem_Click);
            SetUpMenuItem(this.messagesToolStripMenuItem, "Messages", this.messagesToolStripMenuItem_Click);
            SetUpMenuItem(this.accountsGridToolStripMenuItem, "Accounts", this.accountsGridToolStripMenuItem_Click);
            SetUpMenuItem(this.tradingSummaryTabToolStripMenuItem, "Trading Summary", this.tradingSummaryTabToolStripMenuItem_Click);
            SetUpMenuItem(this.hollyAITabToolStripMenuItem, "Holly AI", this.hollyAITabToolStripMenuItem_Click);
            SetUpMenuItem(this.calendarToolStripMenuItem, "Calendar", this.CalendarToolStripMenuItem_Click);
            SetUpMenuItem(this.performanceTabToolStripMenuItem, "Performance", this.PerformanceTabToolStripMenuItem_Click);
            SetUpMenuItem(this.dailyProfitLossSummaryChartTabToolStripMenuItem, "Daily P&&L Summary Chart", this.dailyProfitLossSummaryChartTabToolStripMenuItem_Click);
            SetUpMenuItem(this.dailyProfitLossDetailChartTabToolStripMenuItem, "Daily P&&L Detail Chart", this.dailyProfitLossDetailChartTabToolStripMenuItem_Click);
            SetUpMenuItem(this.moneyMachineMessagesTabToolStripMenuItem, "Money Machine Messages", this.moneyMachineMessagesTabToolStripMenuItem_Click);
            SetUpMenuItem(this.strategiesGridToolStripMenuItem1, "Strategies Window", this.strategiesGridToolStripMenuItem1_Click);
            SetUpMenuItem(this.positionsGridToolStripMenuItem1, "Positions Window", this.positionsGridToolStripMenuItem1_Click);
            SetUpMenuItem(this.ordersGridToolStripMenuItem1, "Orders Window", this.ordersGridToolStripMenuItem1_Click);
            SetUpMenuItem(this.executionsGridToolStripMenuItem1, "Executions Window", this.executionsGridToolStripMenuItem1_Click);
            SetUpMenuItem(this.messagesGridToolStripMenuItem, "Messages Window", this.messagesGridToolStripMenuItem_Click);
            SetUpMenuItem(this.accountsGridToolStripMenuItem1, "Accounts Window", this.accountsGridToolStripMenuItem1_Click);
            SetUpMenuItem(this.tradingSummaryTabToolStripMenuItem1, "Trading Summary Window", this.tradingSummaryTabToolStripMenuItem1_Click);
            SetUpMenuItem(this.hollyAIToolStripMenuItem, "Holly AI Window", this.hollyAIToolStripMenuItem_Click);
            SetUpMenuItem(this.calendarToolStripMenuItem1, "Calendar Window", this.CalendarToolStripMenuItem1_Click);
            SetUpMenuItem(this.performanceToolStripMenuItem, "Performance Window", this.PerformanceToolStripMenuItem_Click);
            SetUpMenuItem(this.dailyProfitLossSummaryChartToolStripMenuItem, "Daily P&&L Summary Chart Window", this.dailyProfitLossSummaryChartToolStripMenuItem_Click);
            SetUpMenuItem(this.dailyProfitLossDetailChartToolStripMenuItem, "Daily P&&L Detail Chart Window", this.dailyProfitLossDetailChartToolStripMenuItem_Click);
            SetUpMenuItem(this.moneyMachineMessagesGridToolStripMenuItem, "Money Machine Messages Window", this.moneyMachineMessagesGridToolStripMenuItem_Click);
            SetUpMenuItem(this.orderEntryNewToolStripMenuItem, "Order Entry", this.orderEntryNewToolStripMenuItem_Click);
            SetUpMenuItem(this.orderEntryToolStripMenuItem, "Trade Entry", this.orderEntryToolStripMenuItem_Click);
            //
            // windowsToolStripMenuItem: filled each time it opens.
            //
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Text = "Windows";
            this.windowsToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            this.windowsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.windowsToolStripMenuItem_DropDownOpening);
            //
            // helpToolStripMenuItem
            //
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.turnOnLighspeedDebuggingToolStripMenuItem,
                this.turnOffDebuggingToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Text = "Help";
            SetUpMenuItem(this.turnOnLighspeedDebuggingToolStripMenuItem, "Turn On Broker Debugging", this.turnOnLighspeedDebuggingToolStripMenuItem_Click);
            SetUpMenuItem(this.turnOffDebuggingToolStripMenuItem, "Turn Off Broker Debugging", this.turnOffDebuggingToolStripMenuItem_Click);
            //
            // tabControl1
            //
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 2;
            //
            // dockPanel
            //
            this.dockPanel.Dock = DockStyle.Fill;
            this.dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel.Name = "dockPanel";
            this.dockPanel.TabIndex = 3;
            //
            // splitContainer1
            //
            this.splitContainer1.Name = "splitContainer1";
            //
            // pnlMarketing
            //
            this.pnlMarketing.BackColor = Color.FromArgb(1, 53, 79);
            this.pnlMarketing.Controls.Add(this.customPanel1);
            this.pnlMarketing.Dock = DockStyle.Fill;
            this.pnlMarketing.Name = "pnlMarketing";
            this.pnlMarketing.TabIndex = 0;
            //
            // customPanel1
            //
            this.customPanel1.Anchor = AnchorStyles.None;
            this.customPanel1.BackColor = Color.Transparent;
            this.customPanel1.Controls.Add(this.lblMessage);
            this.customPanel1.Controls.Add(this.linkLabel);
            this.customPanel1.Location = new Point(40, 60);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Size = new Size(560, 140);
            this.customPanel1.TabIndex = 0;
            //
            // lblMessage
            //
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = Color.Transparent;
            this.lblMessage.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Location = new Point(10, 10);
            this.lblMessage.MaximumSize = new Size(540, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.TabIndex = 0;
            //
            // linkLabel
            //
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = Color.Transparent;
            this.linkLabel.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel.Location = new Point(10, 90);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.TabIndex = 1;
            this.linkLabel.TabStop = true;
            this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            //
            // Robot
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 600);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.pnlMarketing);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Robot";
            this.Text = FORM_DISPLAY_NAME;
            this.FormClosing += new FormClosingEventHandler(this.Robot_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Robot_FormClosed);
            this.TextChanged += new System.EventHandler(this.Robot_TextChanged);
            this.VisibleChanged += new System.EventHandler(this.Robot_VisibleChanged);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.customPanel1.ResumeLayout(false);
            this.customPanel1.PerformLayout();
            this.pnlMarketing.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>New > Trade Entry: the trade entry window (orderEntryToolStripMenuItem_Click).</summary>
        private ToolStripMenuItem orderEntryToolStripMenuItem;

        private static void SetUpMenuItem(ToolStripMenuItem item, string text, System.EventHandler click)
        {
            item.Name = text.Replace(" ", "").Replace("&", "") + "MenuItem";
            item.Text = text;
            item.Click += click;
        }
    }
}
