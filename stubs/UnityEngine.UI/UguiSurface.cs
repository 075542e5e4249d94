// Stand-in host part for uGUI (not Unity API): the shown uGUI controls answer the `dump`, `click`
// and `set` commands. Shown means active in the hierarchy and enabled; only interactable ones can be
// clicked or set.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine.UI
{
    public sealed class UguiSurface : ISurface
    {
        /// <summary>Adds the uGUI surface to the host once (the first uGUI component does it).</summary>
        public static void Register()
        {
            if (!Host.Surfaces.OfType<UguiSurface>().Any())
                Host.Surfaces.Add(new UguiSurface());
        }

        static IEnumerable<T> Shown<T>() where T : Selectable =>
            Object.FindObjectsOfType<T>().Where(c => c != null && c.isActiveAndEnabled);

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>One line a shown control, in hierarchy order: type, #name, "text", = value, [choices], [disabled].</summary>
        public IEnumerable<string> Dump(string name)
        {
            var lines = new List<(string path, string line)>();
            void Add(Component c, string text, string value, bool interactable, string choices = null) =>
                lines.Add((PathOf(c.transform), $"{c.GetType().Name} #{c.name}"
                    + (text != null ? $" \"{text}\"" : "") + (value != null ? " = " + value : "")
                    + (choices != null ? $" [{choices}]" : "") + (interactable ? "" : " [disabled]")));

            foreach (var b in Shown<Button>())
                Add(b, b.GetComponentInChildren<Text>()?.text ?? "", null, b.interactable);
            foreach (var t in Shown<Toggle>())
                Add(t, null, t.isOn ? "true" : "false", t.interactable);
            foreach (var d in Shown<Dropdown>())
                Add(d, null, d.options.Count > d.value ? d.options[d.value].text : "", d.interactable, string.Join("|", d.options.Select(o => o.text)));
            foreach (var f in Shown<InputField>())
                Add(f, null, f.text, f.interactable);
            foreach (var t in Object.FindObjectsOfType<Text>().Where(t => t != null && t.isActiveAndEnabled))
                if (t.GetComponentInParent<Selectable>() == null)
                    Add(t, t.text, null, true);

            return lines.Where(l => name == null || ("/" + l.path + "/").Contains("/" + name + "/"))
                .OrderBy(l => l.path, StringComparer.Ordinal).Select(l => l.line).ToList();
        }

        public bool Click(string name, int count)
        {
            var button = Shown<Button>().FirstOrDefault(b => b.name == name && b.interactable);
            if (button != null)
            {
                for (int i = 0; i < count; i++)
                    button.onClick.Invoke();
                return true;
            }
            var toggle = Shown<Toggle>().FirstOrDefault(t => t.name == name && t.interactable);
            if (toggle == null) return false;
            for (int i = 0; i < count; i++)
                toggle.isOn = !toggle.isOn;
            return true;
        }

        public bool Set(string name, string value)
        {
            var field = Shown<InputField>().FirstOrDefault(f => f.name == name && f.interactable);
            if (field != null)
            {
                field.text = value;
                field.onEndEdit.Invoke(field.text);
                return true;
            }
            var toggle = Shown<Toggle>().FirstOrDefault(t => t.name == name && t.interactable);
            if (toggle != null)
            {
                toggle.isOn = value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1" || value.Equals("on", StringComparison.OrdinalIgnoreCase);
                return true;
            }
            var dropdown = Shown<Dropdown>().FirstOrDefault(d => d.name == name && d.interactable);
            if (dropdown == null) return false;
            var index = dropdown.options.FindIndex(o => o.text == value);
            if (index < 0)
                Host.Error($"dropdown '{name}' has no option '{value}'");
            else
                dropdown.value = index;
            return true;
        }
    }
}
