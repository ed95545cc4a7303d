/*
 * Nested scope classes hold the state that WPF event handlers and callbacks need while the view
 * builds its parts: the rapid-action bar over the positions grid, the Money Machine stop menu and
 * settings popup, the position-type and status filters, the closed-positions columns, the privacy
 * grid, the hero menu, an amount entry box and the focus chart's mouse input. A builder fills a
 * scope's fields before wiring its methods to controls, and the handlers read those fields only
 * when an event fires, so the fields must be set first. Most handlers end by calling back into the
 * view to rebuild a pane, the dock layout or a rail. Some scopes come in pairs: one builds
 * controls with inline lambdas, and a companion (LimitOutScope, StopItemScope, TypeChipScope,
 * StatusPillModeScope, NumberRowScope, CheckRowScope) does the same work for one item through
 * named handler methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvvoTia.Shared;
using LumenWorksFramework = LumenWorks.Framework.IO.Csv;
using MessageBox = System.Windows.MessageBox;
using TabControl = System.Windows.Controls.TabControl;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using CyleNia.TWCommonData;

namespace EvvoTia.BrokeragePlusV2
{
	public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private sealed partial class RapidBarScope
		{
			internal void SetRapidZone(DockZone z)
			{
				runtime.RapidZone = z;
			}

			internal void RebuildBody()
			{
				gti.RebuildExtraPositionsBody(runtime);
			}

			/// <summary>
			/// The three resource keys are bound with SetResourceReference, so the button's colours
			/// follow later theme swaps. The button is appended to the bar in call order, so the
			/// order of calls sets the order on screen.
			/// </summary>
			internal Button AddRapidButton(string content, string bgKey, string lineKey, string fgKey, Action onClick)
			{
				Button b = new Button
				{
					Style = rapidAct,
					Content = content
				};
				b.SetResourceReference(Control.BackgroundProperty, bgKey);
				b.SetResourceReference(Control.BorderBrushProperty, lineKey);
				b.SetResourceReference(Control.ForegroundProperty, fgKey);
				b.Click += delegate
				{
					onClick();
				};
				panel.Children.Add(b);
				return b;
			}

			/// <summary>
			/// Reads the grid's live selection at call time and skips any item that is not a
			/// PositionRowViewModel.
			/// </summary>
			internal List<PositionRowViewModel> SelectedRows()
			{
				return grid.SelectedItems.OfType<PositionRowViewModel>().ToList();
			}

			/// <summary>
			/// The four bulk actions below differ only in the signed amount and the order-source
			/// value they pass per row. If _robot is null, every selected row adds a null report,
			/// and ShowRapidOutcome runs anyway with that list.
			/// </summary>
			internal void FlattenSelected()
			{
				List<RapidActionReport> reports = new List<RapidActionReport>();
				foreach (PositionRowViewModel r in SelectedRows())
				{
					reports.Add(gti._robot?.ApplyRapidPositionAction(r.Model, -100.0, (TradeOrderSource)8));
				}
				gti.ShowRapidOutcome(runtime, reports);
			}

			internal void HalveSelected()
			{
				List<RapidActionReport> reports = new List<RapidActionReport>();
				foreach (PositionRowViewModel r in SelectedRows())
				{
					reports.Add(gti._robot?.ApplyRapidPositionAction(r.Model, -50.0, (TradeOrderSource)9));
				}
				gti.ShowRapidOutcome(runtime, reports);
			}

			internal void DoubleSelected()
			{
				List<RapidActionReport> reports = new List<RapidActionReport>();
				foreach (PositionRowViewModel r in SelectedRows())
				{
					reports.Add(gti._robot?.ApplyRapidPositionAction(r.Model, 100.0, (TradeOrderSource)11));
				}
				gti.ShowRapidOutcome(runtime, reports);
			}

			internal void ReverseSelected()
			{
				List<RapidActionReport> reports = new List<RapidActionReport>();
				foreach (PositionRowViewModel r in SelectedRows())
				{
					reports.Add(gti._robot?.ApplyRapidPositionAction(r.Model, -200.0, (TradeOrderSource)10));
				}
				gti.ShowRapidOutcome(runtime, reports);
			}

			/// <summary>
			/// The row list is captured when the prompt opens, so the offset callback acts on those
			/// rows even if the selection changes later. It does nothing with an empty selection or
			/// no robot, and it checks _robot again inside the callback because it runs later.
			/// </summary>
			internal void LimitOutSelected()
			{
				List<PositionRowViewModel> rows = SelectedRows();
				if (rows.Count != 0 && gti._robot != null)
				{
					gti.ShowLimitOut(rows, delegate(decimal offset)
					{
						foreach (PositionRowViewModel r in rows)
						{
							gti._robot?.LimitOutRapid(r.Model, offset, gti.LimitOutReference);
						}
					});
				}
			}

			/// <summary>
			/// Only open rows count. One open row gets the single stop editor, several get the bulk
			/// editor, none does nothing. stopBtn is passed to both editors.
			/// </summary>
			internal void EditStopForSelected()
			{
				List<PositionRowViewModel> open = SelectedRows().Where((PositionRowViewModel r) => r.IsOpen).ToList();
				if (open.Count == 1)
				{
					gti.OpenStopEditor(open[0], stopBtn);
				}
				else if (open.Count > 1)
				{
					gti.OpenBulkStopEditor(open, stopBtn);
				}
			}

			internal void AddSeparator()
			{
				Border sep = new Border
				{
					Tag = "RapidSep",
					Width = 1.0,
					Height = BarFloor,
					Margin = new Thickness(5.0, 0.0, 8.0, 0.0),
					VerticalAlignment = VerticalAlignment.Center
				};
				sep.SetResourceReference(Border.BackgroundProperty, "LineBrush");
				panel.Children.Add(sep);
			}

			internal void SelectAllRows()
			{
				grid.SelectAll();
			}

			/// <summary>
			/// A row whose IsLong is null counts as not long here, and SelectShortRows needs IsLong
			/// to be exactly false, so rows with null IsLong end up in neither selection. Both
			/// methods cast ItemsSource to an enumerable of PositionRowViewModel.
			/// </summary>
			internal void SelectLongRows()
			{
				grid.UnselectAll();
				foreach (PositionRowViewModel r in ((IEnumerable<PositionRowViewModel>)grid.ItemsSource).Where((PositionRowViewModel p) => p.IsLong.GetValueOrDefault()))
				{
					grid.SelectedItems.Add(r);
				}
			}

			internal void SelectShortRows()
			{
				grid.UnselectAll();
				foreach (PositionRowViewModel r in ((IEnumerable<PositionRowViewModel>)grid.ItemsSource).Where((PositionRowViewModel p) => p.IsLong == false))
				{
					grid.SelectedItems.Add(r);
				}
			}

			/// <summary>
			/// Stores the button together with its current Content and the icon, so both forms stay
			/// available to the icon-mode logic. A null button is ignored, and a tooltip that is
			/// already set is kept.
			/// </summary>
			internal void RegisterRapidContent(Button button, object icon, string name)
			{
				if (button != null)
				{
					runtime.RapidContents.Add((button, button.Content, icon));
					if (button.ToolTip == null)
					{
						button.ToolTip = name;
					}
				}
			}

			/// <summary>
			/// Ignores height-only changes and width changes under one pixel. For example, 300 to
			/// 300.4 is skipped, while 300 to 301 recomputes the icon mode.
			/// </summary>
			internal void RapidPanel_SizeChanged(object s, SizeChangedEventArgs e)
			{
				if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) >= 1.0)
				{
					gti.UpdateRapidIconMode(runtime);
				}
			}

			/// <summary>
			/// The five sized actions need any selection, but the stop button needs at least one
			/// open row, the same filter EditStopForSelected applies.
			/// </summary>
			internal void Grid_SelectionChanged(object s, SelectionChangedEventArgs e)
			{
				bool any = grid.SelectedItems.Count > 0;
				flattenBtn.IsEnabled = any;
				halfBtn.IsEnabled = any;
				doubleBtn.IsEnabled = any;
				reverseBtn.IsEnabled = any;
				limitOutBtn.IsEnabled = any;
				stopBtn.IsEnabled = SelectedRows().Any((PositionRowViewModel r) => r.IsOpen);
			}
		}

		/// <summary>
		/// Named-handler form of the offset callback in LimitOutSelected. rows and scope must be
		/// set before ApplyLimitOut runs.
		/// </summary>
		private sealed class LimitOutScope
		{
			public List<PositionRowViewModel> rows;

			public RapidBarScope scope;

			public LimitOutScope()
			{
			}

			internal void ApplyLimitOut(decimal offset)
			{
				foreach (PositionRowViewModel r in rows)
				{
					scope.gti._robot?.LimitOutRapid(r.Model, offset, scope.gti.LimitOutReference);
				}
			}
		}

		private sealed class MoneyMachineStopMenuScope
		{
			public BrokeragePlusV2View view;

			public Popup popup;

			public List<MoneyMachineRowViewModel> rows;

			public StackPanel list;

			public MoneyMachineStopMenuScope()
			{
			}

			/// <summary>
			/// The click lambda reads the rows field at click time, not when the item was added, so
			/// the list in place when the user clicks is the one stopped. The popup closes first.
			/// Each row then sets its open positions to exit with this item's close flag and stops
			/// auto trading. Rows without a Session are skipped, and the view refreshes once at the
			/// end.
			/// </summary>
			internal void AddStopItem(string label, bool close)
			{
				Button item = new Button
				{
					Content = label,
					Style = (Style)view.FindResource("MenuRow")
				};
				item.Click += delegate
				{
					popup.IsOpen = false;
					foreach (MoneyMachineRowViewModel r in rows)
					{
						r.Session?.SetAllOpenPositionsToExit(close);
						r.Session?.StopAutoTrading(false);
					}
					view.RefreshMoneyMachine();
				};
				list.Children.Add(item);
			}
		}

		/// <summary>
		/// Per-item handler form of the AddStopItem click, with close fixed for each instance.
		/// </summary>
		private sealed class StopItemScope
		{
			public bool close;

			public MoneyMachineStopMenuScope menu;

			internal void StopItem_Click(object s, RoutedEventArgs e)
			{
				menu.popup.IsOpen = false;
				foreach (MoneyMachineRowViewModel r in menu.rows)
				{
					r.Session?.SetAllOpenPositionsToExit(close);
					r.Session?.StopAutoTrading(false);
				}
				menu.view.RefreshMoneyMachine();
			}
		}

		private sealed class PositionTypeMenuScope
		{
			public BrokeragePlusV2View view;

			public ExtraPositionsPane runtime;

			public string instanceId;

			public ToggleButton toggle;

			/// <summary>
			/// IsChecked is set in the initializer before the Checked and Unchecked handlers are
			/// attached, so the starting state does not call onChanged. Only later user toggles do.
			/// </summary>
			internal CheckBox CreateTypeChip(string content, bool isChecked, Thickness margin, Action<bool> onChanged)
			{
				CheckBox chip = new CheckBox
				{
					Style = (Style)view.FindResource("ThemeCheck"),
					Content = content,
					IsChecked = isChecked,
					Margin = margin,
					FontSize = TightTitleRow
				};
				chip.SetResourceReference(Control.ForegroundProperty, "TextBrush");
				chip.Checked += delegate
				{
					onChanged(obj: true);
				};
				chip.Unchecked += delegate
				{
					onChanged(obj: false);
				};
				return chip;
			}

			/// <summary>
			/// SetShowLong and SetShowShort store the flag on the pane state and then rebuild that
			/// pane by instanceId. The flag has to be set before the rebuild reads it.
			/// </summary>
			internal void SetShowLong(bool v)
			{
				runtime.TypeShowLong = v;
				view.RebuildExtraPositionsPane(instanceId);
			}

			internal void SetShowShort(bool v)
			{
				runtime.TypeShowShort = v;
				view.RebuildExtraPositionsPane(instanceId);
			}

			/// <summary>
			/// The label is recomputed only when the menu closes, and it must happen before
			/// TypeLabel is read into the toggle. The dock layout is rebuilt last.
			/// </summary>
			internal void TypeMenu_Closed(object s, EventArgs e)
			{
				view.RecomputeExtraTypeLabel(runtime);
				toggle.Content = runtime.TypeLabel;
				view.RebuildDockLayout();
			}
		}

		private sealed class TypeChipScope
		{
			public Action<bool> onChanged;

			internal void Chip_Checked(object s, RoutedEventArgs e)
			{
				onChanged(obj: true);
			}

			internal void Chip_Unchecked(object s, RoutedEventArgs e)
			{
				onChanged(obj: false);
			}
		}

		private sealed class StatusPillScope
		{
			public BrokeragePlusV2View view;

			public string instanceId;

			public ExtraPositionsPane runtime;

			/// <summary>
			/// GroupName includes instanceId, so pills of different position panes in one window
			/// form separate radio groups. The initial IsChecked is set before Checked is attached,
			/// so building the pills does not trigger a relayout.
			/// </summary>
			internal RadioButton CreateStatusPill(string content, PositionsStatusMode mode, Thickness margin)
			{
				RadioButton pill = new RadioButton
				{
					Style = (Style)view.FindResource("StatusPill"),
					GroupName = "PositionsStatus_" + instanceId,
					Content = content,
					IsChecked = runtime.StatusMode == mode,
					Margin = margin
				};
				// Only Checked is handled, because the radio group unchecks the others, so one
				// handler runs per user choice. Clearing AutoStatusPending marks the mode as
				// chosen by the user before the mode is stored and the layout is rebuilt.
				pill.Checked += delegate
				{
					runtime.AutoStatusPending = false;
					runtime.StatusMode = mode;
					view.UpdateExtraPositionsStatusLayout(runtime);
					view.RebuildDockLayout();
				};
				return pill;
			}
		}

		/// <summary>
		/// Named-handler form of the pill's Checked lambda. The mode is fixed for each instance and
		/// the state is shared through pills.
		/// </summary>
		private sealed class StatusPillModeScope
		{
			public PositionsStatusMode mode;

			public StatusPillScope pills;

			internal void Pill_Checked(object s, RoutedEventArgs e)
			{
				pills.runtime.AutoStatusPending = false;
				pills.runtime.StatusMode = mode;
				pills.view.UpdateExtraPositionsStatusLayout(pills.runtime);
				pills.view.RebuildDockLayout();
			}
		}

		private sealed class ClosedColumnsScope
		{
			public Style headerRight;

			public IValueConverter money;

			public IValueConverter pnlBrush;

			public IValueConverter percentText;

			public BrokeragePlusV2View view;

			public DataGrid grid;

			/// <summary>
			/// Builds a right-aligned Consolas text cell bound to one property with the given
			/// format. When a foreground converter is supplied, the colour is bound to the same
			/// property through it. Otherwise the text keeps its inherited foreground.
			/// </summary>
			internal DataGridTemplateColumn NumberColumn(string header, string property, string stringFormat, double minWidth, IValueConverter foregroundConverter)
			{
				DataGridTemplateColumn column = new DataGridTemplateColumn
				{
					Header = header,
					MinWidth = minWidth,
					HeaderStyle = headerRight
				};
				FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
				text.SetBinding(TextBlock.TextProperty, new Binding(property)
				{
					StringFormat = stringFormat
				});
				text.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
				text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
				text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
				if (foregroundConverter != null)
				{
					text.SetBinding(TextBlock.ForegroundProperty, new Binding(property)
					{
						Converter = foregroundConverter
					});
				}
				column.CellTemplate = new DataTemplate
				{
					VisualTree = text
				};
				return column;
			}

			/// <summary>
			/// Text and colour both come from the same property, through the money and pnlBrush
			/// converters. Unlike NumberColumn, no fixed font is set.
			/// </summary>
			internal DataGridTemplateColumn MoneyColumn(string header, string property, double minWidth)
			{
				DataGridTemplateColumn column = new DataGridTemplateColumn
				{
					Header = header,
					MinWidth = minWidth,
					HeaderStyle = headerRight
				};
				FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
				text.SetBinding(TextBlock.TextProperty, new Binding(property)
				{
					Converter = money
				});
				text.SetBinding(TextBlock.ForegroundProperty, new Binding(property)
				{
					Converter = pnlBrush
				});
				text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
				text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
				column.CellTemplate = new DataTemplate
				{
					VisualTree = text
				};
				return column;
			}

			internal DataGridTemplateColumn PercentColumn(string header, string property, double minWidth)
			{
				DataGridTemplateColumn column = new DataGridTemplateColumn
				{
					Header = header,
					MinWidth = minWidth,
					HeaderStyle = headerRight
				};
				// The % sign sits outside the format braces, so the value is not multiplied by 100
				// and must already be in percent units. For example, 1.234 shows as "+1.23%", -0.5
				// as "-0.50%" and 0 as "0.00%". A value like -0.001 rounds to zero and takes the
				// third section, giving "0.00%".
				FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
				text.SetBinding(TextBlock.TextProperty, new Binding(property)
				{
					StringFormat = "{0:+0.00;-0.00;0.00}%"
				});
				text.SetBinding(TextBlock.ForegroundProperty, new Binding(property)
				{
					Converter = pnlBrush
				});
				text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
				text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
				column.CellTemplate = new DataTemplate
				{
					VisualTree = text
				};
				return column;
			}

			/// <summary>
			/// The minimum width is fixed at 95. The percent binding goes through percentText, and
			/// the third argument to AmountWithPercentCell is null.
			/// </summary>
			internal DataGridTemplateColumn AmountWithPercentColumn(string header, Binding amount, string percentProperty)
			{
				return new DataGridTemplateColumn
				{
					Header = header,
					MinWidth = 95.0,
					HeaderStyle = headerRight,
					CellTemplate = BrokeragePlusV2View.AmountWithPercentCell(amount, new Binding(percentProperty)
					{
						Converter = percentText
					}, null)
				};
			}

			/// <summary>
			/// Saves the column order after every reorder, so the saved order always matches the
			/// last drag.
			/// </summary>
			internal void Grid_ColumnReordered(object s, DataGridColumnEventArgs e)
			{
				view.SavePositionsClosedColumnOrder(grid);
			}
		}

		private sealed class PrivacyGridScope
		{
			public Grid grid;

			public List<(TextBlock Block, Account Account)> names;

			/// <summary>
			/// Adds Auto-height rows until the requested index exists. For example, with no rows
			/// and row 2, three rows are added. Columns are never added, so the column index must
			/// already be defined on the grid.
			/// </summary>
			internal void Place(UIElement element, int row, int column)
			{
				while (grid.RowDefinitions.Count <= row)
				{
					grid.RowDefinitions.Add(new RowDefinition
					{
						Height = GridLength.Auto
					});
				}
				Grid.SetRow(element, row);
				Grid.SetColumn(element, column);
				grid.Children.Add(element);
			}

			/// <summary>
			/// Recomputes every registered label from the current privacy state, so a change to one
			/// account's name also refreshes the others.
			/// </summary>
			internal void RefreshNames()
			{
				foreach (var (block, acct) in names)
				{
					block.Text = Privacy.ShownName(acct);
				}
			}
		}

		private sealed class PrivacyAccountScope
		{
			public Account acct;

			public PrivacyGridScope privacyGrid;

			/// <summary>
			/// Each handler wraps its one account in a one-element array. Only the name toggles
			/// refresh the grid's labels. The hide and chart toggles change privacy state without
			/// touching them.
			/// </summary>
			internal void HideName_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetNameHidden(new Account[1] { acct }, hidden: true);
				privacyGrid.RefreshNames();
			}

			internal void ShowName_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetNameHidden(new Account[1] { acct }, hidden: false);
				privacyGrid.RefreshNames();
			}

			internal void Hide_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetHidden(new Account[1] { acct }, hidden: true);
			}

			internal void Show_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetHidden(new Account[1] { acct }, hidden: false);
			}

			internal void HideChart_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetChartHidden(new Account[1] { acct }, hidden: true);
			}

			internal void ShowChart_Click(object s, RoutedEventArgs a)
			{
				Privacy.SetChartHidden(new Account[1] { acct }, hidden: false);
			}
		}

		private sealed class HeroMenuScope
		{
			public BrokeragePlusV2View view;

			public Popup popup;

			/// <summary>
			/// Uses FindResource, which throws if "TextMutedBrush" is missing. The settings scope
			/// below uses TryFindResource with fallbacks instead.
			/// </summary>
			internal TextBlock SectionHeader(string text)
			{
				return new TextBlock
				{
					Text = text,
					FontSize = 9.5,
					FontWeight = FontWeights.SemiBold,
					Margin = new Thickness(8.0, 6.0, 8.0, 4.0),
					Foreground = (Brush)view.FindResource("TextMutedBrush")
				};
			}

			internal void ShowMomentum_Click(object s2, RoutedEventArgs e2)
			{
				view.ShowMomentumCard(on: true);
			}

			internal void HideMomentum_Click(object s2, RoutedEventArgs e2)
			{
				view.ShowMomentumCard(on: false);
			}

			/// <summary>
			/// Setting IsChecked from code does not raise Click, so the switch's click handler is
			/// called directly to apply the hidden state. The switch is unchecked first so that the
			/// handler sees the new value.
			/// </summary>
			internal void HideHero_Click(object s2, RoutedEventArgs e2)
			{
				popup.IsOpen = false;
				view.heroSwitch.IsChecked = false;
				view.HeroSwitch_Click(view.heroSwitch, new RoutedEventArgs());
			}
		}

		private sealed class HeroAccountScope
		{
			public CheckBox check;

			public string name;

			public HeroMenuScope menu;

			/// <summary>
			/// The hidden set is re-read from settings on each click, so earlier clicks are not
			/// lost. A checked box means shown and removes the name, an unchecked box adds it, and
			/// the HashSet ignores duplicates. The set is saved newline-joined before the rail
			/// refreshes.
			/// </summary>
			internal void Account_Click(object s2, RoutedEventArgs e2)
			{
				HashSet<string> hidden = HeroHiddenAccounts();
				if (check.IsChecked == true)
				{
					hidden.Remove(name);
				}
				else
				{
					hidden.Add(name);
				}
				BrokeragePlusV2Settings.Instance.HeroHiddenAccounts = string.Join("\n", hidden);
				BrokeragePlusV2Settings.Instance.Save();
				menu.view.RefreshAccountRail();
			}
		}

		private sealed class HeroScaleScope
		{
			public double target;

			public HeroMenuScope menu;

			/// <summary>
			/// The popup closes before the scale is applied, and the scale is applied before it is
			/// saved.
			/// </summary>
			internal void Scale_Click(object s2, RoutedEventArgs e2)
			{
				menu.popup.IsOpen = false;
				menu.view.ApplyHeroScale(target);
				menu.view.SaveHeroScale();
			}
		}

		private sealed class AccountBarEdgeScope
		{
			public string target;

			public HeroMenuScope menu;

			internal void Edge_Click(object s2, RoutedEventArgs e2)
			{
				menu.popup.IsOpen = false;
				menu.view.SetAccountBarEdge(target);
			}
		}

		private sealed class AmountEntryScope
		{
			public TextBox box;

			public FrameworkElement host;

			public Action<int> entered;

			public Brush normalEdge;

			public Action<int> changed;

			/// <summary>
			/// Trims spaces, leading dollar signs and commas, then parses an invariant integer. For
			/// example, " $1,250 " becomes 1250 and passes. "1.5" fails, and a value past the int
			/// range fails. "0" and "-5" parse but return false, and amount keeps the parsed value,
			/// so callers must check the result.
			/// </summary>
			internal bool TryReadAmount(out int amount)
			{
				amount = 0;
				if (int.TryParse((box.Text ?? "").Trim().TrimStart('$').Replace(",", "")
					.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
				{
					return amount > 0;
				}
				return false;
			}

			/// <summary>
			/// On bad input the border turns to LossBrush, or IndianRed if that resource is
			/// missing, and focus returns to the box. entered is called only with a positive
			/// amount.
			/// </summary>
			internal void Submit()
			{
				if (!TryReadAmount(out var amount))
				{
					box.BorderBrush = host.TryFindResource("LossBrush") as Brush ?? Brushes.IndianRed;
					box.Focus();
				}
				else
				{
					entered?.Invoke(amount);
				}
			}

			/// <summary>
			/// Blank text resets the border to normalEdge rather than flagging an error. Bad
			/// non-blank text turns it red, and changed fires only for valid positive amounts.
			/// </summary>
			internal void Box_TextChanged(object s, TextChangedEventArgs e)
			{
				int amount;
				bool ok = TryReadAmount(out amount);
				box.BorderBrush = ((!ok && !string.IsNullOrWhiteSpace(box.Text)) ? (host.TryFindResource("LossBrush") as Brush ?? Brushes.IndianRed) : normalEdge);
				if (ok)
				{
					changed?.Invoke(amount);
				}
			}

			/// <summary>
			/// Marking the key handled stops it from travelling further along the routed event.
			/// </summary>
			internal void Box_KeyDown(object s, KeyEventArgs e)
			{
				if (Key.Return == e.Key || Key.Enter == e.Key)
				{
					e.Handled = true;
					Submit();
				}
			}

			internal void Enter_Click(object s, RoutedEventArgs e)
			{
				Submit();
			}
		}

		private sealed class MoneyMachineSettingsScope
		{
			public BrokeragePlusV2View view;

			public StackPanel body;

			public MoneyMachineSettingsClass s;

			public MmFloat popup;

			public TextBox first;

			internal void AddHeader(string text)
			{
				TextBlock head = new TextBlock
				{
					Text = "⚙ " + text,
					FontWeight = FontWeights.SemiBold,
					FontSize = 12.5,
					Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
				};
				head.Foreground = (view.TryFindResource("TextBrush") as Brush) ?? Brushes.White;
				body.Children.Add(head);
			}

			internal void AddNote(string text)
			{
				TextBlock note = new TextBlock
				{
					Text = text,
					FontSize = 10.5,
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(0.0, 2.0, 0.0, 6.0)
				};
				note.Foreground = (view.TryFindResource("TextDimBrush") as Brush) ?? Brushes.Gray;
				body.Children.Add(note);
			}

			/// <summary>
			/// The current value is read by reflection. A missing property or a null value reads as
			/// 0, and it is shown with "0.##" in the current culture, so 12.5 shows as "12.5",
			/// 3.456 as "3.46" and 10 as "10". The raw text is handed to MmVisSetField on lost
			/// focus or Enter.
			/// </summary>
			internal void AddNumberRow(string property, string label)
			{
				DockPanel row = new DockPanel
				{
					Margin = new Thickness(0.0, 2.0, 0.0, 2.0)
				};
				TextBox box = new TextBox
				{
					Width = 64.0,
					TextAlignment = TextAlignment.Right
				};
				MmValueEditor.Dress(view, box);
				object raw = typeof(MoneyMachineSettingsClass).GetProperty(property)?.GetValue(s);
				box.Text = Convert.ToDecimal(raw ?? 0m).ToString("0.##", CultureInfo.CurrentCulture);
				Action commit = delegate
				{
					view.MmVisSetField(property, box.Text);
				};
				box.LostFocus += delegate
				{
					commit();
				};
				box.KeyDown += delegate(object o, KeyEventArgs e)
				{
					if (Key.Return == e.Key || Key.Enter == e.Key)
					{
						commit();
					}
				};
				// The box is docked right and added before the label. DockPanel lets its last
				// child fill the rest of the row, so this order keeps the label taking the
				// remaining width.
				DockPanel.SetDock(box, Dock.Right);
				row.Children.Add(box);
				TextBlock cap = new TextBlock
				{
					Text = label,
					FontSize = 11.5,
					VerticalAlignment = VerticalAlignment.Center
				};
				cap.Foreground = (view.TryFindResource("TextMutedBrush") as Brush) ?? Brushes.Gray;
				row.Children.Add(cap);
				body.Children.Add(row);
			}

			/// <summary>
			/// The box starts checked only when the property holds a boxed true. Missing, null and
			/// false all start unchecked. The handlers are attached after the initializer, so the
			/// starting state is not pushed back through MmVisToggleField.
			/// </summary>
			internal void AddCheckRow(string property, string label)
			{
				CheckBox chk = new CheckBox
				{
					Content = label,
					FontSize = 11.5,
					Margin = new Thickness(0.0, 3.0, 0.0, 3.0),
					IsChecked = true.Equals(typeof(MoneyMachineSettingsClass).GetProperty(property)?.GetValue(s))
				};
				chk.Foreground = (view.TryFindResource("TextMutedBrush") as Brush) ?? Brushes.Gray;
				CheckBox fp = chk;
				chk.Checked += delegate
				{
					view.MmVisToggleField(property, on: true);
				};
				fp.Unchecked += delegate
				{
					view.MmVisToggleField(property, on: false);
				};
				body.Children.Add(fp);
			}

			internal void Popup_Opened(object o, EventArgs e)
			{
				popup.FocusBox(first);
			}
		}

		/// <summary>
		/// The event handlers call the commit delegate field, not the Commit method, so whatever
		/// delegate is assigned to commit decides what runs.
		/// </summary>
		private sealed class NumberRowScope
		{
			public string property;

			public TextBox box;

			public Action commit;

			public MoneyMachineSettingsScope settings;

			internal void Commit()
			{
				settings.view.MmVisSetField(property, box.Text);
			}

			internal void Box_LostFocus(object o, RoutedEventArgs e)
			{
				commit();
			}

			internal void Box_KeyDown(object o, KeyEventArgs e)
			{
				if (Key.Return == e.Key || Key.Enter == e.Key)
				{
					commit();
				}
			}
		}

		private sealed class CheckRowScope
		{
			public string property;

			public MoneyMachineSettingsScope settings;

			internal void Check_Checked(object o, RoutedEventArgs e)
			{
				settings.view.MmVisToggleField(property, on: true);
			}

			internal void Check_Unchecked(object o, RoutedEventArgs e)
			{
				settings.view.MmVisToggleField(property, on: false);
			}
		}

		private sealed partial class FocusChartScope
		{
			public BrokeragePlusV2View view;

			public FocusChartPane pane;

			public StackPanel sizes;

			public Grid chartArea;

			public Grid root;

			internal void Chart_LevelDragged(FocusLevel level, double price)
			{
				view.FocusChart_LevelDragged(pane, level, price);
			}

			/// <summary>
			/// The wheel event is marked handled so that ancestors do not scroll too. With Shift,
			/// the chart scrolls by pane.Zoom / 4 steps, but never fewer than one. For example, a
			/// Zoom of 20 gives 5, and wheel-up scrolls by -5. Without Shift, it zooms one step,
			/// with wheel-up passing -1.
			/// </summary>
			internal void ChartArea_MouseWheel(object s, MouseWheelEventArgs e)
			{
				e.Handled = true;
				if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
				{
					pane.Chart.Scroll((e.Delta > 0 ? (-1) : 1) * Math.Max(1, pane.Zoom / 4));
				}
				else
				{
					view.ZoomFocusChart(pane, e.Delta > 0 ? (-1) : 1);
				}
			}

			/// <summary>
			/// The Now control is shown only while the chart is scrolled back from the latest data,
			/// and a pane without one is skipped.
			/// </summary>
			internal void UpdateNowButton()
			{
				if (pane.Now != null)
				{
					pane.Now.Visibility = ((!pane.Chart.ScrolledBack) ? Visibility.Collapsed : Visibility.Visible);
				}
			}
		}
	}
}
