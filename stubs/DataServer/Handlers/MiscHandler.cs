namespace DataServer
{
    /// <summary>
    /// "misc_command": get_default_layout answers the share code of the default layout
    /// (DataServer.xml's DEFAULT_LAYOUT_CODE, empty for none) as API@share_code.
    /// </summary>
    public class MiscHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public MiscHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "misc_command"; }
        }

        public void Handle(Request request)
        {
            if (request.Get("subcommand") != "get_default_layout")
            {
                request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                return;
            }
            System.Xml.XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("share_code", _data.DefaultLayoutCode ?? "");
            request.Reply(document);
        }
    }
}
