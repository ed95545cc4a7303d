using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The "Send {symbol} To" submenu of a window's context menu: one item a link channel (the
    /// dock window channel only for a docked window), each sending the chosen row's symbol, or
    /// the symbols of all the selected rows, to the windows of that channel.
    /// </summary>
    public class makeSendToContextMenu
    {
        private readonly Form _owner;
        private readonly ToolStripMenuItem _menuItem;
        private readonly ISendManager _sendManager;
        private readonly string _source;
        private RowData _rowData;
        private string _symbol = "";
        private string _exchange = "";
        private List<RowData> _rowDataList = new List<RowData>();

        /// <param name="owner">The window of the menu.</param>
        /// <param name="sender">The window that sends (it does not follow its own symbols).</param>
        /// <param name="menuItem">The submenu to fill.</param>
        /// <param name="rowData">The row the menu acts on.</param>
        /// <param name="sendManager">Records the use of the menu.</param>
        /// <param name="source">The kind of window, for the use case ("CUSTOM_EOC").</param>
        /// <param name="connectionMaster">The window's connection.</param>
        /// <param name="multipleRows">The window lets several rows be selected at once.</param>
        public makeSendToContextMenu(Form owner, Form sender, ToolStripMenuItem menuItem, RowData rowData, ISendManager sendManager, string source, IConnectionMaster connectionMaster, bool multipleRows = false)
        {
            _owner = sender ?? owner;
            _menuItem = menuItem;
            _sendManager = sendManager;
            _source = source ?? "";
            setRowData(rowData, "", rowData == null ? "" : rowData.GetSymbol(""), "", connectionMaster);
            bool docked = !string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(owner));
            foreach (KeyValuePair<string, System.Drawing.Color> channel in SymbolLinkChannels.Channels)
            {
                if (channel.Key == SymbolLinkChannels.DockWindowChannel && !docked)
                {
                    continue;
                }
                string name = channel.Key;
                ToolStripMenuItem item = new ToolStripMenuItem(name) { BackColor = channel.Value };
                item.Click += (s, e) => Send(name);
                _menuItem.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// The menu acts on one row.
        /// </summary>
        /// <param name="rowData">The row.</param>
        /// <param name="sourceWindow">The name of the sending window, "" for the window's own.</param>
        /// <param name="symbol">The row's symbol.</param>
        /// <param name="exchange">Its exchange, "" when unknown.</param>
        /// <param name="connectionMaster">The window's connection.</param>
        public void setRowData(RowData rowData, string sourceWindow, string symbol, string exchange, IConnectionMaster connectionMaster)
        {
            _rowData = rowData;
            _symbol = symbol ?? "";
            _exchange = exchange ?? "";
            _rowDataList = new List<RowData>();
            _menuItem.Text = string.IsNullOrEmpty(_symbol) ? "Send To" : "Send " + _symbol + " To";
        }

        /// <summary>
        /// The menu acts on all the selected rows.
        /// </summary>
        public void setRowDataList(List<RowData> rowDataList)
        {
            _rowDataList = rowDataList == null ? new List<RowData>() : rowDataList.ToList();
            _menuItem.Text = "Send To";
        }

        private void Send(string channel)
        {
            GuiEnvironment.RecordUseCase(_source + ".RightClick.SendTo." + channel, _sendManager);
            string dockWindowId = GuiEnvironment.GetDockWindowID(_owner);
            if (_rowDataList.Count > 0)
            {
                foreach (RowData row in _rowDataList)
                {
                    string symbol = row == null ? "" : row.GetSymbol("");
                    if (symbol != "")
                    {
                        GuiEnvironment.sendSymbolToExternalConnector(symbol, "", "", _owner, row, false, _owner == null ? "" : _owner.Text, false, channel, dockWindowId);
                    }
                }
                return;
            }
            if (_symbol != "")
            {
                GuiEnvironment.sendSymbolToExternalConnector(_symbol, _exchange, "", _owner, _rowData, false, _owner == null ? "" : _owner.Text, false, channel, dockWindowId);
            }
        }
    }
}
