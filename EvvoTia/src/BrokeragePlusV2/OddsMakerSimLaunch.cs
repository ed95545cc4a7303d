using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using OddsMakerV2 = CyleNia.TIProGUI.OddsMakerV2;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Runs an OddsMaker strategy as simulated trading in Brokerage Plus ver2: the strategy is added to the
    /// shared engine's Strategies and switched on on a TI Simulated Trading account.
    /// </summary>
    internal static class OddsMakerSimLaunch
    {
        /// <summary>How long to wait for the sim accounts to arrive before answering anyway.</summary>
        private const int WaitMilliseconds = 20000;
        private const int PollMilliseconds = 250;

        /// <summary>The sim account launches prefer when the user hasn't chosen one.</summary>
        internal const string PaperTradingName = "TI Paper Trading";

        private const string ClassicOpen =
            "Close Brokerage Plus (classic) first: the strategy runs in Brokerage Plus ver2, and the two can't be open together.";

        /// <summary>
        /// Every connected simulated-trading account, with the one a launch would pick when left alone.
        /// Connects simulated trading if needed and waits a moment for the accounts to arrive.
        /// </summary>
        public static void ListAccounts(IConnectionMaster connectionMaster, Action<OddsMakerV2.OmSimAccounts> done)
        {
            if (done == null)
                return;
            if (ClassicIsOpen())
            {
                done(new OddsMakerV2.OmSimAccounts { Error = ClassicOpen });
                return;
            }
            var engine = BrokeragePlusV2Engine.Shared(connectionMaster);
            engine.ConnectSimulatedTrading();
            WaitForSim(engine, () =>
            {
                var result = new OddsMakerV2.OmSimAccounts();
                var root = DefaultAccount(engine);
                // The default account sorts first, the rest by name ignoring case.
                foreach (var account in SimAccounts(engine).OrderBy(a => a == root ? 0 : 1).ThenBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    result.Accounts.Add(new OddsMakerV2.OmSimAccount
                    {
                        Name = account.Name,
                        IsDefault = account == root,
                    });
                }
                done(result);
            });
        }

        /// <summary>
        /// Adds the OddsMaker's strategy to the engine's Strategies and switches it on on a TI Simulated
        /// Trading account - the one the user picked, else the default one - sized as the launch says.
        /// </summary>
        public static void Start(IConnectionMaster connectionMaster, OddsMakerV2.OmSimLaunch launch,
                                 Action showWindow)
        {
            if (launch == null)
                return;
            if (ClassicIsOpen())
            {
                Finish(launch, false, false, ClassicOpen);
                return;
            }
            var engine = BrokeragePlusV2Engine.Shared(connectionMaster);

            // Only the first parsed strategy is used; an empty result ends the launch with an
            // error.
            var parsed = engine.Strategies.FromCloudItem(launch.ToCloudItem());
            var strategy = parsed.FirstOrDefault();
            if (strategy == null)
            {
                Finish(launch, false, false, "Brokerage Plus could not read the strategy's settings.");
                return;
            }
            if (string.IsNullOrWhiteSpace(strategy.Name) && !string.IsNullOrWhiteSpace(launch.Name))
                strategy.Name = launch.Name;
            strategy.PositionSizing = launch.SizeByDollars ? TradePositionSizing.Dollars : TradePositionSizing.Fraction;
            // SizeValue is a double converted to decimal; with a value outside decimal's range
            // this conversion throws.
            strategy.PositionSizeValue = (decimal)launch.SizeValue;

            engine.ConnectSimulatedTrading();
            if (showWindow != null)
                showWindow();
            BrokeragePlusV2View.Existing?.ShowStrategies();

            // The sim accounts may arrive a moment after connecting, so wait for them before choosing one.
            WaitForSim(engine, () => Place(engine, strategy, ChosenAccount(engine, launch.AccountName), launch));
        }

        // ------------------------------------------------------------------ accounts

        private static bool ClassicIsOpen()
        {
            return Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed);
        }

        internal static void WaitForSim(BrokeragePlusV2Engine engine, Action then)
        {
            // Already connected accounts run the action straight away, without a timer.
            if (SimAccounts(engine).Any())
            {
                then();
                return;
            }
            int waited = 0;
            // A Windows Forms timer ticks on the UI thread, so the action runs there like the
            // immediate case.
            var timer = new Timer { Interval = PollMilliseconds };
            timer.Tick += (s, e) =>
            {
                waited += PollMilliseconds;
                // Stops once an account appears or after 20000 ms (80 ticks of 250 ms); the action
                // runs either way and gets a null account if none came.
                if (!SimAccounts(engine).Any() && waited < WaitMilliseconds)
                    return;
                timer.Stop();
                timer.Dispose();
                then();
            };
            timer.Start();
        }

        private static List<Account> SimAccounts(BrokeragePlusV2Engine engine)
        {
            return engine.AccountsList.Where(a => StrategyOrderGateway.IsSimAccount(a) && a.Broker.IsConnected()).ToList();
        }

        /// <summary>The sim account to use when the launch hasn't chosen one: the one whose UserAccountId is 0,
        /// else "TI Paper Trading", else the first connected sim account.</summary>
        private static Account DefaultAccount(BrokeragePlusV2Engine engine)
        {
            var sims = SimAccounts(engine);
            // The fallbacks are tried in order: UserAccountId 0, then the name ignoring case, then
            // the first connected sim account.
            return sims.FirstOrDefault(a => a.UserAccountId == 0)
                ?? sims.FirstOrDefault(a => string.Equals(a.Name, PaperTradingName, StringComparison.OrdinalIgnoreCase))
                ?? sims.FirstOrDefault();
        }

        /// <summary>The launch's chosen account when it's one of the connected sim accounts, else the default.</summary>
        private static Account ChosenAccount(BrokeragePlusV2Engine engine, string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                // The name must match exactly, including case; an unmatched name silently falls
                // back to the default.
                var chosen = SimAccounts(engine).FirstOrDefault(a => a.Name == name);
                if (chosen != null)
                    return chosen;
            }
            return DefaultAccount(engine);
        }

        private static void Place(BrokeragePlusV2Engine engine, TradingStrategy strategy, Account sim,
                                  OddsMakerV2.OmSimLaunch launch)
        {
            if (sim != null)
                strategy.Account = sim;
            // The strategy is added even without an account, so the user can finish setting it up
            // in Strategies.
            engine.Strategies.Add(strategy);

            if (sim == null)
            {
                engine.Note("Strategy '" + strategy.Name + "' added from the OddsMaker, not started: TI Simulated Trading did not connect.");
                Finish(launch, true, false, "Added to Brokerage Plus, but not started: TI Simulated Trading did not connect. Connect it, choose the account in Strategies, and switch the strategy on.");
                return;
            }
            // Enable repeats every permission check, so being added does not guarantee that
            // trading started.
            string whyNot = engine.StrategyRunner.Enable(strategy);
            if (whyNot != null)
            {
                engine.Note("Strategy '" + strategy.Name + "' added from the OddsMaker, not started: " + whyNot);
                Finish(launch, true, false, "Added to Brokerage Plus, but not started: " + whyNot);
                return;
            }
            engine.Note("Strategy '" + strategy.Name + "' added from the OddsMaker and started on " + sim.Name + " (simulated). It trades when its alerts fire.");
            Finish(launch, true, true, "SIM trading started in Brokerage Plus on " + sim.Name + ". It places simulated trades when the alerts fire.");
        }

        private static void Finish(OddsMakerV2.OmSimLaunch launch, bool added, bool started, string message)
        {
            if (launch.Done != null)
                launch.Done(new OddsMakerV2.OmSimLaunchResult { Added = added, Started = started, Message = message });
        }
    }
}
