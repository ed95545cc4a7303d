using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// The assistant's conversation: the transcript, and a box to ask in; questions go to the
    /// assistant service (HttpAssistantServer).
    /// </summary>
    public class HollyChatView : UserControl
    {
        private readonly TextBox _transcript = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox _question = new TextBox { Dock = DockStyle.Bottom };
        private readonly string _name;
        private bool _compactWelcome;

        public HollyChatView(AssistantFace face)
        {
            _name = face == AssistantFace.Holly ? "Holly" : "Assistant";
            Controls.Add(_transcript);
            Controls.Add(_question);
            _question.KeyDown += (sender, e) =>
            {
                if (e.KeyCode != Keys.Enter || _question.Text.Trim() == "")
                    return;
                e.SuppressKeyPress = true;
                string question = _question.Text.Trim();
                Say("You", question);
                _question.Clear();
                new HttpAssistantServer(null, null).StreamAsync(new AssistantRequest { Message = question },
                    answer => Say(_name, answer.Text), System.Threading.CancellationToken.None);
            };
            Welcome();
        }

        /// <summary>
        /// A one-line welcome instead of the full one (for the coach's small window).
        /// </summary>
        public bool CompactWelcome
        {
            get { return _compactWelcome; }
            set
            {
                _compactWelcome = value;
                _transcript.Clear();
                Welcome();
            }
        }

        /// <summary>
        /// Adds a line to the transcript.
        /// </summary>
        public void Say(string who, string text)
        {
            _transcript.AppendText(who + ": " + text + Environment.NewLine);
        }

        private void Welcome()
        {
            Say(_name, _compactWelcome ? "Hi! Ask me anything." : "Hi, I am " + _name + ". Ask me about the program, or about setting up a window.");
        }
    }
}
