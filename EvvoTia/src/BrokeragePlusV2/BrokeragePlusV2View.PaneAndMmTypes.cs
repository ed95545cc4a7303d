/*
 * Supplies the nested helper types and column builders behind BrokeragePlusV2View. The two static
 * builders turn FrameworkElementFactory trees into DataGrid template columns. AddTextColumn also
 * adds its column to the grid and to the runtime sizing, alignment and toggle lists, while
 * CreateFlashColumn only returns its column. Small FrameworkElements draw entry markers and
 * glyphs, and Ver2MoneyMachineHost moves money machine callbacks onto the view's dispatcher. The
 * four notifiers send equity alerts to the journal, tickers, sound or a toast. The rest is mutable
 * state for panes, dock layout, grid fitting and bulk stop edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia.BrokeragePlusV2
{
	public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
				/// <summary>
				/// Builds a right-headed column whose cells are a FlashCell around a Consolas
				/// TextBlock. The number is formatted with "N2", so 1234.5 shows as 1,234.50 under
				/// an en-US format. The column starts Collapsed and is not added to the grid or to
				/// any runtime list, so the caller must do both. Only context.headerRight is read.
				/// </summary>
				private static DataGridTemplateColumn CreateFlashColumn(string header, string property, ref ColumnBuildContext context)
		{
			DataGridTemplateColumn dataGridTemplateColumn = new DataGridTemplateColumn();
			dataGridTemplateColumn.Header = header;
			dataGridTemplateColumn.MinWidth = 45.0;
			dataGridTemplateColumn.HeaderStyle = context.headerRight;
			dataGridTemplateColumn.Visibility = Visibility.Collapsed;
			FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(FlashCell));
			// The FlashCell and its TextBlock child each bind the same property path on their own:
			// one receives the raw value, the other shows the formatted text.
			frameworkElementFactory.SetBinding(FlashCell.ValueProperty, new Binding(property));
			frameworkElementFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(2.0));
			frameworkElementFactory.SetValue(Border.PaddingProperty, new Thickness(4.0, 1.0, 4.0, 1.0));
			frameworkElementFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
			frameworkElementFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(TextBlock));
			frameworkElementFactory2.SetBinding(TextBlock.TextProperty, new Binding(property)
			{
				StringFormat = "N2"
			});
			frameworkElementFactory2.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
			frameworkElementFactory.AppendChild(frameworkElementFactory2);
			// Every cell gets fresh element instances built from this factory tree.
			dataGridTemplateColumn.CellTemplate = new DataTemplate
			{
				VisualTree = frameworkElementFactory
			};
			return dataGridTemplateColumn;
		}

				/// <summary>
				/// Builds one text column and registers it in four places: the grid, the sizing
				/// list with its weight, the right-aligned list if flagged, and the toggle list
				/// with its setting index and header. A left-aligned column gets a null header
				/// style, which means the default one.
				/// </summary>
				private static void AddTextColumn(string header, string property, int settingIndex, int minWidth, double sizing, string stringFormat, IValueConverter conv, bool rightAligned, ref ColumnBuildContext context)
		{
			DataGridTemplateColumn dataGridTemplateColumn = new DataGridTemplateColumn();
			dataGridTemplateColumn.Header = header;
			dataGridTemplateColumn.MinWidth = minWidth;
			dataGridTemplateColumn.HeaderStyle = (rightAligned ? context.headerRight : null);
			FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(TextBlock));
			Binding binding = new Binding(property);
			// The converter wins outright. When conv is set, stringFormat is never applied, even
			// if it is given.
			if (conv != null)
			{
				binding.Converter = conv;
			}
			else if (!string.IsNullOrEmpty(stringFormat))
			{
				binding.StringFormat = stringFormat;
			}
			frameworkElementFactory.SetBinding(TextBlock.TextProperty, binding);
			// Right-aligned cells use the monospaced Consolas font so that digits line up in the
			// column.
			if (rightAligned)
			{
				frameworkElementFactory.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"));
				frameworkElementFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
			}
			frameworkElementFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			dataGridTemplateColumn.CellTemplate = new DataTemplate
			{
				VisualTree = frameworkElementFactory
			};
			context.grid.Columns.Add(dataGridTemplateColumn);
			context.runtime.ColumnsForSizing.Add((dataGridTemplateColumn, sizing));
			if (rightAligned)
			{
				context.runtime.RightAlignedColumns.Add(dataGridTemplateColumn);
			}
			// Every column goes into the toggle list, whatever its alignment.
			context.runtime.ToggleableColumns.Add((dataGridTemplateColumn, settingIndex, header));
		}
		/// <summary>
		/// Plain mutable holder for an entry's signal, fill, price and terms, with no behaviour.
		/// </summary>
		private sealed class MmVisEntryInfo
		{
			public int Signal;
			public int Fill;
			public decimal Price;
			public MmEntryModes.Terms Terms;
		}
		/// <summary>
		/// Draws a marker for one MmEntryMode, centred in the element and sized by its smaller
		/// side. Green is a green circle, Blue is a blue rounded square of side 2 × radius, and any
		/// other mode is a black diamond.
		/// </summary>
		internal sealed class MmSkiSign : FrameworkElement
		{
			private readonly MmEntryMode _mode;
			public MmSkiSign(MmEntryMode mode)
			{
				_mode = mode;
			}
			protected override void OnRender(DrawingContext dc)
			{
				double width = ActualWidth;
				double height = ActualHeight;
				// Radius is half the smaller side less 0.5, which keeps the 1.2-wide stroke mostly
				// inside the bounds. For a 12×10 element the radius is 4.5 and the centre is
				// (6,5).
				double num = Math.Min(width, height) / 2.0 - 0.5;
				Point point = new Point(width / 2.0, height / 2.0);
				Pen pen = new Pen(Brushes.White, 1.2);
				switch (_mode)
				{
				// Listed first but taken for every mode except Green and Blue. The diamond's
				// points are top, right, bottom, left.
				default:
				{
					StreamGeometry streamGeometry = new StreamGeometry();
					using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
					{
						streamGeometryContext.BeginFigure(new Point(point.X, point.Y - num), isFilled: true, isClosed: true);
						streamGeometryContext.LineTo(new Point(point.X + num, point.Y), isStroked: true, isSmoothJoin: false);
						streamGeometryContext.LineTo(new Point(point.X, point.Y + num), isStroked: true, isSmoothJoin: false);
						streamGeometryContext.LineTo(new Point(point.X - num, point.Y), isStroked: true, isSmoothJoin: false);
					}
					// A new geometry and new brushes are made on every render pass; freezing lets
					// the geometry be used read-only.
					streamGeometry.Freeze();
					dc.DrawGeometry(Brushes.Black, pen, streamGeometry);
					break;
				}
				case MmEntryMode.Green:
					dc.DrawEllipse(new SolidColorBrush(Color.FromRgb(34, 179, 94)), pen, point, num, num);
					break;
				case MmEntryMode.Blue:
					dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(31, 111, 209)), pen, new Rect(point.X - num, point.Y - num, 2.0 * num, 2.0 * num), 1.5, 1.5);
					break;
				}
			}
		}

		/// <summary>
		/// Centres a spark or a lock glyph, as fixed at construction, by calling the shared
		/// RiskLayerChart drawing helpers. Ink is a plain field, so a new value shows only on the
		/// next render pass.
		/// </summary>
		private sealed class MmGlyph : FrameworkElement
		{
			private readonly bool _spark;
			public Brush Ink = Brushes.White;
			public MmGlyph(bool spark)
			{
				_spark = spark;
			}

			protected override void OnRender(DrawingContext dc)
			{
				double cx = ActualWidth / 2.0;
				double cy = ActualHeight / 2.0;
				if (_spark)
				{
					RiskLayerChart.DrawSpark(dc, Ink, cx, cy);
				}
				else
				{
					RiskLayerChart.DrawLock(dc, Ink, cx, cy);
				}
			}
		}

		/// <summary>
		/// One-way converter: the bound value is passed to the supplied function as a string, and
		/// any non-string arrives as null. ConvertBack returns Binding.DoNothing, so nothing is
		/// written back to the source.
		/// </summary>
		private sealed class MmAccountShownConverter : IValueConverter
		{
			private readonly Func<string, string> _shown;

			public MmAccountShownConverter(Func<string, string> shown)
			{
				_shown = shown;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return _shown(value as string);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return Binding.DoNothing;
			}
		}
		// Focus chart
		private sealed class FocusChartPane
		{
			public string InstanceId;
			public Grid Root;
			public FocusCandleChart Chart;
			public TextBlock Caption;
			public Border ZoomOverlay;
			public Button ZoomIn;
			public Button ZoomOut;
			public Button Now;
			/// <summary>
			/// CandleSize holds a minute count as text, or "D" for daily. Minutes uses int.Parse,
			/// so any other non-numeric text throws a FormatException.
			/// </summary>
			public string CandleSize = "15";
			public int ZoomIndex = 4;
			public bool Pinned;
			public bool FollowLinkedSymbols;
			public bool ShowPremarket = true;
			public bool ShowPostmarket = true;
			public bool ShowValueArea;
			public bool ValueAreaByTime;
			public bool ValueAreaSession;
			public bool ShowRegression;
			public bool ShowVwap;
			public string Symbol;
			public Account Account;
			public int Request;
			public readonly Dictionary<string, Button> CandleButtons = new Dictionary<string, Button>();
			public readonly Dictionary<string, Button> OverlayButtons = new Dictionary<string, Button>();
			public List<FocusCandle> Candles = new List<FocusCandle>();
			/// <summary>
			/// Both fetch times start at DateTime.MinValue, earlier than any real fetch.
			/// </summary>
			public DateTime FetchedAt = DateTime.MinValue;
			public List<FocusCandle> ProfileCandles = new List<FocusCandle>();
			public DateTime ProfileFetchedAt = DateTime.MinValue;
			public string ProfileSymbol;
			public int ProfileRequest;
			public TradeOrder PendingStopOrder;
			public decimal PendingStopPrice;
			public DateTime PendingStopSince;

			public bool Daily { get { return CandleSize == "D"; } }
			/// <summary>
			/// Daily candles report 0 minutes.
			/// </summary>
			public int Minutes { get { return Daily ? 0 : int.Parse(CandleSize); } }
			/// <summary>
			/// True only for intraday sizes of 15 minutes or less: "5" gives true, "30" gives false
			/// and "D" gives false.
			/// </summary>
			public bool ExtendedHours { get { return !Daily && Minutes <= 15; } }
			/// <summary>
			/// Clamps ZoomIndex into FocusZoomSteps. An index of -1 reads the first step, and any
			/// index past the end reads the last.
			/// </summary>
			public int Zoom { get { return FocusZoomSteps[Math.Max(0, Math.Min(FocusZoomSteps.Length - 1, ZoomIndex))]; } }
		}
		/// <summary>
		/// Adapts the view to IMoneyMachineHost. The host counts as alive only while the view and
		/// its _refreshTimer are non-null. While it is not alive, Invoke and BeginInvoke silently
		/// drop their actions.
		/// </summary>
		private sealed class Ver2MoneyMachineHost : IMoneyMachineHost
		{
			private readonly BrokeragePlusV2View _view;

			public Ver2MoneyMachineHost(BrokeragePlusV2View view) { _view = view; }

			public bool IsAlive { get { return _view != null && _view._refreshTimer != null; } }
			public void Invoke(Action action) { if (IsAlive) _view.Dispatcher.Invoke(action); }
			public void BeginInvoke(Action action) { if (IsAlive) _view.Dispatcher.BeginInvoke(action); }

			public void Activate()
			{
				// OwnerWindow is checked for disposal, and Activate is marshalled to the window's
				// own thread when the caller is on another.
				var window = _view?.OwnerWindow;
				if (window == null || window.IsDisposed) return;
				if (window.InvokeRequired) window.BeginInvoke((Action)(() => window.Activate()));
				else window.Activate();
			}

			/// <summary>
			/// These four status callbacks all just queue a full RefreshMoneyMachine on the
			/// dispatcher.
			/// </summary>
			public void SessionStarted() { BeginInvoke(() => _view.RefreshMoneyMachine()); }
			public void SetRunning(bool running) { BeginInvoke(() => _view.RefreshMoneyMachine()); }
			public void PendingStatusChanged() { BeginInvoke(() => _view.RefreshMoneyMachine()); }
			public void StartCountdown() { BeginInvoke(() => _view.RefreshMoneyMachine()); }

			/// <summary>
			/// RaceLoadAborted always reports false, and CloseExitPrompts does nothing.
			/// </summary>
			public bool RaceLoadAborted { get { return false; } }
			public void CloseExitPrompts(string symbol) { }

			public void ShowLossCheckPrompt(LossCheckRequest request)
			{
				if (request == null) return;
				// With no live view, the request is answered at once through StopNewTrades rather
				// than being left without an answer.
				if (!IsAlive) { request.StopNewTrades?.Invoke(); return; }
				// Both the dialog and the refresh after it run on the view's dispatcher.
				BeginInvoke(() =>
				{
					MmLossCheckDialog.Show(_view?.OwnerWindow, request);
					_view.RefreshMoneyMachine();
				});
			}

			public void ShowExitPrompt(ExitPromptRequest request)
			{
				// No exit prompt here yet: note it in the journal and stay in the position.
				if (request == null) return;
				MoneyMachineJournalLog.Add(null, request.Symbol + " has run out of time, but ver2 cannot ask yet - staying in the position. Exit it by hand if you meant to.");
				// StayInPosition runs synchronously on the caller's thread, without going through
				// the dispatcher.
				request.StayInPosition?.Invoke();
			}
		}
/// <summary>
/// UI parts of one collapsible settings group: the head row widgets, the Fields panel and an open
/// flag. Summary produces the group's text from a MoneyMachineSettingsClass.
/// </summary>
private sealed class MmGroup
{
  public Border Shell;
  public Border HeadRow;
  public Border Chip;
  public TextBlock Chevron;
  public TextBlock Title;
  public TextBlock Value;
  public TextBlock Arrow;
  public System.Windows.Shapes.Rectangle Leader;
  public StackPanel Fields;
  public Func<MoneyMachineSettingsClass, string> Summary;
  public bool IsOpen;
  public string Header;
  public int Seq;
  public FrameworkElement Wrapper;
}
private class MmStrategyItem
{
  public string Title;
  public string RuleName;
  public Action Run;
  /// <summary>
  /// Returning Title lets lists that show items without a template display the title.
  /// </summary>
  public override string ToString()
  {
    return Title;
  }
}
/// <summary>
/// Holds the row definitions, labels and borders of one bullish/bearish bar, with no behaviour of
/// its own.
/// </summary>
private sealed class MomentumBar
{
  public RowDefinition Bullish;
  public RowDefinition Bearish;
  public TextBlock Top;
  public TextBlock Bottom;
  public Border Winning;
  public Border Losing;
}
/// <summary>
/// Writes only the alert body to the robot's note, and nothing if _robot is null. The heading and
/// the good flag are ignored.
/// </summary>
private sealed class JournalNotifier : IEquityAlertNotifier
{
  private readonly BrokeragePlusV2View _view;
  public JournalNotifier(BrokeragePlusV2View view)
  {
    _view = view;
  }
  public void Notify(string heading, string body, bool good)
  {
    _view._robot?.Note(body);
  }
}
private sealed class TickerNotifier : IEquityAlertNotifier
{
  private readonly BrokeragePlusV2View _view;
  public TickerNotifier(BrokeragePlusV2View view)
  {
    _view = view;
  }
  public void Notify(string heading, string body, bool good)
  {
    // Every extra positions pane that has a ticker gets the alert, tagged "P&L"; panes without a
    // ticker are skipped.
    foreach (ExtraPositionsPane value in _view._extraPositionsPanes.Values)
    {
      value.Ticker?.AddAlert("P&L", body, good);
    }
  }
}
private sealed class SoundNotifier : IEquityAlertNotifier
{
  public void Notify(string heading, string body, bool good)
  {
    // Plays the system exclamation sound and ignores every argument.
    System.Media.SystemSounds.Exclamation.Play();
  }
}
private sealed class ToastNotifier : IEquityAlertNotifier
{
  private readonly BrokeragePlusV2View _view;
  public ToastNotifier(BrokeragePlusV2View view)
  {
    _view = view;
  }
  public void Notify(string heading, string body, bool good)
  {
    // Passes the view's Resources along with the owner window to the toast.
    EquityAlertToast.Show(heading, body, good, _view.OwnerWindow, _view.Resources);
  }
}
/// <summary>
/// Grid-fit state. Level runs from 0 to MaxLevel 2, and FailedWidth has one slot per level. Money
/// is compact from level 1 up, or at any level when MoneyConverter.ShowCents is off.
/// </summary>
private sealed class GridFit
{
  public int Level;
  public const int MaxLevel = 2;
  public bool CompactMoney => Level >= 1 || !MoneyConverter.ShowCents;
  public readonly double[] FailedWidth = new double[3];
  /// <summary>
  /// Starts at -1.0, which no actual width can be.
  /// </summary>
  public double IconsUselessAt = -1.0;
  public string VisibleSignature;
  public readonly Dictionary<DataGridColumn, DateTime> ShrinkSince = new Dictionary<DataGridColumn, DateTime>();
  public DispatcherTimer Debounce;
  public bool RefitNow = true;
  public bool Rechecking;
  public readonly Dictionary<DataGridColumn, double> OriginalMinWidth = new Dictionary<DataGridColumn, double>();
}
/// <summary>
/// Holds a popped-out pane's window and content hosts, along with its index, split orientation and
/// side, split ratio (an even 0.5 by default) and lists of neighbour and sibling ids.
/// </summary>
private sealed class PoppedPane
{
  public PaneInstance Instance;
  public int Index;
  public Orientation SplitOrientation;
  public bool SplitFirst;
  public double SplitRatio = 0.5;
  public BrokeragePlusV2PanelWindow Window;
  public Grid Chrome;
  public Grid ContentHost;
  public TextBlock Title;
  public List<string> Neighbors = new List<string>();
  public List<string> SplitSiblings = new List<string>();
}
private class TickerStrategyInfo
{
  public string BullishCode;
  public string BearishCode;
  public string ExtraParams;
  public string BullishLabel;
  public string BearishLabel;
  public string AlertCodes;
}
private sealed class ColumnChoice
{
  public string Label;
  public DataGridColumn Column;
}
/// <summary>
/// Pane identity rests on InstanceId alone; Kind and the persisted strings play no part in equality
/// or hashing. ForKind uses the kind's name as the id, so default instances of the same kind
/// compare equal. The other factories take ids from the caller, which allows several instances per
/// kind.
/// </summary>
private sealed class PaneInstance : IEquatable<PaneInstance>
{
  public PaneKind Kind;
  public string InstanceId;
  public string PersistedAccounts;
  public string PersistedType;
  public string PersistedChart;
  public string PersistedCurve;
  public static PaneInstance ForKind(PaneKind kind)
  {
    return new PaneInstance
    {
      Kind = kind,
      InstanceId = kind.ToString()
    };
  }
  public static PaneInstance ForNewPositionsTab(string instanceId)
  {
    return new PaneInstance
    {
      Kind = PaneKind.Positions,
      InstanceId = instanceId
    };
  }
  public static PaneInstance ForNewChart(string instanceId)
  {
    return new PaneInstance
    {
      Kind = PaneKind.FocusChart,
      InstanceId = instanceId
    };
  }
  public static PaneInstance ForNewCurve(string instanceId)
  {
    return new PaneInstance
    {
      Kind = PaneKind.EquityCurve,
      InstanceId = instanceId
    };
  }
  public bool Equals(PaneInstance other)
  {
    return other != null && InstanceId == other.InstanceId;
  }
  public override bool Equals(object obj)
  {
    return Equals(obj as PaneInstance);
  }
  public override int GetHashCode()
  {
    // A null id hashes to 0, which matches Equals, where two null ids compare equal.
    return InstanceId?.GetHashCode() ?? 0;
  }
  public static bool operator ==(PaneInstance a, PaneInstance b)
  {
    // Reference equality first covers the case where both are null. After that, a null left side
    // gives false, and so does a null right side through Equals.
    if ((object)a == (object)b)
      return true;
    return a?.Equals(b) ?? false;
  }
  public static bool operator !=(PaneInstance a, PaneInstance b)
  {
    return !(a == b);
  }
}
private class PaneGroup
{
  public PaneInstance Active;
  public readonly List<PaneInstance> Tabs = new List<PaneInstance>();
}
private class PaneDragPayload
{
  public PaneInstance Instance;
  public PaneGroup Source;
}
private class GroupDragState
{
  public PaneGroup Group;
  public StackPanel Strip;
  public Grid ContentHost;
  public Border Overlay;
  public Border StripIndicator;
}
/// <summary>
/// Binary dock tree. A node with a Leaf group is a leaf; otherwise First and Second split the space
/// along Orientation at SplitRatio, which is 0.5 by default. IsLeaf checks only Leaf, so a node
/// holding both a Leaf and children counts as a leaf.
/// </summary>
private class DockNode
{
  public PaneGroup Leaf;
  public DockNode First;
  public DockNode Second;
  public Orientation Orientation;
  public double SplitRatio = 0.5;
  public bool IsLeaf => Leaf != null;
  public static DockNode ForGroup(PaneGroup group)
  {
    return new DockNode
    {
      Leaf = group
    };
  }
}
/// <summary>
/// All state for one positions pane. Filters start at all accounts, long and short, and all
/// strategies, with SelectedAccounts null. The open and closed grids each keep their own toggleable
/// columns, base headers and sort column and direction.
/// </summary>
private class ExtraPositionsPane
{
  public string AccountLabel = "All accounts";
  public HashSet<string> SelectedAccounts;
  public bool TypeShowLong = true;
  public bool TypeShowShort = true;
  public string TypeLabel = "All";
  public readonly HashSet<string> SelectedStrategies = new HashSet<string>();
  public readonly List<string> StrategyNames = new List<string>();
  public string StrategyLabel = "All";
  public Border MmChip;
  public TextBlock MmChipText;
  public TextBlock MmChipAccount;
  public System.Windows.Controls.Primitives.ToggleButton StrategyToggle;
  public StackPanel StrategyBlock;
  public StackPanel FilterRow;
  public Grid FilterGrid;
  public DataGrid Grid;
  public FrameworkElement Cards;
  public TileRows CardRows;
  public TileRows TileRows;
  public FrameworkElement Tiles;
  public Grid BarsHost;
  public PositionBarsChart Bars;
  public TextBlock BarsTitle;
  public TextBlock BarsTotal;
  public TextBlock BarsCaption;
  public TextBlock BarsGains;
  public TextBlock BarsLosses;
  public Button BarsOverallButton;
  public Button BarsTodayButton;
  public bool BarsShowToday;
  public PositionsView View;
  public FrameworkElement EmptyState;
  public readonly ObservableCollection<PositionRowViewModel> Positions = new ObservableCollection<PositionRowViewModel>();
  public readonly ObservableCollection<PositionRowViewModel> ViewRows = new ObservableCollection<PositionRowViewModel>();
  public bool AutoStatusPending = true;
  public System.Windows.Controls.Primitives.ToggleButton AccountToggle;
  public StackPanel AccountGroup;
  public System.Windows.Controls.Primitives.ToggleButton FilterToggle;
  public FrameworkElement FilterDot;
  public StackPanel FilterRowRight;
  public System.Windows.Controls.Primitives.ToggleButton TypeToggle;
  public PositionsStatusMode StatusMode;
  public StackPanel StatusPills;
  public bool AppliedDefaultSort;
  public System.Windows.Controls.Primitives.ToggleButton ClosedColumnsToggle;
  public System.Windows.Controls.Primitives.ToggleButton ColumnsToggle;
  public readonly ObservableCollection<PositionRowViewModel> ClosedPositions = new ObservableCollection<PositionRowViewModel>();
  /// <summary>
  /// The mouse Y and both section heights are captured when a drag on the closed-section splitter
  /// starts.
  /// </summary>
  public bool IsDraggingClosedSplit;
  public double ClosedSplitStartMouseY;
  public double ClosedSplitStartOpenHeight;
  public double ClosedSplitStartClosedHeight;
  public readonly List<(DataGridColumn Column, int SettingIndex, string Label)> ClosedToggleableColumns = new List<(DataGridColumn, int, string)>();
  public readonly Dictionary<DataGridColumn, string> ClosedBaseHeaderByColumn = new Dictionary<DataGridColumn, string>();
  public Grid Stack;
  public Border OpenHeader;
  public TextBlock OpenHeaderText;
  public Grid ClosedSection;
  public TextBlock ClosedHeaderText;
  public DataGrid ClosedGrid;
  public TextBlock ClosedEmptyState;
  public DataGridColumn ClosedSortColumn;
  public ListSortDirection ClosedSortDirection;
  public Grid Body;
  public readonly List<(DataGridColumn Column, int SettingIndex, string Header)> ToggleableColumns = new List<(DataGridColumn, int, string)>();
  public Border RapidBar;
  public StackPanel RapidStack;
  public DockZone RapidZone = DockZone.Bottom;
  public bool RapidVisible = true;
  public RapidOutcomeBand OutcomeBand;
  public bool RapidIconMode;
  public double RapidFullWidth;
  public Grid RapidHandle;
  public FrameworkElement RapidLabel;
  public Border DropOverlay;
  public readonly List<(Button Button, object Panel, object Content)> RapidContents = new List<(Button, object, object)>();
  /// <summary>
  /// Same shapes as the sizing, right-aligned and toggle entries that AddTextColumn records; here
  /// the double is the column's sizing weight.
  /// </summary>
  public readonly List<(DataGridColumn Column, double ColumnsForSizing)> ColumnsForSizing = new List<(DataGridColumn, double)>();
  public readonly List<DataGridColumn> RightAlignedColumns = new List<DataGridColumn>();
  public AlertTickerBar Ticker;
  public string TickerScopeKey;
  public readonly Dictionary<string, StreamingAlerts> TickerFeeds = new Dictionary<string, StreamingAlerts>();
  public DataGridColumn SortColumn;
  public ListSortDirection SortDirection;
  public readonly Dictionary<DataGridColumn, string> SortPropertyByColumn = new Dictionary<DataGridColumn, string>();
  public readonly Dictionary<DataGridColumn, string> BaseHeaderByColumn = new Dictionary<DataGridColumn, string>();
}
/// <summary>
/// Per-instance settings for one equity curve pane: an optional account override and flags for the
/// total and premarket display.
/// </summary>
private sealed class EquityCurvePane
{
  public PnlCurveChart Chart;
  public string InstanceId;
  public string AccountOverride;
  public bool ShowTotal;
  public bool ShowPremarket;
}
private class BulkStopEntry
{
  public PositionRowViewModel Row;
  public List<TradeOrder> Stops;
  public decimal Last;
  public decimal? NewStop;
  public string WhyDetail;
  /// <summary>
  /// Gives the first stop order, or null when Stops is empty; a null Stops list throws in
  /// FirstOrDefault.
  /// </summary>
  public TradeOrder Stop => Stops.FirstOrDefault();
}
	}
}
