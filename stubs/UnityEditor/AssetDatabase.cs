// Stand-in for UnityEditor.AssetDatabase: the project's assets are the files under its Assets
// folder, 002_PelneRix/Assets in the repository; an asset path "Assets/a/b.x" is the file
// <Assets folder>/a/b.x. A GUID is the MD5 of the asset path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, string> guids = new Dictionary<string, string>();
        static readonly ConditionalWeakTable<Object, string> assetPaths = new ConditionalWeakTable<Object, string>();

        /// <summary>The project's Assets folder on disk.</summary>
        internal static string AssetsFolder { get; set; } = Path.Combine(Application.RepoRoot, "002_PelneRix", "Assets");

        /// <summary>The file or folder of an asset path on disk (relative to the project, the Assets folder's parent).</summary>
        internal static string DiskPath(string assetPath) =>
            Path.Combine(Path.GetDirectoryName(AssetsFolder), assetPath.Replace('\\', '/').TrimEnd('/'));

        /// <summary>Remembers the asset path an object was loaded from or saved to.</summary>
        internal static void Register(Object asset, string assetPath)
        {
            if (asset == null) return;
            assetPaths.Remove(asset);
            assetPaths.Add(asset, assetPath.Replace('\\', '/'));
        }

        /// <summary>In the editor, the folders named Resources under the Assets folder, which Resources searches.</summary>
        internal static IEnumerable<string> ResourcesFolders => StandIn.EditorHost.Running && Directory.Exists(AssetsFolder)
            ? Directory.GetDirectories(AssetsFolder, "Resources", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal)
            : Enumerable.Empty<string>();

        /// <summary>Gives an object loaded from a file under the Assets folder the asset path of that file.</summary>
        internal static void RegisterFile(Object asset, string file)
        {
            var assets = AssetsFolder.TrimEnd('/') + "/";
            if (file != null && file.StartsWith(assets)) Register(asset, "Assets/" + file.Substring(assets.Length));
        }

        /// <summary>In the editor, an asset loaded from a bundle gets the asset path of its source that the bundle's
        /// manifest names, while that file is still in the project.</summary>
        internal static void RegisterSource(Object asset, string manifest, string fileName)
        {
            if (!StandIn.EditorHost.Running || !File.Exists(manifest)) return;
            var source = File.ReadLines(manifest).Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Trim())
                .FirstOrDefault(a => Path.GetFileName(a) == fileName);
            if (source != null && File.Exists(DiskPath(source))) Register(asset, source);
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            var file = DiskPath(assetPath);
            if (!File.Exists(file)) return null;
            Object asset = null;
            if (typeof(T) == typeof(VisualTreeAsset)) asset = VisualTreeAsset.FromFile(file);
            else if (typeof(T) == typeof(GameObject)) asset = PrefabUtility.Load(assetPath);
            Register(asset, assetPath);
            return asset as T;
        }

        /// <summary>The path an object was loaded from or saved to; empty for a scene object.</summary>
        public static string GetAssetPath(Object asset) =>
            asset != null && assetPaths.TryGetValue(asset, out var path) ? path : "";

        /// <summary>Makes the folder parentFolder/newFolderName; its GUID, or empty when the parent does not exist
        /// (the Assets folder always does: a project has one).</summary>
        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            Directory.CreateDirectory(AssetsFolder);
            if (!Directory.Exists(DiskPath(parentFolder))) return "";
            var path = parentFolder.TrimEnd('/') + "/" + newFolderName;
            Directory.CreateDirectory(DiskPath(path));
            return AssetPathToGUID(path);
        }

        /// <summary>Writes the object as an asset file (its type and name: the stand-in keeps no asset content).</summary>
        public static void CreateAsset(Object asset, string path)
        {
            var file = DiskPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, $"<Asset type=\"{asset.GetType().FullName}\" name=\"{System.Security.SecurityElement.Escape(asset.name)}\"/>\n");
            Register(asset, path);
        }

        /// <summary>Assets are written when they are made, so there is nothing left to save.</summary>
        public static void SaveAssets()
        {
        }

        /// <summary>The files on disk are the asset database, so there is nothing to import.</summary>
        public static void Refresh()
        {
        }

        public static void ImportAsset(string path)
        {
        }

        /// <summary>
        /// GUIDs of the assets under Assets whose file name holds every name word of the filter and
        /// whose type matches its "t:Type" words (t:prefab, t:folder, t:scene, ... by extension).
        /// </summary>
        public static string[] FindAssets(string filter)
        {
            var words = (filter ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var types = words.Where(w => w.StartsWith("t:", StringComparison.OrdinalIgnoreCase)).Select(w => w.Substring(2).ToLowerInvariant()).ToList();
            var names = words.Where(w => !w.StartsWith("t:", StringComparison.OrdinalIgnoreCase)).ToList();
            var root = AssetsFolder;
            if (!Directory.Exists(root)) return new string[0];
            return Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta"))
                .Where(f => types.Count == 0 || types.Contains(TypeOf(f)))
                .Where(f => names.All(n => Path.GetFileNameWithoutExtension(f).IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => AssetPathToGUID("Assets/" + f.Substring(root.Length).Replace('\\', '/').TrimStart('/')))
                .ToArray();
        }

        internal static string TypeOf(string file)
        {
            if (Directory.Exists(file)) return "folder";
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": return "prefab";
                case ".unity": return "scene";
                case ".mat": return "material";
                case ".uxml": return "visualtreeasset";
                case ".png": case ".jpg": case ".exr": case ".tga": return "texture2d";
                default: return Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
            }
        }

        public static string GUIDToAssetPath(string guid) =>
            guid != null && guids.TryGetValue(guid, out var path) ? path : "";

        public static string AssetPathToGUID(string path)
        {
            path = path.Replace('\\', '/');
            using (var md5 = MD5.Create())
            {
                var guid = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(path)).Select(b => b.ToString("x2")));
                guids[guid] = path;
                return guid;
            }
        }
    }
}
