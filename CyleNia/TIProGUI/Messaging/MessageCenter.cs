using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI.OptionsV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.Messaging
{
    /// <summary>
    /// The on-screen messages: small notes in a corner of the chosen screen
    /// (NotificationSettings). The server's in-app promotions (IN_APP_PROMOTIONS, one
    /// PROMOTION node each with ID, TITLE, TEXT and BUTTON) are shown once each to the users
    /// whose plan has them; which were seen is kept per user in the data directory. Other
    /// sources post their own messages.
    /// </summary>
    public static class MessageCenter
    {
        /// <summary>How the center reaches the program.</summary>
        public sealed class Wiring
        {
            public Form Main { get; set; }
            public Func<MessagePlan> Plan { get; set; }
            public Func<string> User { get; set; }
            public Func<string> DataDirectory { get; set; }
            public Func<XmlNode> ServerPromotions { get; set; }
            public Action OpenPlans { get; set; }
        }

        private static readonly List<Form> _open = new List<Form>();
        private static readonly List<Action<MessagePlan>> _sources = new List<Action<MessagePlan>>();
        private static Wiring _wiring;

        public static bool Started
        {
            get { return _wiring != null; }
        }

        public static void Start(Wiring wiring)
        {
            _wiring = wiring;
            Recheck();
        }

        /// <summary>A source of messages, asked on every recheck with the plan in force.</summary>
        public static void AddSource(Action<MessagePlan> source)
        {
            _sources.Add(source);
        }

        /// <summary>Looks again for messages to show (after the account or settings changed).</summary>
        public static void Recheck()
        {
            Wiring wiring = _wiring;
            if (wiring == null || wiring.Main == null || wiring.Main.IsDisposed)
            {
                return;
            }
            MessagePlan plan;
            try
            {
                plan = wiring.Plan?.Invoke() ?? MessagePlan.Nothing;
            }
            catch (Exception exception)
            {
                SupportUploadLogger.LogError("MessageCenter - the plan could not be worked out", exception);
                return;
            }
            if (plan.ShowsPromotions)
            {
                ShowPromotions(wiring);
            }
            foreach (Action<MessagePlan> source in _sources.ToArray())
            {
                try
                {
                    source(plan);
                }
                catch (Exception exception)
                {
                    SupportUploadLogger.LogError("MessageCenter - a message source failed", exception);
                }
            }
        }

        /// <summary>Moves the messages on screen to the corner now chosen.</summary>
        public static void PlacementChanged()
        {
            int index = 0;
            foreach (Form note in _open.Where(f => !f.IsDisposed).ToList())
            {
                Place(note, index++);
            }
        }

        /// <summary>
        /// Shows a message unless the user has already seen the one with this id. The button
        /// (when there is text for it) runs act and closes the message.
        /// </summary>
        public static void Post(string id, string title, string text, string buttonText, Action act)
        {
            Wiring wiring = _wiring;
            if (wiring == null || wiring.Main == null || wiring.Main.IsDisposed)
            {
                return;
            }
            if (wiring.Main.InvokeRequired)
            {
                wiring.Main.BeginInvoke(new MethodInvoker(() => Post(id, title, text, buttonText, act)));
                return;
            }
            HashSet<string> seen = Seen(wiring);
            if (id != null && seen.Contains(id))
            {
                return;
            }
            if (id != null)
            {
                seen.Add(id);
                SaveSeen(wiring, seen);
            }
            Form note = MakeNote(title, text, buttonText, act);
            _open.Add(note);
            note.FormClosed += (s, e) => _open.Remove(note);
            Place(note, _open.Count - 1);
            note.Show(wiring.Main);
        }

        private static void ShowPromotions(Wiring wiring)
        {
            XmlNode promotions = wiring.ServerPromotions?.Invoke();
            foreach (XmlElement promotion in XmlHelper.Enum(promotions))
            {
                string id = XmlHelper.Property(promotion, "ID", "");
                if (id == "")
                {
                    continue;
                }
                Post("promotion." + id,
                    XmlHelper.PropertyForCulture(promotion, "TITLE", ""),
                    XmlHelper.PropertyForCulture(promotion, "TEXT", ""),
                    XmlHelper.PropertyForCulture(promotion, "BUTTON", ""),
                    wiring.OpenPlans);
            }
        }

        private static Form MakeNote(string title, string text, string buttonText, Action act)
        {
            Form note = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Text = title ?? "",
                ClientSize = new Size(320, 110),
                TopMost = true
            };
            Label label = new Label { Text = text ?? "", Dock = DockStyle.Fill, Padding = new Padding(8) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            Button close = new Button { Text = "Close", AutoSize = true };
            close.Click += (s, e) => note.Close();
            buttons.Controls.Add(close);
            if (!string.IsNullOrEmpty(buttonText) && act != null)
            {
                Button go = new Button { Text = buttonText, AutoSize = true };
                go.Click += (s, e) =>
                {
                    note.Close();
                    act();
                };
                buttons.Controls.Add(go);
            }
            note.Controls.Add(label);
            note.Controls.Add(buttons);
            return note;
        }

        private static void Place(Form note, int index)
        {
            Rectangle area = NotificationSettings.Screen.WorkingArea;
            NotificationCorner corner = NotificationSettings.Corner;
            int step = (note.Height + 8) * index;
            bool right = corner == NotificationCorner.BottomRight || corner == NotificationCorner.TopRight;
            bool bottom = corner == NotificationCorner.BottomRight || corner == NotificationCorner.BottomLeft;
            int x = right ? area.Right - note.Width - 12 : area.Left + 12;
            int y = bottom ? area.Bottom - note.Height - 12 - step : area.Top + 12 + step;
            note.Location = new Point(x, y);
        }

        private static string SeenFile(Wiring wiring)
        {
            string folder = wiring.DataDirectory?.Invoke();
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            string user = wiring.User?.Invoke();
            foreach (char bad in Path.GetInvalidFileNameChars())
            {
                user = (user ?? "").Replace(bad, '_');
            }
            return Path.Combine(folder, "MessagesSeen." + (string.IsNullOrEmpty(user) ? "anonymous" : user) + ".txt");
        }

        private static HashSet<string> Seen(Wiring wiring)
        {
            string file = SeenFile(wiring);
            try
            {
                if (file != null && File.Exists(file))
                {
                    return new HashSet<string>(File.ReadAllLines(file).Where(l => l.Length > 0));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("MessageCenter - the seen messages could not be read", exception);
            }
            return new HashSet<string>();
        }

        private static void SaveSeen(Wiring wiring, HashSet<string> seen)
        {
            string file = SeenFile(wiring);
            try
            {
                if (file != null)
                {
                    File.WriteAllLines(file, seen.ToArray());
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("MessageCenter - the seen messages could not be saved", exception);
            }
        }
    }
}
