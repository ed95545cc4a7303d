namespace CyleNia.TIProGUI.Messaging
{
    /// <summary>Which on-screen messages this user gets.</summary>
    public sealed class MessagePlan
    {
        public MessagePlan(bool showsPromotions, bool showsHolly)
        {
            ShowsPromotions = showsPromotions;
            ShowsHolly = showsHolly;
        }

        /// <summary>The server's in-app promotions (offers of the paid services).</summary>
        public bool ShowsPromotions { get; }

        /// <summary>The Holly AI messages.</summary>
        public bool ShowsHolly { get; }

        public static readonly MessagePlan Nothing = new MessagePlan(false, false);
    }
}
