namespace DataServer
{
    /// <summary>
    /// Answers one family of requests: those whose "command" value is Command. The server finds
    /// every class of this assembly that implements it and has a constructor taking ServerData,
    /// so a new family is added by adding a class in its own file under Handlers/.
    /// </summary>
    public interface ICommandHandler
    {
        /// <summary>The "command" value this handler answers (e.g. "perms_command").</summary>
        string Command { get; }

        /// <summary>
        /// Answers the request with request.Reply (once, or again and again for a streaming
        /// answer until request.IsCancelled) or request.ReplyError. Runs on the connection's
        /// reading thread, so long work belongs on another thread.
        /// </summary>
        void Handle(Request request);
    }
}
