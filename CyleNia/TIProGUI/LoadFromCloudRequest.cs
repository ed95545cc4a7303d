using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.LayoutConversion;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Opens a layout shared through the cloud without asking the user for its link (the
    /// default layout the server names, for instance): the item is asked for at once
    /// ("command cloud_import"), and when it comes its windows are opened on the owner's thread,
    /// closing the windows open now when the item says so (CLEAR_PREVIOUS) and as v2 windows when
    /// the option says so. When the item cannot be had, the error text is shown.
    /// </summary>
    public class LoadFromCloudRequest
    {
        private readonly Form _owner;
        private readonly string _errorText;
        private readonly LayoutV2Option _option;

        /// <param name="sendManager">The connection to the server.</param>
        /// <param name="code">The item's link or code.</param>
        /// <param name="owner">The window the layout is opened from (on its thread).</param>
        /// <param name="errorText">What the user is told when the item cannot be had.</param>
        /// <param name="option">Whether classic windows of the layout open as v2 windows.</param>
        public LoadFromCloudRequest(ISendManager sendManager, string code, Form owner, string errorText, LayoutV2Option option)
        {
            _owner = owner;
            _errorText = errorText ?? "";
            _option = option;
            if (sendManager == null)
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_import", "code", LoadFromCloud.ScrubCloudLink(code)),
                (body, clientId) => Received(body));
        }

        private void Received(byte[] body)
        {
            XmlDocument layout = body == null ? null : LoadFromCloud.LayoutFromAnswer(body);
            MethodInvoker open = () =>
            {
                if (layout == null)
                {
                    if (_errorText != "")
                    {
                        new OkForm("Load from Cloud", _errorText).ShowDialog(_owner);
                    }
                    return;
                }
                bool clearPrevious = XmlHelper.Property(layout.DocumentElement, "CLEAR_PREVIOUS", false);
                bool fillScreen = XmlHelper.Property(layout.DocumentElement, "FILL_SCREEN", false);
                LayoutManager.Instance().Restore(layout.DocumentElement, clearPrevious, fillScreen, GuiEnvironment.openInDockWindow, "", "", 0, _option != null && _option.ConvertClassicWindows);
            };
            if (_owner != null && !_owner.IsDisposed && _owner.IsHandleCreated)
            {
                _owner.BeginInvokeIfRequired(open);
            }
            else if (_owner == null)
            {
                open();
            }
        }
    }
}
