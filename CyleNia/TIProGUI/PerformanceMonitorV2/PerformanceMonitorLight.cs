/*
 * Builds the round status light for a strip: a 14 by 14 panel whose Paint draws a circle in the
 * color of the latest PerformanceMonitorService reading, with a tooltip naming the health and a
 * click that calls the given action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>
    /// The monitor light of the main window's strip: green, amber or red after the monitor's
    /// last reading; a click opens the monitor.
    /// </summary>
    public static class PerformanceMonitorLight
    {
        public static Color ColorOf(PerformanceHealth health)
        {
            // Poor is red, Busy orange, and Good, or any other value, green.
            return health == PerformanceHealth.Poor ? Color.Red : health == PerformanceHealth.Busy ? Color.Orange : Color.LimeGreen;
        }

        public static Control Create(Action open)
        {
            Panel light = new Panel { Size = new Size(14, 14), Margin = new Padding(4), Cursor = Cursors.Hand, BackColor = Color.Transparent };
            ToolTip tip = new ToolTip();
            // Shared by the Paint and Sampled handlers; Good until the first reading arrives.
            PerformanceHealth health = PerformanceHealth.Good;
            light.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Brush brush = new SolidBrush(ColorOf(health)))
                {
                    // Inset by one pixel and drawn 3 pixels smaller than the panel, so the
                    // 14-pixel panel gets an 11-pixel circle clear of its edges.
                    e.Graphics.FillEllipse(brush, 1, 1, light.Width - 3, light.Height - 3);
                }
            };
            Action<PerformanceSample> sampled = sample =>
            {
                if (light.IsDisposed)
                {
                    return;
                }
                health = sample.Health;
                tip.SetToolTip(light, "Performance: " + health);
                light.Invalidate();
            };
            PerformanceMonitorService.Sampled += sampled;
            // Sampled is a static event, so without this the disposed panel would stay subscribed.
            light.Disposed += (s, e) => PerformanceMonitorService.Sampled -= sampled;
            light.Click += (s, e) => open?.Invoke();
            tip.SetToolTip(light, "Performance Monitor");
            return light;
        }
    }
}
