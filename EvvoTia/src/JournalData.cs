using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// IJournalData over the data server. Each request names the server command (the journal or
    /// the performance one) and carries a window id that comes back with the answer.
    /// Accounts answer: the first element's "accounts" property, comma separated.
    /// Subscription answers (streaming): each element under the root is one message, with its
    /// kind in "type", its time in "epoch" and its account in "account".
    /// </summary>
    public class JournalData : IJournalData
    {
        private static int _nextWindowId;

        private readonly string _command;
        private readonly string _windowId;
        private readonly object _lock = new object();
        private TalkWithServer.CancelToken _subscription;

        public JournalData(string command)
        {
            _command = command;
            _windowId = _command + "_" + System.Threading.Interlocked.Increment(ref _nextWindowId);
        }

        public event JournalAccountsReceivedHandler JournalAccountsReceived;

        public event JournalUpdateReceivedHandler JournalUpdateReceived;

        private static ISendManager SendManager => GuiEnvironment.FindConnectionMaster("")?.SendManager;

        public void RequestAccounts()
        {
            SendManager?.SendMessage(TalkWithServer.CreateMessage("command", _command, "subcommand", "get_accounts", "window_id", _windowId),
                AccountsResponse);
        }

        private void AccountsResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                return;
            }
            XmlNode answer = XmlHelper.Node(XmlHelper.Get(body), 0);
            List<string> accounts = XmlHelper.Property(answer, "accounts", "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            JournalAccountsReceived?.Invoke(accounts, _windowId);
        }

        /// <summary>
        /// Streams the given month for the account; a new subscription replaces the one before.
        /// </summary>
        public void SubscribeToUpdates(string account, DateTime month)
        {
            TalkWithServer.CancelToken token = new TalkWithServer.CancelToken();
            lock (_lock)
            {
                _subscription?.Cancel();
                _subscription = token;
            }
            SendManager?.SendMessage(TalkWithServer.CreateMessage("command", _command, "subcommand", "subscribe", "account", account,
                "year", month.Year, "month", month.Month, "window_id", _windowId), UpdateResponse, true, null, token);
        }

        private void UpdateResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                return;
            }
            XmlNode root = XmlHelper.Node(XmlHelper.Get(body), 0);
            if (root == null)
            {
                return;
            }
            foreach (XmlNode message in root.ChildNodes.OfType<XmlElement>().ToList())
            {
                JournalUpdateReceived?.Invoke(this, message, XmlHelper.Property(message, "epoch", 0),
                    XmlHelper.Property(message, "account", ""), _windowId, XmlHelper.Property(message, "type", ""));
            }
        }

        public void UnsubscribeToUpdates()
        {
            TalkWithServer.CancelToken token;
            lock (_lock)
            {
                token = _subscription;
                _subscription = null;
            }
            if (token != null)
            {
                token.Cancel();
                SendManager?.SendMessage(TalkWithServer.CreateMessage("command", _command, "subcommand", "unsubscribe", "window_id", _windowId));
            }
        }
    }
}
