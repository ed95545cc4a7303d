using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ModernTheme;
using CyleNia.TIProGUI.OptionsV2;
using CyleNia.TIProGUI.WatchlistV2;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.AddPositionV2
{
    /// <summary>
    /// The modern Add a Position window: a small fixed-size dialog whose WPF body
    /// <see cref="AddPositionV2View"/> is hosted in an <see cref="ElementHost"/>, with the custom
    /// title bar at its top edge.
    /// 
    /// Its height is measured from the body, and <see cref="WindowSizing.ClientSize"/> fits the bounds
    /// to the screen the cursor is on.
    /// 
    /// The dialog is shown modally. OK or Cancel is set from the view's close request.
    /// </summary>
    public sealed class AddPositionWindowV2 : Form
    {
        /// <summary>The 490-wide dialog content.</summary>
        private const double ContentWidth = 490;

        private AddPositionV2View _view;
        private readonly AddPositionModel _model;
        private ElementHost _host;

        public AddPositionWindowV2(
            IList<Account> accounts,
            IEnumerable<Account> preferred = null,
            IWatchlistSymbolLookup lookup = null,
            Func<DateTime> now = null)
        {
            // A null list is refused outright; null entries inside it are dropped below rather
            // than offered as choices.
            if (accounts == null)
                throw new ArgumentNullException("accounts");

            // Each choice keeps the Account itself as its handle, which SelectedAccount casts
            // back; the shown label is PrivacyName.
            List<AccountChoice> choices = accounts
                .Where(a => a != null)
                .Select(a => new AccountChoice(a, a.PrivacyName))
                .ToList();
            // Without a lookup the symbol service is used; a null clock is passed on to the model
            // as it stands.
            _model = new AddPositionModel(
                choices,
                preferred == null ? null : preferred.Cast<object>(),
                lookup ?? new SymbolServiceLookup(),
                now);

            // A half-built form still owns window resources, so it is disposed before the failure
            // goes on to the caller, which falls back to the classic form.
            try
            {
                Build();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        private void Build()
        {
            Text = "Add a Position";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            // A fixed dialog.
            FormBorderStyle = FormBorderStyle.FixedDialog;

            // The shared icon is optional; any failure reading or setting it leaves the default
            // icon rather than stopping the dialog.
            try
            {
                if (GuiEnvironment.Icon != null)
                    Icon = GuiEnvironment.Icon;
            }
            catch (Exception) { }

            _view = new AddPositionV2View();
            BackColor = _view.BackgroundColor;
            // The form's own background shows around and behind the hosted body, so it follows the
            // view's colours when the theme changes.
            _view.ColorsChanged += () => BackColor = _view.BackgroundColor;
            _view.CloseRequested += saved =>
            {
                DialogResult = saved ? DialogResult.OK : DialogResult.Cancel;
                Close();
            };
            // The model is attached before measuring, so the desired height covers the filled-in
            // body.
            _view.Attach(_model);

            // Measure the body at the content width to get the height it wants; the bounds keep a
            // floor of 340.
            _view.Measure(new System.Windows.Size(ContentWidth, double.PositiveInfinity));
            // 46 is added to the measured body height before the floor applies; a body measuring
            // 400 gives 446, one measuring 250 gives 340.
            double contentHeight = Math.Max(340, _view.DesiredSize.Height + 46);

            // The screen under the cursor is used, not the owner's, because WindowSizing fits the
            // bounds to that screen's working area.
            Rectangle screen = Screen.FromPoint(Cursor.Position).WorkingArea;
            double scale = WindowSizing.ScreenScale();
            ClientSize = WindowSizing.ClientSize(ContentWidth, contentHeight, ContentWidth, contentHeight, screen, scale);

            _host = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = _view,
            };
            Controls.Add(_host);

            // The custom title bar, clinging to the window's top edge.
            ModernTitleBar.Follow(this, () => _view.ThemePalette);
        }

        /// <summary>The model behind the dialog, for callers that want the whole of it.</summary>
        public AddPositionModel Model { get { return _model; } }

        /// <summary>The body view, for tests to reach the controls.</summary>
        public AddPositionV2View View { get { return _view; } }

        /// <summary>The model's symbol.</summary>
        public string Symbol { get { return _model.Symbol; } }

        /// <summary>The chosen account's handle, or null.</summary>
        public Account SelectedAccount
        {
            get
            {
                AccountChoice choice = _model.SelectedAccount;
                return choice == null ? null : choice.Handle as Account;
            }
        }

        /// <summary>The entered price, or -1 when unset (Position's convention).</summary>
        public double EntryPrice { get { return _model.EntryPrice ?? -1d; } }

        /// <summary>1 when long, 0 when short (Position.IsLong's convention), defaulting to long.</summary>
        public short IsLong { get { return (short)(_model.IsLong == false ? 0 : 1); } }

        /// <summary>The entered quantity, or -1 when unset.</summary>
        public int Shares { get { return _model.Shares ?? -1; } }

        /// <summary>The chosen entry date, or now when unset.</summary>
        public DateTime EntryDate { get { return _model.EntryDate ?? DateTime.Now; } }

        /// <summary>
        /// The WPF view is disposed by hand on the disposing path; a failed Build reaches here with
        /// _view possibly still null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _view != null)
                _view.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Activate and focus the host so keyboard input goes into the WPF body straight away.
            Activate();
            _host.Focus();
        }
    }
}
