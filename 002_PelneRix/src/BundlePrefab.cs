/*
 * Pairs a GameObject with the asset path of the prefab at its nearest instance root, and gives
 * that path with every ".prefab" text removed as Fullname.
 */
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    internal class BundlePrefab
    {
        private readonly string path;
        private readonly GameObject gameObject;
        public GameObject GameObject => gameObject;

        public BundlePrefab(GameObject go)
        {
            gameObject = go;
            path = PrefabUtility.GetPrefabAssetPathOfNearestInstanceRoot(go);
        }

        public string Path => path;
        public string Name => gameObject.name;
        public string Fullname => path.Replace(".prefab","");
    }
}
