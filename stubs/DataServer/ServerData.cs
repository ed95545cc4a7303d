using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// What the stand-in answers from: the data folder, and in it DataServer.xml with the users,
    /// the services that permissions are asked about, and the share code of the default layout.
    /// No service is granted to anyone unless Grant says so (a test's own call).
    /// </summary>
    public class ServerData
    {
        /// <summary>A user who can sign in.</summary>
        public class User
        {
            public string Name;
            public string Password;
            public int Id;
            /// <summary>
            /// When a paid account's next payment is due (UTC); null for an account that is not
            /// a paid one. No user has one unless a test's own call sets it.
            /// </summary>
            public DateTime? NextPaymentUtc;
        }

        private readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _grants = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ServerData(string folder)
        {
            Folder = Path.GetFullPath(folder);
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Folder, "DataServer.xml"));
            XmlElement root = document.DocumentElement;
            DefaultLayoutCode = root.GetAttribute("DEFAULT_LAYOUT_CODE");
            foreach (XmlElement user in root.SelectNodes("USERS/USER"))
            {
                _users[user.GetAttribute("NAME")] = new User
                {
                    Name = user.GetAttribute("NAME"),
                    Password = user.GetAttribute("PASSWORD"),
                    Id = int.Parse(user.GetAttribute("ID")),
                };
            }
            Services = root.SelectNodes("SERVICES/SERVICE").Cast<XmlElement>().Select(s => s.GetAttribute("NAME")).ToList();
        }

        /// <summary>The data folder (full path).</summary>
        public string Folder { get; }

        /// <summary>The share code get_default_layout answers; empty for none.</summary>
        public string DefaultLayoutCode { get; set; }

        /// <summary>The services perms_is_authorized reports on for "service all".</summary>
        public IList<string> Services { get; }

        /// <summary>The user of that name (any case), or null.</summary>
        public User FindUser(string name)
        {
            User user;
            return name != null && _users.TryGetValue(name, out user) ? user : null;
        }

        /// <summary>Grants the service to the user, for a test that needs a paid service.</summary>
        public void Grant(string userName, string service)
        {
            lock (_grants)
                _grants.Add(userName + "\n" + service);
        }

        /// <summary>True only when Grant gave the user the service.</summary>
        public bool IsGranted(string userName, string service)
        {
            if (userName == null)
                return false;
            lock (_grants)
                return _grants.Contains(userName + "\n" + service);
        }

        /// <summary>
        /// The full path of a file under the data folder, from path parts that may hold '/'
        /// separators; null when the result would lie outside the data folder.
        /// </summary>
        public string FilePath(params string[] parts)
        {
            string path = Folder;
            foreach (string part in parts)
            {
                foreach (string piece in part.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                    path = Path.Combine(path, piece);
            }
            path = Path.GetFullPath(path);
            return path.StartsWith(Folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
        }
    }
}
