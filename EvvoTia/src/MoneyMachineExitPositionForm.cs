/*
 * Shows one open position's direction, share count, minutes held, dollar and percent gain or loss,
 * and a company logo, and waits for the user to exit, do nothing, or tighten the stop. Each button
 * runs its caller-supplied action and then closes the form. Callers set the properties after
 * construction, and setting Symbol also renames the window and starts the logo lookup. Once the
 * form is shown, a one-second timer counts SecondsToRespond down. At zero it runs the tighten-stop
 * action, or the exit action after TurnOffTightenStop, and closes. Closing stops and unhooks the
 * timer, and clicking the status label or logo sends the symbol to the linked channel.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia {
    /// <summary>
    /// Dialog for one open position: shows its status and runs one of three caller-supplied
    /// actions, either from a button or automatically when the countdown reaches zero.
    /// </summary>
    public class MoneyMachineExitPositionForm : Form, ISymbolLinkingChannel
    {
        /// <summary>
        /// Stays null until Symbol is set, so a status line built earlier reads "of  for" with
        /// nothing between.
        /// </summary>
        private string _symbol = null;
        private bool _long = false;
        /// <summary>
        /// May be signed, and SetMainSymbolStatus shows only its magnitude.
        /// </summary>
        private decimal _shares = decimal.Zero;
        private int _timeInPosition = 0;
        private decimal _percentGainLoss = decimal.Zero;
        private decimal _unrealizedProfit = decimal.Zero;
        /// <summary>
        /// Written by the SecondsToRespond setter and decremented by the timer handler, which runs
        /// on the UI thread through InvokeIfRequired.
        /// </summary>
        private int _secondsToRespond = 0;
        /// <summary>
        /// Picks which action the timeout runs, and TurnOffTightenStop is the only code that clears
        /// it.
        /// </summary>
        private bool _tightenStopOnClose = true;
        /// <summary>
        /// Passed to the external linking call, and it changes only through SetLinkChannel.
        /// </summary>
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so its
        /// handler must marshal to the form.
        /// </summary>
        private System.Timers.Timer _respondTimer = new System.Timers.Timer();

        /// <summary>
        /// The buttons and the timeout invoke these actions directly, so each must be non-null on
        /// any path that can reach it.
        /// </summary>
        private Action _exitPositionAction = null;
        private Action _stayInPositionAction = null;
        private Action _tightenStopAction = null;

        /// <summary>
        /// Base address for logo downloads, with the URL-encoded symbol and ".png" appended.
        /// </summary>
        private string _companyLogosWebResource = @"https://static.logos.example/CompanyLogos/";
        /// <summary>
        /// The form's private copy of the logo, and once set every redraw reuses it without another
        /// lookup.
        /// </summary>
        private Image _logoImage = null;
        /// <summary>
        /// Once set, redraws fill the box with a colour derived from the symbol instead of an
        /// image.
        /// </summary>
        private bool _logoLoadFailed = false;

        private System.ComponentModel.IContainer components = null;
        private Label label2;
        private Label labelPercentGainLoss;
        private Button buttonExitPosition;
        private Button buttonRemainInPosition;
        private Label label3;
        private Label labelSecondsToRespond;
        private Label labelMainSymbolStatus;
        private Label labelUnrealizedProfit;
        private Label label5;
        private Button buttonTightenStop;
        private PictureBox pictureBoxLogo;

        public MoneyMachineExitPositionForm(Action exitPositionAction, Action stayInPositionAction, Action tightenStopAction) {
            InitializeComponent();
            _exitPositionAction = exitPositionAction;
            _stayInPositionAction = stayInPositionAction;
            _tightenStopAction = tightenStopAction;

            // The configured logo source replaces the built-in one. The current value is passed as
            // the default.
            _companyLogosWebResource = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "SINGLE_STOCK_WINDOW"), "SINGLE_STOCK_WINDOW_COMPANYLOGOS"), "SOURCE", _companyLogosWebResource);
        }

        public string Symbol {
            get { return _symbol; }
            set {
                _symbol = value;
                // The window title follows the symbol, e.g. "SPY Trade Status Notification".
                Text = _symbol + " Trade Status Notification";
                // Each of the first four setters rebuilds the whole status line, so they can be
                // assigned in any order. Setting Long first, for example, shows "Long 0 shares of
                // for 0 minutes".
                this.SetMainSymbolStatus();
                // Assigning a symbol also starts the logo lookup, so set it once the form exists.
                this.DrawCompanyLogo(_symbol);
            }
        }

        public bool Long {
            get { return _long; }
            set {
                _long = value;
                this.SetMainSymbolStatus();
            }
        }

        public decimal Shares {
            get { return _shares; }
            set {
                _shares = value;
                this.SetMainSymbolStatus();
            }
        }

        public int TimeInPosition {
            get { return _timeInPosition; }
            set {
                _timeInPosition = value;
                this.SetMainSymbolStatus();
            }
        }

        public decimal PercentGainLoss {
            get { return _percentGainLoss; }
            set {
                _percentGainLoss = value;
                // N2 gives two decimals with group separators, so 1.5 shows as "1.50%" and -0.75
                // shows as "-0.75%".
                labelPercentGainLoss.Text = _percentGainLoss.ToString("N2") + "%";
            }
        }

        public decimal UnrealizedProfit {
            get { return _unrealizedProfit; }
            set {
                _unrealizedProfit = value;
                // The dollar sign is prefixed before formatting, so a loss of 12.5 shows as
                // "$-12.50".
                labelUnrealizedProfit.Text = "$" + _unrealizedProfit.ToString("N2");
                // Zero counts as a gain and shows green.
                labelUnrealizedProfit.ForeColor = _unrealizedProfit >= decimal.Zero ? Color.Green : Color.Red;
            }
        }

        /// <summary>
        /// This is the countdown's starting value. Set it before the form is shown, because each
        /// timer tick decrements the field directly.
        /// </summary>
        public int SecondsToRespond {
            get { return _secondsToRespond; }
            set {
                _secondsToRespond = value;
                // Uses the same format as the timer handler, so the label looks the same before
                // and during the countdown.
                labelSecondsToRespond.Text = _secondsToRespond.ToString() + " seconds";
            }
        }

        /// <summary>
        /// Stores the channel that SendToExternalLinking passes on when the label or logo is
        /// clicked.
        /// </summary>
        public void SetLinkChannel(string linkChannel) {
            _linkChannel = linkChannel;
        }

        public string GetLinkChannel() {
            return _linkChannel;
        }

        private void SendToExternalLinking(string symbol) {
            RecordExternalLinkUseCase(symbol);

            // The details cache may return null, for example before details are loaded, and an
            // empty exchange is then sent.
            SymbolDetailsCacheManager.Info info = GuiEnvironment.FindConnectionMaster("").SymbolDetailsCacheManager.Request(symbol);
            string exchange = info == null ? "" : info.Exchange;

            GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", this, (RowData)null, false, "", false, _linkChannel, (string)null);
        }

        private void RecordExternalLinkUseCase(string symbol) {
            // Records the use with the tag "SS" through the send manager of the connection looked
            // up by "".
            GuiEnvironment.RecordExternalLinkingUseCase(symbol, "SS", GuiEnvironment.FindConnectionMaster("").SendManager);
        }

        /// <summary>
        /// Hides the tighten-stop choice and makes exiting the position the timeout default. The
        /// height shrinks to drop the empty row.
        /// </summary>
        public void TurnOffTightenStop() {
            _tightenStopOnClose = false;
            buttonTightenStop.Enabled = false;
            buttonTightenStop.Visible = false;
            // The buttons are anchored to the bottom, so shrinking the form shifts the two
            // remaining buttons up into the space left by the hidden one.
            this.Height = 214;
        }

        private void SetMainSymbolStatus() {
            // Math.Abs shows a short position's signed share count as a plain count, e.g. -200
            // becomes "200 shares".
            labelMainSymbolStatus.Text = (_long ? "Long" : "Short") + " " + Math.Abs(_shares).ToString("N0") + " shares of " + _symbol + " for " + _timeInPosition.ToString("N0") + " minutes";
        }

        /// <summary>
        /// Fires once a second off the UI thread. All label and field updates run through
        /// InvokeIfRequired.
        /// </summary>
        private void _respondTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // The decrement, label update and timeout check all run inside this delegate, so they
            // are serialized with button clicks on the UI thread.
            MiscHelper.InvokeIfRequired(this, delegate {
                // For example, a start of 30 shows "29 seconds" after the first tick, and the
                // action runs on the thirtieth tick, about 30 seconds after Shown.
                _secondsToRespond--;
                labelSecondsToRespond.Text = _secondsToRespond.ToString() + " seconds";

                // Using <= means a starting value of zero or less still triggers on the first tick
                // instead of counting down forever.
                if(_secondsToRespond <= 0) {
                    // Timeout default: tighten the stop unless TurnOffTightenStop was called,
                    // otherwise exit.
                    if(_tightenStopOnClose) {
                        _tightenStopAction.Invoke();
                    } else {
                        _exitPositionAction.Invoke();
                    }

                    // Close raises FormClosing, which stops the timer so the timeout action does
                    // not run again on the next tick.
                    this.Close();
                }
            });
        }

        private void MoneyMachineExitPositionForm_Shown(object sender, EventArgs e) {
            // The countdown starts only once the dialog is visible, not when it is constructed.
            _respondTimer.Elapsed += _respondTimer_Elapsed;
            // One tick per 1000 ms matches the "seconds" the label shows.
            _respondTimer.Interval = 1000;
            _respondTimer.Start();
        }

        private void MoneyMachineExitPositionForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Stopping and unhooking the timer ensures no default action runs after the user has
            // already chosen and closed the form.
            _respondTimer.Stop();
            _respondTimer.Elapsed -= _respondTimer_Elapsed;
        }

        /// <summary>
        /// The action runs before Close, and FormClosing then stops the timer so the timeout
        /// default cannot follow the user's choice.
        /// </summary>
        private void buttonExitPosition_Click(object sender, EventArgs e) {
            _exitPositionAction();
            this.Close();
        }

        private void buttonRemainInPosition_Click(object sender, EventArgs e) {
            _stayInPositionAction();
            this.Close();
        }

        private void buttonTightenStop_Click(object sender, EventArgs e) {
            _tightenStopAction();
            this.Close();
        }

        /// <summary>
        /// Sends the current symbol, together with its exchange when known, to the linked channel.
        /// </summary>
        private void labelMainSymbolStatus_Click(object sender, EventArgs e) {
            this.SendToExternalLinking(_symbol);
        }

        /// <summary>
        /// Lookup order: image this form already holds, then a recorded failure (plain colour from
        /// the symbol), then the shared cache, then a download.
        /// </summary>
        private void DrawCompanyLogo(string symbol) {
            // The stored image is resized to the picture box size, 40 by 40 as laid out, on each
            // redraw.
            if(_logoImage != null) {
                pictureBoxLogo.Image = CollaborateForm.resizeImage(_logoImage, new Size(pictureBoxLogo.Width, pictureBoxLogo.Height));
            } else if(_logoLoadFailed) {
                // The image is cleared so that only the symbol's colour shows.
                pictureBoxLogo.BackColor = CompanyLogoManager.ColorFromSymbol(symbol);
                pictureBoxLogo.Image = null;
            } else if(GuiEnvironment.CompanyLogoCache.ContainsKey(symbol)) {
                // The form keeps its own clone, so resizing or disposing it leaves the shared
                // cached image untouched.
                _logoImage = (Image)GuiEnvironment.CompanyLogoCache[symbol].Clone();
                pictureBoxLogo.Image = CollaborateForm.resizeImage(_logoImage, new Size(pictureBoxLogo.Width, pictureBoxLogo.Height));
            } else {
                // Not awaited. The download finishes in the background and calls back into
                // DrawCompanyLogo.
                Task t = LoadCompanyLogo(symbol);
            }
        }

        /// <summary>
        /// Runs the download on a thread-pool thread. The symbol is URL-encoded, so a symbol "BRK
        /// B" requests "BRK+B.png".
        /// </summary>
        private async Task LoadCompanyLogo(string symbol) {
            await Task.Run(delegate {
                string resource = _companyLogosWebResource + System.Net.WebUtility.UrlEncode(symbol) + ".png";

                try {
                    // Re-checked inside the task so a second call does not download again once an
                    // image or failure is recorded.
                    if(_logoImage == null && !_logoLoadFailed) {
                        using(var webClient = new System.Net.WebClient()) {
                            // DownloadData throws on network or HTTP errors and Image.FromStream
                            // throws on data that is not an image. Both land in the catch below.
                            using(var ms = new System.IO.MemoryStream(webClient.DownloadData(resource))) {
                                using(Image img = Image.FromStream(ms)) {
                                    // The image is copied into a new Bitmap because one from
                                    // Image.FromStream depends on its stream, which is disposed
                                    // here.
                                    _logoImage = new Bitmap(img);

                                    // Another form may cache the same symbol concurrently. This is
                                    // treated as failure only if the add fails and the key is
                                    // still absent afterwards.
                                    if(!GuiEnvironment.CompanyLogoCache.ContainsKey(symbol) && !GuiEnvironment.CompanyLogoCache.TryAdd(symbol, new Bitmap(img)) && !GuiEnvironment.CompanyLogoCache.ContainsKey(symbol)) {
                                        _logoLoadFailed = true;
                                        // Returning here leaves the delegate before the redraw
                                        // call below runs.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                } catch(Exception e) {
                    // Any exception from the download, decode or cache add lands here and marks
                    // the lookup failed for this form.
                    _logoLoadFailed = true;
                    e.ToString();
                }

                // By now either _logoImage or _logoLoadFailed is normally set, so this redraw
                // takes one of the first two branches.
                MiscHelper.InvokeIfRequired(this, delegate {
                    // Marshalled to the UI thread because the picture box must be updated there.
                    DrawCompanyLogo(symbol);
                });
            });
        }

        /// <summary>
        /// Same as clicking the status label, so the logo acts as a second link target.
        /// </summary>
        private void pictureBoxLogo_Click(object sender, EventArgs e) {
            this.SendToExternalLinking(_symbol);
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout, including the event wiring for the buttons, label, logo, Shown and
        /// FormClosing, so a renamed handler must also be renamed here. ControlBox is off, so the
        /// title bar shows no close button.
        /// </summary>
        private void InitializeComponent() {
            label2 = new System.Windows.Forms.Label();
            labelPercentGainLoss = new System.Windows.Forms.Label();
            buttonExitPosition = new System.Windows.Forms.Button();
            buttonRemainInPosition = new System.Windows.Forms.Button();
            label3 = new System.Windows.Forms.Label();
            labelSecondsToRespond = new System.Windows.Forms.Label();
            labelMainSymbolStatus = new System.Windows.Forms.Label();
            labelUnrealizedProfit = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            buttonTightenStop = new System.Windows.Forms.Button();
            pictureBoxLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBoxLogo)).BeginInit();
            SuspendLayout();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new System.Drawing.Point(59, 61);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(99, 13);
            label2.TabIndex = 1;
            label2.Text = "Percent Gain/Loss:";
            // 
            // labelPercentGainLoss
            // 
            labelPercentGainLoss.AutoSize = true;
            labelPercentGainLoss.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelPercentGainLoss.Location = new System.Drawing.Point(160, 61);
            labelPercentGainLoss.Name = "labelPercentGainLoss";
            labelPercentGainLoss.Size = new System.Drawing.Size(23, 13);
            labelPercentGainLoss.TabIndex = 3;
            labelPercentGainLoss.Text = "0%";
            // 
            // buttonExitPosition
            // 
            buttonExitPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            buttonExitPosition.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            buttonExitPosition.Location = new System.Drawing.Point(47, 145);
            buttonExitPosition.Name = "buttonExitPosition";
            buttonExitPosition.Size = new System.Drawing.Size(158, 22);
            buttonExitPosition.TabIndex = 2;
            buttonExitPosition.Text = "Exit Position";
            buttonExitPosition.UseVisualStyleBackColor = true;
            buttonExitPosition.Click += new System.EventHandler(this.buttonExitPosition_Click);
            // 
            // buttonRemainInPosition
            // 
            buttonRemainInPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            buttonRemainInPosition.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            buttonRemainInPosition.Location = new System.Drawing.Point(47, 173);
            buttonRemainInPosition.Name = "buttonRemainInPosition";
            buttonRemainInPosition.Size = new System.Drawing.Size(158, 22);
            buttonRemainInPosition.TabIndex = 3;
            buttonRemainInPosition.Text = "Do Nothing";
            buttonRemainInPosition.UseVisualStyleBackColor = true;
            buttonRemainInPosition.Click += new System.EventHandler(this.buttonRemainInPosition_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(8, 91);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(90, 13);
            label3.TabIndex = 6;
            label3.Text = "Next action in:";
            // 
            // labelSecondsToRespond
            // 
            labelSecondsToRespond.AutoSize = true;
            labelSecondsToRespond.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelSecondsToRespond.Location = new System.Drawing.Point(101, 91);
            labelSecondsToRespond.Name = "labelSecondsToRespond";
            labelSecondsToRespond.Size = new System.Drawing.Size(14, 13);
            labelSecondsToRespond.TabIndex = 7;
            labelSecondsToRespond.Text = "0";
            // 
            // labelMainSymbolStatus
            // 
            labelMainSymbolStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelMainSymbolStatus.Location = new System.Drawing.Point(10, 9);
            labelMainSymbolStatus.Name = "labelMainSymbolStatus";
            labelMainSymbolStatus.Size = new System.Drawing.Size(240, 29);
            labelMainSymbolStatus.TabIndex = 9;
            labelMainSymbolStatus.Text = "Long 0 shares of SPY for 5 minutes";
            labelMainSymbolStatus.Click += new System.EventHandler(this.labelMainSymbolStatus_Click);
            // 
            // labelUnrealizedProfit
            // 
            labelUnrealizedProfit.AutoSize = true;
            labelUnrealizedProfit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelUnrealizedProfit.Location = new System.Drawing.Point(160, 41);
            labelUnrealizedProfit.Name = "labelUnrealizedProfit";
            labelUnrealizedProfit.Size = new System.Drawing.Size(39, 13);
            labelUnrealizedProfit.TabIndex = 13;
            labelUnrealizedProfit.Text = "$0.00";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label5.Location = new System.Drawing.Point(59, 41);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(89, 13);
            label5.TabIndex = 12;
            label5.Text = "Dollar Gain/Loss:";
            // 
            // buttonTightenStop
            // 
            buttonTightenStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            buttonTightenStop.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonTightenStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            buttonTightenStop.Location = new System.Drawing.Point(47, 117);
            buttonTightenStop.Name = "buttonTightenStop";
            buttonTightenStop.Size = new System.Drawing.Size(158, 22);
            buttonTightenStop.TabIndex = 1;
            buttonTightenStop.Text = "Tighten Stop by 50%";
            buttonTightenStop.UseVisualStyleBackColor = true;
            buttonTightenStop.Click += new System.EventHandler(this.buttonTightenStop_Click);
            // 
            // pictureBoxLogo
            // 
            pictureBoxLogo.Location = new System.Drawing.Point(14, 41);
            pictureBoxLogo.Name = "pictureBoxLogo";
            pictureBoxLogo.Size = new System.Drawing.Size(40, 40);
            pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pictureBoxLogo.TabIndex = 14;
            pictureBoxLogo.TabStop = false;
            pictureBoxLogo.Click += new System.EventHandler(pictureBoxLogo_Click);
            // 
            // MoneyMachineExitPositionForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(262, 203);
            ControlBox = false;
            Controls.Add(pictureBoxLogo);
            Controls.Add(buttonTightenStop);
            Controls.Add(labelUnrealizedProfit);
            Controls.Add(label5);
            Controls.Add(labelMainSymbolStatus);
            Controls.Add(labelSecondsToRespond);
            Controls.Add(label3);
            Controls.Add(buttonRemainInPosition);
            Controls.Add(buttonExitPosition);
            Controls.Add(labelPercentGainLoss);
            Controls.Add(label2);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "MoneyMachineExitPositionForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "SPY Trade Status Notification";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(MoneyMachineExitPositionForm_FormClosing);
            Shown += new System.EventHandler(MoneyMachineExitPositionForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(pictureBoxLogo)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
