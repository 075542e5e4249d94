// Stand-in for UnityEditor.EditorWindow: a window of the editor with its UI Toolkit root. Made by
// CreateInstance (Awake, OnEnable); showing it (GetWindow, Show) calls its CreateGUI at once; the
// editor host calls Update and OnGUI once a frame; Close destroys it (OnDisable, OnDestroy). The open windows
// are listed for the UI commands (StandIn.EditorHost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        /// <summary>The shown windows, in the order they were opened.</summary>
        internal static readonly List<EditorWindow> Open = new List<EditorWindow>();

        VisualElement root;

        public GUIContent titleContent { get; set; }

        public Vector2 minSize { get; set; }

        /// <summary>The window's UI Toolkit root, on a panel of its own.</summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null)
                {
                    root = new Panel(null).visualTree;
                    root.name = "rootVisualContainer";
                }
                return root;
            }
        }

        public static bool HasOpenInstances<T>() where T : EditorWindow => Open.OfType<T>().Any();

        /// <summary>The open window of that type, or a new one, shown.</summary>
        public static T GetWindow<T>() where T : EditorWindow => GetWindow<T>(null);

        public static T GetWindow<T>(string title) where T : EditorWindow
        {
            var window = Open.OfType<T>().FirstOrDefault();
            if (window == null)
            {
                window = CreateInstance<T>();
                window.titleContent = new GUIContent(title ?? typeof(T).Name);
                window.Show();
            }
            else if (title != null)
            {
                window.titleContent = new GUIContent(title);
            }
            return window;
        }

        public void Show()
        {
            if (Open.Contains(this)) return;
            titleContent ??= new GUIContent(GetType().Name);
            Open.Add(this);
            StandIn.Host.Print($"window opened: {titleContent.text}");
            Call("CreateGUI");
        }

        public void Close()
        {
            if (!Open.Remove(this)) return;
            StandIn.Host.Print($"window closed: {titleContent?.text ?? GetType().Name}");
            DestroyImmediate(this);
        }

        /// <summary>Calls the window's own message method of that name (any access) as the player calls
        /// script messages: an exception is logged and the editor goes on.</summary>
        internal void Call(string message)
        {
            for (var type = GetType(); type != null && type != typeof(EditorWindow); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    StandIn.Player.Call(this, method, null);
                    return;
                }
            }
        }
    }
}
