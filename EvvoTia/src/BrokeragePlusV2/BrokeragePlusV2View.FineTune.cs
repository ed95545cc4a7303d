/*
 * Builds the editors behind the plan card's lines and targets, and swaps a first-run intro in and
 * out of the card's scroll view. A tap on a target goes through MmVisOpenTarget, which sends exit
 * lines to MmVisEditLine and opens a menu or MmValueEditor for session-wide numbers. Each editor's
 * callbacks write back through MmVisCommit, MmVisSetField, MmVisToggleField or the entry text
 * boxes, then report the result in a toast. MmVisFineTune builds a small popup of extra fields for
 * one exit, reading values by reflection and saving each field on focus loss or click. ShowMmHero
 * seeds the _mmHero* fields from the current settings and puts the intro into _mmVisualScroll, and
 * HideMmHero marks the intro seen and fades from it to the card.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The plan card's editors: a line's value, the session targets, the fine-tune popup,
    /// and the first-run intro that hands over to the card.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>Opens the value editor for a line of the plan.</summary>
        private void MmVisEditLine(string key, FrameworkElement anchor)
        {
            // LevelOf maps the key to a draggable level. Keys without one are handled inside this
            // branch and always return before any editor is built.
            MmLevel? found = MmRiskDrag.LevelOf(key);
            if (!found.HasValue)
            {
                // "maxloss" has no level, so it reroutes to the target editor. That case in
                // MmVisOpenTarget opens its own editor and never calls back here, so there is no
                // loop.
                if (key == "maxloss")
                {
                    MmVisOpenTarget("maxloss", anchor);
                    return;
                }
                // The break-even line only explains itself. Any other key without a level does
                // nothing.
                if (key == "be")
                    MmVisToast("The stop moves to entry when profit leg 1 fills. It follows leg 1 - drag that.");
                return;
            }
            MmLevel level = found.Value;
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            // With the wave setting on, every line except the stop is refused, so only the stop
            // stays editable.
            if (settings.UseTradeWave && level != MmLevel.Stop)
            {
                MmVisToast("With the TI Wave on, the wave handles this exit.");
                return;
            }
            var plan = MmVisPlan(settings);
            var sources = MmSources();
            // The entry price is captured once. It is both the example price and the base that
            // Apply uses to turn typed dollars into percent, even if the plan changes while the
            // editor is open.
            decimal price = plan.Entry;
            decimal cap = BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
            bool fromStop = settings.TrailingStopFromStop;
            var options = new MmValueEditor.Options { Title = MmRiskFields.NameOf(level), IsAuto = sources.IsAuto(level), ShowAuto = true, ExamplePrice = price };
            switch (level)
            {
                case MmLevel.Stop:
                    // When the plan has no stop, the editor starts from the stored buffer percent
                    // instead of the plan's stop percent.
                    options.Value = MmRiskUnits.Round(plan.HasStop ? plan.StopPercent : settings.ForcedPriceDropBufferPercent);
                    options.Unit = "%";
                    options.AllowDollars = true;
                    options.DollarNote = "Saved as % plus \"at least $\" - a real dollar stop is NEW.";
                    break;
                case MmLevel.TrailArm:
                case MmLevel.TrailDistance:
                    options.Value = MmRiskDrag.ValueOf(level, settings);
                    // The trail unit follows TrailingStopFromStop: multiples of the stop distance
                    // when true, percent from entry when false. For example, a stored 2 reads "2 x
                    // the stop" in the first case and 2 % in the second.
                    options.Unit = fromStop ? "x the stop" : "%";
                    options.AllowDollars = true;
                    options.PercentHint = fromStop ? "Multiples of the stop" : "Percent from entry";
                    break;
                case MmLevel.TimeDecay:
                    options.Value = (decimal)settings.TimeDecayExitAfterMinutes;
                    options.Unit = "min";
                    options.Whole = true;
                    options.PercentHint = "Minutes after the entry";
                    break;
                case MmLevel.ReEntry:
                    options.Value = settings.ReEntryAboveExitPricePercent;
                    options.Unit = "%";
                    options.AllowDollars = true;
                    options.PercentHint = "Percent past the exit";
                    break;
                default:
                    options.Value = MmRiskDrag.ValueOf(level, settings);
                    options.Unit = "%";
                    options.AllowDollars = true;
                    options.DollarNote = "Saved as % plus \"at least $\".";
                    break;
            }
            // Apply marks the level Custom in a fresh sources map and hands that map to
            // MmVisCommit with the settings change, so the source flag and the value are written
            // in the same commit.
            options.Apply = (value, dollars) =>
            {
                var map = MmSources();
                map.SetCustom(level);
                MmVisCommit(x =>
                {
                    switch (level)
                    {
                        case MmLevel.Stop:
                            // TypedStop splits the input into a percent and a minimum-dollar
                            // floor, limited by the app-wide cap. The custom stop filter code is
                            // emptied whenever a stop is typed.
                            var stop = MmRiskUnits.TypedStop(value, dollars, price, cap);
                            x.ForcedPriceDropBufferPercent = stop.Percent;
                            x.ForcedPriceDropMinimumDollars = stop.MinimumDollars;
                            x.CustomStopFilterCode = "";
                            break;
                        case MmLevel.TrailArm:
                        case MmLevel.TrailDistance:
                            // The conversion reads TrailingStopFromStop from x, the settings being
                            // committed, but uses the stop distance from the plan captured when
                            // the editor opened.
                            MmRiskDrag.SetValue(level, MmRiskUnits.TypedTrail(level, value, dollars, x.TrailingStopFromStop, price, plan.StopDistance), x, cap);
                            break;
                        case MmLevel.TimeDecay:
                            // Typed minutes pass through ClampTimeDecay, so the saved value can
                            // differ from what was typed.
                            x.TimeDecayExitAfterMinutes = MmRiskRanges.ClampTimeDecay(value);
                            break;
                        case MmLevel.ReEntry:
                            x.ReEntryAboveExitPricePercent = MmRiskUnits.TypedReEntry(value, dollars, price);
                            break;
                        default:
                            // The default branch covers the take-profit levels. LegOf gives the
                            // leg number, and the typed gain is stored as two values: a percent
                            // and a dollar floor.
                            int leg = MmRiskFields.LegOf(level);
                            var typed = MmRiskUnits.TypedLeg(leg, value, dollars, price, MmRiskAuto.Gains(x));
                            MmRiskAuto.SetGain(x, leg, typed.Percent);
                            MmRiskAuto.SetFloor(x, leg, typed.MinimumDollars);
                            break;
                    }
                }, map, null);
                // Settings are read again after the commit, so the toast shows the value as saved,
                // after conversion and clamping.
                var now = Ver2MoneyMachineSettingsOrDefaults;
                MmVisToast(MmRiskFields.NameOf(level) + " set to " + MmVisValueText(level, now) + " · Custom (won't move)");
            };
            // Auto marks the level Auto in the sources map and lets MmRiskAuto.Apply recompute its
            // value inside the same commit.
            options.Auto = () =>
            {
                var map = MmSources();
                map.SetAuto(level);
                MmVisCommit(x => MmRiskAuto.Apply(level, x), map, null);
                // The toast ending depends on the level: the smart-stop wording for the stop,
                // "multiples of the stop" for both trail levels, and "the default" for the rest.
                MmVisToast(MmRiskFields.NameOf(level) + " back to Auto · " + (level == MmLevel.Stop ? MmStopSmart : level == MmLevel.TrailArm || level == MmLevel.TrailDistance ? "multiples of the stop" : "the default"));
            };
            // Only levels for which LegOf returns a positive number get the sell-percent field.
            // The Sells array is zero-based, so leg 1 reads index 0.
            int legNumber = MmRiskFields.LegOf(level);
            if (legNumber > 0)
            {
                options.ExtraLabel = "Sell (%) of the position";
                options.ExtraValue = MmRiskAuto.Sells(settings)[legNumber - 1];
                // The editor's maximum comes from the settings at open time. ApplyExtra recomputes
                // MaxLegSell from the settings being written and takes the smaller value, so a
                // typed sell is limited against the legs as they stand at commit.
                options.ExtraMax = MmRiskRanges.MaxLegSell(legNumber, MmRiskAuto.Sells(settings), MmRiskAuto.Gains(settings));
                options.ApplyExtra = sell =>
                    MmVisCommit(x => MmRiskAuto.SetSell(x, legNumber, Math.Min(sell, MmRiskRanges.MaxLegSell(legNumber, MmRiskAuto.Sells(x), MmRiskAuto.Gains(x)))), null, null);
            }
            MmValueEditor.Show(this, anchor, options);
        }

        /// <summary>A line's value as the toast says it.</summary>
        private static string MmVisValueText(MmLevel level, MoneyMachineSettingsClass s)
        {
            // ValueOf supplies the number, and the level picks the format. A trail measured from
            // the stop with value 1.50 reads "1.5x". A stop with a positive dollar floor gets ",
            // at least" and the amount appended.
            decimal value = MmRiskDrag.ValueOf(level, s);
            switch (level)
            {
                case MmLevel.TimeDecay:
                    // The "0" format rounds the minutes to a whole number for display.
                    return value.ToString("0") + " min";
                case MmLevel.TrailArm:
                case MmLevel.TrailDistance:
                    if (!s.TrailingStopFromStop)
                        return MmRiskPlan.Pct(value);
                    return value.ToString("0.##") + "x";
                case MmLevel.Stop:
                    return MmRiskPlan.Pct(value) + (s.ForcedPriceDropMinimumDollars > 0 ? ", at least " + MmRiskPlan.Money(s.ForcedPriceDropMinimumDollars) : "");
                default:
                    return MmRiskPlan.Pct(value);
            }
        }

        /// <summary>Opens the editor or menu behind a target on the card.</summary>
        private void MmVisOpenTarget(string target, FrameworkElement anchor)
        {
            // Two sources are read: s holds the session settings, and settings is the app-wide
            // instance that holds the entry order type and spread values.
            var s = Ver2MoneyMachineSettingsOrDefaults;
            var settings = BrokeragePlusV2Settings.Instance;
            switch (target)
            {
                // These exit-line keys go to MmVisEditLine, which can send "maxloss" back to its
                // case below.
                case "stop":
                case "trailArm":
                case "trailDistance":
                case "decay":
                case "take1":
                case "take2":
                case "take3":
                case "reentry":
                    MmVisEditLine(target, anchor);
                    return;
                case "direction":
                    // A null direction is ticked as Long. The pick is saved as text through
                    // MmVisSetField.
                    MmVisMenu(anchor, new[] { "Long", "Short", "Strategy" }, s.TradeDirection ?? "Long", pick => MmVisSetField("TradeDirection", pick));
                    return;
                case "account":
                    // A missing account combo or an empty one only gets a toast; no menu opens.
                    if (_mmAccount == null || _mmAccount.Items.Count == 0)
                    {
                        MmVisToast("Connect an account first.");
                        return;
                    }
                    // MmAccountShown only changes the label each entry shows. The pick callback
                    // still gets the raw account name and puts it into the combo.
                    MmVisMenu(anchor, _mmAccount.Items.Cast<string>().ToArray(), _mmAccount.SelectedItem as string, pick =>
                    {
                        _mmAccount.SelectedItem = pick;
                        RefreshMmVisual();
                    }, MmAccountShown);
                    return;
                case "entry":
                    // The chosen entry type goes into the _mmOrderType combo when it exists, not
                    // straight into settings, and then the card is redrawn.
                    MmVisMenu(anchor, new[] { "Smart", "Market", "Limit" }, settings.MmEntryOrderType ?? "Smart", pick =>
                    {
                        if (_mmOrderType != null)
                            _mmOrderType.SelectedItem = pick;
                        RefreshMmVisual();
                    });
                    return;
                case "caps":
                    // Both counts are cast to int before saving as text, so a typed 2.7 is saved
                    // as "2".
                    MmValueEditor.Show(this, anchor, new MmValueEditor.Options
                    {
                        Title = "Most at once",
                        Value = (decimal)s.MaxSymbolPositions,
                        Unit = "positions",
                        Whole = true,
                        PercentHint = "The session's cap. Live: a running session obeys it at its next entry.",
                        Apply = (n, d) => MmVisSetField("MaxSymbolPositions", ((int)n).ToString()),
                        ExtraLabel = "...of the top (ranked)",
                        ExtraValue = (decimal)s.EntrySymbolPositions,
                        ExtraWhole = true,
                        ExtraMax = 1000m,
                        ApplyExtra = n => MmVisSetField("EntrySymbolPositions", ((int)n).ToString())
                    });
                    return;
                case "size":
                    // Sizing mode decides both the unit label and which choice starts selected.
                    // Any mode other than Shares counts as dollars.
                    bool shares = s.PositionSizingMode == GuiEnvironment.MMPositionSizing.Shares;
                    MmValueEditor.Show(this, anchor, new MmValueEditor.Options
                    {
                        Title = "Default size",
                        Value = (decimal)s.PositionSize,
                        Unit = shares ? "shares" : "$",
                        Whole = true,
                        PercentHint = "The strip on a window has its own size; this is where it starts.",
                        Choice = new[] { OffsetDollars, "Shares" },
                        ChoiceValue = shares ? "Shares" : OffsetDollars,
                        Apply = (n, d) =>
                        {
                            MmVisSetField("PositionSize", ((int)n).ToString());
                            var now = Ver2MoneyMachineSettingsOrDefaults;
                            // The toast reads settings again after the write and words the saved
                            // size through MmHeroSizeWords.
                            MmVisToast(MmVisPlan(now).SizeSaid(MmHeroSizeWords(now)));
                        },
                        ApplyChoice = pick => MmVisSetField("PositionSizingMode", pick)
                    });
                    return;
                case "maxloss":
                    MmValueEditor.Show(this, anchor, new MmValueEditor.Options
                    {
                        Title = "Never lose more than ($) a trade",
                        Value = s.MaxLossPerTradeDollars,
                        Unit = "$",
                        PercentHint = "Sizes each entry down to fit, and exits at market if the open loss reaches it. A gap can pass it.",
                        AllowOff = true,
                        Apply = (n, d) =>
                        {
                            // The amount is written in the current culture's number format.
                            // AllowOff lets the editor offer an off choice.
                            MmVisSetField("MaxLossPerTradeDollars", n.ToString(CultureInfo.CurrentCulture));
                            MmVisToast(MmVisPlan(Ver2MoneyMachineSettingsOrDefaults).MaxLossSaid());
                        }
                    });
                    return;
                case "dailyloss":
                    MmValueEditor.Show(this, anchor, new MmValueEditor.Options
                    {
                        Title = "Check with me if down ($) today",
                        Value = s.DailyLossCheckDollars,
                        Unit = "$",
                        PercentHint = "Realized plus open. Entries pause and it asks. Live.",
                        AllowOff = true,
                        Apply = (n, d) =>
                        {
                            MmVisSetField("DailyLossCheckDollars", n.ToString(CultureInfo.CurrentCulture));
                            // A positive amount confirms the check. Zero or less reports that
                            // there is no daily check.
                            MmVisToast(n > 0 ? "If today gets to -" + MmRiskPlan.Cash(n) + ", I pause new trades and ask you." : "No daily check - I won't stop to ask.");
                        },
                        ExtraLabel = "Stop and close all at ($), no question",
                        ExtraValue = s.DailyLossHardStopDollars,
                        ExtraMax = 1000000m,
                        ApplyExtra = n =>
                        {
                            MmVisSetField("DailyLossHardStopDollars", n.ToString(CultureInfo.CurrentCulture));
                            MmVisToast(n > 0 ? "At -" + MmRiskPlan.Cash(n) + " today I stop and close everything, no question." : "No hard stop for the day.");
                        }
                    });
                    return;
                case "spread":
                    MmValueEditor.Show(this, anchor, new MmValueEditor.Options
                    {
                        Title = "Buy at the ask if the spread is ≤ ($)",
                        Value = settings.MmEntryMaxSpreadDollars,
                        Unit = "$",
                        PercentHint = "Wider than this (or the % below, whichever is larger), Smart joins the bid and follows it.",
                        Apply = (n, d) =>
                        {
                            // The spread and follow-minutes values are written into the entry text
                            // boxes, and ApplyMoneyMachineEntrySettings then applies the entry
                            // settings.
                            _mmMaxSpread.Text = n.ToString("0.00", CultureInfo.CurrentCulture);
                            ApplyMoneyMachineEntrySettings();
                        },
                        ExtraLabel = "...else follow the bid (min)",
                        ExtraValue = (decimal)settings.MmEntryFollowMinutes,
                        ExtraWhole = true,
                        ExtraMax = 240m,
                        ApplyExtra = n =>
                        {
                            // Follow minutes are floored at 1 and truncated. A typed 0 becomes
                            // "1", and 2.9 becomes "2".
                            _mmFollowMinutes.Text = ((int)Math.Max(1m, n)).ToString();
                            ApplyMoneyMachineEntrySettings();
                        }
                    });
                    return;
                case "hours":
                    MmVisHours(anchor, s);
                    return;
                case "wave":
                    // The wave target only points elsewhere with a toast. Unknown targets are
                    // ignored.
                    MmVisToast("TI Wave's candles, edges and fine tune are in Classic's section 08.");
                    return;
                default:
                    return;
            }
        }

        /// <summary>A pick list under the anchor; the current choice is ticked.</summary>
        private void MmVisMenu(FrameworkElement anchor, string[] options, string current, Action<string> pick, Func<string, string> shown = null)
        {
            // Each option gets a check mark if it matches current, or three spaces to keep the
            // labels aligned. shown only rewrites the label; the pick callback always gets the raw
            // option.
            MmValueEditor.Menu(this, anchor, options.Select(option =>
                Tuple.Create<string, Action>((option == current ? "✓ " : "   ") + (shown == null ? option : shown(option)), () => pick(option))), 160);
        }

        /// <summary>
        /// Null rows yield null; otherwise this defers to the name overload.
        /// </summary>
        private string MmAccountShown(AccountRowViewModel account)
        {
            if (account != null)
                return MmAccountShown(account.Name);
            return null;
        }

        /// <summary>An account's name as privacy allows it on screen.</summary>
        private string MmAccountShown(string name)
        {
            // If a listed account has this name, the model overload of Privacy.ShownName is used;
            // otherwise the bare name is passed in.
            Account model = Accounts.FirstOrDefault(a => a.Name == name)?.Model;
            if (model != null)
                return Privacy.ShownName(model);
            return Privacy.ShownName(name);
        }

        /// <summary>Start time and entry cut-off, as text.</summary>
        private void MmVisHours(FrameworkElement anchor, MoneyMachineSettingsClass s)
        {
            var options = new MmValueEditor.Options { Title = "Hours", TextMode = true };
            // Times display as HH:mm, and an unset time shows as an empty box.
            options.TextValue = s.StartTime.HasValue ? s.StartTime.Value.ToString("HH:mm") : "";
            options.PercentHint = "Start at (HH:mm). Blank: as soon as the market opens.";
            options.ExtraLabel = "Stop entering at (HH:mm). Blank: no cut-off. Live.";
            options.ExtraText = s.EntryCutoffTime.HasValue ? s.EntryCutoffTime.Value.ToString("HH:mm") : "";
            // Both strings, blanks included, go to MmVisSetField as typed, start first and then
            // cut-off.
            options.ApplyText = (start, cutoff) =>
            {
                MmVisSetField("StartTime", start);
                MmVisSetField("EntryCutoffTime", cutoff);
            };
            MmValueEditor.Show(this, anchor, options);
        }

        /// <summary>The fine-tune popup for one exit: its extra numbers and toggles.</summary>
        private void MmVisFineTune(string exit, FrameworkElement anchor)
        {
            // The local functions below all add to body and read from s, which is captured when
            // the popup opens.
            var s = Ver2MoneyMachineSettingsOrDefaults;
            var body = new StackPanel { Width = 270 };

            // FineValue looks up a public property by name first, then a field. If neither exists
            // it yields null.
            object FineValue(string key) =>
                s.GetType().GetProperty(key)?.GetValue(s) ?? s.GetType().GetField(key)?.GetValue(s);

            void FineHeading(string text) =>
                body.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });

            void FineNote(string text) =>
                body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });

            void FineNumber(string key, string label)
            {
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                // A null value becomes an empty box. The box saves its raw text through
                // MmVisSetField each time it loses keyboard focus, whether or not the text
                // changed.
                var box = new TextBox { Width = 70, Text = Convert.ToString(FineValue(key), CultureInfo.CurrentCulture) };
                DockPanel.SetDock(box, Dock.Right);
                box.LostKeyboardFocus += (sender, args) => MmVisSetField(key, box.Text);
                row.Children.Add(box);
                row.Children.Add(new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
                body.Children.Add(row);
            }

            void FineToggle(string key, string label)
            {
                // The box starts checked only when the value is a bool and true. A missing or
                // non-bool value shows unchecked.
                var check = new CheckBox { Content = label, IsChecked = FineValue(key) is bool on && on, Margin = new Thickness(0, 2, 0, 2) };
                // Each click saves at once through MmVisToggleField.
                check.Click += (sender, args) => MmVisToggleField(key, check.IsChecked == true);
                body.Children.Add(check);
            }

            switch (exit)
            {
                case "stop":
                    FineHeading("Stop");
                    FineNote("The line writes Move against you (%). Smart Stop is Auto. Columns of your own are in Classic's 03.");
                    FineNumber("ForcedPriceDropMinimumDollars", "...but at least ($)");
                    FineNumber("ForcedExitReentryTimeoutMinutes", "Wait to re-enter after a stop (min)");
                    FineToggle("ProtectiveStopReverse", "Reverse instead of going flat");
                    FineNumber("ProtectiveStopReverseTimes", "...at most (times)");
                    break;
                case "take":
                    FineHeading("Take profit");
                    FineNote("Each leg sells a share of what the position opened with; together at most 95%. Tap a leg's line or value for its gain and sell %. Legs 2 and 3 are added in Classic's 05.");
                    // A dollar-floor row is added only for legs whose take level is on. The field
                    // name is built from the leg, so leg 2 reads ProfitTakeMinimumGainDollars2.
                    for (int leg = 1; leg <= 3; leg++)
                    {
                        if (MmRiskAuto.IsOn(MmRiskFields.TakeLevel(leg), s))
                            FineNumber("ProfitTakeMinimumGainDollars" + leg, "Leg " + leg + ": at least ($)");
                    }
                    break;
                case "trail":
                    FineHeading("Trail");
                    FineToggle("TrailingStopFromStop", "Measure from the stop (Auto)");
                    FineToggle("TrailingStopReverse", "Reverse instead of going flat");
                    FineNumber("TrailingStopReverseTimes", "...at most (times)");
                    break;
                case "reentry":
                    FineHeading("Re-entry");
                    FineToggle("ReEntryExceedsMaxPositions", "May exceed the cap");
                    FineNumber("ManualExitReentryTimeoutMinutes", "Wait after a manual exit (min)");
                    // This row edits the same field as the stop popup's re-entry wait.
                    FineNumber("ForcedExitReentryTimeoutMinutes", "Wait after a stop (min)");
                    FineNumber("TimeDecayExitReentryTimeoutMinutes", "Wait after a time-decay exit (min)");
                    FineNumber("TradeWaveReentryTimeoutMinutes", "Wait after a wave exit (min)");
                    break;
                case "decay":
                    FineHeading("Time decay");
                    FineNumber("TimeDecayExitRequiredGainPercent", "Gain to keep it (%)");
                    FineNumber("TimeDecayExitRequiredGainDollars", "...or ($)");
                    FineNumber("TimeDecayExitPromptTimeoutSeconds", "Ask first (sec)");
                    FineNote("The prompt is not shown in Brokerage Plus v2 yet - it stays in the position and journals it.");
                    FineNumber("TimeDecayExitReentryTimeoutMinutes", "Wait to re-enter (min)");
                    break;
                case "house":
                    FineHeading("Housekeeping");
                    FineToggle("ExitPositionsOnStop", "Close positions on stop (Live)");
                    FineToggle("AutoAddManualPositions", "Adopt manual positions (Live)");
                    break;
            }

            var popup = new MmFloat(anchor);
            popup.Child = MmValueEditor.Card(this, body, 290);
            // Only FineNumber rows are DockPanels, so this finds the first number box. Popups with
            // only toggles, such as housekeeping, get no focus handler.
            var first = body.Children.OfType<DockPanel>().SelectMany(d => d.Children.OfType<TextBox>()).FirstOrDefault();
            if (first != null)
            {
                // Focus and selection wait for Opened, so they apply once the popup is on screen.
                popup.Opened += (sender, args) =>
                {
                    first.Focus();
                    first.SelectAll();
                };
            }
            popup.IsOpen = true;
        }

        /// <summary>Saves a session toggle without the card reacting to its own write, then redraws.</summary>
        private void MmVisToggleField(string property, bool on)
        {
            // The snapshot is taken before the flag is raised and the write is made.
            MmVisSnapshot();
            _mmVisualWriting = true;
            try
            {
                SaveSessionToggle(property, on);
            }
            finally
            {
                // The flag is cleared in finally, so a failing save cannot leave it set. The
                // redraw runs only after the flag is cleared.
                _mmVisualWriting = false;
            }
            RefreshMmVisual();
        }

        /// <summary>The trade size in words: dollars or shares a trade.</summary>
        private static string MmHeroSizeWords(MoneyMachineSettingsClass s)
        {
            // Any mode other than Shares is worded as dollars. In a US English culture, 2500 in
            // dollar mode reads "$2,500 a trade".
            if (s.PositionSizingMode != GuiEnvironment.MMPositionSizing.Shares)
                return "$" + s.PositionSize.ToString("#,0", CultureInfo.CurrentCulture) + " a trade";
            return s.PositionSize.ToString("#,0", CultureInfo.CurrentCulture) + " shares a trade";
        }

        /// <summary>
        /// The intro counts as showing only while it is the scroll view's content, not merely when
        /// it exists.
        /// </summary>
        private bool MmHeroShowing => _mmHero != null && _mmVisualScroll?.Content == _mmHero;

        /// <summary>
        /// The symbol box having keyboard focus holds back background rebuilds of the intro.
        /// </summary>
        private bool IsTypingASymbol => _mmHeroSymbol != null && _mmHeroSymbol.IsKeyboardFocusWithin;

        /// <summary>Puts the intro in place of the card, primed from the session's settings.</summary>
        private void ShowMmHero()
        {
            // Without the scroll view there is nowhere to show the intro, so nothing is changed.
            if (_mmVisualScroll == null)
                return;
            var s = Ver2MoneyMachineSettingsOrDefaults;
            var settings = BrokeragePlusV2Settings.Instance;
            _mmHeroSide = string.IsNullOrWhiteSpace(s.TradeDirection) ? "Long" : s.TradeDirection;
            // _mmHeroAllOn is false only when the intro was seen before and the stop is the sole
            // exit on. An off stop, any of the four other exits on, or a first run makes it true.
            _mmHeroAllOn = !MmRiskExits.IsOn(MmExit.Stop, s)
                || new[] { MmExit.Take, MmExit.Trail, MmExit.ReEntry, MmExit.TimeDecay }.Any(e => MmRiskExits.IsOn(e, s))
                || !settings.MmHeroSeen;
            // Green is chosen only on a first run with no stored entry mode. Otherwise the card's
            // current mode carries over.
            _mmHeroMode = string.IsNullOrEmpty(settings.MmEntryMode) && !settings.MmHeroSeen ? MmEntryMode.Green : MmVisMode;
            _mmHeroSeveral = s.MaxSymbolPositions > 1;
            _mmHeroSizeChosen = false;
            // A size of zero or less starts at 1000. Dollar mode keeps the stored size, and shares
            // mode sets -1. For example, a stored 500 in shares mode gives -1.
            _mmHeroSize = s.PositionSize <= 0 ? 1000 : s.PositionSizingMode == GuiEnvironment.MMPositionSizing.Dollars ? s.PositionSize : -1;
            // On a first run, a connected sim account whose name contains "Paper"
            // (case-insensitive) is preferred, then any connected sim account. It is selected only
            // if the combo lists its name.
            if (!settings.MmHeroSeen && _mmAccount != null)
            {
                var account = Accounts.FirstOrDefault(a => a.IsConnected && a.IsSim && (a.Name ?? "").IndexOf("Paper", StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? Accounts.FirstOrDefault(a => a.IsConnected && a.IsSim);
                if (account != null && _mmAccount.Items.Contains(account.Name))
                    _mmAccount.SelectedItem = account.Name;
            }
            if (_mmHeroSymbol != null)
                _mmHeroSymbol.Text = "";
            _mmHeroSay = null;
            // When the gainers list is ready, the intro is rebuilt only if it is still showing and
            // the user is not typing a symbol, so a late list cannot replace the box being typed
            // in.
            MmGainers.Warm(Dispatcher, list =>
            {
                if (MmHeroShowing && !IsTypingASymbol)
                    BuildMmHero(false);
            });
            // The first build runs before the content swap, so the scroll view never shows a stale
            // intro.
            BuildMmHero(true);
            _mmVisualScroll.ScrollToTop();
            _mmVisualScroll.Content = _mmHero;
            // Focus is deferred at Input priority so it happens after the new content is in place.
            // The check runs again in case the intro was hidden in between.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MmHeroShowing)
                    _mmHero.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>Fades the intro out and the plan card in, then says what comes next.</summary>
        private void HideMmHero(bool answered)
        {
            // Hiding when the intro is not showing does nothing, so a second call neither saves
            // nor animates again.
            if (!MmHeroShowing)
                return;
            // Seen is saved before the fade starts, so later calls to ShowMmHero skip the
            // first-run defaults and account choice.
            BrokeragePlusV2Settings.Instance.MmHeroSeen = true;
            BrokeragePlusV2Settings.Instance.Save();
            // The intro ignores clicks during the fade and gets them back when the fade completes.
            _mmHero.IsHitTestVisible = false;
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(220)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } };
            fadeOut.Completed += (sender, args) =>
            {
                _mmHero.IsHitTestVisible = true;
                // The running animation holds opacity at its end value, so it is removed before
                // Opacity is set back to 1 for the next showing.
                _mmHero.BeginAnimation(OpacityProperty, null);
                _mmHero.Opacity = 1;
                // The card replaces the intro and fades in from 0 to 1 over 260 ms, then redraws.
                _mmVisualScroll.Content = _mmVisualRoot;
                _mmVisualRoot.Opacity = 0;
                _mmVisualRoot.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(260)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
                RefreshMmVisual();
                // A stored started-toast is shown whatever answered is. Otherwise the plan toast
                // appears only when answered is true, and in every case the stored toast is then
                // cleared.
                if (answered && string.IsNullOrEmpty(_mmHeroStartedToast))
                    MmVisToast("Here's my plan. Drag any line to change it. When you're happy, open How this works and set me loose.");
                else if (!string.IsNullOrEmpty(_mmHeroStartedToast))
                    MmVisToast(_mmHeroStartedToast);
                _mmHeroStartedToast = null;
            };
            _mmHero.BeginAnimation(OpacityProperty, fadeOut);
        }
    }
}
