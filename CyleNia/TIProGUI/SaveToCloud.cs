using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Shares a layout through the server: the whole layout, or one window, is stored under a
    /// name ("command cloud_export" with name and layout; the answer is an API element whose
    /// CODE attribute is the code of the stored item) and the user gets its link, which
    /// LoadFromCloud opens again ("cloud_import").
    /// </summary>
    public static class SaveToCloud
    {
        public const string FORM_TYPE = "SAVE_TO_CLOUD";

        /// <summary>
        /// The address of a stored item; the code follows it.
        /// </summary>
        public const string CLOUD_LINK_PREFIX = "https://www.stockscanner.example/Cloud.html?code=";

        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        /// <summary>
        /// Stores the layout of everything open (window null) or of one window.
        /// </summary>
        /// <param name="sendManager">The connection to the server.</param>
        /// <param name="window">The window to share; null for the whole layout.</param>
        /// <param name="askForName">Ask the user for the name to store it under; otherwise the window's title is used.</param>
        public static void DoIt(ISendManager sendManager, Form window = null, bool askForName = true)
        {
            if (sendManager == null)
            {
                return;
            }
            XmlDocument layout = window is ISaveLayout
                ? LayoutManager.SaveOne((ISaveLayout)window)
                : LayoutManager.Instance().SaveAll();
            string name = window == null ? "Layout" : window.Text;
            if (askForName)
            {
                name = Microsoft.VisualBasic.Interaction.InputBox("Name to share this under:", "Save to Cloud", name);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
            }
            Form owner = window ?? GuiEnvironment.MAIN_FORM_OBJECT;
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_export", "name", name, "layout", layout.OuterXml),
                (body, clientId) => ShowResult(owner, XmlHelper.Get(body)));
        }

        /// <summary>
        /// The link of a stored item from the server's answer; null when the answer holds none.
        /// </summary>
        public static string LinkFrom(XmlDocument answer)
        {
            string code = answer == null || answer.DocumentElement == null ? "" : answer.DocumentElement.GetAttribute("CODE");
            return string.IsNullOrEmpty(code) ? null : CLOUD_LINK_PREFIX + code;
        }

        private static void ShowResult(Form owner, XmlDocument answer)
        {
            string link = LinkFrom(answer);
            MethodInvoker show = () =>
            {
                if (link == null)
                {
                    MessageBox.Show(owner, "The layout could not be saved to the cloud.", "Save to Cloud", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                Clipboard.SetText(link);
                MessageBox.Show(owner, "Saved. Its link is on the clipboard:\n" + link, "Save to Cloud", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            if (owner != null && !owner.IsDisposed && owner.IsHandleCreated)
            {
                owner.BeginInvokeIfRequired(show);
            }
        }
    }
}
