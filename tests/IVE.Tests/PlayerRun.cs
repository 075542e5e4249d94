using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IVE.Tests
{
    // The player start as the README runs it: Start.exe player under mono in a working folder, with
    // stubs/bin on PATH and the commands on its input; what it printed, standard output then error.
    static class PlayerRun
    {
        public static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "001_GaldaNex")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("001_GaldaNex");
        }

        /// <summary>Writes the shipped settings into <paramref name="folder"/>, the setting IveSceneManager naming
        /// <paramref name="environment"/>, and gives them back.</summary>
        public static XElement Settings(string folder, string environment)
        {
            var settings = XElement.Load(Path.Combine(RepoRoot(), "001_GaldaNex", "Resources", "IVE_PLAYER.xml"));
            settings.Descendants("setting").First(x => (string)x.Attribute("id") == "IveSceneManager").Element("defaultValue").Value = environment;
            settings.Save(Path.Combine(folder, "IVE_PLAYER.xml"));
            return settings;
        }

        /// <summary>Writes Studio.xml into <paramref name="folder"/>, one scene Studio with the one view Frontale and
        /// nothing in it, and the settings naming it; gives its path.</summary>
        public static string StudioEnvironment(string folder)
        {
            var file = Path.Combine(folder, "Studio.xml");
            new XElement("IveSceneManager",
                new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", "Studio"),
                    new XElement("object3d"), new XElement("Carousels"),
                    new XElement("Views", new XElement("view", new XAttribute("id", "Frontale"),
                        new XElement("camera", new XAttribute("position", "(0.000, 1.600, -8.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")))),
                    new XElement("Timelines"), new XElement("Splines"))).Save(file);
            Settings(folder, file);
            return file;
        }

        /// <summary>Runs the start; each (name, value) of <paramref name="environment"/> is set for it.</summary>
        public static string Start(string folder, string input, int seconds = 120, params (string name, string value)[] environment)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "Start.exe")}\" player")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot(), "stubs", "bin") + ":" + System.Environment.GetEnvironmentVariable("PATH");
            foreach (var (name, value) in environment)
                start.EnvironmentVariables[name] = value;
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(seconds * 1000), "the start did not end");
                // A program the start left running (ffmpeg, a wait window) may hold the output open.
                Assert.True(System.Threading.Tasks.Task.WaitAll(new[] { output, error }, seconds * 1000), "the start's output was not closed");
                return output.Result + error.Result;
            }
        }
    }
}
