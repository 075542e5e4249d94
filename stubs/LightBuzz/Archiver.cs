// Stand-in for the LightBuzz Archiver asset (LightBuzz.Archiver.Archiver): zips a folder and unzips an
// archive through System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace LightBuzz.Archiver
{
    public static class Archiver
    {
        /// <summary>Zips the contents of a folder (not the folder itself); an existing archive is replaced only when overwrite is set.</summary>
        public static void Compress(string source, string destination, bool overwrite = false)
        {
            if (overwrite && File.Exists(destination))
                File.Delete(destination);
            ZipFile.CreateFromDirectory(source, destination, CompressionLevel.Optimal, false);
        }

        /// <summary>Unzips an archive into a folder, which is created when missing.</summary>
        public static void Decompress(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            ZipFile.ExtractToDirectory(source, destination);
        }
    }
}
