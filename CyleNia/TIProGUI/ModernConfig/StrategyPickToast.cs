using System.Windows.Forms;
using CyleNia.TIProGUI.Messaging;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>Tells the user that a new strategy pick arrived, with a button that opens it.</summary>
    public static class StrategyPickToast
    {
        public static void Show(StrategyPick pick, int more, Form owner)
        {
            if (pick == null)
            {
                return;
            }
            string text = (string.IsNullOrEmpty(pick.Title) ? "A new strategy" : pick.Title)
                + (string.IsNullOrEmpty(pick.Publisher) ? "" : " from " + pick.Publisher)
                + (more > 0 ? " (and " + more + " more)" : "");
            MessageCenter.Post("pick." + pick.Id, "New strategy pick", text, "Open", () => StrategyPicks.Open(pick));
        }
    }
}
