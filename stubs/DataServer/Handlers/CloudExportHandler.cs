using System;
using System.IO;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "cloud_export" (name, layout): stores a shared layout or window as Cloud/code.xml of the
    /// data folder under a new code, and answers an API element whose CODE attribute is that code
    /// ("cloud_import" then answers the item by it). A layout that is not XML is refused with an
    /// error.
    /// </summary>
    public class CloudExportHandler : ICommandHandler
    {
        private const string CODE_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
        private const int CODE_LENGTH = 8;

        private readonly ServerData _data;
        private readonly Random _random = new Random();

        public CloudExportHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "cloud_export"; }
        }

        public void Handle(Request request)
        {
            string layout = request.Get("layout");
            try
            {
                new XmlDocument().LoadXml(layout);
            }
            catch (XmlException)
            {
                request.ReplyError("the layout is not XML");
                return;
            }
            string code;
            string path;
            lock (_random)
            {
                do
                {
                    code = NewCode();
                    path = _data.FilePath("Cloud", code + ".xml");
                }
                while (File.Exists(path));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, layout);
            }
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("CODE", code);
            request.Reply(document);
        }

        private string NewCode()
        {
            char[] code = new char[CODE_LENGTH];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = CODE_CHARACTERS[_random.Next(CODE_CHARACTERS.Length)];
            }
            return new string(code);
        }
    }
}
