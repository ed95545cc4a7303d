using System;
using System.Globalization;
using System.IO;

namespace DataServer
{
    /// <summary>
    /// "record_use_case" (use_case): what a user did in the program, for counting its use. Fire
    /// and forget: nothing is answered. Each use case is added as a line (UTC time, tab, use case)
    /// to UseCases/USER.log in the data folder; a request without a signed-in user is dropped.
    /// </summary>
    public class UseCaseHandler : ICommandHandler
    {
        private static readonly object _lock = new object();
        private readonly ServerData _data;

        public UseCaseHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "record_use_case"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            string useCase = request.Get("use_case").Replace("\r", " ").Replace("\n", " ");
            string path = user == null ? null : _data.FilePath("UseCases", user + ".log");
            if (path == null || useCase == "")
                return;
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t" + useCase + Environment.NewLine);
            }
        }
    }
}
