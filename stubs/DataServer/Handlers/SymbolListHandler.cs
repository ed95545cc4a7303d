using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "symbol_list": the signed-in user's symbol lists, kept in SymbolLists/USER.xml of the data
    /// folder as LIST elements (ID, NAME, the symbols as the text, separated by spaces).
    /// set_name (list_id, name), set_symbols (list_id, symbols: a list separated by spaces) and
    /// add_symbol (list_id, symbol) change a list, making it when there is none with that id, and
    /// answer it; delete (list_id) removes the list and answers the lists left; get_lists answers
    /// every list. Answers are API type="symbol_list" with a LIST for
    /// each list. Without a signed-in user the answer is an error.
    /// </summary>
    public class SymbolListHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public SymbolListHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "symbol_list"; }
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
            answer.DocumentElement.SetAttribute("type", "symbol_list");
            lock (_lock)
            {
                string path = _data.FilePath("SymbolLists", user + ".xml");
                XmlDocument store = MoneyMachineProfileHandler.Load(path, "LISTS");
                string subcommand = request.Get("subcommand");
                if (subcommand == "get_lists")
                {
                    foreach (XmlElement stored in store.DocumentElement.SelectNodes("LIST"))
                        answer.DocumentElement.AppendChild(answer.ImportNode(stored, true));
                    request.Reply(answer);
                    return;
                }
                if (subcommand == "delete")
                {
                    string deleted = request.Get("list_id");
                    foreach (XmlElement stored in store.DocumentElement.SelectNodes("LIST").Cast<XmlElement>().ToList())
                    {
                        if (stored.GetAttribute("ID") == deleted)
                            store.DocumentElement.RemoveChild(stored);
                        else
                            answer.DocumentElement.AppendChild(answer.ImportNode(stored, true));
                    }
                    MoneyMachineProfileHandler.Save(store, path);
                    request.Reply(answer);
                    return;
                }
                if (subcommand != "set_name" && subcommand != "set_symbols" && subcommand != "add_symbol")
                {
                    request.ReplyError("unknown subcommand: " + subcommand);
                    return;
                }
                string id = request.Get("list_id");
                XmlElement list = store.DocumentElement.SelectNodes("LIST").Cast<XmlElement>().FirstOrDefault(l => l.GetAttribute("ID") == id);
                if (list == null)
                {
                    list = store.CreateElement("LIST");
                    list.SetAttribute("ID", id);
                    list.SetAttribute("NAME", "");
                    store.DocumentElement.AppendChild(list);
                }
                List<string> symbols = Split(list.InnerText);
                switch (subcommand)
                {
                    case "set_name":
                        list.SetAttribute("NAME", request.Get("name"));
                        break;
                    case "set_symbols":
                        symbols = Split(request.Get("symbols"));
                        break;
                    case "add_symbol":
                        symbols.AddRange(Split(request.Get("symbol")));
                        break;
                }
                list.InnerText = string.Join(" ", symbols.Select(s => s.ToUpperInvariant()).Distinct());
                MoneyMachineProfileHandler.Save(store, path);
                answer.DocumentElement.AppendChild(answer.ImportNode(list, true));
            }
            request.Reply(answer);
        }

        private static List<string> Split(string text)
        {
            return (text ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
