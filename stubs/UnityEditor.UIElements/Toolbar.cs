// Stand-in for UnityEditor.UIElements' toolbar controls: Toolbar (a row holding the others),
// ToolbarMenu (a text with a drop arrow; a click opens its menu, whose actions the editor window
// surface then shows and clicks by name) and ToolbarSearchField (a text field whose value is the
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

        /// <summary>The toolbar menu whose menu is open, until the next click.</summary>
        internal static ToolbarMenu Opened;

        public DropdownMenu menu { get; } = new DropdownMenu();

        public override string text
        {
            get => textElement.text;
            set => textElement.text = value ?? "";
        }

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent && enabledInHierarchy) Opened = this;
        }
    }

    public class ToolbarSearchField : TextField
    {
    }
}
