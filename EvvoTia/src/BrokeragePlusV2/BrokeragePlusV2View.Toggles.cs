using System.Windows;
using System.Windows.Controls.Primitives;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>The on/off items of the panes' menus.</summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>Money with cents or in whole dollars, everywhere in the view.</summary>
        private void ToggleShowCents(Popup popup)
        {
            if (popup != null)
                popup.IsOpen = false;
            SetShowCents(!MoneyConverter.ShowCents);
            UpdateEquityCurves();
        }

        /// <summary>
        /// Keeps the premarket on a curve (an equity curve's own choice, saved as the default for
        /// new curves) or on the P&L detail chart; <paramref name="on"/> is what the menu showed.
        /// </summary>
        private void ToggleShowPremarket(Popup popup, bool equity, EquityCurvePane curve, BrokeragePlusV2Settings settings, bool on)
        {
            if (popup != null)
                popup.IsOpen = false;
            if (equity)
            {
                settings.EquityCurveShowPremarket = !on;
                if (curve != null)
                {
                    curve.ShowPremarket = !on;
                    UpdateEquityCurve(curve);
                }
                SaveDockLayout();
            }
            else
            {
                settings.PnlDetailShowPremarket = !on;
                UpdatePnlDetailChart();
            }
            settings.Save();
        }

        /// <summary>Shows or hides a positions pane's Rapid bar; the choice is kept with the pane.</summary>
        private void ToggleRapidBar(Popup popup, ExtraPositionsPane pane)
        {
            if (popup != null)
                popup.IsOpen = false;
            pane.RapidVisible = !pane.RapidVisible;
            if (pane.RapidBar != null)
                pane.RapidBar.Visibility = pane.RapidVisible ? Visibility.Visible : Visibility.Collapsed;
            SaveDockLayout();
        }

        /// <summary>
        /// Makes every grid read its rows again, so cells whose colour or text comes through a
        /// converter (P&L colours, money with or without cents) follow a theme or format change.
        /// </summary>
        private void RefreshConverterBindings()
        {
            foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
            {
                pane.Grid?.Items.Refresh();
                pane.ClosedGrid?.Items.Refresh();
            }
            accountsGrid?.Items.Refresh();
            _strategiesGrid?.Items.Refresh();
            foreach (AccountRowViewModel account in Accounts)
                account.RaiseAll();
        }
    }
}
