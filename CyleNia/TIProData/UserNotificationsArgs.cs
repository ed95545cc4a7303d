namespace CyleNia.TIProData
{
    /// <summary>
    /// The counts of the user's notifications, sent by the server with the login's answer.
    /// </summary>
    public struct UserNotificationsArgs
    {
        /// <summary>The user the counts belong to.</summary>
        public string userName;

        /// <summary>Notifications already read.</summary>
        public int readCount;

        /// <summary>Notifications not read yet.</summary>
        public int unreadCount;

        /// <summary>Notifications that the user must acknowledge.</summary>
        public int requiresAcknowledgementCount;
    }
}
