using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.ModernTheme;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProGUI.ChartV2.Host;
using CyleNia.Extensions;
using CyleNia.TIProGUI.RealTimeStockRace;
using CyleNia.TIProGUI.OddsMakerV2;
using CyleNia.TIProGUI.TopListV2;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using EvvoTia.MarketMomentumV2;
using CyleNia.TIProGUI.TradeTicket;

namespace EvvoTia
{
    public class RobotInit : IMainInit
    {
        /// <summary>
        /// The day time-in-force token.
        /// </summary>
        const string DAY_TIF = "day";
        IMainProgram _mainProgram;
        public Robot _theRobot;
        /// <summary>
        /// The account a person last typed LIVE for, and when. While it is fresh,
        /// a second start or switch to the same account does not ask again. In
        /// memory only.
        /// </summary>
        string _timoLiveTypedAccount;
        DateTime _timoLiveTypedAt;
        /// <summary>
        /// The account a start is being made on, while TimoGo waits for it to take.
        /// </summary>
        string _timoGoingAccount;
        /// <summary>
        /// The toolbar panel, so the broker menu can drop down from it.
        /// </summary>
        System.Windows.Forms.Control _toolbarPanel;
        public static IList<object> GetExtensions(object mainProgram)
        {
            var extensions = new List<object>(1);
            var robot = new RobotInit((IMainProgram)mainProgram);
            extensions.Add(robot);
            return extensions;
        }
        string _mainDockPanelName = "MainDockForm";
        string _mainDockPanelTitle = "CyleNia Pro Dock";
        MmEntryMode _timoMode = MmEntryMode.Black;
        readonly static System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.Form, ArmableWindow>
            Described = new System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.Form, ArmableWindow>();
        private RobotInit(IMainProgram mainProgram)
        {
            _mainProgram = mainProgram;
        }
        void AddArmMenuItem()
        {
            foreach (TIFormType form in new[] { TIFormType.Type_Alert_V2, TIFormType.Race })
            {
                GuiEnvironment.AddExtraMenuItem(new TIToolStripMenuItem
                {
                    Text = "Money Machine strip",
                    TIFormType = form,
                    EnabledInLimitedMode = false,
                    Image = Properties.Resources.mm_icon,
                    ClickedCode = ShowArmWindow,
                });
            }
        }

        /// <summary>
        /// Turn the strip on, or off.
        /// </summary>
        void ShowArmWindow(TIToolStripMenuItem menuItem, Form form)
        {
            var described = Describe(form);
            if (described != null) MmStrip.Toggle(described);
        }

        /// <summary>
        /// Every two seconds, keep each open race's own Money Machine button
        /// hidden while a strip is on that race, and shown when none is.
        /// </summary>
        void WatchForRaceWindows()
        {
            var poll = new Timer();
            poll.Interval = 2000;
            poll.Tick += (s, e) =>
            {
                var races = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                    .Where(f => f is IMoneyMachineRace && !f.IsDisposed).ToList();
                foreach (var race in races) FitRaceWindow(race);
            };
            poll.Start();
        }

        static void FitRaceWindow(Form race)
        {
            var button = race.Controls.Find("btnLaunchMoneyMachine", true);
            if (button.Length == 0) return;
            var owned = race.Controls.OfType<MmStrip>().Any();
            if (button[0].Visible == !owned) return;
            button[0].Visible = !owned;
        }

        /// <summary>
        /// Describe an open alert, top-list or race window for the strip, or null
        /// for any other window.
        /// </summary>
        static ArmableWindow Describe(Form form)
        {
            var alerts = form as AlertForm;
            if (alerts != null)
                return new ArmableWindow
                {
                    Window = alerts,
                    Title = alerts.Text,
                    Config = alerts.GetConfigString(),
                    Kind = SourceKind.Alerts,
                    Stream = alerts.LiveAlerts,
                };
            var top = form as TopListForm;
            if (top != null)
                return new ArmableWindow
                {
                    Window = top,
                    Title = top.Text,
                    Config = top.GetConfigString(),
                    Kind = SourceKind.TopList,
                    SortWireName = top.SortWireName,
                };
            var alertsV2 = form as AlertWindowV2;
            if (alertsV2 != null)
                // Filled again whenever the window's scan changes.
                return Kept(alertsV2, described =>
                {
                    described.Title = alertsV2.Text;
                    described.Config = alertsV2.Config;
                    described.Kind = SourceKind.Alerts;
                    described.Stream = alertsV2.LiveAlerts;
                }, changed => alertsV2.ScanChanged += changed);
            var topV2 = form as TopListWindowV2;
            if (topV2 != null)
                return Kept(topV2, described =>
                {
                    described.Title = topV2.Text;
                    described.Config = topV2.StrategyConfig;
                    described.Kind = SourceKind.TopList;
                    described.SortWireName = topV2.ServerSortCode;
                }, changed => topV2.ScanChanged += changed);
            var race = form as IMoneyMachineRace;
            if (race != null) return new ArmableWindow
            {
                Window = form,
                Title = form.Text,
                Config = (form as RealTimeStockRaceForm)?.Config,
                Kind = SourceKind.Race,
            };
            return null;
        }

        /// <summary>
        /// One description per window, for a window that survives its scan changing.
        /// </summary>
        static ArmableWindow Kept(Form window, Action<ArmableWindow> fill,
            Action<Action> whenScanChanges)
        {
            ArmableWindow described;
            if (!Described.TryGetValue(window, out described))
            {
                described = new ArmableWindow { Window = window };
                Described.Add(window, described);
                var held = described;
                whenScanChanges(() => fill(held));
            }
            fill(described);
            return described;
        }

        /// <summary>
        /// True, after telling the person why, when the classic Money Machine is
        /// open and TIGmo must not start.
        /// </summary>
        static bool TimoBlockedByClassic(IWin32Window owner)
        {
            var holder = BrokeragePlusV2View.TimoClassicOpen();
            var words = TimoFullAuto.ClassicOpenWords(holder);
            if (words == null) return false;
            TimoCard.Tell(owner, "Not yet.", words);
            return true;
        }

