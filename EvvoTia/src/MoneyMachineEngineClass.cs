using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData.Interfaces;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.RealTimeStockRace;

namespace EvvoTia
{
    public class MoneyMachineEngineClass
    {
        private static MoneyMachineEngineClass _shared;  // MoneyMachineEngineClass is a singleton.  This is the one instance.
        private static readonly object _sharedLock = new object();  // We need to protect _shared from being accessed by more than one thraad.
        private readonly IConnectionMaster _connectionMaster;

        public static MoneyMachineEngineClass Shared(IConnectionMaster connectionMaster)
        {
            lock (_sharedLock)
            {
                return _shared ?? (_shared = new MoneyMachineEngineClass(connectionMaster));
            }
        } // public static MoneyMachineEngineClass Shared(IConnectionMaster connectionMaster)

        public static MoneyMachineEngineClass Existing
        {
            get
            {
                lock (_sharedLock)
                {
                    return _shared;
                }
            }
        }

        private readonly List<MoneyMachineSessionClass> _moneyMachineSessionList = new List<MoneyMachineSessionClass>(); // a list of MoneyMachineSessionClass, one per account
        // list is protected with a  lock.

        private MoneyMachineEngineClass(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }  // private MoneyMachineEngineClass(IConnectionMaster connectionMaster)

        public List<MoneyMachineSessionClass> Sessions
        {
            get
            {
                lock (_moneyMachineSessionList)
                {
                    return _moneyMachineSessionList.ToList();
                }
            }
        } // public List<MoneyMachineSessionClass> Sessions

        public string StartMoneyMachineSession(MoneyMachineSettingsClass moneyMachineSettings, IMoneyMachineHost host,
                                               IMoneyMachineRace realTimeStockRaceForm = null,
                                               MoneyMachineEnvironment environment = null,
                                               List<MoneyMachineSettingsClass> alsoArmed = null)
        {
            MoneyMachineSessionClass session;
            lock (_moneyMachineSessionList)
            {
                // A session is keyed by account id plus broker code; the same account id at a
                // different broker gets its own session.
                session = _moneyMachineSessionList.Find(x=>x.MoneyMachineSettings.UserAccountId == moneyMachineSettings.UserAccountId && x.MoneyMachineSettings.BrokerInternalCode == moneyMachineSettings.BrokerInternalCode);
                if (session == null)
                {
                    MoneyMachineSessionClass moneyMachineSessionClass = new MoneyMachineSessionClass(_connectionMaster, host,
                                                                                                     moneyMachineSettings, environment);
                    _moneyMachineSessionList.Add(moneyMachineSessionClass);
                    // hand the co-live set to the fresh session BEFORE it starts.
                    moneyMachineSessionClass.AlsoArmed = alsoArmed;
                    return moneyMachineSessionClass.StartAutoTrading(realTimeStockRaceForm);
                }
            }
            // This check and the re-arm below run outside the list lock, so another thread can
            // change the same session between the lookup and here.
            if (session.AutoTradingRunning)
            {
                // a running session exists for this account. Never start
                // a second one. Arm-now instead:
                // hot-apply the new selection onto the live session.
                if (!session.ArmNow(moneyMachineSettings, null, out string armError))
                {
                    // The caller gets a text result, not an exception; "notarmed: " is followed by
                    // the reason ArmNow gave.
                    return "notarmed: " + armError;
                }
                return "armed";
            }
            // Session exists but is not running: re-arm it
            // with the new settings through the same full path.
            session.MoneyMachineSettings = moneyMachineSettings;
            session.Host = host;
            session.AdoptEnvironment(environment);
            // hand over the co-live sibling set.
            session.AlsoArmed = alsoArmed;
            // Clearing TimoLiveByChoice before StartAutoTrading keeps a restarted session from
            // carrying over that flag from its earlier run.
            session.TimoLiveByChoice = false; // starting genuinely live trading
            return session.StartAutoTrading(realTimeStockRaceForm);
        } // public string StartMoneyMachineSession(MoneyMachineSettingsClass moneyMachineSettings, IMoneyMachineHost host, IMoneyMachineRace realTimeStockRaceForm = null, MoneyMachineEnvironment environment = null, List<MoneyMachineSettingsClass> alsoArmed = null)
        
