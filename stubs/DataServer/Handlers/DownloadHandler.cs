using System.IO;

namespace DataServer
{
    /// <summary>
    /// "download" (location, file): answers the bytes of Download/location/file in the data
    /// folder (the upgrade info lies in Download/Misc/); an error when there is no such file.
    /// </summary>
    public class DownloadHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public DownloadHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "download"; }
        }

        public void Handle(Request request)
        {
            string path = _data.FilePath("Download", request.Get("location"), request.Get("file"));
            if (path == null || !File.Exists(path))
            {
                request.ReplyError("no such file: " + request.Get("location") + request.Get("file"));
                return;
            }
            request.Reply(File.ReadAllBytes(path));
        }
    }
}
