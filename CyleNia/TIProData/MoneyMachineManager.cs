using System;
using System.Text;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Keeps the user's money machine profiles on the server (IConnectionMaster.MoneyMachineManager).
    /// Each call sends one request and hands the server's answer, a JSON text, to its callback on the
    /// connection's thread: <c>{"Profiles": [...]}</c> for GetAllProfiles (see MoneyMachineProfilesRoot),
    /// <c>{"Profile": {...}}</c> for AddProfile and UpdateProfile (see MoneyMachineProfileRoot). An answer the
    /// server could not give is handed on as the server's text; a lost connection gives "".
    /// <para>On the wire: command "money_machine_profile" with subcommand get_all, add, update or delete,
    /// and id, broker, user_account_id, name, description, is_default and settings (the settings' JSON).</para>
    /// </summary>
    public class MoneyMachineManager
    {
        private readonly ISendManager _sendManager;

        public MoneyMachineManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// Asks for every profile the user may load: the user's own and the ones every user is given.
        /// </summary>
        public void GetAllProfiles(Action<string> onResponse)
        {
            Send(onResponse, "subcommand", "get_all");
        }

        /// <summary>
        /// Saves a new profile; the answer holds it with the id the server gave it.
        /// </summary>
        public void AddProfile(string broker, string userAccountId, string name, string description, bool isDefault, string settings, Action<string> onResponse)
        {
            Send(onResponse,
                "subcommand", "add",
                "broker", broker,
                "user_account_id", userAccountId,
                "name", name,
                "description", description,
                "is_default", isDefault,
                "settings", settings);
        }

        /// <summary>
        /// Saves the profile with this id again with the values given; the answer holds it as saved.
        /// </summary>
        public void UpdateProfile(string id, string broker, string userAccountId, string name, string description, bool isDefault, string settings, Action<string> onResponse)
        {
            Send(onResponse,
                "subcommand", "update",
                "id", id,
                "broker", broker,
                "user_account_id", userAccountId,
                "name", name,
                "description", description,
                "is_default", isDefault,
                "settings", settings);
        }

        /// <summary>
        /// Removes the profile with this id.
        /// </summary>
        public void DeleteProfile(string id, Action<string> onResponse)
        {
            Send(onResponse, "subcommand", "delete", "id", id);
        }

        private void Send(Action<string> onResponse, params object[] fields)
        {
            object[] message = new object[fields.Length + 2];
            message[0] = "command";
            message[1] = "money_machine_profile";
            Array.Copy(fields, 0, message, 2, fields.Length);
            _sendManager.SendMessage(TalkWithServer.CreateMessage(message),
                (body, clientId) => onResponse?.Invoke(null == body ? "" : Encoding.UTF8.GetString(body)));
        }
    }
}
