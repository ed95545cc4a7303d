/*
 * Builds the Money Machine part of the view: up to three profit-take legs edited through spinner
 * boxes, a styled sentence that sums up the current settings, and a popup menu for loading,
 * deleting and saving profiles kept on the server. The leg code reads and writes boxes in
 * _mmFields, keyed by a field name plus a 1-based suffix, and ApplyLegs re-derives leg visibility,
 * the add button and each box's limits after every add or drop. WriteIntent clears _mmSettingsNote
 * and appends runs through Plain and Mark, so the order of calls is the order on screen. Profile
 * actions go through the MoneyMachineManager, and their responses are posted to the dispatcher
 * before any control or the cached profile list is touched. Importing stores the profile's JSON in
 * BrokeragePlusV2Settings and saves it, then refreshes the entry, start, session and strategy
 * parts of the view.
 */
namespace EvvoTia.BrokeragePlusV2
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using CyleNia.Logging;
	using CyleNia.TIProData;
	using CyleNia.TIProGUI;
	using static CyleNia.TIProGUI.GuiEnvironment;

	public partial class BrokeragePlusV2View : UserControl
	{
		// ================================================================== Money Machine

		private FrameworkElement MmLeg(int index)
		{
			// The index is 0-based, and every leg after the first gets a 10-unit gap above it.
			var leg = new StackPanel { Margin = new Thickness(0, index == 0 ? 0 : 10, 0, 0) };
			var header = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 0, 0, 3) };
			// Only legs 2 and 3 get a drop button, so the first leg can never be removed from
			// here.
			if (index > 0)
			{
				var drop = new Button
				{
					Content = "×",
					Style = (Style)FindResource("FlatButton"),
					FontSize = TightTitleRow,
					Padding = new Thickness(6, 0, 6, 1),
					Cursor = Cursors.Hand,
					ToolTip = "Drop this leg. The ones below it move up.",
				};
				drop.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
				// The handler captures this panel's fixed index. RemoveLeg shifts values between
				// boxes rather than removing panels, so that index stays valid.
				drop.Click += (s, e) => RemoveLeg(index);
				DockPanel.SetDock(drop, Dock.Right);
				header.Children.Add(drop);
			}
			var title = new TextBlock
			{
				Text = "Leg " + (index + 1).ToString(),
				FontSize = NumberNeeds,
				FontWeight = FontWeights.SemiBold,
				VerticalAlignment = VerticalAlignment.Center,
			};
			title.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
			DockPanel.SetDock(title, Dock.Left);
			header.Children.Add(title);
			leg.Children.Add(header);
			// Field names carry a 1-based suffix, so index 0 gives "ProfitTakeGainPercent1".
			// LegBox builds the same key from a 0-based index, and the two must keep agreeing.
			leg.Children.Add(MmNumber("ProfitTakeGainPercent" + (index + 1).ToString(), "At a gain of (%)",
				index == 0
					? "Measured from the entry price, the same way the protective stop is. This leg also moves the stop to breakeven when it fires."
					: "Further out than the leg above it - the box will not take anything closer, because legs are taken in order and one behind the one before it would fire in the same breath.",
				0.25));
			leg.Children.Add(MmNumber("ProfitTakeMinimumGainDollars" + (index + 1).ToString(), "...but at least ($)",
				"A floor on the move, not on the size. 2% of a $5 share is ten cents, which is noise - with this set the leg needs the percentage AND this many dollars of actual move from the entry before it fires. Per share, the same as the protective stop's own floor. Zero is no floor.",
				0.25));
			leg.Children.Add(MmNumber("ProfitTakeSizePercent" + (index + 1).ToString(), "...sell (%) of it",
				"A share of what the position opened with, not of what is left - so 33 and 33 leaves a third. The legs together cannot take it all: something always runs on the stop and the trail.",
				5));
			// The panel is kept so ApplyLegs can show or collapse it. _mmLegs is indexed 0 to 2.
			_mmLegs[index] = leg;
			return leg;
		}

		private FrameworkElement MmAddLegRow()
		{
			var add = new Button
			{
				Content = "+ Add a leg",
				Style = (Style)FindResource("FlatButton"),
				Padding = new Thickness(10, 2, 10, 3),
				Margin = new Thickness(0, 8, 0, 0),
				FontSize = NumberNeeds,
				Cursor = Cursors.Hand,
				HorizontalAlignment = HorizontalAlignment.Left,
				ToolTip = "Take some off again, further out.",
			};
			add.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
			add.SetResourceReference(Control.ForegroundProperty, "TextBrush");
			add.Click += (s, e) =>
			{
				// The count is capped at three, which matches the fixed three-leg loops in
				// ApplyLegs and RemoveLeg.
				_mmLegsShown = Math.Min(3, _mmLegsShown + 1);
				ApplyLegs();
			};
			_mmAddLeg = add;
			return add;
		}

		/// <summary>
		/// Every leg below the dropped one moves up by copying gain, size and floor from box to
		/// box, and leg 3 is then blanked. For example, dropping index 1 from
		/// (2%,33),(4%,33),(6%,20) leaves (2%,33),(6%,20),(0,0). The panels themselves stay in
		/// place; only their text moves.
		/// </summary>
		private void RemoveLeg(int index)
		{
			for (int i = index; i < 2; i++)
			{
				SetLeg(i, LegGain(i + 1), LegSize(i + 1));
				SetLegFloor(i, BoxValue(LegBox("ProfitTakeMinimumGainDollars", i + 1)));
			}
			// Leg 3 must be blanked because ApplyLegs keeps any leg with a nonzero gain or size
			// visible, and that would undo the shrink.
			SetLeg(2, 0, 0);
			SetLegFloor(2, 0);
			// The shown count never drops below one.
			_mmLegsShown = Math.Max(1, _mmLegsShown - 1);
			ApplyLegs();
		}

		private void SetLeg(int index, double gain, double size)
		{
			// Values are written as "0.##" in the current culture, so 2.5 shows as "2.5" and 3 as
			// "3". A box that is not registered is skipped without error.
			SpinnerBox gainBox = LegBox("ProfitTakeGainPercent", index);
			SpinnerBox sizeBox = LegBox("ProfitTakeSizePercent", index);
			if (gainBox != null)
				gainBox.Text = gain.ToString("0.##", CultureInfo.CurrentCulture);
			if (sizeBox != null)
				sizeBox.Text = size.ToString("0.##", CultureInfo.CurrentCulture);
		}

		private void SetLegFloor(int index, double dollars)
		{
			SpinnerBox floorBox = LegBox("ProfitTakeMinimumGainDollars", index);
			if (floorBox != null)
				floorBox.Text = dollars.ToString("0.##", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Returns null when no box is registered under the built name. Callers either skip that
		/// box or, through BoxValue, read it as zero.
		/// </summary>
		private SpinnerBox LegBox(string prefix, int index)
		{
			SpinnerBox box;
			return _mmFields.TryGetValue(prefix + (index + 1).ToString(), out box) ? box : null;
		}

		private static double BoxValue(SpinnerBox box)
		{
			double value;
			// A missing, empty or unparsable box reads as 0, the same as "not set", so a
			// half-typed number never throws. Parsing uses the current culture, the same one
			// SetLeg writes with.
			if (box == null || !double.TryParse(box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
				return 0;
			return value;
		}

		private double LegGain(int index)
		{
			return BoxValue(LegBox("ProfitTakeGainPercent", index));
		}

		private double LegSize(int index)
		{
			return BoxValue(LegBox("ProfitTakeSizePercent", index));
		}

		/// <summary>
		/// Order matters here: first grow the shown count to cover filled legs, then set
		/// visibility, then the add button, then the limits, which depend on the final shown count.
		/// </summary>
		private void ApplyLegs()
		{
			// A leg with anything in it stays visible.
			int lastFilled = 0;
			// lastFilled counts up to the last leg with anything in it. If only leg 3 is filled it
			// is 3, so an empty leg in between stays visible too.
			for (int i = 0; i < 3; i++)
			{
				if (LegGain(i) > 0 || LegSize(i) > 0)
					lastFilled = i + 1;
			}
			if (_mmLegsShown < lastFilled)
				_mmLegsShown = lastFilled;
			for (int i = 0; i < 3; i++)
			{
				if (_mmLegs[i] != null)
					_mmLegs[i].Visibility = i < _mmLegsShown ? Visibility.Visible : Visibility.Collapsed;
			}
			// The add button appears only when the last shown leg has both a gain and a size, so
			// legs are filled one at a time.
			bool lastComplete = LegGain(_mmLegsShown - 1) > 0 && LegSize(_mmLegsShown - 1) > 0;
			if (_mmAddLeg != null)
				_mmAddLeg.Visibility = _mmLegsShown < 3 && lastComplete ? Visibility.Visible : Visibility.Collapsed;
			double floor = 0;
			double taken = 0;
			// Only shown legs count toward the total taken, so hidden legs do not limit the sizes
			// of shown ones.
			for (int i = 0; i < _mmLegsShown; i++)
				taken += LegSize(i);
			for (int i = 0; i < 3; i++)
			{
				SpinnerBox gainBox = LegBox("ProfitTakeGainPercent", i);
				SpinnerBox sizeBox = LegBox("ProfitTakeSizePercent", i);
				if (gainBox == null || sizeBox == null)
					continue;
				// The floor walks down the legs: each gain box's minimum is 0.25 above the last
				// nonzero gain above it. For example, leg 1 at 2% sets leg 2's minimum to 2.25. An
				// empty leg does not raise the floor for the legs after it.
				gainBox.Minimum = floor;
				if (LegGain(i) > 0)
					floor = LegGain(i) + 0.25;
				// A shown leg may take up to 95 minus what the other shown legs take, but never
				// less than 5. With sizes 33 and 33, each cap is 95-33=62. Hidden legs get a cap
				// of 95.
				sizeBox.Maximum = i < _mmLegsShown ? Math.Max(5, 95 - (taken - LegSize(i))) : 95;
			}
		}

		/// <summary>
		/// Joins each complete leg as "size at gain", separated by a middle dot. It returns "off"
		/// when no leg has both values.
		/// </summary>
		private static string TakeSummary(MoneyMachineSettingsClass s)
		{
			var parts = new List<string>();
			foreach (Tuple<decimal, decimal> take in Takes(s))
				parts.Add(MmPct(take.Item2) + " at " + MmPct(take.Item1));
			if (parts.Count != 0)
				return string.Join(" · ", parts);
			return "off";
		}

		/// <summary>
		/// Yields (gain, size) pairs in leg order and skips any leg where either value is not above
		/// zero as read by MmNum. A null settings object yields nothing.
		/// </summary>
		private static IEnumerable<Tuple<decimal, decimal>> Takes(MoneyMachineSettingsClass s)
		{
			if (s == null)
				yield break;
			if (MmNum(s.ProfitTakeGainPercent1) > 0 && MmNum(s.ProfitTakeSizePercent1) > 0)
				yield return Tuple.Create(s.ProfitTakeGainPercent1, s.ProfitTakeSizePercent1);
			if (MmNum(s.ProfitTakeGainPercent2) > 0 && MmNum(s.ProfitTakeSizePercent2) > 0)
				yield return Tuple.Create(s.ProfitTakeGainPercent2, s.ProfitTakeSizePercent2);
			if (MmNum(s.ProfitTakeGainPercent3) > 0 && MmNum(s.ProfitTakeSizePercent3) > 0)
				yield return Tuple.Create(s.ProfitTakeGainPercent3, s.ProfitTakeSizePercent3);
		}

		/// <summary>
		/// Market entries end the sentence at once. Limit entries go on to describe the offset, the
		/// expiry and whether fills outside hours are allowed.
		/// </summary>
		private void WriteEntryOrder(MoneyMachineSettingsClass settings)
		{
			Plain("  ");
			if (!settings.UseLimitEntries)
			{
				Mark("Market", "AccentBrush");
				Plain(" entries.");
				return;
			}
			Mark("Limit", "AccentBrush");
			decimal offset = settings.EntryLimitOffset;
			// Only the size of the offset is shown, and its sign picks the wording. An offset of
			// -0.5 as a percent reads "0.5% through the market"; +0.05 in dollars reads "$0.05
			// behind the market".
			decimal distance = Math.Abs(offset);
			string shown = settings.EntryLimitOffsetIsPercent
				? distance.ToString("0.##") + "%"
				: "$" + distance.ToString("0.00");
			if (offset == 0)
			{
				Plain(" at the last price");
			}
			else
			{
				Plain(" ");
				Mark(shown, "TextBrush");
				Plain(offset < 0 ? " through the market" : " behind the market");
			}
			int seconds = settings.EntryLimitActiveSeconds;
			// A time of zero or less is treated as no expiry and written as "left working".
			if (seconds > 0)
			{
				Plain(", cancelled after ");
				Mark(seconds.ToString() + "s", "TextBrush");
			}
			else
			{
				Plain(", left working");
			}
			if (settings.FillPrePostMarket)
				Plain(", may fill outside hours");
			Plain(".");
		}

		private void WriteIntent(MoneyMachineSettingsClass settings, bool haveAccount)
		{
			// The inlines are cleared first, so each call rebuilds the whole note rather than
			// adding to it.
			_mmSettingsNote.Inlines.Clear();
			if (settings == null)
			{
				Plain("No Money Machine settings yet. Fill in the sections below - after that Start is all you need.");
				return;
			}
			// Any direction other than exactly "Short" is shown as buys.
			bool shorts = "Short" == settings.TradeDirection;
			Mark(shorts ? "Shorts" : "Buys", shorts ? "LossBrush" : "GainBrush");
			Plain(" ");
			// Shares mode prints a grouped count such as "1,500 shares". Any other mode prints
			// currency with no decimals in the current culture.
			Mark(settings.PositionSizingMode == MMPositionSizing.Shares
				? settings.PositionSize.ToString("#,0") + " shares"
				: settings.PositionSize.ToString("C0"), "TextBrush");
			Plain(", up to ");
			Mark(settings.MaxSymbolPositions.ToString(), "TextBrush");
			Plain(" of the ");
			// The count is left out when it is 1, so the text reads "of the top ranked." instead
			// of "of the 1 top ranked."
			if (settings.EntrySymbolPositions != 1)
			{
				Mark(settings.EntrySymbolPositions.ToString(), "TextBrush");
				Plain(" ");
			}
			Plain("top ranked.");
			WriteEntryOrder(settings);
			if (MmNum(settings.ForcedPriceDropBufferPercent) > 0)
			{
				Plain("  Out if it drops ");
				Mark(MmPct(settings.ForcedPriceDropBufferPercent), "LossBrush");
			}
			else
			{
				Plain("  No stop set");
			}
			// The trail is mentioned only when it is enabled and both its activation and initial
			// percentages are nonzero. The stop clause and the trail clause share the one period
			// below.
			if (settings.UseTrailingStop
				&& MmNum(settings.TrailingStopPriceIncreaseActivationPercent) != 0
				&& MmNum(settings.TrailingStopInitialPercent) != 0)
			{
				Plain(", or trails once it is up ");
				Mark(MmPct(settings.TrailingStopPriceIncreaseActivationPercent), "GainBrush");
			}
			Plain(".");
			List<Tuple<decimal, decimal>> takes = Takes(settings).ToList();
			if (takes.Count > 0)
			{
				Plain("  Takes ");
				// Takes are joined as "A, B and C": a comma between items and " and " before the
				// last. Two takes give "33% off at +2% and 33% off at +4%".
				for (int i = 0; i < takes.Count; i++)
				{
					if (i > 0)
						Plain(i == takes.Count - 1 ? " and " : ", ");
					Mark(MmPct(takes[i].Item2), "TextBrush");
					Plain(" off at ");
					Mark("+" + MmPct(takes[i].Item1), "GainBrush");
				}
				Plain(", stop to breakeven after the first.");
			}
			if (settings.EntryCutoffTime.HasValue)
			{
				Plain("  No new positions after ");
				Mark(settings.EntryCutoffTime.Value.ToString("HH:mm"), "TextBrush");
				Plain(".");
			}
			// A missing account only adds a closing hint; the rest of the sentence is written
			// either way.
			if (!haveAccount)
				Plain("  Connect an account to start.");
		}

		private void Plain(string text)
		{
			_mmSettingsNote.Inlines.Add(new Run(text));
		}

		private void Mark(string text, string brush)
		{
			var run = new Run(text) { FontWeight = FontWeights.SemiBold };
			// The colour comes from a resource reference, so it follows later changes to that
			// brush resource.
			run.SetResourceReference(TextElement.ForegroundProperty, brush);
			_mmSettingsNote.Inlines.Add(run);
		}

		/// <summary>
		/// Gives a one-line plain-text summary. Unlike WriteIntent, it prints the share count
		/// without grouping, pluralises "position", and leaves out the strategy when its title is
		/// blank.
		/// </summary>
		private static string Describe(MoneyMachineSettingsClass settings)
		{
			string size = settings.PositionSizingMode == MMPositionSizing.Shares
				? settings.PositionSize.ToString() + " shares"
				: settings.PositionSize.ToString("C0");
			string strategy = MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName);
			return size + " a position, up to " + settings.MaxSymbolPositions.ToString()
				+ (settings.MaxSymbolPositions == 1 ? " position" : " positions")
				+ (string.IsNullOrWhiteSpace(strategy) ? "" : ", " + strategy) + ".";
		}

		private void ShowMoneyMachineProfileMenu()
		{
			var mmManager = _robot?.ConnectionMaster?.MoneyMachineManager;
			// Nothing opens when no manager is reachable through the robot's connection.
			if (mmManager == null)
				return;
			// The response is posted to the dispatcher before any popup or control is created.
			mmManager.GetAllProfiles(response => Dispatcher.BeginInvoke(new Action(() =>
			{
				var profiles = MoneyMachineProfilesByName(response);
				var popup = new Popup
				{
					PlacementTarget = _mmImport,
					Placement = PlacementMode.Bottom,
					StaysOpen = false,
					AllowsTransparency = true,
				};
				// Picking and deleting both close the popup before acting. With disableTopLists
				// false, every profile in the menu can be clicked.
				var rows = BuildProfileRows(profiles, chosen =>
				{
					popup.IsOpen = false;
					ImportMoneyMachineProfile(chosen);
				}, disableTopLists: false, chosen =>
				{
					popup.IsOpen = false;
					DeleteMoneyMachineProfile(chosen);
				});
				var scroll = new ScrollViewer
				{
					MaxHeight = 320,
					VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
					Content = rows,
					Margin = new Thickness(0, 0, 0, 2),
				};
				// Save sits outside the scroll area, so it is always there.
				var pane = new DockPanel { LastChildFill = true };
				// The settings are read once, when the menu opens, and Save uses that value. The
				// Save footer is built only when there are settings to save.
				var current = Ver2MoneyMachineSettings;
				if (current != null)
				{
					var footer = new StackPanel();
					var divider = new Border
					{
						Height = 1,
						Margin = new Thickness(2, 2, 2, 3),
					};
					divider.SetResourceReference(Border.BackgroundProperty, "LineBrush");
					footer.Children.Add(divider);
					var save = new Button
					{
						Content = "Save these settings as a profile…",
						Style = (Style)FindResource("MenuRow"),
						HorizontalContentAlignment = HorizontalAlignment.Left,
					};
					save.Click += (s2, e2) =>
					{
						popup.IsOpen = false;
						SaveMoneyMachineProfile(current);
					};
					footer.Children.Add(save);
					// The footer is docked to the bottom and added before the scroll viewer, so
					// with LastChildFill the scroll area takes the remaining height.
					DockPanel.SetDock(footer, Dock.Bottom);
					pane.Children.Add(footer);
				}
				pane.Children.Add(scroll);
				var menu = new Border
				{
					BorderThickness = new Thickness(1),
					CornerRadius = new CornerRadius(6),
					Padding = new Thickness(4),
					MinWidth = 260,
					Child = pane,
				};
				menu.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
				menu.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
				popup.Child = menu;
				popup.IsOpen = true;
			})));
		}

		private StackPanel BuildProfileRows(List<MoneyMachineProfile> profiles, Action<MoneyMachineProfile> pick,
			bool disableTopLists, Action<MoneyMachineProfile> remove = null)
		{
			var rows = new StackPanel();
			// An empty list gets a single muted note instead of section headings.
			if (profiles.Count == 0)
			{
				var empty = new TextBlock
				{
					Text = "No saved profiles.",
					FontSize = 11,
					Margin = new Thickness(10, 6, 10, 6),
				};
				empty.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
				rows.Children.Add(empty);
				return rows;
			}
			// A top list cannot be armed alongside another enter method today.
			List<MoneyMachineProfile> armable = profiles.Where(CanBeArmed).ToList();
			// The profiles are split with CanBeArmed into two sections, and each keeps the name
			// order it arrived in.
			List<MoneyMachineProfile> rest = profiles.Where(p => !CanBeArmed(p)).ToList();
			AddProfileSection(rows, "Alert strategies", armable, pick, disabled: false, remove);
			// disableTopLists chooses both the heading and whether the second section's rows are
			// greyed out.
			AddProfileSection(rows, disableTopLists ? "Top lists - not armable yet" : "Top lists and the rest", rest,
				pick, disableTopLists, remove);
			return rows;
		}

		private void AddProfileSection(StackPanel list, string title, List<MoneyMachineProfile> profiles,
			Action<MoneyMachineProfile> pick, bool disabled, Action<MoneyMachineProfile> remove)
		{
			// An empty section writes nothing, not even its heading.
			if (profiles.Count == 0)
				return;
			var heading = new TextBlock
			{
				Text = title.ToUpperInvariant(),
				FontSize = 9.5,
				Margin = new Thickness(10, 7, 10, 3),
			};
			heading.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
			list.Children.Add(heading);
			foreach (var profile in profiles)
			{
				var chosen = profile;
				var item = new Button
				{
					Content = profile.Name + (profile.UserId == -1 ? "   [Public]" : ""),
					Style = (Style)FindResource("MenuRow"),
					HorizontalContentAlignment = HorizontalAlignment.Left,
				};
				if (disabled)
				{
					item.IsEnabled = false;
					item.Opacity = 0.5;
					item.ToolTip = "This profile enters from a top list or the race, not from alerts. "
						+ "Only alert strategies can be armed alongside another one today.";
					// Without this call the explanation would not appear, because disabled
					// controls do not show tooltips by default.
					ToolTipService.SetShowOnDisabled(item, true);
				}
				else
				{
					item.Click += (s, e) => pick(chosen);
				}
				var row = new Grid();
				row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				row.Children.Add(item);
				// The delete button sits in the auto-width second column. It appears only when a
				// remove action was passed and the profile is not public.
				if (remove != null && profile.UserId == -1)
				{
					// A public one is read-only here. Only the person who shares it deletes it.
					row.ToolTip = "Shared by CyleNia. You can load it, but it is not yours to delete.";
				}
				else if (remove != null)
				{
					var x = new Button
					{
						Content = "×",
						FontSize = 13,
						Width = 26,
						Padding = new Thickness(0),
						Style = (Style)FindResource("MenuRow"),
						Cursor = Cursors.Hand,
						ToolTip = "Delete this profile",
					};
					x.Click += (s, e) => remove(chosen);
					Grid.SetColumn(x, 1);
					row.Children.Add(x);
				}
				list.Children.Add(row);
			}
		}

		private static List<MoneyMachineProfile> MoneyMachineProfilesByName(string response)
		{
			try
			{
				// The response is loaded into the GlobalDataSettings cache, and a sorted copy is
				// returned. Null entries are dropped, and null names sort as empty,
				// case-insensitively.
				GlobalDataSettings.LoadMoneyMachineProfiles(response);
				return (GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles ?? new List<MoneyMachineProfile>())
					.Where(p => p != null)
					.OrderBy(p => p.Name ?? "", StringComparer.CurrentCultureIgnoreCase)
					.ToList();
			}
			catch (Exception)
			{
				// Any exception yields an empty list, so the menu then shows "No saved profiles."
				return new List<MoneyMachineProfile>();
			}
		}

		private static bool CanBeArmed(MoneyMachineProfile profile)
		{
			try
			{
				MoneyMachineSettingsClass settings =
					Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
				// A profile can be armed only when its settings parse, alert entry is on and
				// Config is not blank. A parse failure counts as not armable and puts the profile
				// in the second section.
				return settings != null && settings.UseAlertsForEntry && !string.IsNullOrWhiteSpace(settings.Config);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void DeleteMoneyMachineProfile(MoneyMachineProfile profile)
		{
			var mmManager = _robot?.ConnectionMaster?.MoneyMachineManager;
			if (mmManager == null || profile == null)
				return;
			// The confirmation defaults to Cancel, and anything but OK stops here before the
			// server is called.
			if (MessageBox.Show("Delete the profile \"" + profile.Name + "\"?" + Environment.NewLine + Environment.NewLine
					+ "It is removed from the server for good. Settings already loaded into ver2 keep working.",
					MmRobotName, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel)
				!= MessageBoxResult.OK)
				return;
			mmManager.DeleteProfile(profile.Id.ToString(), response => Dispatcher.BeginInvoke(new Action(() =>
			{
				// The reply's content is not inspected. The cached copy is removed by Id, which
				// also drops any duplicate entries with the same Id.
				GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles?.RemoveAll(x => x != null && x.Id == profile.Id);
				_robot?.Note("Profile \"" + profile.Name + "\" deleted.");
				TILogger.Information("Money Machine Profile [" + profile.Name + "] deleted from ver2",
					"BrokeragePlusV2View.DeleteMoneyMachineProfile", profile.Broker, null);
			})));
		}

		private void SaveMoneyMachineProfile(MoneyMachineSettingsClass settings)
		{
			var mmManager = _robot?.ConnectionMaster?.MoneyMachineManager;
			if (mmManager == null || settings == null)
				return;
			// Hidden recipes are refused before the account or name is asked for.
			if (settings.RecipeHidden)
			{
				_robot?.Note("This strategy runs inside TIGmo only - it can't be saved as a profile.");
				return;
			}
			// The account picked in Start wins, and the settings' own broker and account are the
			// fallback. An account whose UserAccountId is 0 falls back to settings.UserAccountId.
			AccountRowViewModel account = Accounts.FirstOrDefault(a => a.Name == _mmAccount.SelectedItem as string);
			string broker = account?.Model?.Broker?.InternalCode() ?? settings.BrokerInternalCode;
			int userAccountId = account?.UserAccountId > 0 ? account.UserAccountId : settings.UserAccountId;
			if (string.IsNullOrWhiteSpace(broker) || userAccountId <= 0)
			{
				_robot?.Note("Pick the account to save this profile against in Start on first - "
					+ "a profile belongs to an account.");
				return;
			}
			// The strategy's name is the obvious one to offer.
			string name = PromptForText("Save a Money Machine profile",
				"Name it, so the list means something later:",
				MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName));
			// A cancelled or blank name ends the save without calling the server.
			if (string.IsNullOrWhiteSpace(name))
				return;
			name = name.Trim();
			// The JSON round trip builds a separate object, so setting the broker and account
			// below leaves the live settings unchanged.
			MoneyMachineSettingsClass saving = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(
				Newtonsoft.Json.JsonConvert.SerializeObject(settings));
			saving.BrokerInternalCode = broker;
			saving.UserAccountId = userAccountId;
			mmManager.AddProfile(broker, userAccountId.ToString(), name, name + " - " + saving.RuleName,
				false, Newtonsoft.Json.JsonConvert.SerializeObject(saving),
				response => Dispatcher.BeginInvoke(new Action(() =>
				{
					MoneyMachineProfile saved = null;
					try
					{
						// A reply that fails to parse, or that has no Profile, counts as a
						// failure, and the raw reply is shown to the user.
						saved = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(response)?.Profile;
					}
					catch (Exception) { }
					if (saved == null)
					{
						_robot?.Note("Could not save profile \"" + name + "\". The server said: "
							+ (string.IsNullOrWhiteSpace(response) ? "nothing" : response.Trim()));
						return;
					}
					// On success the new profile is appended to the cached profile list.
					GlobalDataSettings.MoneyMachineProfilesRoot?.Profiles?.Add(saved);
					_robot?.Note("Profile \"" + saved.Name + "\" saved.");
					TILogger.Information("Money Machine Profile [" + name + "] created from ver2",
						"BrokeragePlusV2View.SaveMoneyMachineProfile", broker, saving);
				})));
		}

		private void ImportMoneyMachineProfile(MoneyMachineProfile profile)
		{
			MoneyMachineSettingsClass settings;
			try
			{
				// A parse failure or null settings is reported, and the import stops before
				// anything is stored.
				settings = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
			}
			catch (Exception ex)
			{
				_robot?.Note("Could not read profile “" + profile.Name + "”: " + ex.Message);
				return;
			}
			if (settings == null)
			{
				_robot?.Note("Profile “" + profile.Name + "” has no settings.");
				return;
			}
			// The account is picked here, not taken from whoever saved the profile.
			settings.UserAccountId = 0;
			settings.BrokerInternalCode = null;
			// The account fields are cleared and the stop is mirrored before serialising, so the
			// stored JSON already carries these changes.
			MirrorRankedStop(settings);
			BrokeragePlusV2Settings.Instance.MmSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
			BrokeragePlusV2Settings.Instance.MmSettingsName = profile.Name;
			BrokeragePlusV2Settings.Instance.Save();
			// The JSON and name are stored and saved first, and the view is refreshed afterwards.
			ApplyMoneyMachineEntrySettings();
			UpdateMoneyMachineStartEnabled();
			LoadSessionSettings();
			RefreshMoneyMachineStrategyRows();
			_robot?.Note("Money Machine settings loaded from “" + profile.Name + "”.");
		}
	}
}
