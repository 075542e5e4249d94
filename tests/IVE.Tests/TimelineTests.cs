using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The timeline window's jobs from the player start, as the README runs it.
    public class TimelineTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-timeline-" + Guid.NewGuid().ToString("N"));

        public TimelineTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "001_GaldaNex")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("001_GaldaNex");
        }

        // A scene with two views and the given timelines, named by the settings of the working folder.
        string Environment(params XElement[] timelines)
        {
            var file = Path.Combine(folder, "Studio.xml");
            XElement View(string id, string position) => new XElement("view", new XAttribute("id", id),
                new XElement("camera", new XAttribute("position", position), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")));
            new XElement("IveSceneManager",
                new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", "Studio"),
                    new XElement("object3d"), new XElement("Carousels"),
                    new XElement("Views", View("Frontale", "(0.000, 1.600, -8.000)"), View("Laterale", "(5.000, 1.600, -5.000)")),
                    new XElement("Timelines", timelines), new XElement("Splines"))).Save(file);
            var settings = XElement.Load(Path.Combine(RepoRoot(), "001_GaldaNex", "Resources", "IVE_PLAYER.xml"));
            settings.Descendants("setting").First(x => (string)x.Attribute("id") == "IveSceneManager").Element("defaultValue").Value = file;
            settings.Save(Path.Combine(folder, "IVE_PLAYER.xml"));
            return file;
        }

        string Start(string commands)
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
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(commands);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the start did not end");
                return output + error.Result;
            }
        }

        // J32: Tools/Timeline, a new timeline named, a performer and a slide track added (the performer twice: the
        // second time the window says the track is there), saved: the environment file holds the timeline.
        [Fact]
        public void TimelineEditorSavesANewTimelineWithItsTracks()
        {
            var file = Environment();

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n"
                + "set timeline-name Apertura\nset add-track-drop Performer\nframes 2\nset add-track-drop Performer\nframes 2\n"
                + "set add-track-drop Slide\nframes 2\nclick save-btn\nframes 10\ndump tracks-container\ndump open-drop\n");

            Assert.Contains("Esiste gia' una traccia del tipo Performer - Track", output);
            Assert.Contains("Label #Performer-Track-track-label \"Performer: Track\"", output);
            Assert.Contains("Label #Slide-1-track-label \"Slide: 1\"", output);
            Assert.Contains("DropdownField #open-drop \"Open:\" = Apertura [Apertura]", output);
            var timeline = XElement.Load(file).Descendants("timeline").Single();
            Assert.Equal("Apertura", (string)timeline.Attribute("id"));
            Assert.Equal(new[] { "Performer Track", "Slide 1" }, timeline.Elements("track").Select(t => $"{t.Attribute("type").Value} {t.Attribute("item").Value}"));
        }

        // J34: a timeline opened from the list plays: while it plays only pause and stop work and the tracker
        // follows it; at its end the toolbar is back and the tracker stands at the end; rewind puts it at 0.
        [Fact]
        public void TimelinePlaysToItsEndAndRewinds()
        {
            Environment(new XElement("timeline", new XAttribute("id", "Apertura"),
                new XElement("track", new XAttribute("type", "Performer"), new XAttribute("item", "Track"),
                    new XElement("event", new XAttribute("type", "Performer"), new XAttribute("start_time", "1.00"), new XAttribute("end_time", "2.00"),
                        new XAttribute("performerType", "IMAGE"), new XAttribute("flip", "false"), new XAttribute("imageIndex", "0")))),
                new XElement("timeline", new XAttribute("id", "Chiusura")));

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Apertura\nframes 10\n"
                + "dump tracks-container\nclick play_btn\nframes 30\ndump play-toolbar\nframes 200\ndump play-toolbar\nclick rewind_btn\ndump time-label\n");

            Assert.Contains("Label #Performer-Track-0-label \"Performer IMAGE\"", output);
            var toolbars = output.Split(new[] { "VisualElement #play-toolbar" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Contains("Button #play_btn \"Play\" [disabled]", toolbars[0]);
            Assert.Contains("Button #stop_btn \"Stop\"\n", toolbars[0].Replace("\r", ""));
            Assert.DoesNotContain("Label #time-label \"0.00 s\"", toolbars[0]);
            Assert.Contains("Button #stop_btn \"Stop\" [disabled]", toolbars[1]);
            Assert.Contains("Label #time-label \"2.02 s\"", toolbars[1]);
            var labels = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Label #time-label")).ToArray();
            Assert.Equal("Label #time-label \"0.00 s\"", labels.Last());
        }

        // J38: Tools/Spline, a new spline of the camera with its options applied, named and saved: the window
        // shows its two points on the track and the environment file holds the spline with them.
        [Fact]
        public void SplineEditorSavesANewSplineWithItsPoints()
        {
            var file = Environment();

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Spline\nframes 5\nclick new-btn\nframes 5\n"
                + "click apply-change-btn\nframes 5\nset timeline-name Volo\nclick save-btn\nframes 5\ndump tracks-container\ndump open-drop\n");

            Assert.Contains("Label #Spline-Camera_Free-track-label \"Spline: Camera Free\"", output);
            Assert.Contains("VisualElement #Spline-Camera_Free-0", output);
            Assert.Contains("VisualElement #Spline-Camera_Free-1", output);
            Assert.Contains("DropdownField #open-drop \"Open:\" = Volo", output);
            var spline = XElement.Load(file).Descendants("spline").Single(x => (string)x.Attribute("id") == "Volo");
            Assert.Equal("Camera", (string)spline.Attribute("item"));
            Assert.Equal(2, spline.Descendants("point").Count());
        }
    }
}
