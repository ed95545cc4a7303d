using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.MarketExplorerV2
{
    /// <summary>
    /// The v2 market explorer: the market explorer windows the user keeps on the server (name,
    /// description, symbols), as the server lists them (market_explorer, list_windows).
    /// </summary>
    public class MarketExplorerWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "MARKET_EXPLORER_V2";
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();

        public MarketExplorerWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = ScaledDefaultClientSize;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false };
            grid.SetGridDefaults();
            foreach (string[] column in new[] { new[] { "Name", "NAME" }, new[] { "Description", "DESCRIPTION" }, new[] { "Symbols", "SYMBOLS" } })
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column[0], Name = column[1] });
            grid.CellFormatting += (sender, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    e.Value = _rows[e.RowIndex].GetAsString(grid.Columns[e.ColumnIndex].Name, "");
            };
            grid.DataSource = _rows;
            Controls.Add(grid);
            SetOwnName("Market Explorer");
            connectionMaster?.SendManager?.SendMessage(TalkWithServer.CreateMessage("command", "market_explorer", "subcommand", "list_windows"), (body, clientId) =>
            {
                XmlNode root = XmlHelper.Get(body)?.DocumentElement;
                if (null == root)
                    return;
                int count = root.Property("COUNT", 0);
                this.BeginInvokeIfRequired(() =>
                {
                    // The reply numbers its windows from 1 to COUNT.
                    for (int index = 1; index <= count; index++)
                    {
                        RowData row = new RowData();
                        foreach (string key in new[] { "NAME", "DESCRIPTION", "SYMBOLS" })
                            row.Data[key] = root.Property(key + index, "");
                        _rows.Add(row);
                    }
                });
            });
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new MarketExplorerWindowV2(connectionMaster));
        }
    }
}
