// The stand-in's frame loop and object lifecycle (what the Unity player does between the scripts): the scene's
// objects, Awake/OnEnable/Start/Update/LateUpdate/FixedUpdate/OnGUI/OnDisable/OnDestroy, OnMouseDown/Up, coroutines,
// Invoke, delayed Destroy, Application.Quit, and the `frames` and `quit` commands. Not part of Unity's API.
//
// For the start and the other stand-ins:
//   - objects: `new GameObject(name)` is in the scene; AddComponent on an active object calls Awake and OnEnable at
//     once, Start comes at the next frame; Resources.Load of a prefab gives an asset (outside the scene), Instantiate
//     a live copy. Camera.main is the enabled Camera tagged "MainCamera".
//   - Player.Frame() / Player.RunFrames(n): one or n frames (FrameStep seconds of game time each, 0.02 by default;
//     Time.fixedDeltaTime 0.02, so one FixedUpdate a frame). Host.AfterFrame is raised after LateUpdate.
//   - Player.Call(target, method, args): calls a script method as the player does (exceptions logged).
//   - Player.RequestQuit() (Application.Quit) / Player.Quit(); Player.Reset() empties the scene for a new run.
//   - Player.CreatingAsset: while true, new GameObjects are assets (prefab building).
//   - Input.Queue(key, press) / Input.QueueTap(key): input for the next frame, as the key/keydown/keyup/mouse
//     commands give it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Player
    {
        enum Phase { Update, Fixed, EndOfFrame }

        sealed class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Repeat;
        }

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool inFrame, quitRequested;
        static Phase phase;

        /// <summary>The scene's root transforms, in order (their sibling order).</summary>
        public static readonly List<Transform> Roots = new List<Transform>();

        /// <summary>While true, new GameObjects are assets (prefabs): outside the scene, no lifecycle calls.</summary>
        public static bool CreatingAsset { get; set; }

        /// <summary>Game time a frame advances (Time.deltaTime at timeScale 1).</summary>
        public static float FrameStep { get; set; } = 0.02f;

        internal static void Register(GameObject g)
        {
            if (!g.inScene) return;
            sceneObjects.Add(g);
            Roots.Add(g.transform);
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            var g = c.gameObject;
            if (!(c is Behaviour b) || !g.inScene) return;
            behaviours.Add(b);
            if (!g.activeInHierarchy) return;
            Awake(b);
            if (!b.destroyed) Enable(b);
        }

        /// <summary>Brings a tree built outside the lifecycle (an Instantiate copy) into it.</summary>
        internal static void Adopt(GameObject root)
        {
            var all = root.SelfAndDescendants(true).ToList();
            foreach (var g in all)
                behaviours.AddRange(g.components.OfType<Behaviour>());
            foreach (var g in all.Where(x => x.activeInHierarchy))
                foreach (var b in g.components.OfType<Behaviour>().ToArray())
                {
                    Awake(b);
                    if (!b.destroyed) Enable(b);
                }
        }

        internal static void Created(ScriptableObject so)
        {
            Message(so, "Awake");
            Message(so, "OnEnable");
        }

        static void Awake(Behaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            // Start and the updates follow the order of Awake: a component added in another's Awake (a window's
            // parts) comes before the components after that one on its object.
            behaviours.Remove(b);
            behaviours.Add(b);
            Message(b, "Awake");
        }

        static void Enable(Behaviour b)
        {
            if (b.onEnableCalled || !b.enabledValue || b.destroyed) return;
            b.onEnableCalled = true;
            Message(b, "OnEnable");
        }

        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Message(b, "OnDisable");
        }

        internal static void ActivityChanged(GameObject go, bool before)
        {
            if (!go.inScene || go.destroyed) return;
            var now = go.activeInHierarchy;
            if (now == before) return;
            if (now)
            {
                foreach (var g in go.SelfAndDescendants(false).ToList())
                    foreach (var b in g.components.OfType<Behaviour>().ToArray())
                    {
                        Awake(b);
                        if (!b.destroyed) Enable(b);
                    }
            }
            else
            {
                foreach (var g in go.SelfAndDescendants(true).ToList())
                    foreach (var b in g.components.OfType<Behaviour>().ToArray())
                    {
                        Disable(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb, c => true);
                    }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var g = b.gameObject;
            if (g == null || !g.inScene || !g.activeInHierarchy || b.destroyed) return;
            if (b.enabledValue)
            {
                Awake(b);
                Enable(b);
            }
            else Disable(b);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            pendingDestroy.Add((obj, UnityEngine.Time.time + Math.Max(0, t)));
        }

        static void FlushDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= UnityEngine.Time.time + 1e-6f).ToList();
            pendingDestroy.RemoveAll(p => due.Contains(p));
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject g:
                    var all = g.SelfAndDescendants(true).ToList();
                    if (g.activeInHierarchy)
                        foreach (var x in all)
                            foreach (var xb in x.components.OfType<Behaviour>().ToArray()) Disable(xb);
                    g.transform.Detach();
                    for (int i = all.Count - 1; i >= 0; i--)
                    {
                        foreach (var c in all[i].components.ToArray()) Finish(c);
                        all[i].destroyed = true;
                        sceneObjects.Remove(all[i]);
                    }
                    break;
                case Transform _:
                    UnityEngine.Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is Behaviour b) Disable(b);
                    Finish(c);
                    c.gameObject?.components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject) { Message(obj, "OnDisable"); Message(obj, "OnDestroy"); }
                    obj.destroyed = true;
                    break;
            }
        }

        static void Finish(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.awoken) Message(b, "OnDestroy");
                behaviours.Remove(b);
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb, x => true);
                    invocations.RemoveAll(i => i.Target == mb);
                }
            }
            c.destroyed = true;
        }

        // ---- lookups ----

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var gos = sceneObjects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).ToList();
            if (type.IsAssignableFrom(typeof(GameObject)) && type != typeof(Object)) return gos;
            return gos.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        internal static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in Roots.ToArray())
                {
                    if (r.name != parts[0]) continue;
                    var t = parts.Length > 1 ? r.Find(parts[1]) : r;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (name.StartsWith("/")) return null;
                foreach (var g in sceneObjects.ToArray())
                {
                    if (g.name != parts[0] || !g.activeInHierarchy) continue;
                    var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return sceneObjects.FirstOrDefault(g => g.name == name && !g.destroyed && g.activeInHierarchy);
        }

        /// <summary>An instance method by name, taking no argument or one that fits <paramref name="value"/>.</summary>
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var ms = t.GetMethods(f).Where(m => m.Name == name).ToList();
                var one = ms.FirstOrDefault(m => m.GetParameters().Length == 1 &&
                    (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
                var none = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (value != null && one != null) return one;
                if (none != null) return none;
                if (one != null) return one;
            }
            return null;
        }

        static void Message(Object target, string name)
        {
            var key = (target.GetType(), name);
            if (!messages.TryGetValue(key, out var m))
                messages[key] = m = FindMethod(target.GetType(), name, null) is MethodInfo x && x.GetParameters().Length == 0 ? x : null;
            if (m != null) Call(target, m, null);
        }

        /// <summary>Calls a script method as the player does: an exception is logged and the run goes on;
        /// an IEnumerator result on a MonoBehaviour runs as a coroutine.</summary>
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) when (!(e.InnerException is QuitException))
            {
                UnityEngine.Debug.LogException(e.InnerException);
            }
        }

        static bool Running(Behaviour b) =>
            !b.destroyed && b.enabledValue && b.onEnableCalled && b.gameObject != null && b.gameObject.activeInHierarchy;

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { UnityEngine.Debug.LogError("Coroutine continue failure: the routine is null"); return null; }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                UnityEngine.Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e) when (!(e is QuitException))
                {
                    UnityEngine.Debug.LogException(e);
                    c.done = true;
                    break;
                }
                if (c.done) break;
                if (!moved) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.minFrame = UnityEngine.Time.frameCount + (y is WaitForEndOfFrame && inFrame && phase != Phase.EndOfFrame ? 0 : 1);
                if (y is WaitForSeconds w) c.resumeAt = UnityEngine.Time.time + w.seconds;
                return;
            }
            coroutines.Remove(c);
        }

        static void Resume(Phase p)
        {
            phase = p;
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!Object.IsAlive(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                if (UnityEngine.Time.frameCount < c.minFrame) continue;
                var y = c.waitingOn;
                bool ready;
                switch (y)
                {
                    case WaitForFixedUpdate _: ready = p == Phase.Fixed; break;
                    case WaitForEndOfFrame _: ready = p == Phase.EndOfFrame; break;
                    case WaitForSeconds _: ready = p == Phase.Update && UnityEngine.Time.time >= c.resumeAt - 1e-5f; break;
                    case Coroutine other: ready = p == Phase.Update && other.done; break;
                    case AsyncOperation op: ready = p == Phase.Update && op.isDone; break;
                    default: ready = p == Phase.Update; break;
                }
                if (ready) Step(c);
            }
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour target, string method, float time, float repeat) =>
            invocations.Add(new Invocation { Target = target, Method = method, Due = UnityEngine.Time.time + time, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invocations.RemoveAll(i => i.Target == target && (method == null || i.Method == method));

        static void RunInvokes()
        {
            foreach (var i in invocations.ToArray())
            {
                if (!Object.IsAlive(i.Target)) { invocations.Remove(i); continue; }
                if (!i.Target.gameObject.activeInHierarchy || UnityEngine.Time.time < i.Due - 1e-5f) continue;
                if (i.Repeat > 0) i.Due += i.Repeat;
                else invocations.Remove(i);
                var m = FindMethod(i.Target.GetType(), i.Method, null);
                if (m == null) UnityEngine.Debug.LogError($"Trying to Invoke method: {i.Target.GetType().Name}.{i.Method} couldn't be called.");
                else Call(i.Target, m, null);
            }
        }

        // ---- the frame ----

        static void Each(string message, bool needStarted = true)
        {
            foreach (var b in behaviours.ToArray())
                if (Running(b) && (b.started || !needStarted)) Message(b, message);
        }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, Host.AfterFrame,
        /// OnGUI with the frame's input events, end-of-frame coroutines, delayed destroys.</summary>
        public static void Frame()
        {
            inFrame = true;
            try
            {
                UnityEngine.Time.BeginFrame(FrameStep);
                Input.BeginFrame();
                foreach (var b in behaviours.ToArray())
                    if (Running(b) && !b.started)
                    {
                        b.started = true;
                        Message(b, "Start");
                    }
                MouseMessages();
                while (UnityEngine.Time.NextFixedStep())
                {
                    Each("FixedUpdate");
                    Resume(Phase.Fixed);
                    UnityEngine.Time.EndFixedStep();
                }
                Each("Update");
                RunInvokes();
                Resume(Phase.Update);
                Each("LateUpdate");
                try
                {
                    Host.RaiseAfterFrame();
                }
                catch (Exception e) when (!(e is QuitException))
                {
                    UnityEngine.Debug.LogException(e);
                }
                foreach (var e in Input.TakeEvents().Concat(new[] { new UnityEngine.Event { type = UnityEngine.EventType.Repaint } }))
                {
                    UnityEngine.Event.current = e;
                    Each("OnGUI");
                }
                UnityEngine.Event.current = null;
                Resume(Phase.EndOfFrame);
                phase = Phase.Update;
                FlushDestroys();
                Input.EndFrame();
            }
            finally
            {
                inFrame = false;
            }
            if (quitRequested) Quit();
        }

        static GameObject mouseTarget, mouseOver;

        /// <summary>OnMouseEnter/OnMouseOver/OnMouseExit and OnMouseDown/OnMouseDrag/OnMouseUp/OnMouseUpAsButton to the scripts of the object whose collider
        /// is under the pointer (a ray from the main camera), as Unity sends them for the left button.</summary>
        static void MouseMessages()
        {
            var cam = Camera.main;
            GameObject Hit() =>
                cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit) ? hit.collider.gameObject : null;
            void Send(GameObject g, string message)
            {
                if (!Object.IsAlive(g) || !g.activeInHierarchy) return;
                foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
                    if (Running(b)) Message(b, message);
            }
            // The collider under the pointer: OnMouseEnter when it changes (OnMouseExit to the one left), else OnMouseOver.
            var over = Hit();
            if (over != mouseOver)
            {
                Send(mouseOver, "OnMouseExit");
                mouseOver = over;
                Send(over, "OnMouseEnter");
            }
            else Send(over, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                mouseTarget = Hit();
                Send(mouseTarget, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0)) Send(mouseTarget, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && mouseTarget != null)
            {
                var target = mouseTarget;
                mouseTarget = null;
                Send(target, "OnMouseUp");
                if (Hit() == target) Send(target, "OnMouseUpAsButton");
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Application.Quit: asks the wantsToQuit handlers, then quitting, OnApplicationQuit, the scene's
        /// OnDisable/OnDestroy, and ends the run with a QuitException. Asked inside a frame or a command, it
        /// happens at the end of that frame or command.</summary>
        public static void RequestQuit()
        {
            if (inFrame || Host.Executing) quitRequested = true;
            else Quit();
        }

        /// <summary>Quits now (see RequestQuit): throws QuitException unless a wantsToQuit handler refuses.</summary>
        public static void Quit()
        {
            quitRequested = false;
            if (!Application.AskWantsToQuit()) return;
            Application.RaiseQuitting();
            Each("OnApplicationQuit", false);
            foreach (var r in Roots.ToArray()) DestroyNow(r.gameObject);
            throw new QuitException();
        }

        /// <summary>Runs a quit asked during the command that just ran (Host calls it after each command).</summary>
        internal static void QuitIfRequested()
        {
            if (quitRequested && !inFrame) Quit();
        }

        /// <summary>Empties the scene (no OnDisable/OnDestroy calls) and sets time, input and the application's
        /// events back to their start, for a new run in the same process (tests).</summary>
        public static void Reset()
        {
            foreach (var g in sceneObjects.ToArray())
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            sceneObjects.Clear();
            Roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            pendingDestroy.Clear();
            quitRequested = false;
            inFrame = false;
            mouseTarget = mouseOver = null;
            UnityEngine.Time.Reset();
            Input.Reset();
            Application.ResetEvents();
            Host.HadError = false;
            Host.Answers.Clear();
            Host.Files.Clear();
        }

        [Command("frames")]
        static void Frames(string[] args)
        {
            int n = 1;
            if (args.Length > 0 && !int.TryParse(args[0], out n)) { Host.Error("frames: a number of frames is expected"); return; }
            RunFrames(n);
        }

        [Command("quit")]
        static void QuitCommand(string[] args) => Quit();
    }
}
