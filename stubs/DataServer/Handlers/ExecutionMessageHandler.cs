using System;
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
    /// signed-in user is dropped.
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
    }
}
