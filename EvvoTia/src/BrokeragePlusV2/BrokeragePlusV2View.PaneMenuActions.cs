/*
 * Carries out pane-menu choices: adding a hand-entered position to an account, racing a positions
 * pane's tab, and the focus chart's pin, follow and drawing switches. Each action first closes the
 * popup it came from, so a dialog or redraw it starts does not open under the menu. Adding a
 * position gathers accounts from the robot, keeps those whose broker has one fixed code, lets the
 * dialog pick one, and hands the result to that account's own broker. Each focus chart row reads
 * the pane's flag when the rows are built; a toggle writes the opposite of that value, saves the
 * seed and the dock layout, then reapplies the overlays, the controls and the drawing, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvvoTia.AddPositionV2;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Actions of the pane menus: add a manual position, race the tab, and the focus
    /// chart's pin, follow and overlay switches.</summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// The Add a Position dialog on the paper accounts, the pane's chosen accounts offered
        /// first; the position it returns is added by the account's paper broker.
        /// </summary>
        private void AddManualPositionFromMenu(Popup popup, PaneInstance instance)
        {
            // A null popup is skipped, so the action still runs when there is no menu to close.
            if (popup != null) popup.IsOpen = false;
            // Without a robot there are no accounts to offer, so no dialog opens.
            if (_robot == null) return;
            // Copies the account list first, then keeps only accounts whose broker reports the
            // internal code "PAP"; null accounts and accounts without a broker are dropped.
            List<Account> paper = _robot.AccountsList.ToList()
                .Where(a => a?.Broker != null && a.Broker.InternalCode() == "PAP").ToList();
            ExtraPositionsPane pane;
            // Null when there is no instance, no positions pane under its id, or no selection;
            // otherwise the offered accounts whose Name the pane has selected. For example, a pane
            // with {A, C} selected and offered accounts {A, B} gives {A}, and a selection matching
            // none gives an empty list rather than null.
            List<Account> preferred = instance != null && _extraPositionsPanes.TryGetValue(instance.InstanceId, out pane) && pane.SelectedAccounts != null
                ? paper.Where(a => pane.SelectedAccounts.Contains(a.Name)).ToList()
                : null;
            AddPositionResult added = AddPositionDialog.Show(paper, preferred, OwnerWindow);
            // A cancelled dialog, or a result without an account or broker, adds nothing.
            if (added?.Account?.Broker == null) return;
            added.Account.Broker.AddPosition(added.Account, added.Symbol, added.EntryPrice, added.EntryDate, added.IsLong, added.Shares);
        }

        /// <summary>
        /// Closes the menu, then races the given pane's tab; the pane is passed on as given.
        /// </summary>
        private void RaceThisTabFromMenu(Popup popup, ExtraPositionsPane pane)
        {
            if (popup != null) popup.IsOpen = false;
            RaceThisTab(pane);
        }

        /// <summary>The focus chart's menu rows: pin to its symbol, follow linked symbols, and the
        /// overlays and sessions it draws.</summary>
        private void AppendFocusChartActions(StackPanel list, Popup popup, PaneInstance instance)
        {
            FocusChartPane pane;
            // An instance with no id is looked up under an empty key instead of null; with no
            // focus chart for the instance, no rows are added at all.
            if (instance == null || !_focusCharts.TryGetValue(instance.InstanceId ?? "", out pane)) return;

            // Checked rows start with a tick and two spaces, unchecked rows with five spaces, so
            // the labels roughly line up in one column.
            void Row(string label, bool on, Action act, string tip)
            {
                var button = new Button { Content = (on ? "✓  " : "     ") + label, Style = (Style)FindResource("MenuRow"), ToolTip = tip };
                // The menu closes first, so an action that opens something starts without it.
                button.Click += (s, e) => { popup.IsOpen = false; act(); };
                list.Children.Add(button);
            }

            // The captured on is the flag's value when the rows were built, so set(!on) flips it
            // relative to the tick the user saw.
            void Toggle(string label, bool on, Action<bool> set, string tip)
            {
                Row(label, on, () =>
                {
                    set(!on);
                    SaveAsSeed(pane);
                    SaveDockLayout();
                    ApplyFocusOverlays(pane);
                    UpdateFocusControls(pane);
                    DrawFocusChart(pane);
                }, tip);
            }

            // The label names the pane's symbol, or says "this symbol" while the pane has none
            // yet.
            Row("Pin to " + (string.IsNullOrEmpty(pane.Symbol) ? "this symbol" : pane.Symbol), pane.Pinned, () =>
            {
                pane.Pinned = !pane.Pinned;
                // Pinning and following linked symbols exclude each other.
                if (pane.Pinned) pane.FollowLinkedSymbols = false;
                // Unpinning, or pinning a chart with no symbol yet, points the chart at the
                // current detail symbol and account, so a pin with no symbol takes on the current
                // selection.
                if (!pane.Pinned || string.IsNullOrEmpty(pane.Symbol))
                    PointFocusChart(pane, _detailSymbol, _detailAccount);
                UpdateFocusControls(pane);
                SaveDockLayout();
                // Unlike the drawing toggles below, pin and follow rebuild the whole dock layout
                // instead of redrawing only this chart.
                RebuildDockLayout();
            }, "Keep this chart on its symbol whatever is selected");
            Row("Follow linked symbols", pane.FollowLinkedSymbols, () =>
            {
                pane.FollowLinkedSymbols = !pane.FollowLinkedSymbols;
                // Following clears the pin, the mirror of what pinning does to following.
                if (pane.FollowLinkedSymbols) pane.Pinned = false;
                SaveDockLayout();
                RebuildDockLayout();
            }, "Show the symbol the linked windows point at");
            // Separators set the drawing toggles apart from pin and follow and from whatever rows
            // come after.
            list.Children.Add(new Separator());
            Toggle("Value area", pane.ShowValueArea, v => pane.ShowValueArea = v, "Where most of the volume traded");
            Toggle("Value area by time", pane.ValueAreaByTime, v => pane.ValueAreaByTime = v, "Weigh the value area by time spent at each price");
            Toggle("Value area for the session", pane.ValueAreaSession, v => pane.ValueAreaSession = v, "The value area of the whole session rather than the candles shown");
            Toggle("Regression line", pane.ShowRegression, v => pane.ShowRegression = v, "The trend line through the candles");
            Toggle("VWAP", pane.ShowVwap, v => pane.ShowVwap = v, "The volume-weighted average price");
            Toggle("Show premarket", pane.ShowPremarket, v => pane.ShowPremarket = v, "Candles before the open");
            Toggle("Show postmarket", pane.ShowPostmarket, v => pane.ShowPostmarket = v, "Candles after the close");
            list.Children.Add(new Separator());
        }
    }
}
