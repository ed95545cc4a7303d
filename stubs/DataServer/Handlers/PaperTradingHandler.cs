namespace DataServer
{
    /// <summary>
    /// "paper_trading_command": the New simulated trading service of 009's PaperManager. It takes
    /// the same subcommands as "paper_command" (PaperHandler) and keeps its own books.
    /// </summary>
    public class PaperTradingHandler : PaperHandler
    {
        public PaperTradingHandler(ServerData data)
            : base(data, "paper_trading_command")
        {
        }
    }
}
