using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Money Machine pane's entry-order fields (order type, limit offset, how long a limit
    /// stays, the smart entry's spread and follow time, time in force) and the routine that
    /// saves them into the ver2 settings the sessions read.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private FrameworkElement _mmOffsetRow;
        private FrameworkElement _mmActiveRow;
        private FrameworkElement _mmSpreadRow;
        private FrameworkElement _mmFollowRow;

        /// <summary>The entry-order rows, filled from the saved settings.</summary>
        private IEnumerable<FrameworkElement> BuildMoneyMachineEntryFields()
        {
            var settings = BrokeragePlusV2Settings.Instance;
            var offset = new StackPanel { Orientation = Orientation.Horizontal };
            _mmLoading = true;
            try
            {
                _mmOrderType = new ComboBox { Width = RowFieldWidth, VerticalAlignment = VerticalAlignment.Center };
                foreach (string type in new[] { "Smart", "Market", "Limit" }) _mmOrderType.Items.Add(type);
                _mmOrderType.SelectedItem = settings.MmEntryOrderType ?? "Smart";
                if (_mmOrderType.SelectedItem == null) _mmOrderType.SelectedItem = "Smart";
                MmDressInput(_mmOrderType);
                _mmOrderType.SelectionChanged += (s, e) => ApplyMoneyMachineEntrySettings();

                _mmOffset = EntryBox(settings.MmEntryLimitOffset.ToString("0.##", CultureInfo.CurrentCulture), 80);
                _mmOffsetUnits = new ComboBox { Width = 90, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                _mmOffsetUnits.Items.Add(OffsetDollars);
                _mmOffsetUnits.Items.Add(OffsetPercent);
                _mmOffsetUnits.SelectedItem = settings.MmEntryLimitOffsetIsPercent ? OffsetPercent : OffsetDollars;
                MmDressInput(_mmOffsetUnits);
                _mmOffsetUnits.SelectionChanged += (s, e) => ApplyMoneyMachineEntrySettings();
                offset.Children.Add(_mmOffset);
                offset.Children.Add(_mmOffsetUnits);

                _mmActiveSeconds = EntryBox(settings.MmEntryLimitActiveSeconds.ToString(CultureInfo.CurrentCulture), 80);
                _mmMaxSpread = EntryBox(settings.MmEntryMaxSpreadDollars.ToString("0.00", CultureInfo.CurrentCulture), 80);
                _mmFollowMinutes = EntryBox(settings.MmEntryFollowMinutes.ToString(CultureInfo.CurrentCulture), 80);
                _mmTif = EntryBox(_mmTif?.Text ?? "DAY", 80);
            }
            finally { _mmLoading = false; }

            var rows = new List<FrameworkElement>
            {
                MmFieldRow("Entry order", "Smart works a limit at the bid and follows it; Market takes the offer; Limit rests at the price the offset gives.", _mmOrderType),
                (_mmOffsetRow = MmFieldRow("Limit offset", "How far from the price the limit sits, in dollars or percent.", offset)),
                (_mmActiveRow = MmFieldRow("Limit stays (sec)", "How long an unfilled entry limit is left working before it is cancelled.", _mmActiveSeconds)),
                (_mmSpreadRow = MmFieldRow("Widest spread ($)", "The smart entry does not enter while the spread is wider than this.", _mmMaxSpread)),
                (_mmFollowRow = MmFieldRow("Follow the bid (min)", "How long the smart entry keeps following the bid before it gives up.", _mmFollowMinutes)),
                MmFieldRow("Time in force", "The entry order's time in force, DAY when empty.", _mmTif)
            };
            ShowEntryRowsFor(_mmOrderType.SelectedItem as string);
            return rows;

            TextBox EntryBox(string text, double width)
            {
                var box = new TextBox { Text = text, Width = width, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
                MmDressInput(box);
                box.LostFocus += (s, e) => ApplyMoneyMachineEntrySettings();
                box.KeyDown += (s, e) =>
                {
                    if (System.Windows.Input.Key.Enter == e.Key || System.Windows.Input.Key.Return == e.Key)
                        ApplyMoneyMachineEntrySettings();
                };
                return box;
            }
        }

        /// <summary>Shows the rows that the order type uses: the offset and the limit's time for a
        /// limit, the spread and follow time for the smart entry.</summary>
        private void ShowEntryRowsFor(string orderType)
        {
            bool limit = "Limit" == orderType;
            bool smart = "Smart" == orderType || string.IsNullOrEmpty(orderType);
            if (_mmOffsetRow != null) _mmOffsetRow.Visibility = limit ? Visibility.Visible : Visibility.Collapsed;
            if (_mmActiveRow != null) _mmActiveRow.Visibility = limit ? Visibility.Visible : Visibility.Collapsed;
            if (_mmSpreadRow != null) _mmSpreadRow.Visibility = smart ? Visibility.Visible : Visibility.Collapsed;
            if (_mmFollowRow != null) _mmFollowRow.Visibility = smart ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Saves what the entry fields hold. A field that does not read as a number keeps its
        /// saved value; the follow time is kept between 1 and 240 minutes and the limit's time
        /// above zero. Nothing is saved while the fields are being filled from code.
        /// </summary>
        private void ApplyMoneyMachineEntrySettings()
        {
            if (_mmLoading || _mmOrderType == null) return;
            var settings = BrokeragePlusV2Settings.Instance;
            string orderType = _mmOrderType.SelectedItem as string ?? "Smart";
            settings.MmEntryOrderType = orderType;
            decimal number;
            int whole;
            if (_mmOffset != null && decimal.TryParse(_mmOffset.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out number) && number >= 0)
                settings.MmEntryLimitOffset = number;
            if (_mmOffsetUnits != null)
                settings.MmEntryLimitOffsetIsPercent = OffsetPercent == (_mmOffsetUnits.SelectedItem as string);
            if (_mmActiveSeconds != null && int.TryParse(_mmActiveSeconds.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out whole) && whole > 0)
                settings.MmEntryLimitActiveSeconds = whole;
            if (_mmMaxSpread != null && decimal.TryParse(_mmMaxSpread.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out number) && number >= 0)
                settings.MmEntryMaxSpreadDollars = number;
            if (_mmFollowMinutes != null && int.TryParse(_mmFollowMinutes.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out whole))
                settings.MmEntryFollowMinutes = Math.Min(240, Math.Max(1, whole));
            settings.Save();
            ShowEntryRowsFor(orderType);
            UpdateMoneyMachineStartEnabled();
        }

        /// <summary>
        /// The stop cap: the largest stop percent a Money Machine order is placed with, whatever
        /// the stop source asks for. Zero is no cap; text that is not a number, or is negative,
        /// keeps the saved cap.
        /// </summary>
        private FrameworkElement BuildMoneyMachineStopCapField()
        {
            const string help = "The widest a stop may be, in percent from the entry, whatever the stop source asks for: a Smart Stop or a column wider than this is cut to it. Zero is no cap.";
            var box = new SpinnerBox
            {
                Width = 92,
                Step = 0.5,
                Minimum = 0,
                Decimals = 2,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = help,
                Text = BrokeragePlusV2Settings.Instance.MmMaxStopPercent.ToString("0.##", CultureInfo.CurrentCulture)
            };
            box.ValueChanged += (s, e) =>
            {
                bool rejected;
                decimal stored = BrokeragePlusV2Settings.Instance.MmMaxStopPercent;
                decimal cap = MoneyMachineStops.ReadCap(box.Text, stored, out rejected);
                if (rejected || cap == stored) return;
                BrokeragePlusV2Settings.Instance.MmMaxStopPercent = cap;
                BrokeragePlusV2Settings.Instance.Save();
                MmUpdateGroupValues(Ver2MoneyMachineSettingsOrDefaults);
            };
            return MmFieldRow("Stop no wider than (%)", help, box);
        }
    }
}
