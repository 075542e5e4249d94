// Not Unity's API: Debian's ffprobe, which the stand-ins of the media Unity decodes itself (video files, audio
// clips) ask for a file's streams.
using System.Diagnostics;

namespace StandIn
{
    static class Ffprobe
    {
        /// <summary>What ffprobe prints on its output for <paramref name="arguments"/> and then the file.</summary>
        internal static string Run(string arguments, string path)
        {
            var info = new ProcessStartInfo("ffprobe", "-v error " + arguments + " -of default=noprint_wrappers=1 \"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
