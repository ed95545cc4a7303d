using System;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;

namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// The v2 AI assistant window: a conversation (Face) in the face the settings choose. The
    /// windows it sets up are opened through OpenSetup, and each one set up is announced to the
    /// open assistants (AnnounceSetupWindow).
    /// </summary>
    public class AssistantWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "ASSISTANT_V2";

        public AssistantWindowV2(IConnectionMaster connectionMaster)
            : this(connectionMaster, null, null)
        {
        }

        /// <param name="question">A question to ask at once, or null.</param>
        /// <param name="context">What the question is about (a window's title), or null.</param>
        public AssistantWindowV2(IConnectionMaster connectionMaster, string question, string context)
        {
            ClientSize = new System.Drawing.Size(360, 420);
            HollyChatView view = new HollyChatView(AssistantFaces.FromSettings()) { Dock = DockStyle.Fill };
            Face = view;
            Controls.Add(view);
            SetOwnName("AI Assistant");
            if (!string.IsNullOrEmpty(question))
                view.Say("You", string.IsNullOrEmpty(context) ? question : question + " (" + context + ")");
        }

        /// <summary>
        /// The control the assistant shows itself in.
        /// </summary>
        public Control Face { get; private set; }

        /// <summary>
        /// Opens a window the assistant set up: its kind (alerts or top list), its config, and
        /// whether it floats. The main window sets it.
        /// </summary>
        public static Action<ConfigurationType, string, bool> OpenSetup { get; set; }

        /// <summary>
        /// Tells the open assistants that the window was set up.
        /// </summary>
        public static void AnnounceSetupWindow(DockableWindowV2 window)
        {
            foreach (AssistantWindowV2 assistant in GuiEnvironment.OpenForms().OfType<AssistantWindowV2>().Where(a => !a.IsDisposed))
                (assistant.Face as HollyChatView)?.Say("Assistant", "Opened " + window.Text + ".");
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new AssistantWindowV2(connectionMaster));
        }
    }
}
