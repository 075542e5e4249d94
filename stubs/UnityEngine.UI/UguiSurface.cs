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
            Object.FindObjectsOfType<T>().Where(c => c != null && c.isActiveAndEnabled && c.gameObject.activeInHierarchy);

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        static bool Under(Component c, string name)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.name == name) return true;
            return false;
        }

        public IEnumerable<string> Dump(string name)
        {
            var lines = new List<(string path, string line)>();
            void Add(Component c, string type, string value, bool interactable) =>
                lines.Add((PathOf(c.transform), $"{type} {c.name} \"{value}\"{(interactable ? "" : " (disabled)")}"));

            foreach (var b in Shown<Button>())
                Add(b, "Button", b.GetComponentInChildren<Text>()?.text ?? "", b.interactable);
            foreach (var t in Shown<Toggle>())
                Add(t, "Toggle", t.isOn ? "true" : "false", t.interactable);
            foreach (var d in Shown<Dropdown>())
                Add(d, "Dropdown", d.options.Count > d.value ? d.options[d.value].text : "", d.interactable);
            foreach (var f in Shown<InputField>())
                Add(f, "InputField", f.text, f.interactable);
            foreach (var t in Object.FindObjectsOfType<Text>().Where(t => t != null && t.isActiveAndEnabled && t.gameObject.activeInHierarchy))
                if (t.GetComponentInParent<Selectable>() == null)
                    lines.Add((PathOf(t.transform), $"Text {t.name} \"{t.text}\""));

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
