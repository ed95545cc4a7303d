using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The IJournalData of JournalDataManager and PerformanceDataManager, on the first connection
    /// (ConnectionMaster.First); without one nothing is sent. A lost connection subscribes again.
    /// <para>On the wire: the manager's command ("journal" or "performance") with subcommand accounts
    /// (window_id), answered by &lt;API type="journal_accounts" WINDOW_ID=".."&gt; with an ACCOUNT NAME=".."
    /// for each account; or subscribe (account, month as yyyy-MM, window_id), streaming, each answer
    /// &lt;API type="journal_update" EPOCH="n" ACCOUNT=".." WINDOW_ID=".." UPDATE_TYPE=".."&gt; with a
    /// MESSAGE whose attributes are the figures.</para>
    /// </summary>
    internal class JournalData : IJournalData
    {
        private readonly string _command;
        private readonly string _windowId;
        private readonly object _lock = new object();
        private TalkWithServer.CancelToken _cancelToken;

        internal JournalData(string command, string windowId)
        {
            _command = command;
            _windowId = windowId ?? "";
        }

        public event JournalAccountsReceivedHandler JournalAccountsReceived;

        public event JournalUpdateReceivedHandler JournalUpdateReceived;

        private static ISendManager SendManager
        {
            get { return ConnectionMaster.First?.SendManager; }
        }

        public void RequestAccounts()
        {
            SendManager?.SendMessage(TalkWithServer.CreateMessage(
                    "command", _command, "subcommand", "accounts", "window_id", _windowId),
                (body, clientId) =>
                {
                    XmlNode api = null == body ? null : XmlHelper.Get(body)?.DocumentElement;
                    if (null == api || XmlHelper.Property(api, "type", "") != "journal_accounts")
                        return;
                    List<string> accounts = new List<string>();
                    foreach (XmlNode account in api.SelectNodes("ACCOUNT"))
                        accounts.Add(XmlHelper.Property(account, "NAME", ""));
                    JournalAccountsReceived?.Invoke(accounts, XmlHelper.Property(api, "WINDOW_ID", _windowId));
                });
        }

        public void SubscribeToUpdates(string account, DateTime month)
        {
            ISendManager sendManager = SendManager;
            if (null == sendManager)
                return;
            TalkWithServer.CancelToken cancelToken = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken previous;
            lock (_lock)
            {
                previous = _cancelToken;
                _cancelToken = cancelToken;
            }
            if (null != previous)
                sendManager.CancelMessage(previous);
            Subscribe(sendManager, cancelToken, account ?? "all", month.ToString("yyyy-MM", CultureInfo.InvariantCulture));
        }

        public void UnsubscribeToUpdates()
        {
            TalkWithServer.CancelToken cancelToken;
            lock (_lock)
            {
                cancelToken = _cancelToken;
                _cancelToken = null;
            }
            if (null != cancelToken)
                SendManager?.CancelMessage(cancelToken);
        }

        private void Subscribe(ISendManager sendManager, TalkWithServer.CancelToken cancelToken, string account, string month)
        {
            sendManager.SendMessage(TalkWithServer.CreateMessage(
                    "command", _command, "subcommand", "subscribe", "account", account, "month", month, "window_id", _windowId),
                (body, clientId) =>
                {
                    lock (_lock)
                    {
                        if (!ReferenceEquals(cancelToken, _cancelToken))
                            return;
                    }
                    if (null == body)
                    {
                        Subscribe(sendManager, cancelToken, account, month);
                        return;
                    }
                    XmlNode api = XmlHelper.Get(body)?.DocumentElement;
                    if (null == api || XmlHelper.Property(api, "type", "") != "journal_update")
                        return;
                    JournalUpdateReceived?.Invoke(this, api.SelectSingleNode("MESSAGE") ?? api,
                        XmlHelper.Property(api, "EPOCH", 0), XmlHelper.Property(api, "ACCOUNT", account),
                        XmlHelper.Property(api, "WINDOW_ID", _windowId), XmlHelper.Property(api, "UPDATE_TYPE", ""));
                }, true, null, cancelToken);
        }
    }
}
