/*
 * Every call takes one static lock shared by all instances of this handler. Under that lock it
 * loads the user's XML file, or starts a new PROFILES root when the file does not exist, and
 * changes that document. A changing call saves the file before replying with JSON that Json and
 * Text build by hand. add and update share the same closing steps, which copy the request's fields
 * onto the profile element. add takes its id from NextId, which rescans every XML file in the
 * folder on each call. Load and Save are also used by MarketExplorerHandler for its own files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "money_machine_profile": the signed-in user's money machine profiles, kept in
    /// MoneyMachineProfiles/USER.xml of the data folder (MoneyMachineProfiles/public.xml, when
    /// present, holds the profiles every user is given, with user id -1; they cannot be changed).
    /// get_all answers {"Profiles": [...]}; add (broker, user_account_id, name, description,
    /// is_default, settings) and update (the same and id) answer {"Profile": {...}} as saved; delete
    /// (id) answers {"Deleted": id}. A profile's settings are the JSON text the client sent, kept as
    /// it is. Ids are unique across the folder. Making a profile the default clears the flag on the
    /// user's others. Without a signed-in user, or for an id the user does not own, the answer is
    /// {"Error": "..."}.
    /// </summary>
    public class MoneyMachineProfileHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public MoneyMachineProfileHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "money_machine_profile"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            if (user == null)
            {
                request.Reply(Error("not signed in"));
                return;
            }
            ServerData.User account = _data.FindUser(user);
            lock (_lock)
            {
                string path = _data.FilePath("MoneyMachineProfiles", user + ".xml");
                XmlDocument store = Load(path, "PROFILES");
                XmlElement profile;
                switch (request.Get("subcommand"))
                {
                    case "get_all":
                        List<XmlElement> all = Load(_data.FilePath("MoneyMachineProfiles", "public.xml"), "PROFILES")
                            .DocumentElement.SelectNodes("PROFILE").Cast<XmlElement>()
                            .Concat(store.DocumentElement.SelectNodes("PROFILE").Cast<XmlElement>()).ToList();
                        request.Reply(Encoding.UTF8.GetBytes("{\"Profiles\": [" + string.Join(", ", all.Select(Json)) + "]}"));
                        return;
                    case "add":
                        profile = store.CreateElement("PROFILE");
                        profile.SetAttribute("ID", NextId().ToString(CultureInfo.InvariantCulture));
                        profile.SetAttribute("USER_ID", account.Id.ToString(CultureInfo.InvariantCulture));
                        profile.SetAttribute("CREATED", Now());
                        store.DocumentElement.AppendChild(profile);
                        break;
                    case "update":
                        profile = store.DocumentElement.SelectNodes("PROFILE").Cast<XmlElement>()
                            .FirstOrDefault(p => p.GetAttribute("ID") == request.Get("id"));
                        if (profile == null)
                        {
                            request.Reply(Error("no profile " + request.Get("id")));
                            return;
                        }
                        break;
                    case "delete":
                        profile = store.DocumentElement.SelectNodes("PROFILE").Cast<XmlElement>()
                            .FirstOrDefault(p => p.GetAttribute("ID") == request.Get("id"));
                        if (profile == null)
                        {
                            request.Reply(Error("no profile " + request.Get("id")));
                            return;
                        }
                        store.DocumentElement.RemoveChild(profile);
                        Save(store, path);
                        request.Reply(Encoding.UTF8.GetBytes("{\"Deleted\": " + profile.GetAttribute("ID") + "}"));
                        return;
                    default:
                        request.Reply(Error("unknown subcommand: " + request.Get("subcommand")));
                        return;
                }
                profile.SetAttribute("BROKER", request.Get("broker"));
                profile.SetAttribute("USER_ACCOUNT_ID", request.Get("user_account_id"));
                profile.SetAttribute("NAME", request.Get("name"));
                profile.SetAttribute("DESCRIPTION", request.Get("description"));
                profile.SetAttribute("IS_DEFAULT", request.Get("is_default") == "1" ? "1" : "0");
                profile.SetAttribute("UPDATED", Now());
                profile.InnerText = request.Get("settings", "{}");
                if (profile.GetAttribute("IS_DEFAULT") == "1")
                {
                    foreach (XmlElement other in store.DocumentElement.SelectNodes("PROFILE"))
                        if (other != profile)
                            other.SetAttribute("IS_DEFAULT", "0");
                }
                Save(store, path);
                request.Reply(Encoding.UTF8.GetBytes("{\"Profile\": " + Json(profile) + "}"));
            }
        }

        /// <summary>One more than the highest id in any profile file of the folder.</summary>
        private int NextId()
        {
            int highest = 0;
            string folder = _data.FilePath("MoneyMachineProfiles");
            if (folder != null && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    foreach (XmlElement profile in Load(file, "PROFILES").DocumentElement.SelectNodes("PROFILE"))
                    {
                        int id;
                        if (int.TryParse(profile.GetAttribute("ID"), out id))
                            highest = Math.Max(highest, id);
                    }
                }
            }
            return highest + 1;
        }

        private static string Json(XmlElement profile)
        {
            string settings = profile.InnerText.Trim();
            return "{\"Id\": " + profile.GetAttribute("ID")
                + ", \"UserId\": " + profile.GetAttribute("USER_ID")
                + ", \"Broker\": " + Text(profile.GetAttribute("BROKER"))
                + ", \"UserAccountId\": " + Text(profile.GetAttribute("USER_ACCOUNT_ID"))
                + ", \"Name\": " + Text(profile.GetAttribute("NAME"))
                + ", \"Description\": " + Text(profile.GetAttribute("DESCRIPTION"))
                + ", \"IsDefault\": " + (profile.GetAttribute("IS_DEFAULT") == "1" ? "true" : "false")
                + ", \"Settings\": " + (settings == "" ? "{}" : settings)
                + ", \"Created\": " + Text(profile.GetAttribute("CREATED"))
                + ", \"Updated\": " + Text(profile.GetAttribute("UPDATED")) + "}";
        }

        private static byte[] Error(string message)
        {
            return Encoding.UTF8.GetBytes("{\"Error\": " + Text(message) + "}");
        }

        /// <summary>A JSON string literal.</summary>
        private static string Text(string value)
        {
            StringBuilder json = new StringBuilder("\"");
            foreach (char c in value ?? "")
            {
                if (c == '"' || c == '\\')
                    json.Append('\\').Append(c);
                else if (c < ' ')
                    json.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    json.Append(c);
            }
            return json.Append('"').ToString();
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>The stored document, or a new one with that root when there is none.</summary>
        internal static XmlDocument Load(string path, string root)
        {
            XmlDocument document = new XmlDocument();
            if (path != null && File.Exists(path))
                document.Load(path);
            else
                document.AppendChild(document.CreateElement(root));
            return document;
        }

        internal static void Save(XmlDocument document, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }
    }
}
