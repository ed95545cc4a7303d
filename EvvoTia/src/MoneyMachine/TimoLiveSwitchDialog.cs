/*
 * Shows a modal card that must be confirmed before a live brokerage account starts trading, and
 * sets a true dialog result only when the user has typed LIVE and pressed the start button. Ask
 * builds the card and, if given a check, polls it once a second while the card is open, closing
 * the card with false once the check reports the account is already driving. The constructor lays
 * out a heading, prose, the safety-net checklist, the typed-word input and two buttons. IsLive is
 * the single test that both enables the start button and guards its click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The last step before money moves: put a LIVE brokerage account behind the app.
    /// A card naming WHO is about to trade, every trade's safety net spelled out,
    /// and one deliberate act to start.
    /// </summary>
    internal sealed class TimoLiveSwitchDialog : MmCardWindow
    {
        /// <summary>
        /// One deliberate act. If [alreadyDriving] says this account is already
        /// driving when the confirm arrives, the dialog closes - the decision is gone.
        /// </summary>
        public static bool Ask(
            System.Windows.Forms.IWin32Window owner,
            string accountName,
            string text,
            Func<bool> alreadyDriving = null)
        {
            TimoLiveSwitchDialog card = new TimoLiveSwitchDialog(accountName, text);

            // watch stays null and no timer is created when alreadyDriving is null, so only the
            // user can close the card.
            DispatcherTimer watch = null;
            if (alreadyDriving != null)
            {
                watch = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                watch.Tick += (s, e) =>
                {
                    bool taken = false;
                    // An exception from the callback leaves taken false, so a failing check counts
                    // as not yet driving and is tried again on the next tick.
                    try
                    {
                        taken = alreadyDriving();
                    }
                    catch (Exception crapOut)
                    {
                        crapOut.ToString();
                    }
                    if (!taken)
                        return;

                    // Stopping before setting DialogResult, which closes a modal WPF window, keeps
                    // later ticks from firing against a closing card.
                    watch.Stop();
                    card.DialogResult = false;
                };
                // The timer runs only between Loaded and Closed, so it stops however the card
                // closes, by button, Escape or this poll.
                card.Loaded += (s, e) => watch.Start();
                card.Closed += (s, e) => watch.Stop();
            }

            return ModernWindowHost.ShowDialog(card, owner);
        }

        private TimoLiveSwitchDialog(
            string accountName,
            string text)
            : base("TIGmo - Go live")
        {
            this.Head(TimoAccountSwitch.ConfirmHead(accountName), "GainBrush");
            this.Prose(text, "TextBrush");
            this.AddToBody(Checks());

            TextBox word = this.AddInput("Type LIVE to start:", "TextMutedBrush");

            Button notYet = this.AddButton(
                "Not yet",
                false,
                false,
                delegate ()
                {
                    this.DialogResult = false;
                });
            // IsCancel maps the Escape key to this button, giving the same false result.
            notYet.IsCancel = true;

            Button go = this.AddButton(
                "Start driving " + accountName,
                true,
                false,
                delegate ()
                {
                    // The click checks the typed word again instead of trusting IsEnabled alone.
                    if (IsLive(word.Text))
                        this.DialogResult = true;
                });
            go.SetResourceReference(Control.BackgroundProperty, "GainBrush");
            go.SetResourceReference(Control.BorderBrushProperty, "GainBrush");
            go.Foreground = Brushes.White;
            go.FontWeight = FontWeights.SemiBold;
            // Starts disabled because the input starts empty; the TextChanged handler re-evaluates
            // on every edit, so typing " live " enables it.
            go.IsEnabled = false;

            word.TextChanged += (s, e) => go.IsEnabled = IsLive(word.Text);
            this.Loaded += (s, e) => word.Focus();
        }

        /// <summary>What every trade in the machine is protected by, in plain words.</summary>
        internal static readonly string[] SafetyNet = new string[]
        {
            "Every trade has a stop",
            "A daily loss limit",
            "Pause or stop me anytime",
        };

        private static UIElement Checks()
        {
            WrapPanel wrap = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
            // Each SafetyNet entry becomes one check mark and label pair, and the WrapPanel moves
            // pairs onto a new row when the card is too narrow.
            foreach (string check in SafetyNet)
            {
                StackPanel pair = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 16, 4)
                };

                TextBlock mark = new TextBlock
                {
                    Text = "✓",
                    FontWeight = FontWeights.Bold,
                    FontSize = 13,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                mark.SetResourceReference(TextBlock.ForegroundProperty, "GainBrush");

                TextBlock words = new TextBlock { Text = check, FontSize = 12.5 };
                words.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

                pair.Children.Add(mark);
                pair.Children.Add(words);
                wrap.Children.Add(pair);
            }
            return wrap;
        }

        private static bool IsLive(string text)
        {
            // Null counts as empty, and trimming plus upper-casing means "Live" or " live " match
            // while "LIVE!" or "LIV" do not.
            return "LIVE" == (text ?? "").Trim().ToUpperInvariant();
        }
    }
}
