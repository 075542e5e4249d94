// Not part of Unity's API: the editor's part of the stand-in host. It runs the [InitializeOnLoad]
// static constructors of the program, answers `menu PATH` with the program's [MenuItem] of that
// path (its validate method first), calls Update and OnGUI of the open editor windows once a frame, sends the
// keys of the frame to the focused element of the front window, and shows their UI Toolkit roots to
// the UI commands (click, set, dump).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace StandIn
{
    public static class EditorHost
    {
        static Assembly program;
        static bool hooked;

        /// <summary>True once the editor has started (the start's editor mode).</summary>
        internal static bool Running => program != null;

        /// <summary>
        /// Starts the editor over the program assembly: no window open, nothing selected, the frame hook and
        /// the window surface, the load-time constructors (a static constructor runs once a process).
        /// </summary>
        public static void Start(Assembly programAssembly)
        {
            program = programAssembly;
            UnityEngine.Application.dataPath = AssetDatabase.AssetsFolder;
            EditorWindow.Open.Clear();
            ToolbarMenu.Opened = null;
            Selection.activeGameObject = null;
            if (!hooked)
            {
                hooked = true;
                Host.AfterFrame += () =>
                {
                    foreach (var window in EditorWindow.Open.ToArray())
                    {
                        window.Call("Update");
                        window.Call("OnGUI");
                    }
                    SendKeys();
                };
                Host.Surfaces.Add(new WindowSurface());
            }
            foreach (var type in Types().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
            {
                // As in the editor, a constructor that throws is logged and the editor goes on.
                try
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
                catch (TypeInitializationException e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        /// <summary>The keys pressed in the frame go to the focused element of the front-most window as KeyDownEvents.</summary>
        static void SendKeys()
        {
            var focused = (EditorWindow.Open.LastOrDefault()?.rootVisualElement.panel as Panel)?.focusedElement;
            if (focused == null) return;
            foreach (var key in Enum.GetValues(typeof(UnityEngine.KeyCode)).Cast<UnityEngine.KeyCode>().Distinct())
                if (UnityEngine.Input.GetKeyDown(key)) focused.SendEvent(new KeyDownEvent { keyCode = key });
        }

        static IEnumerable<Type> Types()
        {
            if (program == null) return Enumerable.Empty<Type>();
            try
            {
                return program.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static IEnumerable<(MethodInfo method, MenuItem item)> MenuItems(string path) =>
            from type in Types()
            from method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            from item in method.GetCustomAttributes<MenuItem>()
            where item.menuItem == path
            select (method, item);

        [Command("menu")]
        static void Menu(string[] args)
        {
            var path = string.Join(" ", args);
            var items = MenuItems(path).ToList();
            var command = items.FirstOrDefault(i => !i.item.validate).method;
            if (command == null)
            {
                Host.Error($"menu: no menu item '{path}'");
                return;
            }
            var validate = items.FirstOrDefault(i => i.item.validate).method;
            if (validate != null && !(bool)Invoke(validate))
            {
                Host.Print($"menu: '{path}' is disabled");
                return;
            }
            Host.Print($"menu: {path}");
            Invoke(command);
        }

        static object Invoke(MethodInfo method)
        {
            try
            {
                return method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// The open editor windows' UI Toolkit roots, read as the UIDocument surface reads documents:
        /// each window is dumped under its title, the last opened is the front-most for click and set; a click
        /// names an element, or else the text it shows; after a click on a toolbar menu, an action of its open menu.
        /// </summary>
        sealed class WindowSurface : ISurface
        {
            public IEnumerable<string> Dump(string name)
            {
                var lines = new List<string>();
                if (name == null)
                {
                    foreach (var window in EditorWindow.Open.ToArray())
                    {
                        Build(window);
                        lines.Add($"EditorWindow \"{window.titleContent?.text}\"");
                        foreach (var child in window.rootVisualElement.hierarchy.Children())
                            Write(child, 1, lines);
                    }
                }
                else
                {
                    var element = Find(name, false, null);
                    if (element != null) Write(element, 0, lines);
                }
                return lines;
            }

            public bool Click(string name, int count)
            {
                var menu = ToolbarMenu.Opened;
                ToolbarMenu.Opened = null;
                var action = menu?.menu.MenuItems().OfType<DropdownMenuAction>()
                    .FirstOrDefault(a => a.name == name && (a.status & DropdownMenuAction.Status.Hidden) == 0);
                if (action != null)
                {
                    action.Execute();
                    return true;
                }
                var element = Find(name, true, null) ?? FindByText(name);
                if (element == null) return false;
                for (int clicks = 1; clicks <= count; clicks++)
                {
                    element.SendEvent(new PointerDownEvent { clickCount = clicks });
                    element.SendEvent(new MouseDownEvent { clickCount = clicks });
                    element.SendEvent(new PointerUpEvent { clickCount = clicks });
                    element.SendEvent(new MouseUpEvent { clickCount = clicks });
                    element.SendEvent(new ClickEvent { clickCount = clicks });
                }
                return true;
            }

            public bool Set(string name, string value)
            {
                // A field without a name is named by the value it shows (an edit field the program adds).
                var element = Find(name, true, e => e is ITextValue || e is BaseVerticalCollectionView)
                    ?? Shown<VisualElement>(e => e is ITextValue f && f.ValueText == name && e.enabledInHierarchy);
                if (element == null) return false;
                bool done = element is ITextValue field ? field.SetFromText(value) : ((BaseVerticalCollectionView)element).SelectByText(value);
                if (!done) Host.Error($"'{value}' is not a value of {element.GetType().Name} '{name}'");
                return true;
            }

            /// <summary>The shown element of that name, front-most window first; enabled too when <paramref name="enabled"/>.</summary>
            static VisualElement Find(string name, bool enabled, Func<VisualElement, bool> kind) =>
                Shown<VisualElement>(e => e.name == name && (!enabled || e.enabledInHierarchy) && (kind == null || kind(e)));

            /// <summary>When no element has that name: the shown, enabled text element showing that text (a list row, ...).</summary>
            static VisualElement FindByText(string text) =>
                Shown<TextElement>(e => e.text == text && e.enabledInHierarchy);

            static T Shown<T>(Func<T, bool> match) where T : VisualElement
            {
                foreach (var window in EditorWindow.Open.AsEnumerable().Reverse().ToArray())
                {
                    Build(window);
                    var found = window.rootVisualElement.Query<T>().ToList().FirstOrDefault(e => !Inner(e) && e.IsShown && match(e));
                    if (found != null) return found;
                }
                return null;
            }

            /// <summary>Makes the rows of the window's collection views that were never built, as its first layout
            /// does: an exception of the program's cell callbacks is logged, as the editor logs it.</summary>
            static void Build(EditorWindow window)
            {
                foreach (var view in window.rootVisualElement.Query<BaseVerticalCollectionView>().ToList())
                {
                    try
                    {
                        view.BuildIfNeeded();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }

            /// <summary>Part of a control's inside (its label, its text input).</summary>
            static bool Inner(VisualElement e)
            {
                for (; e != null; e = e.parent)
                    if (e.isInternal) return true;
                return false;
            }

            /// <summary>One line an element (type, #name, text or value, markers), then its shown children one step in.</summary>
            static void Write(VisualElement e, int depth, List<string> lines)
            {
                if (e.isInternal) return;
                if (e.isContentContainer)
                {
                    if (e.IsShownSelf)
                        foreach (var child in e.hierarchy.Children())
                            Write(child, depth, lines);
                    return;
                }
                var line = new StringBuilder(new string(' ', depth * 2)).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name)) line.Append(" #").Append(e.name);
                var text = Text(e);
                if (!string.IsNullOrEmpty(text)) line.Append(" \"").Append(text).Append('"');
                if (e is ITextValue field) line.Append(" = ").Append(field.ValueText);
                if (e is DropdownField dropdown) line.Append(" [").Append(string.Join("|", dropdown.choices)).Append(']');
                bool hidden = !e.IsShownSelf;
                if (hidden) line.Append(" [hidden]");
                if (!e.enabledSelf) line.Append(" [disabled]");
                lines.Add(line.ToString());
                if (hidden) return;
                if (e == ToolbarMenu.Opened)
                    foreach (var action in ToolbarMenu.Opened.menu.MenuItems().OfType<DropdownMenuAction>())
                        if ((action.status & DropdownMenuAction.Status.Hidden) == 0)
                            lines.Add(new string(' ', depth * 2 + 2) + $"DropdownMenuAction \"{action.name}\""
                                + ((action.status & DropdownMenuAction.Status.Disabled) != 0 ? " [disabled]" : ""));
                foreach (var child in e.hierarchy.Children()) Write(child, depth + 1, lines);
            }

            static string Text(VisualElement e)
            {
                switch (e)
                {
                    case TextElement t: return t.text;
                    case Toggle toggle: return string.IsNullOrEmpty(toggle.label) ? toggle.text : toggle.label;
                    case Foldout foldout: return foldout.text;
                    case ITextValue _: return e.GetType().GetProperty("label")?.GetValue(e) as string;
                    default: return null;
                }
            }
        }
    }
}
