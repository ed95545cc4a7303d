using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "login" (username, password, vendor_id): answers with the account status on an API
    /// element: GoodAccount for a known user with the right password, PasswordNotMatch for a
    /// wrong password, UsernameNotMatch for an unknown user. A signed-in account is not a paid
    /// one (no next payment) unless a test set the user's next payment. oddsmaker_available is -1
    /// (the client's SUBSCRIBED_ODDSMAKER_TRIALS: subscribed) for a user granted "oddsmaker", 0 (none)
    /// otherwise. The answer stays open as a stream, as the client expects of a login.
    /// </summary>
    public class LoginHandler : ICommandHandler
    {
        private const string SUBSCRIBED_ODDSMAKER = "-1";

        private readonly ServerData _data;

        public LoginHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "login"; }
        }

        public void Handle(Request request)
        {
            ServerData.User user = _data.FindUser(request.Get("username"));
            string status;
            if (user == null)
                status = "UsernameNotMatch";
            else if (user.Password != request.Get("password"))
                status = "PasswordNotMatch";
            else
                status = "GoodAccount";
            request.Session.UserName = status == "GoodAccount" ? user.Name : null;

            XmlDocument document = Request.NewApi();
            XmlElement api = document.DocumentElement;
            api.SetAttribute("type", "login");
            api.SetAttribute("status", status);
            if (status == "GoodAccount")
            {
                api.SetAttribute("user_id", user.Id.ToString());
                if (user.NextPaymentUtc.HasValue)
                    api.SetAttribute("next_payment", ((long)(user.NextPaymentUtc.Value - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds).ToString());
                api.SetAttribute("oddsmaker_available", _data.IsGranted(user.Name, "oddsmaker") ? SUBSCRIBED_ODDSMAKER : "0");
                api.SetAttribute("read_count", "0");
                api.SetAttribute("unread_count", "0");
                api.SetAttribute("requires_acknowledgement_count", "0");
            }
            request.Reply(document);
        }
    }
}
