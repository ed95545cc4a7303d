/*
 * Turns a Money Machine risk plan into chart lines, replay marks and exit pills, and sends every
 * user edit through one commit that can be undone. MmVisWriteChart builds the keyed lines and
 * their tips, replays the plan over the bar history from the entry bar, and hands the lines, marks
 * and headline to the candle and chart controls. MmVisWriteCaps builds the toggle pills and a More
 * link whose menu opens editors, fine-tune panels or presets. Toggles, presets, dropped drags,
 * nudges and resets all go through MmVisCommit, which pushes the three stored settings strings
 * onto the undo stack before saving. A drag that is still in progress only fills _mmVisPreview
 * with an edited clone, and MmVisUndo pops a snapshot and copies it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Point = System.Windows.Point;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvvoTia.MoneyMachine;
using MmFields = EvvoTia.MoneyMachineSettingsClass;

namespace EvvoTia.BrokeragePlusV2 {
    public partial class BrokeragePlusV2View {

        /// <summary>
        /// Builds one RiskLine for each active level of the plan. Each line's Key string later
        /// picks its tip. While the wave is on, the take, trail, decay and re-entry lines are
        /// dimmed and cannot be dragged, but the stop stays draggable.
        /// </summary>
        private void MmVisWriteChart(MmFields s, MmRiskPlan plan, MmFieldSourceMap sources) {
            var waveOn = s.UseTradeWave;
            // waveNote also works as a flag: a line whose Dimmed is not null gets the wave
            // sentence added to its tip body further down.
            var waveNote = waveOn ? "wave handles exits" : null;

            var lines = new List<RiskLine>();
            if (plan.HasStop)
                lines.Add(new RiskLine {
                    Key = "stop", Kind = RiskLineKind.Stop, Price = (double)plan.StopPrice,
                    Label = (waveOn ? "Safety stop " : "Stop ") + MmVisPx(plan.StopPrice),
                    Draggable = true, Auto = sources.IsAuto(MmLevel.Stop)
                });
            // The max loss line appears only when its price is positive, and it keeps the default
            // Draggable and Auto values.
            if (plan.MaxLossPrice > 0)
                lines.Add(new RiskLine {
                    Key = "maxloss", Kind = RiskLineKind.MaxLoss, Price = (double)plan.MaxLossPrice,
                    Label = "Max loss " + MmRiskPlan.Cash(plan.MaxLossDollars)
                });

            foreach (var leg in plan.Legs) {
                // Each leg's key is "take" plus its number, so leg 2 becomes "take2". The default
                // branch of the tip switch matches that key back to its leg.
                var level = MmRiskFields.TakeLevel(leg.Number);
                lines.Add(new RiskLine {
                    Key = "take" + leg.Number, Kind = RiskLineKind.Take, Price = (double)leg.Price,
                    Label = "Sell " + leg.SellPercent.ToString("0.##") + "%  " + MmVisPx(leg.Price),
                    Draggable = !waveOn, Auto = sources.IsAuto(level), Dimmed = waveNote
                });
            }
            // Breakeven is drawn at the first leg's price, so it appears only when the plan has at
            // least one leg.
            if (plan.Legs.Count > 0)
                lines.Add(new RiskLine {
                    Key = "be", Kind = RiskLineKind.Breakeven, Price = (double)plan.Legs[0].Price,
                    Label = "Breakeven", Dimmed = waveNote
                });
            if (plan.Trails) {
                lines.Add(new RiskLine {
                    Key = "trailArm", Kind = RiskLineKind.TrailArm, Price = (double)plan.TrailArmPrice,
                    Label = "Trail arms " + MmVisPx(plan.TrailArmPrice),
                    Draggable = !waveOn, Auto = sources.IsAuto(MmLevel.TrailArm), Dimmed = waveNote
                });
                // The band runs from the arm price toward the losing side by the trail distance.
                // Long with arm 10.50 and distance 0.20 gives Price2 10.30. Short gives 10.70.
                lines.Add(new RiskLine {
                    Key = "trailDistance", Kind = RiskLineKind.TrailBand, Price = (double)plan.TrailArmPrice,
                    Price2 = (double)(plan.TrailArmPrice - (plan.IsLong ? 1 : -1) * plan.TrailDistanceDollars),
                    Label = "Trails " + MmRiskPlan.Money(plan.TrailDistanceDollars),
                    Draggable = !waveOn, Auto = sources.IsAuto(MmLevel.TrailDistance), Dimmed = waveNote
                });
            }
            // This line carries Minutes and not Price, so its Price stays 0. The keep-in-view
            // filter below drops it for that reason.
            if (plan.TimeDecayMinutes > 0)
                lines.Add(new RiskLine {
                    Key = "decay", Kind = RiskLineKind.TimeDecay, Minutes = plan.TimeDecayMinutes,
                    Label = "Out if flat at " + plan.TimeDecayMinutes + " min",
                    Draggable = !waveOn, Auto = sources.IsAuto(MmLevel.TimeDecay), Dimmed = waveNote
                });
            if (plan.ReEntryPercent > 0)
                lines.Add(new RiskLine {
                    Key = "reentry", Kind = RiskLineKind.ReEntry, Price = (double)plan.ReEntryPrice,
                    Label = "Re-entry +" + MmRiskPlan.Pct(plan.ReEntryPercent),
                    Draggable = !waveOn, Auto = sources.IsAuto(MmLevel.ReEntry), Dimmed = waveNote
                });

            // A null symbol means the tips describe the made-up stock and not a real symbol.
            var chartSymbol = MmVisOnSymbol ? _mmVisSymbol : null;
            foreach (var line in lines) {
                // The tip is picked by key; the take key carries its number.
                MmRiskTips.Tip tip = null;
                switch (line.Key) {
                    case "stop": tip = MmRiskTips.Stop(plan, chartSymbol); break;
                    case "maxloss": tip = MmRiskTips.MaxLoss(plan, chartSymbol); break;
                    case "be": tip = MmRiskTips.Breakeven(plan, chartSymbol); break;
                    case "trailArm": tip = MmRiskTips.TrailArm(plan, chartSymbol); break;
                    case "trailDistance": tip = MmRiskTips.TrailDistance(plan, chartSymbol); break;
                    case "decay": tip = MmRiskTips.TimeDecay(plan, chartSymbol); break;
                    case "reentry": tip = MmRiskTips.ReEntry(plan, chartSymbol); break;
                    default:
                        var leg = plan.Legs.FirstOrDefault(l => "take" + l.Number == line.Key);
                        if (leg != null) tip = MmRiskTips.Take(plan, leg, chartSymbol);
                        break;
                }
                // A dimmed line's tip says the wave handles this exit in place of the line.
                if (tip != null) { line.TipTitle = tip.Title; line.TipBody = line.Dimmed != null ? tip.Body + " With the TI Wave on, the wave handles this exit instead." : tip.Body; }
            }

            var chartStock = MmVisStock;
            var history = MmVisBars(plan.IsLong);
            var why = MmVisEntry(history, plan.IsLong);
            // The replay starts at the fill bar when a fill was found (Fill >= 0), otherwise at
            // the signal bar.
            var entryBar = why.Fill >= 0 ? why.Fill : why.Signal;
            var headline = (MmVisOnSymbol ? _mmVisSymbol + " · last session" : "Made-up " + chartStock.Name)
                           + " · 5-min" + (plan.IsLong ? "" : " · as a short");
            if ("Strategy" == s.TradeDirection)
                headline += " · long shown; the strategy picks the side";

            var liveNow = MmVisFromNow;
            // The replay runs only when the entry filled and the chart is not in from-now mode.
            // Otherwise an empty Result gives no events and no profit text.
            var filled = why.Fill >= 0 && !liveNow;
            var replay = filled
                ? MmRiskReplay.Run(history.Select(b => b.High).ToList(), history.Select(b => b.Low).ToList(),
                    history.Select(b => b.Close).ToList(), entryBar, plan, 5, s.TimeDecayExitRequiredGainPercent)
                : new MmRiskReplay.Result();
            // Profit text is added to marks only when the plan has shares, because the profit
            // figures are cash amounts.
            var dollars = plan.Shares > 0;
            // Every event other than a partial sale is marked Final.
            var replayMarks = replay.Events.Select(e => new RiskMark {
                Bar = e.Bar, Price = (double)e.Price,
                Text = e.Label + " " + MmVisPx(e.Price) + (dollars ? "  " + (e.Profit >= 0 ? "+" : "-") + MmRiskPlan.Cash(e.Profit) : ""),
                Good = e.Profit >= 0, Final = e.Kind != MmRiskReplay.EventKind.Sold
            }).ToList();
            var exitEnd = replay.ExitBar;
            // In from-now mode, a limit entry gets one "waits" mark at the signal bar. In replay
            // mode, a limit order gets extra marks depending on whether and when it filled.
            if (liveNow) {
                if (!why.Terms.Market)
                    replayMarks.Add(new RiskMark { Bar = why.Signal, Price = (double)why.Price,
                        Text = "Limit " + MmVisPx(why.Price) + " · waits for the price", Good = true });
            } else if (!why.Terms.Market) {
                // When the limit filled on a later bar than the signal, a placement mark is put
                // first so the marks stay in time order.
                if (filled && why.Fill != why.Signal)
                    replayMarks.Insert(0, new RiskMark { Bar = why.Signal, Price = (double)why.Price,
                        Text = "Limit placed " + MmVisPx(why.Price), Good = true });
                if (!filled) {
                    // The wait is turned into 5-minute bars, rounded up and at least 1. A
                    // 12-minute wait gives ceil(2.4) = 3 bars, and a 0-minute wait gives 1.
                    // Example: with 80 bars and signal 78, the end is min(79, 81) = 79.
                    var held = Math.Max(1, (int)Math.Ceiling(why.Terms.WaitMinutes / 5.0));
                    replayMarks.Add(new RiskMark { Bar = why.Signal, Price = (double)why.Price, Final = true, Good = false,
                        Text = "Limit " + MmVisPx(why.Price) + " never filled in " + why.Terms.WaitMinutes + " min" });
                    exitEnd = Math.Min(history.Count - 1, why.Signal + held); // what the limit order held
                }
            }

            headline += liveNow
                ? " · my plan from now, at LAST · tap a candle to see how buying there would have gone"
                : " · tap the last candle to go back to now";
            // A profit is shown only with shares and at least one replay event. It is called still
            // open when the replay ended without a final exit.
            if (plan.Shares > 0 && replay.Last != null)
                headline += " · " + (replay.StillOpen ? "still open at the close, " : "this trade: ")
                            + (replay.TotalProfit >= 0 ? "+" : "-") + MmRiskPlan.Cash(replay.TotalProfit);

            // An unset entry order type counts as Smart here and in the More menu.
            var smart = (BrokeragePlusV2Settings.Instance.MmEntryOrderType ?? "Smart") == "Smart";
            // While a drag preview is active, KeepInView keeps its last value, so the view does
            // not refit under the pointer.
            if (_mmVisPreview == null) {
                // While nothing is being previewed, the risk lines within 30% of the entry stay in view.
                var near = (double)plan.Entry;
                var keep = new List<double> { plan.HasStop ? (double)plan.StopPrice : 0.0, (double)plan.MaxLossPrice };
                foreach (var l in lines) { keep.Add(l.Price); if (RiskLineKind.TrailBand == l.Kind) { keep.Add(l.Price2); } }
                // Example: with entry 10, prices from 7 to 13 are kept and a stop at 0 is dropped.
                // An entry of 0 or less keeps every positive price.
                _mmVisCandles.KeepInView = keep.Where(p => p > 0 && (near <= 0 || Math.Abs(p - near) <= near * 0.3)).ToArray();
                }

            // From-now mode leaves empty slots to the right for the future: at least 10, or a
            // quarter of the bars, so 80 bars give 20.
            _mmVisCandles.FutureSlots = liveNow ? Math.Max(10, history.Count / 4) : 0;
            _mmVisCandles.SetData(history, new List<FocusLevel>(), "", Math.Max(2, history.Count), false);
            // With a market entry in from-now mode, the chart shows a buy at LAST even though no
            // fill was replayed.
            var fillOnLast = liveNow && why.Terms.Market;
            var rangeNote = fillOnLast ? "Robot buys at LAST " + MmVisPx(plan.Entry)
                            : filled ? (why.Terms.Market ? "Robot buys " : "Limit fills ") + MmVisPx(plan.Entry)
                            : "";
            // Bid, ask and the spread label are passed only when an entry is shown. The spread
            // label also needs a Smart entry. Otherwise zeros and an empty label go in.
            var bidAsk = filled || fillOnLast;
            _mmVisChart.SetData(history, entryBar, (double)plan.Entry, lines, headline, rangeNote,
                bidAsk ? (double)plan.Bid : 0, bidAsk ? (double)plan.Ask : 0,
                bidAsk && smart ? plan.SpreadLabel : "", 5);
            // exitEnd is either the replay's exit bar or, for an unfilled limit, the last bar the
            // order waited.
            _mmVisChart.SetReplay(exitEnd, replayMarks);

            // A non-empty symbol note replaces the headline text.
            _mmVisSmartNote.Text = string.IsNullOrEmpty(_mmVisSymbolNote)
                ? headline + " · Example, not a forecast"
                : _mmVisSymbolNote;
        }

        /// <summary>
        /// Prices of 1000 or more get group separators: 1234.5 shows as "1,234.50" under an en-US
        /// culture, and 12.3 as "12.30".
        /// </summary>
        private static string MmVisPx(decimal price) => price.ToString(price >= 1000m ? "#,0.00" : "0.00", CultureInfo.CurrentCulture);

        // ---- The exit switches, as pills, and the More menu ----

        private void MmVisWriteCaps(MmFields s) {
            // Builds one pill. When on, it gets the accent background with no border. When off, it
            // is transparent with a line-colored border. A click marks the event handled and then
            // runs toggle.
            void Cap(string name, bool on, string tip, Action toggle) {
                var text = new TextBlock { Text = name, FontSize = TightTitleRow };
                text.SetResourceReference(TextBlock.ForegroundProperty, on ? "TextBrush" : "TextDimBrush");
                var pill = new Border {
                    Child = text, CornerRadius = new CornerRadius(14), BorderThickness = new Thickness(1),
                    Padding = new Thickness(CaptionRow, 4, CaptionRow, 5), Margin = new Thickness(0, 0, 8, 8),
                    Cursor = Cursors.Hand, ToolTip = tip
                };
                if (on) {
                    pill.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft");
                    pill.BorderBrush = Brushes.Transparent;
                } else {
                    pill.Background = Brushes.Transparent;
                    pill.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                }
                pill.MouseLeftButtonUp += (o, e) => { e.Handled = true; toggle(); };
                _mmVisCaps.Children.Add(pill);
            }

            // The panel is cleared first, so each call rebuilds the pills from the current
            // settings in place of adding to them.
            _mmVisCaps.Children.Clear();
            var waveOn = s.UseTradeWave;
            var waveNote = waveOn ? " With the TI Wave on, the wave handles this exit." : "";
            Cap(waveOn ? "Safety stop" : "Stop", MmRiskExits.IsOn(MmExit.Stop, s),
                "Every trade gets a stop. Turning it off asks first, and is refused on a LIVE account.",
                () => MmVisToggleExit(MmExit.Stop));
            Cap("Take profit", MmRiskExits.IsOn(MmExit.Take, s),
                "Sells part of it as it works. The stop moves to entry when the first sale fills." + waveNote,
                () => MmVisToggleExit(MmExit.Take));
            Cap("Trail", MmRiskExits.IsOn(MmExit.Trail, s),
                "Follows the price up and locks in gains." + waveNote,
                () => MmVisToggleExit(MmExit.Trail));
            Cap("Re-entry", MmRiskExits.IsOn(MmExit.ReEntry, s),
                "Gets back in if it runs on past the exit." + waveNote,
                () => MmVisToggleExit(MmExit.ReEntry));
            Cap("Time decay", MmRiskExits.IsOn(MmExit.TimeDecay, s),
                "Gives up on a trade that goes nowhere." + waveNote,
                () => MmVisToggleExit(MmExit.TimeDecay));
            // The TI Wave pill appears only when TradeWavePlan.PanelShows allows it. The other
            // five pills appear every time.
            if (TradeWavePlan.PanelShows(s, false))
                Cap("TI Wave", waveOn, "Entries and exits follow the TI Wave. Turning it on picks Normal.",
                    () => MmVisToggleExit(MmExit.Wave));

            var more = MmLink("More ›", "Entry order, loss limits, hours, and each exit's fine tune.",
                () => MmVisMoreMenu(_mmVisCaps));
            more.Margin = new Thickness(6, 5, 0, 0);
            _mmVisCaps.Children.Add(more);
        }

        /// <summary>
        /// The menu is built again on each open from the current settings. The spread row shows
        /// only for Smart entry, each exit's details row only while that exit is on, and the reset
        /// row only when some level is Custom.
        /// </summary>
        private void MmVisMoreMenu(FrameworkElement anchor) {
            var s = Ver2MoneyMachineSettingsOrDefaults;
            var settings = BrokeragePlusV2Settings.Instance;
            var entryType = settings.MmEntryOrderType ?? "Smart";
            var items = new List<Tuple<string, Action>> {
                Tuple.Create<string, Action>("Entry orders: " + entryType, () => MmVisOpenTarget("entry", anchor))
            };
            if ("Smart" == entryType)
                items.Add(Tuple.Create<string, Action>("Smart entry spread: " + MmRiskPlan.Cents(settings.MmEntryMaxSpreadDollars)
                    + " or " + settings.MmEntryMaxSpreadPercent.ToString("0.##") + "%", () => MmVisOpenTarget("spread", anchor)));
            items.Add(Tuple.Create<string, Action>("How many at once: " + s.MaxSymbolPositions + " of the top " + s.EntrySymbolPositions,
                () => MmVisOpenTarget("caps", anchor)));
            items.Add(Tuple.Create<string, Action>("Max loss a trade: " + (s.MaxLossPerTradeDollars > 0 ? MmRiskPlan.Cash(s.MaxLossPerTradeDollars) : "off"),
                () => MmVisOpenTarget("maxloss", anchor)));
            items.Add(Tuple.Create<string, Action>("Daily loss check: " + (s.DailyLossCheckDollars > 0 ? "-" + MmRiskPlan.Cash(s.DailyLossCheckDollars) : "off"),
                () => MmVisOpenTarget("dailyloss", anchor)));
            items.Add(Tuple.Create<string, Action>("Hours: " + MmRiskSentence.Hours(s), () => MmVisOpenTarget("hours", anchor)));
            items.Add(Tuple.Create<string, Action>("Stop details", () => MmVisFineTune("stop", anchor)));
            if (MmRiskExits.IsOn(MmExit.Take, s))
                items.Add(Tuple.Create<string, Action>("Take profit details", () => MmVisFineTune("take", anchor)));
            if (MmRiskExits.IsOn(MmExit.Trail, s))
                items.Add(Tuple.Create<string, Action>("Trail details", () => MmVisFineTune("trail", anchor)));
            if (MmRiskExits.IsOn(MmExit.ReEntry, s))
                items.Add(Tuple.Create<string, Action>("Re-entry details", () => MmVisFineTune("reentry", anchor)));
            if (MmRiskExits.IsOn(MmExit.TimeDecay, s))
                items.Add(Tuple.Create<string, Action>("Time decay details", () => MmVisFineTune("decay", anchor)));
            items.Add(Tuple.Create<string, Action>("Housekeeping", () => MmVisFineTune("house", anchor)));
            items.Add(Tuple.Create<string, Action>("Just a stop", () => MmVisPreset(false)));
            items.Add(Tuple.Create<string, Action>("All exits on", () => MmVisPreset(true)));
            if (MmSources().AnyCustom)
                items.Add(Tuple.Create<string, Action>("Reset all to Auto", MmVisResetAll));
            MmValueEditor.Menu(this, anchor, items, 240);
        }

        private void MmVisToggleExit(MmExit exit) {
            var s = Ver2MoneyMachineSettingsOrDefaults;
            // The toggle flips the current state as MmRiskExits.IsOn reports it.
            var turningOn = !MmRiskExits.IsOn(exit, s);
            // A refused or cancelled stop removal returns before any snapshot, so it leaves
            // nothing on the undo stack.
            if (exit == MmExit.Stop && !turningOn && !MmVisMayDropStop()) return;
            var sources = MmSources();
            // The kept values go to both TurnOn and TurnOff, and MmVisCommit saves them back along
            // with the settings.
            var kept = MmKeptValues.Parse(BrokeragePlusV2Settings.Instance.MmExitsKept);
            MmVisCommit(s2 => {
                if (turningOn) MmRiskExits.TurnOn(exit, s2, kept, sources);
                else MmRiskExits.TurnOff(exit, s2, kept);
            }, sources, kept);
            MmVisToast((turningOn ? "On: " : "Off: ") + MmExitName(exit) + (turningOn ? "" : " · its numbers are kept"));
        }

        private static string MmExitName(MmExit exit) {
            // Other exits fall back to the lowercase enum name, so Stop shows as "stop" and Trail
            // as "trail".
            return exit == MmExit.Take ? "take profit"
                : exit == MmExit.ReEntry ? "re-entry"
                : exit == MmExit.TimeDecay ? "time decay"
                : exit == MmExit.Wave ? "TI Wave"
                : exit.ToString().ToLowerInvariant();
        }

        /// <summary>Turning the stop off is allowed, but only on a SIM account, and then it asks.</summary>
        private bool MmVisMayDropStop() {
            var account = MmVisAccount();
            // When no account is found, the code skips the LIVE refusal and goes straight to the
            // confirm dialog. Cancel is that dialog's default button.
            if (account != null && !account.IsSim) {
                MmVisToast("No stop is not allowed on a LIVE account (" + MmAccountShown(account) + ").");
                return false;
            }
            return MessageBoxResult.OK == MessageBox.Show(
                "No protective stop: a gap can take the whole position." + Environment.NewLine + Environment.NewLine + "Turn the stop off?",
                MmRobotName, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
        }

        /// <summary>One click back to a stop only, or every exit but the TI Wave.
        /// The other exits' numbers are kept either way.</summary>
        private void MmVisPreset(bool allOn) {
            var sources = MmSources();
            var kept = MmKeptValues.Parse(BrokeragePlusV2Settings.Instance.MmExitsKept);
            // The preset change, the sources and the kept values are saved as one snapshot, so a
            // single undo reverses the whole preset.
            MmVisCommit(s => MmRiskExits.Preset(allOn, s, kept, sources), sources, kept);
            MmVisToast(allOn ? "All exits on, except the TI Wave." : "Just a stop · the other exits' numbers are kept.");
        }

        // ---- Undo and the one rule every write obeys ----

        private void MmVisSnapshot() {
            var s = BrokeragePlusV2Settings.Instance;
            // Null strings are stored as "", and undo writes them back as "".
            _mmVisUndo.Push(Tuple.Create(s.MmSettingsJson ?? "", s.MmFieldSource ?? "", s.MmExitsKept ?? ""));
            // Enumerating a Stack gives the newest entry first. Take(40) picks the 40 newest,
            // Reverse puts the oldest of them first, and pushing them back leaves the newest on
            // top again.
            while (_mmVisUndo.Count > MomentumNotesHeldCap) {
                var newest = _mmVisUndo.Take(40).Reverse().ToArray();
                _mmVisUndo.Clear();
                foreach (var snapshot in newest) _mmVisUndo.Push(snapshot);
            }
        }

        /// <summary>Snapshot first, then the one commit that saves the change and keeps the ranked
        /// stop in step.</summary>
        private void MmVisCommit(Action<MmFields> change, MmFieldSourceMap sources, MmKeptValues kept = null) {
            // The snapshot is taken before anything is written, so undo returns to the state just
            // before this change.
            MmVisSnapshot();
            // Clearing the preview makes the refresh after saving show the saved values and not a
            // leftover drag copy.
            _mmVisPreview = null;
            _mmVisPreviewLevel = null;
            // _mmVisualWriting stays true for the whole save and is reset in finally, even when
            // the save throws.
            _mmVisualWriting = true;
            try {
                // Sources and kept values are written before the settings commit, so they are in
                // place when that commit runs.
                if (sources != null) BrokeragePlusV2Settings.Instance.MmFieldSource = sources.ToJson();
                if (kept != null) BrokeragePlusV2Settings.Instance.MmExitsKept = kept.ToJson();
                // MirrorRankedStop runs after the change inside the same commit, so the stop is
                // synced in the same save.
                CommitWaveSettings(s => { change(s); MirrorRankedStop(s); });
            } finally { _mmVisualWriting = false; }
            UpdateMoneyMachineStartEnabled();
        }

        /// <summary>A typed value, saved after an undo snapshot; the chart refreshes right away.</summary>
        private void MmVisSetField(string property, string text) {
            // A typed value takes its own snapshot but, unlike MmVisCommit, leaves any drag
            // preview as it is and calls the refresh itself.
            MmVisSnapshot();
            _mmVisualWriting = true;
            try { SaveSessionField(property, text); } finally { _mmVisualWriting = false; }
            RefreshMmVisual();
        }

        private void MmVisUndo() {
            // Undo pushes nothing, so an undone step cannot be redone.
            if (_mmVisUndo.Count == 0) { MmVisToast("Nothing to undo."); return; }
            var before = _mmVisUndo.Pop();
            BrokeragePlusV2Settings.Instance.MmFieldSource = before.Item2;
            BrokeragePlusV2Settings.Instance.MmExitsKept = before.Item3;
            // A blank snapshot restores a default-constructed MmFields.
            var old = string.IsNullOrWhiteSpace(before.Item1) ? new MmFields() : JsonConvert.DeserializeObject<MmFields>(before.Item1);
            _mmVisualWriting = true;
            try {
                CommitWaveSettings(s => {
                    // Every readable and writable property is copied from the snapshot onto the
                    // live settings inside one commit.
                    foreach (var p in typeof(MmFields).GetProperties().Where(p => p.CanRead && p.CanWrite))
                        p.SetValue(s, p.GetValue(old));
                });
            } finally { _mmVisualWriting = false; }
            UpdateMoneyMachineStartEnabled();
            MmVisToast("Undone.");
        }

        // ---- The settings panel ----

        private static MmFields MmClone(MmFields s) => JsonConvert.DeserializeObject<MmFields>(JsonConvert.SerializeObject(s));

        /// <summary>Drag preview vs commit. Mid-drag the change is applied to a copy and only shown;
        /// nothing is saved. Dropping it commits as one snapshot.</summary>
        private void MmVisDrag(RiskLine line, double value, bool dropped) {
            // A line whose key maps to no level is ignored.
            var level = MmRiskDrag.LevelOf(line.Key);
            if (level == null) return;
            var s = Ver2MoneyMachineSettingsOrDefaults;
            // The plan is built from the saved settings before the change, and both the preview
            // and the drop apply the value against it.
            var plan = MmVisPlan(s);
            var cap = BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
            // While the line is still being dragged, the value is applied to a clone and only
            // shown. No snapshot is taken and nothing is saved.
            if (!dropped) {
                var preview = MmClone(s);
                MmRiskDrag.Apply(level.Value, (decimal)value, preview, plan, cap);
                _mmVisPreview = preview;
                _mmVisPreviewLevel = level;
                RefreshMmVisual();
                return;
            }
            var sources = MmSources();
            // On drop the dragged level is marked Custom before the commit, so the saved sources
            // show it as set by hand.
            sources.SetCustom(level.Value);
            MmVisCommit(s2 => MmRiskDrag.Apply(level.Value, (decimal)value, s2, plan, cap), sources);
            // The stop takes the trail and the re-entry with it, so the toast says so.
            var who = MmRiskFields.NameOf(level.Value);
            var also = " set by drag · Custom (won't move)";
            // The level is compared by its integer value with MmLevel.Stop.
            if ((int)MmLevel.Stop == (int)level) also += " · trail and re-entry move with it";
            MmVisToast(who + also);
        }

        /// <summary>An arrow key nudges a line by a number of steps; the line becomes Custom.</summary>
        private void MmVisNudge(RiskLine line, int steps) {
            // Each nudge commits with its own snapshot, so every arrow press is one undo step.
            var level = MmRiskDrag.LevelOf(line.Key);
            if (level == null) return;
            var s = Ver2MoneyMachineSettingsOrDefaults;
            var plan = MmVisPlan(s);
            var cap = BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
            var sources = MmSources();
            sources.SetCustom(level.Value);
            MmVisCommit(s2 => MmRiskDrag.Nudge(level.Value, steps, s2, plan, cap), sources);
        }

        private void MmVisResetAll() {
            var sources = MmSources();
            sources.ResetAll();
            // moved is set by the lambda only while the commit runs the change. Null or empty
            // leaves the toast's extra text off.
            IList<string> moved = null;
            MmVisCommit(s => moved = MmRiskAuto.ApplyAll(s), sources);
            MmVisToast("Every line back to Auto" + (moved != null && moved.Count > 0 ? " · Smart Stop for the stop, defaults for the rest" : ""));
        }
    }
}
