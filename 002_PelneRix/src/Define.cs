/*
 * Holds the fixed strings the editor tooling shares: menu item paths, the package folder under
 * Assets, names and absolute paths of a temporary folder and its Resources subfolder, the bundle
 * group names and the settings key. The static fields are evaluated in declaration order when the
 * class is first used, so each one may build on the ones above it.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    public class Define
    {
        public const string MainMenu = "LORLELOR_DB/";
        public const string RefreshAllBundles = "LORLELOR_DB/Refresh all Bundles";
        public const string DatabaseMenu = "LORLELOR_DB/Database/";
        public const string DatabaseTree = "LORLELOR_DB/Database/Tree View";
        public const string DatabaseSetup = "LORLELOR_DB/Database/Setup";
        public const string BundleMenu = "LORLELOR_DB/Create Bundle/";
        public const string SceneBundle = "LORLELOR_DB/Create Bundle/Scene";
        public const string ObjectBundle = "LORLELOR_DB/Create Bundle/Object";
        public const string CreatePrefab = "LORLELOR_DB/CreatePrefab";
        public const string CreateSceneBundle = "LORLELOR DB - Create Scene Bundle";
        public const string GameObjectCreatePrefab = "GameObject/LORLELOR DB - Create Prefab";
        public const string AssetsCreateObjectBundle = "Assets/LORLELOR DB - Create Bundle";

        public static string AssetName = "LORLELOR Bundles DB";
        /// <summary>
        /// AssetDirectory becomes "Assets/LORLELOR Bundles DB", and UXML_Asset then adds "/UXML/".
        /// Moving AssetName below these lines would make them read a null AssetName.
        /// </summary>
        public static string AssetDirectory = "Assets/" + AssetName;

        public static string UXML_Asset = AssetDirectory + "/UXML/";

        public static string LORLELOR_Temp = "LORLELOR_Temp";
        public static string LORLELOR_Resources = LORLELOR_Temp + "/Resources";
        /// <summary>
        /// Path.Combine with Application.dataPath turns the relative folder names into absolute
        /// disk paths under the project's Assets folder.
        /// </summary>
        public static string LORLELOR_TempPath = Path.Combine(Application.dataPath, LORLELOR_Temp);
        public static string LORLELOR_ResourcesPath = Path.Combine(Application.dataPath, LORLELOR_Resources);

        public const string BundleGroupNone = "None";
        public const string BundleGroupScene = "Scene";
        public const string BundleGroupObject = "Object";
        /// <summary>
        /// The Settings class uses this value as its SessionState key and as the base name of its
        /// JSON file.
        /// </summary>
        public const string Settings = "Settings";
    }
}
