using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Loads a layout or window that was shared to the server's cloud (SaveToCloud), given its
    /// link or code. The user pastes the link and presses OK; the item comes back from the server
    /// ("command cloud_import"; the answer's API/LAYOUT text is the stored layout). The dialog then
    /// closes with OK and ItemDefinition holding the layout (a document whose LAYOUT root has one
    /// WINDOW node a window). With CreateLayoutOnLoad, as by default, its windows are opened too.
    /// </summary>
    public class LoadFromCloud : Form
    {
        public const string FORM_TYPE = "LOAD_FROM_CLOUD";

        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly ISendManager _sendManager;
        private readonly bool _clearPrevious;
        private readonly bool _dockPanelMode;
        private readonly string _mainDockPanelName;
        private readonly TextBox _linkBox = new TextBox();
        private readonly Label _statusLabel = new Label();
        private readonly Button _okButton = new Button();
        private TalkWithServer.CancelToken _cancelToken;

        /// <param name="sendManager">The connection to the server.</param>
        /// <param name="clearPrevious">When the layout is opened, close the windows open now first.</param>
        /// <param name="dockPanelMode">When the layout is opened, put docked windows back into dock windows.</param>
        /// <param name="mainDockPanelName">The dock window that docked windows go to when their own is not named.</param>
        public LoadFromCloud(ISendManager sendManager, bool clearPrevious, bool dockPanelMode, string mainDockPanelName)
        {
            _sendManager = sendManager;
            _clearPrevious = clearPrevious;
            _dockPanelMode = dockPanelMode;
            _mainDockPanelName = mainDockPanelName ?? "";
            CreateLayoutOnLoad = true;
            BuildWindow();
        }

        /// <summary>
        /// Open the loaded windows. Callers that only want to read the item (strategies from an
        /// alert window, for instance) turn it off.
        /// </summary>
        public bool CreateLayoutOnLoad { get; set; }

        /// <summary>
        /// The loaded item: a document whose LAYOUT root holds its windows; null until an item
        /// has been loaded.
        /// </summary>
        public XmlNode ItemDefinition { get; private set; }

        /// <summary>
        /// The code the server knows an item by, from what a user pastes: a whole link
        /// ("https://...?code=AbC12"), "code=AbC12" or the code itself. Spaces and line breaks are
        /// dropped, and anything after the code's own field in a link.
        /// </summary>
        public static string ScrubCloudLink(string cloudLink)
        {
            if (cloudLink == null)
            {
                return "";
            }
            StringBuilder compact = new StringBuilder();
            foreach (char c in cloudLink)
            {
                if (!char.IsWhiteSpace(c))
                {
                    compact.Append(c);
                }
            }
            string code = compact.ToString();
            int at = code.LastIndexOf("code=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                code = code.Substring(at + "code=".Length);
            }
            int end = code.IndexOfAny(new[] { '&', '#' });
            if (end >= 0)
            {
                code = code.Substring(0, end);
            }
            return code;
        }

        /// <summary>
        /// The layout in a cloud_import answer; null when the server found no item.
        /// </summary>
        public static XmlDocument LayoutFromAnswer(byte[] body)
        {
            XmlNode layoutNode = XmlHelper.Node(XmlHelper.Node(XmlHelper.Get(body), 0), "LAYOUT");
            string text = XmlHelper.Text(layoutNode, "");
            if (text == "")
            {
                return null;
            }
            XmlDocument layout = XmlHelper.Get(Encoding.UTF8.GetBytes(text));
            return layout != null && layout.DocumentElement != null && layout.DocumentElement.Name == "LAYOUT" ? layout : null;
        }

        /// <summary>
        /// Asks the server for the item of a link; the answer arrives later (see the class).
        /// </summary>
        public void LoadLink(string cloudLink)
        {
            string code = ScrubCloudLink(cloudLink);
            if (code == "" || _sendManager == null)
            {
                ShowStatus("Paste the link of a shared layout or window.");
                return;
            }
            _okButton.Enabled = false;
            ShowStatus("Loading...");
            _cancelToken = new TalkWithServer.CancelToken();
            _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_import", "code", code),
                (body, clientId) => OnUiThread(() => ItemReceived(body)), false, null, _cancelToken);
        }

        private void ItemReceived(byte[] body)
        {
            _cancelToken = null;
            _okButton.Enabled = true;
            XmlDocument layout = body == null ? null : LayoutFromAnswer(body);
            if (layout == null)
            {
                ShowStatus(body == null ? "The server could not be reached." : "Unable to load this item.");
                return;
            }
            ItemDefinition = layout;
            if (CreateLayoutOnLoad)
            {
                bool clearPrevious = _clearPrevious || XmlHelper.Property(layout.DocumentElement, "CLEAR_PREVIOUS", false);
                bool fillScreen = XmlHelper.Property(layout.DocumentElement, "FILL_SCREEN", false);
                MethodInvoker restore = () => LayoutManager.Instance().Restore(layout.DocumentElement, clearPrevious, fillScreen, _dockPanelMode, _mainDockPanelName, "", 0);
                // While this dialog is modal the other windows are disabled, and Mono does not close
                // a disabled window: from the modal dialog the layout opens once it has closed.
                Form owner = Owner ?? GuiEnvironment.MAIN_FORM_OBJECT;
                if (Modal && owner != null && owner.IsHandleCreated)
                {
                    owner.BeginInvoke(restore);
                }
                else
                {
                    restore();
                }
            }
            DialogResult = DialogResult.OK;
            if (Modal)
            {
                Close();
            }
        }

        private void ShowStatus(string text)
        {
            _statusLabel.Text = text;
        }

        private void OnUiThread(MethodInvoker code)
        {
            if (IsDisposed)
            {
                return;
            }
            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(code);
            }
            else
            {
                code();
            }
        }

        private void BuildWindow()
        {
            Text = "Load from Cloud";
            WindowIconCache.SetIcon(this);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = GuiEnvironment.FontSettings ?? Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(12) };
            Label prompt = new Label { AutoSize = true, Text = "Link of the shared layout or window:" };
            _linkBox.Width = 420;
            _statusLabel.AutoSize = true;
            _statusLabel.ForeColor = Color.DarkRed;
            _okButton.Text = "OK";
            _okButton.Click += (sender, e) => LoadLink(_linkBox.Text);
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(_okButton);
            table.Controls.Add(prompt, 0, 0);
            table.Controls.Add(_linkBox, 0, 1);
            table.Controls.Add(_statusLabel, 0, 2);
            table.Controls.Add(buttons, 0, 3);
            Controls.Add(table);
            AcceptButton = _okButton;
            CancelButton = cancelButton;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_cancelToken != null && _sendManager != null)
            {
                _sendManager.CancelMessage(_cancelToken);
                _cancelToken = null;
            }
            base.OnFormClosed(e);
        }
    }
}
