using System.IO;

namespace DataServer
{
    /// <summary>
    /// "user_file_load" (name): answers the bytes of the signed-in user's file
    /// UserFiles/user/name in the data folder, or an empty body when there is none (the client
    /// reads an empty body as "no saved file").
    /// </summary>
    public class UserFileHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public UserFileHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "user_file_load"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            string path = user == null ? null : _data.FilePath("UserFiles", user, request.Get("name"));
            request.Reply(path != null && File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }
    }
}
