using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.Messaging.Holly
{
    /// <summary>
    /// The Holly AI messages of the message center: a user whose plan has Holly is told once
    /// where the AI signals are.
    /// </summary>
    public static class HollyMessageSource
    {
        private static bool _registered;

        public static IConnectionMaster ConnectionMaster { get; private set; }

        public static void Register(IConnectionMaster connectionMaster, Form main)
        {
            ConnectionMaster = connectionMaster;
            if (_registered)
            {
                return;
            }
            _registered = true;
            MessageCenter.AddSource(plan =>
            {
                if (plan.ShowsHolly)
                {
                    MessageCenter.Post("holly.welcome", "Holly AI",
                        "Your Holly AI signals are ready: open them from New > AI Signals.", null, null);
                }
            });
        }
    }
}
