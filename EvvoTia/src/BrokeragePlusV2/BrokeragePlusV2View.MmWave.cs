using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Money Machine settings' TI Wave section (the sentence, the in/out band choosers, the
    /// fine-tune fields and the style presets) and the commit that saves a change made to the
    /// settings as a whole.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// The settings a running session takes as they change (the fields marked Live); every
        /// other setting is copied onto a position as it opens or read once at the start, so it
        /// waits for the next start.
        /// </summary>
        private static readonly HashSet<string> LiveSessionSettings = new HashSet<string>
        {
            "MaxSymbolPositions", "EntrySymbolPositions", "EntryCutoffTime",
            "TradeWaveExcludeDistanceAboveTopPercent", "TradeWaveExcludeDistanceBetweenBands", "TradeWaveReentryTimeoutMinutes",
            "ExitPositionsOnStop", "AutoAddManualPositions", "DailyLossCheckDollars", "DailyLossHardStopDollars"
        };

        private TextBlock _mmWaveSentence;
        private TextBlock _mmWaveLiveNote;
        private ComboBox _mmWaveIn;
        private ComboBox _mmWaveOut;
        private bool _mmWaveLoading;

        /// <summary>
        /// Makes a change to the saved Money Machine settings, saves them, hands the Live fields
        /// to running sessions, and shows the result in the form.
        /// </summary>
        private void CommitWaveSettings(Action<MoneyMachineSettingsClass> change)
        {
            var settings = Ver2MoneyMachineSettingsOrDefaults;
            change?.Invoke(settings);
            BrokeragePlusV2Settings.Instance.MmSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            BrokeragePlusV2Settings.Instance.Save();
            if (!_mmHeroWriting)
            {
                foreach (var live in Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                {
                    if (live?.MoneyMachineSettings == null) continue;
                    foreach (string name in LiveSessionSettings)
                    {
                        var info = typeof(MoneyMachineSettingsClass).GetProperty(name);
                        if (info != null && info.CanWrite) info.SetValue(live.MoneyMachineSettings, info.GetValue(settings));
                    }
                }
            }
            LoadSessionSettings();
        }

        /// <summary>Sets every wave setting to a preset style.</summary>
        private void ApplyWaveStyle(TradeWaveStyle style)
        {
            CommitWaveSettings(s => TradeWavePlan.Apply(style, s));
        }

        /// <summary>What the wave will do, in one sentence.</summary>
        private FrameworkElement MmWaveSentence()
        {
            _mmWaveSentence = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            _mmWaveSentence.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            return _mmWaveSentence;
        }

        /// <summary>Shown while a session runs: which wave changes reach it now.</summary>
        private FrameworkElement MmWaveLiveNote()
        {
            _mmWaveLiveNote = new TextBlock
            {
                FontSize = 10.5,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8),
                Visibility = Visibility.Collapsed,
                Text = "A session is running: it keeps the candles and bands it started with. The fields marked Live reach it now; the rest apply at the next Start."
            };
            _mmWaveLiveNote.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            return _mmWaveLiveNote;
        }

        /// <summary>The edge of the wave a candle must close through to enter (or, for the out
        /// chooser, to exit); picking one edge turns the other off.</summary>
        private FrameworkElement MmWaveBand(bool entry, string label, string help)
        {
            var combo = new ComboBox { Width = 92, VerticalAlignment = VerticalAlignment.Center, ToolTip = help };
            combo.Items.Add(WaveBand.Top.ToString());
            combo.Items.Add(WaveBand.Bottom.ToString());
            MmDressInput(combo);
            combo.SelectionChanged += (s, e) =>
            {
                if (_mmWaveLoading || _loadingSessionFields) return;
                WaveBand band;
                if (!Enum.TryParse(combo.SelectedItem as string, out band)) return;
                CommitWaveSettings(settings =>
                {
                    if (entry) TradeWavePlan.SetEntryBand(settings, band);
                    else TradeWavePlan.SetExitBand(settings, band);
                });
            };
            if (entry) _mmWaveIn = combo; else _mmWaveOut = combo;
            return MmFieldRow(label, help, combo);
        }

        /// <summary>The raw wave fields, folded away under "Fine tune".</summary>
        private FrameworkElement MmWaveFineTune(params FrameworkElement[] fields)
        {
            var body = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
            foreach (FrameworkElement field in fields) body.Children.Add(field);
            var expander = new Expander { Header = "Fine tune", IsExpanded = false, Content = body, Margin = new Thickness(0, 4, 0, 0) };
            expander.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            return expander;
        }

        /// <summary>Shows the settings' wave: the sentence, the chosen edges (blank where both
        /// or neither are set), the preset they match and whether a running session is told.</summary>
        private void UpdateWaveSection(MoneyMachineSettingsClass settings)
        {
            if (settings == null) return;
            if (_mmWaveSentence != null) _mmWaveSentence.Text = TradeWavePlan.Sentence(settings);
            _mmWaveLoading = true;
            try
            {
                if (_mmWaveIn != null) _mmWaveIn.SelectedItem = TradeWavePlan.EntryBand(settings)?.ToString();
                if (_mmWaveOut != null) _mmWaveOut.SelectedItem = TradeWavePlan.ExitBand(settings)?.ToString();
            }
            finally { _mmWaveLoading = false; }
            TradeWaveStyle style = TradeWavePlan.StyleOf(settings);
            foreach (var pair in _mmWaveStyleButtons)
                pair.Value.SetResourceReference(Control.BackgroundProperty, pair.Key == style ? "AccentBrushSelect" : "ButtonFillBrush");
            if (_mmWaveTag != null) _mmWaveTag.Text = TradeWaveStyle.Custom == style ? "custom" : "";
            if (_mmWaveLiveNote != null)
            {
                bool running = false;
                foreach (var live in Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                    running |= live != null && live.AutoTradingRunning && live.MoneyMachineSettings != null && live.MoneyMachineSettings.UseTradeWave;
                _mmWaveLiveNote.Visibility = running ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
