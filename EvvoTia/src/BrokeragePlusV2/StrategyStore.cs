using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.FirstRunV2;
using CyleNia.XML;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>BrokeragePlusV2's own strategies - the same TradingStrategy objects Classic's library draws on, kept in their own folder rather than the shared strategies file. Loads from and saves to that folder, with an automatic copy holding the one but last saved. Every strategy loaded is switched off: starting the extension shouldn't restart yesterday's trading.</summary>
    internal class StrategyStore
    {
        const string DefaultTemplateFile = "DEFAULT_BPLUS_STRATEGY.tistrat";   // in the same place as Classic's file of the same name

        readonly IConnectionMaster _connectionMaster;
        readonly Action<string> _log;
        readonly Func<string, Account> _findAccount;

        /// <summary>
        /// The folder is resolved on every use, so a change to the sandbox's local folder shows up
        /// in the next load or save.
        /// </summary>
        static string StoreDir => FirstRunSandbox.LocalFolder("BPlusV2");
        static string StoreFile => Path.Combine(StoreDir, "strategies.xml");
        static string BackupFile => Path.Combine(StoreDir, "strategies.bak.xml");

        public ObservableCollection<TradingStrategy> Strategies { get; } = new ObservableCollection<TradingStrategy>();

        public StrategyStore(IConnectionMaster connectionMaster, Action<string> log, Func<string, Account> findAccount)
        {
            _connectionMaster = connectionMaster;
            // A null log or account lookup becomes a no-op, so the rest of the class never checks
            // these for null.
            _log = log ?? (_ => { });
            _findAccount = findAccount ?? (_ => null);
        }

        /// <summary>A strategy keeps just the account's name in its save (UsingProfiles aside) - find the account itself once the accounts are known. Strategies using profiles aren't touched here.</summary>
        public void LinkAccounts()
        {
            foreach (TradingStrategy strategy in Strategies)
            {
                if (strategy.UsingProfiles || string.IsNullOrEmpty(strategy.AccountName))
                    continue;
                Account account = _findAccount(strategy.AccountName);
                // The account is only assigned when it would change, so relinking on every add,
                // edit or load leaves an already linked strategy as it is. A name with no matching
                // account keeps whatever account the strategy already has.
                if (account != null && !ReferenceEquals(strategy.Account, account))
                    strategy.Account = account;
            }
        }

        public void Load()
        {
            try
            {
                // With no saved file yet, the list stays as it is and nothing is logged.
                if (!File.Exists(StoreFile))
                    return;
                XmlDocument document = new XmlDocument();
                document.Load(StoreFile);
                // Strategies are added only after the whole document has been read, so a file that
                // fails to parse adds none of them. A single unreadable strategy is skipped inside
                // ReadStrategies rather than stopping the load.
                foreach (TradingStrategy strategy in ReadStrategies(document))
                    Strategies.Add(strategy);
                // Accounts are linked only after every strategy is in the list, because each
                // strategy holds just the account's name until this runs.
                LinkAccounts();
                _log($"Strategies: loaded {Strategies.Count} from {StoreFile}");
            }
            catch (Exception e)
            {
                _log($"Strategies: couldn't read {StoreFile} - {e.Message}");
            }
        }

        /// <summary>Save - over the file, having first copied the previous one to one side: a save that writes a bad file shouldn't be able to lose every strategy at once.</summary>
        public void Save()
        {
            try
            {
                Directory.CreateDirectory(StoreDir);
                XmlDocument document = new XmlDocument();
                XmlNode root = document.AppendChild(document.CreateElement("TRADING_STRATEGIES"));
                foreach (TradingStrategy strategy in Strategies)
                    strategy.Save(root);
                // The new document is written in full to a temporary file before anything else is
                // touched. A failure while writing it leaves both the current file and the backup
                // as they were.
                string temporary = StoreFile + ".tmp";   // write the new file whole, then put it in place
                document.Save(temporary);
                // The backup is refreshed only after the new file has been written, so it always
                // holds the save before this one, not a half-written one. On the very first save
                // there is nothing to back up.
                if (File.Exists(StoreFile))
                    File.Copy(StoreFile, BackupFile, true);
                // This copy replaces the current file, and it runs after the backup copy. If it
                // fails, the backup still holds the previous save and the temporary file is left
                // in place.
                File.Copy(temporary, StoreFile, true);
                File.Delete(temporary);
            }
            catch (Exception e)
            {
                _log($"Strategies: couldn't save {StoreFile} - {e.Message}");
            }
        }

        /// <summary>The strategies in a saved file's TRADING_STRATEGY nodes, switched off - those with the ID 1 or -1 are skipped; a strategy with no ID gets one.</summary>
        List<TradingStrategy> ReadStrategies(XmlDocument document)
        {
            List<TradingStrategy> strategies = new List<TradingStrategy>();
            // The XPath "//" finds TRADING_STRATEGY nodes at any depth. That lets the same reader
            // handle this store's file, Classic's strategies file and a template's
            // STRATEGY_DEFINITION wrapper.
            foreach (XmlNode node in document.SelectNodes("//TRADING_STRATEGY"))
            {
                string id = XmlHelper.Property(node, "ID", "");
                // These two IDs are skipped before any parsing is attempted.
                if (id == "1" || id == "-1")
                    continue;
                try
                {
                    // Every strategy read here is switched off, whatever its saved state says.
                    TradingStrategy strategy = new TradingStrategy(_connectionMaster, node) { TradingEnabled = false };
                    if (string.IsNullOrEmpty(strategy.Id))
                        strategy.Id = TradingStrategy.GenerateId();
                    strategies.Add(strategy);
                }
                catch (Exception e)
                {
                    // One strategy that can't be read is logged and skipped; the others in the
                    // file still load.
                    _log($"Strategies: skipped one that couldn't be read - {e.Message}");
                }
            }
            return strategies;
        }

        public void Add(TradingStrategy strategy)
        {
            if (string.IsNullOrEmpty(strategy.Id))
                strategy.Id = TradingStrategy.GenerateId();
            // A strategy added by hand also starts switched off, just like one that was loaded.
            strategy.TradingEnabled = false;
            Strategies.Add(strategy);
            LinkAccounts();
            Save();
        }

        public void Remove(IEnumerable<TradingStrategy> strategies)
        {
            // The list is copied first, so passing Strategies itself, or a selection bound to it,
            // doesn't change the collection while it is being walked. Alerts are stopped before
            // each strategy leaves the list, so nothing keeps streaming for a strategy that is
            // gone.
            foreach (TradingStrategy strategy in strategies.ToList())
            {
                StopAlerts(strategy);
                Strategies.Remove(strategy);
            }
            Save();
        }

        /// <summary>Save - after a strategy has been edited in place, which isn't otherwise one of the ways the list changes; a strategy's account might have changed.</summary>
        public void Updated(TradingStrategy strategy)
        {
            LinkAccounts();
            Save();
        }

        /// <summary>Apply strategies loaded from the cloud - Replace clears the lot and takes theirs; ReplaceByName updates the ones with the same name and drops the rest; otherwise they're added as their own.</summary>
        public void Apply(List<TradingStrategy> found, LoadStrategyFromCloudType how)
        {
            // Replace stops every existing strategy's alerts before clearing the list, so no
            // subscription is left running without an owner.
            if (how == LoadStrategyFromCloudType.Replace)
            {
                foreach (TradingStrategy old in Strategies.ToList())
                    StopAlerts(old);
                Strategies.Clear();
            }
            foreach (TradingStrategy strategy in found)
            {
                // A name match is looked for only with ReplaceByName. If two existing strategies
                // share a name, only the first of them is updated.
                TradingStrategy old = how == LoadStrategyFromCloudType.ReplaceByName
                    ? Strategies.FirstOrDefault(s => s.Name == strategy.Name) : null;
                if (old != null)
                {
                    Merge(old, strategy);
                    // The loaded strategy isn't kept: its settings have been merged into the old
                    // one, which subscribes to its own copies of the alerts. So its alerts are
                    // stopped here.
                    StopAlerts(strategy);
                }
                else if (how != LoadStrategyFromCloudType.ReplaceByName)
                {
                    // A strategy added from the cloud starts switched off, like every other way a
                    // strategy enters the list.
                    strategy.TradingEnabled = false;
                    Strategies.Add(strategy);
                }
                else
                {
                    // With ReplaceByName, a loaded strategy that matches no existing name is
                    // dropped, and its alerts are stopped.
                    StopAlerts(strategy);
                }
            }
            LinkAccounts();
            Save();
        }

        /// <summary>How many of these have the same name as one already here - what the "replace by name" choice is worth.</summary>
        public int CountMatchingByName(IEnumerable<TradingStrategy> found)
            => found.Count(f => Strategies.Any(s => s.Name == f.Name));

        /// <summary>Close every strategy's alert subscriptions.</summary>
        public void StopAll()
        {
            foreach (TradingStrategy strategy in Strategies)
                StopAlerts(strategy);
        }

        static void StopAlerts(TradingStrategy strategy)
        {
            try
            {
                // Either alert set can be null, for example a strategy with no exit alerts.
                strategy.MainAlerts?.Stop();
                strategy.ExitAlerts?.Stop();
            }
            catch (Exception e)
            {
                GC.KeepAlive(e);   // nothing useful to do about one alert set failing to stop
            }
        }

        // ---- the template for a new strategy - in Classic's folder ----

        static string TemplatePath => Path.Combine(LayoutManager.Instance().Directory ?? GuiEnvironment.DataDirectory ?? "", DefaultTemplateFile);

        /// <summary>A fresh strategy, copied from the saved template - off, whatever the template says; or nothing, when there isn't one (or it can't be read).</summary>
        public TradingStrategy NewFromTemplate()
        {
            try
            {
                if (!File.Exists(TemplatePath))
                    return null;
                XmlDocument document = new XmlDocument();
                document.Load(TemplatePath);
                // The template keeps a single strategy under a STRATEGY_DEFINITION root, which is
                // the same shape SaveAsTemplate writes.
                XmlNode node = document.Node("STRATEGY_DEFINITION").Node("TRADING_STRATEGY");
                // A template file that lacks that node gives null rather than an exception.
                return node == null ? null : new TradingStrategy(_connectionMaster, node) { TradingEnabled = false };
            }
            catch (Exception e)
            {
                _log($"Strategies: couldn't read the default strategy - {e.Message}");
                return null;
            }
        }

        /// <summary>Save a strategy as the default for new ones - in Classic's folder, like Classic's own.</summary>
        public void SaveAsTemplate(TradingStrategy strategy)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                XmlNode root = document.AppendChild(document.CreateElement("STRATEGY_DEFINITION"));
                strategy.Save(root);
                // The template is written straight over the old one, without the temporary file
                // and backup that Save uses.
                document.Save(TemplatePath);
                _log($"Strategies: '{strategy.Name}' saved as the default for new strategies");
            }
            catch (Exception e)
            {
                _log($"Strategies: couldn't save the default strategy - {e.Message}");
            }
        }

        /// <summary>Classic's own strategies file's folder.</summary>
        public static string ClassicLayoutDirectory => LayoutManager.Instance().Directory ?? GuiEnvironment.DataDirectory;

        /// <summary>The strategies in Classic's saved strategies file - switched off, as any read strategy is.</summary>
        public List<TradingStrategy> ReadFile(string path)
        {
            XmlDocument document = new XmlDocument();
            // Unlike Load, a failure to read this file is not caught here; the caller gets the
            // exception.
            document.Load(path);
            return ReadStrategies(document);
        }

        /// <summary>The strategies in a cloud item's LAYOUT - those in a multi-strategy window's STRATEGIES, and old-style alert windows too, each converted to a strategy and given an ID; the caller Applies them with the user's choice of how.</summary>
        public List<TradingStrategy> FromCloudItem(XmlNode itemDefinition)
        {
            List<TradingStrategy> found = new List<TradingStrategy>();
            XmlNode layout = itemDefinition?.Node("LAYOUT");
            if (layout == null)
                return found;
            foreach (XmlNode form in layout.ChildNodes)
            {
                // Other kinds of window in the layout are ignored.
                if (XmlHelper.Property(form, "FORM_TYPE", "") == "MULTI_STRATEGY_WINDOW")
                {
                    XmlNode strategies = XmlHelper.Node(form, "STRATEGIES");
                    if (strategies != null)
                        foreach (XmlNode node in strategies.ChildNodes)
                        {
                            TradingStrategy strategy = ConvertAlertsToTradingStrategy(node);
                            if (strategy != null)
                                found.Add(strategy);
                        }
                }
                else if (XmlHelper.Property(form, "FORM_TYPE", "") == "ALERT_WINDOW")
                {
                    TradingStrategy strategy = ConvertAlertsToTradingStrategy(form);   // an old saved layout's alert window
                    if (strategy != null)
                        found.Add(strategy);
                }
            }
            foreach (TradingStrategy strategy in found)              // some older strategies were never given an ID
                if (string.IsNullOrEmpty(strategy.Id))
                    strategy.Id = TradingStrategy.GenerateId();
            return found;
        }

        /// <summary>Update an existing strategy that has the same name as one this is loading - its side, alerts, entry times, stops, targets and exit alerts; what "replace by name" does.</summary>
        void Merge(TradingStrategy originalStrategy, TradingStrategy newStrategy)
        {
            originalStrategy.Long = newStrategy.Long;

            // alert
            originalStrategy.MainAlerts?.Stop();
            if (newStrategy.MainAlerts != null)
                originalStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStrategy.MainAlerts.Config, false);
            // start end time
            originalStrategy.StartTime = newStrategy.StartTime;
            originalStrategy.EndTime = newStrategy.EndTime;
            // stops and targets
            originalStrategy.TimeStopMinutesAfterOpen = newStrategy.TimeStopMinutesAfterOpen;
            originalStrategy.TimeStopType = newStrategy.TimeStopType;
            originalStrategy.TimeStopDays = newStrategy.TimeStopDays;
            originalStrategy.TimeStopDuration = newStrategy.TimeStopDuration;
            originalStrategy.StopLossType = newStrategy.StopLossType;
            originalStrategy.StopLossOffset = newStrategy.StopLossOffset;
            originalStrategy.StopLossFilter = newStrategy.StopLossFilter;
            originalStrategy.TargetType = newStrategy.TargetType;
            originalStrategy.TargetOffset = newStrategy.TargetOffset;
            originalStrategy.TargetFilter = newStrategy.TargetFilter;
            originalStrategy.TrailingStopType = newStrategy.TrailingStopType;
            originalStrategy.TrailingStopOffset = newStrategy.TrailingStopOffset;
            // exit conditions
            originalStrategy.ExitAlerts?.Stop();
            if (newStrategy.ExitAlerts != null)
                originalStrategy.ExitAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStrategy.ExitAlerts.Config, false);
        }

        // Convert old style "alert_window" node to our new style objects we call strategies
        TradingStrategy ConvertAlertsToTradingStrategy(XmlNode xml)
        {
            TradingStrategy strategy = new TradingStrategy(_connectionMaster);
            // A node without a CONFIG gives null before any alerts are subscribed, so there is
            // nothing to stop.
            if (XmlHelper.Property(xml, "CONFIG", "") != "")
            {
                string config = XmlHelper.Property(xml, "CONFIG", "");
                config = TradingStrategy.MakeConfigStringEdits(config);  // update the alert names
                strategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(config, false);
                strategy.Name = GuiEnvironment.GetWindowName(config);
            }
            else
                return null;

            XmlNode node3 = xml.Node("ODDSMAKER");
            // The alerts were already subscribed above, so a node without ODDSMAKER settings has
            // to stop them before returning null.
            if (node3 == null)
            {
                StopAlerts(strategy);
                return null;
            }
            strategy.Long = node3.Property("LONG", true);
            strategy.StartTimeMinutesFromOpen = node3.Property("TXT_ENTRY_MINUTES_START", 0) + node3.Property("TXT_ENTRY_HOURS_START", 0) * 60;
            strategy.EndTimeMinutesFromClose = node3.Property("TXT_ENTRY_MINUTES_END", 0) + node3.Property("TXT_ENTRY_HOURS_END", 0) * 60;
            // take profit and time stop
            if (node3.Property("RDO_EXIT_TIME_FUTURE_CLOSE", false))                         //Exit at the end of the day
            {
                strategy.TimeStopMinutesAfterOpen = 385;  //5 min before close
                strategy.TimeStopType = TradeTimeStopType.AtCloseDays;
                strategy.TimeStopDays = node3.Property("EXIT_TIME_CLOSE_DAYS", 0) + 1;                   //Uses Zero index so we have to add 1
            }
            else if (node3.Property("RDO_EXIT_TIME_AT_THE_OPEN", false))                     //Exit at next day's open 
            {
                strategy.TimeStopMinutesAfterOpen = 0;
                strategy.TimeStopType = TradeTimeStopType.AtOpenDays;
                strategy.TimeStopDays = node3.Property("EXIT_TIME_OPEN_DAYS", 0) + 1;                   //Uses Zero index so we have to add 1
            }
            else if (node3.Property("RDO_EXIT_AT_THE_CLOSE", false))                         //Exit at the exchange close
            {
                strategy.TimeStopType = TradeTimeStopType.TimeOfDay;
                // 390 is the number of minutes from the 9:30 open to the 4:00 close. For example,
                // EXIT_TIME_MINUTES_BEFORE = 10 gives 380, which is 3:50.
                strategy.TimeStopMinutesAfterOpen = 390 - node3.Property("EXIT_TIME_MINUTES_BEFORE", 0);
                // The time is capped so that a time stop can never be set closer to the close than
                // MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP allows.
                if (strategy.TimeStopMinutesAfterOpen >= 390 - TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP)
                {   // If this is too close to the close, then use the latest time allowed
                    strategy.TimeStopMinutesAfterOpen = 390 - TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP;
                }
            }
            else                                                                             //Exit duration after entry
            {
                strategy.TimeStopType = TradeTimeStopType.TimeAfterSignal;
                strategy.TimeStopDuration = node3.Property("EXIT_TIME_MINUTES_AFTER", 0);
            }

            // stops and profit targets
            bool exitPercent = node3.Property("RDO_BY_AT_LEAST_PERCENT", false);
            if (node3.Property("CHK_STOP_LOSS", false))
            {
                bool useSmartStop = node3.Property("USE_STOP_LOSS_FILTER", false);  // Check if using a SmartStop
                string stopLossFilter = node3.Property("STOP_LOSS_FILTER", "SmartStopD");
                if (useSmartStop)
                {
                    strategy.StopLossType = TradeStopLossType.TriggerFilter;
                    strategy.StopLossFilter = stopLossFilter;
                }
                else if (exitPercent)
                {  // percentage stop loss
                    strategy.StopLossType = TradeStopLossType.Percent;
                }
                else
                {  // regular stop loss
                    strategy.StopLossType = TradeStopLossType.Price;
                }
                // The offset is read whatever the type, including for a filter stop, and it
                // defaults to 0.
                strategy.StopLossOffset = (decimal)node3.Property("TXT_STOP_LOSS", 0.0);
            }
            else
            {
                strategy.StopLossType = TradeStopLossType.None;
            }
            if (node3.Property("CHK_PROFIT_TARGET", false))
            {
                bool useSmartStop = node3.Property("USE_PROFIT_TARGET_FILTER", false);
                string targetFilter = node3.Property("PROFIT_TARGET_FILTER", "SmartStopD");
                if (useSmartStop)
                {
                    strategy.TargetType = TradeStopLossType.TriggerFilter;
                    strategy.TargetFilter = targetFilter;
                }
                else if (exitPercent)
                {  // percentage profit target
                    strategy.TargetType = TradeStopLossType.Percent;
                }
                else
                {  // regular profit target
                    strategy.TargetType = TradeStopLossType.Price;
                }
                strategy.TargetOffset = (decimal)node3.Property("TXT_PROFIT_TARGET", 0.0);
            }
            else
            {
                strategy.TargetType = TradeStopLossType.None;
            }

            // exits
            if (node3.Property("RDO_EXIT_COND_ANOTHER_ALERT", false))   // exit with alert
            {
                strategy.ExitAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(node3.Property("EXIT_CONDITION", ""), false);
            }
            else if (node3.Property("RDO_EXIT_COND_PERCENT", false))   // exit with percent - want this as a trailing stop
            {
                strategy.TrailingStopType = TradeStopLossType.Percent;
                strategy.TrailingStopOffset = (decimal)node3.Property("TXT_EXIT_COND_PERCENT", 0.0);
            }

            return strategy;
        }
    }
}
