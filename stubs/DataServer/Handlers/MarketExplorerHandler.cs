using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "market_explorer": the signed-in user's persistent Market Explorer windows, kept in
    /// MarketExplorer/USER.xml of the data folder as WINDOW elements (ID, NAME, DESCRIPTION,
    /// SHARED 0/1, SYMBOLS, ROW_COUNT, STARTED as time_t, and the window's layout as the text).
    /// list_windows answers API type="window_list" COUNT and NAMEi, IDi, DESCRIPTIONi, SHAREDi,
    /// SYMBOLSi, ROW_COUNTi, STARTEDi (from 1); delete_window (id) removes the window and answers
    /// type="deleted" id; set_share_status (id, status 0/1) answers type="share_status" id status (true/false);
    /// get_layout (id) answers type="window_layout" id layout. list_strategies answers
    /// type="windows" cnt and NAMEi, IDi, CATEGORYi, LAYOUTi (from 1): the strategies that every
    /// user's window offers, from MarketExplorerStrategies.xml of the data folder (STRATEGY
    /// elements with ID, NAME, CATEGORY and the layout inside). An unknown id, or no signed-in
    /// user, gets an error reply.
    /// </summary>
    public class MarketExplorerHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public MarketExplorerHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "market_explorer"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            if (user == null)
            {
                request.ReplyError("not signed in");
                return;
            }
            XmlDocument answer = Request.NewApi();
            XmlElement api = answer.DocumentElement;
            string subcommand = request.Get("subcommand");
            lock (_lock)
            {
                string path = _data.FilePath("MarketExplorer", user + ".xml");
                XmlDocument store = MoneyMachineProfileHandler.Load(path, "WINDOWS");
                if (subcommand == "list_windows")
                {
                    api.SetAttribute("type", "window_list");
                    int i = 0;
                    foreach (XmlElement window in store.DocumentElement.SelectNodes("WINDOW"))
                    {
                        string n = (++i).ToString(CultureInfo.InvariantCulture);
                        foreach (string name in new[] { "NAME", "ID", "DESCRIPTION", "SHARED", "SYMBOLS", "ROW_COUNT", "STARTED" })
                            api.SetAttribute(name + n, window.GetAttribute(name));
                    }
                    api.SetAttribute("COUNT", i.ToString(CultureInfo.InvariantCulture));
                    request.Reply(answer);
                    return;
                }
                if (subcommand == "list_strategies")
                {
                    api.SetAttribute("type", "windows");
                    XmlDocument strategies = MoneyMachineProfileHandler.Load(_data.FilePath("MarketExplorerStrategies.xml"), "STRATEGIES");
                    int j = 0;
                    foreach (XmlElement strategy in strategies.DocumentElement.SelectNodes("STRATEGY"))
                    {
                        string n = (++j).ToString(CultureInfo.InvariantCulture);
                        foreach (string name in new[] { "NAME", "ID", "CATEGORY" })
                            api.SetAttribute(name + n, strategy.GetAttribute(name));
                        api.SetAttribute("LAYOUT" + n, strategy.InnerXml.Trim());
                    }
                    api.SetAttribute("cnt", j.ToString(CultureInfo.InvariantCulture));
                    request.Reply(answer);
                    return;
                }
                string id = request.Get("id");
                XmlElement found = store.DocumentElement.SelectNodes("WINDOW").Cast<XmlElement>().FirstOrDefault(w => w.GetAttribute("ID") == id);
                if (found == null)
                {
                    request.ReplyError("no window " + id);
                    return;
                }
                api.SetAttribute("id", id);
                switch (subcommand)
                {
                    case "delete_window":
                        store.DocumentElement.RemoveChild(found);
                        MoneyMachineProfileHandler.Save(store, path);
                        api.SetAttribute("type", "deleted");
                        break;
                    case "set_share_status":
                        found.SetAttribute("SHARED", request.Get("status") == "1" ? "1" : "0");
                        MoneyMachineProfileHandler.Save(store, path);
                        api.SetAttribute("type", "share_status");
                        // The dialog reads the status as a flag (true or false).
                        api.SetAttribute("status", found.GetAttribute("SHARED") == "1" ? "true" : "false");
                        break;
                    case "get_layout":
                        api.SetAttribute("type", "window_layout");
                        api.SetAttribute("layout", found.InnerText);
                        break;
                    default:
                        request.ReplyError("unknown subcommand: " + subcommand);
                        return;
                }
            }
            request.Reply(answer);
        }
    }
}
