// Stand-in for UnityEditor.PrefabUtility: a prefab asset is a file under the Assets folder in the
// prefab XML form that the stand-in's Resources reads; objects loaded from one are marked as prefab
// assets, and prefab instances keep the path of their asset until they are unpacked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        static readonly ConditionalWeakTable<GameObject, string> assetRoots = new ConditionalWeakTable<GameObject, string>();
        static readonly ConditionalWeakTable<GameObject, string> instanceRoots = new ConditionalWeakTable<GameObject, string>();

        static GameObject GameObjectOf(Object obj) => obj is GameObject go ? go : (obj as Component)?.gameObject;

        /// <summary>True for an object loaded from a prefab file, or a part of one.</summary>
        public static bool IsPartOfPrefabAsset(Object componentOrGameObject)
        {
            for (var t = GameObjectOf(componentOrGameObject)?.transform; t != null; t = t.parent)
                if (assetRoots.TryGetValue(t.gameObject, out _)) return true;
            return false;
        }

        /// <summary>The closest prefab instance root at or above the object; null when it is in no instance.</summary>
        public static GameObject GetNearestPrefabInstanceRoot(Object componentOrGameObject)
        {
            for (var t = GameObjectOf(componentOrGameObject)?.transform; t != null; t = t.parent)
                if (instanceRoots.TryGetValue(t.gameObject, out _)) return t.gameObject;
            return null;
        }

        /// <summary>The asset path of the nearest instance root's prefab; empty when there is none.</summary>
        public static string GetPrefabAssetPathOfNearestInstanceRoot(Object instanceComponentOrGameObject)
        {
            var root = GetNearestPrefabInstanceRoot(instanceComponentOrGameObject);
            return root != null && instanceRoots.TryGetValue(root, out var path) ? path : "";
        }

        /// <summary>Makes the instance plain scene objects (Completely: its nested instances too).</summary>
        public static void UnpackPrefabInstance(GameObject instanceRoot, PrefabUnpackMode unpackMode, InteractionMode action)
        {
            instanceRoots.Remove(instanceRoot);
            if (unpackMode == PrefabUnpackMode.Completely)
                foreach (var t in instanceRoot.GetComponentsInChildren<Transform>(true))
                    instanceRoots.Remove(t.gameObject);
        }

        /// <summary>Writes the object tree as a prefab file; the saved prefab asset, or null when the folder does not exist.</summary>
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath, out bool success)
        {
            var file = AssetDatabase.DiskPath(assetPath);
            success = instanceRoot != null && assetPath.EndsWith(".prefab") && Directory.Exists(Path.GetDirectoryName(file));
            if (!success)
            {
                Debug.LogError($"Saving prefab to {assetPath} failed");
                return null;
            }
            new XDocument(Element(instanceRoot, instanceRoot)).Save(file);
            return Load(assetPath);
        }

        /// <summary>A GameObject in the core's prefab XML form (see UnityEngine.Resources): its transform as
        /// attributes, each component with its serialized values, its children.</summary>
        static XElement Element(GameObject go, GameObject root)
        {
            var t = go.transform;
            var element = new XElement("GameObject",
                new XAttribute("name", go.name),
                new XAttribute("layer", go.layer),
                new XAttribute("active", go.activeSelf ? "true" : "false"),
                new XAttribute("tag", go.tag),
                new XAttribute("position", Text(t.localPosition)),
                new XAttribute("rotation", Text(t.localRotation)),
                new XAttribute("scale", Text(t.localScale)));
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is Transform) continue;
                var c = new XElement("Component", new XAttribute("type", component.GetType().FullName));
                if (component is Behaviour b) c.Add(new XAttribute("enabled", b.enabled ? "true" : "false"));
                foreach (var (name, type, value) in Serialized(component))
                {
                    var field = Field(name, type, value, root);
                    if (field != null) c.Add(field);
                }
                element.Add(c);
            }
            foreach (Transform child in t)
                element.Add(Element(child.gameObject, root));
            return element;
        }

        /// <summary>The serialized members: the script's public and [SerializeField] fields; for the engine's own
        /// components, their settable properties.</summary>
        static IEnumerable<(string, Type, object)> Serialized(Component component)
        {
            const BindingFlags Own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(Own))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return (f.Name, f.FieldType, f.GetValue(component));
                if (type.Assembly == typeof(Component).Assembly)
                    foreach (var p in type.GetProperties(Own))
                        if (p.CanRead && p.CanWrite && p.GetMethod.IsPublic && p.SetMethod.IsPublic && p.GetIndexParameters().Length == 0)
                            yield return (p.Name, p.PropertyType, p.GetValue(component));
            }
        }

        /// <summary>A &lt;field&gt; of a value, a list of values or a reference inside the prefab; null for what
        /// the form does not hold (assets, outside objects, null).</summary>
        static XElement Field(string name, Type type, object value, GameObject root)
        {
            var content = Content(type, value, root);
            if (content == null) return null;
            var field = new XElement("field", new XAttribute("name", name));
            field.Add(content);
            return field;
        }

        static object Content(Type type, object value, GameObject root)
        {
            if (value == null) return null;
            if (value is Object obj)
            {
                var target = obj is GameObject g ? g.transform : (obj as Component)?.transform;
                if (target == null || !target.IsChildOf(root.transform)) return null;
                return new XAttribute("ref", target == root.transform ? "" : PathFrom(root.transform, target));
            }
            if (value is IList list && !(value is string))
            {
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var items = new List<object>();
                foreach (var item in list)
                {
                    var c = Content(itemType, item, root);
                    if (c == null) return null;
                    items.Add(new XElement("item", c));
                }
                return items;
            }
            return Text(value);
        }

        static string PathFrom(Transform root, Transform t)
        {
            var path = t.name;
            for (t = t.parent; t != root; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        /// <summary>A value as the form writes it: invariant numbers, names of enums, "x,y,z" vectors, Euler rotations.</summary>
        static string Text(object value)
        {
            string F(float f) => f.ToString("R", CultureInfo.InvariantCulture);
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case Vector2 v: return $"{F(v.x)},{F(v.y)}";
                case Vector3 v: return $"{F(v.x)},{F(v.y)},{F(v.z)}";
                case Vector4 v: return $"{F(v.x)},{F(v.y)},{F(v.z)},{F(v.w)}";
                case Quaternion q: return Text(q.eulerAngles);
                case Color c: return $"{F(c.r)},{F(c.g)},{F(c.b)},{F(c.a)}";
                case Rect r: return $"{F(r.x)},{F(r.y)},{F(r.width)},{F(r.height)}";
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
                case string s: return s;
                case Enum e: return e.ToString();
                default: return null;
            }
        }

        /// <summary>The prefab asset of that path, outside the scene; null when it cannot be read.</summary>
        internal static GameObject Load(string assetPath)
        {
            var file = AssetDatabase.DiskPath(assetPath);
            if (!File.Exists(file)) return null;
            var root = Resources.LoadPrefab(file);
            if (root != null)
            {
                assetRoots.Remove(root);
                assetRoots.Add(root, assetPath);
                AssetDatabase.Register(root, assetPath);
            }
            return root;
        }
    }
}
