// Stand-in for the Dialogue System's ConversationPopup attribute (PixelCrushers), written for this project; not the vendor's code.
namespace PixelCrushers.DialogueSystem
{
    public class ConversationPopupAttribute : System.Attribute
    {
        public ConversationPopupAttribute(bool showFilter) { }
    }
}
