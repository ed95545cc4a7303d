using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    // ---------------------------------------------------------------------
    // Hold to confirm
    //
    // A destructive button must not fire on a click. Press and hold and a
    // fill builds left to right; the action runs only if the pointer is
    // still down when it completes. Letting go (or losing the mouse
    // capture) cancels.
    //
    // HoldProgress is the whole rule - time held against time needed, a
    // fraction 0..1 to draw the fill - and is static so it can run without
    // a control.
    // ---------------------------------------------------------------------
    public sealed class HoldToConfirmButton : Border
    {
        /// <summary>
        /// The hold must last this long; HoldProgress reaches 1 only at or after it.
        /// </summary>
        public static readonly TimeSpan HoldFor = TimeSpan.FromMilliseconds(900);

        public event Action Confirmed;

        private readonly Border _fill;
        private readonly TextBlock _label;
        private readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(16)   // ~60 fps - a fill that chops reads as broken
        };
        private DateTime _pressedAt;
        private bool _holding;

        public string Text { get { return _label.Text; } set { if (_label.Text != value) _label.Text = value ?? ""; } }

        public HoldToConfirmButton(string softBrush = "LossSoftBrush", string strongBrush = "LossBrush")
        {
            CornerRadius = new CornerRadius(11); BorderThickness = new Thickness(1); Cursor = Cursors.Hand;
            Margin = new Thickness(0, 0, 6, 0);
            SetResourceReference(BackgroundProperty, softBrush);
            SetResourceReference(BorderBrushProperty, strongBrush);
            ClipToBounds = true;

            var host = new Grid();
            _fill = new Border { HorizontalAlignment = HorizontalAlignment.Left, Width = 0, CornerRadius = new CornerRadius(10) };
            _fill.SetResourceReference(BackgroundProperty, strongBrush);
            _fill.Opacity = 0.35;
            _label = new TextBlock { FontSize = 11, FontWeight = FontWeights.SemiBold, Margin = new Thickness(10, 3, 10, 3),
                VerticalAlignment = VerticalAlignment.Center };
            _label.SetResourceReference(TextBlock.ForegroundProperty, strongBrush);
            host.Children.Add(_fill);
            host.Children.Add(_label);
            Child = host;

            _timer.Tick += (s, e) => Tick();
            // Capturing the mouse keeps the release event coming to this button even if the
            // pointer leaves it, so letting go anywhere still cancels.
            MouseLeftButtonDown += (s, e) => { _pressedAt = DateTime.UtcNow; _holding = true; CaptureMouse(); _timer.Start(); e.Handled = true; };
            MouseLeftButtonUp += (s, e) => { Release(); e.Handled = true; };
            // Losing capture (another window, an alert) ends the hold the same way as letting go,
            // so the action never fires without a held button.
            LostMouseCapture += (s, e) => Release();
        }

        private void Tick()
        {
            if (!_holding) return;
            double progress = HoldProgress(DateTime.UtcNow - _pressedAt, HoldFor);
            // Width follows ActualWidth, so a button 120 wide shows a 60-wide fill at 450 ms of a
            // 900 ms hold.
            _fill.Width = ActualWidth * progress;
            if (progress < 1) return;
            Release();                // stop before confirming, so a re-entrant Release is a no-op
            Confirmed?.Invoke();
        }

        private void Release()
        {
            if (!_holding) return;
            _holding = false;
            _timer.Stop();
            // The fill snaps back to empty on every release, confirmed or not.
            _fill.Width = 0;
            // Release may itself run from LostMouseCapture; the _holding guard above keeps that
            // second call from doing anything.
            if (IsMouseCaptured) ReleaseMouseCapture();
        }

        // ----- The rule ------------------------------------------------------------

        // 0..1 toward needed, never past it - the fill cannot be lengthened by holding longer.
        public static double HoldProgress(TimeSpan held, TimeSpan needed)
        {
            // A zero or negative requirement counts as already complete, which also avoids
            // dividing by zero.
            if (needed <= TimeSpan.Zero) return 1;
            // Clamped at 0 too, so a clock step backwards cannot give a negative width.
            return Math.Max(0, Math.Min(1, held.TotalMilliseconds / needed.TotalMilliseconds));
        }
    }
}
