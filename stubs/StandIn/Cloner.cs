// Object.Instantiate of the stand-in: a deep copy of a GameObject with its children, components and their
// serialized field values, as Unity copies them. Copied: public and [SerializeField] fields of the program's
// types (not [NonSerialized], static or readonly), and all data fields of the stand-ins' own types; values of
// serializable kinds only (primitives, enums, strings, Unity structs, Object references, [Serializable]
// classes, arrays and lists of these). A reference to a GameObject or Component inside the copied tree
// points at its copy; references outside (assets, other scene objects) stay as they are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Builds every copied GameObject, Transform and component into one reference map first, and
    /// only then copies the components' fields, so any reference into the tree finds its copy.
    /// Plain [Serializable] objects go through the same map, so a shared instance stays shared and
    /// null stays null. Unity differs here: it stores such classes inline, so after Instantiate
    /// shared instances become separate copies and a null field holds a new instance.
    /// </summary>
    public static class Cloner
    {
        static readonly Type[] bookkeeping =
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform),
        };

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CopyAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var wasAsset = Player.CreatingAsset;
            Player.CreatingAsset = parent != null && !parent.gameObject.inScene;
            GameObject copy;
            try
            {
                copy = Build(source, map);
            }
            finally
            {
                Player.CreatingAsset = wasAsset;
            }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";

            var t = copy.transform;
            var st = source.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldPositionStays && position == null)
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            if (position != null) t.position = position.Value;
            if (rotation != null) t.rotation = rotation.Value;
            if (copy.inScene) Player.Adopt(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject Build(GameObject source, Dictionary<object, object> map)
        {
            var g = new GameObject(source.name) { layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            g.activeSelfValue = source.activeSelfValue;
            map[source] = g;
            var st = source.transform;
            if (st is RectTransform srt)
            {
                var rt = Transform.Promote(g);
                CopyFields(srt, rt, map);
            }
            var t = g.transform;
            t.localPositionValue = st.localPositionValue;
            t.localRotationValue = st.localRotationValue;
            t.localScaleValue = st.localScaleValue;
            map[st] = t;
            foreach (var c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                map[c] = nc;
            }
            foreach (var child in st.children.ToArray())
            {
                var cg = Build(child.gameObject, map);
                cg.transform.SetParent(t, false);
            }
            return g;
        }

        static Object CopyAsset(Object original)
        {
            var type = original.GetType();
            var copyCtor = type.GetConstructor(new[] { type });
            if (copyCtor != null)
            {
                var c = (Object)copyCtor.Invoke(new object[] { original });
                c.name = original.name + "(Clone)";
                return c;
            }
            var copy = (Object)Activator.CreateInstance(type, true);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                var v = f.GetValue(from);
                if (TryCopy(v, f.FieldType, map, 0, out var c)) f.SetValue(to, c);
            }
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !bookkeeping.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute), true)) continue;
                    if (!(f.IsPublic || stub || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        /// <summary>True for the kinds of values Unity serializes.</summary>
        public static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // An array or list whose element type is itself an array or list counts as
            // serializable here and is copied, unlike Unity, which serializes no nested container
            // types.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly || t.Namespace?.StartsWith("System") == true) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            // Fields skips a [SerializeReference] field of an interface or abstract type, so on
            // the copy it keeps the value the new component was constructed with, unlike Unity,
            // which copies such fields with their actual objects.
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface;
        }

        static bool TryCopy(object v, Type declared, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = v;
            if (v == null) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out var mapped)) copy = mapped;
                return true;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (!Serializable(t)) return false;
            if (depth > 10) { copy = null; return true; }
            if (map.TryGetValue(v, out var seen)) { copy = seen; return true; }
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                    if (TryCopy(a.GetValue(i), t.GetElementType(), map, depth + 1, out var e)) na.SetValue(e, i);
                copy = na;
                return true;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var item in list)
                    nl.Add(TryCopy(item, t.GetGenericArguments()[0], map, depth + 1, out var e) ? e : null);
                copy = nl;
                return true;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == typeof(Object).Assembly) return true;
                var boxed = Activator.CreateInstance(t);
                CopyPlain(v, boxed, map, depth);
                copy = boxed;
                return true;
            }
            var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            map[v] = n;
            CopyPlain(v, n, map, depth);
            copy = n;
            return true;
        }

        static void CopyPlain(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
                if (TryCopy(f.GetValue(from), f.FieldType, map, depth + 1, out var c)) f.SetValue(to, c);
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }
}
