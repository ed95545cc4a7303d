/*
 * Each test builds a MainProgram, puts its data in place before Run, and then checks the UI inside
 * Run. The data is the user's next payment, a layout file in the cloud or data folder, or an
 * upgrade file, and the start reads it. Inside Run, MainProgram.PumpUntil keeps the message loop
 * going until a menu item, window or file reaches the awaited state, and only then do the exact
 * assertions run. LayoutWithAnAlertWindow writes the layouts that the start restores.
 * OpenAlertWindow finds the alert window that such a layout opened.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// The main program's start against the data-server stand-in: the sign-in with the kept
    /// login, the account status, the default layout restored at start
    /// (or the server's default at the first start) and backed up, and the upgrade check.
    /// </summary>
    [Collection("Windows")]
    public class MainStartTests
    {
        /// <summary>
        /// Builds a LAYOUT root with one WINDOW of the AlertForm type carrying the given config. It
        /// is saved either as the server's START.xml or as the local DEFAULT_LAYOUT.LTI.
        /// </summary>
        private static XmlDocument LayoutWithAnAlertWindow(string config)
        {
            XmlDocument layout = new XmlDocument();
            XmlElement root = layout.CreateElement("LAYOUT");
            layout.AppendChild(root);
            XmlElement window = layout.CreateElement("WINDOW");
            window.SetAttribute("FORM_TYPE", AlertForm.FORM_TYPE);
            window.SetAttribute("CONFIG", config);
            root.AppendChild(window);
            return layout;
        }

        private static AlertForm OpenAlertWindow()
        {
            // Returns the first AlertForm that is not yet disposed, or null when none is open, so
            // PumpUntil keeps waiting until the restored window appears.
            return Application.OpenForms.OfType<AlertForm>().FirstOrDefault(form => !form.IsDisposed);
        }

        [Fact]
        public void TheKeptLoginSignsInAtStart()
        {
            using (MainProgram program = new MainProgram())
            {
                program.Run(() =>
                {
                    ToolStripMenuItem status = program.Item("accountStatusToolStripMenuItem");
                    // The status turns green only after the login answer arrives; on a timeout the
                    // assertion message shows whatever status text was reached.
                    Assert.True(MainProgram.PumpUntil(() => status.ForeColor == Color.Green), status.Text);
                    Assert.Equal("Connected as trader", status.Text);
                    // With no next payment set for the user, the expiration item's text stays
                    // empty.
                    Assert.Equal("", program.Item("accountExpirationToolStripMenuItem").Text);
                    Assert.True(MainProgram.PumpUntil(() => GuiEnvironment.ReceivedGlobalSettings));
                    Assert.True(program.Item("saveToCloudToolStripMenuItem").Enabled);
                });
            }
        }

        [Fact]
        public void APaidAccountShowsWhenItExpires()
        {
            using (MainProgram program = new MainProgram())
            {
                // This is set before Run so that the sign-in reports it. For 2.5 days ahead, the
                // item must read "3 days", not "2 days".
                program.Data.FindUser("trader").NextPaymentUtc = DateTime.UtcNow.AddDays(2.5);
                program.Run(() =>
                {
                    ToolStripMenuItem expiry = program.Item("accountExpirationToolStripMenuItem");
                    // The text is filled in after the login answer, so the test waits for its
                    // "Your" prefix before comparing the whole sentence.
                    Assert.True(MainProgram.PumpUntil(() => expiry.Text.StartsWith("Your")), expiry.Text);
                    Assert.True(expiry.Available);
                    Assert.Equal("Your account expires in 3 days", expiry.Text);
                });
            }
        }

        [Fact]
        public void TheDemoAccountIsMarkedAndCannotSaveToTheCloud()
        {
            // Signs in with the DEMO user and password instead of the kept trader login.
            using (MainProgram program = new MainProgram("DEMO", "DEMO"))
            {
                program.Run(() =>
                {
                    ToolStripMenuItem status = program.Item("accountStatusToolStripMenuItem");
                    Assert.True(MainProgram.PumpUntil(() => status.ForeColor == Color.Green), status.Text);
                    Assert.True(Charts.InDemoMode);
                    Assert.False(program.Item("saveToCloudToolStripMenuItem").Enabled);
                    // For the demo account, only saving to the cloud is disabled; loading from the
                    // cloud stays enabled.
                    Assert.True(program.Item("loadFromCloudToolStripMenuItem").Enabled);
                });
            }
        }

        [Fact]
        public void TheServersDefaultLayoutOpensAtTheFirstStart()
        {
            using (MainProgram program = new MainProgram())
            {
                Directory.CreateDirectory(Path.Combine(program.Data.Folder, "Cloud"));
                // The file is written under the data folder's Cloud directory, and
                // DefaultLayoutCode names it as START.
                LayoutWithAnAlertWindow("Sh_NHP=on&WN=Server default").Save(Path.Combine(program.Data.Folder, "Cloud", "START.xml"));
                program.Data.DefaultLayoutCode = "START";
                program.Run(() =>
                {
                    // With the first-run welcome on, the server's layout opens as v2 windows.
                    Func<CyleNia.TIProGUI.AlertV2.AlertWindowV2> opened = () => Application.OpenForms.OfType<CyleNia.TIProGUI.AlertV2.AlertWindowV2>().FirstOrDefault();
                    // On a timeout, the message lists the type names of all open forms, showing
                    // which window opened instead.
                    Assert.True(MainProgram.PumpUntil(() => opened() != null), string.Join(", ", Application.OpenForms.Cast<Form>().Select(form => form.GetType().Name)));
                    Assert.Equal("Sh_NHP=on&WN=Server default", opened().Config);
                });
            }
        }

        [Fact]
        public void TheDefaultLayoutIsRestoredAtStartAndBackedUp()
        {
            using (MainProgram program = new MainProgram())
            {
                // Written to the program's data directory before Run, so the start finds it as the
                // default layout.
                LayoutWithAnAlertWindow("Sh_NLP=on&WN=Kept").Save(Path.Combine(program.DataDirectory, "DEFAULT_LAYOUT.LTI"));
                program.Run(() =>
                {
                    Assert.True(MainProgram.PumpUntil(() => OpenAlertWindow() != null));
                    Assert.Equal("Sh_NLP=on&WN=Kept", OpenAlertWindow().GetConfigString());
                    string backups = Path.Combine(program.DataDirectory, "Backups");
                    // The backup is written after the restore, so the test waits for the Backups
                    // folder and an .LTI file in it; the next line requires exactly one such file.
                    Assert.True(MainProgram.PumpUntil(() => Directory.Exists(backups) && Directory.GetFiles(backups, "*.LTI").Any()));
                    string backup = Directory.GetFiles(backups, "*.LTI").Single();
                    // The saved XML escapes the config's "&" as "&amp;" inside the attribute, so
                    // the raw text holds "Sh_NLP=on&amp;WN=Kept".
                    Assert.Contains("Sh_NLP=on&amp;WN=Kept", File.ReadAllText(backup));
                });
            }
        }

        [Fact]
        public void ANewerVersionOnTheServerOffersTheUpgrade()
        {
            using (MainProgram program = new MainProgram())
            {
                // Both versions in the server's upgrade file are 2; with these values the test
                // expects the Upgrade Now item to become available.
                File.WriteAllText(Path.Combine(program.Data.Folder, "Download", "Misc", "upgrade_info.xml"),
                    "<UPGRADE><UPGRADE_INFO BETA_VERSION=\"2\" PRODUCTION_VERSION=\"2\" ACTION=\"http://127.0.0.1/upgrade\" /></UPGRADE>");
                program.Run(() =>
                {
                    ToolStripMenuItem upgrade = program.Item("upgradeNowToolStripMenuItem");
                    Assert.True(MainProgram.PumpUntil(() => upgrade.Available));
                    Assert.Equal("Upgrade Now", upgrade.Text);
                });
            }
        }

        [Fact]
        public void TheIndexStripShowsTheIndicesValues()
        {
            using (MainProgram program = new MainProgram())
            {
                program.Run(() =>
                {
                    // The lambdas are evaluated again on every pump. The SPY panel is the
                    // IndexPanel hosted in the menu strip whose symbol is SPY.
                    Func<IndexPanel> spy = () => program.Menu.Items.OfType<ToolStripControlHost>()
                        .Select(host => host.Control).OfType<IndexPanel>().FirstOrDefault(panel => panel.GetSymbol() == "SPY");
                    Func<Label> value = () => spy()?.Controls.OfType<Label>().Last();
                    // The panel's last Label holds the value, and it is complete once its text
                    // ends with "%)".
                    Assert.True(MainProgram.PumpUntil(() => value() != null && value().Text.EndsWith("%)")), value()?.Text);
                    // Passes only when the label's bounds lie wholly inside the panel's client
                    // area, that is, when the value is not clipped.
                    Assert.True(MainProgram.PumpUntil(() => spy().ClientRectangle.Contains(value().Bounds)),
                        "the value " + value().Bounds + " is drawn within the panel " + spy().ClientRectangle);
                });
            }
        }
    }
}
