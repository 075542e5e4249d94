using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    /// <summary>
    /// Helpers of the editor tools: temporary file names and the creation of bundles from the
    /// selection into the current database.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Full path of a file name that does not exist yet in the directory, for a file that has
        /// to step aside while a folder of its own name is created.
        /// </summary>
        public static string GetTemporaryFileName(string directory)
        {
            string path;
            do
            {
                path = Path.Combine(directory, Path.GetRandomFileName());
            }
            while (File.Exists(path) || Directory.Exists(path));
            return path;
        }

        /// <summary>
        /// Creates a bundle of the given type ("Scene" or "Object") for each selected object that
        /// fits it, in the group of that name of the current database. A Scene bundle is made from
        /// a root GameObject of the open scene and carries its lighting; an Object bundle from a
        /// prefab asset. Each refused object is reported, and an existing bundle is replaced only
        /// when the user confirms.
        /// </summary>
        public static void CheckIfCanCreate(string type)
        {
            Database db = Settings.Config.CurrentDatabase;
            if (!db.Exists())
            {
                EditorUtility.DisplayDialog("Warning!", "To create a bundle, you must have previously performed the database setup", "OK");
                return;
            }

            if (Selection.gameObjects.Length == 0)
            {
                EditorUtility.DisplayDialog("Warning!", type == Define.BundleGroupScene ?
                    "Select the root GameObjects of the scene to create Scene bundles" :
                    "Select the prefab assets to create Object bundles", "OK");
                return;
            }
            var objects = new List<GameObject>();
            foreach (GameObject go in Selection.gameObjects)
            {
                string refused = CanCreate(type, go);
                if (refused == null)
                {
                    objects.Add(go);
                }
                else
                {
                    EditorUtility.DisplayDialog("Warning!", "Cannot create a " + type + " bundle from " + go.name + Environment.NewLine + refused, "OK");
                }
            }
            if (objects.Count == 0)
            {
                return;
            }

            // The group folder is made when missing, as Validate does for "Scene" and "Object".
            db.CreateBundleGroup(type);
            var names = new List<string>();
            try
            {
                foreach (GameObject go in objects)
                {
                    if (Create(db, type, go))
                    {
                        names.Add(type + '\\' + go.name);
                    }
                }
            }
            finally
            {
                DeleteTemp();
                AssetDatabase.Refresh();
            }

            if (names.Count > 0)
            {
                db.Validate(false);
                Settings.Save();
                DatabaseTree.Refresh();
                EditorUtility.DisplayDialog("Information", String.Join(Environment.NewLine, names.ToArray()) +
                    Environment.NewLine + "Created in database" + Environment.NewLine + db.Path, "OK");
            }
            else
            {
                EditorUtility.DisplayDialog("Information", "No bundles created", "OK");
            }
        }

        /// <summary>
        /// Null when the object can give a bundle of that type, otherwise the reason.
        /// </summary>
        private static string CanCreate(string type, GameObject go)
        {
            if (go.name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return "Its name is not a valid file name.";
            }
            if (type == Define.BundleGroupScene)
            {
                // Lightmaps are matched by the path from the scene root, so the bundle has to be a
                // root itself.
                if (PrefabUtility.IsPartOfPrefabAsset(go))
                {
                    return "It is a prefab asset, not a GameObject of the scene.";
                }
                if (go.transform.parent != null)
                {
                    return "It is not a root GameObject of the scene.";
                }
            }
            else if (!PrefabUtility.IsPartOfPrefabAsset(go))
            {
                return "It is not part of a prefab asset.";
            }
            return null;
        }

        /// <summary>
        /// Builds one bundle folder: the AssetBundle and its manifest, the xml and, for a scene,
        /// the rendering lighting and the light maps. False when skipped or failed.
        /// </summary>
        private static bool Create(Database db, string type, GameObject go)
        {
            string name = go.name;
            string bundleDir = Path.Combine(db.BundleGroupDirectory(type), name);
            if (Directory.Exists(bundleDir))
            {
                if (!EditorUtility.DisplayDialog("Warning!", "There already exists a bundle named " + name + " in the group " + type + "." +
                    Environment.NewLine + "Do you want to replace it?", "YES", "NO"))
                {
                    return false;
                }
                Directory.Delete(bundleDir, true);
            }

            // A prefab asset is built as it is; a scene object is first saved as a temporary prefab.
            string assetPath = AssetDatabase.GetAssetPath(go.transform.root.gameObject);
            if (assetPath.Length == 0)
            {
                AssetDatabase.CreateFolder("Assets", Define.LORLELOR_Temp);
                assetPath = "Assets/" + Define.LORLELOR_Temp + "/" + name + ".prefab";
                PrefabUtility.SaveAsPrefabAsset(go, assetPath, out bool saved);
                if (!saved)
                {
                    EditorUtility.DisplayDialog("Error!", "Could not save " + name + " as " + assetPath, "OK");
                    return false;
                }
            }

            Directory.CreateDirectory(bundleDir);
            var build = new AssetBundleBuild { assetBundleName = name, assetNames = new[] { assetPath } };
            if (!Build(new[] { build }, bundleDir))
            {
                Directory.Delete(bundleDir, true);
                return false;
            }

            DbContent content = new DbContent
            {
                id = name,
                type = type
            };
            content.CreateXml(bundleDir);

            if (type == Define.BundleGroupScene)
            {
                return SceneLighting(go, bundleDir);
            }
            return true;
        }

        /// <summary>
        /// Writes the lighting JSON files and a bundle for each asset they name that can be
        /// built (skybox, reflection, halo, cookie), then the light maps.
        /// </summary>
        private static bool SceneLighting(GameObject root, string bundleDir)
        {
            string lightingDir = Path.Combine(bundleDir, RenderingLighting.BundlesDir);
            Directory.CreateDirectory(lightingDir);
            RenderingLighting.Get(lightingDir);

            var env = RenderingLighting.Environment;
            var builds = new[] { env.skyboxMaterial, env.customReflectionValue, env.haloTexture, env.spotCookie }
                .Where(x => x != null && x.CanPrepareAsset)
                .GroupBy(x => x.Name)
                .Select(x => x.First().PrepareAsset())
                .ToArray();
            if (builds.Length > 0 && !Build(builds, lightingDir))
            {
                return false;
            }

            var (cancelled, done) = LightMap.GenerateLightmapInfoStore(root);
            if (cancelled)
            {
                return false;
            }
            if (done)
            {
                string from = Path.Combine(Define.LORLELOR_ResourcesPath, root.name);
                string lightMapDir = Path.Combine(bundleDir, LightMap.LightMapDir);
                Directory.CreateDirectory(lightMapDir);
                // Each texture goes in a bundle of its own name, which LightMap.Load opens.
                var textures = new DirectoryInfo(from).GetFiles()
                    .Where(f => f.Extension != ".meta" && f.Name != LightMap.MapConfigFile)
                    .Select(f => new AssetBundleBuild
                    {
                        assetBundleName = Path.GetFileNameWithoutExtension(f.Name),
                        assetNames = new[] { "Assets/" + Define.LORLELOR_Resources + "/" + root.name + "/" + f.Name }
                    })
                    .ToArray();
                if (textures.Length > 0 && !Build(textures, lightMapDir))
                {
                    return false;
                }
                File.Copy(Path.Combine(from, LightMap.MapConfigFile), Path.Combine(lightMapDir, LightMap.MapConfigFile), true);
            }
            return true;
        }

        /// <summary>
        /// Builds the bundles in the temporary folder and copies each one with its manifest into
        /// the destination. The folder manifest that the build adds is left behind.
        /// </summary>
        private static bool Build(AssetBundleBuild[] builds, string destination)
        {
            string output = Path.Combine(Define.LORLELOR_TempPath, "Bundles");
            Directory.CreateDirectory(output);
            var manifest = BuildPipeline.BuildAssetBundles(output, builds, BuildAssetBundleOptions.None, EditorUserBuildSettings.activeBuildTarget);
            if (manifest == null)
            {
                EditorUtility.DisplayDialog("Error!", "Failed BuildPipeline.BuildAssetBundles operation for" + Environment.NewLine +
                    String.Join(Environment.NewLine, builds.Select(x => x.assetBundleName).ToArray()), "OK");
                return false;
            }
            foreach (var build in builds)
            {
                string file = Path.Combine(output, build.assetBundleName);
                File.Copy(file, Path.Combine(destination, build.assetBundleName), true);
                File.Copy(file + ".manifest", Path.Combine(destination, build.assetBundleName + ".manifest"), true);
            }
            return true;
        }

        private static void DeleteTemp()
        {
            if (Directory.Exists(Define.LORLELOR_TempPath))
            {
                Directory.Delete(Define.LORLELOR_TempPath, true);
            }
            if (File.Exists(Define.LORLELOR_TempPath + ".meta"))
            {
                File.Delete(Define.LORLELOR_TempPath + ".meta");
            }
        }
    }
}
