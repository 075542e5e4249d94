// Stand-in for UnityEditor.PrefabUtility: prefab assets are XML files under the Assets folder
// (the form the stand-in's Resources reads); objects loaded from one are marked as prefab assets,
// and prefab instances keep the path of their asset until they are unpacked.
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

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
            new XDocument(Element(instanceRoot)).Save(file);
            return Load(assetPath);
        }

        static XElement Element(GameObject go)
        {
            var element = new XElement("GameObject",
                new XAttribute("name", go.name),
                new XAttribute("layer", go.layer),
                new XAttribute("active", go.activeSelf ? "true" : "false"));
            foreach (var component in go.GetComponents<Component>())
                if (!(component is Transform))
                    element.Add(new XElement("Component", new XAttribute("type", component.GetType().FullName)));
            foreach (Transform child in go.transform)
                element.Add(Element(child.gameObject));
            return element;
        }

        /// <summary>The prefab asset of that path, outside the scene; null when it cannot be read.</summary>
        internal static GameObject Load(string assetPath)
        {
            GameObject root = null; // TODO: the core's prefab reader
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
