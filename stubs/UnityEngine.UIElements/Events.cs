// Stand-in for UnityEngine.UIElements events: EventBase and the event types the program registers,
// callbacks with and without user arguments, and dispatch along the parents (trickle down, at target,
// bubble up) with StopPropagation and PreventDefault.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1
    }

    public enum PropagationPhase
    {
        None = 0,
        TrickleDown = 1,
        AtTarget = 2,
        DefaultActionAtTarget = 5,
        BubbleUp = 3,
        DefaultAction = 4
    }

    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2
    }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; } = true;
        public bool tricklesDown { get; protected set; } = true;
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        /// <summary>
        /// Nothing in this stub sets isDefaultPrevented, so Dispatcher.Send always runs the
        /// target's default action; in Unity, PreventDefault sets it and the default action is then
        /// skipped.
        /// </summary>
        public bool isDefaultPrevented { get; private set; }

        public void StopPropagation() { isPropagationStopped = true; }

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        /// <summary>
        /// Dispose does nothing in this stub; in Unity it hands a pooled event back to its pool.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Each call builds a fresh event instead of taking one from a pool as Unity does, so an
        /// event here keeps its values after Dispose.
        /// </summary>
        public static T GetPooled() => new T();
    }

    /// <summary>Callbacks of one element, kept in registration order.</summary>
    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Registration
        {
            public Type Type;
            public Delegate Callback;
            public object Args;
            public bool HasArgs;
            public TrickleDown Phase;
        }

        List<Registration> registrations;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            Add(typeof(TEventType), callback, null, false, useTrickleDown);
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            registrations?.RemoveAll(r => r.Type == typeof(TEventType) && Equals(r.Callback, callback) && r.Phase == useTrickleDown);
        }

        void Add(Type type, Delegate callback, object args, bool hasArgs, TrickleDown phase)
        {
            if (callback == null) return;
            registrations = registrations ?? new List<Registration>();
            var old = registrations.Find(r => r.Type == type && Equals(r.Callback, callback) && r.Phase == phase);
            if (old != null)
            {
                old.Args = args;
                return;
            }
            registrations.Add(new Registration { Type = type, Callback = callback, Args = args, HasArgs = hasArgs, Phase = phase });
        }

        /// <summary>Runs this element's callbacks of the event's type for one phase.</summary>
        internal void Invoke(EventBase evt, TrickleDown phase)
        {
            if (registrations == null) return;
            foreach (var r in registrations.ToArray())
            {
                if (evt.isImmediatePropagationStopped) return;
                if (r.Type != evt.GetType() || r.Phase != phase || !registrations.Contains(r)) continue;
                try
                {
                    if (r.HasArgs) r.Callback.DynamicInvoke(evt, r.Args);
                    else r.Callback.DynamicInvoke(evt);
                }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    // Application.Quit ends the run; any other exception is logged and the dispatch goes on, as in Unity.
                    if (e.InnerException is StandIn.QuitException)
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    Debug.LogException(e.InnerException);
                }
            }
        }

        public abstract void SendEvent(EventBase e);
    }

    static class Dispatcher
    {
        /// <summary>Sends <paramref name="evt"/> to its target: trickle down from the root, at the target, bubble up.</summary>
        public static void Send(VisualElement target, EventBase evt)
        {
            if (target == null) return;
            evt.target = target;
            var path = new List<VisualElement>();
            for (var e = target.hierarchy.parent; e != null; e = e.hierarchy.parent)
                path.Add(e);
            try
            {
                if (evt.tricklesDown)
                {
                    evt.propagationPhase = PropagationPhase.TrickleDown;
                    for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                        Call(path[i], evt, TrickleDown.TrickleDown);
                }
                evt.propagationPhase = PropagationPhase.AtTarget;
                if (!evt.isPropagationStopped) Call(target, evt, TrickleDown.TrickleDown);
                if (!evt.isPropagationStopped) Call(target, evt, TrickleDown.NoTrickleDown);
                if (evt.bubbles)
                {
                    evt.propagationPhase = PropagationPhase.BubbleUp;
                    foreach (var e in path)
                    {
                        if (evt.isPropagationStopped) break;
                        Call(e, evt, TrickleDown.NoTrickleDown);
                    }
                }
                evt.propagationPhase = PropagationPhase.DefaultAction;
                evt.currentTarget = target;
                if (!evt.isDefaultPrevented)
                {
                    try
                    {
                        target.ExecuteDefaultAction(evt);
                    }
                    catch (Exception e) when (!(e is StandIn.QuitException))
                    {
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                evt.propagationPhase = PropagationPhase.None;
            }
        }

        static void Call(VisualElement element, EventBase evt, TrickleDown phase)
        {
            evt.currentTarget = element;
            element.Invoke(evt, phase);
        }
    }

    // ---- mouse and pointer events ----

    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
    {
        public int button { get; set; }
        public int clickCount { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 localMousePosition { get; set; }
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public int button { get; set; }
        public int clickCount { get; set; }
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
    public class MouseOutEvent : MouseEventBase<MouseOutEvent> { }

    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        public MouseEnterEvent() { bubbles = false; }
    }

    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        public MouseLeaveEvent() { bubbles = false; }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class ClickEvent : PointerEventBase<ClickEvent> { }

    // ---- keyboard and layout events ----

    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyCode keyCode { get; set; }
    }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; tricklesDown = false; }
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.UnregisterCallback(callback);
            return true;
        }
    }
}
