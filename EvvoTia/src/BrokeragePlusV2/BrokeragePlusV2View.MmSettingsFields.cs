using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CyleNia.TIProGUI;
using CyleNia.TIProData.Configuration;
using EvvoTia;
using ComboBox = System.Windows.Controls.ComboBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>Scrolls the settings to a group's shell, or back to the top when there is no group.</summary>
        private void MmSettleScroll(MmGroup group)
        {
            if (_mmSettingsScroll == null) return;
            // Deferred to Loaded priority, so the group's new layout is measured before its
            // position is read.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (group == null) { _mmSettingsScroll.ScrollToVerticalOffset(0); return; }
                // Scroll the settings to the opened section.
                var content = _mmSettingsScroll.Content as FrameworkElement;
                // A collapsed shell has no layout position, so there is nothing to scroll to.
                if (content == null || group.Shell == null || !group.Shell.IsVisible) return;
                try
                {
                    var pos = group.Shell.TransformToAncestor(content).Transform(new Point(0, 0));
                    _mmSettingsScroll.ScrollToVerticalOffset(pos.Y);
                }
                catch (System.InvalidOperationException) { }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>Open or close one group: an open group shows its fields, a bold title and its chip;
        /// a closed one shows its value line and a divider under its head.</summary>
        private void MmSetGroupOpen(MmGroup group, bool open)
        {
            group.IsOpen = open;
            group.Fields.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            group.Title.FontWeight = open ? FontWeights.Bold : FontWeights.Normal;
            if (group.Arrow != null) group.Arrow.Text = open ? "▾" : "›";
            group.Chip.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            group.Value.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
            if (group.Leader != null) group.Leader.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
            if (open)
            {
                group.Shell.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "AccentBrush");
                group.Shell.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "SurfaceBrush");
                group.HeadRow.BorderThickness = new Thickness(0);
            }
            else
            {
                group.Shell.BorderBrush = System.Windows.Media.Brushes.Transparent;     // one divider under each closed head
                group.Shell.Background = System.Windows.Media.Brushes.Transparent;
                group.HeadRow.BorderThickness = new Thickness(0, 0, 0, 1);
            }
        }

        /// <summary>The fields panel of the group a section belongs to.</summary>
        private static StackPanel MmSectionBody(StackPanel section) => ((MmGroup)section.Tag).Fields;

        /// <summary>Refreshes each group's summary line from the settings.</summary>
        private void MmUpdateGroupValues(MoneyMachineSettingsClass settings)
        {
            // Runs before the null check, so the wave section is updated even without settings.
            MmShowOrHideWaveSection(settings);
            if (settings == null) return;
            foreach (var g in _mmGroups)
            {
                if (g.Summary == null) continue;
                // A summary that throws shows blank, so one group's failure does not stop the
                // others.
                try { g.Value.Text = g.Summary(settings); }
                catch (Exception) { g.Value.Text = ""; }
            }
        }


        /// <summary>The stop cap as a short suffix for a summary, or nothing when no cap is set.</summary>
        private static string MmStopCapInWords()
        {
            decimal cap = BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
            // A cap of 5.5 reads " · cap 5.5%"; zero or less adds nothing.
            return cap > 0 ? " · cap " + cap.ToString("0.##") + "%" : "";
        }

        /// <summary>Position size as one phrase, for the entries group's summary: dollars per position, or shares when the session sizes in shares, and the most positions at once.</summary>
        private static string MmSizeSummary(MoneyMachineSettingsClass settings) =>
            (GuiEnvironment.MMPositionSizing.ShareSizeAndSetTightStopPercent == settings.PositionSizingMode
                ? MmNum(settings.PositionSize).ToString("#,0") + " shares"
                : MmNum(settings.PositionSize).ToString("C0")) + " · " + settings.MaxSymbolPositions + " max";

        /// <summary>A setting's value as a number; null reads as zero.</summary>
        private static decimal MmNum(object value) => value == null ? 0m : Convert.ToDecimal(value);

        /// <summary>A percent setting as its number and a % sign.</summary>
        private static string MmPct(object value) => MmNum(value).ToString("0.##") + "%";

        /// <summary>A money setting as dollars and cents - "C2", locale currency.</summary>
        private static string MmMoney(object value) => MmNum(value).ToString("C2");

        /// <summary>A number setting with two decimals.</summary>
        private FrameworkElement MmNumber(string property, string label, string help, double step)
            => MmNumberField(property, label, help, step, 2, false);

        /// <summary>A whole-number setting, no decimals.</summary>
        private FrameworkElement MmWhole(string property, string label, string help, double step = 1, bool thousands = false, double floor = 0)
            => MmNumberField(property, label, help, step, 0, thousands, floor);

        private FrameworkElement MmNumberField(string property, string label, string help, double step, int decimals, bool thousands, double floor = 0)
        {
            var box = new SpinnerBox
            {
                Width = 92,
                Step = step,
                Minimum = floor,
                Decimals = decimals,
                Thousands = thousands,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = help
            };
            box.ValueChanged += (s, e) =>
            {
                SaveSessionField(property, box.Text);
                // Only a user's edit to a ProfitTake field redraws the legs; LoadSessionSettings
                // calls ApplyLegs itself once the load is done.
                if (!_loadingSessionFields && property.StartsWith("ProfitTake"))
                    ApplyLegs();
            };
            // Keyed by property, so building a second field for the same property replaces the
            // first in the lookups used by LoadSessionSettings.
            _mmFields[property] = box;
            return MmFieldRow(label, help, box);
        }

        /// <summary>A time-of-day setting as a time stepper.</summary>
        private FrameworkElement MmTime(string property, string label, string help)
        {
            var box = new SpinnerBox
            {
                Width = 92,
                Step = 5,
                TimeMode = true,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = help
            };
            box.ValueChanged += (s, e) =>
            {
                SaveSessionField(property, box.Text);
            };
            _mmFields[property] = box;
            return MmFieldRow(label, help, box);
        }

        private FrameworkElement MmChoice(string property, string label, string help, string[] options)
        {
            var combo = new ComboBox { Width = 92, VerticalAlignment = VerticalAlignment.Center, ToolTip = help };
            foreach (string o in options) combo.Items.Add(o);
            combo.SelectionChanged += (s, e) => SaveSessionField(property, combo.SelectedItem as string);
            _mmChoices[property] = combo;
            return MmFieldRow(label, help, combo);
        }

        private FrameworkElement MmText(string property, string label, string help)
        {
            var box = new TextBox { Width = 92, VerticalAlignment = VerticalAlignment.Center, ToolTip = help };
            box.TextChanged += (s, e) => SaveSessionField(property, box.Text);
            _mmTexts[property] = box;
            return MmFieldRow(label, help, box);
        }

        /// <summary>The stop's basis as a picker: percent or a filter's column, with "Show all columns..." widening the list to every filter in the catalog.</summary>
        private FrameworkElement MmStopSource(string label, string help)
        {
            var combo = new ComboBox { Width = 92, VerticalAlignment = VerticalAlignment.Center, ToolTip = help };
            combo.SelectionChanged += (s, e) =>
            {
                if (!(combo.SelectedItem is string shown)) return;
                // The widen entry is checked before the filling guard, so it is handled even if it
                // gets selected while the list is being written.
                if (shown == MmStopMore)
                {
                    _mmStopAll = true;
                    // Deferred, because clearing and refilling Items inside this SelectionChanged
                    // handler would change the collection while the selection is still being
                    // raised.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FillStopSources();
                        SelectStopSource(Ver2MoneyMachineSettingsOrDefaults?.CustomStopFilterCode ?? "");
                        // Reopened, so showing every column costs two clicks: one to widen, one to
                        // pick.
                        combo.IsDropDownOpen = true;   // reopen now, so "all" costs two clicks - one to widen, one to pick
                    }));
                    return;
                }
                // Writes made by FillStopSources or SelectStopSource raise SelectionChanged too;
                // without this return they would be saved as picks.
                if (_mmStopFilling) return;            // the list is being written - a fill that reads as a change would save it back
                if (!_mmStopCodes.TryGetValue(shown, out string code)) return;
                SaveSessionField("CustomStopFilterCode", code);
                // Once the pick from the wide list is saved, the list narrows back to the curated
                // one, and the saved entry keeps its place through the saved-code offer.
                if (_mmStopAll)                        // narrow back to the curated list once the widening pick is made
                {
                    _mmStopAll = false;
                    Dispatcher.BeginInvoke(new Action(() => { FillStopSources(); SelectStopSource(code); }));
                }
            };
            combo.DropDownClosed += (s, e) =>
            {
                // A close after a normal pick has nothing left to do.
                if (!_mmStopAll || MmStopMore == combo.SelectedItem as string) return;   // the normal close, or the close that follows the widen pick
                // Closing the wide list without a pick restores the curated list and shows the
                // saved choice again, so the widen entry never stays selected.
                _mmStopAll = false;                   // "all" without picking a column: restore the list and the saved choice
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FillStopSources();
                    SelectStopSource(Ver2MoneyMachineSettingsOrDefaults?.CustomStopFilterCode ?? "");
                }));
            };
            _mmStopPicker = combo;
            FillStopSources();
            return MmFieldRow(label, help, combo);
        }

        private void FillStopSources()
        {
            if (_mmStopPicker == null) return;
            _mmStopFilling = true;                 // the writes here are not picks
            try { FillStopSourcesCore(); }
            finally { _mmStopFilling = false; }
        }

        private void FillStopSourcesCore()
        {
            void Offer(string shown, string code)
            {
                // The first code offered under a name wins, so percent, smart and the saved code
                // keep their places ahead of any catalog entry with the same text.
                if (_mmStopCodes.ContainsKey(shown)) return;
                _mmStopCodes[shown] = code;
                _mmStopPicker.Items.Add(shown);
            }
            string current = _mmStopPicker.SelectedItem as string;
            _mmStopCodes.Clear();
            _mmStopPicker.Items.Clear();
            Offer(MmStopPercent, "");
            Offer(MmStopSmart, MmStopSmartCode);
            string saved = Ver2MoneyMachineSettingsOrDefaults?.CustomStopFilterCode ?? "";
            // The saved custom code is offered even if the catalog does not list it, so a saved
            // choice can always be shown.
            if ("" != saved && MmStopSmartCode != saved) Offer(StopColumnName(saved), saved);
            if (_mmStopAll)
                foreach (CyleNia.TIProData.Configuration.Filter f in AlertConfigSummary.Filters.Where(f => null != f && !string.IsNullOrEmpty(f.InternalCode) && MmStopSmartCode != f.InternalCode).OrderBy(f => f.LongDescription))
                    Offer(f.LongDescription + "  ·  " + f.InternalCode, f.InternalCode);
            else Offer(MmStopMore, MmStopMore);
            // The earlier selection is kept only if its text is still in the new list; otherwise
            // nothing is selected until SelectStopSource runs.
            if (null != current && _mmStopPicker.Items.Contains(current)) _mmStopPicker.SelectedItem = current;
            // The catalog's first fetch can come back empty or late; whenever one does arrive, fill again so the dropdown isn't stuck on percent-only.
            if (0 == AlertConfigSummary.Filters.Count)
                AlertConfigSummary.Warm(_robot?.ConnectionMaster ?? GuiEnvironment.FindConnectionMaster(""),
                    () => { FillStopSources(); SelectStopSource(Ver2MoneyMachineSettingsOrDefaults?.CustomStopFilterCode ?? ""); });
        }

        /// <summary>A filter code's display name; an unknown code shows as itself.</summary>
        private static string StopColumnName(string code)
        {
            CyleNia.TIProData.Configuration.Filter f = AlertConfigSummary.Filters.FirstOrDefault(x => null != x && x.InternalCode == code);
            return null == f ? code : f.LongDescription + "  ·  " + f.InternalCode;
        }

        private void SelectStopSource(string code)
        {
            if (_mmStopPicker == null) return;
            _mmStopFilling = true;                 // showing the saved code is not a pick
            try { SelectStopSourceCore(code); }
            finally { _mmStopFilling = false; }
        }

        private void SelectStopSourceCore(string code)
        {
            code = code ?? "";
            foreach (var pair in _mmStopCodes)
                if (string.Equals(pair.Value, code, StringComparison.OrdinalIgnoreCase))
                {
                    _mmStopPicker.SelectedItem = pair.Key;
                    return;
                }
            // A code not in the list selects percent on screen; the saved code itself stays as it
            // was.
            _mmStopPicker.SelectedItem = MmStopPercent;   // an unknown code falls back to the default
        }

        /// <summary>One on/off setting, its word on the box: Yes or No.</summary>
        private FrameworkElement MmToggle(string property, string label, string help)
        {
            var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center, ToolTip = help };
            check.SetResourceReference(FrameworkElement.StyleProperty, "ThemeCheck");
            MmToggleWord(check);
            check.Checked += (s, e) => SaveSessionToggle(property, true);
            check.Unchecked += (s, e) => SaveSessionToggle(property, false);
            _mmToggles[property] = check;
            return MmFieldRow(label, help, check);
        }

        /// <summary>A setting's label over its control, as one tile in the overflow.</summary>
        private FrameworkElement MmFieldRow(string label, string help, FrameworkElement control)
        {
            var tile = new StackPanel
            {
                Tag = FieldTag,
                // Labels over controls, with a gap to the right and below.
                Width = 150,
                Margin = new Thickness(0, 0, TitleRow, TightTitleRow),
                VerticalAlignment = VerticalAlignment.Top
            };
            var text = new TextBlock
            {
                Text = label,
                FontSize = NumberNeeds,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 4),
                ToolTip = help
            };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            tile.Children.Add(text);
            // The tile owns its width and its input fills it.
            control.HorizontalAlignment = HorizontalAlignment.Stretch;
            // NaN clears the width set when the control was built, so the input fills the 150-wide
            // tile.
            control.Width = double.NaN;
            control.Margin = new Thickness(0);
            MmDressInput(control as Control);
            tile.Children.Add(MmFieldBox(control));
            return tile;
        }

        /// <summary>A toggle sits in a bordered box the full width of its tile, like the other
        /// inputs, with its word at the left edge; any other control is returned as it is.
        /// The check stays in the visual tree, so it still drives the state.</summary>
        private static FrameworkElement MmFieldBox(FrameworkElement control)
        {
            // Only a checkbox gets a border; every other control is returned unchanged.
            if (!(control is CheckBox))
                return control;
            // Its height matches the other inputs, so the boxes sit level across a line.
            var box = new Border
            {
                Height = 28,
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8, 0, 8, 0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Top,
                Child = control
            };
            box.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "InsetBrush");
            box.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "LineBrush");
            return box;
        }

        /// <summary>The toggle's face shows Yes or No, as it is checked.</summary>
        private static void MmToggleWord(CheckBox check)
        {
            check.FontSize = TightTitleRow;
            RoutedEventHandler refresh = (s, e) => check.Content = check.IsChecked == true ? "Yes" : "No";
            check.Checked += refresh;
            check.Unchecked += refresh;
            // Called once at creation so the word is there before the first check or uncheck.
            refresh(check, null);
        }

        /// <summary>Gives an input the theme's inset fill, text and line brushes at the tiles' height.</summary>
        private static void MmDressInput(Control input)
        {
            if (input == null) return;
            if (input is CheckBox)
            {
                // A toggle fills its row and centres its word; its box is added by MmFieldBox.
                input.VerticalAlignment = VerticalAlignment.Stretch;
                input.VerticalContentAlignment = VerticalAlignment.Center;
                return;
            }

            input.Height = 28;
            input.MinHeight = 28;
            input.MaxHeight = 28;
            input.VerticalAlignment = VerticalAlignment.Top;
            input.VerticalContentAlignment = input is SpinnerBox ? VerticalAlignment.Stretch : VerticalAlignment.Center;
            // A spinner keeps its own font, padding and brushes; it takes only the height.
            if (input is SpinnerBox) return;
            input.FontSize = TightTitleRow;
            input.Padding = new Thickness(7, 0, 7, 0);
            input.SetResourceReference(Control.BackgroundProperty, "InsetBrush");
            input.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            input.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            input.BorderThickness = new Thickness(1);
        }

        /// <summary>Loads the settings into the form's fields, each kind shown the way it reads:
        /// numbers as numbers, a time as a time of day.</summary>
        private void LoadSessionSettings()
        {
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            // Set before any field is written, so that ValueChanged, SelectionChanged and Checked
            // handlers fired by the writes below all return early.
            _loadingSessionFields = true;   // Text setters below mustn't push back through ValueChanged.
            try
            {
                foreach (var pair in _mmFields)
                {
                    object value = typeof(MoneyMachineSettingsClass).GetProperty(pair.Key)?.GetValue(settings);
                    // Numbers show with up to two decimals in the current culture, with group
                    // separators only for thousands boxes; a time box shows HH:mm, and a missing
                    // or non-date value shows blank.
                    pair.Value.Text = !pair.Value.TimeMode
                        ? Convert.ToDecimal(value ?? 0).ToString(pair.Value.Thousands ? "#,0.##" : "0.##", System.Globalization.CultureInfo.CurrentCulture)
                        : value is DateTime dt ? dt.ToString("HH:mm", System.Globalization.CultureInfo.CurrentCulture) : "";
                }
                foreach (var pair in _mmChoices)
                    pair.Value.SelectedItem = typeof(MoneyMachineSettingsClass).GetProperty(pair.Key)?.GetValue(settings)?.ToString();
                // A toggle is checked only when its setting is exactly the boolean true; null or a
                // missing property reads as unchecked.
                foreach (var pair in _mmToggles)
                    pair.Value.IsChecked = true.Equals(typeof(MoneyMachineSettingsClass).GetProperty(pair.Key)?.GetValue(settings));
                foreach (var pair in _mmTexts)
                    pair.Value.Text = typeof(MoneyMachineSettingsClass).GetProperty(pair.Key)?.GetValue(settings)?.ToString() ?? "";
                FillStopSources();
                SelectStopSource(settings.CustomStopFilterCode);
            }
            finally
            {
                // Cleared in finally so that a failed load does not leave every later edit
                // ignored.
                _loadingSessionFields = false;
            }
            UpdateTrailingStopNote(settings);
            UpdateDeadSessionNote(settings);
            UpdateWaveSection(settings);
            ApplyLegs();
            MmUpdateGroupValues(settings);
            RefreshMmVisual();
        }

        /// <summary>Says in words when these settings cannot enter anything, or cannot fill the most positions they allow.</summary>
        private void UpdateDeadSessionNote(MoneyMachineSettingsClass settings)
        {
            if (_mmDeadNote == null || settings == null) return;
            var dead = new List<string>();
            if (settings.MaxSymbolPositions <= 0) dead.Add("it may hold no positions at once");
            // With trade wave on, an entry rank of zero does not count against entering.
            if (settings.EntrySymbolPositions <= 0 && !settings.UseTradeWave) dead.Add("no rank qualifies to be entered");
            if (settings.PositionSize <= 0) dead.Add("each position is zero " + (GuiEnvironment.MMPositionSizing.ShareSizeAndSetTightStopPercent == settings.PositionSizingMode ? "shares" : "dollars"));
            _mmDeadNote.Text = dead.Count == 0 ? "" :
                "This will not enter anything: " + string.Join(", and ", dead) + ".";
            // With neither alerts nor price alerts qualifying entries, only the top ranked symbols may be entered.
            bool noQualification = !settings.UseAlertsForEntry && !settings.UsePriceAlertsForEntry;
            // Checked only when nothing above is dead, because a dead reason takes priority over
            // the not-full hint and this text overwrites it.
            if (dead.Count == 0 && noQualification && !settings.UseTradeWave && settings.EntrySymbolPositions > 0 &&
                settings.MaxSymbolPositions > settings.EntrySymbolPositions)
                _mmDeadNote.Text = "Most at once is " + settings.MaxSymbolPositions + ", but only the top " +
                    settings.EntrySymbolPositions + " ranked symbol" + (1 == settings.EntrySymbolPositions ? "" : "s") +
                    " may be entered - it will not fill " + settings.MaxSymbolPositions +
                    " unless the ranking keeps changing.";
            _mmDeadNote.Visibility = string.IsNullOrEmpty(_mmDeadNote.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Copies the forced price-drop stop into the fields the engine reads and clears
        /// the trailing stop's tightening numbers.</summary>
        private static void MirrorRankedStop(MoneyMachineSettingsClass settings)
        {
            if (settings == null) return;
            settings.PriceDropBufferPercent = settings.ForcedPriceDropBufferPercent;
            settings.PriceDropMinimumDollars = settings.ForcedPriceDropMinimumDollars;
            ClearTrailingStopTightening(settings);
        }

        /// <summary>Zeroes the trailing stop's adjust, tighten and minimum percents.</summary>
        private static void ClearTrailingStopTightening(MoneyMachineSettingsClass settings)
        {
            settings.TrailingStopPriceIncreaseAdjustPercent = 0m;
            settings.TrailingStopTightenPercent = 0m;
            settings.TrailingStopMinimumPercent = 0m;
        }

        private void SaveSessionField(string property, string text)
        {
            // Without this guard every Text setter during a load would save the loaded value back
            // and push it to running sessions.
            if (_loadingSessionFields) return;   // The form is loading; text reflects settings, not user intent.
            var info = typeof(MoneyMachineSettingsClass).GetProperty(property);
            if (null == info) return;
            var type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            object value;
            if (typeof(DateTime) == type)
            {
                // A time-of-day box: blank clears the time, and a typed time stores on today's date.
                if (string.IsNullOrWhiteSpace(text)) value = null;
                else if (SpinnerBox.TryTime(text, out var ts))
                    value = (CyleNia.TIProGUI.GuiEnvironment.GetNowInLocalTimeZone().Date).Add(ts);
                else return;
            }
            else
            {
                // Blank leaves the setting alone.
                if (string.IsNullOrWhiteSpace(text)) return;
                if (typeof(string) == type) value = text;
                else if (type.IsEnum)
                {
                    // Enum.IsDefined matches names exactly, case included, so only a choice
                    // spelled as the enum's member is saved.
                    if (!Enum.IsDefined(type, text)) return;   // Only a known value is saved.
                    value = Enum.Parse(type, text);
                }
                else if (typeof(int) == type)
                {
                    // Parsed in the current culture with group separators allowed, so "1,000"
                    // saves as 1000 where a comma groups digits; text that does not parse is
                    // dropped.
                    if (!int.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var n)) return;
                    value = n;
                }
                else
                {
                    // Every other type is treated as decimal; a property of some other numeric
                    // type would fail when SetValue is called.
                    if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var n)) return;
                    value = n;
                }
            }
            SaveSessionValue(info, value);
        }

        private void SaveSessionToggle(string property, bool on)
        {
            if (_loadingSessionFields) return;   // Loading the form state from settings, not a user toggle.
            var info = typeof(MoneyMachineSettingsClass).GetProperty(property);
            if (null != info)
                SaveSessionValue(info, on);
        }

        /// <summary>Stores one setting, persists the settings and passes the live-editable ones to
        /// running sessions; then refreshes the notes, the group summaries and the start button.</summary>
        private void SaveSessionValue(PropertyInfo info, object value)
        {
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            info.SetValue(settings, value);
            // Runs after every save, so the trailing stop's adjust, tighten and minimum percents
            // are zeroed again whatever was edited.
            MirrorRankedStop(settings);
            // The whole settings object is written each time, so the saved JSON always matches
            // what the form holds.
            BrokeragePlusV2Settings.Instance.MmSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            BrokeragePlusV2Settings.Instance.Save();
            MmNoteClassicEdit(info.Name, settings);
            // Only names in LiveSessionSettings reach running sessions; the others take effect on
            // the next start. Nothing is passed on while _mmHeroWriting is set.
            if (!_mmHeroWriting && LiveSessionSettings.Contains(info.Name))
                foreach (var live in Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                    if (live?.MoneyMachineSettings != null) info.SetValue(live.MoneyMachineSettings, value);
            UpdateTrailingStopNote(settings);
            UpdateDeadSessionNote(settings);
            UpdateWaveSection(settings);
            MmUpdateGroupValues(settings);
            UpdateMoneyMachineStartEnabled();
        }

        /// <summary>Says whether a session started from these settings will trail.</summary>
        private void UpdateTrailingStopNote(MoneyMachineSettingsClass settings)
        {
            if (_mmTrailNote == null || settings == null) return;
            // A trail counts as on only when it is enabled and both its activation and initial
            // percents are nonzero.
            bool on = settings.UseTrailingStop && settings.TrailingStopPriceIncreaseActivationPercent != 0 && settings.TrailingStopInitialPercent != 0;
            // Both pullback numbers at zero is not off: positions exit as soon as the trail arms.
            bool deadOff = on && settings.TrailingStopSymbolPositions == 0 && 0 == settings.TrailingStopPullbackPercent;
            _mmTrailNote.Text = deadOff
                ? "Warning: these settings have the rank pullback set to 0 and 0, which is not off - it exits every position as soon as its trail arms. Set either of them in the classic settings form, or expect one-tick exits."
                : on ? "A session started from here will trail."
                     : !settings.UseTrailingStop ? "Off. Positions are held to the protective stop and the exits below."
                     : "Not running: both numbers have to be set.";
            _mmTrailNote.SetResourceReference(TextBlock.ForegroundProperty, deadOff ? "LossBrush" : "TextDimBrush");
        }

        /// <summary>Lists the connected accounts the money machine may trade, rebuilding the list only when it changes.</summary>
        private void RefreshMoneyMachineAccounts()
        {
            if (_mmAccount == null) return;
            WarmMoneyMachineFilters();
            var names = Accounts.Where(a => a.IsConnected && MoneyMachineLiveAccess.Offer(a.Model))
                .Select(a => a.Name).ToList();
            // The list is rebuilt only when the names or their order change, so the selection is
            // not cleared on every refresh.
            if (!names.SequenceEqual(_mmAccount.Items.Cast<string>()))
            {
                string kept = _mmAccount.SelectedItem as string;
                _mmAccount.Items.Clear();
                foreach (string n in names) _mmAccount.Items.Add(n);
                // The previous account stays selected while still offered; otherwise the first
                // account is chosen, and an empty list leaves nothing selected.
                if (kept != null && names.Contains(kept)) _mmAccount.SelectedItem = kept;
                else if (names.Count > 0) _mmAccount.SelectedIndex = 0;
            }
            UpdateMoneyMachineStartEnabled();
        }


        private void UpdateMoneyMachineStartEnabled()
        {
            if (_mmStart == null) return;
            // Settings are read without defaults, so the start button stays off until settings
            // exist.
            var settings = Ver2MoneyMachineSettings;
            bool hasAccount = _mmAccount.SelectedItem != null;
            var reasons = MmDefaults.WhyNotStart(settings, true);
            // Start needs settings, a chosen account and no reasons from WhyNotStart.
            _mmStart.IsEnabled = settings != null && hasAccount && reasons.Count == 0;
            // A disabled start says what is missing.
            _mmStart.ToolTip = reasons.Count == 0 ? null
                : "Before I can start: " + string.Join("; ", reasons) + ".";
            // Tooltips are normally hidden on disabled controls; this lets the reasons show while
            // start is off.
            ToolTipService.SetShowOnDisabled(_mmStart, true);
            WriteIntent(settings, hasAccount);
            RefreshMmVisual();
        }


        private FrameworkElement MmProfitTaking()
        {
            var sections = new FrameworkElement[4];
            for (int i = 0; i < 3; i++)
                sections[i] = MmLeg(i);
            sections[3] = MmAddLegRow();
            var group = MmSection("Profit taking", TakeSummary, sections);
            ApplyLegs();
            return group;
        }
    }
}
