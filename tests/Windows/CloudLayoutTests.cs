/*
 * Saves an AlertForm's layout and stores it on the server with a cloud_export message, keeping the
 * link from the reply. A LoadFromCloud dialog then opens that link. The constructor registers the
 * connection and AlertForm's layout handler, so a loaded layout can bring back a working window.
 * The tests check the window that returns, a load that opens no windows, and a code the server
 * does not know. Dispose closes any alert window or dialog left open, then resets the connection
 * and stops the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using DataServer;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// Sharing a window through the server's cloud and opening it again by its link, against
    /// the data-server stand-in; and the alert window that such a layout brings back.
    /// </summary>
    [Collection("Windows")]
    public class CloudLayoutTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every WaitFor.
        /// </summary>
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public CloudLayoutTests()
        {
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            GuiEnvironment.Add("", _master);
            // Lets a layout whose window carries AlertForm's form type be turned back into an
            // AlertForm.
            AlertForm.RegisterLayout();
        }

        public void Dispose()
        {
            // The forms are copied to a list first, because closing one removes it from
            // Application.OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is AlertForm || f is LoadFromCloud).ToList())
            {
                form.Close();
            }
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        /// <summary>
        /// Pumps messages every 20 ms until done returns true or WAIT_MS passes. It then asserts
        /// done once more, so a timeout fails with the given message.
        /// </summary>
        private static void WaitFor(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < WAIT_MS)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(done(), what);
        }

        /// <summary>
        /// Stores a layout as SaveToCloud does and returns the link the user is given.
        /// </summary>
        private string Share(XmlDocument layout)
        {
            // The link stays null if the reply carries none. The flag tells WaitFor that a reply
            // came, even one without a link.
            string link = null;
            bool answered = false;
            // Sends the layout's XML under the name "Shared". The callback parses the reply body
            // and pulls the link from it.
            _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_export", "name", "Shared", "layout", layout.OuterXml),
                (body, clientId) =>
                {
                    link = SaveToCloud.LinkFrom(XmlHelper.Get(body));
                    answered = true;
                });
            WaitFor(() => answered, "the server did not answer the save");
            return link;
        }

        [Fact]
        public void ASharedWindowComesBackFromItsLink()
        {
            AlertForm original = new AlertForm(_master, "Sh_NHP=on&WN=Highs");
            // Pinned is set so the window that comes back can show that the flag survived the
            // round trip.
            original.Pinned = true;
            XmlDocument layout = new XmlDocument();
            layout.AppendChild(layout.CreateElement("LAYOUT"));
            original.SaveLayout(layout.DocumentElement);
            // Disposing the original leaves exactly one live AlertForm after the load, the one
            // that Single picks below.
            original.Dispose();

            string link = Share(layout);
            Assert.NotNull(link);

            LoadFromCloud dialog = new LoadFromCloud(_master.SendManager, false, false, null);
            dialog.Show();
            // The user pastes the whole link, with the line break of a mail.
            dialog.LoadLink(link.Insert(link.Length / 2, "\r\n"));
            WaitFor(() => dialog.ItemDefinition != null, "the item did not come back");

            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            // The returned item holds the layout as LAYOUT, then WINDOW, with the form type as a
            // property.
            XmlNode window = XmlHelper.Node(XmlHelper.Node(dialog.ItemDefinition, "LAYOUT"), "WINDOW");
            Assert.Equal(AlertForm.FORM_TYPE, XmlHelper.Property(window, "FORM_TYPE", ""));
            AlertForm back = Application.OpenForms.OfType<AlertForm>().Single(f => !f.IsDisposed);
            Assert.Equal("Sh_NHP=on&WN=Highs", back.GetConfigString());
            Assert.True(back.Pinned);
        }

        [Fact]
        public void AReaderOfTheItemGetsItWithoutItsWindowsOpening()
        {
            XmlDocument layout = new XmlDocument();
            layout.AppendChild(layout.CreateElement("LAYOUT"));
            AlertForm original = new AlertForm(_master, "Sh_NLP=on&WN=Lows");
            original.SaveLayout(layout.DocumentElement);
            original.Dispose();
            string link = Share(layout);

            // CreateLayoutOnLoad is false, so the item is fetched but no window is created from
            // it.
            LoadFromCloud dialog = new LoadFromCloud(_master.SendManager, false, false, null) { CreateLayoutOnLoad = false };
            dialog.Show();
            dialog.LoadLink(link);
            WaitFor(() => dialog.ItemDefinition != null, "the item did not come back");

            // The original is disposed, so any live AlertForm would have come from the load.
            Assert.Empty(Application.OpenForms.OfType<AlertForm>().Where(f => !f.IsDisposed));
            XmlNode window = XmlHelper.Node(XmlHelper.Node(dialog.ItemDefinition, "LAYOUT"), "WINDOW");
            Assert.Equal("Sh_NLP=on&WN=Lows", XmlHelper.Property(window, "CONFIG", ""));
        }

        [Fact]
        public void ALinkWithNoItemLeavesTheDialogOpen()
        {
            LoadFromCloud dialog = new LoadFromCloud(_master.SendManager, false, false, null);
            dialog.Show();
            bool answered = false;
            // Sends a cloud_import for the same unknown code before the dialog sends its own. The
            // reply to this one marks the point after which the dialog's reply is due.
            _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_import", "code", "NoSuchCode"),
                (body, clientId) => answered = true);
            dialog.LoadLink("https://www.stockscanner.example/Cloud.html?code=NoSuchCode");
            WaitFor(() => answered, "the server did not answer");
            // The dialog's own answer comes after the one sent before it.
            Stopwatch watch = Stopwatch.StartNew();
            // Keeps pumping messages for another 500 ms, so the dialog's reply can be handled
            // before the checks.
            while (watch.ElapsedMilliseconds < 500)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }

            Assert.Null(dialog.ItemDefinition);
            Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            // A failed load leaves the dialog open, with no item and a result other than OK.
            Assert.False(dialog.IsDisposed);
        }
    }
}
