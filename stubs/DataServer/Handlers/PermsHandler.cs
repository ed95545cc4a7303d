using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "perms_command":
    /// get_tipro_settings answers the settings document GlobalSettings.xml of the data folder, as
    /// the text of the API element's content attribute;
    /// perms_is_authorized (request "service all", or "service" and names) answers count,
    /// service{i} and authorized{i} (1 only for what ServerData.Grant granted the signed-in user),
    /// and an empty white_label.
    /// </summary>
    public class PermsHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public PermsHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "perms_command"; }
        }

        public void Handle(Request request)
        {
            switch (request.Get("subcommand"))
            {
                case "get_tipro_settings":
                    XmlDocument settings = Request.NewApi();
                    settings.DocumentElement.SetAttribute("content", File.ReadAllText(_data.FilePath("GlobalSettings.xml")));
                    request.Reply(settings);
                    break;
                case "perms_is_authorized":
                    request.Reply(Authorizations(request));
                    break;
                default:
                    request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                    break;
            }
        }

        private XmlDocument Authorizations(Request request)
        {
            List<string> words = request.Get("request").Split(' ').Where(w => w != "").ToList();
            IList<string> services = words.Count == 2 && words[0] == "service" && words[1] == "all"
                ? _data.Services
                : words.Skip(1).ToList();
            XmlDocument document = Request.NewApi();
            XmlElement api = document.DocumentElement;
            api.SetAttribute("count", services.Count.ToString());
            for (int i = 0; i < services.Count; i++)
            {
                api.SetAttribute("service" + i, services[i]);
                api.SetAttribute("authorized" + i, _data.IsGranted(request.Session.UserName, services[i]) ? "1" : "0");
            }
            api.SetAttribute("white_label", "");
            return document;
        }
    }
}
