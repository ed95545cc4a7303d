namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// Where a user without a paid service learns about it.
    /// </summary>
    public static class HollyAccessRules
    {
        /// <summary>
        /// The marketing page of the service for the user, as the classic windows build it; null
        /// when the program has no marketing link.
        /// </summary>
        public static string LinkFor(HollyAccess access, string marketingLink, string userMarketingData)
        {
            if (string.IsNullOrEmpty(marketingLink))
                return null;
            return marketingLink + (userMarketingData ?? "") + "product=" + (access == HollyAccess.PremiumRbi ? "rbi" : "ai");
        }
    }
}