        /// <summary>
        /// The names of the SIM accounts, or none when they can't be read.
        /// </summary>
        List<string> TimoSimNames()
        {
            try { return BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster)).TimoSimAccountNames(); }
            catch (Exception e) { e.ToString(); return new List<string>(); }
        }

        /// <summary>
        /// TIGmo is on now, or about to be: a start is waiting to take, or the
        /// account a person typed LIVE for is already on or pending.
        /// </summary>
        bool TimoOnOrStarting()
        {
            return BrokeragePlusV2View.TimoSession() != null
                || _timoGoingAccount != null
                || TimoAlreadyOn(_timoLiveTypedAccount);
        }

        /// <summary>
        /// TIGmo Full Auto pressed. When TIGmo is already on or starting, its
        /// status is shown. Otherwise, outside the session, the after-hours card
        /// asks what to do first; then the start card asks its questions and
        /// TIGmo starts.
        /// </summary>
        void TimoFullAutoClicked()
        {
            if (GuiEnvironment.UserId <= 0) return;
            IWin32Window owner = _mainProgram as IWin32Window;
            if (TimoBlockedByClassic(owner)) return;
            TimoPerson.Warm();
            var current = BrokeragePlusV2View.TimoSession();
            if (current != null) { TimoShowStatus(owner, current.Account?.Name, current.MoneyMachineSettings?.PositionSize ?? 0); return; }
            if (_timoGoingAccount != null || TimoAlreadyOn(_timoLiveTypedAccount)) { TimoShowStatus(owner, _timoGoingAccount ?? _timoLiveTypedAccount, 1000); return; }
            bool extended = false;
            var phase = BrokeragePlusV2View.TimoPhaseNow();
            if (TimoMarket.Phase.Open != phase)
            {
                var after = TimoCard.AfterHours(owner, phase, TimoAfterHoursGreeting(phase), null, null);
                if (after == TimoCard.AfterHoursChoice.ReplaySession || after == TimoCard.AfterHoursChoice.ReplayDay) { TimoReplay(owner, after == TimoCard.AfterHoursChoice.ReplayDay); return; }
                if (after != TimoCard.AfterHoursChoice.StartAtOpen && after != TimoCard.AfterHoursChoice.TradeExtended) return;
                extended = after == TimoCard.AfterHoursChoice.TradeExtended;
            }
            bool playedToday = TimoSessionMark.PlayedToday();
            var pick = TimoStartCard(owner, phase, extended, playedToday, TimoStartOptions(), null);
            if (pick == null) return;
            // May have been started from another screen while the card was open.
            var justStarted = BrokeragePlusV2View.TimoSession();
            if (justStarted != null) { TimoShowStatus(owner, justStarted.Account?.Name, justStarted.MoneyMachineSettings?.PositionSize ?? 0); return; }
            if (TimoOnOrStarting()) { TimoShowStatus(owner, _timoGoingAccount ?? _timoLiveTypedAccount, 1000); return; }
            TimoBegin(owner, pick, playedToday, extended);
        }

        /// <summary>
        /// The start card: every answer TIGmo needs, filled in from last time, and
        /// saved again once answered. Returns null when cancelled.
        /// </summary>
        TimoCard.Pick TimoStartCard(IWin32Window owner, TimoMarket.Phase phase, bool extended, bool playedToday,
            List<TimoStart.Option> options, string goText = null)
        {
            var s = BrokeragePlusV2Settings.Instance;
            var style = TimoFullAuto.Excitement;
            string greeting = extended
                ? TimoMarket.ExtendedStart(phase)
                : TimoFullAuto.Greeting(GuiEnvironment.GetNowInMarketTimeZone(), GuiEnvironment.IsMarketOpenNow(),
                    TimoStyle.Excitement, TimoMarket.LocalOffsetNow(), TimoOpenWait());
            if (!extended && TimoMarket.Phase.PreMarket == phase)
            {
                string plan = TimoPreOpenPlan();
                if (plan != null) greeting = greeting + " " + plan;
            }
            var setup = new TimoCard.WelcomeSetup
            {
                Rules = new[]
                {
                    greeting,
                    "Three trades first, one more slot every " + style.MoreSlotEveryMinutes.ToString() + " minutes, up to " + style.MaxPositions.ToString() + ".",
                    "Every trade has a stop, and no trade loses more than $" + style.MaxLossPerTrade.ToString("0") + ".",
                    "Opportunity cost: a trade that never gets going, or fades, is sold after " + style.StallMinutes.ToString() + " minutes without a new high - a winner resting near its high is left alone. Commission is free, and I can get back in on a pullback.",
                    "LIVE is real money at your broker: you type LIVE before I start, and I trade regular hours only.",
                },
                Sizes = MmDefaults.SizeChoices,
                SizeDollars = s.TimoStartSize > 0 ? s.TimoStartSize : 1000,
                MaxAtOnce = s.TimoMaxAtOnce,
                BothSides = s.TimoBothSides,
                Swing = s.TimoSwing,
                WhenIStop = TimoExitRule,
                OfferFresh = playedToday,
                GoText = goText,
                Run = MomentumLock(),
                Refresh = () => TimoStartOptions(),
                Status = extended ? (TimoMarket.Phase.PostMarket == phase ? "Post-market" : "Pre-market") + " - I trade it with limit orders, in SIM." : null,
            };
            MmEntryMode mode;
            if (Enum.TryParse(s.TimoStartMode, out mode)) setup.Mode = mode;
            bool firstDay = true;
            try
            {
                var progress = TimoProgressStore.Get();
                firstDay = progress.DayNumber(DateTime.Today) == 0;
                setup.AskStyle = firstDay && !s.TimoStyleChosen;
                setup.Headline = TimoWelcome.Headline(firstDay, TimoPerson.Name, progress.LiveStreak(DateTime.Today));
                var welcome = progress.WelcomeBack(DateTime.Today, !progress.MomentumUnlocked(DateTime.Today));
                setup.ToastHead = TimoWelcome.ToastHead(welcome);
                setup.ToastLine = welcome != null ? welcome.Goal : null;
                if (progress.OpeningBellUnlocked(DateTime.Today)) setup.StartAtBell = s.TimoStartAtBell;
                else if (!firstDay) setup.BellLock = progress.OpeningBellLockText(DateTime.Today);
            }
            catch (Exception e)
            {
                e.ToString();
                setup.Headline = TimoWelcome.Headline(true, null, 0);
            }
            if (setup.Status == null)
            {
                try { setup.Status = TimoMarket.Line(phase, GuiEnvironment.GetNowInMarketTimeZone(), TimoMarket.LocalOffsetNow()); }
                catch (Exception e) { e.ToString(); }
            }
            if (goText == null) setup.IsOn = TimoOnOrStarting;
            var accounts = new TimoWelcome(options, s.TimoStartAccount, s.TimoStartBroker);
            var pick = TimoCard.Welcome(owner, setup, accounts);
            if (pick == null) return null;
            TimoSaveExitRule(pick.WhenIStop);
            try
            {
                var saved = BrokeragePlusV2Settings.Instance;
                saved.TimoBothSides = pick.BothSides;
                if (pick.StyleChosen && (!saved.TimoStyleChosen || saved.TimoSwing != pick.Swing)) saved.TimoStyleRulesToSay = true;
                if (pick.StyleChosen) saved.TimoStyleChosen = true;
                saved.TimoSwing = pick.Swing;
                saved.TimoStartAtBell = pick.StartAtBell;
                saved.TimoMaxAtOnce = pick.MaxAtOnce;
                var chosen = accounts.Account;
                if (chosen != null)
                {
                    saved.TimoStartAccount = chosen.Connect
                        ? (saved.TimoStartBroker == chosen.Broker ? saved.TimoStartAccount : "")
                        : chosen.Name;
                    saved.TimoStartBroker = chosen.Broker ?? "";
                }
                saved.TimoStartSize = pick.SizeDollars;
                saved.TimoStartMode = pick.Mode.ToString();
                saved.TimoStartChosen = true;
                saved.Save();
            }
            catch (Exception e) { e.ToString(); }
            return pick;
        }

        /// <summary>
        /// The accounts TIGmo can start on, or none when they can't be read.
        /// </summary>
        List<TimoStart.Option> TimoStartOptions()
        {
            try { return BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster)).TimoStartChoices(); }
            catch (Exception e) { e.ToString(); return new List<TimoStart.Option>(); }
        }

        /// <summary>
        /// Start on what the card picked: connect its broker first if it needs
        /// it, offer a stranded live account ahead of SIM, and ask for a typed
        /// LIVE before real money.
        /// </summary>
        void TimoBegin(IWin32Window owner, TimoCard.Pick pick, bool playedToday, bool extended)
        {
            if (pick.ConnectBroker != null)
            {
                TimoConnectThenStart(owner, pick, playedToday, extended);
                return;
            }
            _timoMode = pick.Mode;
            if (!pick.Live)
            {
                try
                {
                    // A live account still holding positions TIGmo opened, with
                    // nothing driving it.
                    var stranded = TimoStartOptions().FirstOrDefault(o => o != null && o.Live && !o.Connect
                        && BrokeragePlusV2View.SessionOn(o.Name) == null && BrokeragePlusV2View.TimoMineIn(o.Name).Any());
                    if (stranded != null)
                    {
                        string strandedLabel = BrokeragePlusV2View.TimoAccountLabel(stranded.Name) ?? stranded.Name;
                        int count = BrokeragePlusV2View.TimoMineIn(stranded.Name).Count;
                        int choice = TimoCard.Choose(owner, "You're live in " + strandedLabel + ".",
                            count.ToString() + (1 == count ? " position I opened there has" : " positions I opened there have")
                                + " no one watching and no stop. Drive " + strandedLabel + " instead of SIM?",
                            new[] { "Drive " + strandedLabel, "Start SIM anyway" }, 0);
                        if (choice < 0) return;
                        if (choice == 0)
                        {
                            pick.Account = stranded.Name;
                            pick.Live = true;
                        }
                    }
                }
                catch (Exception e) { e.ToString(); }
            }
            if (pick.Live)
            {
                if (TimoAlreadyOn(pick.Account)) { TimoShowStatus(owner, pick.Account, pick.SizeDollars); return; }
                string liveLabel = BrokeragePlusV2View.TimoAccountLabel(pick.Account);
                string refused = TimoStart.LiveRefused(liveLabel, extended, false);
                if (refused != null) { TimoCard.Tell(owner, "Not live.", refused); return; }
                if (!TimoLiveTypedFor(pick.Account) && !TimoLiveSwitchDialog.Ask(owner, liveLabel,
                    BrokeragePlusV2View.TimoLiveStartText(pick.Account, pick.SizeDollars, pick.MaxAtOnce),
                    () => TimoAlreadyOn(pick.Account)))
                {
                    if (TimoAlreadyOn(pick.Account)) TimoShowStatus(owner, pick.Account, pick.SizeDollars);
                    return;
                }
                TimoLiveTyped(pick.Account);
            }
            TimoSessionMark.Begin(pick.Fresh);
            bool adopt = playedToday && !pick.Fresh;
            bool live = pick.Live;
            TimoGo(owner, view => view.TimoFullAutoStart(pick.Account, pick.SizeDollars, adopt, pick.Mode, extended, live),
                pick.Fresh ? "Fresh start." : "I'm driving.", pick.Account, pick.SizeDollars, () =>
                {
                    TimoRememberLive(live, pick.Account);
                    TimoCard.Toast(owner, pick.ToastHead, pick.ToastLine);
                });
        }

        /// <summary>
        /// Remember the last live account TIGmo started on.
        /// </summary>
        static void TimoRememberLive(bool live, string account)
        {
            try
            {
                var s = BrokeragePlusV2Settings.Instance;
                string last = TimoLiveSafety.LastLive(live, account);
                if (last == (s.TimoLastLiveAccount ?? "")) return;
                s.TimoLastLiveAccount = last;
                s.Save();
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// Connect the picked broker, then start once its account shows up,
        /// giving up after three minutes.
        /// </summary>
        void TimoConnectThenStart(IWin32Window owner, TimoCard.Pick pick, bool playedToday, bool extended)
        {
            string code = pick.ConnectBroker;
            string connecting = BrokeragePlusV2View.TimoConnectBroker(code);
            if (connecting.StartsWith("I can't"))
            {
                TimoCard.Tell(owner, "Not yet.", connecting);
                return;
            }
            int tries = 0;
            var wait = new Timer { Interval = 1000 };
            wait.Tick += (a, b) =>
            {
                var connected = TimoStartOptions();
                var now = TimoStart.AfterConnect(connected, code, pick.Account);
                if (now == null && ++tries < 180) return;
                wait.Stop();
                wait.Dispose();
                if (now == null)
                {
                    TimoCard.Tell(owner, "Not connected.",
                        "I couldn't connect " + TimoAccountSwitch.BrokerLabel(BrokeragePlusV2Engine.Existing?.BrokerByCode(code)?.Name()) + " yet, so I didn't start. Press TIGmo Full Auto again once it's signed in, or right-click it to pick SIM.");
                    return;
                }
                try
                {
                    var s = BrokeragePlusV2Settings.Instance;
                    s.TimoStartAccount = now.Name;
                    s.TimoStartBroker = now.Broker ?? "";
                    s.Save();
                }
                catch (Exception e) { e.ToString(); }
                pick.Account = now.Name;
                pick.Live = now.Live;
                pick.ConnectBroker = null;
                TimoBegin(owner, pick, playedToday, extended);
            };
            wait.Start();
        }

        /// <summary>
        /// TIGmo's choices while it is on: saved for next time, or a switch when
        /// another account is picked.
        /// </summary>
        void TimoChoices(IWin32Window owner)
        {
            var live = BrokeragePlusV2View.TimoSession();
            if (live == null) { TimoFullAutoClicked(); return; }
            var options = TimoStartOptions();
            var phase = BrokeragePlusV2View.TimoPhaseNow();
            var asked = TimoStartCard(owner, phase, TimoMarket.Extended(phase), false, options, "Save");
            if (asked == null) return;
            string named = live.Account?.Name;
            if (asked.ConnectBroker != null)
            {
                TimoCard.Tell(owner, "Saved.", BrokeragePlusV2View.TimoConnectBroker(asked.ConnectBroker));
                return;
            }
            // A different account than the one on now is a switch.
            if (!string.IsNullOrEmpty(asked.Account) && asked.Account != named)
            {
                TimoSwitchAccount(owner, asked.Account);
                return;
            }
            TimoCard.Tell(owner, "Saved.",
                "I'll start with these next time. Turn me off and on to use the new size and run now.");
        }

        /// <summary>
        /// The momentum run's lock for the card, or null when progress can't be read.
        /// </summary>
        static TimoCard.RunLock MomentumLock()
        {
            try
            {
                var progress = TimoProgressStore.Get();
                var unlocked = progress.MomentumUnlocked(DateTime.Today);
                return new TimoCard.RunLock
                {
                    Locked = !unlocked,
                    DaysDone = progress.UnlockDaysDone(DateTime.Today),
                    DaysNeeded = 2,
                    Text = unlocked ? null : progress.MomentumLockText(DateTime.Today),
                };
            }
            catch (Exception e) { e.ToString(); return null; }
        }

        /// <summary>
        /// A hero card asking TIGmo's questions. Returns null when cancelled -
        /// nothing has started.
        /// </summary>
        TimoCard.Pick TimoHero(IWin32Window owner, string lead, string[] facts, bool offerFresh = false, bool askBothSides = false,
            List<TimoStart.Option> options = null, string goText = null)
        {
            if (TimoBlockedByClassic(owner)) return null;
            var s = BrokeragePlusV2Settings.Instance;
            var choices = options ?? TimoSimNames().Select(a => new TimoStart.Option { Name = a, Broker = "PAP" }).ToList();
            var preselect = s.TimoStartAccount;
            try
            {
                // An account still holding TIGmo's positions comes first, then the
                // last live account, then the last one a window spoke for.
                var occupied = choices
                    .Where(o => o != null && !o.Connect && BrokeragePlusV2View.SessionOn(o.Name) == null)
                    .Select(o => o.Name)
                    .FirstOrDefault(n => BrokeragePlusV2View.TimoMineIn(n).Any());
                var lastWindow = TimoAddWatch.LastWindowAccount;
                var lastLive = s.TimoLastLiveAccount;
                if (!string.IsNullOrEmpty(occupied)) preselect = occupied;
                else if (!string.IsNullOrEmpty(lastLive) && choices.Any(o => o != null && o.Name == lastLive) && BrokeragePlusV2View.SessionOn(lastLive) == null) preselect = lastLive;
                else if (!string.IsNullOrEmpty(lastWindow) && choices.Any(o => o != null && o.Name == lastWindow) && BrokeragePlusV2View.SessionOn(lastWindow) == null) preselect = lastWindow;
            }
            catch (Exception e) { e.ToString(); }
            var preselected = TimoStart.Preselect(choices, preselect);
            int size = s.TimoStartSize > 0 ? s.TimoStartSize : 1000;
            MmEntryMode parked;
            MmEntryMode? mode = System.Enum.TryParse(s.TimoStartMode, out parked) ? (MmEntryMode?)parked : null;
            bool play = false;
            TimoProgress.Welcome welcome = null;
            bool? bellDefault = null;
            string bellPromise = null;
            try
            {
                var progress = TimoProgressStore.Get();
                play = progress.DayNumber(DateTime.Today) > 0;
                if (play) welcome = progress.WelcomeBack(DateTime.Today, !progress.MomentumUnlocked(DateTime.Today));
                if (askBothSides)
                {
                    if (progress.OpeningBellUnlocked(DateTime.Today)) bellDefault = BrokeragePlusV2Settings.Instance.TimoStartAtBell;
                    else if (play) bellPromise = progress.OpeningBellLockText(DateTime.Today);
                }
            }
            catch (Exception e) { e.ToString(); }
            string head = TimoFullAuto.HeroTitle(play, TimoPerson.Name, DateTime.Now);
            if (play)
            {
                try
                {
                    head += " " + TimoMarket.Line(BrokeragePlusV2View.TimoPhaseNow(),
                        GuiEnvironment.GetNowInMarketTimeZone(), TimoMarket.LocalOffsetNow());
                }
                catch (Exception e) { e.ToString(); }
            }
            var picked = TimoCard.AskWithChips(owner, head, lead, facts,
                choices, preselected, MmDefaults.SizeChoices, size,
                offerFresh,
                askBothSides ? BrokeragePlusV2Settings.Instance.TimoBothSides : (bool?)null,
                askBothSides ? MomentumLock() : null,
                welcome, bellDefault, bellPromise,
                TimoExitRule,
                askBothSides ? BrokeragePlusV2Settings.Instance.TimoMaxAtOnce : (int?)null,
                mode, goText);
            if (picked != null) TimoSaveExitRule(picked.WhenIStop);
            return picked;
        }

        /// <summary>
        /// The saved rule for what happens when TIGmo stops.
        /// </summary>
        static CalrarelExitRules.WhenIStop TimoExitRule
        {
            get { return CalrarelExitRules.Parse(BrokeragePlusV2Settings.Instance.TimoWhenIStop); }
        }

        static void TimoSaveExitRule(CalrarelExitRules.WhenIStop rule)
        {
            try { var s = BrokeragePlusV2Settings.Instance; s.TimoWhenIStop = rule.ToString(); s.Save(); }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// "+TIGmo" for one stock: asks when and which side, then hands it to the
        /// account TIGmo is driving.
        /// </summary>
        void TimoAddThis(string symbol, IWin32Window owner)
        {
            if (GuiEnvironment.UserId <= 0 || string.IsNullOrWhiteSpace(symbol)) return;
            symbol = symbol.Trim().ToUpperInvariant();
            owner = owner ?? _mainProgram as IWin32Window;
            if (TimoBlockedByClassic(owner)) return;
            // Pinned when the add came from a window for a particular account.
            string fromWindow = TimoAddWatch.NextAccount;
            TimoAddWatch.NextAccount = null;
            var driven = (MoneyMachineEngineClass.Existing?.Sessions ?? new List<MoneyMachineSessionClass>())
                .Where(x => x != null && x.AutoTradingRunning && TimoLiveSafety.Drives(x)).ToList();
            MoneyMachineSessionClass driving;
            if (!string.IsNullOrEmpty(fromWindow))
                driving = driven.FirstOrDefault(x => string.Equals(x.Account?.Name, fromWindow, StringComparison.OrdinalIgnoreCase));
            else if (driven.Count > 1)
            {
                var names = driven.Select(x => x.Account?.Name).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
                var labels = names.Select(n => (MoneyMachineLossLimits.IsLive(driven.First(x => x.Account?.Name == n).MoneyMachineSettings?.BrokerInternalCode) ? "LIVE - " : "SIM - ")
                    + (BrokeragePlusV2View.TimoAccountLabel(n) ?? n)).ToList();
                int at = TimoCard.Choose(owner, "Add " + symbol + " to which account?",
                    "TIGmo is driving more than one account.", labels.ToArray(),
                    Math.Max(0, names.FindIndex(n => string.Equals(n, TimoAddWatch.LastWindowAccount, StringComparison.OrdinalIgnoreCase))));
                if (at < 0) return;
                driving = driven.FirstOrDefault(x => x.Account?.Name == names[at]);
            }
            else
                driving = driven.FirstOrDefault() ?? BrokeragePlusV2View.TimoSession();
            var target = string.IsNullOrEmpty(fromWindow) ? driving?.Account?.Name : fromWindow;
            if (string.IsNullOrEmpty(target)) target = TimoPlayLog.LastAccount();
            int size = driving?.MoneyMachineSettings?.PositionSize ?? 0;
            if (size <= 0) size = 1000;
            MmEntryMode mode = _timoMode;
            string pick = string.IsNullOrEmpty(target) ? null : target;
            // The card waits on the symbol's minute bars before it asks, bounded
            // by the timeout inside.
            TimoReadForAdd(symbol, decision =>
            {
            var ask = TimoAddWatch.For(symbol, decision, GuiEnvironment.IsMarketOpenNow());
            bool goShort = false;
            try { goShort = driving?.TimoAddGoesShort ?? false; } catch (Exception e) { e.ToString(); }
            string side = goShort ? "short" : "long";
            string other = goShort ? "long" : "short";
            int act = TimoCard.Choose(owner, ask.Head,
                ask.Lead + " TIGmo is on the " + side + " side, so this goes " + side.ToUpperInvariant() + ".",
                new[] { "Get in now - " + side,
                        "Let TIGmo pick the moment - " + side,
                        "Go " + other + " instead - now" },
                ask.Advice == TimoAddWatch.Advice.Wait ? 1 : 0);
            if (act < 0) return;
            TimoAddWatch.AskedFor(symbol, pick);
            if (act == 2) TimoAddWatch.SetSide(symbol, !goShort);
            if (act == 1) TimoAddWatch.Wait(pick, symbol);
            else { TimoAddWatch.Done(pick, symbol); TimoAddWatch.Now(symbol); }
            TimoGo(owner, view => view.TimoTradeThisStart(symbol, pick, size, mode, true),
                act == 1 ? "+ " + symbol + " - I'll " + (goShort ? "short" : "buy") + " it when my setup comes."
                          : "+ " + symbol + " - I'm on it" + (act == 2 ? ", going " + other : "") + ".",
                pick, size);
            });
        }

        /// <summary>
        /// Today's minutes for one symbol, then `done` with a decision - or null
        /// when the bars did not come. Bounded: after five seconds it answers
        /// with what it has.
        /// </summary>
        void TimoReadForAdd(string symbol, Action<TimoPullback.Decision> done)
        {
            IChartDataSource source = null;
            try { source = TimoChartPane.MakeSource?.Invoke(); } catch (Exception e) { e.ToString(); }
            if (source == null) { done(null); return; }
            bool answered = false;
            List<ChartBar> minutes = null;
            double? prevClose = null;
            int waiting = 2;
            var giveUp = new Timer { Interval = 5000 };
            Action finish = () =>
            {
                if (answered) return;
                answered = true;
                giveUp.Stop();
                giveUp.Dispose();
                TimoPullback.Decision decided = null;
                try
                {
                    if (minutes != null && minutes.Count > 0)
                    {
                        long open = TimoTodaysOpenTimeT();
                        var bars = minutes.Where(b => b.TimeT >= open)
                            .Select(b => new TimoBar(b.TimeT, b.Open, b.High, b.Low, b.Close, b.Volume)).ToList();
                        if (bars.Count > 0)
                        {
                            double now = bars[bars.Count - 1].C;
                            double? gap = prevClose > 0d ? (now / prevClose.Value - 1d) * 100d : (double?)null;
                            long nowT = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                            decided = TimoPullback.JudgeLong(symbol, bars, now, gap ?? 3d, nowT, false);
                            // A refusal from the Go lane still asks the broader turn.
                            if (decided.Verdict != TimoPullback.Verdict.Go)
                            {
                                TimoPullback.Lane lane;
                                var better = TimoPullback.Turn(symbol, bars, now, gap ?? 3d, nowT, false, out lane);
                                if (TimoPullback.State.Go == better.State)
                                {
                                    decided = new TimoPullback.Decision
                                    {
                                        Verdict = TimoPullback.Verdict.Go,
                                        Read = better,
                                        Lane = lane,
                                        Words = better.Words,
                                    };
                                }
                            }
                        }
                    }
                }
                catch (Exception e) { e.ToString(); decided = null; }
                try { ((IDisposable)source).Dispose(); } catch (Exception e) { e.ToString(); }
                done(decided);
            };
            giveUp.Tick += (s, e) => finish();
            giveUp.Start();
            try
            {
                source.RequestBars(new BarsRequest { Symbol = symbol, Minutes = 1, Extended = false, RowCount = 420 },
                    r => { if (r != null && !r.Failed) minutes = r.Bars; if (--waiting <= 0) finish(); });
                source.RequestBars(new BarsRequest { Symbol = symbol, Minutes = 0, Extended = false, RowCount = 5, BeforeTimeT = TimoTodaysOpenTimeT() },
                    r => { if (r != null && !r.Failed && r.Bars.Count > 0) prevClose = r.Bars[r.Bars.Count - 1].Close; if (--waiting <= 0) finish(); });
            }
            catch (Exception e) { e.ToString(); finish(); }
        }

        /// <summary>
        /// 09:30 US Eastern of the latest weekday session that has opened, in epoch seconds.
        /// </summary>
        static long TimoTodaysOpenTimeT()
        {
            try
            {
                var et = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                var now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, et);
                var date = now.TimeOfDay < new TimeSpan(9, 30, 0) ? now.Date.AddDays(-1) : now.Date;
                while (DayOfWeek.Saturday == date.DayOfWeek || DayOfWeek.Sunday == date.DayOfWeek) date = date.AddDays(-1);
                return (long)(TimeZoneInfo.ConvertTimeToUtc(date.AddHours(9.5), et) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            }
            catch (Exception) { return (long)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalSeconds; }
        }

        /// <summary>
        /// The R/S tool's own button: trade the symbol's support and resistance
        /// in the session TIGmo is driving.
        /// </summary>
        void TimoTradeRs(string symbol, double support, double resistance, IWin32Window owner)
        {
            if (GuiEnvironment.UserId <= 0 || string.IsNullOrWhiteSpace(symbol)) return;
            owner = owner ?? _mainProgram as IWin32Window;
            var session = BrokeragePlusV2View.TimoSession();
            if (null == session || !session.AutoTradingRunning)
            {
                TimoCard.Tell(owner, "Turn me on first.",
                    "Start TIGmo, then press +TIGmo RS again and I'll trade " + symbol.Trim().ToUpperInvariant() + "'s support and resistance for you.");
                return;
            }
            var outcome = session.TimoTradeRs(symbol, support, resistance, TimoPerson.Name);
            if (outcome != null && !outcome.Contains("I'm now automatically trading"))
                TimoCard.Tell(owner, "Not yet.", outcome);
        }

        /// <summary>
        /// "+TIGmo" on a chart: the symbol goes to the session TIGmo is driving,
        /// or, when none is, the hero card asks for an account and size first.
        /// </summary>
        void TimoTradeThis(string symbol, IWin32Window owner)
        {
            if (GuiEnvironment.UserId <= 0 || string.IsNullOrWhiteSpace(symbol)) return;
            symbol = symbol.Trim().ToUpperInvariant();
            owner = owner ?? _mainProgram as IWin32Window;
            if (TimoBlockedByClassic(owner)) return;
            var s = BrokeragePlusV2Settings.Instance;
            if (!s.TimoAutoTradeHeroSeen)
            {
                if (!TimoCard.AutoTradeHero(owner, symbol)) return;
                s.TimoAutoTradeHeroSeen = true;
                s.Save();
            }
            var driving = BrokeragePlusV2View.TimoSession();
            if (driving != null && driving.Account != null)
            {
                string account = driving.Account.Name;
                int size = driving.MoneyMachineSettings?.PositionSize ?? 1000;
                var mode = _timoMode;
                TimoGo(owner, view => view.TimoTradeThisStart(symbol, account, size, mode, false),
                    "I'm on " + symbol + ".", account, size);
                return;
            }
            var style = TimoFullAuto.Excitement;
            var one = TimoHero(owner,
                TimoFullAuto.OneStockGreeting(symbol, GuiEnvironment.GetNowInMarketTimeZone(),
                    GuiEnvironment.IsMarketOpenNow(), TimoStyle.Excitement),
                new[]
                {
                    "SIM only - paper money. One position in " + symbol + ".",
                    "Smart Stop, three profit legs and a trail - every exit on Auto. No more than $" +
                        style.MaxLossPerTrade.ToString("0") + " lost.",
                });
            if (one == null) return;
            _timoMode = one.Mode;
            TimoGo(owner, view => view.TimoTradeThisStart(symbol, one.Account, one.SizeDollars, one.Mode, false),
                "I'm on " + symbol + ".", one.Account, one.SizeDollars);
        }

        void TimoRemember(string account, int size)
        {
            try
            {
                var s = BrokeragePlusV2Settings.Instance;
                s.TimoDrivingAccount = account ?? "";
                s.TimoDrivingSize = size;
                s.TimoDrivingMode = _timoMode.ToString();
                s.Save();
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// TI Pro closing: remember what TIGmo was driving, write each driven
        /// account's exits to the log, and stop TIGmo when the exit rule says a
        /// close flattens.
        /// </summary>
        void TimoRememberOnClose()
        {
            try
            {
                var session = BrokeragePlusV2View.TimoSession();
                var s = BrokeragePlusV2Settings.Instance;
                var drivenSaved = TimoLiveSafety.SavedOnClose(MoneyMachineEngineClass.Existing?.Sessions);
                s.TimoDrivingAccount = drivenSaved.Count > 0
                    ? TimoLiveSafety.SavedLine(drivenSaved) : (session?.Account?.Name ?? "");
                s.TimoDrivingSize = session?.MoneyMachineSettings?.PositionSize ?? 0;
                s.TimoDrivingMode = _timoMode.ToString();
                s.Save();
                var lines = new List<string>
                {
                    "==== TI Pro closing ====",
                    "Saved to pick back up: " + (string.IsNullOrEmpty(s.TimoDrivingAccount) ? "nothing (TIGmo was not driving)" : s.TimoDrivingAccount) + "   (account:size, :L = live)",
                    "Last live account: " + (string.IsNullOrEmpty(s.TimoLastLiveAccount) ? "none" : s.TimoLastLiveAccount)
                        + "   When I stop: " + s.TimoWhenIStop
                        + "   Closing TI Pro sells nothing (FlattenOnAppClose = false); every stop is held by TIGmo, none at the broker.",
                };
                var sessions = MoneyMachineEngineClass.Existing?.Sessions
                    ?? new List<MoneyMachineSessionClass>();
                foreach (var driven in sessions.Where(x => TimoLiveSafety.Drives(x)))
                {
                    try { lines.AddRange(driven.TimoExitSnapshot()); }
                    catch (Exception e) { lines.Add("(" + e.Message + ")"); }
                }
                // Only a close that has something to pick back up writes the log.
                if (!string.IsNullOrEmpty(s.TimoDrivingAccount)) TimoExitLog.Write(lines);
                if (null != session && CalrarelExitRules.FlattenOnAppClose(TimoExitRule))
                    BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster))
                        .TimoStop(CalrarelExitRules.WhenIStop.Close);
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// TI Pro starting: offer back each account TIGmo was driving at the
        /// close, or, with none saved, what it left behind. The saved account is
        /// cleared so it is offered only once.
        /// </summary>
        void TimoCheckAfterRestart()
        {
            var s = BrokeragePlusV2Settings.Instance;
            string drivingLast = s.TimoDrivingAccount;
            if (GuiEnvironment.UserId <= 0) return;
            if (string.IsNullOrEmpty(drivingLast)) { TimoCheckLeftBehind(); return; }
            if (TimoBlockedByClassic(_mainProgram as IWin32Window)) return;
            var available = TimoSimNames();
            s.TimoDrivingAccount = "";
            s.Save();
            var saved = TimoLiveSafety.ReadSaved(drivingLast, s.TimoDrivingSize > 0 ? s.TimoDrivingSize : 1000);
            var offered = TimoLiveSafety.OfferedBack(saved);
            bool heldLive = saved.Any(e => e.Live);
            bool left = saved.Any(e => !e.Live);
            TimoExitLog.Write(new[]
            {
                "==== TI Pro started ====",
                "Saved at the close: " + drivingLast,
                "Offering back: " + string.Join(", ", offered.Select(x => x.Account + (x.Live ? " (LIVE)" : " (SIM)"))) + (heldLive && left
                    ? "   Left off (it was live): " + string.Join(", ", saved.Where(x => !x.Live).Select(x => x.Account))
                    : ""),
            });
            foreach (var entry in offered)
            {
                if (entry.Live || available.Count <= 0 || available.Contains(entry.Account))
                    try { TimoResumeAfterRestart(s, entry.Account, entry.Size, entry.Live); }
                    catch (Exception e) { e.ToString(); }
            }
        }

        /// <summary>
        /// One account saved at the close, offered back after a restart: the
        /// after-hours card outside the session, the restart card during it.
        /// </summary>
        void TimoResumeAfterRestart(BrokeragePlusV2Settings s, string account, int size, bool live = false)
        {
            if (BrokeragePlusV2View.SessionOn(account) != null) return;
            var owner = _mainProgram as IWin32Window;
            var resumeFrom = new List<string>();
            var night = (s.TimoOvernight ?? "").Split('|');
            if (3 == night.Length && night[1] == account)
                resumeFrom = night[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string restartNote = CalrarelExitRules.Unwatched(
                live ? BrokeragePlusV2View.TimoMineIn(account) : BrokeragePlusV2View.TimoOpenIn(account), account, live);
            var phase = BrokeragePlusV2View.TimoPhaseNow();
            if (phase != TimoMarket.Phase.Open)
            {
                var pick = TimoCard.AfterHours(owner, phase, TimoAfterHoursGreeting(phase), resumeFrom, restartNote);
                MmEntryMode parked;
                if (!Enum.TryParse(s.TimoDrivingMode, out parked)) parked = MmEntryMode.Black;
                _timoMode = parked;
                if (pick == TimoCard.AfterHoursChoice.ReplaySession || pick == TimoCard.AfterHoursChoice.ReplayDay)
                { TimoReplay(owner, pick == TimoCard.AfterHoursChoice.ReplayDay, account, size); return; }
                if (pick != TimoCard.AfterHoursChoice.StartAtOpen && pick != TimoCard.AfterHoursChoice.TradeExtended) return;
                bool extendedHours = TimoCard.AfterHoursChoice.TradeExtended == pick;
                if (live && !TimoLiveSwitchDialog.Ask(owner, BrokeragePlusV2View.TimoAccountLabel(account),
                    BrokeragePlusV2View.TimoLiveStartText(account, size, s.TimoMaxAtOnce),
                    () => TimoAlreadyOn(account))) return;
                TimoSessionMark.Begin(false);
                TimoGo(owner, view => view.TimoFullAutoStart(account, size, true, parked, extendedHours, live),
                    "I'm driving.", account, size);
                return;
            }
            var choice = TimoCard.AfterRestart(owner, BrokeragePlusV2View.TimoAccountLabel(account) ?? account, resumeFrom, restartNote, null, live);
            TimoExitLog.Write(new[] { account + (live ? " (LIVE)" : " (SIM)") + ": restart card answered " + choice.ToString() });
            // Answering the restart card for a live account counts as typing LIVE.
            if (live && (TimoCard.RestartChoice.PickUp == choice || TimoCard.RestartChoice.Fresh == choice))
                TimoLiveTyped(account);
            if (TimoCard.RestartChoice.TakeOver == choice) return;
            if (TimoCard.RestartChoice.CloseThem == choice) { TimoCard.Tell(owner, "Closing them.", BrokeragePlusV2View.TimoCloseAllIn(account)); return; }
            MmEntryMode mode;
            if (!Enum.TryParse(s.TimoDrivingMode, out mode)) mode = MmEntryMode.Black;
            _timoMode = mode;
            bool freshStart = TimoCard.RestartChoice.Fresh == choice;
            TimoSessionMark.Begin(freshStart);
            TimoGo(owner, view => view.TimoFullAutoStart(account, size, !freshStart, mode, false, live), freshStart ? "Fresh start." : "I'm driving.", account, size);
        }

        /// <summary>
        /// The greeting for the after-hours card, with the pre-open plan before the bell.
        /// </summary>
        static string TimoAfterHoursGreeting(TimoMarket.Phase phase)
        {
            string greeting = TimoMarket.Greeting(phase, TimoPerson.Name, DateTime.Now, DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone());
            string plan = TimoMarket.Phase.PreMarket == phase ? TimoPreOpenPlan() : null;
            if (plan != null) return greeting + " " + plan;
            return greeting;
        }

        /// <summary>
        /// Minutes TIGmo waits after the open: none when it starts at the bell
        /// and that is unlocked, ten otherwise.
        /// </summary>
        static int TimoOpenWait()
        {
            try { return BrokeragePlusV2Settings.Instance.TimoStartAtBell && TimoProgressStore.Get().OpeningBellUnlocked(DateTime.Today) ? 0 : 10; }
            catch (Exception e) { e.ToString(); return 10; }
        }

        /// <summary>
        /// What the momentum feed already says about the morning, for a
        /// pre-market start. Null when nothing recent has arrived, or it is only
        /// a sample.
        /// </summary>
        static string TimoPreOpenPlan()
        {
            try
            {
                var market = MomentumFeed.Latest;
                if (market == null || market.Sample || (DateTime.Now - market.Received).TotalMinutes >= 10) return null;
                return TimoTide.PreOpenPlan(market.Session?.BullishPercent, market.Last15m?.BullishPercent,
                    BrokeragePlusV2Settings.Instance.TimoBothSides, TimoOpenWait());
            }
            catch (Exception e) { e.ToString(); return null; }
        }

        void TimoReplay(IWin32Window owner, bool fullDay, string account = null, int size = 0)
        {
            if (TimoBlockedByClassic(owner)) return;
            // The SIM accounts may not be connected yet - waiting is allowed, but
            // not forever.
            var names = TimoSimNames();
            if (names.Count > 0) { TimoReplayOn(owner, fullDay, account, size, names); return; }
            int tries = 0;
            var wait = new Timer { Interval = 500 };
            wait.Tick += (a, b) =>
            {
                var now = TimoSimNames();
                if (now.Count == 0 && ++tries < 12) return;
                wait.Stop();
                wait.Dispose();
                if (now.Count > 0) { TimoReplayOn(owner, fullDay, account, size, now); return; }
                TimoCard.Tell(owner, "Not yet.", "I need a SIM account to replay, and SIM hasn't connected yet. Give it a few seconds and ask again.");
            };
            wait.Start();
        }

        void TimoReplayOn(IWin32Window owner, bool fullDay, string account, int size, List<string> sims)
        {
            // The account it was running last, if it is a SIM account.
            string remembered = account ?? TimoPlayLog.LastAccount();
            account = !string.IsNullOrEmpty(remembered) && sims.Contains(remembered)
                ? remembered : sims.FirstOrDefault();
            if (size <= 0) size = 1000;
            TimoStatusWindow.ShowReplay(owner, account, size, _timoMode,
                () => BrokeragePlusV2View.SessionOn(account),
                () => TimoTurnOff(owner), fullDay,
                () => TimoFullAutoClicked(),
                () => TimoCancelStart(owner, account));
        }

        /// <summary>
        /// Turn TIGmo off: the card asks what to do with what is still working,
        /// across every account it guards.
        /// </summary>
        void TimoTurnOff(IWin32Window owner)
        {
            var driving = BrokeragePlusV2View.TimoSession();
            if (driving == null) { TimoCard.Tell(owner, "TIGmo is off.", "TIGmo isn't driving."); return; }
            var others = BrokeragePlusV2View.TimoGuarding().Where(s => s != driving).ToList();
            CalrarelExitRules.WhenIStop? chosen = TimoCard.Off(owner,
                driving.WorkingEntryCount + others.Sum(s => s.WorkingEntryCount),
                driving.HeldPositionCount + others.Sum(s => s.HeldPositionCount),
                BrokeragePlusV2View.TimoPicks(driving), TimoExitRule);
            if (!chosen.HasValue) return;
            TimoSaveExitRule(chosen.Value);
            string worked = BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster)).TimoStop(chosen.Value);
            TimoRemember("", 0);
            MomentumFeed.ReleaseForTimo();
            TimoCard.Tell(owner, "TIGmo is off.", worked);
        }

        /// <summary>
        /// "Cancel start" on the status window: stop the pending start, and if
        /// nothing is running and nothing is pending, let the feed go.
        /// </summary>
        void TimoCancelStart(IWin32Window owner, string account)
        {
            var outcome = BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster)).TimoCancelStart(account);
            if (!outcome.Item1) { TimoCard.Tell(owner, "Not waiting.", outcome.Item2); return; }
            if (BrokeragePlusV2View.TimoSession() == null && !BrokeragePlusV2View.AnyPendingStart())
            {
                TimoRemember("", 0);
                MomentumFeed.ReleaseForTimo();
            }
            TimoCard.Tell(owner, "Start canceled.", outcome.Item2);
        }

        /// <summary>
        /// Nothing saved at the close: positions TIGmo left in the last account
        /// it played, unwatched, are offered back, closed, or named.
        /// </summary>
        void TimoCheckLeftBehind()
        {
            if (BrokeragePlusV2View.TimoSession() != null) return;
            string account = TimoPlayLog.LastAccount();
            if (string.IsNullOrEmpty(account)) return;
            var kept = TimoSwing.ToPickUp(BrokeragePlusV2Settings.Instance.TimoOvernight, account,
                GuiEnvironment.GetNowInMarketTimeZone().ToString("yyyy-MM-dd"));
            string said = CalrarelExitRules.Unwatched(BrokeragePlusV2View.TimoOpenIn(account)
                .Where(o => o.Guarded || kept.Contains(o.Symbol, StringComparer.OrdinalIgnoreCase)).ToList(), account, false);
            if (null == said) return;
            var owner = _mainProgram as IWin32Window;
            if (BrokeragePlusV2View.TimoPhaseNow() != TimoMarket.Phase.Open)
            {
                TimoCard.Tell(owner, "I'm not driving.", said + " Their stops are held by me, so nothing guards them until I start - start me and I'll take them back.");
                return;
            }
            var choice = TimoCard.AfterRestart(owner, account, null, said, "I'm not driving.", false);
            if (TimoCard.RestartChoice.TakeOver == choice) return;
            if (TimoCard.RestartChoice.CloseThem == choice)
            { TimoCard.Tell(owner, "Closing them.", BrokeragePlusV2View.TimoCloseAllIn(account)); return; }
            int size = BrokeragePlusV2Settings.Instance.TimoDrivingSize;
            if (size <= 0) size = 1000;
            bool freshStart = TimoCard.RestartChoice.Fresh == choice;
            TimoSessionMark.Begin(freshStart);
            TimoGo(owner, view => view.TimoFullAutoStart(account, size, !freshStart, _timoMode, false, false),
                freshStart ? "Fresh start." : "I'm driving.", account, size);
        }

        void TimoLiveTyped(string account)
        {
            _timoLiveTypedAccount = account;
            _timoLiveTypedAt = DateTime.Now;
        }

        /// <summary>
        /// True when LIVE was typed for this account within the last eight hours.
        /// </summary>
        bool TimoLiveTypedFor(string account)
        {
            if (!string.IsNullOrEmpty(account) && string.Equals(account, _timoLiveTypedAccount, StringComparison.OrdinalIgnoreCase))
                return (DateTime.Now - _timoLiveTypedAt).TotalHours < 8d;
            return false;
        }

        static bool TimoAlreadyOn(string account)
        {
            return !string.IsNullOrEmpty(account)
                && (BrokeragePlusV2View.SessionOn(account) != null || BrokeragePlusV2View.PendingOn(account) != null);
        }

        void TimoShowStatus(IWin32Window owner, string account, int sizeDollars)
        {
            BrokeragePlusV2View view = null;
            try { view = BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster)); }
            catch (Exception e) { e.ToString(); }
            bool live = view != null && !string.IsNullOrEmpty(account) && view.TimoIsLiveAccount(account);
            TimoStatusWindow.ShowFor(owner, account, sizeDollars, _timoMode,
                () => BrokeragePlusV2View.SessionOn(account),
                () => TimoTurnOff(owner),
                live,
                view == null ? null : new Func<List<TimoAccountSwitch.Choice>>(() => view.TimoAccountChoices()),
                to => TimoSwitchAccount(owner, to),
                () => TimoChoices(owner),
                () => TimoFullAutoClicked(),
                () => TimoCancelStart(owner, account));
        }

        /// <summary>
        /// Move TIGmo to another account: a live one asks for LIVE to be typed,
        /// and a SIM account with positions nobody guards asks about them first.
        /// </summary>
        void TimoSwitchAccount(IWin32Window owner, string to)
        {
            var view = BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster));
            var plan = view.TimoSwitchPlan(to);
            if (plan.Refused != null) { TimoCard.Tell(owner, "Not yet.", plan.Refused); return; }
            int size = BrokeragePlusV2View.TimoSession()?.MoneyMachineSettings?.PositionSize ?? 0;
            if (size <= 0) size = 1000;
            if (plan.ConfirmLive && TimoAlreadyOn(plan.To)) { TimoShowStatus(owner, plan.To, size); return; }
            bool confirmed = false;
            if (plan.ConfirmLive)
            {
                if (!TimoLiveTypedFor(plan.To) && !TimoLiveSwitchDialog.Ask(owner, BrokeragePlusV2View.TimoAccountLabel(plan.To),
                    view.TimoLiveConfirmText(plan.To, size), () => TimoAlreadyOn(plan.To))) return;
                confirmed = true;
            }
            var openAnswers = new List<string>();
            if (!plan.ResumeTarget && !plan.ToLive)
            {
                var unguarded = BrokeragePlusV2View.TimoOpenIn(plan.To).Where(o => !o.Guarded)
                    .Select(o => Tuple.Create(o.Symbol, o.Shares)).ToList();
                if (unguarded.Count > 0)
                {
                    openAnswers = TimoCard.AskAboutOpen(owner, BrokeragePlusV2View.TimoAccountLabel(plan.To), unguarded, plan.ToLive);
                    if (openAnswers == null) return;
                }
            }
            var switched = view.TimoSwitchTo(plan.To, confirmed, _timoMode, openAnswers);
            if (!switched.Item1) { TimoCard.Tell(owner, "I stayed put.", switched.Item2); return; }
            TimoRememberLive(plan.ToLive, plan.To);
            TimoRemember(plan.To, size);
            TimoStatusWindow.CloseOpen();
            TimoShowStatus(owner, plan.To, size);
        }

        /// <summary>
        /// Open Brokerage Plus ver2 and keep trying the start until it takes or
        /// says why not: a missing SIM account is waited on for six seconds, an
        /// unseen account for twenty.
        /// </summary>
        void TimoGo(IWin32Window owner, Func<BrokeragePlusV2View, string> start, string startedHead, string account = null, int sizeDollars = 0, Action started = null)
        {
            if (TimoBlockedByClassic(owner)) return;
            ShowBrokeragePlusV2Instance();
            var view = BrokeragePlusV2View.Shared(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster));
            _timoGoingAccount = account;
            int tries = 0;
            var wait = new Timer { Interval = 500 };
            wait.Tick += (a, b) =>
            {
                tries++;
                string outcome = start(view);
                bool noSim = outcome.StartsWith("I need a SIM account");
                if (noSim && tries < 12) return;
                if (outcome.StartsWith("I can't see") && tries < 40) return;
                wait.Stop();
                wait.Dispose();
                _timoGoingAccount = null;
                if (noSim || outcome.StartsWith("I didn't") || outcome.StartsWith("I'm already") || outcome.StartsWith("I need"))
                {
                    TimoCard.Tell(owner, "Not yet.", outcome);
                    return;
                }
                string startedIn = view.TimoStartedIn ?? view.TimoSimAccountNames().FirstOrDefault();
                TimoRemember(startedIn, sizeDollars > 0 ? sizeDollars : 1000);
                MomentumFeed.HoldForTimo(_mainProgram.ConnectionMaster);
                TimoShowStatus(owner, startedIn, sizeDollars > 0 ? sizeDollars : 1000);
                try { started?.Invoke(); }
                catch (Exception e) { e.ToString(); }
            };
            wait.Start();
        }

        public void MainInit()
        {
            // Once the program has had time to connect, offer back what TIGmo
            // was driving when it closed.
            var timoRestart = new Timer { Interval = 20000 };
            timoRestart.Tick += (a, b) =>
            {
                timoRestart.Stop();
                timoRestart.Dispose();
                try { TimoCheckAfterRestart(); }
                catch (Exception e) { e.ToString(); }
            };
            timoRestart.Start();
            TimoChart.TradeThis = TimoTradeThis;
            TimoChart.AddToTimo = TimoAddThis;
            TimoChart.TradeRsWithTimo = TimoTradeRs;
            TimoChartPane.MakeSource = () => new ServerChartDataSource(_mainProgram.ConnectionMaster, _mainProgram as System.Windows.Forms.Control);
            try { TimoRunnerStore.Listen(); }
            catch (Exception e) { e.ToString(); }
            try { TimoChart.Icon = TimoMark.Icon(); }
            catch (Exception e) { e.ToString(); }

            var robotItem = _mainProgram.AddToToolsMenu("&Brokerage Plus", () => ShowRobotInstance());
            robotItem.Image = Robot.WindowIconCache.MenuImage;
            var brokeragePlusV2Item = _mainProgram.AddToToolsMenu("Brokerage Plus ver2", () => ShowBrokeragePlusV2Instance());
            brokeragePlusV2Item.Image = BPlusTitleIcon.MenuImage(32);
            var toolsMenu = brokeragePlusV2Item.Owner;
            if (toolsMenu != null && toolsMenu == robotItem.Owner)
            {
                // Right after the classic item.
                toolsMenu.Items.Remove(brokeragePlusV2Item);
                toolsMenu.Items.Insert(toolsMenu.Items.IndexOf(robotItem) + 1, brokeragePlusV2Item);
            }
            var panelItem = _mainProgram.AddToToolsMenu("Brokerage Panel", null);
            panelItem.Image = BPlusTitleIcon.MenuImage(32);
            Action redrawItems = () =>
            {
                try
                {
                    brokeragePlusV2Item.Image = BPlusTitleIcon.MenuImage(32);
                    panelItem.Image = BPlusTitleIcon.MenuImage(32);
                }
                catch (Exception e) { e.ToString(); }
            };
            ModernThemeService.Changed += (a, b) =>
            {
                try
                {
                    var mainForm = _mainProgram as Form;
                    if (mainForm == null || mainForm.IsDisposed || mainForm.Disposing) return;
                    if (mainForm.InvokeRequired) mainForm.BeginInvoke(redrawItems);
                    else redrawItems();
                }
                catch (Exception e) { e.ToString(); }
            };
            foreach (string kind in BrokeragePlusV2View.StandalonePanels)
            {
                string theKind = kind;
                panelItem.DropDownItems.Add(new ToolStripMenuItem(PanelMenuName(theKind), null, (a, b) => OpenBrokeragePanel(theKind)));
            }
            if (toolsMenu != null && toolsMenu == brokeragePlusV2Item.Owner)
            {
                toolsMenu.Items.Remove(panelItem);
                toolsMenu.Items.Insert(toolsMenu.Items.IndexOf(brokeragePlusV2Item) + 1, panelItem);
            }
            // TIGmo's own start: the chart buttons and the status window only reach a TIGmo that is already on.
            _mainProgram.AddToToolsMenu("TIGmo Full Auto", () => TimoFullAutoClicked());
            var accountsMenu = _mainProgram.AddToRealToolsMenu("Trading Accounts", null);
            accountsMenu.DropDownItems.Add(new ToolStripMenuItem("..."));
            accountsMenu.DropDownOpening += (a, b) => FillTradingAccountsMenu(accountsMenu);

            var mainWindow = _mainProgram as Form;
            if (mainWindow != null)
            {
                mainWindow.FormClosing += (sender, e) =>
                {
                    if (e.Cancel) return;
                    TimoStatusWindow.AppClosing();
                    BrokeragePlusV2Window.ApplicationClosing = true;
                    TimoRememberOnClose();
                };
            }
            System.Windows.Forms.Application.ApplicationExit += (a, b) =>
            {
                TimoStatusWindow.AppClosing();
                try { BrokeragePlusV2Engine.Existing?.Shutdown(); }
                catch (Exception e) { e.ToString(); }
            };
            if (!GuiEnvironment.OPTIMA)
                _toolbarPanel = _mainProgram.AddPanelToToolBar(() => ShowToolbarBrokers(), () => ConnectToolbarSimulatedTrading())?.Control;

            AddArmMenuItem();
            WatchForRaceWindows();
            Robot.RegisterLayout();
            BrokeragePlusV2Window.RegisterLayout(() =>
                System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed)
                    ? null
                    : BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster));
            BrokeragePlusV2PanelWindow.RegisterLayout();
            MarketMomentumWindowV2.Install(_mainProgram, () => _mainDockPanelName, () => _mainDockPanelTitle);
            FormWithSingleControl.RegisterLayout();
            TradeEntry.RegisterLayout();
            OrderEntryForm.RegisterLayout();
            MoneyMachineLaunchForm.RegisterLayout();

            GuiEnvironment.RobotStrategyMenuCode = AddStrategyItemsToMenu;
            GuiEnvironment.ChartTradeInitiated = ChartTradeInitiated;
            GuiEnvironment.ChartManualTradeInitiated = ChartManualTradeInitiated;
            GuiEnvironment.ChartBracketOrderTradeInitiated = ChartBracketOrderTradeInitiated;
            GuiEnvironment.ChartAddBracketToTrade = ChartAddBracketToTrade;
            GuiEnvironment.RobotStrategyEditMenu = AddEdtStrategyItemToMenu;
            GuiEnvironment.ChartOpenStrategyTab = OpenChartStrategyTab;
            GuiEnvironment.ChartOpenRobotInstance = OpenRobotInstance;
            GuiEnvironment.ChartEditDefaultStrategy = EditDefaultChartStrategy;
            GuiEnvironment.LaunchMoneyMachineFromRace = LaunchMoneyMachineFromRace;
            GuiEnvironment.ToggleMoneyMachineStrip = form =>
            {
                var described = Describe(form);
                if (described != null) MmStrip.Toggle(described);
            };
            GuiEnvironment.HasMoneyMachineStrip = MmStrip.On;
            GuiEnvironment.SaveMoneyMachineStrip = MmStrip.SaveTo;
            GuiEnvironment.RestoreMoneyMachineStrip = (form, description) =>
            {
                var described = Describe(form);
                if (described != null) MmStrip.RestoreFrom(described, description);
            };
            GuiEnvironment.BrokeragePlusV2Running = () => BrokeragePlusV2Engine.Existing != null;
            if (!GuiEnvironment.OPTIMA)
            {
                GuiEnvironment.ListSimAccounts = done => OddsMakerSimLaunch.ListAccounts(_mainProgram.ConnectionMaster, done);
                GuiEnvironment.StartSimStrategy = launch => OddsMakerSimLaunch.Start(_mainProgram.ConnectionMaster, launch, ShowBrokeragePlusV2Instance);
            }
            GuiEnvironment.ListMoneyMachineAccounts = GuiEnvironment.OPTIMA ? null
                : new Action<Action<OmMmAccounts>>(done => OddsMakerToMoneyMachine.ListAccounts(_mainProgram.ConnectionMaster, done));
            GuiEnvironment.StartMoneyMachineStrategy = GuiEnvironment.OPTIMA ? null
                : new Action<OmMmLaunch>(launch => OddsMakerToMoneyMachine.Start(_mainProgram.ConnectionMaster, launch, ShowBrokeragePlusV2Instance));
            GuiEnvironment.SaveMoneyMachineDefaults = OddsMakerToMoneyMachine.SaveDefaults;
            GuiEnvironment.ShowBrokeragePlusV2 = ShowBrokeragePlusV2Instance;
            GuiEnvironment.BrokeragePlusV2TicketShowing = () => BrokeragePlusV2View.Existing?.TicketShowing;
            GuiEnvironment.BrokeragePlusV2TicketTab = () => BrokeragePlusV2View.Existing?.TicketTabBounds() ?? Rectangle.Empty;
            GuiEnvironment.ShowMoneyMachineSettings = () =>
            {
                ShowBrokeragePlusV2Instance();
                BrokeragePlusV2View.Existing?.ShowMoneyMachineSettings();
            };
            TradingBackend.Current = new EngineTradingBackend(() => BrokeragePlusV2Engine.Existing);
            TradeTicketView.UseAppSymbolInfo();
        }

        /// <summary>
        /// The chart's edit-strategy items: the old ones are removed, and new ones
        /// added only for the classic window.
        /// </summary>
        void AddEdtStrategyItemToMenu(ContextMenuStrip menuStrip, bool isLong, bool clearMenuItems)
        {
            if (menuStrip.Items.Count <= 0) return;
            foreach (var old in menuStrip.Items.OfType<RobotMenuItem>().ToList())
            {
                int index = menuStrip.Items.IndexOf(old);
                menuStrip.Items.Remove(old);
                if (menuStrip.Items.Count > index)
                {
                    var separator = menuStrip.Items[index] as ToolStripSeparator;
                    if (separator != null) menuStrip.Items.Remove(separator);
                }
            }
            if (clearMenuItems || Ver2Engine != null) return;
            var buyItem = new RobotMenuItem { Visible = isLong, Text = "Edit Chart Buy Strategy..." };
            buyItem.Click += EditLongStrategyMenuItem_Click;
            menuStrip.Items.Add(buyItem);
            var shortItem = new RobotMenuItem { Visible = !isLong, Text = "Edit Chart Short Strategy..." };
            shortItem.Click += EditShortStrategyMenuItem_Click;
            menuStrip.Items.Add(shortItem);
        }

        void OpenRobotInstance()
        {
            if (Ver2Engine != null) return;
            EnsureRobotInstance();
        }

        /// <summary>
        /// The ver2 engine when it is the one trading, otherwise null.
        /// </summary>
        static BrokeragePlusV2Engine Ver2Engine
        {
            get { return RobotUtils.Current as BrokeragePlusV2Engine; }
        }

        void OpenChartStrategyTab()
        {
            if (Ver2Engine != null)
            {
                BrokeragePlusV2Window.BringExistingToFront();
                return;
            }
            if (!ShowRobotInstance()) return;
            _theRobot.OpenChartStrategyTab();
        }

        void EditDefaultChartStrategy(bool isBuy)
        {
            if (Ver2Engine != null)
            {
                BrokeragePlusV2Window.BringExistingToFront();
                return;
            }
            if (!ShowRobotInstance()) return;
            _theRobot.EditDefaultChartStrategy(isBuy);
        }

        /// <summary>
        /// A trade placed on a chart. With ver2 it becomes a stop or limit order
        /// for the chart's quantity and account; with the classic window it goes
        /// to the chart strategy, or straight in when a quantity was quoted.
        /// </summary>
        public void ChartTradeInitiated(string symbol, double orderPrice, double lastPrice, bool isBuy, string quoteType, string accountName, double? quoteQuantity)
        {
            var engine = Ver2Engine;
            if (engine != null)
            {
                bool quoted = quoteType.HasValue() && quoteQuantity.HasValue && quoteQuantity.Value > 0d;
                double quantity = quoted ? quoteQuantity.Value : (double)engine.ChartTradeQuantity;
                string unit = quoted ? quoteType : engine.ChartTradeQuantityIsDollars ? "dollars" : "shares";
                string account = !string.IsNullOrEmpty(accountName) ? accountName : engine.ChartTradeAccount?.Name;
                if (quantity <= 0d || string.IsNullOrEmpty(account)) return;
                bool stop = isBuy && orderPrice > lastPrice || !isBuy && orderPrice < lastPrice;
                ChartManualTradeInitiated(symbol, isBuy, orderPrice, quantity, stop ? "STP" : "LMT", account, unit, lastPrice, DAY_TIF);
                return;
            }
            FindExistingRobotForm();
            if (_theRobot == null || _theRobot.IsDisposed) return;
            var longStrategies = _theRobot.UserStrategies.ToList().Where(x => x.Long && x.ChartLongStrategy).ToList();
            var shortStrategies = _theRobot.UserStrategies.ToList().Where(x => !x.Long && x.ChartShortStrategy).ToList();
            if (isBuy)
            {
                var row = new RowData();
                row.Data["SYMBOL"] = symbol;
                row.Data["c_Price"] = lastPrice;
                row.Data["MANUALLY_INITIATED"] = "1";
                if (orderPrice > lastPrice)
                {
                    row.Data["ENTRY_ORDER_TYPE"] = "STP";
                    row.Data["EntryStopPrice"] = orderPrice;
                }
                else if (orderPrice <= lastPrice)
                {
                    row.Data["ENTRY_ORDER_TYPE"] = "LMT";
                    row.Data["EntryLimitPrice"] = orderPrice;
                }
                if (quoteType.HasValue() && quoteQuantity.HasValue)
                {
                    string orderType = (string)row.Data["ENTRY_ORDER_TYPE"];
                    ChartManualTradeInitiated(symbol, isBuy, orderPrice, quoteQuantity.Value, orderType, accountName, quoteType, lastPrice, DAY_TIF);
                    return;
                }
                if (longStrategies.Count > 0)
                    _theRobot.ProcessAlertReceived(row, longStrategies[0], (decimal)lastPrice);
            }
            else
            {
                var row = new RowData();
                row.Data["SYMBOL"] = symbol;
                row.Data["c_Price"] = lastPrice;
                row.Data["MANUALLY_INITIATED"] = "1";
                if (orderPrice < lastPrice)
                {
                    row.Data["ENTRY_ORDER_TYPE"] = "STP";
                    row.Data["EntryStopPrice"] = orderPrice;
                }
                else if (orderPrice >= lastPrice)
                {
                    row.Data["ENTRY_ORDER_TYPE"] = "LMT";
                    row.Data["EntryLimitPrice"] = orderPrice;
                }
                if (quoteType.HasValue() && quoteQuantity.HasValue)
                {
                    string orderType = (string)row.Data["ENTRY_ORDER_TYPE"];
                    ChartManualTradeInitiated(symbol, isBuy, orderPrice, quoteQuantity.Value, orderType, accountName, quoteType, lastPrice, DAY_TIF);
                    return;
                }
                if (shortStrategies.Count > 0)
                    _theRobot.ProcessAlertReceived(row, shortStrategies[0], (decimal)lastPrice);
            }
        }

        public void ChartBracketOrderTradeInitiated(ChartBracketOrderEntryModel model)
        {
            var engine = RobotUtils.Current as BrokeragePlusV2Engine;
            if (engine != null)
            {
                if (string.IsNullOrEmpty(model.AccountName)) return;
                IBroker broker = engine.GetBroker(model.AccountName);
                if (broker == null) return;
                Account account = engine.GetAccount(broker, model.AccountName);
                if (account == null) return;
                OrderEntryModel order = OrderEntryModel.CreateFrom(model, engine, account);
                if (order == null) return;
                engine.orderEntry_TradeSubmitted2(order);
                return;
            }
            FindExistingRobotForm();
            if (_theRobot == null || _theRobot.IsDisposed) return;
            if (string.IsNullOrEmpty(model.AccountName)) return;
            IBroker robotBroker = _theRobot.GetBroker(model.AccountName);
            if (robotBroker == null) return;
            Account robotAccount = _theRobot.GetAccount(robotBroker, model.AccountName);
            if (robotAccount == null) return;
            OrderEntryModel robotOrder = OrderEntryModel.CreateFrom(model, _theRobot, robotAccount);
            if (robotOrder == null) return;
            _theRobot.orderEntry_TradeSubmitted2(robotOrder);
        }

        void ChartAddBracketToTrade(string orderId, double? targetPrice, double? stopLossPrice, string ocaGroup = null)
        {
            var engine = Ver2Engine;
            if (engine != null)
            {
                engine.AddBracketOrdersToTrade(orderId, targetPrice, stopLossPrice, ocaGroup);
                return;
            }
            FindExistingRobotForm();
            if (_theRobot != null && !_theRobot.IsDisposed)
                _theRobot.AddBracketOrdersToTrade(orderId, targetPrice, stopLossPrice, ocaGroup);
        }

        public void ChartManualTradeInitiated(string symbol, bool isBuy, double price, double quoteQuantity, string orderType, string accountName, string quoteType, double lastPrice, string tif, string ocaGroup = null, TradeOrderSource? source = null, bool? autoSend = null, Action OnCanceledExecuteTradeImmediately = null)
        {
            var engine = RobotUtils.Current as BrokeragePlusV2Engine;
            if (engine != null)
            {
                ChartManualTradeInitiatedVer2(engine, symbol, isBuy, price, quoteQuantity, orderType, accountName, quoteType, tif, ocaGroup, source, autoSend, OnCanceledExecuteTradeImmediately);
                return;
            }
            FindExistingRobotForm();
            if (_theRobot == null || _theRobot.IsDisposed) return;
            if (string.IsNullOrEmpty(accountName)) return;
            IBroker broker = _theRobot.GetBroker(accountName);
            if (broker == null) return;
            Account account = _theRobot.GetAccount(broker, accountName);
            if (account == null) return;
            var order = new OrderEntryModel();
            order.AutoSend = autoSend;
            order.OnCanceledExecuteTradeImmediately = OnCanceledExecuteTradeImmediately;
            order.TradeType = TradeType.Limit;
            if (orderType.EqualsIgnoreCase("stop") || orderType.EqualsIgnoreCase("stp"))
                order.TradeType = TradeType.Stop;
            else if (orderType.EqualsIgnoreCase("market") || orderType.EqualsIgnoreCase("mkt"))
                order.TradeType = TradeType.Market;
            if (tif.EqualsIgnoreCase("week"))
            {
                order.TimeInForce = "GTD";
                order.LimitGoodForSeconds = 604800;
            }
            else if (tif.EqualsIgnoreCase("gtc"))
                order.TimeInForce = "GTC";
            else if (tif.EqualsIgnoreCase("DayFillPrePost"))
            {
                order.TimeInForce = "DAY";
                if (order.TradeType == TradeType.Limit) order.FillPrePostMarket = true;
            }
            else if (tif.EqualsIgnoreCase("GTCFillPrePost"))
            {
                order.TimeInForce = "GTC";
                if (order.TradeType == TradeType.Limit) order.FillPrePostMarket = true;
            }
            else
                order.TimeInForce = "DAY";
            if (quoteType.EqualsIgnoreCase("dollars") || quoteType.EqualsIgnoreCase("dlrs"))
            {
                decimal? shares = OrderEntryControl.CalculateSharesFromQuantity(_theRobot.GetInstrument(symbol, "STK"), (int)quoteQuantity);
                if (!shares.HasValue) return;
                order.Shares = shares.Value;
            }
            else
                order.Shares = (decimal)quoteQuantity;
            order.OrderAccount = account;
            if (order.TradeType == TradeType.Limit)
                order.Price = (decimal)price;
            else if (order.TradeType == TradeType.Stop)
                order.StopPrice = (decimal)price;
            order.Symbol = symbol;
            order.Buy = isBuy;
            if (!string.IsNullOrEmpty(ocaGroup)) order.OcaGroup = new OcaGroup(ocaGroup);
            if (source.HasValue) order.TradeOrderSource = source.Value;
            _theRobot.orderEntry_TradeSubmitted2(order);
        }

        void ChartManualTradeInitiatedVer2(BrokeragePlusV2Engine engine, string symbol, bool isBuy, double price, double quoteQuantity, string orderType, string accountName, string quoteType, string tif, string ocaGroup, TradeOrderSource? source, bool? autoSend, Action onCanceledExecuteTradeImmediately)
        {
            if (string.IsNullOrEmpty(accountName)) return;
            IBroker broker = engine.GetBroker(accountName);
            if (broker == null) return;
            Account account = engine.GetAccount(broker, accountName);
            if (account == null) return;
            var order = new OrderEntryModel();
            order.AutoSend = autoSend;
            order.OnCanceledExecuteTradeImmediately = onCanceledExecuteTradeImmediately;
            order.TradeType = TradeType.Limit;
            if (orderType.EqualsIgnoreCase("stop") || orderType.EqualsIgnoreCase("stp"))
                order.TradeType = TradeType.Stop;
            else if (orderType.EqualsIgnoreCase("market") || orderType.EqualsIgnoreCase("mkt"))
                order.TradeType = TradeType.Market;
            if (tif.EqualsIgnoreCase("week"))
            {
                order.TimeInForce = "GTD";
                order.LimitGoodForSeconds = 604800;
            }
            else if (tif.EqualsIgnoreCase("gtc"))
                order.TimeInForce = "GTC";
            else if (tif.EqualsIgnoreCase("DayFillPrePost"))
            {
                order.TimeInForce = "DAY";
                if (order.TradeType == TradeType.Limit) order.FillPrePostMarket = true;
            }
            else if (tif.EqualsIgnoreCase("GTCFillPrePost"))
            {
                order.TimeInForce = "GTC";
                if (order.TradeType == TradeType.Limit) order.FillPrePostMarket = true;
            }
            else
                order.TimeInForce = "DAY";
            if (quoteType.EqualsIgnoreCase("dollars") || quoteType.EqualsIgnoreCase("dlrs"))
            {
                decimal? shares = OrderEntryControl.CalculateSharesFromQuantity(engine.GetInstrument(symbol, "STK"), (int)quoteQuantity);
                if (!shares.HasValue) return;
                order.Shares = shares.Value;
            }
            else
                order.Shares = (decimal)quoteQuantity;
            order.OrderAccount = account;
            if (order.TradeType == TradeType.Limit)
                order.Price = (decimal)price;
            else if (order.TradeType == TradeType.Stop)
                order.StopPrice = (decimal)price;
            order.Symbol = symbol;
            order.Buy = isBuy;
            if (!string.IsNullOrEmpty(ocaGroup)) order.OcaGroup = new OcaGroup(ocaGroup);
            if (source.HasValue) order.TradeOrderSource = source.Value;
            engine.orderEntry_TradeSubmitted2(order);
        }

        bool ShowRobotInstance()
        {
            if (BlockedByBrokeragePlusV2()) return false;
            if (_theRobot == null || _theRobot.IsDisposed) FindOrCreateRobotInstance();
            if (_theRobot == null || _theRobot.IsDisposed) return false;
            if (_theRobot.WindowState != FormWindowState.Normal) _theRobot.WindowState = FormWindowState.Normal;
            _theRobot.BringToFront();
            return true;
        }

        void EnsureRobotInstance()
        {
            if (BlockedByBrokeragePlusV2()) return;
            if (_theRobot == null || _theRobot.IsDisposed) FindOrCreateRobotInstance();
        }

        /// <summary>
        /// True, after saying so, when ver2 is open or still holds accounts, so
        /// the classic window must not open. A ver2 engine holding nothing is shut down.
        /// </summary>
        bool BlockedByBrokeragePlusV2()
        {
            if (System.Windows.Forms.Application.OpenForms.OfType<BrokeragePlusV2Window>().Any(f => !f.IsDisposed))
            {
                MessageBox.Show("Close Brokerage Plus ver2 before opening Brokerage Plus (classic).", "Brokerage Plus", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            }
            var engine = BrokeragePlusV2Engine.Existing;
            if (engine == null) return false;
            string holding = engine.Holding;
            if (holding == null)
            {
                engine.Shutdown();
                return false;
            }
            MessageBox.Show("Brokerage Plus ver2 has the accounts - " + holding + "." + Environment.NewLine + Environment.NewLine
                + "Disconnect them in Tools > Trading Accounts before opening Brokerage Plus (classic).",
                "Brokerage Plus", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return true;
        }

        static string PanelMenuName(string kind)
        {
            switch (kind)
            {
                case "FocusChart": return "Focus Chart";
                case "EquityCurve": return "Equity Curve";
                case "MoneyMachine": return "Money Machine";
                default: return kind;
            }
        }

        void OpenBrokeragePanel(string kind)
        {
            if (System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
            {
                MessageBox.Show("Close Brokerage Plus (classic) before opening a Brokerage Plus ver2 panel.", "Brokerage Plus", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            BrokeragePlusV2View.OpenPanelWindow(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster), kind);
        }

        void FillTradingAccountsMenu(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            if (System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
            {
                var connectItem = new ToolStripMenuItem("Connect in Brokerage Plus...");
                connectItem.Click += (sender, args) => ShowRobotInstance();
                menu.DropDownItems.Add(connectItem);
                return;
            }
            FillBrokerItems(menu.DropDownItems, false);
        }

        void AskSignOut(BrokeragePlusV2Engine engine, IBroker broker)
        {
            string name = broker.Name();
            bool connected = false;
            try { connected = broker.IsConnected(); }
            catch (Exception e) { e.ToString(); }
            int orders, positions, strategies;
            engine.SignOutHolds(broker, out orders, out positions, out strategies);
            string question = BrokerSignOut.Question(name, connected, orders, positions, strategies);
            var answer = MessageBox.Show(_mainProgram as IWin32Window, question, "Unregister " + name,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (DialogResult.Yes != answer) return;
            engine.SignOutByUser(broker);
        }

        /// <summary>
        /// One item per broker: connect or disconnect, settings, sign-out,
        /// reporting, and its accounts. With openTrading, ways into ver2 follow.
        /// </summary>
        void FillBrokerItems(ToolStripItemCollection items, bool openTrading)
        {
            var engine = BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster);
            List<IBroker> brokers = engine.AllBrokers;
            if (brokers.Count == 0)
            {
                items.Add(new ToolStripMenuItem("No brokers installed") { Enabled = false });
                return;
            }
            foreach (IBroker broker in brokers)
            {
                IBroker theBroker = broker;
                bool connected = false;
                try { connected = theBroker.IsConnected(); }
                catch (Exception e) { e.ToString(); }
                var brokerItem = new ToolStripMenuItem(theBroker.Name())
                {
                    Image = connected ? theBroker.ImageOn() : theBroker.ImageOff(),
                    ImageScaling = ToolStripItemImageScaling.None,
                };
                bool alwaysOn = connected && SimAlwaysOn.IsSim(theBroker.InternalCode());
                var connectItem = new ToolStripMenuItem(alwaysOn ? "Always on" : connected ? "Disconnect" : "Connect") { Enabled = !alwaysOn };
                connectItem.Click += (sender, args) =>
                {
                    try
                    {
                        if (theBroker.IsConnected())
                        {
                            var existing = BrokeragePlusV2Engine.Existing;
                            if (existing != null) existing.DisconnectByUser(theBroker);
                            else theBroker.Disconnect();
                        }
                        else
                        {
                            var existing = BrokeragePlusV2Engine.Existing;
                            if (existing != null) existing.BeginConnect(theBroker);
                            else theBroker.Connect();
                        }
                    }
                    catch (Exception e) { e.ToString(); }
                };
                brokerItem.DropDownItems.Add(connectItem);
                if (theBroker.HasSettings())
                {
                    var settingsItem = new ToolStripMenuItem("Settings") { Image = theBroker.ImageSettings(), ImageScaling = ToolStripItemImageScaling.None };
                    settingsItem.Click += (sender, args) =>
                    {
                        try { theBroker.ShowSettings(); }
                        catch (Exception e) { e.ToString(); }
                    };
                    brokerItem.DropDownItems.Add(settingsItem);
                }
                if (BrokerSignOut.Offered(theBroker))
                {
                    var signOutItem = new ToolStripMenuItem("Unregister User...")
                    {
                        Enabled = !engine.IsConnecting(theBroker),
                        ToolTipText = BrokerSignOut.MenuTip(theBroker.Name()),
                    };
                    signOutItem.Click += (sender, args) =>
                    {
                        try { AskSignOut(engine, theBroker); }
                        catch (Exception e) { e.ToString(); }
                    };
                    brokerItem.DropDownItems.Add(signOutItem);
                }
                if (theBroker.HasReporting())
                {
                    var reportingItem = new ToolStripMenuItem("Reporting") { Image = theBroker.ImageReporting(), ImageScaling = ToolStripItemImageScaling.None };
                    reportingItem.Click += (sender, args) =>
                    {
                        try { theBroker.ShowReporting(); }
                        catch (Exception e) { e.ToString(); }
                    };
                    brokerItem.DropDownItems.Add(reportingItem);
                }
                var accounts = engine.AccountsList
                    .Where(account => account != null && account.Broker == theBroker)
                    .OrderBy(account => account.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                if (accounts.Count > 0)
                {
                    brokerItem.DropDownItems.Add(new ToolStripSeparator());
                    foreach (Account account in accounts)
                        brokerItem.DropDownItems.Add(new ToolStripMenuItem(Privacy.ShownPrivacyName(account)) { Enabled = false });
                }
                items.Add(brokerItem);
            }
            if (!openTrading) return;
            items.Add(new ToolStripSeparator());
            var openItem = new ToolStripMenuItem("Open Brokerage Plus ver2") { Image = BPlusTitleIcon.MenuImage(32), ImageScaling = ToolStripItemImageScaling.None };
            openItem.Click += (sender, args) => ShowBrokeragePlusV2Instance();
            items.Add(openItem);
            var panelsItem = new ToolStripMenuItem("Open a Panel");
            foreach (string kind in BrokeragePlusV2View.StandalonePanels)
            {
                string theKind = kind;
                panelsItem.DropDownItems.Add(new ToolStripMenuItem(PanelMenuName(theKind), null, (sender, args) => OpenBrokeragePanel(theKind)));
            }
            items.Add(panelsItem);
        }

        void ShowBrokeragePlusV2Instance()
        {
            if (System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
            {
                MessageBox.Show("Close Brokerage Plus (classic) before opening Brokerage Plus ver2.", "Brokerage Plus ver2", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (BrokeragePlusV2Window.BringExistingToFront()) return;
            BrokeragePlusV2Window.ShowInstance(BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster),
                GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
        }

        void ShowToolbarBrokers()
        {
            if (System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
            {
                ShowRobotInstance();
                return;
            }
            var menu = new ContextMenuStrip();
            FillBrokerItems(menu.Items, true);
            if (_toolbarPanel != null && !_toolbarPanel.IsDisposed)
            {
                menu.Show(_toolbarPanel, new Point(0, _toolbarPanel.Height));
                return;
            }
            menu.Show(Cursor.Position);
        }

        void ConnectToolbarSimulatedTrading()
        {
            if (System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed))
            {
                ConnectToSimulatedTrading();
                return;
            }
            BrokeragePlusV2Engine.Shared(_mainProgram.ConnectionMaster).ConnectSimulatedTrading();
        }

        void ConnectToSimulatedTrading()
        {
            if (!ShowRobotInstance()) return;
            _theRobot.ConnectToSimulatedTrading();
        }

        void ShowMoneyMachineLaunchForm()
        {
            var authorizations = GuiEnvironment.Authorizations;
            bool premium = authorizations.Count != 0
                && (authorizations.ContainsKey("bplusholly") && authorizations["bplusholly"]
                    || authorizations.ContainsKey("ai") && authorizations["ai"]);
            if (!premium)
            {
                MessageBox.Show("The Money Machine is for Premium Users Only", "CyleNia");
                return;
            }
            if (!ShowRobotInstance()) return;
            _theRobot.ConnectToSimulatedTrading();
            if (_theRobot.MoneyMachineLaunchForm == null || _theRobot.MoneyMachineLaunchForm.IsDisposed)
            {
                var layout = LayoutManager.Instance();
                string userFile = layout.Directory + "\\" + MoneyMachineLaunchForm.DEFAULT_FILENAME;
                string sharedRoot = ProductIdentity.Current.SharedDefaultsRoot;
                string sharedFile = sharedRoot + "\\" + _mainProgram.AppNameInternal + "\\" + MoneyMachineLaunchForm.DEFAULT_FILENAME;
                XmlNode saved = null;
                if (File.Exists(userFile)) saved = layout.GetXmlFromFile(userFile);
                else if (File.Exists(sharedFile)) saved = layout.GetXmlFromFile(sharedFile);
                if (saved != null)
                {
                    layout.Restore(saved, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                    FindExistingRobotForm();
                }
                else
                    _theRobot.MoneyMachineLaunchForm = new MoneyMachineLaunchForm(_theRobot);
            }
            if (_theRobot.MoneyMachineLaunchForm.Visible)
            {
                _theRobot.MoneyMachineLaunchForm.BringToFront();
                return;
            }
            _theRobot.MoneyMachineLaunchForm.Show();
        }

        /// <summary>
        /// The race's own Money Machine button: once the brokers are ready, the
        /// race is attached to the default race profile and the Money Machine starts.
        /// </summary>
        async void LaunchMoneyMachineFromRace(IMoneyMachineRace realTimeStockRaceForm)
        {
            var authorizations = GuiEnvironment.Authorizations;
            bool premium = authorizations.Count != 0
                && (authorizations.ContainsKey("bplusholly") && authorizations["bplusholly"]
                    || authorizations.ContainsKey("ai") && authorizations["ai"]);
            if (!premium)
            {
                MessageBox.Show("The Money Machine is for Premium Users Only", "CyleNia");
                return;
            }
            if (!ShowRobotInstance()) return;
            if (!_theRobot.SimulatedTradingConnected) _theRobot.ConnectToSimulatedTrading();
            PositionsGrid positionsGrid = _theRobot.GetPositionsGridWithDefaultRaceMoneyMachineSettings(realTimeStockRaceForm);
            if (positionsGrid == null) return;
            if (positionsGrid.MoneyMachineRunning)
            {
                MessageBox.Show("A race is already using the Money Machine Race Default Profile.", "CyleNia");
                return;
            }
            while (_theRobot.BrokerInitializing() || positionsGrid.Accounts.Count == 0)
                await Task.Delay(TimeSpan.FromSeconds(1));
            if (!realTimeStockRaceForm.RaceRunning)
            {
                MessageBox.Show("The race should be running before starting the Money Machine.", "CyleNia");
                return;
            }
            realTimeStockRaceForm.CanAttachToMoneyMachine = true;
            realTimeStockRaceForm.AttachedToMoneyMachine = true;
            if (positionsGrid.StartStopMoneyMachineButtonClick(realTimeStockRaceForm))
                realTimeStockRaceForm.EnableDisableLaunchMoneyMachineButton(false);
            else
                realTimeStockRaceForm.AttachedToMoneyMachine = false;
        }

        void FindExistingRobotForm()
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                var robot = form as Robot;
                if (robot != null) _theRobot = robot;
            }
        }

        /// <summary>
        /// The classic window: an open one, else one restored from the saved or
        /// shared layout, else a new one.
        /// </summary>
        void FindOrCreateRobotInstance()
        {
            FindExistingRobotForm();
            if (_theRobot != null && !_theRobot.IsDisposed) return;
            var layout = LayoutManager.Instance();
            string userFile = layout.Directory + "\\" + Robot.DEFAULT_FILENAME;
            string sharedRoot = ProductIdentity.Current.SharedDefaultsRoot;
            string sharedFile = sharedRoot + "\\" + _mainProgram.AppNameInternal + "\\" + Robot.DEFAULT_FILENAME;
            XmlNode saved = null;
            if (File.Exists(userFile)) saved = layout.GetXmlFromFile(userFile);
            else if (File.Exists(sharedFile)) saved = layout.GetXmlFromFile(sharedFile);
            if (saved != null)
            {
                layout.Restore(saved, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                FindExistingRobotForm();
                return;
            }
            _theRobot = new Robot(_mainProgram.ConnectionMaster);
            _theRobot.Show();
            _theRobot.CLICKED_MAIN_FORM_MENU = true;
        }

        /// <summary>
        /// "Trade SYMBOL" at the top of a symbol's context menu, with one item per
        /// classic strategy, and the Holly AI trades for an AI row.
        /// </summary>
        void AddStrategyItemsToMenu(ContextMenuStrip menuStrip, string symbol, string source, RowData rowData)
        {
            if (menuStrip.Items.Count > 0)
            {
                var old = menuStrip.Items.OfType<RobotMenuItem>().FirstOrDefault();
                if (old != null)
                {
                    int index = menuStrip.Items.IndexOf(old);
                    menuStrip.Items.Remove(old);
                    var separator = menuStrip.Items.Count > index ? menuStrip.Items[index] as ToolStripSeparator : null;
                    if (separator != null) menuStrip.Items.Remove(separator);
                }
            }
            if (symbol == null || symbol == "") return;
            var tradeItem = new RobotMenuItem { Text = "Trade " + symbol };
            tradeItem.Click += RobotMenuItem_Click;
            var separatorAfter = new ToolStripSeparator();
            if (source != "TL") menuStrip.Items.Insert(0, separatorAfter);
            menuStrip.Items.Insert(0, tradeItem);
            FindExistingRobotForm();
            if (_theRobot == null || _theRobot.IsDisposed) return;
            var longStrategies = _theRobot.UserStrategies.ToList().Where(x => x.Long).ToList();
            var shortStrategies = _theRobot.UserStrategies.ToList().Where(x => !x.Long).ToList();
            foreach (var strategy in longStrategies)
            {
                var item = new StrategyMenuItem(strategy, symbol, source, rowData)
                {
                    Text = "BUY using " + strategy.Name,
                    ForeColor = Color.Green,
                };
                item.Click += StrategyMenuItem_Click;
                item.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Add(item);
            }
            if (longStrategies.Count > 0 && shortStrategies.Count > 0)
                tradeItem.DropDownItems.Add(new ToolStripSeparator());
            foreach (var strategy in shortStrategies)
            {
                var item = new StrategyMenuItem(strategy, symbol, source, rowData)
                {
                    Text = "SHORT using " + strategy.Name,
                    ForeColor = Color.Red,
                };
                item.Click += StrategyMenuItem_Click;
                item.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Add(item);
            }
            if (longStrategies.Count == 0 && shortStrategies.Count == 0)
                tradeItem.DropDownItems.Add(new ToolStripMenuItem { Text = "No strategies in Brokerage+", Enabled = false });
            if (rowData == null || rowData.GetAsDouble("IS_AI_TRADE", 0d) != 1d) return;
            RowData aggressiveData = AiUtils.GetAiTradeData(rowData, true, false);
            aggressiveData.Data["ORDER_REFERENCE"] = rowData.GetAsString("ID", "");
            bool? isLong = aggressiveData.GetAsBool("IsLong");
            RowData conservativeData = AiUtils.GetAiTradeData(rowData, false, false);
            conservativeData.Data["ORDER_REFERENCE"] = rowData.GetAsString("ID", "");
            Robot robot = RobotUtils.FindExistingRobotForm();
            if (robot == null) return;
            Instrument instrument = robot.GetInstrument(symbol, "STK");
            if (!isLong.HasValue) return;
            tradeItem.DropDownItems.Insert(0, new ToolStripSeparator());
            if (isLong.Value && robot.HollyLongStrategy != null)
            {
                var aggressiveItem = new StrategyMenuItem(robot.HollyLongStrategy, symbol, source, aggressiveData)
                {
                    Text = "BUY " + AiUtils.GetAiRiskModeLabel(AiUtils.AiRiskMode.Aggressive) + " using Holly AI: " + robot.HollyLongStrategy.GetSummary(aggressiveData, instrument),
                    ForeColor = Color.Green,
                };
                aggressiveItem.Click += HollyStrategyMenuItem_Click;
                aggressiveItem.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Insert(0, aggressiveItem);
                var conservativeItem = new StrategyMenuItem(robot.HollyLongStrategy, symbol, source, conservativeData)
                {
                    Text = "BUY " + AiUtils.GetAiRiskModeLabel(AiUtils.AiRiskMode.Conservative) + " using Holly AI: " + robot.HollyLongStrategy.GetSummary(conservativeData, instrument),
                    ForeColor = Color.Green,
                };
                conservativeItem.Click += HollyStrategyMenuItem_Click;
                conservativeItem.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Insert(0, conservativeItem);
            }
            else if (!isLong.Value && robot.HollyShortStrategy != null)
            {
                var aggressiveItem = new StrategyMenuItem(robot.HollyShortStrategy, symbol, source, aggressiveData)
                {
                    Text = "SHORT " + AiUtils.GetAiRiskModeLabel(AiUtils.AiRiskMode.Aggressive) + " using Holly AI: " + robot.HollyShortStrategy.GetSummary(aggressiveData, instrument),
                    ForeColor = Color.Red,
                };
                aggressiveItem.Click += HollyStrategyMenuItem_Click;
                aggressiveItem.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Insert(0, aggressiveItem);
                var conservativeItem = new StrategyMenuItem(robot.HollyShortStrategy, symbol, source, conservativeData)
                {
                    Text = "SHORT " + AiUtils.GetAiRiskModeLabel(AiUtils.AiRiskMode.Conservative) + " using Holly AI: " + robot.HollyShortStrategy.GetSummary(conservativeData, instrument),
                    ForeColor = Color.Red,
                };
                conservativeItem.Click += HollyStrategyMenuItem_Click;
                conservativeItem.Enabled = _theRobot.Connected;
                tradeItem.DropDownItems.Insert(0, conservativeItem);
            }
        }

        void HollyStrategyMenuItem_Click(object sender, EventArgs e)
        {
            Robot robot = RobotUtils.FindExistingRobotForm();
            if (robot == null) return;
            var item = sender as StrategyMenuItem;
            if (item != null) robot.ProcessAlertReceived(item.RowData, item.Strategy, null);
        }

        void StrategyMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as StrategyMenuItem;
            if (item == null) return;
            TradingStrategy strategy = item.Strategy;
            string symbol = item.Symbol;
            string source = item.Source;
            RowData rowData = item.RowData ?? new RowData();
            if (!rowData.Data.ContainsKey("SYMBOL")) rowData.Data.Add("SYMBOL", symbol);
            rowData.Data["TRADE_SOURCE"] = "trade_menu";
            if (!rowData.Data.ContainsKey("MANUALLY_INITIATED")) rowData.Data.Add("MANUALLY_INITIATED", "1");
            strategy.ProcessAlert(rowData);
            string side = "NA";
            if (strategy != null && strategy.Long) side = "B";
            else if (strategy != null && !strategy.Long) side = "S";
            string name = "";
            if (strategy != null) name = strategy.Name;
            string brokerCode = "NA";
            if (strategy != null && strategy.Broker != null)
                brokerCode = strategy.Broker.InternalCode();
            else if (strategy != null && !string.IsNullOrEmpty(strategy.AccountName))
            {
                strategy.Broker = _theRobot.GetBroker(strategy.AccountName);
                if (strategy.Broker != null) brokerCode = strategy.Broker.InternalCode();
            }
            else if (strategy != null && strategy.Account != null)
            {
                strategy.Broker = _theRobot.GetBroker(strategy.Account);
                if (strategy.Broker != null) brokerCode = strategy.Broker.InternalCode();
            }
            GuiEnvironment.RecordUseCase("TRADE_THIS." + symbol + "." + side + "." + source + "." + brokerCode + "." + name,
                _mainProgram.ConnectionMaster.SendManager);
        }

        void RobotMenuItem_Click(object sender, EventArgs e)
        {
            if (_theRobot == null || !_theRobot.Connected || _theRobot.UserStrategies.Count == 0)
                ShowRobotInstance();
        }

        void EditLongStrategyMenuItem_Click(object sender, EventArgs e)
        {
            EditDefaultChartStrategy(true);
        }

        void EditShortStrategyMenuItem_Click(object sender, EventArgs e)
        {
            EditDefaultChartStrategy(false);
        }

        private class RobotMenuItem : ToolStripMenuItem
        {
        }

        private class StrategyMenuItem : ToolStripMenuItem
        {
            private TradingStrategy _strategy;
            private RowData _rowData;
            private string _symbol = "";
            private string _source = "";

            public TradingStrategy Strategy { get { return _strategy; } }
            public string Symbol { get { return _symbol; } }
            public string Source { get { return _source; } }
            public RowData RowData { get { return _rowData; } }

            public StrategyMenuItem(TradingStrategy strategy, string symbol, string source, RowData rowData)
            {
                _strategy = strategy;
                _symbol = symbol;
                _source = source;
                _rowData = rowData;
            }
        }
    }
}
