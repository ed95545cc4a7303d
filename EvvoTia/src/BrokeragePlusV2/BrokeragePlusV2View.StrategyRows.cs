using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Strategies pane's rows kept in step with the engine's strategy store and runner, and
    /// the small actions on strategies and Money Machine sessions that the menus call.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>Listens to the store and the runner, and refreshes the rows' counts every second.</summary>
        private void AttachStrategies()
        {
            if (Store == null)
                return;
            Store.Strategies.CollectionChanged += Strategies_CollectionChanged;
            _robot.StrategyRunner.StatusChanged += StrategyRunner_StatusChanged;
            SyncStrategyRows();
            _strategiesTimer?.Stop();
            _strategiesTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _strategiesTimer.Tick += (s, e) => RaiseStrategyRows();
            _strategiesTimer.Start();
        }

        private void DetachStrategies()
        {
            _strategiesTimer?.Stop();
            _strategiesTimer = null;
            if (Store == null)
                return;
            Store.Strategies.CollectionChanged -= Strategies_CollectionChanged;
            _robot.StrategyRunner.StatusChanged -= StrategyRunner_StatusChanged;
        }

        private void Strategies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(SyncStrategyRows));
        }

        private void StrategyRunner_StatusChanged()
        {
            Dispatcher.BeginInvoke(new Action(RaiseStrategyRows));
        }

        /// <summary>One row per strategy in the store, in the store's order; rows of removed strategies go.</summary>
        private void SyncStrategyRows()
        {
            List<TradingStrategy> strategies = Store?.Strategies.ToList() ?? new List<TradingStrategy>();
            foreach (StrategyRowViewModel gone in _strategyRows.Where(r => !strategies.Contains(r.Strategy)).ToList())
                _strategyRows.Remove(gone);
            for (int i = 0; i < strategies.Count; i++)
            {
                int at = -1;
                for (int j = i; j < _strategyRows.Count; j++)
                    if (ReferenceEquals(_strategyRows[j].Strategy, strategies[i])) { at = j; break; }
                if (at < 0)
                    _strategyRows.Insert(i, new StrategyRowViewModel(strategies[i]));
                else if (at != i)
                    _strategyRows.Move(at, i);
            }
            RaiseStrategyRows();
        }

        private void RaiseStrategyRows()
        {
            foreach (StrategyRowViewModel row in _strategyRows)
                row.RaiseAll();
        }

        /// <summary>The strategies of the rows selected in the Strategies pane.</summary>
        private List<TradingStrategy> SelectedStrategies()
        {
            return _strategiesGrid?.SelectedItems.OfType<StrategyRowViewModel>().Select(r => r.Strategy).ToList()
                ?? new List<TradingStrategy>();
        }

        private void SaveAsDefaultStrategy(TradingStrategy strategy)
        {
            Store?.SaveAsTemplate(strategy);
        }

        /// <summary>Stops the chosen sessions; with <paramref name="close"/> their open positions are closed first.</summary>
        private void StopSelectedSessions(List<MoneyMachineRowViewModel> rows, bool close)
        {
            foreach (MoneyMachineRowViewModel row in rows ?? new List<MoneyMachineRowViewModel>())
            {
                row.Session?.SetAllOpenPositionsToExit(close);
                row.Session?.StopAutoTrading(false);
            }
            RefreshMoneyMachine();
        }

        /// <summary>Keeps the Money Machine settings edited on this page.</summary>
        private static void SaveVer2MoneyMachineSettings(MoneyMachineSettingsClass settings)
        {
            if (settings == null)
                return;
            BrokeragePlusV2Settings.Instance.MmSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            BrokeragePlusV2Settings.Instance.Save();
        }
    }
}
