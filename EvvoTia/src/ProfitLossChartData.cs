/*
 * Feeds a browser-hosted profit-and-loss chart with one profit point per minute, built from a
 * shared position list, either as one summary line over filtered positions or as a detail line for
 * a single symbol and account. A one-second timer is stopped while its handler runs and restarted
 * at the end. Nothing is drawn until the robot form reports complete historical bar data. After
 * that, the first passes rebuild the whole line from the earliest relevant time up to now, and
 * later passes amend the current minute's point or append a new one. _todaysProfitInitialized and
 * _todaysProfitLastPointApplied are the state shared by the rebuild and update paths, and clearing
 * the flag forces a rebuild. For the detail chart, AccountName should be set before Symbol,
 * because only the Symbol setter compares old and new values and starts the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;

namespace EvvoTia
{

  public class ProfitLossChartData
  {
    /// <summary>
    /// Source of every profit figure here. Each loop iterates a ToList() snapshot, so it walks a
    /// copy of the list as it was when the pass began.
    /// </summary>
    private BindingListWithRemoving<Position> _positions = new BindingListWithRemoving<Position>();
    public BindingListWithRemoving<Position> Positions
    {
      get { return _positions; }
      set { _positions = value; }
    }

    private BindingList<Account> _accounts = new BindingList<Account>();
    public BindingList<Account> Accounts
    {
      get { return _accounts; }
      set { _accounts = value; }
    }

    private BindingList<TradingStrategy> _strategies = new BindingList<TradingStrategy>();
    public BindingList<TradingStrategy> Strategies
    {
      get { return _strategies; }
      set { _strategies = value; }
    }

    /// <summary>
    /// Counted together with Strategies in PositionMatchesFilter to tell when every strategy is
    /// selected, which turns the strategy filter off.
    /// </summary>
    private List<string> _ai_strategies = new List<string>();
    public List<string> AIStrategies
    {
      get { return _ai_strategies; }
      set { _ai_strategies = value; }
    }

    /// <summary>
    /// Open, Closed, Long and Short choices, applied only on the summary chart through
    /// PositionMatchesFilter. An empty set excludes nothing.
    /// </summary>
    private HashSet<PositionTypeFilter> _selectedPositionTypes = new HashSet<PositionTypeFilter>();
    public HashSet<PositionTypeFilter> SelectedPositionTypes
    {
      get { return _selectedPositionTypes; }
      set { _selectedPositionTypes = value; }
    }

    private HashSet<string> _selectedStrategyNames = new HashSet<string>();
    public HashSet<string> SelectedStrategyNames
    {
      get { return _selectedStrategyNames; }
      set { _selectedStrategyNames = value; }
    }

    /// <summary>
    /// Matched against Account.PrivacyName, not Account.Name. An empty set accepts every account.
    /// </summary>
    private HashSet<string> _selectedAccountNames = new HashSet<string>();
    public HashSet<string> SelectedAccountNames
    {
      get { return _selectedAccountNames; }
      set { _selectedAccountNames = value; }
    }

    /// <summary>
    /// Only one of these timers is wired up, chosen by the chart type passed to the constructor.
    /// </summary>
    private System.Timers.Timer _summaryChartUpdateTimer = new System.Timers.Timer();
    private System.Timers.Timer _detailChartUpdateTimer = new System.Timers.Timer();

    private ChromiumProfitLossControl _chromiumProfitLossControl = null;
    private ChromiumProfitLossControl.ProfitLossType _profitLossType;
    /// <summary>
    /// Set while a full rebuild runs, so the update path is not taken for that chart until the
    /// rebuild finishes.
    /// </summary>
    private bool _redrawingSummaryChart = false;
    private bool _redrawingDetailChart = false;
    /// <summary>
    /// False means the next tick rebuilds the whole line. True means it only amends or appends the
    /// latest point.
    /// </summary>
    private bool _todaysProfitInitialized = false;
    /// <summary>
    /// Time of the newest point sent to the control. Its minute and date choose between amend,
    /// append and rebuild.
    /// </summary>
    private DateTime _todaysProfitLastPointApplied = DateTime.MinValue;
    private Robot _theRobot = null;
    private string _symbol = "";
    /// <summary>
    /// The previous symbol and account, kept so the Symbol setter can detect a change and delete
    /// the old detail line.
    /// </summary>
    private string _lastSymbol = "";
    private string _accountName = "";
    private string _lastAccountName = "";

    public ProfitLossChartData(ChromiumProfitLossControl chromiumProfitLossControl, ChromiumProfitLossControl.ProfitLossType profitLossType)
    {
      _chromiumProfitLossControl = chromiumProfitLossControl;
      _profitLossType = profitLossType;
      // The robot form may not exist yet. Both timer handlers retry the lookup while this is still
      // null.
      _theRobot = RobotUtils.FindExistingRobotForm();

      if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.SUMMARY)
      {
        _summaryChartUpdateTimer.Interval = 1000;
        _summaryChartUpdateTimer.Elapsed += SummaryChartUpdateTimer_Elapsed;
        _summaryChartUpdateTimer.Start();
      }
      else if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.DETAIL)
      {
        _detailChartUpdateTimer.Interval = 1000;
        _detailChartUpdateTimer.Elapsed += DetailChartUpdateTimer_Elapsed;

        // Symbol and account are still empty at this point, so the detail timer stays stopped
        // until the Symbol setter starts it.
        if (!string.IsNullOrEmpty(_symbol) && !string.IsNullOrEmpty(_accountName))
        {
          _detailChartUpdateTimer.Start();
        }
      }
    }

    public bool TodaysProfitInitialized
    {
      get { return _todaysProfitInitialized;}
      set { _todaysProfitInitialized = value; }
    }

    public string Symbol
    {
      get { return _symbol; }
      set
      {
        // Every assignment shifts the current value into _lastSymbol, even when the value is
        // unchanged. The change test also looks at the account pair recorded by the AccountName
        // setter.
        _lastSymbol = _symbol;
        _symbol = value;

        if ((_symbol != _lastSymbol || _accountName != _lastAccountName) && _profitLossType == ChromiumProfitLossControl.ProfitLossType.DETAIL)
        {
          if (_chromiumProfitLossControl != null)
          {
            // The old line is removed only if a previous symbol and account both existed. On the
            // first selection the timer is simply started.
            if (!string.IsNullOrEmpty(_lastSymbol) && !string.IsNullOrEmpty(_lastAccountName))
            {
              _chromiumProfitLossControl.DeleteProfitLossDetailLine(_lastSymbol, _lastAccountName);
              _chromiumProfitLossControl.ClearProfitLossDetailDataPoints();
              // Resetting these makes the next tick rebuild the line for the new symbol and
              // account pair from scratch.
              _todaysProfitInitialized = false;
              _todaysProfitLastPointApplied = DateTime.MinValue;
            }

            _detailChartUpdateTimer.Start();
          }
        }
      }
    }

    public string AccountName
    {
      get { return _accountName; }
      set
      {
        _lastAccountName = _accountName;
        _accountName = value;
      }
    }

    /// <summary>
    /// Stops the timer for the whole pass. It restarts only while both symbol and account are set,
    /// so clearing either one ends the loop until the Symbol setter starts it again.
    /// </summary>
    private void DetailChartUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      _detailChartUpdateTimer.Stop();

      if (_theRobot == null)
      {
        _theRobot = RobotUtils.FindExistingRobotForm();
      }

      // The chart waits until the robot has complete historical bars, since profit bars for past
      // minutes come from that data.
      if (_theRobot != null &&
          _theRobot.ReceivedHistoricalData &&
          _theRobot.IsHistoricalBarDataComplete &&
          ! string.IsNullOrEmpty(_symbol) && !string.IsNullOrEmpty(_accountName))
      {
        if (!_redrawingDetailChart && !_todaysProfitInitialized)
        {
          RedrawDetailChart();
        }
        else if (!_redrawingDetailChart && _todaysProfitInitialized)
        {
          UpdateDetailChart();
        }
      }

      if (!string.IsNullOrEmpty(_symbol) && !string.IsNullOrEmpty(_accountName))
      {
        _detailChartUpdateTimer.Start();
      }
    }

    /// <summary>
    /// Detaches both handlers and stops both timers. If a handler is mid-run, it may still restart
    /// its timer, but with no handler attached those ticks do nothing.
    /// </summary>
    public void Cleanup()
    {
      _summaryChartUpdateTimer.Elapsed -= SummaryChartUpdateTimer_Elapsed;
      _summaryChartUpdateTimer.Stop();
      _detailChartUpdateTimer.Elapsed -= DetailChartUpdateTimer_Elapsed;
      _detailChartUpdateTimer.Stop();
    }

    private void SummaryChartUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      _summaryChartUpdateTimer.Stop();

      if (_theRobot == null)
      {
        _theRobot = RobotUtils.FindExistingRobotForm();
      }

      if (_theRobot != null && _theRobot.ReceivedHistoricalData && _theRobot.IsHistoricalBarDataComplete)
      {
        if (!_redrawingSummaryChart && !_todaysProfitInitialized)
        {
          RedrawSummaryChart();
        }
        else if (!_redrawingSummaryChart && _todaysProfitInitialized)
        {
          UpdateSummaryChart();
        }
      }

      // Unlike the detail timer, the summary timer restarts on every pass with no condition.
      _summaryChartUpdateTimer.Start();
    }

    /// <summary>
    /// Builds one point per minute from the earliest position time up to, but not including, now.
    /// Each point sums every matching position's profit bar for that minute. For example, with a
    /// start of 09:30 and now at 09:33:20, points are made for 09:30, 09:31, 09:32 and 09:33.
    /// </summary>
    private void RedrawSummaryChart()
    {
      _redrawingSummaryChart = true;

      try
      {
        DateTime? earliestPositionDateTime = GetEarliestPosition();
        if (earliestPositionDateTime != null)
        {
          DateTime lastPositionDateTime = earliestPositionDateTime.Value;
          List<ProfitLossSummaryDataPoint> profitLossSummaryDataPoints = new List<ProfitLossSummaryDataPoint>();
          DateTime positionDateTime = earliestPositionDateTime.Value;
          DateTime now = ServerFormats.Now;
          DateTime? marketCloseTime = GuiEnvironment.GetMarketCloseLocalTime(now);

          for (; positionDateTime >= earliestPositionDateTime.Value && positionDateTime < now; positionDateTime = positionDateTime.AddMinutes(1))
          {
            double pnl = GetTotalProfit(positionDateTime);
            profitLossSummaryDataPoints.Add(new ProfitLossSummaryDataPoint { Time = positionDateTime, Profit = pnl, Shown = false });
            lastPositionDateTime = positionDateTime;
          }

          _chromiumProfitLossControl.AddProfitLossSummaryDataPoints(profitLossSummaryDataPoints);

          //already set todays profit flag?
          _todaysProfitInitialized = _chromiumProfitLossControl.InitialProfitLossSummaryChartShown();
          if (_todaysProfitInitialized)
          {
            // Records the minute of the last point sent, so the update path knows whether to amend
            // that minute or append a new one.
            _todaysProfitLastPointApplied = lastPositionDateTime;
          }
        }
      }
      catch (Exception ex)
      {
        string exMessage = ex.Message;
      }

      // Cleared after the try block, so even a failed rebuild lets later ticks run.
      _redrawingSummaryChart = false;
    }

    private void UpdateSummaryChart()
    {
		// Today's profit for the filtered positions becomes the live value of the current minute's
		// point.
		double todaysProfit = GetTodayProfit();

      try
      {
        // A position counts as open when its current or most recent share count is nonzero. New
        // minutes are appended only while at least one is open.
        int openPositionsCount = _positions.ToList().Count(x => x.Shares != 0 || x.MostRecentShares != 0);
	
        // Compares at minute precision. For example, a last point at 10:15:05 and now at 10:15:48
        // match, so the point is amended. At 10:16:02 they differ, and the code falls through to
        // the date and append checks.
        if (_todaysProfitLastPointApplied.ToString("yyyy-MM-dd HH:mm") == ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))
        {
          //Amend the last contribution to the summary line
          if (_chromiumProfitLossControl.InitialProfitLossSummaryChartShown())
          {
            _chromiumProfitLossControl.UpdateLastProfitLossSummaryDataPoint(new ProfitLossSummaryDataPoint { Time = ServerFormats.Now, Profit = todaysProfit, Shown = false });
            _todaysProfitLastPointApplied = ServerFormats.Now;
          }
        }
        else if (ServerFormats.Now.Date != _todaysProfitLastPointApplied.Date)
        {
          // A new day has started, so the next tick rebuilds the whole line.
          _todaysProfitInitialized = false;
        }
        else if (openPositionsCount > 0)
        {
          //Add a new point to the summary data line after 1 minute
          if (ServerFormats.Now.Date == _todaysProfitLastPointApplied.Date)
          {
            // Minutes since midnight. For example, 10:16 gives 616, which is greater than 615 for
            // 10:15, so a new point is appended and becomes the latest.
            if (((ServerFormats.Now.Hour * 60) + ServerFormats.Now.Minute) > ((_todaysProfitLastPointApplied.Hour * 60) + _todaysProfitLastPointApplied.Minute))
            {
              _chromiumProfitLossControl.AddProfitLossSummaryDataPoint(new ProfitLossSummaryDataPoint() { Time = ServerFormats.Now, Profit = todaysProfit, Shown = false }, addToCache: true);
              _todaysProfitLastPointApplied = ServerFormats.Now;
            }
          }
        }
      }
      catch (Exception ex)
      {
        string exMessage = ex.Message;
      }
    }

    /// <summary>
    /// Same minute-by-minute rebuild as the summary chart, but only positions with this symbol and
    /// account add profit. The start time still comes from GetEarliestPosition over all positions,
    /// so the line can begin before this symbol traded.
    /// </summary>
    private void RedrawDetailChart()
    {
      // Returns before the redrawing flag is set, so an early exit leaves the flag untouched.
      if (string.IsNullOrEmpty(_symbol) || string.IsNullOrEmpty(_accountName))
      {
        return;
      }
      _redrawingDetailChart = true;

      try
      {
        DateTime? earliestPositionDateTime = GetEarliestPosition();
        if (earliestPositionDateTime != null)
        {
          DateTime lastPositionDateTime = earliestPositionDateTime.Value;
          List<ProfitLossDetailDataPoint> profitLossDetailDataPoints = new List<ProfitLossDetailDataPoint>();
          DateTime positionDateTime = earliestPositionDateTime.Value;
          DateTime now = ServerFormats.Now;
          DateTime? marketCloseTime = GuiEnvironment.GetMarketCloseLocalTime(now);

          for (; positionDateTime >= earliestPositionDateTime.Value && positionDateTime < now; positionDateTime = positionDateTime.AddMinutes(1))
          {
            double pnl = GetTotalProfit(positionDateTime, _symbol, _accountName);
            profitLossDetailDataPoints.Add(new ProfitLossDetailDataPoint { Symbol = _symbol, AccountName = _accountName, Time = positionDateTime, Profit = pnl, Shown = false  });
            lastPositionDateTime = positionDateTime;
          }

          // The whole list is sent as one new detail line. The Symbol setter deletes the previous
          // line when the selection changes.
          _chromiumProfitLossControl.AddProfitLossDetailLine(profitLossDetailDataPoints);

          //already set todays profit flag?
          _todaysProfitInitialized = _chromiumProfitLossControl.InitialProfitLossDetailChartShown();
          if (_todaysProfitInitialized)
          {
            _todaysProfitLastPointApplied = lastPositionDateTime;
          }
        }
      }
      catch (Exception ex)
      {
        string exMessage = ex.Message;
      }

      _redrawingDetailChart = false;
    }

    private void UpdateDetailChart()
    {
      if (string.IsNullOrEmpty(_symbol) || string.IsNullOrEmpty(_accountName))
      {
        return;
      }

		  double todaysOpenPnL = GetTodayProfit(_symbol, _accountName);

      try
      {
        // Same open test as the summary chart, limited to the selected symbol and account.
        int openPositionsCount = _positions.ToList().Count(x => (x.Shares != 0 || x.MostRecentShares != 0) && x.Symbol == _symbol && x.Account.Name == _accountName);

        if (_todaysProfitLastPointApplied.ToString("yyyy-MM-dd HH:mm") == ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))
        {
          //if we have had a position then update todays position on the open PnL line
          if (_chromiumProfitLossControl.InitialProfitLossDetailChartShown())
          {
            _chromiumProfitLossControl.UpdateLastProfitLossDetailDataPointOnLine(new ProfitLossDetailDataPoint { Symbol = _symbol, AccountName = _accountName, Time = ServerFormats.Now, Profit = todaysOpenPnL, Shown = false });
            _todaysProfitLastPointApplied = ServerFormats.Now;
          }
        }
        else if (ServerFormats.Now.Date != _todaysProfitLastPointApplied.Date)
        {
          // A new day has started, so the next tick rebuilds the whole line.
          _todaysProfitInitialized = false;
        }
        else if (openPositionsCount > 0)
        {
          //add a new point to the open PnL line after 1 minute
          if (ServerFormats.Now.Date == _todaysProfitLastPointApplied.Date)
          {
            if (((ServerFormats.Now.Hour * 60) + ServerFormats.Now.Minute) > ((_todaysProfitLastPointApplied.Hour * 60) + _todaysProfitLastPointApplied.Minute))
            {
              _chromiumProfitLossControl.AddProfitLossDetailDataPointToLine(new ProfitLossDetailDataPoint() { Symbol = _symbol, AccountName = _accountName, Time = ServerFormats.Now, Profit = todaysOpenPnL, Shown = false }, addToCache: true);
              _todaysProfitLastPointApplied = ServerFormats.Now;
            }
          }
        }
      }
      catch (Exception ex)
      {
        string exMessage = ex.Message;
      }
    }

    /// <summary>
    /// Finds where the chart line starts. A position holding shares not explained by today's net
    /// trading counts as open since market open. Otherwise its oldest fill time is used, moved
    /// forward to market open if earlier. With no positions the start is market open. Whenever the
    /// result equals market open, it is moved back by the offset. For example, with an open of
    /// 09:30 and now at 08:00, the start becomes 04:00.
    /// </summary>
    private DateTime? GetEarliestPosition()
    {
      DateTime dtNow = ServerFormats.Now;
      DateTime dtMarketOpen = GuiEnvironment.GetMarketOpenLocalTime(dtNow);

      int timeOffsetMinutes = 0;
      // The 330-minute offset applies only when now is at or before the market open time.
      if (dtNow <= dtMarketOpen)
      {
        //if current time is less than market open time then it's likely we're in the extended hours
        timeOffsetMinutes = 330;
      }

      DateTime? earliestPositionDateTime = null;

      foreach (Position position in _positions.ToList())
      {
        if (position != null)
        {
          //If a position has been carried over from previous day
          if (position.Shares - position.GetNetSharesTradedToday() != 0)
          {
            earliestPositionDateTime = GuiEnvironment.GetMarketOpenLocalTime() ;
          }
          else
          {
            if (position.Executions.Count > 0)
            {
              //just one oldest execution
              TradeExecution execution = position.Executions.ToList().OrderBy(x => x.FillTime).First();

              if (earliestPositionDateTime == null || execution.FillTime < earliestPositionDateTime)
              {
                earliestPositionDateTime = execution.FillTime;
              }

              // Fills before market open are moved forward to market open, so the start never
              // falls before the open except through the offset below.
              if (earliestPositionDateTime < GuiEnvironment.GetMarketOpenLocalTime())
              {
                earliestPositionDateTime = GuiEnvironment.GetMarketOpenLocalTime();
              }
            }
          }
        }
      }

      if (earliestPositionDateTime == null)
      {
        earliestPositionDateTime = GuiEnvironment.GetMarketOpenLocalTime();
      }

      //earliest might have been the market open time so we need to adjust with timeOffset
      if (earliestPositionDateTime == GuiEnvironment.GetMarketOpenLocalTime())
      {
        earliestPositionDateTime = earliestPositionDateTime.Value.AddMinutes(-timeOffsetMinutes);
      }

      return earliestPositionDateTime;
    }

    /// <summary>
    /// Sums, for one minute, the Close of the first profit bar of each matching position whose time
    /// falls in that minute. The detail chart filters by symbol and account only when both are
    /// passed. The summary chart filters through PositionMatchesFilter. If an exception occurs, the
    /// sum gathered so far is returned.
    /// </summary>
    private double GetTotalProfit(DateTime minute, string symbol = null, string accountName = null)
    {
      double profit = 0;

      try
      {
        foreach (Position position in _positions.ToList())
        {
          if (position != null)
          {
            if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.DETAIL && symbol != null && accountName != null)
            {
              if (position.Symbol != symbol || position.Account.Name != accountName)
              {
                continue;
              }
            }
            else if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.SUMMARY)
            {
              if (PositionMatchesFilter(position) == false)
              {
                continue;
              }
            }

            // Runs for every matching position on every minute of a rebuild, before that
            // position's profit bars are read.
            position.UpdateProfitFromLast();

            // Matching at minute precision ignores seconds, so a bar stamped 10:15:00 matches a
            // requested minute of 10:15:37.
            List<Bar> positionProfitBars = position.ProfitBars.ToList().Where(x => x.Date.ToString("yyyy-MM-dd HH:mm") == minute.ToString("yyyy-MM-dd HH:mm")).ToList();
            if (positionProfitBars.Count > 0)
            {
              profit += positionProfitBars[0].Close;
            }
          }
        }
      }
      catch (Exception ex)
      {
        ex.ToString();
      }

      return profit;
    }

    /// <summary>
    /// Sums TodayProfit over matching positions, using the same symbol, account and filter rules as
    /// GetTotalProfit. The detail path also skips positions with no account.
    /// </summary>
    private double GetTodayProfit(string symbol = null, string accountName = null)
    {
      double todaysProfit = 0.0;

      foreach (Position position in _positions.ToList())
      {
        if (position == null)
        {
          continue;
        }

        if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.DETAIL && symbol != null && accountName != null)
        {
          if (position.Symbol != symbol || position.Account == null || position.Account.Name != accountName)
          {
            continue;
          }
        }
        else if (_profitLossType == ChromiumProfitLossControl.ProfitLossType.SUMMARY)
        {
          if (PositionMatchesFilter(position) == false)
          {
            continue;
          }
        }

        CyleNia.MiscSupport.Instrument instrument = position.Instrument;
        // Positions whose instrument is missing or lacks a positive yesterday close add nothing.
        if (instrument != null && instrument.YesterdayClose > 0)
        {
          todaysProfit += (double)position.TodayProfit;
        }
      }

      return todaysProfit;
    }

    /// <summary>
    /// Returns false when any active filter excludes the position. Each flag below is true when
    /// that filter rejects it.
    /// </summary>
    private bool PositionMatchesFilter(Position position)
    {
      bool strategyFilter;
      // The strategy filter applies only when some, but not all, strategies are selected. For
      // example, with 3 distinct strategy names and 2 AI names, selecting 5 turns it off. When
      // active, positions with no strategy are rejected.
      if (SelectedStrategyNames.Count > 0 && (SelectedStrategyNames.Count != (Strategies.Select(x => x.Name).Distinct().Count() + AIStrategies.Distinct().Count())))
      {
        strategyFilter = position.Strategy == null || !SelectedStrategyNames.Contains(position.Strategy.Name);
      }
      else
      {
        strategyFilter = false;
      }

      bool openClosedFilter;
      // Choosing Open rejects flat positions, and choosing Closed rejects any position that still
      // holds shares. Choosing both turns this filter off.
      openClosedFilter = (SelectedPositionTypes.Contains(PositionTypeFilter.Open) && position.Shares == 0) ||
                           (SelectedPositionTypes.Contains(PositionTypeFilter.Closed) && (Math.Abs(position.Shares) != 0 || (Math.Abs(position.Shares) > 0 && position.SharesTraded == 0)));
      //handle selecting open and closed filters
      if (SelectedPositionTypes.Contains(PositionTypeFilter.Open) && SelectedPositionTypes.Contains(PositionTypeFilter.Closed))
      {
        openClosedFilter = false;
      }

      bool longShortFilter;
      // Choosing Long rejects positions whose most recent shares are zero or negative, and
      // choosing Short rejects zero or positive. Choosing both, or neither, rejects nothing.
      longShortFilter = (SelectedPositionTypes.Contains(PositionTypeFilter.Long) && position.MostRecentShares <= 0) ||
                           (SelectedPositionTypes.Contains(PositionTypeFilter.Short) && position.MostRecentShares >= 0);
      //handle selecting long and short filters
      if (SelectedPositionTypes.Contains(PositionTypeFilter.Long) && SelectedPositionTypes.Contains(PositionTypeFilter.Short))
      {
        longShortFilter = false;
      }

      if (SelectedAccountNames.Count > 0 && (position.Account == null || !SelectedAccountNames.Contains(position.Account.PrivacyName))
        || strategyFilter || openClosedFilter || longShortFilter)
      {
        return false;
      }

      return true;
    }
  }
}
