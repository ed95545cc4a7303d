using System.Xml;

namespace CyleNia.TIProData
{
    /// <summary>
    /// How far an OddsMaker test has come: a PROGRESS node whose PERCENT_COMPLETE says how much is done.
    /// </summary>
    public delegate void OddsMakerProgressXmlHandler(XmlNode progress, OddsMaker sender);
}
