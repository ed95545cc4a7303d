using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "config_window" (type, config): the alerts and filters a configuration may use, from
    /// MarketData.xml. Every column that is not a text field is a filter (CODE, DESCRIPTION, UNITS,
    /// and LONG_DESCRIPTION, the description with its units in brackets); every alert type is an
    /// alert (CODE, DESCRIPTION, and FILTER_DESCRIPTION, the description of the column it watches).
    /// The same lists are offered for every type. One reply, API type="config_window".
    /// </summary>
    public class ConfigWindowHandler : ICommandHandler
    {
        private readonly MarketData _market;

        public ConfigWindowHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "config_window"; }
        }

        public void Handle(Request request)
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "config_window");
            List<XmlElement> columns = _market.Columns;
            XmlElement filters = document.CreateElement("FILTERS");
            document.DocumentElement.AppendChild(filters);
            foreach (XmlElement column in columns.Where(c => c.GetAttribute("TEXT_FIELD") != "1"))
            {
                XmlElement filter = document.CreateElement("FILTER");
                string description = column.GetAttribute("DESCRIPTION");
                string units = column.GetAttribute("UNITS");
                filter.SetAttribute("CODE", column.GetAttribute("CODE"));
                filter.SetAttribute("DESCRIPTION", description);
                filter.SetAttribute("LONG_DESCRIPTION", units == "" ? description : description + " (" + units + ")");
                filter.SetAttribute("UNITS", units);
                filters.AppendChild(filter);
            }
            XmlElement alerts = document.CreateElement("ALERTS");
            document.DocumentElement.AppendChild(alerts);
            foreach (MarketData.AlertType type in _market.Alerts)
            {
                XmlElement alert = document.CreateElement("ALERT");
                alert.SetAttribute("CODE", type.Type);
                alert.SetAttribute("DESCRIPTION", type.Description);
                XmlElement column = columns.FirstOrDefault(c => c.GetAttribute("CODE") == type.Code);
                alert.SetAttribute("FILTER_DESCRIPTION", column == null ? type.Code : column.GetAttribute("DESCRIPTION"));
                alerts.AppendChild(alert);
            }
            request.Reply(document);
        }
    }
}
