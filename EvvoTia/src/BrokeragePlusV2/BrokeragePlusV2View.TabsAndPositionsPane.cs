using System;
using System.Linq;
using System.Windows;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// docking layout: a tree of split-able panel groups. Each group holds tabs (one per docked
  /// panel) and at most one is shown at a time; panels dragged together share a group, panels
  /// dragged to a side become a new group. Rebuilt by RebuildDockLayout().
  /// </summary>
  public partial class BrokeragePlusV2View
    : System.Windows.Controls.UserControl,
      System.ComponentModel.INotifyPropertyChanged
  {
    System.Windows.Controls.Border BuildTabHeader(
      PaneInstance instance,
      PaneGroup group
    )
    {
      // Only the active tab shows its close glyph, a bold title, and the accent top border.
      // Inactive tabs keep a transparent brush so the layout does not shift when tabs switch.
      bool active = group.Active == instance;
      var titleText = new System.Windows.Controls.TextBlock
      {
        FontSize = TightTitleRow,
        FontWeight = active ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal,
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
      };
      titleText.SetResourceReference(
        System.Windows.Controls.TextBlock.ForegroundProperty,
        active ? "TextBrush" : "TextMutedBrush"
      );
      SetPaneTitle(titleText, instance);

      var close = new System.Windows.Controls.TextBlock
      {
        Text = "×",
        FontSize = CaptionRow,
        FontWeight = System.Windows.FontWeights.Bold,
        Margin = new System.Windows.Thickness(8, 0, 0, 0),
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
        Cursor = System.Windows.Input.Cursors.Hand,
        ToolTip = "Close " + PaneInstanceTitle(instance),
        Visibility = active ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
      };
      close.SetResourceReference(
        System.Windows.Controls.TextBlock.ForegroundProperty,
        "TextDimBrush"
      );

      var body = new System.Windows.Controls.StackPanel
      {
        Orientation = System.Windows.Controls.Orientation.Horizontal,
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
      };
      body.Children.Add(titleText);
      body.Children.Add(close);

      // Active tab carries the accent top-border indicator like VS Code; inactive is flat.
      var header = new System.Windows.Controls.Border
      {
        Height = 28,
        Padding = new System.Windows.Thickness(10, 0, 10, 0),
        BorderThickness = new System.Windows.Thickness(0, active ? 2 : 0, 0, 0),
        CornerRadius = new System.Windows.CornerRadius(4, 4, 0, 0),
        Background = System.Windows.Media.Brushes.Transparent,
        Cursor = System.Windows.Input.Cursors.Hand,
        Child = body,
        Tag = new PaneDragPayload { Instance = instance, Source = group },
      };
      if (active)
      {
        header.SetResourceReference(
          System.Windows.Controls.Border.BackgroundProperty,
          "TabActiveBrush"
        );
        header.SetResourceReference(
          System.Windows.Controls.Border.BorderBrushProperty,
          "AccentBrush"
        );
      }
      else
      {
        // A brush is still set even though the thickness is 0, so inactive tabs render flat and
        // nothing is inherited from a style.
        header.BorderBrush = System.Windows.Media.Brushes.Transparent;
      }

      header.MouseLeftButtonDown += TabHeader_MouseLeftButtonDown;
      header.MouseMove += TabHeader_MouseMove;
      header.MouseLeftButtonUp += TabHeader_MouseLeftButtonUp;
      return header;
    }

    System.Windows.Controls.Button BuildAddPaneButton(PaneGroup group)
    {
      // Opens the "add a panel" menu for this tab strip — a borderless, theme-colored "+".
      var add = new System.Windows.Controls.Button
      {
        Content = "+",
        FontSize = 14,
        FontWeight = System.Windows.FontWeights.Bold,
        Style = (System.Windows.Style)FindResource("HeaderGlyphButton"),
        Height = 28,
        Padding = new System.Windows.Thickness(10, 0, 10, 0),
        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
        ToolTip = "Add a panel",
      };
      add.Click += (s, e) =>
      {
        ShowAddPaneMenu(add, group);
      };
      return add;
    }

    /// <summary>The "add a panel" menu: open a new Positions, Chart or Equity Curve tab in
    /// this group, or one of the single-instance panel types that isn't open yet.</summary>
    void ShowAddPaneMenu(System.Windows.FrameworkElement anchor, PaneGroup group)
    {
      // Drops down below the anchor; StaysOpen=false closes it on any click outside.
      var popup = new System.Windows.Controls.Primitives.Popup
      {
        PlacementTarget = anchor,
        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
        StaysOpen = false,
        AllowsTransparency = true,
      };

      var content = new System.Windows.Controls.StackPanel();
      content.Children.Add(
        BuildAddPaneMenuItem(
          "Positions",
          () =>
          {
            AddNewPositionsTab(group);
            // The popup is closed after the action runs, so the new tab is already in the layout
            // when focus comes back.
            popup.IsOpen = false;
          }
        )
      );
      content.Children.Add(
        BuildAddPaneMenuItem(
          "Chart",
          () =>
          {
            AddNewChartTab(group);
            popup.IsOpen = false;
          }
        )
      );
      content.Children.Add(
        BuildAddPaneMenuItem(
          "Equity Curve",
          () =>
          {
            AddNewEquityCurveTab(group);
            popup.IsOpen = false;
          }
        )
      );
      foreach (var kind in AvailableSingletonKinds())
      {
        // Copies the loop variable for the lambda. C# 5 and later already give foreach a fresh
        // variable on each pass, so this copy only makes the capture explicit.
        var capturedKind = kind;
        content.Children.Add(
          BuildAddPaneMenuItem(
            PaneTitle(capturedKind),
            () =>
            {
              var instance = AllOpenInstances().FirstOrDefault(t => t.Kind == capturedKind);
              if (instance != null)
              {
                // A singleton that is already open is raised rather than duplicated. A popped-out
                // one is brought back; a docked one is made active in whichever group owns it,
                // which need not be the group whose "+" was clicked.
                if (_popped.ContainsKey(instance.InstanceId))
                {
                  BringBack(instance.InstanceId, false);
                }
                else
                {
                  var owner = AllGroups().FirstOrDefault(g => g.Tabs.Contains(instance));
                  if (owner != null)
                  {
                    owner.Active = instance;
                    RebuildDockLayout();
                  }
                }
              }
              else
              {
                AddPaneToGroup(PaneInstance.ForKind(capturedKind), group);
              }
              popup.IsOpen = false;
            }
          )
        );
      }

      var menu = new System.Windows.Controls.Border
      {
        BorderThickness = new System.Windows.Thickness(1),
        CornerRadius = new System.Windows.CornerRadius(6),
        Padding = new System.Windows.Thickness(4),
        MinWidth = 150,
        Child = content,
      };
      menu.SetResourceReference(
        System.Windows.Controls.Border.BackgroundProperty,
        "ChromeBrush"
      );
      menu.SetResourceReference(
        System.Windows.Controls.Border.BorderBrushProperty,
        "LineBrush"
      );
      popup.Child = menu;
      popup.IsOpen = true;
    }

    /// <summary>Every group still in the dock tree. Used by the "open/raise/reveal" helpers
    /// below so they can find a panel instance wherever it lives — possibly in a different
    /// group than the one the caller is in.</summary>
    System.Collections.Generic.IEnumerable<PaneGroup> AllGroups()
    {
      return AllGroups(_root);
    }

    static System.Collections.Generic.IEnumerable<PaneGroup> AllGroups(DockNode node)
    {
      if (node == null)
        yield break;
      if (node.IsLeaf)
      {
        yield return node.Leaf;
        yield break;
      }
      foreach (var g in AllGroups(node.First))
        yield return g;
      foreach (var g in AllGroups(node.Second))
        yield return g;
    }

    /// <summary>Every panel instance currently open anywhere — placed in a dock group, or
    /// popped out into its own window.</summary>
    System.Collections.Generic.IEnumerable<PaneInstance> AllOpenInstances()
    {
      // Popped-out instances are no longer in any group's Tabs, so they are concatenated here.
      // Without that, kinds that are already open would wrongly show up as available, and they
      // could be opened twice.
      return AllGroups().SelectMany(g => g.Tabs).Concat(_popped.Values.Select(p => p.Instance));
    }

    /// <summary>The panel kinds that can currently be opened as a new tab — anything except
    /// Positions, Focus Chart and Equity Curve, and excluding kinds that are already open
    /// somewhere, so two tabs never end up on the same panel type at once.</summary>
    System.Collections.Generic.IEnumerable<PaneKind> AvailableSingletonKinds()
    {
      var open = new System.Collections.Generic.HashSet<PaneKind>(
        AllOpenInstances().Select(t => t.Kind)
      );
      // Positions, FocusChart and EquityCurve are multi-instance and always have their own menu
      // entries. Every other kind is listed only while no instance of it is open.
      return AllPaneKinds.Where(k => k != PaneKind.Positions && k != PaneKind.FocusChart && k != PaneKind.EquityCurve && !open.Contains(k));
    }

    /// <summary>Brings the MoneyMachine tab to the front — bringing it back first if it was
    /// popped out, or adding it to the first group if none is open — and opens its
    /// sections.</summary>
    public void ShowMoneyMachineSettings()
    {
      var popped = _popped.Values.FirstOrDefault(p => p.Instance.Kind == PaneKind.MoneyMachine);
      if (popped != null)
      {
        // After BringBack the instance sits in some group again, so the lookup below finds it and
        // makes it active; it is not added a second time.
        BringBack(popped.Instance.InstanceId, true);
      }
      var existingGroup = AllGroups()
        .FirstOrDefault(g => g.Tabs.Any(t => t.Kind == PaneKind.MoneyMachine));
      if (existingGroup != null)
      {
        existingGroup.Active = existingGroup.Tabs.First(t => t.Kind == PaneKind.MoneyMachine);
        RebuildDockLayout();
      }
      else
      {
        // With an empty dock tree there is no first group, and nothing is opened. The settings
        // flag below is still set and saved.
        var firstGroup = AllGroups().FirstOrDefault();
        if (firstGroup != null)
        {
          AddPaneToGroup(PaneInstance.ForKind(PaneKind.MoneyMachine), firstGroup);
        }
      }
      BrokeragePlusV2Settings.Instance.MmSectionsOpen = true;
      BrokeragePlusV2Settings.Instance.Save();
      ApplySectionsOpen();
    }

    public void ShowStrategies() {
      var existingGroup = AllGroups().FirstOrDefault(g => g.Tabs.Any(t => t.Kind == PaneKind.Strategies));
      if (existingGroup != null)
      {
        existingGroup.Active = existingGroup.Tabs.First(t => t.Kind == PaneKind.Strategies);
        RebuildDockLayout();
      }
      else
      {
        var firstGroup = AllGroups().FirstOrDefault();
        if (firstGroup != null)
        {
          AddPaneToGroup(PaneInstance.ForKind(PaneKind.Strategies), firstGroup);
        }
      }
    }

    void AddPaneToGroup(PaneInstance instance, PaneGroup group)
    {
      // Guards against re-adding an instance already in this group; it does not check other
      // groups.
      if (group.Tabs.Contains(instance))
        return;
      // Content is built, or fetched from the cache, before the tab is added, so RebuildDockLayout
      // can always find content by InstanceId.
      EnsurePaneContent(instance);
      group.Tabs.Add(instance);
      group.Active = instance;
      // MoneyMachine brings a Journal tab into the same group, unless a Journal is
      // already open elsewhere in the tree.
      if (instance.Kind == PaneKind.MoneyMachine && !AllOpenInstances().Any(t => t.Kind == PaneKind.Journal))
      {
        var journal = PaneInstance.ForKind(PaneKind.Journal);
        EnsurePaneContent(journal);
        group.Tabs.Add(journal);
      }
      RebuildDockLayout();
    }

    /// <summary>Adds another Positions tab (its own account filter, chip, grid — not a linked
    /// view of an existing one) into the given group, stamped with a unique instance id so it
    /// can coexist with other Positions tabs and work through the dock's drag/remap machinery
    /// like any other pane instance.</summary>
    void AddNewPositionsTab(PaneGroup group)
    {
      // The post-increment gives each new tab the next sequence number, for example "Positions:3"
      // followed by "Positions:4". Ids are never reused within a session, even after tabs are
      // closed.
      AddPaneToGroup(PaneInstance.ForNewPositionsTab("Positions:" + (_nextPositionsSeq++)), group);
    }

    /// <summary>Adds another Focus Chart tab. If none is open yet this is the first one and
    /// keeps the bare "FocusChart" instance id; each further addition becomes
    /// "FocusChart:N".</summary>
    void AddNewChartTab(PaneGroup group)
    {
      bool anyExisting = AllOpenInstances().Any(i => i.Kind == PaneKind.FocusChart);
      // The bare id is used only when no chart is open anywhere, including popped-out ones. So
      // after closing the bare chart while "FocusChart:1" stays open, a new tab gets
      // "FocusChart:2" rather than the bare id.
      string id = anyExisting ? "FocusChart:" + (_nextChartSeq++) : "FocusChart";
      AddPaneToGroup(PaneInstance.ForNewChart(id), group);
    }

    /// <summary>Adds another Equity Curve tab. Same first-gets-bare-id rule as the chart
    /// above — the first keeps "EquityCurve"; every further one becomes
    /// "EquityCurve:N".</summary>
    void AddNewEquityCurveTab(PaneGroup group)
    {
      bool anyExisting = AllOpenInstances().Any(i => i.Kind == PaneKind.EquityCurve);
      string id = anyExisting ? "EquityCurve:" + (_nextCurveSeq++) : "EquityCurve";
      AddPaneToGroup(PaneInstance.ForNewCurve(id), group);
    }

    void ClosePane(PaneInstance instance, PaneGroup group)
    {
      group.Tabs.Remove(instance);
      // A closed active tab falls back to the first remaining tab, or to null when the group is
      // now empty. NormalizeGroups then runs on the tree.
      if (group.Active == instance)
        group.Active = group.Tabs.FirstOrDefault();
      NormalizeGroups();
      RebuildDockLayout();
    }

    FrameworkElement EnsurePaneContent(PaneInstance instance)
    {
      FrameworkElement existing;
      // Content is cached by InstanceId, so rebuilding the layout reuses the same element and its
      // state instead of building it again.
      if (_paneContent.TryGetValue(instance.InstanceId, out existing))
        return existing;
      // Any kind other than FocusChart or EquityCurve goes through the Positions builder.
      var built =
        instance.Kind == PaneKind.FocusChart
          ? BuildFocusChartPane(instance)
          : instance.Kind == PaneKind.EquityCurve
            ? BuildEquityCurvePane(instance)
            : BuildAccountPositionsPane(instance);
      _paneContent[instance.InstanceId] = built;
      return built;
    }

    FrameworkElement BuildAccountPositionsPane(PaneInstance instance)
    {
      // Per-instance state, decoded from the pane's persisted selections.
      var runtime = new ExtraPositionsPane
      {
        SelectedAccounts = DecodeAccounts(instance.PersistedAccounts),
        RapidZone = LoadedRapidZone(),
      };
      DecodeType(instance.PersistedType, runtime);
      // Registered under the InstanceId before the filter bar is built, so helpers that look the
      // pane up by id during construction can find it.
      _extraPositionsPanes[instance.InstanceId] = runtime;
      RecomputeExtraAccountLabel(runtime);
      RecomputeExtraTypeLabel(runtime);

      var content = new System.Windows.Controls.Grid
      {
        RowDefinitions =
        {
          new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto }, // filter bar
          new System.Windows.Controls.RowDefinition
          {
            Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star),
          }, // open/closed stack
          new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto }, // alert ticker
        }, // content rows
      };

      var filterBar = new System.Windows.Controls.Border
      {
        MinHeight = 36, // positions bar minimum height
        Padding = new System.Windows.Thickness(10, 6, 10, 6), // positions bar padding
        BorderThickness = new System.Windows.Thickness(0, 0, 0, 1), // divider under bar
      };
      filterBar.SetResourceReference(
        System.Windows.Controls.Border.BackgroundProperty,
        "TabActiveBrush"
      );
      filterBar.SetResourceReference(
        System.Windows.Controls.Border.BorderBrushProperty,
        "LineBrush"
      );
      System.Windows.Controls.Grid.SetRow(filterBar, 0);

      // Filter bar as two grid columns: account filter and switches on the left, the
      // Money Machine chip on the right.
      var leftRow = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
      var barContent = new System.Windows.Controls.Grid();
      barContent.ColumnDefinitions.Add(
        new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) }
      );
      barContent.ColumnDefinitions.Add(
        new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto }
      );
      System.Windows.Controls.Grid.SetColumn(leftRow, 0);
      barContent.Children.Add(leftRow);

      AppendExtraAccountFilter(leftRow, instance.InstanceId, runtime);
      AppendPositionsSwitches(leftRow, instance.InstanceId, runtime);
      filterBar.Child = barContent;
      runtime.FilterRow = leftRow;
      runtime.FilterGrid = barContent;
      barContent.SizeChanged += (s, e) =>
      {
        // Deferred to Background priority so the strategy visibility is decided after layout has
        // settled at the new width.
        Dispatcher.BeginInvoke(
          new Action(() => UpdateExtraStrategyVisibility(runtime)),
          System.Windows.Threading.DispatcherPriority.Background
        );
      };
      content.Children.Add(filterBar);

      var rightRow = new System.Windows.Controls.StackPanel
      {
        Orientation = System.Windows.Controls.Orientation.Horizontal,
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
      };
      System.Windows.Controls.Grid.SetColumn(rightRow, 1);
      barContent.Children.Add(rightRow);
      runtime.FilterRowRight = rightRow;
      AppendExtraMoneyMachineChip(rightRow, runtime);
      // Added to barContent after both columns exist; it is attached to the grid rather than to
      // either row.
      AppendPositionsFilterToggle(barContent, instance.InstanceId, runtime);

      // Split between the open-trades body (top) and the closed-trades section (bottom).
      var stack = new System.Windows.Controls.Grid();
      System.Windows.Controls.Grid.SetRow(stack, 1);
      // The open header row and the closed row start at height 0. BuildExtraClosedSection and the
      // status mode later give them space.
      stack.RowDefinitions.Add(
        new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(0) }
      ); // OPEN header
      stack.RowDefinitions.Add(
        new System.Windows.Controls.RowDefinition
        {
          Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star),
        }
      ); // Open body
      stack.RowDefinitions.Add(
        new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(0) }
      ); // Closed section
      content.Children.Add(stack);
      runtime.Stack = stack;

      // Open section header, collapsed initially.
      var openHeader = new System.Windows.Controls.Border
      {
        Padding = new System.Windows.Thickness(10, 5, 10, 5), // positions tab padding
        BorderThickness = new System.Windows.Thickness(0, 0, 0, 1), // divider under bar
        Visibility = System.Windows.Visibility.Collapsed,
      };
      openHeader.SetResourceReference(
        System.Windows.Controls.Border.BackgroundProperty,
        "TabActiveBrush"
      );
      openHeader.SetResourceReference(
        System.Windows.Controls.Border.BorderBrushProperty,
        "LineBrush"
      );
      System.Windows.Controls.Grid.SetRow(openHeader, 0);
      var openHeaderText = new System.Windows.Controls.TextBlock
      {
        Text = "OPEN",
        FontSize = 9, // small label text
        FontWeight = System.Windows.FontWeights.Bold,
      };
      openHeaderText.SetResourceReference(
        System.Windows.Controls.TextBlock.ForegroundProperty,
        "TextMutedBrush"
      );
      openHeader.Child = openHeaderText;
      stack.Children.Add(openHeader);
      runtime.OpenHeader = openHeader;
      runtime.OpenHeaderText = openHeaderText;

      // Open section body — placeholder band + grid + empty state.
      var body = new System.Windows.Controls.Grid();
      System.Windows.Controls.Grid.SetRow(body, 1);
      stack.Children.Add(body);
      runtime.Body = body;
      BuildRapidOutcomeBand(runtime);

      // DataGrid — same template styles as the other panels.
      var grid = new System.Windows.Controls.DataGrid
      {
        ItemsSource = runtime.Positions, // this pane's positions
        AutoGenerateColumns = false, // columns defined in code
        IsReadOnly = true,
        CanUserAddRows = false,
        CanUserDeleteRows = false,
        CanUserReorderColumns = true,
        CanUserResizeRows = false,
        CanUserSortColumns = false,
        HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column,
        MinColumnWidth = 24, // smallest allowed column width when dragging
        GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.Horizontal,
        RowHeight = PositionsRowHeight(), // matching row height
        BorderThickness = new System.Windows.Thickness(0),
        Margin = new System.Windows.Thickness(0, 0, 10, 0), // right margin for padding
        HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        SelectionUnit = System.Windows.Controls.DataGridSelectionUnit.FullRow,
      };
      EnableSmoothScrolling(grid);
      grid.SetResourceReference(
        System.Windows.Controls.DataGrid.HorizontalGridLinesBrushProperty,
        "GridLineBrush"
      );
      grid.SetResourceReference(
        System.Windows.Controls.DataGrid.RowBackgroundProperty,
        "BgBrush"
      );
      grid.SetResourceReference(
        System.Windows.Controls.DataGrid.AlternatingRowBackgroundProperty,
        _rowShadingStriped ? "AltRowBrush" : "BgBrush"
      );
      grid.SetResourceReference(
        System.Windows.Controls.Control.BackgroundProperty,
        "BgBrush"
      );
      grid.SetResourceReference(
        System.Windows.Controls.DataGrid.ColumnHeaderStyleProperty,
        "ColHeader"
      );
      grid.SetResourceReference(System.Windows.Controls.DataGrid.CellStyleProperty, "Cell");
      AttachColumnFit(grid);
      AttachAssignStrategyMenu(grid, runtime);
      BuildExtraPositionsColumns(grid, runtime);
      AppendExtraColumnsToggle(barContent, runtime);
      body.Children.Add(grid);

      // Open empty-state message.
      FrameworkElement emptyState = BuildPositionsEmptyState();
      body.Children.Add(emptyState);

      // Drop overlay for rapid-zone separators
      var dropOverlay = new System.Windows.Controls.Border
      {
        IsHitTestVisible = false,
        Visibility = System.Windows.Visibility.Collapsed,
      };
      dropOverlay.SetResourceReference(
        System.Windows.Controls.Border.BackgroundProperty,
        "AccentBrushOverlay"
      );
      runtime.DropOverlay = dropOverlay;

      // Rapid-zone drop button bar.
      FrameworkElement extraRapidBar = BuildExtraRapidBar(grid, runtime);
      body.Children.Add(extraRapidBar);
      // The overlay is added last among these children, so it draws above the grid and the rapid
      // bar. IsHitTestVisible=false lets clicks pass through to them.
      body.Children.Add(dropOverlay);
      runtime.Grid = grid;

      ChooseColumnsOnHeaderRightClick(grid, runtime.ColumnsToggle);

      // Alternate Positions-pane views — Cards, Tiles, Bars.
      runtime.Cards = BuildPositionCards(runtime);
      body.Children.Add(runtime.Cards);
      runtime.Tiles = BuildPositionTiles(runtime);
      body.Children.Add(runtime.Tiles);
      runtime.BarsHost = BuildPositionBars(runtime);
      body.Children.Add(runtime.BarsHost);
      // The Cards, Tiles and Bars views all share the body with the grid. ApplyPositionsViewMode
      // decides which one is shown, so it has to run after all of them are added.
      ApplyPositionsViewMode(runtime);

      // Empty body space clears the row selection.
      AttachClickToDeselect(grid, runtime);
      runtime.EmptyState = emptyState;

      // Track whether any positions grid has a selection, and follow the selected row.
      grid.SelectionChanged += (s, e) =>
      {
        // This checks every positions grid, not just this one, so clearing the selection here does
        // not reset the flag while another pane still has rows selected.
        HasSelectedPositions = AnyPositionsGridHasSelection();
        if (grid.SelectedItem is PositionRowViewModel row)
          FollowSelection(row, runtime);
      };

      // Column resize & reorder sequences should persist.
      grid.PreviewMouseLeftButtonUp += (s, e) => SavePositionsColumnWidths(grid);
      grid.ColumnReordered += (s, e) => SavePositionsColumnOrder(grid);

      // Closed positions section (bottom) with draggable divider
      BuildExtraClosedSection(stack, barContent, runtime);

      // Alert ticker along the bottom.
      var ticker = new AlertTickerBar();
      System.Windows.Controls.Grid.SetRow(ticker, 2);
      content.Children.Add(ticker);
      runtime.Ticker = ticker;

      // The body is rebuilt before the pane itself, and the status layout is sized last, so it
      // works from the filled content.
      RebuildExtraPositionsBody(runtime);
      RebuildExtraPositionsPane(instance.InstanceId);
      // Size the status layout to the current width right away.
      UpdateExtraPositionsStatusLayout(runtime);
      return content;
    }

    /// <summary>Lets the user drag the closed-section header to resize the split between the
    /// open and closed sections.</summary>
    void AttachExtraClosedSplitDrag(
      System.Windows.Controls.Border header,
      ExtraPositionsPane runtime
    )
    {
      header.MouseLeftButtonDown += (s, e) =>
      {
        // A click on the closed columns toggle in this header must not start a divider drag.
        if (runtime.StatusMode != PositionsStatusMode.Both)
          return;
        var src = e.OriginalSource as System.Windows.DependencyObject;
        // The closed columns toggle sits inside this header, and its clicks bubble up here. If
        // this were left out, opening that menu would also capture the mouse and start a resize.
        if (src != null && runtime.ClosedColumnsToggle != null && IsDescendantOf(src, runtime.ClosedColumnsToggle))
          return;
        runtime.IsDraggingClosedSplit = true;
        runtime.ClosedSplitStartMouseY = e.GetPosition(runtime.Stack).Y;
        runtime.ClosedSplitStartOpenHeight = runtime.Body.ActualHeight;
        runtime.ClosedSplitStartClosedHeight = runtime.ClosedSection.ActualHeight;
        // Capture keeps MouseMove and MouseLeftButtonUp coming to the header even when the pointer
        // leaves it mid-drag. Without it a fast drag would stall and the drag flag could stay set.
        header.CaptureMouse();
        e.Handled = true;
      };
      header.MouseMove += (s, e) =>
      {
        if (!runtime.IsDraggingClosedSplit)
          return;
        // Delta is measured against the Stack, not the header, because the header itself moves as
        // the rows resize; a header-relative Y would feed back into the next MouseMove.
        double delta = e.GetPosition(runtime.Stack).Y - runtime.ClosedSplitStartMouseY;
        // Small minimum, not 120/140: a hard 120px floor stops a drag dead while the other
        // section still has more than 120px to give, which reads as "is not resizable" with
        // no error to explain why.
        double newOpen = Math.Max(60, runtime.ClosedSplitStartOpenHeight + delta);
        // Each side is clamped independently, so once one hits 60 the pair no longer sums to the
        // starting total. Because the rows are stars, the split still fills the stack; for
        // example, a start of 200/100 dragged by +80 gives 280/60.
        double newClosed = Math.Max(60, runtime.ClosedSplitStartClosedHeight - delta);
        // Both rows are written as star lengths rather than pixels, so the pixel values act as a
        // ratio: open 300 and closed 100 split the stack 3:1. That ratio holds when the pane is
        // later resized.
        runtime.Stack.RowDefinitions[1].Height = new System.Windows.GridLength(
          newOpen,
          System.Windows.GridUnitType.Star
        );
        runtime.Stack.RowDefinitions[2].Height = new System.Windows.GridLength(
          newClosed,
          System.Windows.GridUnitType.Star
        );
      };
      header.MouseLeftButtonUp += (s, e) =>
      {
        if (!runtime.IsDraggingClosedSplit)
          return;
        runtime.IsDraggingClosedSplit = false;
        header.ReleaseMouseCapture();
        // The ratio is saved from the rendered ActualHeights on release, not from the star values,
        // so it reflects what layout actually produced after clamping.
        RememberClosedSplitRatio(runtime.Body.ActualHeight, runtime.ClosedSection.ActualHeight);
      };
    }
  }
}
