/*
 * Reports whether the LIGHTSPEED node's ENABLED property is set, defaulting to false.
 */
using System.Collections.Generic;
using CyleNia.XML;

namespace EldeLio;

public static class Lightspeed
{
    public static bool Enabled(List<System.Xml.XmlNode> mainConfig) => XmlHelper.Property(XmlHelper.Node(mainConfig, "LIGHTSPEED"), "ENABLED", false);
}
