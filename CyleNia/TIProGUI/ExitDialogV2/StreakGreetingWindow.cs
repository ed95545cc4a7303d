using System.Windows.Forms;

namespace CyleNia.TIProGUI.ExitDialogV2
{
    /// <summary>
    /// Greets a user on a streak of days (from the second day on), once a program start.
    /// </summary>
    public static class StreakGreetingWindow
    {
        private static bool _shown;

        public static void ShowOnce(Form owner)
        {
            if (_shown)
            {
                return;
            }
            _shown = true;
            int days = DayStreak.Days;
            if (days < 2 || owner == null || owner.IsDisposed)
            {
                return;
            }
            Messaging.MessageCenter.Post(null, "Welcome back", days + " days in a row. Good to see you again!", null, null);
        }
    }
}
