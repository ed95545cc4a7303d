using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// One request from a client: its fields, the connection it came on, and the way to answer it.
    /// </summary>
    public class Request
    {
        private readonly Dictionary<string, byte[]> _fields;

        public Request(Session session, int id, Dictionary<string, byte[]> fields)
        {
            Session = session;
            Id = id;
            _fields = fields;
        }

        /// <summary>The connection the request came on.</summary>
        public Session Session { get; }

        /// <summary>The message id that every reply carries.</summary>
        public int Id { get; }

        /// <summary>True once the client cancelled the request or the connection ended.</summary>
        public bool IsCancelled
        {
            get { return Session.IsCancelled(Id); }
        }

        /// <summary>The names of the request's fields.</summary>
        public IEnumerable<string> Keys
        {
            get { return _fields.Keys; }
        }

        /// <summary>A field as UTF-8 text; the default when absent.</summary>
        public string Get(string key, string defaultValue = "")
        {
            byte[] value;
            return _fields.TryGetValue(key, out value) && value != null ? Encoding.UTF8.GetString(value) : defaultValue;
        }

        /// <summary>Sends a reply with this request's id, unless the request was cancelled.</summary>
        public void Reply(byte[] body)
        {
            if (!IsCancelled)
                Session.Send(Frames.Reply(Id, body));
        }

        /// <summary>Sends an XML document as the reply.</summary>
        public void Reply(XmlDocument document)
        {
            Reply(Encoding.UTF8.GetBytes(document.OuterXml));
        }

        /// <summary>
        /// Answers with an error: an API element with type="error", the command and subcommand,
        /// and the message. Callers that look for their own answer in it find none.
        /// </summary>
        public void ReplyError(string message)
        {
            XmlDocument document = NewApi();
            document.DocumentElement.SetAttribute("type", "error");
            document.DocumentElement.SetAttribute("command", Get("command"));
            document.DocumentElement.SetAttribute("subcommand", Get("subcommand"));
            document.DocumentElement.SetAttribute("message", message);
            Reply(document);
        }

        /// <summary>A new document whose root is the API element the replies use.</summary>
        public static XmlDocument NewApi()
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateElement("API"));
            return document;
        }
    }
}
