namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// How long to wait before retrying one link that will not connect.
    /// </summary>
    public static class FeedBackoff
    {
        /// <param name="failedRecoveries">the number of failed recoveries so far; the wait grows with it up to <see cref="Steps"/> times.</param>
        /// <param name="intervalSeconds">the feed's request interval; falls back when it is unknown so a link still has some schedule.</param>
        public static double OverdueAfter(int failedRecoveries, double intervalSeconds)
        {
            // Written as a negated comparison so NaN falls back too, along with values below one
            // second.
            if (!(intervalSeconds >= 1.0)) intervalSeconds = FallbackIntervalSeconds;
            // The multiplier runs 1 to Steps: a negative count gives 1, and 9 or more failures
            // give 10. With a 60 s interval that is 180 s rising to 1800 s.
            int attempts = failedRecoveries >= Steps - 1 ? Steps : failedRecoveries < 0 ? 1 : failedRecoveries + 1;
            return intervalSeconds * BaseIntervals * attempts;
        }

        public const int Steps = 10;
        public const int BaseIntervals = 3;
        public const double FallbackIntervalSeconds = 60.0;
    }
}
