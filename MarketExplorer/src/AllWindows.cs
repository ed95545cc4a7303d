/*
 * Fetches the server's list of saved market explorer windows, shows one row per window, and lets
 * the user load, delete, share or stop sharing the selected rows. Each action sends a
 * market_explorer message with its own subcommand and a callback. Callbacks may run off the UI
 * thread, so every list view change goes through BeginInvokeIfRequired. Two dictionaries link
 * server ids to PersistentWindow objects and those objects to their rows, and the replies find
 * rows through them. When a callback gets a null body it sends the same request again, rebuilding
 * it from the clientId that went out with the message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace MarketExplorer
{
    public partial class AllWindows : Form
    {

        public AllWindows()
        {
            InitializeComponent();
            // Every request this form makes goes through the SendManager of this connection
            // master.
            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            // Asked once the dialog has its handle, so the answer can always be passed to its thread.
            Load += (sender, e) => SendWindowListRequest();
        }

        IConnectionMaster _connectionMaster;

        /// <summary>
        /// Held only for the list request. It is cancelled and replaced each time the list is
        /// requested again, so this form keeps at most one list request open.
        /// </summary>
        TalkWithServer.CancelToken _listRequestCancelToken;

        /// <summary>
        /// The reply arrives in GetWindowListResponse. No clientId is passed because a retry needs
        /// nothing beyond the fixed header.
        /// </summary>
        private void SendWindowListRequest()
        {
            if (_listRequestCancelToken != null)
            {
                _listRequestCancelToken.Cancel();
                _listRequestCancelToken = null;
            }
            Dictionary<string, byte[]> header = TalkWithServer.CreateMessage(
                "command", "market_explorer",
                "subcommand", "list_windows");
            _listRequestCancelToken = new TalkWithServer.CancelToken();
            _connectionMaster.SendManager.SendMessage(
                header,
                GetWindowListResponse,
                false,
                null,
                _listRequestCancelToken);
        }

        /// <summary>
        /// A null body sends the list request again. Otherwise COUNT says how many numbered
        /// property groups the reply holds, starting at 1. COUNT=2, for example, gives NAME1, ID1 …
        /// and then NAME2, ID2 …. The rows are built on the UI thread because they touch listView1.
        /// </summary>
        private void GetWindowListResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                SendWindowListRequest();
                return;
            }
            XmlNode reply = XmlHelper.Node(XmlHelper.Get(body));
            string replyString = reply.OuterXml;
            string type = XmlHelper.Property(reply, "type", "");
            int count = XmlHelper.Property(reply, "COUNT", 0);
            MiscHelper.BeginInvokeIfRequired(this, () => 
            {
                for (int i = 1; i <= count; i++) 
                {
                    string name = XmlHelper.Property(reply, "NAME" + i, "");
                    string Id = XmlHelper.Property(reply, "ID" + i, "");
                    string description = XmlHelper.Property(reply, "DESCRIPTION" + i, "");
                    // Only a value of exactly 1 counts as shared, so 0, 2 or a missing key all
                    // give false.
                    bool shared = XmlHelper.Property(reply, "SHARED" + i, 0) == 1;
                    int symbols = XmlHelper.Property(reply, "SYMBOLS" + i, 0);
                    int rowCount = XmlHelper.Property(reply, "ROW_COUNT" + i, 0);
                    // STARTED is read as a time_t. A value of 0, or a missing key, leaves Started
                    // null, and that null Nullable<DateTime> shows as an empty string in the
                    // Started column.
                    int started = XmlHelper.Property(reply, "STARTED" + i, 0);
                    DateTime? startd = null;
                    if (started > 0)
                    {
                        startd = ServerFormats.FromTimeT(started);
                    }

                    PersistentWindow window = new PersistentWindow();
                    window.Id = Id;
                    window.Description = description;
                    window.Shared = shared;
                    window.Started = startd;
                    window.Symbols = symbols;
                    window.RowCount = rowCount;

                    // The sub-items are added in the same order as the designer's columns: Name,
                    // Shared?, Started, Symbols, Rows In Grid, ID. GetShareStatusResponse relies
                    // on this when it writes SubItems[1] as the Shared? column.
                    ListViewItem newItem = new ListViewItem();
                    newItem.Tag = window;
                    newItem.Text = name;
                    newItem.SubItems.Add(window.Shared.ToString());
                    newItem.SubItems.Add(window.Started.ToString());
                    newItem.SubItems.Add(window.Symbols.ToString());
                    newItem.SubItems.Add(window.RowCount.ToString());
                    newItem.SubItems.Add(window.Id);
                    listView1.Items.Add(newItem);
                    // Both maps are written with the indexer, not Add, so a repeated ID replaces
                    // the earlier map entry instead of throwing.
                    _listViewItems[window] = newItem;
                    _persistentWindows[Id] = window;
                }

            });
        }

        

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps each window object to its row, so a reply that names a window can update or remove
        /// that row.
        /// </summary>
        private Dictionary<PersistentWindow, ListViewItem> _listViewItems = new Dictionary<PersistentWindow, ListViewItem>();
        /// <summary>
        /// Keyed by the server's window id, because replies identify windows only by id.
        /// </summary>
        private Dictionary<string, PersistentWindow> _persistentWindows = new Dictionary<string, PersistentWindow>();

        /// <summary>
        /// With several rows selected, all four buttons are enabled, because the rows may differ in
        /// share state. With one row selected, Share and Stop Sharing follow that window's Shared
        /// flag. With none selected, all four are disabled.
        /// </summary>
        private void listViewWithColumnArrow1_SelectedIndexChanged(object sender, EventArgs e)
        {

            if(listView1.SelectedItems.Count >1)
            {
                buttonLoad.Enabled = true;
                buttonDelete.Enabled = true;
                buttonShare.Enabled = true;
                buttonStopSharing.Enabled = true;
            }
            else if (listView1.SelectedItems.Count == 1)
            {


                var item = listView1.SelectedItems[0];
                if (item != null && item.Tag is PersistentWindow)
                {
                    

                    var window = item.Tag as PersistentWindow;
                    buttonStopSharing.Enabled =window.Shared;
                    buttonShare.Enabled = !window.Shared;
                }
                buttonDelete.Enabled = true;
                buttonLoad.Enabled = true;
            }
            else
            {
                buttonShare.Enabled = false;
                buttonStopSharing.Enabled = false;
                buttonDelete.Enabled = false;
                buttonLoad.Enabled = false;
            }
            
        }
        /// <summary>
        /// Sent as the clientId of a share request, so that a null-body retry can resend the same
        /// window with the same target state.
        /// </summary>
        class ShareStatusRequest
        {
            public ShareStatusRequest(PersistentWindow window,bool share)
            {
                Window = window;
                Share = share;
            }
            public PersistentWindow Window { get; private set; }
            public bool Share { get; private set; }
        }
        /// <summary>
        /// Each selected window gets its own request, and the rows change only when each reply
        /// comes back.
        /// </summary>
        private void buttonShare_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                
                foreach (var item in listView1.SelectedItems)
                {
                    var listViewItem = item as ListViewItem;
                    if (listViewItem != null && listViewItem.Tag is PersistentWindow)
                    {

                        var window = listViewItem.Tag as PersistentWindow;
                        SendShareStatusRequest(window, true);
                    }
                }
            }
        }

        private void buttonStopSharing_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {

                foreach (var item in listView1.SelectedItems)
                {
                    var listViewItem = item as ListViewItem;
                    if (listViewItem != null && listViewItem.Tag is PersistentWindow)
                    {

                        var window = listViewItem.Tag as PersistentWindow;
                        SendShareStatusRequest(window, false);
                    }
                }
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
          if (listView1.SelectedItems.Count > 0)
            {

                foreach (var item in listView1.SelectedItems)
                {
                    var listViewItem = item as ListViewItem;
                    if (listViewItem != null && listViewItem.Tag is PersistentWindow)
                    {

                        var window = listViewItem.Tag as PersistentWindow;
                        SendDeleteWindowRequest(window);
                    }
                }
            }

        }
        /// <summary>
        /// The window is passed as clientId so GetDeleteWindowResponse can resend the request if
        /// the body comes back null.
        /// </summary>
        private void SendDeleteWindowRequest(PersistentWindow window)
        {
            Dictionary<string, byte[]> header = TalkWithServer.CreateMessage(
                "command", "market_explorer",
                "subcommand", "delete_window",
                "id",window.Id);
            _connectionMaster.SendManager.SendMessage(
                header,
                GetDeleteWindowResponse,
                false,
                window);
        }

       

        /// <summary>
        /// The row is removed only when the reply type is "deleted" and its id is known. The window
        /// is looked up by id here, but the row is removed and both maps are updated later, on the
        /// UI thread.
        /// </summary>
        private void GetDeleteWindowResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                if (clientId is PersistentWindow)
                {
                    SendDeleteWindowRequest(clientId as PersistentWindow);
                }
                return;
            }
            XmlNode reply = XmlHelper.Node(XmlHelper.Get(body));
            string replyString = reply.OuterXml;
            string type = XmlHelper.Property(reply, "type", "");
            string id = XmlHelper.Property(reply, "id", "");
            if (type =="deleted" && _persistentWindows.ContainsKey(id))
            {

                var window = _persistentWindows[id];
                if (_listViewItems.ContainsKey(window))
                {
                    MiscHelper.BeginInvokeIfRequired(this, () =>
                    {
                        var item = _listViewItems[window];
                        var index = listView1.Items.IndexOf(item);
                        // IndexOf returns -1 when the row is no longer in the list. In that case
                        // only the map entries are dropped.
                        if (index != -1)
                        {
                            listView1.Items.RemoveAt(index);
                        }
                        _listViewItems.Remove(window);
                        _persistentWindows.Remove(id);
                    });
                }


            }
        }

      


        private void SendShareStatusRequest(PersistentWindow window, bool share)
        {
            ShareStatusRequest request = new ShareStatusRequest(window, share);
            SendShareStatusRequest(request);
        }
        /// <summary>
        /// The target state goes to the server as "1" or "0".
        /// </summary>
        private void SendShareStatusRequest(ShareStatusRequest request)
        {
            Dictionary<string, byte[]> header = TalkWithServer.CreateMessage(
                "command", "market_explorer",
                "subcommand", "set_share_status",
                "id", request.Window.Id,
                "status", request.Share ? "1":"0");
            _connectionMaster.SendManager.SendMessage(
                header,
                GetShareStatusResponse,
                false,
                request);
        }
        /// <summary>
        /// Whatever the request asked for, the window's Shared flag is set from the status in the
        /// reply. The flag is changed on the calling thread, and only the Shared? cell is updated
        /// on the UI thread. The buttons keep their state until the selection changes again.
        /// </summary>
        private void GetShareStatusResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                if (clientId is ShareStatusRequest)
                {
                    SendShareStatusRequest(clientId as ShareStatusRequest);
                }
                return;
            }
            XmlNode reply = XmlHelper.Node(XmlHelper.Get(body));
            string replyString = reply.OuterXml;
            string type = XmlHelper.Property(reply, "type", "");
            string id = XmlHelper.Property(reply, "id", "");
            // A reply without a status is treated as not shared.
            bool status = XmlHelper.Property(reply, "status", false);
            if (_persistentWindows.ContainsKey(id))
            {

                var window = _persistentWindows[id];
                window.Shared = status;
                MiscHelper.BeginInvokeIfRequired(this, () => 
                {
                    if (_listViewItems.ContainsKey(window))
                    {
                        _listViewItems[window].SubItems[1].Text = status.ToString();
                    }
                });

            }
        }

        /// <summary>
        /// Sends one layout request for each selected window. Every reply that succeeds opens its
        /// own window.
        /// </summary>
        private void buttonLoad_Click(object sender, EventArgs e)
        {
           
            if (listView1.SelectedItems.Count > 0)
            {

                foreach (var item in listView1.SelectedItems)
                {
                    var listViewItem = item as ListViewItem;
                    if (listViewItem != null && listViewItem.Tag is PersistentWindow)
                    {

                        var window = listViewItem.Tag as PersistentWindow;
                        SendLoadWindowRequest(window);
                    }
                }
            }
        }
        /// <summary>
        /// Asks for the stored layout of one window. The window is passed as clientId so the
        /// request can be sent again after a null body.
        /// </summary>
        private void SendLoadWindowRequest(PersistentWindow window)
        {
            Dictionary<string, byte[]> header = TalkWithServer.CreateMessage(
                "command", "market_explorer",
                "subcommand", "get_layout",
                "id", window.Id);
            _connectionMaster.SendManager.SendMessage(
                header,
                GetLoadWindowResponse,
                false,
                window);
        }
        /// <summary>
        /// Only replies of type "window_layout" open anything. A new MarketExplorer is created on
        /// the UI thread and given the id and layout from the reply through LoadFromLayout. A
        /// missing layout comes through as an empty string.
        /// </summary>
        private void GetLoadWindowResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                if (clientId is PersistentWindow)
                {
                    SendLoadWindowRequest(clientId as PersistentWindow);
                }
                return;
            }
            XmlNode reply = XmlHelper.Node(XmlHelper.Get(body));
            string replyString = reply.OuterXml;
            string type = XmlHelper.Property(reply, "type", "");
            string id = XmlHelper.Property(reply, "id", "");
            string layout = XmlHelper.Property(reply, "layout", "");
            if (type == "window_layout")
            {

                MiscHelper.BeginInvokeIfRequired(this, () =>
                {
                    MarketExplorer window = new MarketExplorer();
                    window.LoadFromLayout(id, layout);
                });
                
            }
        }
    }
}
