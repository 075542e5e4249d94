// Stand-in for UnityEditor.FileUtil: file operations on paths relative to the project folder (or full paths).
using System.IO;

namespace UnityEditor
{
    public static class FileUtil
    {
        /// <summary>Replaces the file at dst with a copy of the file at src.</summary>
        public static void ReplaceFile(string src, string dst) =>
            File.Copy(AssetDatabase.DiskPath(src), AssetDatabase.DiskPath(dst), true);
    }
}
