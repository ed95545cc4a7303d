/*
 * Moves a position's stop-loss order toward profit in up to three steps as the last price moves
 * away from the average cost. Each Evaluate call reads the instrument's SmartStop distance and
 * derives trigger prices and matching stop prices on the profitable side of the average cost. It
 * then advances a mode counter that never goes back when the last price passes the next trigger.
 * Any live, unfilled stop order whose price differs from the rounded target gets a modify request.
 * A fill on a stop order sets Triggered, and all state is written to a daily log through
 * LogMessage and ToDebugString.
 */
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class ProfitSaveExit : IAdvancedExit
    {
        private Position _position;
        private bool _triggered;

        /// <summary>
        /// Distance taken from Instrument.SmartStop; it keeps its earlier value when the instrument
        /// has none, and while it is zero or below no order is touched.
        /// </summary>
        private decimal _smartStop;
        /// <summary>
        /// Trigger and level pairs for the three steps: once Last passes a trigger, the matching
        /// level becomes the stop price. They are recomputed on each pass over a stop order from
        /// the current average cost.
        /// </summary>
        private decimal _moveStopTriggerLevel;
        private decimal _moveStopLevel;
        private decimal _moveStopTriggerLevelSecond;
        private decimal _moveStopLevelSecond;
        private decimal _moveStopTriggerLevelThird;
        private decimal _moveStopLevelThird;

        /// <summary>
        /// 0 means no step has been taken; 1 to 3 name the last step reached. It only increases, by
        /// at most one step per pass over a stop order, because the checks below form an else-if
        /// chain.
        /// </summary>
        private int _currentMoveStopMode = 0;
        /// <summary>
        /// Target stop price for the order being processed, before and after rounding to the tick
        /// size.
        /// </summary>
        private decimal _currentStopPrice;

        public Position Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Set once a stop-loss order shows filled shares; after that Evaluate returns without
        /// doing anything.
        /// </summary>
        public bool Triggered
        {
            get { return _triggered; }
        }

        public ProfitSaveExit(Position position)
        {
            _position = position;
        }

        public void Evaluate()
        {
            if (_position != null)
            {
                if (!_triggered)
                {
                    if (_position.Instrument != null)
                    {
                        var avgCost = _position.AverageCost;

                        if (_position.Instrument.SmartStop.HasValue)
                        {
                            _smartStop = (decimal)_position.Instrument.SmartStop.Value;
                        }
                        if (_position.StopLossOrder != null)
                        {
                            // Iterates over a list copied by ToList, and each stop-loss order is
                            // handled on its own with the same shared state.
                            foreach (var order in _position.StopLossOrder.ToList())
                            {
                                var stopPrice = order.StopPrice;
                                // Orders without a stop price are skipped, as is everything while
                                // the SmartStop distance is not positive.
                                if (_smartStop > 0 && stopPrice != null)
                                {
                                    // Zero shares counts as short here.
                                    bool isLong = _position.Shares > 0 ? true : false;
                                    // Starts from the position's own stop-loss price on each pass,
                                    // so only a mode change in this same pass replaces it with a
                                    // step level.
                                    _currentStopPrice = (decimal)_position.StopLossPrice;

                                    // Filled shares mean the stop has executed, so the exit is
                                    // marked triggered and no further orders are looked at. A null
                                    // order also compares unequal to zero and ends up here.
                                    if (order?.FilledShares != 0)
                                    {
                                        _triggered = true;
                                        return;
                                    }

                                    if (avgCost > 10)
                                    {

                                        // Worked example for a long with average cost 50 and
                                        // SmartStop 2: triggers are 51, 52 and 54, with stops
                                        // 50.666..., 51 and 52.
                                        _moveStopTriggerLevel = avgCost + (_smartStop / 2);
                                        _moveStopLevel = avgCost + (_smartStop / 3);

                                        _moveStopTriggerLevelSecond = avgCost + _smartStop;
                                        _moveStopLevelSecond = avgCost + (_smartStop / 2);

                                        _moveStopTriggerLevelThird = avgCost + _smartStop * 2;
                                        _moveStopLevelThird = avgCost + _smartStop;

                                        if (!isLong)
                                        {
                                            // Shorts mirror the same distances below the average
                                            // cost; with the numbers above, triggers become 49, 48
                                            // and 46 and stops 49.333..., 49 and 48.
                                            _moveStopTriggerLevel = avgCost - (_smartStop / 2);
                                            _moveStopLevel = avgCost - (_smartStop / 3);

                                            _moveStopTriggerLevelSecond = avgCost - _smartStop;
                                            _moveStopLevelSecond = avgCost - (_smartStop / 2);

                                            _moveStopTriggerLevelThird = avgCost - _smartStop * 2;
                                            _moveStopLevelThird = avgCost - _smartStop;
                                        }
                                    }
                                    else
                                    {
                                        // Average cost of 10 or less uses a first trigger of
                                        // SmartStop minus 0.05 and only two steps. For example, a
                                        // long with cost 5 and SmartStop 0.30 gets trigger 5.25
                                        // with stop 5.10, then trigger 5.60 with stop 5.30. The
                                        // third levels are not set here, so they keep earlier
                                        // values (zero if the other branch never ran), and the > 0
                                        // checks below then keep mode 3 out of reach.
                                        _moveStopTriggerLevel = avgCost + (_smartStop - (decimal)0.05);
                                        _moveStopLevel = avgCost + (_smartStop / 3);

                                        _moveStopTriggerLevelSecond = avgCost + (_smartStop * 2);
                                        _moveStopLevelSecond = avgCost + (_smartStop);

                                        if (!isLong)
                                        {
                                            _moveStopTriggerLevel = avgCost - (_smartStop - (decimal)0.05);
                                            _moveStopLevel = avgCost - (_smartStop / 3);

                                            _moveStopTriggerLevelSecond = avgCost - (_smartStop * 2);
                                            _moveStopLevelSecond = avgCost - (_smartStop);
                                        }
                                    }

                                    LogMessage("[ProfitSaveExit] " + ToDebugString());

                                    // Each branch needs the mode to be below its own step, and
                                    // only the first matching branch runs. A price that jumps past
                                    // several triggers is therefore taken one step per pass. The >
                                    // 0 checks skip levels that came out zero or negative.
                                    if (isLong && _position.Last > _moveStopTriggerLevel && _currentMoveStopMode == 0 && _moveStopTriggerLevel > 0)
                                    {
                                        _currentMoveStopMode = 1;
                                        _currentStopPrice = _moveStopLevel;
                                        LogMessage("[ProfitSaveExit] Changed from 0 to 1: " + ToDebugString());
                                    }
                                    else if (isLong && _position.Last > _moveStopTriggerLevelSecond && _currentMoveStopMode < 2 && _moveStopTriggerLevelSecond > 0)
                                    {
                                        _currentMoveStopMode = 2;
                                        _currentStopPrice = _moveStopLevelSecond;
                                        LogMessage("[ProfitSaveExit] Changed to 2: " + ToDebugString());
                                    }
                                    else if (isLong && _position.Last > _moveStopTriggerLevelThird && _currentMoveStopMode < 3 && _moveStopTriggerLevelThird > 0)
                                    {
                                        _currentMoveStopMode = 3;
                                        _currentStopPrice = _moveStopLevelThird;
                                        LogMessage("[ProfitSaveExit] Changed to 3: " + ToDebugString());
                                    }
                                    else if (!isLong && _position.Last < _moveStopTriggerLevel && _currentMoveStopMode == 0 && _moveStopTriggerLevel > 0)
                                    {
                                        _currentMoveStopMode = 1;
                                        _currentStopPrice = _moveStopLevel;
                                        LogMessage("[ProfitSaveExit] Changed from 0 to 1: " + ToDebugString());
                                    }
                                    else if (!isLong && _position.Last < _moveStopTriggerLevelSecond && _currentMoveStopMode < 2 && _moveStopTriggerLevelSecond > 0)
                                    {
                                        _currentMoveStopMode = 2;
                                        _currentStopPrice = _moveStopLevelSecond;
                                        LogMessage("[ProfitSaveExit] Changed to 2: " + ToDebugString());
                                    }
                                    else if (!isLong && _position.Last < _moveStopTriggerLevelThird && _currentMoveStopMode < 3 && _moveStopTriggerLevelThird > 0)
                                    {
                                        _currentMoveStopMode = 3;
                                        _currentStopPrice = _moveStopLevelThird;
                                        LogMessage("[ProfitSaveExit] Changed to 3: " + ToDebugString());
                                    }


                                    // Tick size defaults to 0.01 when the instrument gives no
                                    // minimum move.
                                    double minMove = 0.01;
                                    if (_position.Instrument.MinMove.HasValue)
                                        minMove = _position.Instrument.MinMove.Value;

                                    // The unrounded value is kept only for the log line below.
                                    decimal stop = _currentStopPrice;

                                    _currentStopPrice = BrokerManager.RoundToNearest(_currentStopPrice, minMove);

                                    // Only a live order with no fills is changed, and only when
                                    // its stop differs from the rounded target, so an unchanged
                                    // price sends no request.
                                    if (order.IsLive && order.FilledShares == 0)
                                    {
                                        if (order.StopPrice != _currentStopPrice)
                                        {
                                            LogMessage("[ProfitSaveExit] Updating stop price from " + order.StopPrice + " to " + _currentStopPrice
                                                + " (pre rounding: " + stop + ") for " + ToDebugString());
                                            // A new TradeOrder built from the existing one carries
                                            // the new stop price into the broker's ModifyOrder
                                            // call.
                                            TradeOrder myNewOrder = new TradeOrder(order);
                                            myNewOrder.StopPrice = _currentStopPrice;
                                            _position.Broker.ModifyOrder(myNewOrder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the position has no instrument, even though the message
                        // names SmartStop.
                        LogMessage("Didn't find SmartStop for position in ProfitSaveExit: " + _position.Symbol + ", " + ToDebugString());
                    }
                }
            }
        }

        /// <summary>
        /// Appends one tab-separated, timestamped line to a per-day file under the data directory's
        /// robotlogs folder, creating the folder if needed. Every exception is swallowed, so a
        /// logging failure never reaches Evaluate and the line is simply lost.
        /// </summary>
        private void LogMessage(string message)
        {
            try
            {
                var path = GuiEnvironment.DataDirectory + "\\robotlogs";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // FileShare.None makes the open fail while another writer holds the file; that
                // failure lands in the outer catch.
                using (var log = new System.IO.FileStream(path + "\\log." + ServerFormats.Now.ToString("yyyyMMdd") + ".txt", System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    using (var streamWriter = new System.IO.StreamWriter(log))
                    {
                        try
                        {
                            streamWriter.WriteLine(ServerFormats.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "\tProfitSaveExit\t" + message);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a single line holding the symbol, last price, tick size, mode, triggered flag and
        /// all stop levels, followed by id and times for each stop-loss order.
        /// </summary>
        private string ToDebugString()
        {
            string text = "";
            text += "ProfitSaveExit: ";
            if (_position != null)
            {
                text += ", symbol=" + _position.Symbol;
                if (_position.Instrument != null)
                {
                    text += ", last=" + _position.Instrument.Last;
                    if (_position.Instrument.MinMove.HasValue)
                        text += ", minmove=" + _position.Instrument.MinMove.Value;
                    else
                        text += ", minmove=NULL";
                }
            }
            else
            {
                text += ", symbol=N/A";
            }
            text += ", mode=" + _currentMoveStopMode;
            text += ", triggered=" + _triggered;
            text += ", stop=" + _currentStopPrice;
            text += ", movestoplevel=" + _moveStopLevel;
            text += ", movestoptriggerlevel=" + _moveStopTriggerLevel;
            text += ", movestoplevel2=" + _moveStopLevelSecond;
            text += ", movestoptriggerlevel2=" + _moveStopTriggerLevelSecond;
            text += ", movestoplevel3=" + _moveStopLevelThird;
            text += ", movestoptriggerlevel3=" + _moveStopTriggerLevelThird;
            if (_position != null && _position.StopLossOrder != null)
            {
                foreach (var order in _position.StopLossOrder.ToList())
                {
                    text += ", stoplossid=" + order.OrderId;
                    text += ", stoplosscreated=" + order.Created.ToString("HH:mm:ss");
                    text += ", stoplossupdated=" + order.Updated.ToString("HH:mm:ss");
                }
            }

            return text;
        }
    }
}
