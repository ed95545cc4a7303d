using System;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// An OddsMaker strategy to run as simulated trading in Brokerage Plus (GuiEnvironment.StartSimStrategy):
    /// its alerts, the OddsMaker's entry and exit settings, the account and the size.
    /// </summary>
    public class OmSimLaunch
    {
        /// <summary>The strategy's name.</summary>
        public string Name { get; set; } = "";

        /// <summary>The alert config the strategy trades.</summary>
        public string Config { get; set; } = "";

        /// <summary>The OddsMaker's settings (an ODDSMAKER element: side, entry window, exits); null for none.</summary>
        public XmlNode OddsMakerSettings { get; set; }

        /// <summary>The simulated account picked; empty for the default one.</summary>
        public string AccountName { get; set; } = "";

        /// <summary>SizeValue is dollars per trade, not shares.</summary>
        public bool SizeByDollars { get; set; }
        public double SizeValue { get; set; }

        /// <summary>Told the outcome, on the UI thread.</summary>
        public Action<OmSimLaunchResult> Done { get; set; }

        /// <summary>
        /// The strategy as a cloud item: a LAYOUT holding one alert window with the config and the
        /// OddsMaker's settings, the form Brokerage Plus reads strategies from.
        /// </summary>
        public XmlNode ToCloudItem()
        {
            XmlDocument document = new XmlDocument();
            XmlElement item = document.CreateElement("ITEM");
            document.AppendChild(item);
            XmlElement window = item.NewNode("LAYOUT").NewNode("WINDOW");
            window.SetProperty("FORM_TYPE", "ALERT_WINDOW");
            window.SetProperty("CONFIG", Config ?? "");
            window.SetProperty("WINDOW_NAME", Name ?? "");
            XmlElement settings = OddsMakerSettings as XmlElement;
            if (settings != null)
            {
                XmlElement copy = document.CreateElement("ODDSMAKER");
                foreach (XmlAttribute attribute in settings.Attributes)
                    copy.SetAttribute(attribute.Name, attribute.Value);
                foreach (XmlNode child in settings.ChildNodes)
                    copy.AppendChild(document.ImportNode(child, true));
                window.AppendChild(copy);
            }
            return item;
        }
    }
}
