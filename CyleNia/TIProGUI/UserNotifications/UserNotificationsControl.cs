using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.UserNotifications
{
    /// <summary>
    /// The notifications button of the main window's strip: how many of the user's notifications
    /// are unread (in red when some need an acknowledgement); a click opens the notifications.
    /// </summary>
    public class UserNotificationsControl : Label
    {
        private readonly Form _owner;
        private IConnectionMaster _connectionMaster;

        public UserNotificationsControl(Form owner, IConnectionMaster connectionMaster)
        {
            _owner = owner;
            _connectionMaster = connectionMaster;
            AutoSize = false;
            Size = new Size(110, 24);
            TextAlign = ContentAlignment.MiddleCenter;
            Cursor = Cursors.Hand;
            Text = "Notifications";
            Click += (sender, e) =>
            {
                using (UserNotificationsForm form = new UserNotificationsForm(_owner, _connectionMaster))
                    form.ShowDialog(_owner);
            };
        }

        /// <summary>
        /// The user the counts are for.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Shows the counts the server reported.
        /// </summary>
        public void DisplayNotificationCount(int readCount, int unreadCount, int requiresAcknowledgementCount)
        {
            MethodInvoker show = () =>
            {
                Text = unreadCount > 0 ? "Notifications (" + unreadCount + ")" : "Notifications";
                ForeColor = requiresAcknowledgementCount > 0 ? Color.Red : SystemColors.ControlText;
            };
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(show);
            else
                show();
        }

        /// <summary>
        /// The connection changed (a new login).
        /// </summary>
        public void UpdateConnectionMaster(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }
    }
}
