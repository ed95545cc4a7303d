/*
 * A window showing the assistant's chat view across its client area, which takes part in saved
 * layouts. SaveLayout writes the base node under FORM_TYPE plus the help type. The rule that
 * RegisterLayout adds reads that node back: it rebuilds the window with the saved help type, then
 * restores its place through LayoutManager.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI.AssistantV2;

namespace CyleNia.TIProGUI.AIAssistant
{
    /// <summary>
    /// The classic AI assistant window ("legacy" in the settings): the conversation on its own
    /// window, kept with the layout.
    /// </summary>
    public class AIAssistantForm : Form, ISaveLayout
    {
        /// <summary>
        /// This key ties SaveLayout's node to the restore rule, so both must use the same value.
        /// </summary>
        public const string FORM_TYPE = "AI_ASSISTANT";
        /// <summary>
        /// Every instance of this window shares this one icon cache.
        /// </summary>
        private static readonly WindowIconCache Icon_ = new WindowIconCache(FORM_TYPE);
        private readonly AIHelpType _helpType;

        public AIAssistantForm(AIHelpType helpType)
        {
            _helpType = helpType;
            Text = "AI Assistant";
            ClientSize = new Size(360, 420);
            Controls.Add(new HollyChatView(AssistantFace.Plain) { Dock = DockStyle.Fill });
            Icon_.SetIcon(this);
        }

        public bool Pinned { get; set; }

        public WindowIconCache WindowIconCache
        {
            get { return Icon_; }
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            // The help type is stored by its enum name (for example "General"), which the restore
            // rule parses back.
            CyleNia.XML.XmlHelper.SetProperty(description, "HELP_TYPE", _helpType.ToString());
        }

        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, dockName, dockTitle, dockPanelID) =>
            {
                // When HELP_TYPE is missing or unreadable, the window falls back to
                // AIHelpType.General.
                AIAssistantForm form = new AIAssistantForm(CyleNia.XML.XmlHelper.PropertyEnum(description, "HELP_TYPE", AIHelpType.General));
                LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, dockName, dockTitle, dockPanelID);
            });
        }
    }
}
