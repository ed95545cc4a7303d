using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Main
{
    [Collection("Windows")]
    public class MainFormStartTests
    {
        [Fact]
        public void TheKeptLoginSignsInAtStart()
        {
            using (MainProgram program = new MainProgram())
            {
                program.Run(() =>
                {
                    ToolStripMenuItem status = program.Item("accountStatusToolStripMenuItem");
                    Assert.True(MainProgram.PumpUntil(() => status.ForeColor == Color.Green), status.Text);
                    Assert.Equal("Connected as trader", status.Text);
                });
            }
        }
    }
}
