// Not part of Unity's API: the editor's part of the stand-in host. It runs the [InitializeOnLoad]
// static constructors of the program, answers `menu PATH` with the program's [MenuItem] of that
// path (its validate method first), calls OnGUI of the open editor windows once a frame, and shows
// their UI Toolkit roots to the UI commands (click, set, dump).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEditor;

namespace StandIn
{
    public static class EditorHost
    {
        static Assembly program;

        /// <summary>Starts the editor over the program assembly: load-time constructors, frame hook, window surface.</summary>
        public static void Start(Assembly programAssembly)
        {
            program = programAssembly;
            Host.AfterFrame += () =>
            {
                foreach (var window in EditorWindow.Open.ToArray())
                    window.Call("OnGUI");
            };
            Host.Surfaces.Add(new WindowSurface());
            foreach (var type in Types().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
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

        /// <summary>The open editor windows: each is dumped under its title, and its root answers click and set.</summary>
        sealed class WindowSurface : ISurface
        {
            public IEnumerable<string> Dump(string name)
            {
                foreach (var window in EditorWindow.Open.ToArray())
                {
                    if (name == null)
                        yield return $"EditorWindow \"{window.titleContent?.text}\"";
                    // TODO: the UI Toolkit tree of window.rootVisualElement through the ui helper.
                }
            }

            public bool Click(string name, int count) => false;

            public bool Set(string name, string value) => false;
        }
    }
}
