using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// Opening windows quietly while the coach arranges them: between Begin and Stop, a new
    /// window of the given kinds is held (transparent) until Show shows it after it settled.
    /// </summary>
    public static class CoachQuietOpen
    {
        private static Type[] _types = new Type[0];
        private static HashSet<Form> _before = new HashSet<Form>();
        private static readonly HashSet<Form> _held = new HashSet<Form>();

        public static void Begin(Type[] types)
        {
            _types = types ?? new Type[0];
            _before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        }

        /// <summary>Ends the quiet time; the windows it held stay held until Show.</summary>
        public static void Stop()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!_before.Contains(form) && _types.Any(t => t.IsInstanceOfType(form)) && !form.IsDisposed)
                {
                    Hold(form);
                }
            }
            _types = new Type[0];
            _before = new HashSet<Form>();
        }

        public static bool IsHeld(Form form)
        {
            return form != null && _held.Contains(form);
        }

        /// <summary>Shows a held window once settleMilliseconds have passed.</summary>
        public static void Show(Form form, int settleMilliseconds)
        {
            if (form == null || form.IsDisposed)
            {
                return;
            }
            Hold(form);
            Timer timer = new Timer { Interval = Math.Max(1, settleMilliseconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                timer.Dispose();
                _held.Remove(form);
                if (!form.IsDisposed)
                {
                    form.Opacity = 1;
                    form.BringToFront();
                }
            };
            timer.Start();
        }

        private static void Hold(Form form)
        {
            if (_held.Add(form))
            {
                form.Opacity = 0;
                form.FormClosed += (s, e) => _held.Remove(form);
            }
        }
    }
}
