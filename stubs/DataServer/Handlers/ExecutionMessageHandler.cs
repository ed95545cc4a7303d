using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DataServer
{
    /// <summary>
    /// "execution_message" (action: log_in, exec, order actions, account; and the fields of the
    /// execution, order or account value): the Robot's trading log. Fire and forget: nothing is
    /// answered. Each message is added as a line (UTC time, then name=value for each field but
    /// the command) to ExecutionMessages/USER.log in the data folder; a request without a
    /// signed-in user is dropped. ReadExecutions gives the log's fills back (the journal and the
    /// performance figures are computed from them).
    /// </summary>
    public class ExecutionMessageHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public ExecutionMessageHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "execution_message"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            string path = user == null ? null : _data.FilePath("ExecutionMessages", user + ".log");
            if (path == null)
                return;
            string fields = string.Join("\t", request.Keys.Where(k => k != "command").OrderBy(k => k, StringComparer.Ordinal)
                .Select(k => k + "=" + request.Get(k).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ")));
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t" + fields + Environment.NewLine);
            }
        }

        /// <summary>One fill of the trading log (an "exec" line).</summary>
        public class Execution
        {
            public DateTime Utc;
            public string Account;
            public string Symbol;
            public bool Buy;
            public decimal Shares;
            public decimal Price;
        }

        /// <summary>
        /// The user's logged fills, oldest first; lines that are not whole fills are skipped.
        /// </summary>
        public static List<Execution> ReadExecutions(ServerData data, string user)
        {
            string path = user == null ? null : data.FilePath("ExecutionMessages", user + ".log");
            string[] lines;
            lock (_lock)
            {
                if (path == null || !File.Exists(path))
                    return new List<Execution>();
                lines = File.ReadAllLines(path);
            }
            List<Execution> executions = new List<Execution>();
            foreach (string line in lines)
            {
                string[] parts = line.Split('\t');
                Dictionary<string, string> fields = parts.Skip(1).Where(p => p.Contains("="))
                    .GroupBy(p => p.Substring(0, p.IndexOf('=')))
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.Key.Length + 1));
                DateTime utc;
                decimal shares, price;
                string value;
                if (!fields.TryGetValue("action", out value) || value != "exec"
                    || !DateTime.TryParseExact(parts[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc)
                    || !decimal.TryParse(Field(fields, "shares"), NumberStyles.Float, CultureInfo.InvariantCulture, out shares)
                    || !decimal.TryParse(Field(fields, "fill_price"), NumberStyles.Float, CultureInfo.InvariantCulture, out price)
                    || shares <= 0 || Field(fields, "symbol") == "")
                    continue;
                executions.Add(new Execution
                {
                    Utc = utc,
                    Account = Field(fields, "remote_user_name"),
                    Symbol = Field(fields, "symbol"),
                    Buy = Field(fields, "is_long") == "1",
                    Shares = shares,
                    Price = price,
                });
            }
            return executions.OrderBy(e => e.Utc).ToList();
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : "";
        }
    }
}
