namespace DataServer
{
    /// <summary>"ping": answers at once, so the client can time the round trip.</summary>
    public class PingHandler : ICommandHandler
    {
        public PingHandler(ServerData data)
        {
        }

        public string Command
        {
            get { return "ping"; }
        }

        public void Handle(Request request)
        {
            System.Xml.XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "ping");
            request.Reply(document);
        }
    }
}
