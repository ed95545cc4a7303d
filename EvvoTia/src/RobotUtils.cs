/*
 * Static helpers for the trading windows: a logged current trading host, grid and header styling,
 * lookup of an open Robot form, and order bookkeeping for positions. AttachOrderToPosition sorts
 * one live order into the position's target, stop-loss, trailing-stop or time-stop list, or makes
 * it the entry order, then asks the strategy to refresh. AdjustExitOrders runs after an execution.
 * It ignores fills from exit orders and from entries that already have child exits. For each live
 * exit group, it spreads the gap between position size and the group's summed shares across that
 * group and sends modified orders to the broker. Share counts are truncated to the account's
 * fractional precision.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    /// <summary>
    /// Shared helpers for the trading host, grids, positions and exit orders.
    /// </summary>
    public static class RobotUtils
    {
        /// <summary>
        /// The trading host currently in use. A change is noted in the engine log.
        /// </summary>
        public static ITradingHost Current
        {
            get => _current;
            set
            {
                // Reassigning the same instance is a no-op and logs nothing.
                if (ReferenceEquals(_current, value)) return;
                var old = _current;
                _current = value;
                // The field is already updated, so a failure while logging is swallowed and cannot
                // undo or block the change.
                try
                {
                    EvvoTia.BrokeragePlusV2.BrokeragePlusV2Engine.Existing?.Note(
                        $"[Host] trading host is now {Describe(value)} (was {Describe(old)})");
                }
                catch (Exception) { }
            }
        }
        private static ITradingHost _current;

        /// <summary>Human name of a host, for the log: "classic Robot" rather than "Robot".</summary>
        public static string Describe(ITradingHost host)
        {
            if (host is Robot) return "classic Robot";
            if (host is EvvoTia.BrokeragePlusV2.BrokeragePlusV2Engine) return "Brokerage Plus ver2";
            // Any other host type is named by its class name, and null reads as "nobody".
            return host?.GetType().Name ?? "nobody";
        }

        public static void SetGridDefaults(DataGridView dataGridView)
        {
            dataGridView.GridColor = Color.FromArgb(55, 55, 55);
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.RowTemplate.DefaultCellStyle.Padding = new Padding(0);
            // Rows are one line of the grid font tall plus 3 pixels.
            dataGridView.RowTemplate.Height = TextRenderer.MeasureText("X", dataGridView.Font).Height + 3;
            dataGridView.RowTemplate.DefaultCellStyle.Font = new Font(dataGridView.Font, FontStyle.Bold);
            dataGridView.RowTemplate.DefaultCellStyle.BackColor = Color.Black;
            dataGridView.RowTemplate.DefaultCellStyle.ForeColor = Color.White;
            dataGridView.DefaultCellStyle.SelectionBackColor = Color.FromArgb(79, 79, 79);
            dataGridView.BackgroundColor = Color.FromArgb(1, 53, 79);
            dataGridView.EnableHeadersVisualStyles = false;
            // Subscribes on every call, so calling this twice on one grid attaches the handler
            // twice.
            dataGridView.Scroll += dataGridView_Scroll;
        }

        public static bool OppositeDirections(Position position, TradeOrder order)
        {
            // A flat position (0 shares) is never opposite to anything; for example, 100 long with
            // a sell order gives true.
            return ((position.Shares > 0) && !order.Buy) || (position.Shares < 0 && order.Buy);

        }

        /// <summary>
        /// Checks run in a fixed order (limit, stop, trailing stop, timed market, stop-limit), and
        /// the first match wins. An exit list accepts a live order that opposes the position or any
        /// order when the position is flat. Contains checks keep an order from being listed twice.
        /// </summary>
        public static void AttachOrderToPosition(Position position, TradeOrder tradeOrder)
        {
            if (position != null && tradeOrder != null)
            {
                bool attached = false;
                if (tradeOrder.TradeType == TradeType.Limit && tradeOrder.IsLive)
                {
                    if (OppositeDirections(position, tradeOrder) || position.Shares == 0)
                    {
                        if (!position.TargetOrder.Contains(tradeOrder))
                        {
                            position.TargetOrder.Add(tradeOrder);
                        }
                        attached = true;
                    }
                }
                if (!attached && tradeOrder.TradeType == TradeType.Stop && tradeOrder.IsLive)
                {
                    if (OppositeDirections(position, tradeOrder) || position.Shares == 0)
                    {
                        if (!position.StopLossOrder.Contains(tradeOrder))
                        {
                            position.StopLossOrder.Add(tradeOrder);
                        }
                        attached = true;
                    }
                }
                if (!attached && tradeOrder.TradeType == TradeType.TrailingStop && tradeOrder.IsLive)
                {
                    if (OppositeDirections(position, tradeOrder) || position.Shares == 0)
                    {
                        if (!position.TrailingStopOrder.Contains(tradeOrder))
                        {
                            position.TrailingStopOrder.Add(tradeOrder);
                        }
                        attached = true;
                    }
                }
                // A market order counts as a time stop only when it has a GoodAfterTime; otherwise
                // it falls through to the entry check.
                if (!attached && tradeOrder.TradeType == TradeType.Market)
                {
                    if (tradeOrder.GoodAfterTime != null && tradeOrder.IsLive)
                    {
                        if (OppositeDirections(position, tradeOrder) || position.Shares == 0)
                        {
                            if (!position.TimeStopOrder.Contains(tradeOrder))
                            {
                                position.TimeStopOrder.Add(tradeOrder);
                            }
                            attached = true;
                        }
                    }
                }
                // Stop-limit orders share the stop-loss list with plain stops.
                if (!attached && tradeOrder.TradeType == TradeType.StopLimit && tradeOrder.IsLive)
                {
                    if (OppositeDirections(position, tradeOrder) || position.Shares == 0)
                    {
                        if (!position.StopLossOrder.Contains(tradeOrder))
                        {
                            position.StopLossOrder.Add(tradeOrder);
                        }
                        attached = true;
                    }
                }
                // Fallback for live orders not placed as exits: one in the position's direction,
                // or any order on a flat position, replaces EntryOrder. For example, a market buy
                // without GoodAfterTime on a long position becomes the entry.
                if (!attached && tradeOrder.IsLive)
                {
                    if (!OppositeDirections(position, tradeOrder))
                    {
                        position.EntryOrder = tradeOrder;
                    }
                }
                // Runs whether or not the order was attached, including for non-live orders.
                if (position.Strategy != null)
                {
                    position.Strategy.UpdatePosition(position);
                }
            }
        }

        private static void dataGridView_Scroll(object sender, ScrollEventArgs e)
        {
            e.ToString();
            if (e.NewValue == 0)
            {
            }
        }

        public static void SetHeaderCellDefaults(DataGridViewHeaderCell headerCell, DataGridView dataGridView)
        {
            if (headerCell is Simple3DHeader simple3DHeader)
            {
                // The custom header keeps its own background colour, so it is set here as well as
                // in the style.
                simple3DHeader.BackGroundColor = Color.FromArgb(70, 88, 75);
            }
            headerCell.Style.WrapMode = DataGridViewTriState.True;
            headerCell.Style.BackColor = Color.FromArgb(70, 88, 75);
            headerCell.Style.ForeColor = Color.FromArgb(255, 255, 206);
        }

        public static void SetDoubleBuffered(Control c)
        {
            // DoubleBuffered is a protected property of Control, so it can only be set from
            // outside through non-public reflection.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, true, null);
        }

        /// <summary>
        /// Returns the first open, non-disposed Robot form, or null when none is open.
        /// </summary>
        public static Robot FindExistingRobotForm()
        {
            List<Form> forms = Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList();
            foreach (Form form in forms)
            {
                if (form is Robot robot)
                {
                    return robot;
                }

            }
            return null;
        }

        private static bool ExecutionFromEntryOrderWithChildExits(TradeExecution execution, List<TradeOrder> orders)
        {
            // True when any order names the executed order's id as its parent.
            List<TradeOrder> childOrders = orders.Where(x => x.ParentId == execution.OrderId).ToList();
            if (childOrders.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void AdjustExitOrders(Position position, TradeExecution execution,
            TradeOrder executionOrder, List<TradeOrder> orders)
        {
            if (position == null || execution == null || executionOrder == null)
                return;

            // An execution of an entry order that already has child exit orders
            // needs no adjustment.
            if (ExecutionFromEntryOrderWithChildExits(execution, orders))
                return;

            // A fill of an order with a real parent id (neither empty nor "0") is a child order's
            // fill, so sizes are left alone.
            if (!string.IsNullOrEmpty(executionOrder.ParentId) && executionOrder.ParentId != "0")
                return;

            // Each exit group is resized independently against the full position size, and only
            // its live orders are considered.
            AdjustExitOrderGroup(position, executionOrder,
                position.StopLossOrder.Where(x => x.IsLive).ToList());
            AdjustExitOrderGroup(position, executionOrder,
                position.TrailingStopOrder.Where(x => x.IsLive).ToList());
            AdjustExitOrderGroup(position, executionOrder,
                position.TargetOrder.Where(x => x.IsLive).ToList());
            AdjustExitOrderGroup(position, executionOrder,
                position.TimeStopOrder.Where(x => x.IsLive).ToList());
        }

        private static void AdjustExitOrderGroup(Position position, TradeOrder executionOrder,
            List<TradeOrder> exitOrders)
        {
            if (exitOrders.Count == 0)
                return;

            // If the executed order shares an OCA group with an exit in this group, the fill came
            // from that group itself, so it is left as is.
            if (ExecutionFromExitOrders(executionOrder.OcaGroup, exitOrders))
                return;

            // Whole-share sizing is used when the position and every exit size are integers;
            // otherwise the account's fractional decimals apply.
            int shareDecimals = position.Shares % 1 == 0
                && exitOrders.All(x => x.Shares % 1 == 0)
                ? 0 : GetShareDecimals(position.Account);
            // Example: position -150 with live stops of 60 and 40 gives remaining 150, counted 100
            // and difference 50.
            decimal remainingShareCount = RoundSharesDown(Math.Abs(position.Shares), shareDecimals);
            decimal countedShareNumber = exitOrders.Sum(x => x.Shares);
            decimal difference = remainingShareCount - countedShareNumber;

            // A zero total also guards the division below.
            if (difference == 0 || countedShareNumber == 0)
                return;

            decimal remainingAdjustment = difference;
            for (int i = 0; i < exitOrders.Count; i++)
            {
                TradeOrder exitOrder = exitOrders[i];
                // Each order but the last takes a truncated share of the difference in proportion
                // to its size, and the last takes what remains, so truncation leftovers are not
                // lost. In the example, 60/100*50 = 30 makes 90, then the last takes 20 to make
                // 60, for 150 in total.
                decimal adjustment = i == exitOrders.Count - 1
                    ? remainingAdjustment
                    : RoundSharesDown(exitOrder.Shares / countedShareNumber * difference, shareDecimals);
                remainingAdjustment -= adjustment;
                // Results are capped at the position size; zero or negative sizes and unchanged
                // sizes are not sent.
                decimal adjustedShares = Math.Min(
                    RoundSharesDown(exitOrder.Shares + adjustment, shareDecimals),
                    remainingShareCount);

                if (adjustedShares > 0 && adjustedShares != exitOrder.Shares)
                {
                    TradeOrder tradeOrder = new TradeOrder(exitOrder) { Shares = adjustedShares };
                    // A new TradeOrder built from the exit with the adjusted size is sent as a
                    // modification; with no broker on the position, nothing is sent.
                    position.Broker?.ModifyOrder(tradeOrder);
                }
            }
        }

        /// <summary>
        /// Fractional decimals apply only when the account has fractional trading enabled; a
        /// negative setting is clamped to 0.
        /// </summary>
        private static int GetShareDecimals(Account account)
        {
            return account != null
                && account.FractionalTrading != null
                && account.FractionalTrading.Enabled
                    ? Math.Max(0, account.FractionalTrading.Decimals)
                    : 0;
        }

        /// <summary>
        /// Truncates toward zero: 12.3456 with 2 decimals gives 12.34, and -12.349 gives -12.34.
        /// </summary>
        private static decimal RoundSharesDown(decimal shares, int decimals)
        {
            decimal scale = 1;
            for (int i = 0; i < decimals; i++) scale *= 10;
            return Math.Truncate(shares * scale) / scale;
        }

        private static bool ExecutionFromExitOrders(OcaGroup ocaGroup, List<TradeOrder> exitOrders)
        {
            // A null group never matches, so orders outside any OCA group are never treated as
            // exit fills here.
            return ocaGroup != null && exitOrders.Any(x => x.OcaGroup == ocaGroup);
        }
    }
}
