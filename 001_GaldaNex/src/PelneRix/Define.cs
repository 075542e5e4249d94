using System.IO;
using UnityEngine;

namespace PelneRix {
	// Menu path of LORLELOR DB tools
	public class Define {
		public const string MainMenu = "LORLELOR_DB/";
		public const string RefreshAllBundles = "LORLELOR_DB/Refresh all Bundles";
		/// <summary>
		/// Menu paths built from these constants must stay in step with the prefixes they share.
		/// </summary>
		public const string DatabaseMenu = "LORLELOR_DB/Database/"; // The main Menu.
		public const string DatabaseTree = DatabaseMenu + "Tree View"; // Inside the database Menu.
		public const string DatabaseSetup = DatabaseMenu + "Setup"; // Inside the database Menu.
		public const string BundleMenu = "LORLELOR_DB/Create Bundle/"; // The main Menu
		public const string SceneBundle = BundleMenu + "Scene"; // Inside the bundle Menu.
		public const string ObjectBundle = BundleMenu + "Object"; // Inside the bundle Menu.
		public const string CreatePrefab = "LORLELOR_DB/CreatePrefab";

		public const string CreateSceneBundle = "LORLELOR DB - Create Scene Bundle";
		public const string GameObjectCreatePrefab = "GameObject/" + "LORLELOR DB - Create Prefab";
		public const string AssetsCreateObjectBundle = "Assets/" + "LORLELOR DB - Create Bundle";

		// Define Bundle Type
		public const string BundleGroupNone = "None";
		public const string BundleGroupScene = "Scene";
		public const string BundleGroupObject = "Object";
		public const string Settings = "Settings";

		public static string AssetName = "LORLELOR Bundles DB";
		public static string AssetDirectory = "Assets/" + AssetName;
		public static string UXML_Asset = AssetDirectory + "/UXML/";
		// The folder where the temporary prefab is created.
		public static string LORLELOR_Temp = "LORLELOR_Temp";
		public static string LORLELOR_Resources = LORLELOR_Temp + "/Resources";
		/// <summary>
		/// Combined with Application.dataPath, which gives the project's Assets folder.
		/// </summary>
		public static string LORLELOR_TempPath = Path.Combine(Application.dataPath, LORLELOR_Temp);
		public static string LORLELOR_ResourcesPath = Path.Combine(Application.dataPath, LORLELOR_Resources);
	}
}
