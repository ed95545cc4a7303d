using System.Xml;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// A message about price alerts (LimitAlertsManager): its type ("alert" when alerts went off,
    /// "list" for the user's alerts) and the server's API element with a LIMIT_ALERT for each alert.
    /// </summary>
    public delegate void LimitAlertMessageReceivedHandler(string type, XmlNode message);
}
