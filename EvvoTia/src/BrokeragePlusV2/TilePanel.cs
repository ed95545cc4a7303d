using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
  /// <summary>
  /// Arranges its children in columns of equal width, as many as fit the target width,
  /// and wraps to a new row when a row is full.
  /// </summary>
  public class TilePanel : Panel
  {
    public double Target { get; set; } = 232;
    public double Minimum { get; set; } = 150;

    //The column count, from an explicit width and target.
    public static int ColumnsFor( double available, double target )
    {
      // At least one column, and a target below 1 is read as 1: 500 wide with target 232 gives 2.
      return Math.Max( 1, (int) Math.Floor( available / Math.Max( 1d, target ) ) );
    }

    private int ColumnsFor( double available )
    {
      return ColumnsFor( available, Target );
    }

    private double SlotFor( double available )
    {
      //Columns are as wide as they can be, so the tiles of a row share the width evenly.
      return Math.Max( Minimum, available / ColumnsFor( available ) );
    }

    protected override Size MeasureOverride( Size availableSize )
    {
      double available = availableSize.Width;
      //Inside a ScrollViewer the width is infinite, and reporting that back is what
      //makes the measure loop forever.
      if (double.IsInfinity( available ) || double.IsNaN( available ) || available <= 0)
        available = Target;

      int columns = ColumnsFor( available );
      double slot  = SlotFor( available );
      double height = 0;
      double rowHeight = 0;
      int inRow = 0;

      foreach (UIElement child in InternalChildren)
      {
        child.Measure( new Size( slot, double.PositiveInfinity ) );
        rowHeight = Math.Max( rowHeight, child.DesiredSize.Height );
        // A row ends after columns children; a partial last row is added after the loop.
        if (++inRow >= columns)
        {
          height += rowHeight;
          rowHeight = 0;
          inRow = 0;
        }
      }
      if (inRow > 0) height += rowHeight;

      // The reported width is the slots in use, which can exceed the available width when Minimum
      // applies.
      return new Size( slot * columns, height );
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      double available = finalSize.Width;
      // Arrange gets a finite width, so only zero or less is replaced.
      if (available <= 0) available = Target;

      int columns = ColumnsFor( available );
      double slot  = SlotFor( available );
      double y = 0;
      double rowHeight = 0;
      int inRow = 0;

      foreach (UIElement child in InternalChildren)
      {
        // Each child keeps its own measured height, not the row height.
        child.Arrange( new Rect( inRow * slot, y, slot, child.DesiredSize.Height ) );
        rowHeight = Math.Max( rowHeight, child.DesiredSize.Height );
        if (++inRow >= columns)
        {
          y += rowHeight;
          rowHeight = 0;
          inRow = 0;
        }
      }
      return finalSize;
    }
  }

  /// <summary>
  /// The tiles regrouped into rows for a width, kept tracking the source collection.
  /// The subscription to the source must be removed with Detach when the owner closes.
  /// </summary>
  internal sealed class TileRows
  {
    private readonly ObservableCollection<PositionRowViewModel> _source;
    private readonly double _target;
    private bool _regroupPending;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;

    public ObservableCollection<List<PositionRowViewModel>> Rows { get; } = new ObservableCollection<List<PositionRowViewModel>>();

    private int _columns = 1;

    public TileRows( ObservableCollection<PositionRowViewModel> source, double target )
    {
      _source = source;
      _target = target;
      // Captured here, so the instance must be built on the thread that owns the source
      // collection.
      _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
      _source.CollectionChanged += OnSourceChanged;
      // Rows are filled at construction with one column until SetWidth sets the count.
      Regroup();
    }

    private void OnSourceChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      //A burst of changes is a handler apiece, so the regroup coalesces behind them at DataBind.
      if (_regroupPending) return;
      _regroupPending = true;
      _dispatcher.BeginInvoke( (Action) (() => { _regroupPending = false; Regroup(); }), System.Windows.Threading.DispatcherPriority.DataBind );
    }

    public void SetWidth( double available )
    {
      int columns = TilePanel.ColumnsFor( available, _target );
      // Regroups only when the column count changes, not on every width change.
      if (columns == _columns) return;
      _columns = columns;
      Regroup();
    }

    private void Regroup()
    {
      // Rows is rebuilt whole on each change, so row lists are new each time.
      Rows.Clear();
      List<PositionRowViewModel> row = new List<PositionRowViewModel>();
      foreach (PositionRowViewModel position in _source)
      {
        row.Add( position );
        if (row.Count >= _columns)
        {
          Rows.Add( row );
          row = new List<PositionRowViewModel>();
        }
      }
      if (row.Count > 0) Rows.Add( row );
    }

    //The owner closing: without this the rows stay wired to the source forever.
    public void Detach()
    {
      _source.CollectionChanged -= OnSourceChanged;
    }
  }

  /// <summary>
  /// One position's bar: its symbol, value and state.
  /// </summary>
  internal sealed class PositionBar
  {
    public string Symbol;
    public decimal Value;
    public bool Selected;
    public bool Focused;
    public bool Closed;
  }
}
