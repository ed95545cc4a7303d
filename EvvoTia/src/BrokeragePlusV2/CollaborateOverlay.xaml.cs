using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Shares a pre-configured strategy with another Brokerage+ user - and receives one - without
    /// the recipient doing any setup.
    ///
    /// A tab chooses between importing a shared strategy and sharing the current one. Importing
    /// shows what is about to be applied - strategy, columns and filters - before anything
    /// changes. The account, the size, the stops and the schedule are never part of a link.
    /// Sharing reuses TIProGUI's CollaborateForm for the link and the QR code.
    /// </summary>
    public partial class CollaborateOverlay : UserControl
    {
        /// <summary>
        /// What the overlay is being used for - importing a strategy's alert, or the top list a
        /// Money Machine session trades.
        /// </summary>
        public enum Purpose
        {
            StrategyAlert,
            MoneyMachineList
        }

        /// <summary>
        /// StrategyAlert is the default, so the two-argument Show and any path that never sets a
        /// purpose behave as a strategy import.
        /// </summary>
        private Purpose _purpose = Purpose.StrategyAlert;

        /// <summary>
        /// The configuration text, once a Preview has been shown - the configuration Import
        /// applies. Nothing imports without it.
        /// </summary>
        private string _previewed = "";

        /// <summary>The configuration currently offered for sharing.</summary>
        private string _shareConfig = "";

        /// <summary>Fired - args are the configuration text to apply.</summary>
        public event Action<string> Imported;
        /// <summary>Fired when closed without importing.</summary>
        public event Action Closed;
        /// <summary>Fired when Share is pressed.</summary>
        public Action ShareRequested;

        public CollaborateOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the overlay.
        ///
        /// <paramref name="currentConfig"/> is this strategy's current configuration.
        /// </summary>
        public void Show(string strategyName, string currentConfig)
        {
            Show(strategyName, currentConfig, Purpose.StrategyAlert);
        }

        /// <summary>Opens the overlay for a given purpose - strategy alert or top list.</summary>
        public void Show(string strategyName, string currentConfig, Purpose purpose)
        {
            // The purpose is set and the labels retitled before anything else, because the reset
            // below and the replace text depend on which purpose is active.
            _purpose = purpose;
            ApplyPurpose();

            // Every opening lands on the import tab with an empty box, no preview and Import
            // disabled, so nothing left over from a previous opening can be applied.
            importTab.IsChecked = true;
            importBox.Clear();                          // each opening starts fresh
            _previewed = "";
            previewBox.Visibility = Visibility.Collapsed;
            importProblem.Visibility = Visibility.Collapsed;
            importButton.IsEnabled = false;

            bool haveConfig = !string.IsNullOrWhiteSpace(currentConfig);

            // A top list has no Share tab, so none of the share fields are filled in; only the
            // replace text differs, and the method returns early.
            if (_purpose == Purpose.MoneyMachineList)
            {
                previewReplaces.Text = haveConfig
                    ? "Importing replaces what this session trades (" + AlertConfigSummary.Name(currentConfig) + "). Its account, " +
                      "size, stops and schedule stay as they are."
                    : "Importing sets what this session trades. Its account, size, stops and schedule stay as they are.";

                Visibility = Visibility.Visible;
                importBox.Focus();
                return;
            }

            // The window name read from the configuration wins over the caller's strategy name; if
            // both are blank the heading falls back to "This strategy".
            shareName.Text = haveConfig ? AlertConfigSummary.Name(currentConfig) : strategyName;
            if (string.IsNullOrWhiteSpace(shareName.Text))
                shareName.Text = "This strategy";

            shareCounts.Text = haveConfig ? AlertConfigSummary.Counts(currentConfig) : "no alert yet";
            // Share is disabled and the problem line shown together, so an empty configuration can
            // never be offered.
            shareButton.IsEnabled = haveConfig;
            shareProblem.Visibility = haveConfig ? Visibility.Collapsed : Visibility.Visible;
            shareProblem.Text = haveConfig ? "" : "There is no alert to share yet. Configure one first.";
            // Passing an empty string clears any link, short link and QR code left from the last
            // opening.
            ShowShareLink(haveConfig ? currentConfig : "");

            previewReplaces.Text = haveConfig
                ? "Importing replaces this strategy's current alert (" + AlertConfigSummary.Name(currentConfig) + "). " +
                  "Its account, size, stops and schedule stay as they are."
                : "Importing sets this strategy's alert. Its account, size, stops and schedule stay as they are.";

            Visibility = Visibility.Visible;
            importBox.Focus();
        }

        /// <summary>
        /// Retitles the overlay for what is being imported. For a list there is no Share tab
        /// at all.
        /// </summary>
        private void ApplyPurpose()
        {
            bool forList = _purpose == Purpose.MoneyMachineList;

            shareTab.Visibility = forList ? Visibility.Collapsed : Visibility.Visible;
            importTab.Content = forList ? "Import" : "Import strategy";

            headerNote.Text = forList
                ? "Import the top list a Money Machine session will trade."
                : "Share your strategy, or import one from a link.";

            importTitle.Text = forList
                ? "Bring in a shared top list"
                : "Bring in a shared strategy";

            importNote.Text = forList
                ? "Paste a collaboration link or a configuration string. You will see what it contains, and what it is ranked on, before anything changes."
                : "Paste a collaboration link or a configuration string. You will see what it contains before anything changes.";

            previewCarries.Text = forList
                ? "A link carries the top list's configuration - what it screens for, and what it is ranked on. It does not carry an account, a position size, stops or a schedule."
                : "A link carries the alert window's configuration - its alerts, filters and columns. It does not carry an account, a position size, stops, targets or a schedule.";

            previewButton.Content = forList ? "Preview list" : "Preview strategy";
            importButton.Content = forList ? "Use this list" : "Import strategy";
        }

        /// <summary>
        /// Puts a configuration up for sharing: the link and QR code TIProGUI's own
        /// CollaborateForm produces.
        /// </summary>
        private void ShowShareLink(string config)
        {
            _shareConfig = config ?? "";
            bool haveConfig = !string.IsNullOrWhiteSpace(_shareConfig);

            // No link is built for an empty configuration, so the link box, the copy buttons and
            // the QR code all stay empty.
            string link = haveConfig ? CollaborateForm.LinkFor(_shareConfig) : "";

            shareLinkBox.Text = link;
            copyLinkButton.IsEnabled = haveConfig;
            shortenButton.IsEnabled = haveConfig;
            // A new link makes any earlier short link stale, so it is cleared and its Copy button
            // disabled until Shorten runs again.
            shareShortBox.Text = "";
            copyShortButton.IsEnabled = false;

            DrawQr(link);
        }

        private void DrawQr(string link)
        {
            bool[,] matrix = string.IsNullOrWhiteSpace(link) ? null : CollaborateForm.QrMatrix(link);

            // A null matrix covers two cases: no link at all, or a link that QrMatrix returned
            // null for.
            if (matrix == null)
            {
                qrImage.Source = null;
                qrBox.Visibility = Visibility.Collapsed;
                // No link = no alert yet, nothing to say. A link without a matrix means the
                // configuration is too long for a QR code - say so.
                qrNote.Text = string.IsNullOrWhiteSpace(link)
                    ? ""
                    : "This configuration is too long for a QR code. The link still works.";
                qrNote.Visibility = string.IsNullOrWhiteSpace(link)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                return;
            }

            // One byte per module, palette index 0 = black, 1 = white.
            int size = matrix.GetLength(0);
            // Indexed8 with a width of size uses a stride of size bytes, one byte per pixel, so no
            // row padding is needed. A 25x25 matrix gives 625 bytes.
            byte[] pixels = new byte[size * size];
            for (int row = 0; row < size; row++)
            for (int col = 0; col < size; col++)
                pixels[row * size + col] = (byte)(matrix[col, row] ? 0 : 1);

            var palette = new BitmapPalette(new List<Color> { Colors.Black, Colors.White });

            qrImage.Source = BitmapSource.Create(size, size, 96, 96, PixelFormats.Indexed8, palette, pixels, size);
            qrBox.Visibility = Visibility.Visible;
            qrNote.Text = "Point a phone at it to open the configuration.";
            qrNote.Visibility = Visibility.Visible;
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            PutOnClipboard(shareLinkBox.Text);
        }

        private void CopyShort_Click(object sender, RoutedEventArgs e)
        {
            PutOnClipboard(shareShortBox.Text);
        }

        private void Shorten_Click(object sender, RoutedEventArgs e)
        {
            string link = shareLinkBox.Text;
            if (string.IsNullOrWhiteSpace(link))
                return;

            shortenButton.IsEnabled = false;
            shareShortBox.Text = "Shortening…";

            // The request must not run on the UI thread - it can stall for seconds
            // against a slow or hung service.
            Dispatcher dispatcher = Dispatcher;
            var worker = new System.Threading.Thread(() =>
            {
                string shortened = GuiEnvironment.makeTinyURL(link);

                // Control updates are posted back to the UI thread, since WPF controls may only be
                // touched from their own thread.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    shortenButton.IsEnabled = true;
                    shareShortBox.Text = shortened ?? "";
                    copyShortButton.IsEnabled = !string.IsNullOrWhiteSpace(shortened);

                    // A null result means the service failed, while an empty result only leaves
                    // Copy disabled. Problem writes to the import tab's problem line.
                    if (shortened == null)
                        Problem("The shortening service could not be reached. The full link above still works.");
                }));
            });
            // As a background thread it does not keep the process alive if the app closes
            // mid-request.
            worker.IsBackground = true;
            worker.Start();
        }

        private void PutOnClipboard(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            try
            {
                // Clipboard access can throw when another process holds the clipboard open, so the
                // failure is reported rather than allowed to escape.
                System.Windows.Clipboard.SetText(text);
            }
            catch (Exception)
            {
                Problem("The clipboard could not be written to. Select the text and copy it instead.");
                return;
            }

            // Success hides the share tab's problem line, so a stale message from an earlier
            // failure disappears.
            shareProblem.Visibility = Visibility.Collapsed;
        }

        private void Tab_Changed(object sender, RoutedEventArgs e)
        {
            if (importPanel == null)
                return; // the handlers fire inside InitializeComponent, before the panels exist

            bool importing = importTab.IsChecked == true;

            importPanel.Visibility = importing ? Visibility.Visible : Visibility.Collapsed;
            sharePanel.Visibility = importing ? Visibility.Collapsed : Visibility.Visible;

            // Import belongs to the import tab only; Done stays visible on both tabs.
            importButton.Visibility = importing ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Editing the paste box invalidates a displayed preview - the preview is of one
        /// specific configuration, and Import must never apply a different one than the one
        /// that was shown.
        /// </summary>
        private void ImportBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With nothing previewed there is nothing to invalidate. This also covers the Clear in
            // Show and the text set by Paste, which runs before its preview.
            if (string.IsNullOrEmpty(_previewed))
                return;

            _previewed = "";
            previewBox.Visibility = Visibility.Collapsed;
            importButton.IsEnabled = false;
        }

        /// <summary>
        /// Pastes from the clipboard and goes straight to a preview.
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            string clip;
            try
            {
                clip = System.Windows.Clipboard.ContainsText()
                    ? System.Windows.Clipboard.GetText()
                    : "";
            }
            catch (Exception)
            {
                Problem("The clipboard could not be read. Paste into the box instead.");
                return;
            }

            if (string.IsNullOrWhiteSpace(clip))
            {
                Problem("There is nothing on the clipboard to paste.");
                return;
            }

            // The text is trimmed before it lands in the box, so the preview that follows reads
            // exactly what is shown.
            importBox.Text = clip.Trim();
            importBox.CaretIndex = importBox.Text.Length;

            Preview_Click(sender, e);
        }

        /// <summary>
        /// Reads and validates, then shows what was found. Nothing is applied here: the preview
        /// is the gate Import has to pass.
        ///
        /// Both purposes are decoded by CollaborateForm the same way; a top list is then
        /// normalised by the Money Machine catalogue, a strategy alert by TradingStrategy's own
        /// edits, and each is checked by its own test.
        /// </summary>
        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            importProblem.Visibility = Visibility.Collapsed;

            string typed = (importBox.Text ?? "").Trim();
            if (typed.Length == 0)
            {
                Problem("Paste a link or a configuration first.");
                return;
            }

            string decoded = CollaborateForm.FormatConfigString(typed);
            bool isList = _purpose == Purpose.MoneyMachineList;

            string rankedBy = "";
            // rankedBy is only filled in for a top list; a strategy alert leaves it empty.
            string config = isList
                ? MoneyMachineStrategyCatalog.ConfigFromPaste(decoded, out rankedBy)
                : TradingStrategy.MakeConfigStringEdits(decoded);

            bool recognised = isList
                ? MoneyMachineStrategyCatalog.LooksLikeTopList(config)
                : AlertConfigSummary.LooksLikeConfig(config);

            if (!recognised)
            {
                Problem(isList
                    ? "That does not look like a top list. Paste the whole link, or the configuration string from the top list you want to trade."
                    : "That does not look like a strategy link. Paste the whole link, or the configuration string from the window you want.");
                return;
            }

            // Only a configuration that passed its test is stored, and that stored text, not the
            // box, is what Import applies.
            _previewed = config;

            string name = AlertConfigSummary.Name(config);

            previewName.Text = string.IsNullOrWhiteSpace(name) ? (isList ? "Shared top list" : "Shared alert") : name;
            // A list with a ranking shows what it is ranked by; otherwise the alert and filter
            // counts are shown.
            previewCounts.Text = isList && !string.IsNullOrWhiteSpace(rankedBy)
                ? "ranked by " + MoneyMachineStrategyCatalog.Describe(rankedBy)
                : AlertConfigSummary.Counts(config);

            DescribeInto(config);

            previewConfig.Text = config;
            previewBox.Visibility = Visibility.Visible;
            importButton.IsEnabled = true;
        }

        private void Problem(string message)
        {
            importProblem.Text = message;
            importProblem.Visibility = Visibility.Visible;
            // Every problem hides the preview and disables Import, so a failed read never leaves
            // an earlier preview open to import.
            previewBox.Visibility = Visibility.Collapsed;
            importButton.IsEnabled = false;
        }

        /// <summary>
        /// Re-names the previewed configuration's alerts and filters against the server
        /// definitions that have since loaded, so a preview opened before that load finished
        /// does not keep showing bare tags.
        /// </summary>
        public void RefreshPreview()
        {
            // This only re-describes a preview that is still on screen and valid; it never builds
            // a new one.
            if (string.IsNullOrEmpty(_previewed) || previewBox.Visibility != Visibility.Visible)
                return;

            DescribeInto(_previewed);
        }

        /// <summary>
        /// A preview's alerts and filters. The bullets mark the alerts; the checks mark the
        /// filters.
        /// </summary>
        private void DescribeInto(string config)
        {
            int alerts = AlertConfigSummary.AlertCount(config);

            List<string> described = AlertConfigSummary.Describe(config);
            previewParts.ItemsSource = described
                .Select((text, index) => new { mark = index < alerts ? "●" : "✓", text })
                .ToList();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // This guards the rule that nothing imports without a shown preview, even if the
            // button were somehow enabled.
            if (string.IsNullOrEmpty(_previewed))
                return;

            Imported?.Invoke(_previewed);
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            ShareRequested?.Invoke();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Closed?.Invoke();
        }
    }
}
