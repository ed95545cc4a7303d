using System.IO;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "cloud_import" (code): answers the shared item Cloud/code.xml of the data folder as
    /// API/LAYOUT, whose text is the stored document and whose CLEAR_PREVIOUS and FILL_SCREEN
    /// come from the stored document's root; an error when no item has that code. A code given
    /// as "code=X" is read as X.
    /// </summary>
    public class CloudHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public CloudHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "cloud_import"; }
        }

        public void Handle(Request request)
        {
            string code = request.Get("code");
            int at = code.LastIndexOf("code=");
            if (at >= 0)
                code = code.Substring(at + 5);
            string path = _data.FilePath("Cloud", code + ".xml");
            if (code == "" || path == null || !File.Exists(path))
            {
                request.ReplyError("no item with the code " + code);
                return;
            }
            string text = File.ReadAllText(path);
            XmlDocument stored = new XmlDocument();
            stored.LoadXml(text);
            XmlDocument document = Request.NewApi();
            XmlElement layout = document.CreateElement("LAYOUT");
            layout.SetAttribute("CLEAR_PREVIOUS", stored.DocumentElement.GetAttribute("CLEAR_PREVIOUS"));
            layout.SetAttribute("FILL_SCREEN", stored.DocumentElement.GetAttribute("FILL_SCREEN"));
            layout.InnerText = text;
            document.DocumentElement.AppendChild(layout);
            request.Reply(document);
        }
    }
}
