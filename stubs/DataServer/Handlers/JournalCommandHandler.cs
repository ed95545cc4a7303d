namespace DataServer
{
    /// <summary>
    /// "journal_command": the Robot's trading journal and its calendar days, answered as
    /// JournalHandler describes.
    /// </summary>
    public class JournalCommandHandler : JournalHandler
    {
        public JournalCommandHandler(ServerData data)
            : base("journal_command", data)
        {
        }
    }
}
