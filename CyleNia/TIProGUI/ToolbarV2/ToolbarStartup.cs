using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>
    /// The v2 toolbar's start-up settings from the configuration's TOOLBAR_V2 node: whether the
    /// toolbar is offered at all (ENABLED, default YES) and whether it is on for a user who
    /// never chose (DEFAULT_ON, default NO).
    /// </summary>
    public sealed class ToolbarStartup
    {
        public ToolbarStartup(bool enabled, bool defaultOn)
        {
            Enabled = enabled;
            DefaultOn = defaultOn;
        }

        public bool Enabled { get; }

        public bool DefaultOn { get; }

        public static ToolbarStartup From(XmlNode node)
        {
            return new ToolbarStartup(
                XmlHelper.Property(node, "ENABLED", "YES") != "NO",
                XmlHelper.Property(node, "DEFAULT_ON", "NO") == "YES");
        }
    }
}
