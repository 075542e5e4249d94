// Stand-in for UnityEditor.UIElements' toolbar controls: Toolbar (a row holding the others),
// ToolbarMenu (a text with a drop arrow) and ToolbarSearchField (a text field whose value is the
// search text, with its ChangeEvent).
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class Toolbar : VisualElement
    {
    }

    public class ToolbarMenu : TextElement
    {
        readonly TextElement textElement = new TextElement { name = "unity-text", isInternal = true };

        public ToolbarMenu()
        {
            Add(textElement);
            Add(new VisualElement { name = "unity-arrow", isInternal = true });
        }

        public override string text
        {
            get => textElement.text;
            set => textElement.text = value ?? "";
        }
    }

    public class ToolbarSearchField : TextField
    {
    }
}
