using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The strip of the main window that shows the connection to the server: whether it is up,
    /// the last round trip (one tick a ping answer), whether the account is in good standing and
    /// whether the Lightspeed login is on. MakeHardReset drops the connection so that it opens
    /// again.
    /// </summary>
    public class TickPanel : Panel
    {
        private const int TICKS_SHOWN = 20;

        private IConnectionMaster _connectionMaster;
        private readonly Timer _refreshTimer = new Timer { Interval = 1000 };
        private TimeSpan? _lastPing;
        private DateTime _lastPingTime = DateTime.MinValue;
        private int _tickCount;
        private bool _accountStatusIsGood = true;
        private bool _lightSpeedEnabled;

        public TickPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            _refreshTimer.Tick += (sender, e) => Invalidate();
        }

        /// <summary>The colour at the bottom of the gradient.</summary>
        public Color BottomColor { get; set; } = Color.White;

        /// <summary>Paint the background as a gradient from BackColor to BottomColor.</summary>
        public bool UseGradient { get; set; }

        /// <summary>The colour of the ping text; null for the one that tells the state.</summary>
        public Color? CustomPingStringColor { get; set; }

        /// <summary>
        /// Follows the connection's pings; a second call moves to another connection.
        /// </summary>
        public void InitializeConnection(IConnectionMaster connectionMaster)
        {
            if (_connectionMaster != null && _connectionMaster.PingManager != null)
            {
                _connectionMaster.PingManager.PingUpdate -= PingManager_PingUpdate;
            }
            _connectionMaster = connectionMaster;
            _lastPing = null;
            if (_connectionMaster != null && _connectionMaster.PingManager != null)
            {
                _connectionMaster.PingManager.PingUpdate += PingManager_PingUpdate;
            }
            _refreshTimer.Start();
            Invalidate();
        }

        private void PingManager_PingUpdate(TimeSpan pingTime)
        {
            _lastPing = pingTime;
            _lastPingTime = DateTime.UtcNow;
            _tickCount++;
            if (IsHandleCreated && !IsDisposed)
            {
                this.BeginInvokeIfRequired(Invalidate);
            }
        }

        public void SetCurrentAccountStatusIsGood(bool good)
        {
            _accountStatusIsGood = good;
            Invalidate();
        }

        public void setLightSpeedStatus(bool enabled)
        {
            _lightSpeedEnabled = enabled;
            Invalidate();
        }

        /// <summary>
        /// Drops the connection; the next request opens a new one.
        /// </summary>
        public void MakeHardReset()
        {
            _lastPing = null;
            _tickCount = 0;
            if (_connectionMaster != null && _connectionMaster.ConnectionBase != null)
            {
                _connectionMaster.ConnectionBase.Reset();
            }
            Invalidate();
        }

        /// <summary>
        /// The line the panel shows.
        /// </summary>
        public string StatusText
        {
            get
            {
                bool connected = _connectionMaster != null && _connectionMaster.ConnectionBase != null && _connectionMaster.ConnectionBase.IsConnected;
                string text = connected ? "Connected" : "Not connected";
                if (connected && _lastPing.HasValue)
                {
                    text += " - ping " + (int)_lastPing.Value.TotalMilliseconds + " ms";
                }
                if (!_accountStatusIsGood)
                {
                    text += " - check your account status";
                }
                if (_lightSpeedEnabled)
                {
                    text += " - Lightspeed";
                }
                return text;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (UseGradient && ClientRectangle.Width > 0 && ClientRectangle.Height > 0)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, BackColor, BottomColor, LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(brush, ClientRectangle);
                }
                return;
            }
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            bool recent = _lastPing.HasValue && DateTime.UtcNow - _lastPingTime < TimeSpan.FromMinutes(1);
            Color stateColor = recent ? Color.LimeGreen : Color.OrangeRed;
            int tickWidth = Math.Max(2, ClientSize.Width / (TICKS_SHOWN * 2));
            int tickHeight = Math.Max(2, ClientSize.Height / 6);
            using (SolidBrush tickBrush = new SolidBrush(stateColor))
            using (SolidBrush dimBrush = new SolidBrush(Color.FromArgb(60, BottomColor)))
            {
                for (int i = 0; i < TICKS_SHOWN; i++)
                {
                    Rectangle tick = new Rectangle(4 + i * tickWidth * 2, ClientSize.Height - tickHeight - 4, tickWidth, tickHeight);
                    e.Graphics.FillRectangle(i < _tickCount % (TICKS_SHOWN + 1) ? tickBrush : dimBrush, tick);
                }
            }
            TextRenderer.DrawText(e.Graphics, StatusText, Font, new Point(4, 4), CustomPingStringColor ?? (recent ? BottomColor : stateColor));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTimer.Dispose();
                if (_connectionMaster != null && _connectionMaster.PingManager != null)
                {
                    _connectionMaster.PingManager.PingUpdate -= PingManager_PingUpdate;
                }
            }
            base.Dispose(disposing);
        }
    }
}