        public void StopMoneyMachineSessions(IMoneyMachineHost host, bool forcedStop = false)
        {
            // For returns a copy, so stopping sessions here does not hold the list lock and cannot
            // clash with changes to the list.
            foreach (MoneyMachineSessionClass session in For(host))
            {
                session.StopAutoTrading( forcedStop);
            } // foreach (MoneyMachineSessionClass session in For(host))

            // The chart position markers are shared by all hosts, so they are cleared only when no
            // session on any host is still running.
            if (AnyRunning)
                return;

            // The count is taken once, and each pass removes the first entry only if one is left,
            // so the loop never removes from an empty list even if other code shrinks it
            // meanwhile.
            int count = GuiEnvironment.MoneyMachineChartPositionDataList.Count;
            for (int i = 0; i < count; i++){
                if (GuiEnvironment.MoneyMachineChartPositionDataList.Count > 0) 
                    GuiEnvironment.MoneyMachineChartPositionDataList.RemoveAt(0);
            }
        } // public void StopMoneyMachineSessions(IMoneyMachineHost host, bool forcedStop = false)

        /// <summary>
        /// Only the timer is stopped; sessions stay in the list and keep their settings.
        /// </summary>
        public void StopMoneyMachineSessionsAutoTradingTimer(IMoneyMachineHost host)
        {
            foreach (MoneyMachineSessionClass moneyMachineSessionClass in For(host))
            {
                moneyMachineSessionClass.StopAutoTradingTimer();
            } // foreach (MoneyMachineSessionClass moneyMachineSessionClass in For(host))
        } // public void StopMoneyMachineSessionsAutoTradingTimer(IMoneyMachineHost host)

        /// <summary>
        /// A null host selects every session; otherwise a session matches only if it holds this
        /// exact host object, not merely an equal one.
        /// </summary>
        private List<MoneyMachineSessionClass> For(IMoneyMachineHost host)
        {
            lock (_moneyMachineSessionList)
            {
                return _moneyMachineSessionList.Where(x=>host == null || ReferenceEquals(x.Host, host)).ToList();
            }
        } // private List<MoneyMachineSessionClass> For(IMoneyMachineHost host)

        public MoneyMachineSessionClass GetSessionByUserAccountID(int userAccountID, string brokerInternalCode)
        {
            lock (_moneyMachineSessionList)
            {
                return _moneyMachineSessionList.Find(x=>x.MoneyMachineSettings.UserAccountId == userAccountID && x.MoneyMachineSettings.BrokerInternalCode == brokerInternalCode);
            }
        } // public MoneyMachineSessionClass GetSessionByUserAccountID(int userAccountID, string brokerInternalCode)
        public bool IsRunningOnAccount(int userAccountID, string brokerInternalCode)
        {
            // An account with no session counts as not running.
            return GetSessionByUserAccountID(userAccountID, brokerInternalCode)?.AutoTradingRunning ?? false;
        } // public bool IsRunningOnAccount(int userAccountID, string brokerInternalCode)

        /// <summary>
        /// Sessions makes a copy under the lock, so AutoTradingRunning is read outside the lock and
        /// the answer may already be out of date when returned.
        /// </summary>
        public bool AnyRunning => Sessions.Any(x => x.AutoTradingRunning);

        // true while any running session trades off price alerts for entry.
        public bool AnyRunningUsingPriceAlerts => Sessions.Any(x => x.AutoTradingRunning && x.MoneyMachineSettings.UsePriceAlertsForEntry);
    } // public class MoneyMachineEngineClass
} // namespace EvvoTia
