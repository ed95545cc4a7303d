/*
 * Supplies the wording of a close-confirmation prompt and turns the chosen option into a WinForms
 * DialogResult. The text methods use singular wording only when the connected count is exactly 1.
 * Warning returns null when no trading session is running, so the prompt can leave that line out.
 */
using System.Windows.Forms;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>The close question, for closing an open Brokerage Plus.</summary>
    public static class BPlusCloseQuestion
    {
        public const string Head = "Close Brokerage Plus?";
        public const string StayLabel = "Don't close";

        public static string Body(int connected)
        {
            // With 3 connected this reads "3 brokers are still connected."; 0 also takes the
            // plural form.
            return (connected == 1 ? "One broker is still connected." : connected + " brokers are still connected.")
                + " Kept connected, the Money Machine, popped-out panels and the toolbar keep working.";
        }

        public static string Warning(bool trading)
        {
            return trading
                ? "A Money Machine session is running. Disconnecting stops it trading and leaves open positions with nothing managing them."
                : null;
        }

        public static string KeepLabel(int connected)
        {
            return connected == 1 ? "Close, keep it connected" : "Close, keep them connected";
        }

        public static string DisconnectLabel(int connected)
        {
            return connected == 1 ? "Close and disconnect" : "Close and disconnect all " + connected;
        }

        public static DialogResult ToDialogResult(BPlusCloseChoice choice)
        {
            switch (choice)
            {
                // Keep maps to No and Disconnect to Yes; any other choice falls to Cancel.
                case BPlusCloseChoice.KeepConnected: return DialogResult.No;
                case BPlusCloseChoice.Disconnect: return DialogResult.Yes;
                default: return DialogResult.Cancel;
            }
        }
    }
}
