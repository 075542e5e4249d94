/*
 * Saves and restores a scene's lighting state through a folder on disk. Get fills the shared Scene
 * and Environment objects from the current editor state and writes each one to its own JSON file.
 * Set(path) loads each asset bundle that has a .manifest file in the folder and takes from it the
 * asset whose name matches the bundle. Set(path, bundles) then reads the two JSON files back into
 * the static fields and applies them, and Environment looks up its materials and textures by name
 * among the loaded objects. TryGetSettings uses reflection to call a non-public static method that
 * returns a hidden settings object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    internal static class RenderingLighting
    {
        public const string BundlesDir = "RenderingLighting";
        public const string SceneFile = "RenderingLightingScene.json";
        public const string EnvironmentFile = "RenderingLightingEnvironment.json";

        /// <summary>
        /// These static instances are shared. Get overwrites their values, and Set replaces them
        /// with newly deserialized objects.
        /// </summary>
        public static RenderingLightingEnvironment Environment = new RenderingLightingEnvironment();
        public static RenderingLightingScene Scene = new RenderingLightingScene();

        public static void Get(string path)
        {
            // A null or missing folder writes nothing and throws nothing.
            if (path == null || !Directory.Exists(path))
            {
                return;
            }

            Scene.Get();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(Scene);
            File.WriteAllText(Path.Combine(path, SceneFile), json);

            Environment.Get();
            // Scene is written with Newtonsoft and Environment with JsonUtility, so Set(path,
            // bundles) must read each file back with the same serializer.
            json = JsonUtility.ToJson(Environment);
            File.WriteAllText(Path.Combine(path, EnvironmentFile), json);
        }

        public static List<object> Set(string path)
        {
            if (path == null || !Directory.Exists(path))
            {
                // A missing folder returns null, not an empty list, so callers can tell that case
                // apart from a folder with no bundles.
                return null;
            }

            // Load bundles            
            List<object> bundles = new List<object> { };

            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] manifests = dir.GetFiles("*.manifest");
            foreach (var manifest in manifests)
            {
                // For "lights.manifest" the bundle file "lights" is loaded, and the asset inside
                // it must also be named "lights".
                string bundleName = manifest.Name.Replace(".manifest", "");
                AssetBundle ab = AssetBundle.LoadFromFile(Path.Combine(path, bundleName));
                if (ab == null)
                {
                    Debug.LogError("Failed AssetBundle.LoadFromFile operation!");
                    continue;
                }
                UnityEngine.Object assetBundle = ab.LoadAsset(bundleName);
                if (assetBundle == null)
                {
                    Debug.LogError("Could not find GameObject in " + ab.name + " asset\n(file: " + bundleName + ")");
                    continue;
                }
                // Unload(false) releases the bundle but keeps the loaded asset alive, so the
                // object added to the list can still be used.
                ab.Unload(false);
                bundles.Add(assetBundle);
            }

            Set(path, bundles);
            return bundles;
        }
        public static void Set(string path, List<object> bundles)
        {
            // Environment
            string json_path = Path.Combine(path, EnvironmentFile);
            if (File.Exists(json_path))
            {
                // When the file is missing, the previous Environment stays in place and is not
                // reapplied.
                Environment = JsonUtility.FromJson<RenderingLightingEnvironment>(File.ReadAllText(json_path));
                if (Environment != null)
                {
                    Environment.Set(bundles);
                }
            }

            // Scene
            json_path = Path.Combine(path, SceneFile);
            if (File.Exists(json_path))
            {
                Scene = Newtonsoft.Json.JsonConvert.DeserializeObject<RenderingLightingScene>(File.ReadAllText(json_path));
                if (Scene != null)
                {
                    Scene.Set();
                }
            }
        }

        public static bool TryGetSettings(Type type, string methodName, out UnityEngine.Object settings)
        {
            settings = null;

            // Only non-public static methods are searched, and the method is invoked with no
            // target and no arguments.
            MethodInfo method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static);
            if (method == null)
            {
                Debug.LogErrorFormat("CopyLightingSettings: Could not find {0}.{1}", type.Name, methodName);
                return false;
            }
            // A result that is not a UnityEngine.Object counts as a failure.
            var res = method.Invoke(null, null) as UnityEngine.Object;
            if (res == null)
            {
                Debug.LogErrorFormat("CopyLightingSettings: Could get data from {0}.{1}", type.Name, methodName);
                return false;
            }

            settings = res;
            return true;
        }
    }
}
