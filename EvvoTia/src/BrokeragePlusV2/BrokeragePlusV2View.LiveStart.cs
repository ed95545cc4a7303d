/*
 * Lets a conversational robot and the Money Machine panel start or move automated trading into a
 * chosen account, with extra gates when that account is live. Account lookups find a row by name,
 * treat a live broker as usable only while connected, and build account labels for messages.
 * TimoSwitchPlan asks TimoAccountSwitch to judge a move. TimoSwitchTo then parks the old session
 * as guard-only, resumes or launches a session in the target, announces the move and may stop the
 * old session. MmStartRobot runs the hero and plan start checks, refusing through MmHeroRefuse,
 * then launches a paper account directly or shows a real-money card whose button launches. The
 * shared fields _mmStartFromPlan, _mmHeroSeveral and _mmHeroCard decide where refusals and results
 * appear, so the entry points set them before MmStartRobot runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the row for a live account the robot may use. It returns null for an empty or
        /// hidden name, and also when the name matches only a paper account, a row without a
        /// broker, or a live broker that is disconnected (BrokerUp). If names repeat, the first
        /// match in Accounts wins.
        /// </summary>
        private AccountRowViewModel TimoLiveAccount(string name)
        {
            if (string.IsNullOrEmpty(name) || TimoAccountSwitch.Hidden(name))
            {
                return null;
            }
            return Accounts.FirstOrDefault((AccountRowViewModel a) => a?.Model?.Broker != null && a.Name == name
                                                                      && BrokerUp(a.Model.Broker) && MoneyMachineLossLimits.IsLive(a.Model.Broker.InternalCode()));
        }

        /// <summary>
        /// Builds the confirmation wording for a live start with no current session, so the
        /// from-label is null and the held and working counts are zero. A size of zero or less
        /// falls back to the Smart momentum plan's PositionSize: sizeDollars 0 with a plan size of
        /// 500 shows 500. The result is trimmed of surrounding whitespace.
        /// </summary>
        internal static string TimoLiveStartText(string account, int sizeDollars, int maxAtOnce)
        {
            MoneyMachineSettingsClass plan = TimoFullAuto.MomentumPlan(TimoStyle.Smart);
            return TimoAccountSwitch.ConfirmText(TimoAccountLabel(account), null, 0, 0,
                sizeDollars > 0 ? sizeDollars : plan.PositionSize,
                TimoFullAuto.MaxAtOnce(maxAtOnce, TimoStyle.Smart), plan.DailyLossHardStopDollars).Trim();
        }

        /// <summary>
        /// Produces the account name shown to the user. A missing engine, account or broker falls
        /// back to Privacy.ShownName of the raw name, and privacy-hidden accounts use the account
        /// overload. Otherwise Display gets the broker name, the live flag and whether more than
        /// one account shares the broker code. Any exception returns the raw name unchanged.
        /// </summary>
        internal static string TimoAccountLabel(string accountName)
        {
            try
            {
                BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
                // The lookup and the count below both work on this one list; a missing engine
                // gives an empty list, which leads to the fallback label.
                List<Account> accounts = engine?.AccountsList?.ToList() ?? new List<Account>();
                Account account = accounts.FirstOrDefault((Account x) => x != null && x.Name == accountName);
                IBroker broker = account?.Broker;
                if (broker == null) return Privacy.ShownName(accountName);
                if (Privacy.IsNameHidden(account)) return Privacy.ShownName(account);
                string code = broker.InternalCode();
                bool live = MoneyMachineLossLimits.IsLive(code);
                // The count includes this account itself, so a value of 2 means another account
                // shares the broker, and Display is told the label is not unique.
                int sameBroker = accounts.Count((Account x) => x?.Broker != null && x.Broker.InternalCode() == code);
                return TimoAccountSwitch.Display(broker.Name(), accountName, live, sameBroker > 1);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return accountName;
            }
        }

        /// <summary>
        /// Returns true for a paper broker whatever its connection state, and for a live broker
        /// only while it is connected; an exception from the broker counts as down, so callers skip
        /// that account.
        /// </summary>
        private static bool BrokerUp(IBroker broker)
        {
            try
            {
                return !MoneyMachineLossLimits.IsLive(broker.InternalCode()) || broker.IsConnected();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
        }

        // Connects a broker that is known but not connected yet.
        internal static string TimoConnectBroker(string code)
        {
            // Looks the broker up by internal code on the existing engine, and each branch returns
            // a sentence for the user.
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            IBroker broker = engine?.BrokerByCode(code);
            if (broker == null)
            {
                return "I can't find that broker - open Brokerage Plus once so it loads.";
            }
            string name = broker.Name();
            if (broker.IsConnected())
            {
                return name + " is already connected - pick its account from Switch account.";
            }
            // Only a known, unconnected broker reaches BeginConnect; the method returns at once
            // without waiting for the connection to finish.
            engine.BeginConnect(broker);
            return "Connecting " + name + ". If it asks, sign in on the page that opens and type the code it gives you into the box. Once it's "
                   + "connected, its account shows up under Switch account.";
        }

        internal bool TimoIsLiveAccount(string accountName)
        {
            // Unlike TimoLiveAccount, this ignores hidden names and connection state: any row with
            // a broker whose code is live counts.
            AccountRowViewModel a = Accounts.FirstOrDefault(x => x?.Model?.Broker != null && x.Name == accountName);
            return a != null && MoneyMachineLossLimits.IsLive(a.Model.Broker.InternalCode());
        }

        /// <summary>
        /// Decides whether a move to toAccount is allowed and what it involves, without changing
        /// anything. It refuses when there is no robot session, or when no row matches a visible
        /// target with a broker that is paper or connected. Otherwise For gets the current account
        /// and whether it is live, its held and working counts, the target and whether it is live,
        /// and whether TimoGuardingIn finds a session in the target.
        /// </summary>
        internal TimoAccountSwitch.Plan TimoSwitchPlan(string toAccount)
        {
            MoneyMachineSessionClass session = TimoSession();
            if (session == null)
            {
                return new TimoAccountSwitch.Plan { Refused = "TIGmo isn't driving." };
            }
            AccountRowViewModel target = Accounts.FirstOrDefault(a => a?.Model?.Broker != null && a.Name == toAccount
                                                                     && BrokerUp(a.Model.Broker) && !TimoAccountSwitch.Hidden(a.Name));
            if (target == null)
            {
                return new TimoAccountSwitch.Plan { Refused = "I can't see " + toAccount + " - is it connected?" };
            }
            return TimoAccountSwitch.For(session.Account?.Name,
                MoneyMachineLossLimits.IsLive(session.MoneyMachineSettings?.BrokerInternalCode),
                session.HeldPositionCount, session.WorkingEntryCount,
                target.Name, MoneyMachineLossLimits.IsLive(target.Model.Broker.InternalCode()),
                TimoGuardingIn(target.Name) != null);
        }

        // The question for moving to a live account, built from the move it would make.
        internal string TimoLiveConfirmText(string toAccount, int sizeDollars)
        {
            // Unlike TimoLiveStartText, this includes the current session's account label and its
            // held and working counts (zero when there is no session). It also takes max positions
            // straight from plan.MaxSymbolPositions rather than TimoFullAuto.MaxAtOnce.
            MoneyMachineSessionClass session = TimoSession();
            MoneyMachineSettingsClass plan = TimoFullAuto.MomentumPlan(TimoStyle.Smart);
            return TimoAccountSwitch.ConfirmText(TimoAccountLabel(toAccount), TimoAccountLabel(session?.Account?.Name),
                session?.HeldPositionCount ?? 0, session?.WorkingEntryCount ?? 0,
                sizeDollars > 0 ? sizeDollars : plan.PositionSize, plan.MaxSymbolPositions, plan.DailyLossHardStopDollars);
        }

        // Moves the robot to another of the user's connected accounts.
        internal Tuple<bool, string> TimoSwitchTo(string toAccount, bool liveConfirmed, MmEntryMode mode,
                                                  IList<string> manage = null)
        {
            // Returns (success, message). It re-plans the move and requires liveConfirmed when the
            // plan asks for it. It then marks the old session guard-only and either resumes the
            // target's waiting session or launches a new one. Each refusal after the guard flag is
            // set resets old.TimoGuardOnly to false before returning.
            TimoAccountSwitch.Plan plan = TimoSwitchPlan(toAccount);
            if (plan.Refused != null) return Tuple.Create(false, plan.Refused);
            if (plan.ConfirmLive && !liveConfirmed)
            {
                return Tuple.Create(false, "Moving to a live account needs your OK first.");
            }
            MoneyMachineSessionClass old = TimoSession();
            // Looks the target row up again by plan.To; its broker code is used below to find the
            // newly launched session.
            AccountRowViewModel to = Accounts.First(a => a?.Model?.Broker != null && a.Name == plan.To);
            string code = to.Model.Broker.InternalCode();
            // Counts, size and side are captured before anything changes, so the departure and
            // arrival messages describe the state at the moment of the move.
            int holding = old.HeldPositionCount;
            int waiting = old.WorkingEntryCount;
            // headroom is the old session's position size, or 1000 when it is unset or not
            // positive; a session sized at 2500 seeds the new plan with 2500.
            int headroom = old.MoneyMachineSettings?.PositionSize > 0 ? old.MoneyMachineSettings.PositionSize
                                                                      : 1000;
            bool shortSide = old.TimoShortSide;
            bool rememberSide = old.MoneyMachineSettings?.TimoTideSide ?? false;
            // Set before the new session starts; the search for the new session below skips any
            // session with this flag.
            old.TimoGuardOnly = true;
            MoneyMachineSessionClass fresh;
            // When the plan says to resume, the session TimoGuardingIn finds in the target is
            // reused by clearing its guard-only flag instead of launching a new one.
            if (plan.ResumeTarget)
            {
                fresh = TimoGuardingIn(plan.To);
                fresh.TimoGuardOnly = false;
            }
            else
            {
                // A session already running in the target blocks only a live move; for a paper
                // target the launch goes ahead.
                MoneyMachineSessionClass busy = RunningIn(plan.To);
                if (busy != null && plan.ToLive)
                {
                    old.TimoGuardOnly = false;
                    return Tuple.Create(false, "A Money Machine is already running in "
                                       + plan.To + " - I won't share a live account. Stop it first.");
                }
                // Builds the new settings from the target row, the carried-over size, the plan's
                // AdoptOpen flag, the entry mode and whether the market is in extended hours now.
                // It also returns the armed strategies to launch alongside.
                MoneyMachineSettingsClass seed = TimoMomentumPlanFor(to, headroom, plan.AdoptOpen, mode,
                    TimoMarket.Extended(TimoPhaseNow()), out List<MoneyMachineSettingsClass> armed,
                    out TimoLineup started);
                // The live-start guard is asked only for a live target; its refusal is wrapped
                // into the reply with a closing full stop.
                string refusalE2 = plan.ToLive ? LiveStartGuard.Refuse(seed, to.Model) : null;
                if (refusalE2 != null)
                {
                    old.TimoGuardOnly = false;
                    return Tuple.Create(false, "I didn't move: " + refusalE2 + ".");
                }
                // Copies the side choice to the target account using the old session's short flag.
                // The time comes from the source account's record for today if there is one,
                // otherwise from the current time. Errors here are swallowed so they cannot stop
                // the move.
                if (rememberSide)
                {
                    try
                    {
                        KeyValuePair<bool, DateTime>? today = TimoPlayLog.SideToday(plan.From);
                        TimoPlayLog.RecordSide(plan.To, shortSide, today.HasValue ? today.Value.Value : DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
                // The seed is flagged as a live start exactly when the target is live, before it
                // is launched.
                seed.TimoLiveStart = plan.ToLive;
                string launched = LaunchMoneyMachine(seed, to, armed);
                if ("started" != launched && "pendingstart" != launched && "armed" != launched)
                {
                    old.TimoGuardOnly = false;
                    return Tuple.Create(false, "I didn't move: " + Explain(launched));
                }
                // Finds the new session by the target's user account id and broker code among
                // registered sessions that are not guard-only; if none matches, or Register is
                // null, fresh stays null and the steps below skip it.
                fresh = (Register?.Sessions ?? new List<MoneyMachineSessionClass>()).FirstOrDefault(s => s?.MoneyMachineSettings != null
                    && !s.TimoGuardOnly                          // a session that was only holding a spot does not count
                    && s.MoneyMachineSettings.UserAccountId == to.UserAccountId
                    && s.MoneyMachineSettings.BrokerInternalCode == code);
            }
            if (fresh != null) fresh.TimoLiveByChoice = plan.ToLive;
            // Hands the names in manage to the new session only when one was found and the list is
            // not empty.
            if (fresh != null && manage != null && manage.Count > 0) fresh.TimoTakeOverSoon(manage);
            // The old session announces its departure before it may be stopped, using the counts
            // captured earlier.
            old.TimoSay(TimoAccountSwitch.Left(plan, holding, waiting));
            // The old session is stopped only when the plan says so; otherwise it is left with its
            // guard-only flag set.
            if (plan.StopFrom)
            {
                old.StopAutoTrading(false);
                RefreshMoneyMachine();
            }
            // The arrival text mentions the short side only when side memory was on and the old
            // session was short; the same text goes to the new session and back to the caller.
            string says = TimoAccountSwitch.Arrived(plan, holding, waiting, rememberSide && shortSide);
            fresh?.TimoSay(says);
            RefreshMoneyMachine();
            return Tuple.Create(true, says);
        }

        private void MmHeroStart()
        {
            // Clearing the plan flag makes refusals and results show on the hero card; the symbol
            // comes from the hero's text box through MmRiskExample.CleanSymbol.
            _mmStartFromPlan = false;
            MmStartRobot(MmRiskExample.CleanSymbol(_mmHeroSymbol?.Text));
        }

        private void MmPlanStart()
        {
            // From the plan view, refusals become toasts, several-at-once is on whenever the saved
            // settings allow more than one position, and the symbol is the one the visual view
            // shows, or null when it shows none.
            _mmStartFromPlan = true;
            _mmHeroSeveral = Ver2MoneyMachineSettingsOrDefaults.MaxSymbolPositions > 1;
            MmStartRobot(MmVisOnSymbol ? _mmVisSymbol : null);
        }

        /// <summary>
        /// Runs the start checks in order and stops at the first failure through MmHeroRefuse. The
        /// checks are: a symbol in single-stock mode, a selected account with a broker, no robot
        /// already on that account, a strategy for several-at-once, a typed size for live accounts,
        /// no blocking reasons, a successful save, and the live-start guard. A live account then
        /// goes to the real-money card, while a paper account launches directly.
        /// </summary>
        private void MmStartRobot(string symbol)
        {
            // Clears any earlier hero message so only this attempt's refusal is shown.
            _mmHeroSay = null;
            if (!_mmHeroSeveral && symbol == null)
            {
                MmHeroRefuse("Tell me which stock first.");
                return;
            }
            // The combo's selected item is compared as a string; with no selection or no matching
            // row, row is null and the refusal below runs.
            AccountRowViewModel row = Accounts.FirstOrDefault(a => a.Name == _mmAccount?.SelectedItem as string);
            if (row?.Model?.Broker == null)
            {
                MmHeroRefuse("Pick an account for me to trade in first.");
                return;
            }
            // Never start a second robot on an account that is already being traded.
            bool? working = Register?.IsRunningOnAccount(row.UserAccountId, row.Model.Broker.InternalCode());
            // A null Register makes working null, which does not block the start.
            if (working == true)
            {
                MmHeroRefuse("I'm already trading in " + MmAccountShown(row) + ". Stop me there first, then set me loose again.");
                return;
            }
            // Only the hero path writes its card fields into the settings at this point; the plan
            // path skips this step.
            if (!_mmStartFromPlan)
            {
                MmHeroWrite();
            }
            MoneyMachineSettingsClass settings = Ver2MoneyMachineSettingsOrDefaults;
            if (_mmHeroSeveral)
            {
                // If the settings are in one-stock form, the strategy saved before one-stock mode
                // is read back from JSON and restored; a missing or unreadable saved value refuses
                // the start.
                if (MmOneStock.IsOneStock(settings))
                {
                    MmOneStock.Kept saved = null;
                    try
                    {
                        saved = JsonConvert.DeserializeObject<MmOneStock.Kept>(
                            BrokeragePlusV2Settings.Instance.MmStrategyBeforeOneStock ?? "");
                    }
                    catch (Exception ex) { ex.ToString(); }
                    if (saved == null)
                    {
                        MmHeroRefuse("For several at once, tell me what to scan: pick a strategy under All settings.");
                        return;
                    }
                    MmOneStock.Restore(settings, saved);
                }
                if (!MmOneStock.HasStrategy(settings))
                {
                    MmHeroRefuse("For several at once, tell me what to scan: pick a strategy under All settings.");
                    return;
                }
            }
            else
            {
                // Single-stock mode rewrites the settings for this symbol. When Apply returns what
                // it replaced, that is stored as JSON so a later several-at-once start can restore
                // it.
                MmOneStock.Kept kept = MmOneStock.Apply(settings, symbol);
                if (kept != null)
                {
                    BrokeragePlusV2Settings.Instance.MmStrategyBeforeOneStock = JsonConvert.SerializeObject(kept);
                    BrokeragePlusV2Settings.Instance.Save();
                }
            }
            // A live position size must be typed by the user; paper accounts get a starter size.
            string code = row.Model.Broker.InternalCode();
            bool live = MoneyMachineLossLimits.IsLive(code);
            bool starterSize = false;
            // With a size of zero or less, a live account refuses. A paper account gets 1000 in
            // dollar sizing, and starterSize makes the success toast tell the user.
            if (settings.PositionSize <= 0)
            {
                if (live)
                {
                    MmHeroRefuse("Tell me how much to put in each trade first - it's the Risk tile on the plan.");
                    return;
                }
                settings.PositionSizingMode = GuiEnvironment.MMPositionSizing.Dollars;
                settings.PositionSize = 1000;
                starterSize = true;
            }
            List<string> hardBlocks = MmDefaults.WhyNotStart(settings, true);
            if (hardBlocks.Count > 0)
            {
                string first = hardBlocks[0];
                MmHeroRefuse("Before I can start, " + first + ".");
                return;
            }
            SaveVer2MoneyMachineSettings(settings);
            BrokeragePlusV2Settings.Instance.MmSettingsName = MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName);
            BrokeragePlusV2Settings.Instance.Save();
            // A single-stock start loads its symbol into the visual view unless the view already
            // shows that symbol.
            if (symbol != null && !_mmHeroSeveral)
            {
                if (symbol != _mmVisSymbol || !MmVisOnSymbol)
                {
                    MmVisLoadSymbol(symbol);
                }
            }
            // The rest of the start works on what Ver2MoneyMachineSettings returns after saving;
            // null stops the start.
            settings = Ver2MoneyMachineSettings;
            if (settings == null)
            {
                MmHeroRefuse("I couldn't save my settings, so I didn't start.");
                return;
            }
            // Ties the settings to the selected account before the entry seeding and the
            // live-start guard, which both see these values.
            settings.UserAccountId = row.UserAccountId;
            settings.BrokerInternalCode = code;
            SeedMoneyMachineEntrySettings(settings);
            string refusal = LiveStartGuard.Refuse(settings, row.Model);
            if (refusal != null)
            {
                MmHeroRefuse("I can't start yet: " + refusal + ".");
                return;
            }
            // A live account stops at the confirmation card; its Start trading button calls
            // MmHeroLaunch with these same arguments.
            if (live)
            {
                MmHeroShowRealMoneyCard(settings, row, symbol, starterSize);
                return;
            }
            MmHeroLaunch(settings, row, symbol, starterSize);
        }

        /// <summary>
        /// Shows a refusal where the start came from. The plan path leaves any card and shows a
        /// toast. The hero path stores the message in _mmHeroSay and goes back through
        /// MmHeroBackFromCard when the hero or a card is showing.
        /// </summary>
        private void MmHeroRefuse(string why)
        {
            if (_mmStartFromPlan)
            {
                if (_mmHeroCard != null)
                {
                    MmHeroBackFromCard();
                }
                MmVisToast(why);
                return;
            }
            _mmHeroSay = why;
            if (MmHeroShowing || _mmHeroCard != null)
            {
                MmHeroBackFromCard();
            }
        }

        private void MmHeroLaunch(MoneyMachineSettingsClass settings, AccountRowViewModel account, string symbol, bool starterSize)
        {
            // Final step of both paper and live starts. LiveStartGuard.Confirm can still decline
            // here, which returns from the card without launching.
            if (!LiveStartGuard.Confirm(OwnerWindow, settings, account.Model))
            {
                MmHeroBackFromCard();
                return;
            }
            // With several-at-once, the saved armed strategies that start are launched alongside;
            // otherwise an empty list is passed.
            List<MoneyMachineSettingsClass> alsoRunning = _mmHeroSeveral ? ArmRules.SavedArmsThatStart(Ver2ArmedStrategies)
                                                                         : new List<MoneyMachineSettingsClass>();
            string launched = LaunchMoneyMachine(settings, account, alsoRunning);
            if ("started" != launched && "pendingstart" != launched)
            {
                MmHeroRefuse("I didn't start: " + Explain(launched));
                return;
            }
            // For several stocks or no symbol, Math.Max keeps the count at least 1, so
            // MaxSymbolPositions 0 reads "up to 1 at a time"; otherwise the text is the symbol.
            string what = (_mmHeroSeveral || symbol == null) ? ("what my strategy finds, up to " + Math.Max(1, settings.MaxSymbolPositions) + " at a time") : symbol;
            _mmHeroStartedToast = ("pendingstart" == launched ? "I'm set to start on " : "I'm on it: trading ") + what + " in " + MmAccountShown(account) + "."
                    + (starterSize
                        ? " $" + 1000.ToString("N0", CultureInfo.InvariantCulture) + " a trade to start - change it on the Risk tile."
                        : "")
                    + " Stop me any time from the Money Machine row.";
            _mmHeroSay = null;
            // The plan path shows the toast at once and clears it; the hero path leaves it set,
            // puts the hero back in place of any card and hides the hero.
            if (_mmStartFromPlan)
            {
                MmHeroBackFromCard();
                MmVisToast(_mmHeroStartedToast);
                _mmHeroStartedToast = null;
                return;
            }
            if (_mmHeroCard != null) { _mmHeroCard = null; _mmVisualScroll.Content = _mmHero; }
            HideMmHero(true);
        }

        private void MmHeroShowRealMoneyCard(MoneyMachineSettingsClass settings, AccountRowViewModel account, string symbol, bool starterSize)
        {
            // Builds the real-money confirmation card and swaps it into the visual scroll viewer,
            // recording it in _mmHeroCard so refusals and Back know a card is up. Escape, Back and
            // the paper link all lead out of it.
            StackPanel card = new StackPanel { MaxWidth = OrdersCardsAt, Margin = new Thickness(TitleRow, TicketBarMaxHeight, TitleRow, BarFloor) };
            card.Focusable = true;
            card.FocusVisualStyle = null;
            AutomationProperties.SetAutomationId(card, "MmHeroRealMoney");
            var label = new TextBlock
            {
                Text = "REAL MONEY  ·  " + MmAccountShown(account),
                FontSize = NumberNeeds,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            label.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            card.Children.Add(label);
            // Null when neither the visual plan nor a per-trade dollar cap gives a figure; the
            // generic stop sentence is shown instead.
            decimal? most = MmHeroMostPerTrade(settings, symbol);
            var amount = new TextBlock
            {
                FontSize = PercentSlotWidth,
                FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, TightTitleRow, 0, 0),
                Text = most.HasValue ? "The most I can lose on " + ((_mmHeroSeveral || symbol == null) ? "a trade" : "this trade")
                                     + ": " + MmRiskPlan.Cash(most.Value)
                                     : "Every trade has a stop, so no trade can run away from you."
            };
            amount.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            card.Children.Add(amount);
            if (_mmHeroSeveral && settings.MaxSymbolPositions > 1)
            {
                card.Children.Add(MmHeroMuted("Up to " + settings.MaxSymbolPositions + " trades at a time.", 13.5, new Thickness(0, 8, 0, 0), true));
            }
            // A zero daily hard stop shows a prompt to add one instead of a loss figure.
            card.Children.Add(MmHeroMuted(settings.DailyLossHardStopDollars > decimal.Zero
                                              ? "If today goes badly, I stop for the day at -" + MmRiskPlan.Cash(settings.DailyLossHardStopDollars) + "."
                                              : "There's no daily limit yet. You can add one under Risk.", 13.5, new Thickness(0, 8, 0, 0), true));
            card.Children.Add(MmHeroMuted("I'll place the orders myself until you stop me, and you can stop me any time.", 13.5, new Thickness(0, 8, 0, 0), true));
            var go = new Button
            {
                Content = "Start trading",
                Style = (Style)FindResource("FlatButton"),
                FontSize = 14.5,
                FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(36, 9, 36, 10),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 24, 0, 0),
                Cursor = Cursors.Hand
            };
            go.SetResourceReference(Control.BackgroundProperty, "AccentBrush");
            go.SetResourceReference(Control.ForegroundProperty, "BgBrush");
            AutomationProperties.SetAutomationId(go, "MmHeroStartLive");
            go.Click += (s, e) =>
            {
                MmHeroLaunch(settings, account, symbol, starterSize);
            };
            card.Children.Add(go);
            // Prefers a connected simulated account whose name contains "Paper" in any case, else
            // any connected simulated account. The link appears only when that name is in the
            // account combo, because the handler selects it by name.
            AccountRowViewModel paper = Accounts.FirstOrDefault(a => a.IsConnected && a.IsSim && (a.Name ?? "").IndexOf("Paper", StringComparison.OrdinalIgnoreCase) >= 0)
                                        ?? Accounts.FirstOrDefault(a => a.IsConnected && a.IsSim);
            if (paper != null && _mmAccount != null && _mmAccount.Items.Contains(paper.Name))
            {
                var tryPaper = new TextBlock { Text = "Try it on paper first", FontSize = 12.5, Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 14, 0, 0) };
                tryPaper.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
                AutomationProperties.SetAutomationId(tryPaper, "MmHeroTryPaper");
                // Selects the paper account, drops the card, restores the view the start came from
                // and reruns the matching start entry point.
                tryPaper.MouseLeftButtonUp += (s, e) =>
                {
                    e.Handled = true;
                    _mmAccount.SelectedItem = paper.Name;
                    _mmHeroCard = null;
                    _mmVisualScroll.Content = _mmStartFromPlan ? _mmVisualRoot : (object)_mmHero;
                    if (_mmStartFromPlan)
                    {
                        MmPlanStart();
                    }
                    else
                    {
                        MmHeroStart();
                    }
                };
                card.Children.Add(tryPaper);
            }
            var back = new TextBlock { Text = "Back", FontSize = TightTitleRow, Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, TightTitleRow, 0, 0) };
            back.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            back.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                MmHeroBackFromCard();
            };
            card.Children.Add(back);
            card.KeyDown += (s, e) =>
            {
                if (Key.Escape == e.Key)
                {
                    MmHeroBackFromCard();
                    e.Handled = true;
                }
            };
            // The card is recorded before it is shown. Focus is deferred to Input priority and
            // taken only if the card is still the content, so Escape reaches the card's KeyDown
            // handler.
            _mmHeroCard = card;
            MmHeroCascade(card);
            _mmVisualScroll.ScrollToTop();
            _mmVisualScroll.Content = card;
            Dispatcher.BeginInvoke(new Action(() => { if (_mmVisualScroll.Content == card) card.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Clears the card and restores the starting view. The plan view is put back and refreshed,
        /// while the hero is rebuilt before being shown. If the viewer or hero is not built, only
        /// the card field is cleared.
        /// </summary>
        private void MmHeroBackFromCard()
        {
            _mmHeroCard = null;
            if (_mmStartFromPlan)
            {
                if (_mmVisualScroll != null)
                {
                    _mmVisualScroll.Content = _mmVisualRoot;
                    RefreshMmVisual();
                }
                return;
            }
            if (_mmVisualScroll == null || _mmHero == null)
            {
                return;
            }
            BuildMmHero(false);
            _mmVisualScroll.Content = _mmHero;
        }

        /// <summary>
        /// Worst loss per trade, rounded to whole dollars. The visual plan's risk counts only for a
        /// single-stock start on the symbol the view shows, with a stop and positive risk. A
        /// positive per-trade cap then keeps the smaller value: plan risk 182.6 and cap 150 give
        /// 150, plan risk 120.4 and cap 150 give 120.
        /// </summary>
        private decimal? MmHeroMostPerTrade(MoneyMachineSettingsClass settings, string symbol)
        {
            decimal? most = null;
            if (!_mmHeroSeveral && symbol != null && symbol == _mmVisSymbol && MmVisOnSymbol)
            {
                MmRiskPlan plan = MmVisPlan(settings);
                if (plan.HasStop && plan.Risk > decimal.Zero)
                {
                    most = plan.Risk;
                }
            }
            if (settings.MaxLossPerTradeDollars > decimal.Zero)
            {
                most = most.HasValue ? Math.Min(most.Value, settings.MaxLossPerTradeDollars) : settings.MaxLossPerTradeDollars;
            }
            return most.HasValue ? Math.Round(most.Value, 0) : (decimal?)null;
        }

        /// The money field, with an optional button beside it.
        internal static FrameworkElement MmAmountBox(FrameworkElement host, string initial,
                                                     Action<int> changed, Action<int> entered, string button)
        {
            // Lays out a "$" label, the text box and an optional button. changed fires on each
            // edit that parses, while a bad value turns the border IndianRed and skips the
            // callback. entered fires on Enter or a button click, and only for a value that
            // parses.
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock sign = new TextBlock { Text = "$", FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            sign.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            row.Children.Add(sign);
            TextBox box = new TextBox { Width = 96, FontSize = 14, Text = initial ?? "", VerticalContentAlignment = VerticalAlignment.Center };
            MmValueEditor.Dress(host, box);
            AutomationProperties.SetAutomationId(box, "MmAmount");
            // Kept after dressing so a corrected value can restore the usual border.
            Brush normalEdge = box.BorderBrush;
            row.Children.Add(box);
            box.TextChanged += (s, e) =>
            {
                int value;
                if (MmAmountValue(box.Text, out value))
                {
                    box.BorderBrush = normalEdge;
                    changed?.Invoke(value);
                }
                else
                {
                    box.BorderBrush = Brushes.IndianRed;
                }
            };
            box.KeyDown += (s, e) =>
            {
                int value;
                if (Key.Enter == e.Key && MmAmountValue(box.Text, out value))
                {
                    e.Handled = true;
                    entered?.Invoke(value);
                }
            };
            if (!string.IsNullOrEmpty(button))
            {
                Button go = new Button
                {
                    Content = button,
                    Style = (Style)host.FindResource("FlatButton"),
                    FontSize = 12.5,
                    FontWeight = FontWeights.SemiBold,
                    Padding = new Thickness(14, 4, 14, 5),
                    Margin = new Thickness(8, 0, 0, 0),
                    Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center
                };
                go.SetResourceReference(Control.BackgroundProperty, "AccentBrush");
                go.SetResourceReference(Control.ForegroundProperty, "BgBrush");
                go.Click += (s, e) =>
                {
                    int value;
                    if (MmAmountValue(box.Text, out value))
                    {
                        entered?.Invoke(value);
                    }
                };
                row.Children.Add(go);
            }
            return row;
        }

        private static bool MmAmountValue(string text, out int amount)
        {
            // Accepts whole dollars with thousands separators after "$" signs are removed and the
            // ends trimmed: "$1,500" gives 1500, while "12.5", "-3", an empty string and null all
            // fail.
            return int.TryParse((text ?? "").Replace("$", "").Trim(), NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amount)
                   && amount >= 0;
        }

        /// <summary>
        /// Visual is on unless the saved view equals the classic value; a missing settings instance
        /// counts as visual.
        /// </summary>
        private static bool MmVisualOn => MmViewClassic != (BrokeragePlusV2Settings.Instance?.MmSettingsView ?? MmViewVisual);

        private static MmFieldSourceMap MmSources()
        {
            // Parses the stored field-source map and lets it classify the current settings; when
            // Classify reports true, the map is saved.
            MmFieldSourceMap map = MmFieldSourceMap.Parse(BrokeragePlusV2Settings.Instance.MmFieldSource);
            if (map.Classify(Ver2MoneyMachineSettingsOrDefaults))
            {
                SaveMmSources(map);
            }
            return map;
        }

        private static void SaveMmSources(MmFieldSourceMap map)
        {
            string json = map.ToJson();
            // Skips writing when the JSON matches what is stored, so an unchanged map does not
            // trigger a settings save.
            if (json == BrokeragePlusV2Settings.Instance.MmFieldSource)
            {
                return;
            }
            BrokeragePlusV2Settings.Instance.MmFieldSource = json;
            BrokeragePlusV2Settings.Instance.Save();
        }

        private void MmNoteClassicEdit(string property, MoneyMachineSettingsClass after)
        {
            // Changes written by the visual view itself set _mmVisualWriting and are not recorded
            // as classic edits.
            if (_mmVisualWriting)
            {
                return;
            }
            // Classifies the new settings first, then notes which property the classic edit set,
            // then saves the map.
            MmFieldSourceMap map = MmFieldSourceMap.Parse(BrokeragePlusV2Settings.Instance.MmFieldSource);
            map.Classify(after);
            map.NoteEdit(property, after);
            SaveMmSources(map);
        }

        private FrameworkElement BuildMmViewSwitch()
        {
            // Two segment buttons call SetMmSettingsView with the visual or classic value. They
            // sit in a bordered container kept in _mmViewSwitch, with both buttons held in fields.
            StackPanel segments = new StackPanel { Orientation = Orientation.Horizontal };
            _mmViewVisualButton = MmSegment(MmViewVisual, "The sentence, the levels and a sample chart whose lines you drag.");
            _mmViewClassicButton = MmSegment(MmViewClassic, "Every setting, in the numbered sections 01-10.");
            _mmViewVisualButton.Click += (s, e) => SetMmSettingsView(MmViewVisual);
            _mmViewClassicButton.Click += (s, e) => SetMmSettingsView(MmViewClassic);
            segments.Children.Add(_mmViewVisualButton);
            segments.Children.Add(_mmViewClassicButton);
            _mmViewSwitch = new Border
            {
                Child = segments,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 4, 0, 2)
            };
            _mmViewSwitch.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            _mmViewSwitch.SetResourceReference(Border.BackgroundProperty, "InsetBrush");
            return _mmViewSwitch;
        }
    }
}
