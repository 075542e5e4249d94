// The UI commands (dump, click, dblclick, set) on the shown UI Toolkit documents: not part of Unity's
// API. Each enabled UIDocument with a root is shown, front-most last (sorting order); an element is
// shown when it and all its ancestors have display not None and visibility not Hidden. A click names
// an element, or else the text it shows (list rows have no names). A document whose panel targets
// another display than the first says so in dump ([display N]).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>A field whose value a command can read and set as text.</summary>
    interface ITextValue
    {
        string ValueText { get; }
        bool SetFromText(string text);
    }

    public abstract partial class BaseField<TValueType> : ITextValue
    {
        string ITextValue.ValueText => ValueText;
        bool ITextValue.SetFromText(string text) => SetFromText(text);
    }

    /// <summary>The shown UI Toolkit documents as a surface of the UI commands.</summary>
    sealed class DocumentSurface : StandIn.ISurface
    {
        static List<VisualElement> Roots()
        {
            UIDocument.BuildCollections();
            return UIDocument.Shown().Select(d => d.Root).ToList();
        }

        public IEnumerable<string> Dump(string name)
        {
            if (name != null) return UiCommands.Dump(Roots(), name);
            var lines = new List<string>();
            foreach (var document in UIDocument.Shown())
            {
                bool hidden = !document.Root.IsShown;
                var display = document.panelSettings != null ? document.panelSettings.targetDisplay : 0;
                lines.Add($"UIDocument {document.gameObject.name}" + (hidden ? " [hidden]" : "") + (display != 0 ? $" [display {display}]" : ""));
                if (!hidden)
                    foreach (var child in document.Root.hierarchy.Children())
                        UiCommands.Write(child, 1, lines);
            }
            return lines;
        }

        public bool Click(string name, int count) => UiCommands.Click(Roots(), name, count);

        public bool Set(string name, string value) => UiCommands.Set(Roots(), name, value);
    }

    /// <summary>
    /// dump, click and set on element trees given back to front (the last is the front-most): the work of
    /// a surface showing UI Toolkit elements (documents here; editor windows may use it too).
    /// </summary>
    static class UiCommands
    {
        /// <summary>The subtree of the shown element of that name.</summary>
        public static List<string> Dump(IList<VisualElement> roots, string name)
        {
            var lines = new List<string>();
            var element = Find(roots, name, false);
            if (element != null) Write(element, 0, lines);
            return lines;
        }

        /// <summary>The element under the pointer and its ancestors, root first.</summary>
        static List<VisualElement> hovered = new List<VisualElement>();

        /// <summary>Mouse leave, enter, out and over, then pointer and mouse down and up and a ClickEvent (count times, clickCount 1..count) on the shown, enabled element.</summary>
        public static bool Click(IList<VisualElement> roots, string name, int count)
        {
            var element = Find(roots, name, true) ?? FindByText(roots, name);
            if (element == null) return false;
            var bound = element.worldBound;
            var position = new Vector3(bound.center.x, bound.center.y, 0);
            var local = new Vector3(bound.width / 2, bound.height / 2, 0);
            // The pointer moves onto the element first: it leaves the elements it was over that do not hold this
            // one (innermost first) and enters those it was not over (outermost first).
            var chain = new List<VisualElement>();
            for (var e = element; e != null; e = e.hierarchy.parent) chain.Insert(0, e);
            foreach (var e in Enumerable.Reverse(hovered).Where(e => !chain.Contains(e))) e.SendEvent(new MouseLeaveEvent { mousePosition = position });
            foreach (var e in chain.Where(e => !hovered.Contains(e))) e.SendEvent(new MouseEnterEvent { mousePosition = position });
            if (hovered.Count > 0 && hovered[hovered.Count - 1] != element) hovered[hovered.Count - 1].SendEvent(new MouseOutEvent { mousePosition = position });
            if (hovered.Count == 0 || hovered[hovered.Count - 1] != element) element.SendEvent(new MouseOverEvent { mousePosition = position, localMousePosition = local });
            hovered = chain;
            for (int clicks = 1; clicks <= count; clicks++)
            {
                element.SendEvent(new PointerDownEvent { clickCount = clicks, position = position, localPosition = local });
                element.SendEvent(new MouseDownEvent { clickCount = clicks, mousePosition = position, localMousePosition = local });
                element.SendEvent(new PointerUpEvent { clickCount = clicks, position = position, localPosition = local });
                element.SendEvent(new MouseUpEvent { clickCount = clicks, mousePosition = position, localMousePosition = local });
                element.SendEvent(new ClickEvent { clickCount = clicks, position = position, localPosition = local });
            }
            return true;
        }

        /// <summary>The value of the shown, enabled field (or the selected row of a list) from text, with its change event.</summary>
        public static bool Set(IList<VisualElement> roots, string name, string value)
        {
            var element = Find(roots, name, true, e => e is ITextValue || e is BaseVerticalCollectionView);
            if (element == null) return false;
            bool done = element is ITextValue field ? field.SetFromText(value) : ((BaseVerticalCollectionView)element).SelectByText(value);
            if (!done) StandIn.Host.Error($"'{value}' is not a value of {element.GetType().Name} '{name}'");
            return true;
        }

        /// <summary>The shown element of that name, front-most root first; enabled too when <paramref name="enabled"/>.</summary>
        static VisualElement Find(IList<VisualElement> roots, string name, bool enabled, System.Func<VisualElement, bool> kind = null)
        {
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                var found = roots[i].Query<VisualElement>(name).ToList()
                    .FirstOrDefault(e => !Inner(e) && e.IsShown && (!enabled || e.enabledInHierarchy) && (kind == null || kind(e)));
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>When no element has that name: the shown, enabled text element showing that text (a list row, ...), or foldout of that text.</summary>
        static VisualElement FindByText(IList<VisualElement> roots, string text)
        {
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                var found = roots[i].Query<TextElement>().ToList()
                    .FirstOrDefault(e => e.text == text && !Inner(e) && e.IsShown && e.enabledInHierarchy);
                if (found != null) return found;
                // A foldout's text is the label of its toggle (a tree row).
                var foldout = roots[i].Query<Foldout>().ToList()
                    .FirstOrDefault(e => e.text == text && !Inner(e) && e.IsShown && e.enabledInHierarchy);
                if (foldout != null) return foldout;
            }
            return null;
        }

        /// <summary>Part of a control's inside (its label, its text input).</summary>
        static bool Inner(VisualElement e)
        {
            for (; e != null; e = e.parent)
                if (e.isInternal) return true;
            return false;
        }

        /// <summary>One line an element (type, #name, text or value, markers), then its shown children one step in.</summary>
        public static void Write(VisualElement e, int depth, List<string> lines)
        {
            if (e.isInternal) return;
            if (e.isContentContainer)
            {
                if (e.IsShownSelf)
                    foreach (var child in e.hierarchy.Children())
                        Write(child, depth, lines);
                return;
            }
            var line = new System.Text.StringBuilder(new string(' ', depth * 2)).Append(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) line.Append(" #").Append(e.name);
            var text = Text(e);
            if (!string.IsNullOrEmpty(text)) line.Append(" \"").Append(text).Append('"');
            if (e is ITextValue field) line.Append(" = ").Append(field.ValueText);
            else if (e is ProgressBar bar) line.Append(" = ").Append(bar.value.ToString(CultureInfo.InvariantCulture));
            if (e is DropdownField dropdown) line.Append(" [").Append(string.Join("|", dropdown.choices)).Append(']');
            if (e is RadioButtonGroup radio) line.Append(" [").Append(string.Join("|", radio.choices)).Append(']');
            bool hidden = !e.IsShownSelf;
            if (hidden) line.Append(" [hidden]");
            if (!e.enabledSelf) line.Append(" [disabled]");
            lines.Add(line.ToString());
            if (hidden) return;
            foreach (var child in e.hierarchy.Children()) Write(child, depth + 1, lines);
        }

        static string Text(VisualElement e)
        {
            switch (e)
            {
                case TextElement t: return t.text;
                case Toggle toggle: return string.IsNullOrEmpty(toggle.label) ? toggle.text : toggle.label;
                case Foldout foldout: return foldout.text;
                case ITextValue _: return e.GetType().GetProperty("label").GetValue(e) as string;
                case ProgressBar bar: return bar.title;
                case GroupBox group: return group.text;
                default: return null;
            }
        }
    }
}
