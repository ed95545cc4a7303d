namespace EvvoTia
{
    /// <summary>
    /// One position of one account.
    /// </summary>
    public sealed class AuditedHolding
    {
        public string Account;
        public string Symbol;
        /// <summary>
        /// Stays 0 both for a real zero position and when NotAnswered is set; read NotAnswered to
        /// tell them apart.
        /// </summary>
        public int Shares;

        /// <summary>
        /// True when nothing was read as an answer for this account.
        /// </summary>
        public bool NotAnswered;
    }
}
