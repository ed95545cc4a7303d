using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia;
using Newtonsoft.Json;
using Tests.RobotTrading;
using Tests.MoneyMachine;
using Xunit;

namespace Tests.MoneyMachineOpenMarket
{
    /// <summary>
    /// The Money Machine settings as the positions grid's settings button opens them: a rule and
    /// a filter are picked and values typed into the form's own controls, "Save As New" stores
    /// them as a profile on the data-server stand-in and in the grid's settings, and the form
    /// opened again shows them. The form takes start times from the open to 7 PM of the session
    /// under way (before the pre-market that is the day before), so these run with the clock in
    /// market hours.
    /// </summary>
    public class MoneyMachineSettingsFormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own grid helper,
        /// released in Dispose.
        /// </summary>
        private readonly MoneyMachineGrid _mm = new MoneyMachineGrid();

        public void Dispose()
        {
            _mm.Dispose();
        }

        /// <summary>
        /// Alias over MoneyMachineGrid.Control, so lookups inside the forms below read as
        /// Control&lt;T&gt;(form, name).
        /// </summary>
        private static T Control<T>(Form form, string name)
        {
            return MoneyMachineGrid.Control<T>(form, name);
        }

        [Fact]
        public void SettingsSavedAsAProfileComeBackInTheForm()
        {
            PositionsGrid grid = _mm.Grid;
            Button settingsButton = MoneyMachineGrid.Control<Button>(grid, "buttonMoneyMachineSettings");
            Assert.True(settingsButton.Enabled);
            // The user reaches the button: it lies inside each of its containers as they are laid out.
            Rectangle onScreen = settingsButton.Parent.RectangleToScreen(settingsButton.Bounds);
            // Walks every ancestor up to the top form; a button placed outside any of them by
            // layout would be clipped and fail here.
            for (Control c = settingsButton.Parent; c != null; c = c.Parent)
                Assert.True(c.RectangleToScreen(c.ClientRectangle).Contains(onScreen), "the settings button " + onScreen + " lies outside " + c.Name + " " + c.RectangleToScreen(c.ClientRectangle));

            // Start and cutoff are taken from today's open so they fall inside the range the form
            // accepts; with an open of 9:30, start is 10:00 and cutoff 11:30.
            DateTime open = GuiEnvironment.GetMarketOpenLocalTime();
            DateTime start = open.AddMinutes(30);
            DateTime cutoff = open.AddHours(2);
            _mm.InSettingsForm(form =>
            {
                ComboBox strategy = Control<ComboBox>(form, "comboBoxStrategy");
                // Items are ComboBoxItem with the rule name in Tag; Single fails the test if
                // NewHighs is missing or listed twice, while the filter takes the first Price
                // item.
                strategy.SelectedItem = strategy.Items.Cast<ComboBoxItem>().Single(i => (string)i.Tag == "NewHighs");
                ComboBox filter = Control<ComboBox>(form, "comboBoxFilterCode");
                filter.SelectedItem = filter.Items.Cast<ComboBoxItem>().First(i => (string)i.Tag == "Price");
                Control<NumericUpDown>(form, "numericUpDownMaxSymbolPositions").Value = 4;
                Control<ComboBox>(form, "comboBoxPositionSizing").SelectedItem = "Shares";
                Control<NumericUpDown>(form, "numericUpDownPositionSize").Value = 250;
                Control<ComboBox>(form, "comboBoxTradeDirection").SelectedItem = "Short";
                Control<NumericUpDown>(form, "numericUpDownForcedPriceDropBufferPercent").Value = 2.5m;
                Control<NumericUpDown>(form, "numericUpDownInitialStopPercent").Value = 1.5m;
                Control<NumericUpDown>(form, "numericUpDownTimeDecayExitAfterMinutes").Value = 20;
                Control<CheckBox>(form, "checkBoxExitPositionsOnStop").Checked = true;
                Control<DateTimePicker>(form, "dateTimePickerStartTime").Value = start;
                Control<DateTimePicker>(form, "dateTimePickerEntryCutoffTime").Value = cutoff;
                // The profile name is typed into the box's text before Save As New, so the new
                // profile carries it.
                Control<ComboBox>(form, "comboBoxProfile").Text = "Morning short";
                Control<Button>(form, "buttonSaveAsNewProfile").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            // The helper collected no messages while the form saved.
            Assert.Empty(_mm.Messages);

            // The grid holds the saved profile, and the stand-in gave it back with the settings.
            RobotSession.WaitFor(() => grid.MoneyMachineProfileId != 0, "the profile was not saved");
            // The profile is found by the id the grid now holds; its Settings is JSON text, read
            // back into MoneyMachineSettingsClass.
            MoneyMachineProfile profile = GlobalDataSettings.MoneyMachineProfilesRoot.Profiles.Single(p => p.Id == grid.MoneyMachineProfileId);
            Assert.Equal("Morning short", profile.Name);
            MoneyMachineSettingsClass saved = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString());
            Assert.Equal("NewHighs", saved.RuleName);
            Assert.Equal("Price", saved.FilterCode);
            // Config, account, broker code, EntrySymbolPositions and UseAlertsForEntry were not
            // set in the form; these asserts pin the values the save fills in itself.
            Assert.Equal("O=1&Sh_NHP=on", saved.Config);
            Assert.Equal(Account(grid).UserAccountId, saved.UserAccountId);
            Assert.Equal("PAP", saved.BrokerInternalCode);
            Assert.Equal(2, saved.EntrySymbolPositions);
            Assert.Equal(4, saved.MaxSymbolPositions);
            Assert.Equal(GuiEnvironment.MMPositionSizing.Shares, saved.PositionSizingMode);
            Assert.Equal(250, saved.PositionSize);
            Assert.Equal("Short", saved.TradeDirection);
            Assert.True(saved.UseAlertsForEntry);
            Assert.Equal(2.5m, saved.ForcedPriceDropBufferPercent);
            // The form's initial stop box is saved as TrailingStopInitialPercent.
            Assert.Equal(1.5m, saved.TrailingStopInitialPercent);
            Assert.Equal(20, saved.TimeDecayExitAfterMinutes);
            Assert.True(saved.ExitPositionsOnStop);
            // Here the whole DateTime is compared; the reopened form is compared only by time of
            // day.
            Assert.Equal(start, saved.StartTime);
            Assert.Equal(cutoff, saved.EntryCutoffTime);

            // Opened again, the form loads the grid's profile into its controls.
            _mm.InSettingsForm(form =>
            {
                ComboBox profiles = Control<ComboBox>(form, "comboBoxProfile");
                // The form selects the grid's profile only after it opens, so the test waits for
                // the selection before reading any control.
                RobotSession.WaitFor(() => profiles.SelectedItem != null, "the saved profile is not selected");
                Assert.Equal("Morning short", profiles.Text);
                Assert.Equal("NewHighs", (string)((ComboBoxItem)Control<ComboBox>(form, "comboBoxStrategy").SelectedItem).Tag);
                Assert.Equal("Price", (string)((ComboBoxItem)Control<ComboBox>(form, "comboBoxFilterCode").SelectedItem).Tag);
                Assert.Equal(4, Control<NumericUpDown>(form, "numericUpDownMaxSymbolPositions").Value);
                Assert.Equal("Shares", Control<ComboBox>(form, "comboBoxPositionSizing").SelectedItem);
                Assert.Equal(250, Control<NumericUpDown>(form, "numericUpDownPositionSize").Value);
                Assert.Equal("Short", Control<ComboBox>(form, "comboBoxTradeDirection").SelectedItem);
                Assert.Equal(2.5m, Control<NumericUpDown>(form, "numericUpDownForcedPriceDropBufferPercent").Value);
                Assert.Equal(1.5m, Control<NumericUpDown>(form, "numericUpDownInitialStopPercent").Value);
                Assert.Equal(20, Control<NumericUpDown>(form, "numericUpDownTimeDecayExitAfterMinutes").Value);
                Assert.True(Control<CheckBox>(form, "checkBoxExitPositionsOnStop").Checked);
                Assert.Equal(start.TimeOfDay, Control<DateTimePicker>(form, "dateTimePickerStartTime").Value.TimeOfDay);
                Assert.Equal(cutoff.TimeOfDay, Control<DateTimePicker>(form, "dateTimePickerEntryCutoffTime").Value.TimeOfDay);
            });
        }

        [Fact]
        public void TheConfigsPricesKeepTheirDotInEveryCulture()
        {
            // The thread's culture is kept and restored in finally, so de-DE does not carry into
            // later tests on this thread.
            System.Globalization.CultureInfo before = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so these asserts show the prices are parsed and
            // written with a dot regardless of culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5m, ConfigStringTools.GetConfigMinimumPrice("O=1&MinPrice=1.5&MaxPrice=20"));
                Assert.Equal("O=1&MinPrice=2.25&MaxPrice=20.5", ConfigStringTools.UpdateConfigMinimumMaximumPrices("O=1&MinPrice=1.5&MaxPrice=20", 2.25m, 20.5m, 0, 0));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
            }
        }

