using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One index of the main window's strip: its symbol, its price and its change from the
    /// close, green when up and red when down, following the quotes
    /// (GuiEnvironment.QuoteFeedManager). Clicks on its labels count as clicks on the panel.
    /// </summary>
    public class IndexPanel : FlowLayoutPanel
    {
        private readonly string _symbol;
        private readonly Label _symbolLabel = new Label();
        private readonly Label _valueLabel = new Label();

        public IndexPanel(string symbol)
        {
            _symbol = symbol ?? "";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            WrapContents = false;
            Margin = new Padding(0);
            Padding = new Padding(0);
            foreach (Label label in new[] { _symbolLabel, _valueLabel })
            {
                label.AutoSize = true;
                label.Margin = new Padding(2, 0, 2, 0);
                label.Click += (sender, e) => OnClick(e);
                label.MouseDoubleClick += (sender, e) => OnMouseDoubleClick(e);
                Controls.Add(label);
            }
            _symbolLabel.Text = _symbol;
            _symbolLabel.Font = new Font(Font, FontStyle.Bold);
            QuoteFeedManager quotes = GuiEnvironment.QuoteFeedManager;
            if (quotes != null)
            {
                quotes.QuoteFeedDataReceived += Quotes_QuoteFeedDataReceived;
                ShowValues(quotes.GetCurrentValues(_symbol));
                quotes.AddQuoteFeed(_symbol);
            }
        }

        /// <summary>
        /// The index's symbol.
        /// </summary>
        public string GetSymbol()
        {
            return _symbol;
        }

        private void Quotes_QuoteFeedDataReceived(string symbol, RowData data)
        {
            if (!string.Equals(symbol, _symbol, StringComparison.OrdinalIgnoreCase) || IsDisposed)
            {
                return;
            }
            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(() => ShowValues(data));
            }
        }

        private void ShowValues(RowData data)
        {
            if (data == null)
            {
                return;
            }
            double price = data.GetAsDouble("c_Price", 0);
            double change = data.GetAsDouble("c_FCD", 0);
            double percent = data.GetAsDouble("c_FCP", 0);
            _valueLabel.Text = price.ToString("N2", CultureInfo.CurrentCulture) + " " + change.ToString("+0.00;-0.00;0.00", CultureInfo.CurrentCulture)
                + " (" + percent.ToString("+0.00;-0.00;0.00", CultureInfo.CurrentCulture) + "%)";
            _valueLabel.ForeColor = change > 0 ? Color.Green : change < 0 ? Color.Red : ForeColor;
            // The strip that hosts the panel does not size it again when the values widen it.
            if (Size != PreferredSize)
            {
                Size = PreferredSize;
                Parent?.PerformLayout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && GuiEnvironment.QuoteFeedManager != null)
            {
                GuiEnvironment.QuoteFeedManager.QuoteFeedDataReceived -= Quotes_QuoteFeedDataReceived;
            }
            base.Dispose(disposing);
        }
    }
}
