using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "auth_token_command": the brokers' refresh tokens that the Robot keeps on the server for the
    /// signed-in user, in AuthTokens/USER.xml of the data folder (a TOKEN element a provider, its
    /// code in lower case). The request field holds words in pairs ("provider CODE" and, for
    /// add_token, "token VALUE"). add_token stores the token and answers API status="success";
    /// get_refresh_token answers API token= the stored token (empty when none). A request with no
    /// provider or no signed-in user gets an error reply.
    /// </summary>
    public class AuthTokenHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public AuthTokenHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "auth_token_command"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            Dictionary<string, string> fields = Pairs(request.Get("request"));
            string provider;
            fields.TryGetValue("provider", out provider);
            if (user == null || string.IsNullOrEmpty(provider))
            {
                request.ReplyError(user == null ? "not signed in" : "no provider");
                return;
            }
            provider = provider.ToLowerInvariant();
            string subcommand = request.Get("subcommand");
            XmlDocument answer = Request.NewApi();
            lock (_lock)
            {
                string path = _data.FilePath("AuthTokens", user + ".xml");
                XmlDocument store = MoneyMachineProfileHandler.Load(path, "TOKENS");
                XmlElement stored = store.DocumentElement.SelectNodes("TOKEN").Cast<XmlElement>().FirstOrDefault(t => t.GetAttribute("PROVIDER") == provider);
                if (subcommand == "get_refresh_token")
                {
                    answer.DocumentElement.SetAttribute("token", stored == null ? "" : stored.InnerText);
                }
                else if (subcommand == "add_token")
                {
                    string token;
                    fields.TryGetValue("token", out token);
                    if (stored == null)
                    {
                        stored = store.CreateElement("TOKEN");
                        stored.SetAttribute("PROVIDER", provider);
                        store.DocumentElement.AppendChild(stored);
                    }
                    stored.InnerText = token ?? "";
                    MoneyMachineProfileHandler.Save(store, path);
                    answer.DocumentElement.SetAttribute("status", "success");
                }
                else
                {
                    request.ReplyError("unknown subcommand: " + subcommand);
                    return;
                }
            }
            request.Reply(answer);
        }

        /// <summary>The words of the text read as name, value, name, value ...</summary>
        private static Dictionary<string, string> Pairs(string text)
        {
            string[] words = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            for (int i = 0; i + 1 < words.Length; i += 2)
                pairs[words[i]] = words[i + 1];
            return pairs;
        }
    }
}
