using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // Recording and media jobs through the player start, one run each.
    public class RecordingTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-recording-" + Guid.NewGuid().ToString("N"));

        public RecordingTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // The player start as the README runs it, in the test's folder, on a machine with one microphone.
        string Start(string commands, string microphones = "Microfono (USB)") => PlayerRun.Start(folder, commands, 120, ("IVE_MICROPHONES", microphones));

        // The kinds of the movie's streams, one a line ("video", "audio"), as ffprobe lists them.
        static string Streams(string movie)
        {
            using (var process = Process.Start(new ProcessStartInfo("/usr/bin/ffprobe", $"-v error -show_entries stream=codec_type -of csv=p=0 \"{movie}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                return process.StandardOutput.ReadToEnd().Trim();
        }

        const string CtrlR = "keydown LeftControl\nkey R\nkeyup LeftControl\n";

        // Settings/Recording offers the capture modes and the encoders that ffmpeg has and can use;
        // TRACKS_FRAMES is a save mode of ScreenCapture only, left when FfmpegCapture is chosen again.
        // With no microphone, Ctrl+R records without audio.
        [Fact]
        public void RecordingSettingsOfferTheModesAndTheEncodersOfFfmpeg()
        {
            var text = Start("frames 30\nclick Settings\nclick Recording\nframes 2\nset showAdvanced true\nframes 1\n" +
                "dump captureMode\ndump encoder\ndump saveMode\nset captureMode ScreenCapture\ndump saveMode\n" + CtrlR + "frames 10\n" + CtrlR + "frames 80\n" +
                "set saveMode TRACKS_FRAMES\nset captureMode FfmpegCapture\ndump saveMode\n", "");

            Assert.Contains("#captureMode = FfmpegCapture [FfmpegCapture|ScreenCapture|WindowsGameBar]", text);
            Assert.Matches(@"#encoder = libx26\d \[libx265\|libx264\]", text);
            Assert.Contains("#saveMode = MERGED [MERGED|TRACKS]", text);
            Assert.Contains("#saveMode = MERGED [MERGED|TRACKS|TRACKS_FRAMES]", text);
            Assert.EndsWith("#saveMode = MERGED [MERGED|TRACKS]", text.Split('\n').Last(l => l.Contains("#saveMode =")).Trim());
            Assert.Equal("video", Streams(Path.Combine(folder, "VSLRecordings", "movie_1", "movie_1.mp4")));
        }

        // The timeline's Rec seeks it to 0, counts down and records it as it plays; the recording ends
        // with it, and its frames are encoded into VSLRecordings/movie_1/movie_1.mp4.
        [Fact]
        public void RecOfATimelineCountsDownAndRecordsItToItsEnd()
        {
            var file = Path.Combine(folder, "Studio.xml");
            new XElement("IveSceneManager", new XElement("scene", new XAttribute("id", "Studio"), new XElement("object3d"), new XElement("Carousels"),
                new XElement("Views", new XElement("view", new XAttribute("id", "Frontale"), new XElement("camera",
                    new XAttribute("position", "(0.000, 1.600, -8.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")))),
                new XElement("Timelines", new XElement("timeline", new XAttribute("id", "Apertura"), new XElement("track", new XAttribute("type", "Performer"),
                    new XAttribute("item", "Track"), new XElement("event", new XAttribute("type", "Performer"), new XAttribute("start_time", "0.00"),
                        new XAttribute("end_time", "1.00"), new XAttribute("performerType", "IMAGE"), new XAttribute("flip", "false"), new XAttribute("imageIndex", "0"))))),
                new XElement("Splines"))).Save(file);
            PlayerRun.Settings(folder, file);

            var text = Start("frames 30\nclick Settings\nclick Recording\nframes 2\nset captureMode ScreenCapture\nset countDown true\nset countDownSeconds 2\n" +
                "click Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Apertura\nframes 10\nclick rec_btn\nframes 20\ndump LoadingText\nframes 50\ndump LoadingText\nframes 300\n");

            var movie = Path.Combine(folder, "VSLRecordings", "movie_1", "movie_1.mp4");
            Assert.Contains("Text #LoadingText \"2\"\nText #LoadingText \"1\"", text.Replace("\r", ""));
            Assert.True(File.Exists(movie), text);
            Assert.Contains("Completamento della registrazione in corso", text);
            Assert.Contains("Registrazione salvata: " + movie, text);
        }

        // LeftCtrl+R starts the ScreenCapture recording and stops it; the frames and the microphone are
        // encoded into VSLRecordings/movie_N/movie_N.mp4, N after the highest movie folder there; again after
        // the recorder style has been set and reset (F1, F2), and again in the same run.
        [Fact]
        public void CtrlRRecordsTheScreenCaptureIntoTheNextMovieFolder()
        {
            Directory.CreateDirectory(Path.Combine(folder, "VSLRecordings", "movie_4"));

            var text = Start("frames 30\nclick Settings\nclick Recording\nframes 2\nset captureMode ScreenCapture\nset ui true\nkey F1\nkey F2\n" +
                CtrlR + "frames 10\n" + CtrlR + "frames 80\n" + CtrlR + "frames 10\n" + CtrlR + "frames 80\n");

            var movie = Path.Combine(folder, "VSLRecordings", "movie_5", "movie_5.mp4");
            Assert.True(File.Exists(movie), text);
            Assert.Equal("video\naudio", Streams(movie));
            Assert.True(File.Exists(Path.Combine(folder, "VSLRecordings", "movie_6", "movie_6.mp4")), text);
            Assert.False(Directory.Exists(Path.Combine(folder, "VSLRecordings", "movie_5", "frames")));
            Assert.Contains("Registrazione salvata: " + movie, text);
            Assert.DoesNotContain("Exception", text);
        }

        // While recording, the display and sleep timeouts are off (0); afterwards the user's own come back, in
        // the minutes that powercfg -change takes (it reports seconds: display 600, sleep 1800).
        [Fact]
        public void RecordingPutsBackThePowerTimeoutsInMinutes()
        {
            var text = Start("frames 30\nclick Settings\nclick Recording\nframes 2\nset captureMode ScreenCapture\n" + CtrlR + "frames 10\n" + CtrlR + "frames 80\n");

            Assert.Contains("powercfg -change -monitor-timeout-ac 0", text);
            Assert.Contains("powercfg -change -monitor-timeout-ac 10\n", text);
            Assert.Contains("powercfg -change -standby-timeout-ac 30\n", text);
        }

        // Error path: the FfmpegCapture mode needs Windows' gdigrab; ffmpeg's error fails the
        // recording with a message box and opens the recording log.
        [Fact]
        public void FfmpegCaptureFailsAsFfmpegReportsIt()
        {
            var text = Start("frames 30\nanswer ok\n" + CtrlR + "frames 200\n");

            Assert.Contains("MessageBox: Informazione\nRegistrazione fallita (vedi errori)", text);
            Assert.Contains("-f gdigrab", File.ReadAllText(Path.Combine(folder, "RecordingLog.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "VSLRecordings", "movie_1", "movie_1.mp4")));
        }

        // F3 shows the window size in a wait box, Esc in an information box.
        [Fact]
        public void F3AndEscShowTheWindowSize()
        {
            var text = Start("frames 30\nkey F1\nkey F2\nkey F3\nframes 1\nanswer ok\nkey Escape\nframes 1\n");

            Assert.Contains("WaitWindow: Attendere...\n1920x1080", text);
            Assert.Contains("MessageBox: Informazione\n1920x1080", text);
        }

        // A movie item that Unity cannot play fails validation while the start loads it; on yes it is re-encoded
        // beside it into _recodedForUnity.mp4 and, on yes again, the item is given the new movie in the environment file.
        [Fact]
        public void AMovieItemThatFailsValidationIsReencodedAndReplaced()
        {
            Ffmpeg($"-f lavfi -i testsrc=s=32x24:d=0.2:r=10 -c:v mpeg4 -y \"{Path.Combine(folder, "clip.avi")}\"");
            var file = PlayerRun.StudioEnvironment(folder);
            var environment = XElement.Load(file);
            environment.Element("scene").Element("object3d").Add(new XElement("item", new XAttribute("id", "Schermo"), new XAttribute("type", "MOVIE"), new XAttribute("path", "clip.avi")));
            environment.Save(file);

            var text = Start("answer yes\nanswer yes\nframes 60\n");

            var recoded = Path.Combine(folder, "clip_recodedForUnity.mp4");
            Assert.Contains("(item Schermo) ha una codifica non adatta a Unity.", text);
            Assert.True(File.Exists(recoded), text);
            Assert.Equal(recoded, (string)XElement.Load(file).Descendants("item").Single().Attribute("path"));
        }

        static void Ffmpeg(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg", "-hide_banner -loglevel error " + arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }
    }
}
