/*
 * Keeps one symbol's row in the session's MainRows current and reruns the auto-trade pass on each
 * update. StartTopListDataFeed tears down any earlier request and listener, then builds a
 * streaming single-symbol TopListRequest that asks for the custom stop column, the metadata
 * columns and the additional columns. It sends that request through the first connection and also
 * subscribes to trade prints. Rows arrive through the nested SymbolRequest listener at
 * Listener_SymbolReceived, which updates or appends the main row. HandleOnTradeQuote, which is
 * called from elsewhere, refreshes only LastPrice and c_Price, and StopTopListDataFeed undoes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalneVia.Clients.MarketData;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
  public class SymbolTopListDataFeed
  {
    MoneyMachineSessionClass _moneyMachineSession;
    Robot _robot;
    MoneyMachine.Ports.IMoneyMachineJournal _journal;
    /// <summary>
    /// The same label is used on subscribe and unsubscribe so that both calls refer to this feed's
    /// trade subscription.
    /// </summary>
    const string _tradeQuoteLabel = "mm-autotrading";

    public string Symbol { get; set; }
    public double LastPrice { get; set; }
    private TopListRequest.Token _symbolRequestToken { get; set; }
    private SymbolRequest _symbolRequestListener { get; set; }
    public TopListRequest.Token SymbolRequestToken { get => _symbolRequestToken; set => _symbolRequestToken = value; }

    public void StartTopListDataFeed(string symbol, double lastPrice, MoneyMachineSessionClass moneyMachineSession)
    {
      Symbol = symbol;
      LastPrice = lastPrice;
      _moneyMachineSession = moneyMachineSession;
      _robot = RobotUtils.FindExistingRobotForm();
      _journal = new MoneyMachine.Adapters.RobotJournal(_robot);

      // Cancelling the old request and detaching the old listener first means a repeated Start on
      // the same instance leaves only one stream feeding the handler.
      if (_symbolRequestToken != null)
      {
        _symbolRequestToken.Cancel();
        _symbolRequestToken = null;
      }

      if (_symbolRequestListener != null)
      {
        _symbolRequestListener.SymbolReceived -= Listener_SymbolReceived;
        _symbolRequestListener = null;
      }

      _symbolRequestListener = new SymbolRequest(Symbol);
      _symbolRequestListener.SymbolReceived += Listener_SymbolReceived;

      TopListRequest symbolBasedReplay = new TopListRequest();
      symbolBasedReplay.SingleSymbol = Symbol;
      symbolBasedReplay.Streaming = true;
      symbolBasedReplay.OutsideMarketHours = true;

      string customFilterCode = _moneyMachineSession?.MoneyMachineSettings?.CustomStopFilterCode;
      // The custom stop column is requested only when the settings hold non-blank filter code.
      if (!string.IsNullOrWhiteSpace(customFilterCode))
        symbolBasedReplay.AddExtraColumn(customFilterCode);

      // Without metadata, the session's additional columns are built once, and the sort column is
      // looked up among them by the settings' filter code.
      if (_moneyMachineSession.MetaData != null)
      {
        foreach (var md in _moneyMachineSession.MetaData.Columns)
        {
          symbolBasedReplay.AddExtraColumn(md.InternalCode);
        }
      }
      else
      {
        if (!_moneyMachineSession.AdditionalColumnsAdded)
        {
          _moneyMachineSession.CreateAdditionalColumns(null);
          _moneyMachineSession.AdditionalColumnsAdded = true;
        }

        if(_moneyMachineSession.SortColumnInfo == null)
        {
          _moneyMachineSession.SortColumnInfo = _moneyMachineSession.AdditionalColumns.Find(x => x.InternalCode == _moneyMachineSession.MoneyMachineSettings.FilterCode);
        }
      }

      // Additional columns are added in both branches, so a request made with metadata carries
      // both column sets.
      foreach (var c in _moneyMachineSession.AdditionalColumns)
      {
        symbolBasedReplay.AddExtraColumn(c.InternalCode);
      }

      // The returned token is what Stop, or a later Start, cancels.
      _symbolRequestToken = symbolBasedReplay.Send(ConnectionMaster.First.SendManager, _symbolRequestListener, Symbol);

      MarketDataClient.Instance.SubscribeTradeQuote(_tradeQuoteLabel, Symbol, DalneVia.Models.MarketDataType.Trades);
    }

    public void StopTopListDataFeed()
    {

      if (_symbolRequestToken != null)
      {
        _symbolRequestToken.Cancel();
        _symbolRequestToken = null;
      }

      if (_symbolRequestListener != null)
      {
        _symbolRequestListener.SymbolReceived -= Listener_SymbolReceived;
        _symbolRequestListener = null;
      }

      MarketDataClient.Instance.UnSubscribeTradeQuote(_tradeQuoteLabel, new System.Collections.Generic.List<string> { Symbol });
    }

    private void Listener_SymbolReceived(string symbol, RowData rowData, DateTime? start, DateTime? end)
    {
      try
      {
        // Rows for any other symbol are ignored.
        if (symbol == Symbol)
        {
          LastPrice = CommonAlertFields.GetPrice(rowData);
          _moneyMachineSession.NoteCustomStops(new List<RowData>() { rowData });
          // Creating the list when it is null lets the Find and Add below work on first use.
          _moneyMachineSession.MainRows ??= new List<RowData>();
          RowData mainRow = _moneyMachineSession.MainRows.Find(x => CommonAlertFields.GetSymbol(x) == Symbol);
          if (mainRow != null)
          {
            // Only the columns present in the incoming row are copied, so a column missing from
            // this update keeps its previous value in the main row.
            if (_moneyMachineSession.MetaData != null)
            {
              foreach (var md in _moneyMachineSession.MetaData.Columns)
              {
                if (rowData.Data.ContainsKey(md.WireName))
                  mainRow.Data[md.WireName] = rowData.Data[md.WireName];
              }
            }
            else
            {
              foreach (var ac in _moneyMachineSession.AdditionalColumns)
              {
                if (rowData.Data.ContainsKey(ac.WireName))
                  mainRow.Data[ac.WireName] = rowData.Data[ac.WireName];
              }
            }
          }
          else
          {
            // When no main row exists for the symbol yet, a copy is appended and flagged with
            // added_extra.
            RowData newRowData = rowData.Clone();
            newRowData.Data["added_extra"] = "true";
            _moneyMachineSession.MainRows.Add(newRowData);
          }
          // The auto-trade pass reruns after every accepted row.
          _moneyMachineSession.ProcessDataForAutoTrades(null);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged here and not rethrown, so they do not propagate to the listener's
        // caller.
        TILogger.Error(ex.Message, ex, "SymbolTopListDataFeed.Listener_SymbolReceived", _moneyMachineSession.Account.Broker.Name(), _moneyMachineSession.MoneyMachineSettings);
        if (GuiEnvironment.DevelopmentMode)
          _journal.Write(_moneyMachineSession.Account, ex.ToString());
      }
    }

    public void HandleOnTradeQuote(DalneVia.Clients.MarketData.TradeQuote tradeQuote)
    {
      try
      {
        if (tradeQuote.Symbol == Symbol)
        {
          if (GuiEnvironment.DevelopmentMode)
          {
            // Example: a LastPrice of 10.00 and a trade at 11.00 give |1.00| / 10.00 = 0.10, which
            // meets the 10 percent warning threshold.
            if (Math.Abs((double)tradeQuote.TradePrice - LastPrice) / LastPrice >= 0.1)
              _journal.Write(_moneyMachineSession.Account, $"WARNING: Instrument Last for Symbol: {Symbol} changed more than 10 percent from {LastPrice} to {tradeQuote.TradePrice}");
          }
          LastPrice = (double)tradeQuote.TradePrice;
          // Only an existing main row is updated; unlike the row feed, a trade never adds a row.
          if (_moneyMachineSession.MainRows != null)
          {
            RowData mainRow = _moneyMachineSession.MainRows.Find(x => CommonAlertFields.GetSymbol(x) == Symbol);
            if (mainRow != null)
              mainRow.Data["c_Price"] = (double)tradeQuote.TradePrice;
          }
        }
      }
      catch (Exception ex)
      {
        TILogger.Error(ex.Message, ex, "SymbolTopListDataFeed.HandleOnTradeQuote", _moneyMachineSession.Account.Broker.Name(), _moneyMachineSession.MoneyMachineSettings);
        if (GuiEnvironment.DevelopmentMode)
          _journal.Write(_moneyMachineSession.Account, ex.ToString());
      }
    }


    /// <summary>
    /// Forwards the first row of each non-empty batch and ignores disconnect and metadata notices.
    /// </summary>
    private class SymbolRequest : TopListRequest.Listener
    {
      public string Symbol { get; set; }
      public SymbolRequest(string symbol) { Symbol = symbol; }

      public void OnDisconnect(TopListRequest.Token token)
      {
      }

      public void OnMetaData(TopListRequest.Token token)
      {
      }

      public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
      {
        // An empty batch raises no event.
        if (rows.Count > 0)
        {
          RowData rowData = rows[0];
          SymbolReceived?.Invoke(Symbol, rowData, start, end);
        }
      }

      public event SymbolReceivedHandler SymbolReceived;
    }

    private delegate void SymbolReceivedHandler(string symbol, RowData rowData, DateTime? start, DateTime? end);
  }
}
