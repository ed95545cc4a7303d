using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Decides whether a strategy may trade, and previews and sends its orders to the strategy's own account.
    ///
    /// Only TI SIMULATED TRADING accounts are accepted for now.  The account always comes from the strategy
    /// itself - this class never substitutes one.
    /// </summary>
    internal class StrategyOrderGateway
    {
        // Broker.InternalCode() of the account's broker object for TI Simulated Trading.
        public const string SimBrokerCode = "PAP";

        private readonly IConnectionMaster _connectionMaster;

        public StrategyOrderGateway(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        /// <summary>True when the account is one of TI Simulated Trading's.</summary>
        public static bool IsSimAccount(Account account) => account?.Broker?.InternalCode() == SimBrokerCode;

        /// <summary>Null when a strategy may trade, otherwise the reason it cannot.</summary>
        public string WhyCannotTrade(TradingStrategy strategy)
        {
            if (strategy == null)
                return "No strategy.";
            // The checks run cheapest first and the first failure is the reason given.
            if (_connectionMaster?.LoginManager?.IsDemo == true)
                return "Strategies can't trade with a demo login.";
            if (!Authorized("robot"))
                return "Strategy trading needs Brokerage Plus on your subscription.";
            if (!Authorized("oddsmaker"))
                return "A strategy's alerts need a Premium subscription.";
            if (strategy.UsingProfiles)
                return "Strategies with allocation profiles can't trade from ver2 - choose a TI Simulated Trading account.";

            var account = strategy.Account;
            if (account == null)
                return "Its account (" +
                       (string.IsNullOrEmpty(strategy.AccountName) ? "none chosen" : Privacy.ShownName(strategy.AccountName)) +
                       ") isn't connected.";
            if (!IsSimAccount(account))
                return "For now strategies only run on TI Simulated Trading accounts - '" +
                       Privacy.ShownName(account) + "' isn't one.";
            if (!account.Broker.IsConnected())
                return "TI Simulated Trading isn't connected.";
            if (strategy.MainAlerts == null || string.IsNullOrEmpty(strategy.MainAlerts.Config))
                return "It has no alerts set up.";
            return null;
        }

        private static bool Authorized(string key)
        {
            // A missing key counts as not authorized.
            return CyleNia.TIProGUI.GuiEnvironment.Authorizations.TryGetValue(key, out bool has) && has;
        }

        /// <summary>Sends the strategy's orders for this alert to its own account.</summary>
        /// <returns>True when the account has submitted the order.</returns>
        public bool Send(Instrument instrument, RowData rowData, TradingStrategy strategy, out string reason)
        {
            // Rechecked at send time because the state may have changed since Process checked it.
            reason = WhyCannotTrade(strategy);
            if (reason != null)
                return false;
            var account = strategy.Account;
            // WhyCannotTrade already enforces this; kept here so Send can never place a non-sim order.
            if (!IsSimAccount(account))
            {
                reason = "not a TI Simulated Trading account.";
                return false;
            }
            try
            {
                // Any exception from the broker is turned into the reason instead of escaping to
                // Process.
                account.Broker.SubmitOrders(account, instrument, rowData, strategy);
                return true;
            }
            catch (Exception ex)
            {
                reason = "the broker refused it - " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A one-line description of the orders the strategy would send for this alert, or null when the
        /// size works out to 0 shares.
        /// </summary>
        public string Preview(RowData rowData, TradingStrategy strategy)
        {
            // A size of 0 or less returns null, which Process treats as not taken.
            decimal shares = BrokerManager.GetShares(rowData, strategy, 0.01);
            if (shares <= 0)
                return null;

            var parts = new List<string>();
            string entry = (strategy.Long ? "BUY " : "SELL ") + shares.ToString("N0") + " " +
                           CommonAlertFields.GetSymbol(rowData, "");
            switch (strategy.TradeEntryType)
            {
                case TradeEntryType.Limit:
                    var limit = BrokerManager.GetLimitPrice(rowData, strategy, 0.01);
                    // Without a computed limit price the entry is shown as a market order.
                    entry += limit != null ? " LMT " + limit.Value.ToString("N2") : " MKT (no limit price)";
                    break;
                case TradeEntryType.Stop:
                    var stop = BrokerManager.GetEntryStopPrice(rowData, strategy, 0.01);
                    entry += stop != null ? " STP " + stop.Value.ToString("N2") : " MKT (no stop price)";
                    break;
                case TradeEntryType.StopLimit:
                    var entryStop = BrokerManager.GetEntryStopPrice(rowData, strategy, 0.01);
                    var entryLimit = BrokerManager.GetLimitPrice(rowData, strategy, 0.01);
                    entry += entryStop != null && entryLimit != null
                                 ? " STP " + entryStop.Value.ToString("N2") + " LMT " + entryLimit.Value.ToString("N2")
                                 : " MKT (no stop/limit price)";
                    break;
                default:
                    entry += " MKT";
                    break;
            }
            // The signal price is the one Process may have filled in from the quote or the server.
            parts.Add(entry + " (signal " + CommonAlertFields.GetPrice(rowData, 0).ToString("N2") + ")");

            var initialStop = BrokerManager.GetStopPrice(rowData, strategy, 0.01);
            if (initialStop != null)
                parts.Add("stop " + initialStop.Value.ToString("N2"));
            var trailing = BrokerManager.GetTrailingStopPrice(rowData, strategy, 0.01);
            if (trailing != null)
                parts.Add("trailing stop " + trailing.Value.ToString("N2") + " behind");
            var target = BrokerManager.GetTargetPrice(rowData, strategy, 0.01);
            if (target != null)
                parts.Add("target " + target.Value.ToString("N2"));
            var exit = BrokerManager.GetTimeStopDate(rowData, strategy);
            if (exit != null)
                parts.Add("exit at " + exit.Value.ToString("M/d h:mm tt"));

            return string.Join(", ", parts);
        }
    }
}
