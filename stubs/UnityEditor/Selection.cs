// Stand-in for UnityEditor.Selection: the editor's selected objects, set by the program or by the
// run's `select NAME...` command (a scene GameObject found by name or path, or a prefab asset by
// its "Assets/....prefab" path; no name clears it). `transforms` keeps, as Unity's, only the top-level scene objects.
using System.Linq;
using StandIn;
using UnityEngine;

namespace UnityEditor
{
    public static class Selection
    {
        static GameObject[] selected = new GameObject[0];

        public static GameObject activeGameObject
        {
            get => selected.FirstOrDefault(go => go != null);
            set => selected = value == null ? new GameObject[0] : new[] { value };
        }

        public static GameObject[] gameObjects => selected.Where(go => go != null).ToArray();

        /// <summary>As in Unity, the top-level selection without prefab assets: a selected child of a selected object is left out.</summary>
        public static Transform[] transforms
        {
            get
            {
                var scene = gameObjects.Where(go => !PrefabUtility.IsPartOfPrefabAsset(go)).Select(go => go.transform).ToArray();
                return scene.Where(t => !scene.Any(p => p != t && t.IsChildOf(p))).ToArray();
            }
        }

        [Command("select")]
        static void Select(string[] args)
        {
            var found = args.Select(name => (name, go: name.StartsWith("Assets/")
                ? AssetDatabase.LoadAssetAtPath<GameObject>(name)
                : GameObject.Find(name))).ToArray();
            foreach (var missing in found.Where(f => f.go == null))
                Host.Error($"select: no GameObject '{missing.name}'");
            selected = found.Where(f => f.go != null).Select(f => f.go).ToArray();
            Host.Print("selected: " + string.Join(", ", selected.Select(go => go.name)));
        }
    }
}
