using CyleNia.XML;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// Which first-run steps this installation offers, from the server's FIRST_RUN settings
    /// (ASSISTANT and HOLLY, each YES unless set to NO).
    /// </summary>
    public sealed class FirstRunPlan
    {
        private FirstRunPlan(bool assistant, bool holly)
        {
            Assistant = assistant;
            Holly = holly;
        }

        public bool Assistant { get; }

        public bool Holly { get; }

        public static FirstRunPlan Current
        {
            get
            {
                var node = XmlHelper.Node(GuiEnvironment.GlobalSettings, "FIRST_RUN");
                return new FirstRunPlan(
                    XmlHelper.Property(node, "ASSISTANT", "YES") != "NO",
                    XmlHelper.Property(node, "HOLLY", "YES") != "NO");
            }
        }

        public static bool HasAssistant(FirstRunPlan plan)
        {
            return plan != null && plan.Assistant;
        }

        public static bool ShowsHolly(FirstRunPlan plan)
        {
            return plan != null && plan.Holly;
        }
    }
}
