using System.Globalization;

namespace DataServer
{
    /// <summary>
    /// "general_info": what the server tells every user (CyleNia.TIProGUI.GeneralInfo), as
    /// API oddsmaker_days, the number of days an OddsMaker test covers. The stand-in keeps one
    /// day of market data (see OddsMakerHandler), so that is ODDSMAKER_DAYS.
    /// </summary>
    public class GeneralInfoHandler : ICommandHandler
    {
        public const int ODDSMAKER_DAYS = 1;

        public GeneralInfoHandler(ServerData data)
        {
        }

        public string Command
        {
            get { return "general_info"; }
        }

        public void Handle(Request request)
        {
            System.Xml.XmlDocument answer = Request.NewApi();
            answer.DocumentElement.SetAttribute("oddsmaker_days", ODDSMAKER_DAYS.ToString(CultureInfo.InvariantCulture));
            request.Reply(answer);
        }
    }
}
