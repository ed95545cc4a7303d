using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// One broker as a row in the taskbar's strip: its name, live connection state, and
    /// a Connect/Disconnect toggle.
    /// </summary>
    public class BrokerRowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public IBroker Model { get; }
        public string Name { get { return Model.Name(); } }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                // Notifications fire only on a real change. ActionText and CanToggle are derived
                // from this, so they are raised too.
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(ActionText));
                OnPropertyChanged(nameof(CanToggle));
            }
        }

        // Whether a connect attempt is already running, so the view can show a
        // "Connecting..." state and refuse a second click rather than queueing up two attempts.
        private bool _isConnecting;
        public bool IsConnecting
        {
            get { return _isConnecting; }
            private set
            {
                if (_isConnecting == value) return;
                // This mirrors IsConnected: both derived properties depend on this flag.
                _isConnecting = value;
                OnPropertyChanged(nameof(IsConnecting));
                OnPropertyChanged(nameof(ActionText));
                OnPropertyChanged(nameof(CanToggle));
            }
        }

        /// <summary>
        /// SimBroker shows as an always-on indicator rather than a normal connect
        /// target. Keyed off the broker's internal code.
        /// </summary>
        public bool IsSim { get { return SimAlwaysOn.IsSim(Model.InternalCode()); } }

        public string ActionText
        {
            get
            {
                if (IsConnecting) return "Connecting...";
                // "Always on" is checked before "Disconnect", so a connected SIM row never offers
                // a disconnect.
                if (IsConnected) return IsSim ? "Always on" : "Disconnect";
                return "Connect";
            }
        }

        // While an attempt is in flight, both directions are refused rather than queued;
        // a connected SIM row's own toggle stays refused too (it is always on).
        public bool CanToggle { get { return !IsConnecting && (!IsSim || !IsConnected); } }

        // Whether this broker ships its own preferences form. Computed once at
        // construction rather than per render. Defaults to false when the probe itself
        // fails, so a broker with a broken entry just gets no gear.
        public bool HasSettings { get; }
        /// <summary>
        /// Hidden, not Collapsed: the gear keeps its space, so rows with and without settings stay
        /// aligned.
        /// </summary>
        public Visibility SettingsVisibility { get { return HasSettings ? Visibility.Visible : Visibility.Hidden; } }
        public string SettingsToolTip { get { return Name + " settings"; } }

        public BrokerRowViewModel(IBroker model)
        {
            Model = model;
            // The initial state is read once here. Later changes arrive only through Refresh.
            _isConnected = model.IsConnected();
            try
            {
                HasSettings = model.HasSettings();
            }
            catch (Exception ex)
            {
                // A broker whose probe throws simply gets no gear; one unusual entry
                // must never stop the rest from showing.
                ex.ToString();
                HasSettings = false;
            }
        }

        // The one-line connection summary. The connected count is passed separately
        // from the brokers still connecting, because the two differ in general.
        public static string PillText(int connected, IList<string> connecting, bool simComing)
        {
            // A null list is treated as no brokers connecting.
            var connecting_count = connecting != null ? connecting.Count : 0;
            // Precedence is: any connecting, then any connected, then the SIM case. For example,
            // (2, ["A"], false) gives "Connecting to A…", and (2, [], false) gives "Connected · 2
            // brokers".
            if (connecting_count == 1) return "Connecting to " + connecting[0] + "…";
            if (connecting_count > 1) return "Connecting to " + connecting_count + " brokers…";
            if (connected > 0) return "Connected · " + connected + (connected == 1 ? " broker" : " brokers");
            return simComing ? "Connecting…" : "Disconnected";
        }

        /// <summary>Opens this broker's own preferences form, if it has one (see
        /// <see cref="HasSettings"/>). An exception from the broker is swallowed, so a
        /// settings form that cannot open does not take the taskbar strip down with it.</summary>
        public void OpenSettings()
        {
            // This guard uses the value cached at construction. The broker is not probed again.
            if (!HasSettings) return;
            try
            {
                Model.ShowSettings();
            }
            catch (Exception ex)
            {
                // A misbehaving broker's own settings entry point is never the
                // plugin's problem to die on; the user can simply try again.
                ex.ToString();
            }
        }

        public void Refresh()
        {
            // Both flags are re-read from their sources, so the setters notify only what actually
            // moved.
            IsConnected = Model.IsConnected();
            // IsConnecting mirrors the engine's set of attempts still in flight.
            IsConnecting = BrokeragePlusV2Engine.Existing?.IsConnecting(Model) ?? false;
        }

        public void Toggle()
        {
            // Defensive only: the control disables this while an attempt is in flight, so
            // this should be unreachable there, but never let a connect/disconnect queue
            // up behind one that has not finished.
            if (IsConnecting) return;

            if (IsConnected)
            {
                // A connected SIM row cannot be disconnected from here, whatever CanToggle says.
                if (IsSim) return;

                var engine = BrokeragePlusV2Engine.Existing;
                // The engine path is preferred when it exists. Model.Disconnect is called directly
                // only when no engine is running.
                if (engine != null) engine.DisconnectByUser(Model);
                else Model.Disconnect();
                Refresh();
                return;
            }

            var activeEngine = BrokeragePlusV2Engine.Existing;
            if (activeEngine == null)
            {
                // Without an engine, the connect runs directly on this call, not in the
                // background.
                Model.Connect();
                Refresh();
                return;
            }

            // Always the background path when the engine is running.
            activeEngine.BeginConnect(Model);
            // This runs right after BeginConnect so the row can pick up the in-flight state from
            // the engine.
            Refresh();
        }
    }

    /// <summary>
    /// Aggregate figures for the Summary tab, recomputed once per refresh rather than per
    /// render. Closed positions are included: they are part of the day's outcome.
    /// </summary>
    public class SummaryStats : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void RaiseAll()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        // What a figure with nothing behind it shows instead of 0 or $0.00, which are
        // real values this card also produces.
        private const string None = "—";

        public double ProfitLong { get; private set; }
        public double ProfitShort { get; private set; }
        /// <summary>Long + short.</summary>
        public double ProfitTotal { get; private set; }

        // Profit split into what is still open and what is closed, by side.
        public double OpenProfitLong { get; private set; }
        public double OpenProfitShort { get; private set; }
        public double OpenProfitTotal { get; private set; }
        public double ClosedProfitLong { get; private set; }
        public double ClosedProfitShort { get; private set; }
        public double ClosedProfitTotal { get; private set; }

        /// <summary>Absolute exposure in dollars of the positions still open, by the side
        /// of the most recent fill.</summary>
        public decimal ExposureLong { get; private set; }
        public decimal ExposureShort { get; private set; }
        public decimal ExposureTotal { get; private set; }

        /// <summary>Positions and shares traded today, by the side of the most recent fill.</summary>
        public int TradesTakenLong { get; private set; }
        public int TradesTakenShort { get; private set; }
        public int TradesTakenTotal { get; private set; }
        public decimal SharesTradedLong { get; private set; }
        public decimal SharesTradedShort { get; private set; }
        public decimal SharesTradedTotal { get; private set; }

        public int OpenPositions { get; private set; }
        public decimal SharesOpen { get; private set; }

        public string ProfitFactorText { get; private set; } = None;
        public string WinRateText { get; private set; } = None;
        public string AvgWinLossText { get; private set; } = None + " / " + None;
        public string ExposureText { get; private set; } = "$0 / $0";
        public double ProfitFactorTone { get; private set; }
        public double WinRateTone { get; private set; }

        /// <param name="positions">The positions to summarise. Re-enumerated on every
        /// refresh rather than cached.</param>
        public void Recompute(System.Collections.Generic.IEnumerable<Position> positions)
        {
            // Every total starts from zero on each call. Nothing is carried over from the previous
            // refresh.
            double profitLong = 0, profitShort = 0;
            double openProfitLong = 0, openProfitShort = 0, closedProfitLong = 0, closedProfitShort = 0;
            decimal exposureLong = 0, exposureShort = 0;
            decimal signedExposureLong = 0, signedExposureShort = 0;
            int tradesTakenLong = 0, tradesTakenShort = 0;
            decimal sharesTradedLong = 0, sharesTradedShort = 0;
            int openPositions = 0, openCount = 0;
            decimal sharesOpen = 0;
            decimal grossWin = 0, grossLoss = 0;
            int winnerCount = 0, loserCount = 0;

            foreach (var position in positions)
            {
                // Flat positions add zero here, so this sums only the absolute shares still held.
                sharesOpen += System.Math.Abs(position.Shares);
                if (position.Shares > 0)
                {
                    openPositions++;
                    signedExposureLong += position.Exposure;
                }
                else if (position.Shares < 0)
                {
                    openPositions++;
                    signedExposureShort += position.Exposure;
                }

                // Despite its name, this counts every position, closed ones included. It is the
                // win-rate denominator.
                openCount++;
                var total = position.RealizedProfit + (position.UnrealizedProfit ?? 0);
                // A total of exactly zero counts as a loss, so it lowers the win rate and adds to
                // loserCount.
                if (total > 0) { grossWin += total; winnerCount++; }
                else { grossLoss += total; loserCount++; }

                // The side comes from the most recent fill. A zero or negative MostRecentShares
                // counts as short.
                var isLong = position.MostRecentShares > 0;
                var p = (double)BrokeragePlusV2Engine.SessionTodayProfit(position);
                if (isLong) profitLong += p; else profitShort += p;

                // A flat position's profit is booked as closed. Otherwise it is booked as open on
                // its side.
                if (position.Shares == 0)
                {
                    if (isLong) closedProfitLong += p; else closedProfitShort += p;
                }
                else if (isLong)
                {
                    openProfitLong += p;
                }
                else
                {
                    openProfitShort += p;
                }

                if (position.Shares != 0)
                {
                    // AbsExposure feeds the per-side totals, while the signed Exposure feeds
                    // ExposureText. The two can differ.
                    if (isLong) exposureLong += position.AbsExposure;
                    else exposureShort += position.AbsExposure;
                }

                // Every position counts as one trade taken, on its most-recent-fill side.
                if (isLong) tradesTakenLong++; else tradesTakenShort++;
                var shares = position.SharesTraded;
                if (isLong) sharesTradedLong += shares; else sharesTradedShort += shares;
            }

            ProfitLong = profitLong;
            ProfitShort = profitShort;
            ProfitTotal = profitLong + profitShort;
            OpenProfitLong = openProfitLong;
            OpenProfitShort = openProfitShort;
            OpenProfitTotal = openProfitLong + openProfitShort;
            ClosedProfitLong = closedProfitLong;
            ClosedProfitShort = closedProfitShort;
            ClosedProfitTotal = closedProfitLong + closedProfitShort;
            ExposureLong = exposureLong;
            ExposureShort = exposureShort;
            ExposureTotal = exposureLong + exposureShort;
            TradesTakenLong = tradesTakenLong;
            TradesTakenShort = tradesTakenShort;
            TradesTakenTotal = tradesTakenLong + tradesTakenShort;
            SharesTradedLong = sharesTradedLong;
            SharesTradedShort = sharesTradedShort;
            SharesTradedTotal = sharesTradedLong + sharesTradedShort;

            // For example, 3 winners out of 4 positions gives 75.0% and a tone of 25.
            var winRate = openCount > 0 ? (double)winnerCount / openCount * 100 : 0;
            WinRateText = openCount > 0 ? winRate.ToString("N1") + "%" : None;
            // Tone is relative to 50%, not 0: at exactly a coin-flip a gradient centred on
            // zero would paint every such card red even though it is perfectly neutral.
            WinRateTone = openCount > 0 ? winRate - 50 : 0;
            var absLoss = Math.Abs(grossLoss);
            // A profit factor over zero losses is unbounded; "MAX" is shown instead.
            if (absLoss > 0)
            {
                // For example, grossWin 300 and grossLoss -100 gives "3.00" with a tone of 2. A
                // factor of 1 gives a tone of 0.
                var profitFactor = grossWin / absLoss;
                ProfitFactorText = profitFactor.ToString("N2");
                ProfitFactorTone = (double)(profitFactor - 1); // positive only when winners out-earned the losers
            }
            else
            {
                ProfitFactorText = grossWin > 0 ? "MAX" : None;
                // With no losses, MAX gets a fixed positive tone of 1. With no wins either, the
                // tone is neutral.
                ProfitFactorTone = grossWin > 0 ? 1 : 0;
            }

            var avgWin = winnerCount > 0 ? grossWin / winnerCount : 0;
            // grossLoss is zero or negative, so avgLoss is never positive and prints with the
            // minus glyph.
            var avgLoss = loserCount > 0 ? grossLoss / loserCount : 0;
            AvgWinLossText = (winnerCount > 0 ? Dollars(avgWin) : None) + " / " + (loserCount > 0 ? Dollars(avgLoss) : None);

            // The short side is shown as an absolute amount. For example, long 12000 and short
            // -3500 gives "$12,000 / $3,500".
            ExposureText = signedExposureLong.ToString("$#,0") + " / " + Math.Abs(signedExposureShort).ToString("$#,0");

            OpenPositions = openPositions;
            SharesOpen = sharesOpen;
            // A single empty-name notification tells bindings that every property may have
            // changed.
            RaiseAll();
        }

        // "$916.50" and "−$297.00": a currency's minus glyph, uncoloured.
        private static string Dollars(decimal value)
        {
            // The third section covers zero, so a value of zero never prints as negative.
            return value.ToString("$#,0.00;−$#,0.00;$0.00");
        }
    }
}
