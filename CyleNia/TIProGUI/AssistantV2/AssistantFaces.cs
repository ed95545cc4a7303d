using CyleNia.XML;

namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// The assistant's face the server's settings choose (AI_ASSISTANT/FACE, "holly" or
    /// "plain"); Holly when they name none.
    /// </summary>
    public static class AssistantFaces
    {
        public static AssistantFace FromSettings()
        {
            string face = XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AI_ASSISTANT"), "FACE"), "holly");
            return face.Trim().ToLowerInvariant() == "plain" ? AssistantFace.Plain : AssistantFace.Holly;
        }
    }
}
