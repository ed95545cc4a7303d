using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Opens a configuration window and hands back what the user chose. The caller sets
    /// InitialConfig (and the other settings), calls ShowIt, which returns when the window
    /// closes, and then reads Canceled and Strategy. For the column kinds of configuration
    /// (ConfigurationType.POSITIONS, CIW_COLUMN_CONFIG, AiGrid, AI_STRATEGY_TRADES, CustomColumn)
    /// the window chooses which of AllCustomColumns are shown: the caller reads
    /// CanceledAIColumnConfig and VisibleCustomColumns. Which window the program opens by
    /// default (DefaultFactory) is a user setting: the traditional or the small one.
    /// </summary>
    public abstract class ConfigWindowWrapper
    {
        /// <summary>
        /// Makes a wrapper of one kind.
        /// </summary>
        public delegate ConfigWindowWrapper Factory(ConfigurationType configurationType, IConnectionMaster connectionMaster);

        /// <summary>
        /// The wrapper the program opens for a new strategy.
        /// </summary>
        public static Factory DefaultFactory = TraditionalConfigWindowWrapper.Factory;

        protected ConfigWindowWrapper(ConfigurationType configurationType, IConnectionMaster connectionMaster)
        {
            ConfigurationType = configurationType;
            ConnectionMaster = connectionMaster;
        }

        public ConfigurationType ConfigurationType { get; }

        public IConnectionMaster ConnectionMaster { get; }

        /// <summary>
        /// The config string the window starts from.
        /// </summary>
        public string InitialConfig { get; set; } = "";

        /// <summary>
        /// OK may be pressed before anything is changed (the initial config is taken as it is).
        /// </summary>
        public bool AllowOkayImmediately { get; set; }

        /// <summary>
        /// The window edits the default strategy of its kind of window (named in its title).
        /// </summary>
        public bool IsDefaultStrategy { get; set; }

        /// <summary>
        /// Columns the window offers to show besides the strategy's filters.
        /// </summary>
        public List<DisplayOnlyField> ExtraColumns { get; } = new List<DisplayOnlyField>();

        /// <summary>
        /// True when the window was closed without OK; Strategy is then null.
        /// </summary>
        public bool Canceled { get; protected set; } = true;

        /// <summary>
        /// The strategy chosen, after OK.
        /// </summary>
        public ConfigStrategy Strategy { get; protected set; }

        /// <summary>
        /// The columns a grid has (column kinds of configuration).
        /// </summary>
        public List<ColumnInfo> AllCustomColumns { get; set; } = new List<ColumnInfo>();

        /// <summary>
        /// The columns shown: set before ShowIt, the user's choice after it.
        /// </summary>
        public List<ColumnInfo> VisibleCustomColumns { get; set; } = new List<ColumnInfo>();

        /// <summary>
        /// True when the column chooser was closed without OK.
        /// </summary>
        public bool CanceledAIColumnConfig { get; protected set; } = true;

        /// <summary>
        /// Shows the window and waits for it to close.
        /// </summary>
        public void ShowIt()
        {
            if (IsColumnConfiguration(ConfigurationType))
            {
                ShowColumnChooser();
                return;
            }
            using (ConfigWindow window = new ConfigWindow(ConfigurationType, ConnectionMaster, InitialConfig, Advanced, ExtraColumns))
            {
                window.AllowOkayImmediately = AllowOkayImmediately;
                window.IsDefaultStrategy = IsDefaultStrategy;
                bool ok = window.ShowDialog() == DialogResult.OK;
                Canceled = !ok;
                Strategy = ok ? window.Strategy : null;
            }
        }

        /// <summary>
        /// True for the traditional window, which lists every alert and filter; the small one
        /// lists those the strategy uses until the user asks for all.
        /// </summary>
        protected abstract bool Advanced { get; }

        /// <summary>
        /// The kinds of configuration that choose a grid's columns.
        /// </summary>
        public static bool IsColumnConfiguration(ConfigurationType configurationType)
        {
            switch (configurationType)
            {
                case ConfigurationType.POSITIONS:
                case ConfigurationType.CIW_COLUMN_CONFIG:
                case ConfigurationType.AiGrid:
                case ConfigurationType.AI_STRATEGY_TRADES:
                case ConfigurationType.CustomColumn:
                    return true;
                default:
                    return false;
            }
        }

        private void ShowColumnChooser()
        {
            List<ColumnInfo> all = AllCustomColumns ?? new List<ColumnInfo>();
            HashSet<ColumnInfo> visible = new HashSet<ColumnInfo>(VisibleCustomColumns ?? new List<ColumnInfo>());
            using (Form form = new Form())
            {
                form.Text = "Columns";
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.Font = GuiEnvironment.FontSettings ?? form.Font;
                form.Size = new Size(300, 420);
                if (GuiEnvironment.Icon != null)
                {
                    form.Icon = GuiEnvironment.Icon;
                }
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
                foreach (ColumnInfo column in all)
                {
                    list.Items.Add(new ColumnItem(column), visible.Contains(column));
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.Controls.Add(list);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                CanceledAIColumnConfig = form.ShowDialog() != DialogResult.OK;
                if (!CanceledAIColumnConfig)
                {
                    VisibleCustomColumns = list.CheckedItems.Cast<ColumnItem>().Select(item => item.Column).ToList();
                }
            }
        }

        private class ColumnItem
        {
            public ColumnItem(ColumnInfo column)
            {
                Column = column;
            }

            public ColumnInfo Column { get; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Column.Description) ? Column.InternalCode : Column.Description;
            }
        }
    }
}
