/*
 * Checks that a symbol sent from a window reaches the other shown windows on the same link channel
 * that have linking on, but not the sender. It also checks that the symbol is passed to external
 * listeners through SymbolSentToExternalConnector. LinkedWindow records each symbol it is given.
 * The handler is removed and the forms are closed in a finally block, because the event is static.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class SymbolLinkingTests
    {
        private class LinkedWindow : Form, IAcceptSymbolLinking
        {
            public readonly List<string> Received = new List<string>();
            public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow) { Received.Add(symbol); }
            public string CurrentSymbol() { return Received.Count == 0 ? "" : Received[Received.Count - 1]; }
            public string LinkChannel { get; set; }
            /// <summary>
            /// Linking is on unless a window turns it off, as switchedOff does.
            /// </summary>
            public bool LinkEnabled { get; set; } = true;
        }

        [Fact]
        public void ASymbolGoesToTheOtherWindowsOfItsChannel()
        {
            LinkedWindow sender = new LinkedWindow { LinkChannel = "Red" };
            LinkedWindow sameChannel = new LinkedWindow { LinkChannel = "Red" };
            LinkedWindow otherChannel = new LinkedWindow { LinkChannel = "Blue" };
            LinkedWindow switchedOff = new LinkedWindow { LinkChannel = "Red", LinkEnabled = false };
            List<string> external = new List<string>();
            System.Action<string, string, string> toExternal = (symbol, exchange, sendTo) => external.Add(symbol);
            GuiEnvironment.SymbolSentToExternalConnector += toExternal;
            foreach (Form form in new Form[] { sender, sameChannel, otherChannel, switchedOff })
            {
                form.Show();
            }
            try
            {
                // Sent from sender on the Red channel. Only sameChannel receives it. The Blue
                // window, the disabled Red window and the sender get nothing, and the external
                // listener sees it once.
                GuiEnvironment.sendSymbolToExternalConnector("MSFT", "NASDAQ", "", sender, null, windowId: "Red");
                Assert.Equal(new[] { "MSFT" }, sameChannel.Received);
                Assert.Empty(sender.Received);
                Assert.Empty(otherChannel.Received);
                Assert.Empty(switchedOff.Received);
                Assert.Equal(new[] { "MSFT" }, external);

                // A symbol that came from outside is not sent back out.
                GuiEnvironment.sendSymbolToExternalConnector("IBM", "", "", null, null, true, "", false, "Blue");
                // The Blue window receives the symbol even with no sender, and the external list
                // still holds only the first symbol.
                Assert.Equal(new[] { "IBM" }, otherChannel.Received);
                Assert.Equal(new[] { "MSFT" }, external);
            }
            finally
            {
                GuiEnvironment.SymbolSentToExternalConnector -= toExternal;
                foreach (Form form in new Form[] { sender, sameChannel, otherChannel, switchedOff })
                {
                    form.Close();
                }
            }
        }
    }
}