        /// <summary>
        /// The settings form's "Manage Profiles" item opens the profiles form; a profile checked
        /// there and deleted is gone from the stand-in and from the settings form's list.
        /// </summary>
        [Fact]
        public void AProfileDeletedInTheProfilesFormLeavesTheSettingsForm()
        {
            // The save answers through a callback; gathering answers in a BlockingCollection lets
            // the test block up to 15 seconds for the first one.
            BlockingCollection<string> answers = new BlockingCollection<string>();
            _mm.Session.Master.MoneyMachineManager.AddProfile("PAP", Account(_mm.Grid).UserAccountId.ToString(), "Old profile", "Old profile-NewHighs",
                false, JsonConvert.SerializeObject(new MoneyMachineSettingsClass { RuleName = "NewHighs", FilterCode = "Price" }), answers.Add);
            string answer;
            Assert.True(answers.TryTake(out answer, 15000), "no answer to the save");
            // The answer is JSON whose Profile.Id is the stored profile's id; the forms below hold
            // that id in each item's Tag.
            int id = JsonConvert.DeserializeObject<MoneyMachineProfileRoot>(answer).Profile.Id;

            _mm.InSettingsForm(form =>
            {
                ComboBox profiles = Control<ComboBox>(form, "comboBoxProfile");
                RobotSession.WaitFor(() => profiles.Items.Cast<ComboBoxItem>().Any(i => (int)i.Tag == id), "the profile is not in the settings form");
                // The handler is set up before the menu click below so it is in place when the
                // profiles form opens; it checks the profile, deletes it and closes the form.
                _mm.Session.WhenShown<MoneyMachineProfilesForm>(profilesForm =>
                {
                    ListView list = Control<ListView>(profilesForm, "listViewProfiles");
                    RobotSession.WaitFor(() => list.Items.Count > 0, "the profiles form listed nothing");
                    list.Items.Cast<ListViewItem>().Single(i => (int)i.Tag == id).Checked = true;
                    Control<Button>(profilesForm, "buttonDelete").PerformClick();
                    Control<Button>(profilesForm, "buttonClose").PerformClick();
                });
                Control<ToolStripMenuItem>(form, "manageProfilesToolStripMenuItem").PerformClick();

                // The settings form's list is expected to drop the profile while still open; the
                // wait fails if the id stays listed.
                RobotSession.WaitFor(() => !profiles.Items.Cast<ComboBoxItem>().Any(i => (int)i.Tag == id), "the deleted profile is still in the settings form");
            });
            // After the form closes, the profile is gone from the global profile store too, and
            // the helper collected the deletion message.
            Assert.DoesNotContain(GlobalDataSettings.MoneyMachineProfilesRoot.Profiles, p => p.Id == id);
            Assert.Contains(_mm.Messages, m => m.Contains("Profiles deleted."));
        }

        /// <summary>
        /// The paper account is the grid's first account whose broker has the internal code PAP;
        /// First throws if the grid has none.
        /// </summary>
        private static Account Account(PositionsGrid grid)
        {
            return grid.Accounts.First(a => a.Broker.InternalCode() == "PAP");
        }
    }
}
