// Stand-in for UnityEngine.Events: UnityEvent and UnityEvent<T...> with their runtime listeners, UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        List<UnityAction> L => listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => L.Add(call);
        public void RemoveListener(UnityAction call) => L.Remove(call);
        /// <summary>
        /// Always 0 here, as this stub keeps only listeners added at runtime; Unity counts the
        /// listeners set up in the Inspector.
        /// </summary>
        public override int GetPersistentEventCount() => 0;

        public void Invoke()
        {
            foreach (var l in L.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        List<UnityAction<T0>> L => listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => L.Add(call);
        public override int GetPersistentEventCount() => 0;

        public void Invoke(T0 arg0)
        {
            foreach (var l in L.ToArray()) l(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        List<UnityAction<T0, T1>> L => listeners ??= new List<UnityAction<T0, T1>>();
        public override int GetPersistentEventCount() => 0;
    }
}
