// Stand-in for UXML: VisualTreeAsset (FromFile parses a UXML file; Instantiate and CloneTree build the
// elements), templates and instances, the program's own elements through their nested UxmlFactory
// (UxmlFactory<T, TTraits>, VisualElement.UxmlTraits), and StyleSheet / ThemeStyleSheet (read and ignored).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>The attributes of one UXML element.</summary>
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    public struct CreationContext
    {
        public VisualElement target { get; internal set; }
        public VisualTreeAsset visualTreeAsset { get; internal set; }
    }

    public interface IUxmlFactory
    {
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlTraits
    {
        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc) { }
    }

    /// <summary>Makes a T from a UXML element and lets its traits read the attributes.</summary>
    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory
        where TCreatedType : VisualElement, new()
        where TTraits : UxmlTraits, new()
    {
        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var element = new TCreatedType();
            new TTraits().Init(element, bag, cc);
            return element;
        }
    }

    public partial class VisualElement
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }
    }

    public class StyleSheet : ScriptableObject
    {
        /// <summary>Reads a USS file; its rules are not applied by the stand-in.</summary>
        public static StyleSheet FromFile(string path) => Read<StyleSheet>(path);

        protected static T Read<T>(string path) where T : StyleSheet, new()
        {
            // The text is read and then dropped. Its only effect is that a missing or unreadable
            // file throws. No rule in the file ever styles an element, whereas in Unity an
            // attached stylesheet styles the elements it matches.
            File.ReadAllText(path);
            return new T { name = Path.GetFileNameWithoutExtension(path) };
        }
    }

    public class ThemeStyleSheet : StyleSheet
    {
        public static new ThemeStyleSheet FromFile(string path) => Read<ThemeStyleSheet>(path);
    }

    public class VisualTreeAsset : ScriptableObject
    {
        sealed class Attributes : IUxmlAttributes
        {
            readonly XElement element;

            public Attributes(XElement element) { this.element = element; }

            public bool TryGetAttributeValue(string attributeName, out string value)
            {
                value = element.Attribute(attributeName)?.Value;
                return value != null;
            }
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<string, VisualTreeAsset> loaded = new Dictionary<string, VisualTreeAsset>();

        XElement document;
        string path;

        /// <summary>Reads a UXML file (templates it names are read when it is instantiated).</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var full = Path.GetFullPath(path);
            if (loaded.TryGetValue(full, out var known)) return known;
            var asset = new VisualTreeAsset { document = XDocument.Load(full).Root, path = full, name = Path.GetFileNameWithoutExtension(full) };
            loaded[full] = asset;
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        /// <summary>Adds the elements of this file under <paramref name="target"/>.</summary>
        public void CloneTree(VisualElement target)
        {
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var child in document.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Template":
                        templates[child.Attribute("name")?.Value ?? ""] = FromFile(Resolve(child.Attribute("src")?.Value ?? child.Attribute("path")?.Value));
                        break;
                    // Style references in the UXML are skipped, so their USS never applies to the
                    // built elements, unlike Unity, where these sheets are attached and take
                    // effect.
                    case "Style":
                        break;
                    default:
                        target.Add(Create(child, templates));
                        break;
                }
            }
        }

        /// <summary>A template's src: relative to this file, or a project path whose file name lies beside it.</summary>
        string Resolve(string src)
        {
            if (string.IsNullOrEmpty(src)) throw new InvalidDataException($"{path}: Template without src");
            src = src.Split('?', '#')[0];
            const string project = "project://database/";
            if (src.StartsWith(project)) src = src.Substring(project.Length);
            var dir = Path.GetDirectoryName(path);
            var candidate = Path.Combine(dir, src.TrimStart('/'));
            return File.Exists(candidate) ? candidate : Path.Combine(dir, Path.GetFileName(src));
        }

        VisualElement Create(XElement x, Dictionary<string, VisualTreeAsset> templates)
        {
            VisualElement element;
            if (x.Name.LocalName == "Instance")
            {
                var alias = x.Attribute("template")?.Value ?? "";
                if (!templates.TryGetValue(alias, out var template))
                    throw new InvalidDataException($"{path}: no Template named '{alias}'");
                var container = new TemplateContainer();
                template.CloneTree(container);
                element = container;
            }
            else
            {
                var type = FindType(x.Name);
                if (type == null)
                {
                    Debug.LogError($"UXML {Path.GetFileName(path)}: unknown element '{x.Name.LocalName}'");
                    type = typeof(VisualElement);
                }
                var factoryType = type.GetNestedType("UxmlFactory");
                var bag = new Attributes(x);
                var cc = new CreationContext { visualTreeAsset = this };
                element = factoryType != null && typeof(IUxmlFactory).IsAssignableFrom(factoryType)
                    ? ((IUxmlFactory)Activator.CreateInstance(factoryType)).Create(bag, cc)
                    : (VisualElement)Activator.CreateInstance(type);
            }
            Apply(element, x);
            foreach (var child in x.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Columns":
                        if (element is MultiColumnTreeView tree)
                            foreach (var c in child.Elements().Where(e => e.Name.LocalName == "Column"))
                                tree.columns.Add(MakeColumn(c));
                        break;
                    case "AttributeOverrides":
                        var target = element.Q<VisualElement>(child.Attribute("element-name")?.Value);
                        if (target != null) Apply(target, child);
                        break;
                    default:
                        element.Add(Create(child, templates));
                        break;
                }
            }
            return element;
        }

        static Column MakeColumn(XElement x)
        {
            var column = new Column { name = x.Attribute("name")?.Value, title = x.Attribute("title")?.Value };
            if (float.TryParse(x.Attribute("width")?.Value?.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var width))
                column.width = width;
            return column;
        }

        /// <summary>The element type of a UXML tag: namespace.Name when the tag has a namespace, else the first type of that name.</summary>
        static Type FindType(XName tag)
        {
            var key = tag.NamespaceName + "|" + tag.LocalName;
            if (types.TryGetValue(key, out var type)) return type;
            var candidates = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .Where(t => t.Name == tag.LocalName && typeof(VisualElement).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            type = candidates.FirstOrDefault(t => (t.Namespace ?? "") == tag.NamespaceName)
                ?? candidates.FirstOrDefault(t => t.Namespace == "UnityEngine.UIElements")
                ?? candidates.FirstOrDefault();
            if (type != null) types[key] = type;
            return type;
        }

        /// <summary>The attributes the views use: name, class, style, text, label, title, value, index, choices, ranges, read-only, tooltip, picking mode, enabled.</summary>
        static void Apply(VisualElement e, XElement x)
        {
            // The value goes last, once the range and choices it depends on are set.
            foreach (var a in x.Attributes().OrderBy(a => a.Name.LocalName == "value" || a.Name.LocalName == "index"))
            {
                var v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "name": e.name = v; break;
                    case "class":
                        foreach (var c in v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                        break;
                    case "style": e.style.Parse(v); break;
                    case "tooltip": e.tooltip = v; break;
                    case "picking-mode": e.pickingMode = v == "Ignore" ? PickingMode.Ignore : PickingMode.Position; break;
                    case "enabled": e.SetEnabled(v != "false"); break;
                    case "text":
                        if (e is TextElement t) t.text = v;
                        else if (e is Toggle toggle) toggle.text = v;
                        else if (e is Foldout foldout) foldout.text = v;
                        else if (e is GroupBox group) group.text = v;
                        break;
                    case "label": SetProperty(e, "label", v); break;
                    case "title": SetProperty(e, "title", v); break;
                    case "choices": SetProperty(e, "choices", v.Split(',').Select(s => s.Trim()).ToList()); break;
                    case "index": if (e is DropdownField d) d.SetValueWithoutNotify(int.TryParse(v, out var i) && i >= 0 && i < d.choices.Count ? d.choices[i] : null); break;
                    case "low-value": SetNumber(e, "lowValue", v); break;
                    case "high-value": SetNumber(e, "highValue", v); break;
                    case "low-limit": SetNumber(e, "lowLimit", v); break;
                    case "high-limit": SetNumber(e, "highLimit", v); break;
                    case "is-read-only": if (e is TextField tf) tf.isReadOnly = v == "true"; break;
                    case "value": SetValue(e, v); break;
                }
            }
        }

        static void SetProperty(VisualElement e, string property, object value)
        {
            var p = e.GetType().GetProperty(property);
            if (p == null || !p.CanWrite) return;
            if (p.PropertyType == typeof(IEnumerable<string>) || p.PropertyType == typeof(List<string>) || p.PropertyType.IsInstanceOfType(value))
                p.SetValue(e, value);
        }

        static void SetNumber(VisualElement e, string property, string text)
        {
            var p = e.GetType().GetProperty(property);
            if (p == null || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return;
            p.SetValue(e, Convert.ChangeType(number, p.PropertyType, CultureInfo.InvariantCulture));
        }

        /// <summary>The starting value of a field, read as its value type, without a change event.</summary>
        static void SetValue(VisualElement e, string text)
        {
            var field = e.GetType();
            while (field != null && !(field.IsGenericType && field.GetGenericTypeDefinition() == typeof(BaseField<>))) field = field.BaseType;
            if (field == null) return;
            var valueType = field.GetGenericArguments()[0];
            object value;
            if (valueType == typeof(string)) value = text;
            else if (valueType == typeof(bool)) value = text == "true";
            else if (valueType == typeof(Vector2))
            {
                var parts = text.Split(',');
                if (parts.Length != 2) return;
                value = new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            else if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return;
            else value = Convert.ChangeType(number, valueType, CultureInfo.InvariantCulture);
            field.GetMethod("SetValueWithoutNotify").Invoke(e, new[] { value });
        }
    }
}
