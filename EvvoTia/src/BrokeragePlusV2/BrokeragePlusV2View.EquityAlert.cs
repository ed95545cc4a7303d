using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The P&L alert of the equity curve: a level picked on the curve (or typed), on today's or
    /// the total P&L of the accounts the curve showed then. While ver2 is open the refresh tick
    /// checks it, and the first crossing is told to the journal, the tickers, a sound and a
    /// toast. A Today alert arms again on the next trading day.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private const string EquityMeasureToday = "Today";
        private const string EquityMeasureTotal = "Total";

        /// <summary>A level picked on a curve: the alert watches that curve's measure and accounts.</summary>
        private void EquityAlertPicked(EquityCurvePane pane, double level)
        {
            if (pane == null)
                return;
            List<AccountRowViewModel> shown = EquityAlertAccountsOf(pane);
            string measure = pane.ShowTotal ? EquityMeasureTotal : EquityMeasureToday;
            double now = EquityAlertValue(measure, shown);
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.EquityAlertSet = true;
            settings.EquityAlertLevel = level;
            settings.EquityAlertAbove = level > now;
            settings.EquityAlertMeasure = measure;
            settings.EquityAlertAccounts = string.Join("\n", shown.Select(a => a.Name));
            settings.EquityAlertFired = false;
            settings.EquityAlertArmedFor = TodayKey();
            settings.Save();
            UpdateEquityCurves();
        }

        /// <summary>The menu item that sets the alert by typing the level.</summary>
        private void OpenEquityAlert(Popup popup, EquityCurvePane curve)
        {
            if (popup != null)
                popup.IsOpen = false;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            string typed = PromptForText("P&L alert",
                "Tell me when " + (curve?.ShowTotal == true ? "total" : "today's") + " P&L reaches (dollars, minus for a loss):",
                settings.EquityAlertSet ? settings.EquityAlertLevel.ToString("0.##", CultureInfo.CurrentCulture) : "");
            double level;
            if (string.IsNullOrWhiteSpace(typed)
                || !double.TryParse(typed.Replace("$", "").Replace(",", ""), NumberStyles.Float, CultureInfo.CurrentCulture, out level))
                return;
            EquityAlertPicked(curve, level);
        }

        private void ClearEquityAlert(Popup popup)
        {
            if (popup != null)
                popup.IsOpen = false;
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.EquityAlertSet = false;
            settings.EquityAlertFired = false;
            settings.Save();
            UpdateEquityCurves();
        }

        private static string EquityAlertMenuLabel()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            if (!settings.EquityAlertSet)
                return "Set a P&L alert…";
            return "P&L alert: " + (settings.EquityAlertAbove ? "above " : "below ") + MoneyText(settings.EquityAlertLevel)
                + (settings.EquityAlertFired ? " (went off)" : "") + "…";
        }

        /// <summary>The alert's line is drawn on curves that show the measure it watches.</summary>
        private static void ApplyEquityAlertLine(EquityCurvePane curve)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            string measure = curve.ShowTotal ? EquityMeasureTotal : EquityMeasureToday;
            curve.Chart.AlertLevel = settings.EquityAlertSet && settings.EquityAlertMeasure == measure
                ? settings.EquityAlertLevel : (double?)null;
        }

        /// <summary>Checked on every refresh tick.</summary>
        private void CheckEquityAlert()
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            if (!settings.EquityAlertSet || _robot == null)
                return;
            string today = TodayKey();
            if (settings.EquityAlertArmedFor != today && settings.EquityAlertMeasure == EquityMeasureToday)
            {
                // A new trading day: today's P&L starts again, so the alert can go off again.
                settings.EquityAlertArmedFor = today;
                settings.EquityAlertFired = false;
                settings.Save();
            }
            if (settings.EquityAlertFired)
                return;
            var names = new HashSet<string>((settings.EquityAlertAccounts ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            List<AccountRowViewModel> accounts = Accounts.Where(a => names.Contains(a.Name)).ToList();
            if (accounts.Count == 0)
                return;
            double value = EquityAlertValue(settings.EquityAlertMeasure, accounts);
            bool crossed = settings.EquityAlertAbove ? value >= settings.EquityAlertLevel : value <= settings.EquityAlertLevel;
            if (!crossed)
                return;
            settings.EquityAlertFired = true;
            settings.Save();
            bool good = settings.EquityAlertAbove;
            string heading = (settings.EquityAlertMeasure == EquityMeasureTotal ? "Total" : "Today's") + " P&L " + (good ? "reached " : "fell to ")
                + MoneyText(settings.EquityAlertLevel);
            string body = heading + " - it is " + MoneyText(value) + " now, on "
                + string.Join(", ", accounts.Select(a => a.ShownName)) + ".";
            foreach (IEquityAlertNotifier notifier in new IEquityAlertNotifier[]
                { new JournalNotifier(this), new TickerNotifier(this), new SoundNotifier(), new ToastNotifier(this) })
            {
                try { notifier.Notify(heading, body, good); }
                catch (Exception e) { e.ToString(); }
            }
        }

        private List<AccountRowViewModel> EquityAlertAccountsOf(EquityCurvePane pane)
        {
            AccountRowViewModel own = pane.AccountOverride == null ? null : Accounts.FirstOrDefault(a => a.Name == pane.AccountOverride);
            return own != null ? new List<AccountRowViewModel> { own } : AccountsForPositionsInstance(_equityCurveTrackedInstanceId);
        }

        /// <summary>Today's P&L (the accounts' own Today) or the total of their positions' P&L.</summary>
        private double EquityAlertValue(string measure, List<AccountRowViewModel> accounts)
        {
            if (measure != EquityMeasureTotal)
                return accounts.Sum(a => a.Today);
            var models = new HashSet<Account>(accounts.Select(a => a.Model));
            return (double)_robot.PositionsList.ToList().Where(p => models.Contains(p.Account))
                .Sum(p => p.UnrealizedProfit.GetValueOrDefault() + p.RealizedProfit);
        }

        private static string TodayKey()
        {
            return TradingSession.Current(CyleNia.MiscSupport.ServerFormats.Now).Open.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string MoneyText(double value)
        {
            return (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("N0", CultureInfo.InvariantCulture);
        }
    }
}
