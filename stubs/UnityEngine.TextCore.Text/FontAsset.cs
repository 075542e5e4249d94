// Stand-in for UnityEngine.TextCore.Text.FontAsset (UI Toolkit's font asset): a named asset read by
// Resources through FromFile; it holds its source file's name.
namespace UnityEngine.TextCore.Text
{
    public class FontAsset : ScriptableObject
    {
        public Font sourceFontFile { get; set; }

        public static FontAsset FromFile(string path) =>
            new FontAsset { name = System.IO.Path.GetFileNameWithoutExtension(path), sourceFontFile = new Font(System.IO.Path.GetFileNameWithoutExtension(path)) };
    }
}
