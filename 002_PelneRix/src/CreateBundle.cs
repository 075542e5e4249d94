/*
 * Adds LORLELOR_DB menu entries for creating scene or object bundles and for refreshing loaded
 * bundles. Both create commands pass their kind name to Utils.CheckIfCanCreate.
 */
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    public class CreateBundle : Editor
    {

        [MenuItem("LORLELOR_DB/Create Bundle/Scene", false, 110)]
        static void CreateSceneBundle()
        {
            Utils.CheckIfCanCreate("Scene");
        }

        /// <summary>
        /// Enables the Object entry only when at least one selected GameObject is part of a prefab
        /// asset, so an empty selection disables it.
        /// </summary>
        [MenuItem("LORLELOR_DB/Create Bundle/Object", true, 120)]
        static bool ValidateCreateObjectBundle()
        {
            foreach (var obj in Selection.gameObjects)
            {
                if (PrefabUtility.IsPartOfPrefabAsset(obj))
                {
                    return true;
                }
            }
            return false;
        }

        [MenuItem("LORLELOR_DB/Create Bundle/Object", false, 120)]
        static void CreateObjectBundle()
        {
            Utils.CheckIfCanCreate("Object");
        }

        [MenuItem("LORLELOR_DB/Refresh all Bundles", false, 150)]
        static void RefreshAllBundles()
        {
            // Unloads every loaded bundle together with the objects loaded from them, then empties
            // the shared list that tracked those objects.
            AssetBundle.UnloadAllAssetBundles(true);
            Shared.UnityObjectList.Clear();
        }
    }
}
