using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "performance": the performance figures of the signed-in user's accounts, asked for as the
    /// journal is (see JournalHandler). With no trades kept there are no figures: the subscription's
    /// one update (UPDATE_TYPE="performance") lays out no headings and no fields.
    /// </summary>
    public class PerformanceHandler : JournalHandler
    {
        public PerformanceHandler(ServerData data)
            : base("performance")
        {
        }

        protected PerformanceHandler(string command)
            : base(command)
        {
        }

        protected override string Update(XmlElement message, Request request)
        {
            message.SetAttribute("perfconfig_headers", "0");
            message.SetAttribute("perfconfig_fields", "0");
            return "performance";
        }
    }
}
