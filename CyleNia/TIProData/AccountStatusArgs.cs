using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// What the server said about the account in answer to the login.
    /// </summary>
    public struct AccountStatusArgs
    {
        /// <summary>The login's result.</summary>
        public AccountStatus accountStatus;

        /// <summary>When the account next needs paying (its expiry), in server time; null when none is due.</summary>
        public DateTime? nextPayment;

        /// <summary>OddsMaker runs available to the account: 0 none; GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS for a subscription.</summary>
        public int oddsmakerAvailable;

        /// <summary>When a test drive starts, for FutureTestDrive; null otherwise.</summary>
        public DateTime? testDriveStartDate;

        /// <summary>The server's id of the user; 0 when not signed in.</summary>
        public int userId;
    }
}
