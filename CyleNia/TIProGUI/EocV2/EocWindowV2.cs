using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.EocV2
{
    /// <summary>
    /// The v2 end-of-candle window: the alerts of one kind's category, newest on top (symbol,
    /// price, time). The RBI and GBI alerts are a paid service; without it the server sends none.
    /// </summary>
    public class EocWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "END_OF_CANDLE_V2";
        private readonly IConnectionMaster _connectionMaster;
        private readonly EocKind _kind;
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();

        public EocWindowV2(IConnectionMaster connectionMaster, EocKind kind)
        {
            _connectionMaster = connectionMaster;
            _kind = kind ?? EocKind.All[0];
            ClientSize = ScaledDefaultClientSize;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false };
            grid.SetGridDefaults();
            foreach (string[] column in new[] { new[] { "Symbol", "symbol" }, new[] { "Price", "price" }, new[] { "Time", "time" } })
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = column[0], Name = column[1] });
            grid.CellFormatting += (sender, e) =>
            {
                if (e.RowIndex < 0 || e.RowIndex >= _rows.Count)
                    return;
                RowData row = _rows[e.RowIndex];
                // An end-of-candle alert carries its time as the D_Time column (New York time),
                // which the classic window shows too; it has no TIME field.
                e.Value = grid.Columns[e.ColumnIndex].Name == "time"
                    ? row.GetAsString("D_Time", "")
                    : grid.Columns[e.ColumnIndex].Name == "symbol" ? row.GetSymbol("") : row.GetAsString("price", "");
            };
            grid.DataSource = _rows;
            Controls.Add(grid);
            SetOwnName("End of Candle " + _kind.Name);
            _connectionMaster?.TraditionalAlertsManager?.Subscribe(_kind.Category, OnAlert);
        }

        private void OnAlert(string category, string message)
        {
            RowData row = TraditionalAlertsManager.ParseOneRow(message);
            this.BeginInvokeIfRequired(() => _rows.Insert(0, row));
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void SaveSettings(XmlNode description)
        {
            description.SetProperty("KIND", _kind.Code);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _connectionMaster?.TraditionalAlertsManager?.Unsubscribe(_kind.Category, OnAlert);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Sets the kind of the end-of-candle windows of a layout; false when it has none.
        /// </summary>
        public static bool ApplyKind(XmlNode layout, EocKind kind)
        {
            XmlNode root = layout is XmlDocument ? ((XmlDocument)layout).DocumentElement : layout;
            bool found = false;
            foreach (XmlElement window in root.ChildNodes.OfType<XmlElement>().Where(node => node.Property("FORM_TYPE", "") == FORM_TYPE))
            {
                window.SetProperty("KIND", kind.Code);
                found = true;
            }
            return found;
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
                new EocWindowV2(connectionMaster, EocKind.FromCode(description.Property("KIND", ""))));
        }
    }
}
