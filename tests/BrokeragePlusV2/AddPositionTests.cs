using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvvoTia;
using EvvoTia.AddPositionV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// Add a Position as the positions grid opens it: AddPositionDialog.Show, which under Mono
    /// falls back to the classic form because the WPF dialog cannot be built.
    /// </summary>
    public class AddPositionTests
    {
        /// <summary>Shows the dialog, and once the classic form is up hands it to <paramref name="fill"/>.</summary>
        private static AddPositionResult ShowAndFill(List<Account> accounts, Action<Form> fill)
        {
            int ticks = 0;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.OfType<AddPositionCreateForm>().FirstOrDefault();
                    if (form == null)
                    {
                        // Not the classic form after 5 s: close whatever dialog is up so the test ends.
                        if (++ticks > 50)
                        {
                            timer.Stop();
                            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) open.DialogResult = DialogResult.Abort;
                        }
                        return;
                    }
                    timer.Stop();
                    fill(form);
                };
                timer.Start();
                return AddPositionDialog.Show(accounts, null, null);
            }
        }

        [Fact]
        public void TheClassicFormGivesBackTheTypedPositionInPositionsTerms()
        {
            var accounts = new List<Account> { new Account { Name = "SIM1" }, null, new Account { Name = "SIM2" } };
            bool classic = false;
            AddPositionResult result = ShowAndFill(accounts, form =>
            {
                classic = true;
                List<Control> controls = ControlTree.All(form).ToList();
                controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                List<TextBox> boxes = controls.OfType<TextBox>().ToList();
                boxes[0].Text = " msft ";
                boxes[1].Text = "1,200";
                controls.OfType<RadioButton>().Single(r => r.Text == "Short").Checked = true;
                ((Button)form.AcceptButton).PerformClick();
            });
            Assert.True(classic);
            Assert.NotNull(result);
            Assert.Equal("SIM2", result.Account.Name);
            Assert.Equal("MSFT", result.Symbol);
            Assert.Equal(1200, result.Shares);
            // An empty price is Position's -1; short is IsLong 0.
            Assert.Equal(-1, result.EntryPrice);
            Assert.Equal(0, result.IsLong);

            Assert.Null(ShowAndFill(accounts, form => ((Button)form.CancelButton).PerformClick()));
        }
    }
}
