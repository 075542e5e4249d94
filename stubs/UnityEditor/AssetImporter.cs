// Stand-in for UnityEditor.AssetImporter: the import settings of an asset; it holds its path only (a texture's
// importer is a TextureImporter).
using System.IO;

namespace UnityEditor
{
    public class AssetImporter
    {
        public string assetPath { get; private set; }

        /// <summary>The importer of the asset at that path; null when there is no such asset.</summary>
        public static AssetImporter GetAtPath(string path)
        {
            var file = AssetDatabase.DiskPath(path ?? "");
            return string.IsNullOrEmpty(path) || !(File.Exists(file) || Directory.Exists(file))
                ? null
                : AssetDatabase.TypeOf(file) == "texture2d" ? new TextureImporter { assetPath = path } : new AssetImporter { assetPath = path };
        }
    }
}
