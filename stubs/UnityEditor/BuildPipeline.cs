// Stand-in for UnityEditor.BuildPipeline (asset bundles only), BuildAssetBundleOptions, BuildTarget and
// EditorUserBuildSettings. A bundle is written as a zip of its asset files (which
// UnityEngine.AssetBundle reads back) beside a text manifest naming them; the output folder gets a manifest
// bundle of its own name, as Unity writes it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    [Flags]
    public enum BuildAssetBundleOptions { None = 0 }

    public enum BuildTarget { StandaloneWindows = 5, StandaloneWindows64 = 19 }

    public static class EditorUserBuildSettings
    {
        public static BuildTarget activeBuildTarget => BuildTarget.StandaloneWindows64;
    }

    public static class BuildPipeline
    {
        /// <summary>The manifest of the build, or null (with an error logged) when an asset file is missing.</summary>
        public static AssetBundleManifest BuildAssetBundles(string outputPath, AssetBundleBuild[] builds, BuildAssetBundleOptions options, BuildTarget targetPlatform)
        {
            var output = Path.IsPathRooted(outputPath) ? outputPath : AssetDatabase.DiskPath(outputPath);
            var missing = builds.SelectMany(b => b.assetNames).FirstOrDefault(a => !File.Exists(AssetDatabase.DiskPath(a)));
            if (!Directory.Exists(output) || missing != null)
            {
                Debug.LogError($"Building asset bundles failed: {(missing == null ? "no folder " + outputPath : "no asset " + missing)}");
                return null;
            }
            foreach (var build in builds)
            {
                var file = Path.Combine(output, build.assetBundleName);
                File.Delete(file);
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                    foreach (var asset in build.assetNames)
                        zip.CreateEntryFromFile(AssetDatabase.DiskPath(asset), Path.GetFileName(asset));
                File.WriteAllText(file + ".manifest", "ManifestFileVersion: 0\nAssets:\n" + string.Concat(build.assetNames.Select(a => "- " + a + "\n")));
            }
            var manifest = new AssetBundleManifest(builds.Select(b => b.assetBundleName).ToArray()) { name = "AssetBundleManifest" };
            var folder = Path.Combine(output, Path.GetFileName(output.TrimEnd('/', '\\')));
            File.WriteAllText(folder, "");
            File.WriteAllText(folder + ".manifest", "ManifestFileVersion: 0\nAssetBundleManifest:\n" + string.Concat(manifest.GetAllAssetBundles().Select(b => "  Name: " + b + "\n")));
            return manifest;
        }
    }
}
