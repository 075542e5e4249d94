// Stand-in for UnityEditor.TextureImporter, TextureImporterType and TextureImporterCompression: the import
// settings of a texture asset, held as data (nothing is imported).
using UnityEngine;

namespace UnityEditor
{
    public enum TextureImporterType { Default = 0 }

    public enum TextureImporterCompression { Uncompressed = 0, Compressed = 1 }

    public class TextureImporter : AssetImporter
    {
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public bool sRGBTexture { get; set; } = true;
        public TextureImporterType textureType { get; set; }
        public TextureImporterCompression textureCompression { get; set; } = TextureImporterCompression.Compressed;
    }
}
