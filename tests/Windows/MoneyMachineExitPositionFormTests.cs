using System.Collections.Generic;
using EvvoTia;
using Tests.MoneyMachine;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// The exit-position prompt of the time decay exit: when nobody answers before its countdown
    /// runs out it takes its default for the session (tighten the stop, or exit where tightening
    /// is off) and closes.
    /// </summary>
    public class MoneyMachineExitPositionFormTests
    {
        private static List<string> RunOut(bool tightenStopOff)
        {
            List<string> chosen = new List<string>();
            using (MoneyMachineExitPositionForm form = new MoneyMachineExitPositionForm(
                () => chosen.Add("exit"), () => chosen.Add("stay"), () => chosen.Add("tighten")))
            {
                form.Symbol = "SPY";
                form.Long = true;
                form.Shares = 100;
                form.SecondsToRespond = 1;
                if (tightenStopOff)
                    form.TurnOffTightenStop();
                form.Show();
                Assert.True(MoneyMachineDesk.Wait(() => form.IsDisposed || !form.Visible, 10000), "the prompt stayed open");
            }
            return chosen;
        }

        [Fact]
        public void AnUnansweredPromptTightensTheStopOrExitsWhereTighteningIsOff()
        {
            Assert.Equal(new[] { "tighten" }, RunOut(false));
            Assert.Equal(new[] { "exit" }, RunOut(true));
        }
    }
}
