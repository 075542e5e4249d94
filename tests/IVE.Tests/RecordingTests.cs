using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace IVE.Tests
{
    // Recording and media jobs (J52-J57) on the program's recording objects as the scene holds them:
    // the RecordingWindow under the UIManager, and RecordingManager with its three recorders,
    // RecorderUtils, PowerScreensaver, MovieUtils and FFmpegCodec, driven by the frame loop.
    public class RecordingTests : IDisposable
    {
        readonly string folder;
        readonly string previousDirectory;
        readonly TextWriter previousOut;
        readonly StringWriter output = new StringWriter();

        public RecordingTests()
        {
            previousDirectory = System.Environment.CurrentDirectory;
            folder = Path.Combine(Path.GetTempPath(), "ive-recording-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // VSLRecordings and RecordingLog.txt are written beside the player's data folder.
            System.Environment.CurrentDirectory = folder;
            System.Environment.SetEnvironmentVariable("IVE_MICROPHONES", "Microfono (USB)");
            previousOut = Host.Out;
            Host.Out = output;
            Player.Reset();
            Screen.SetResolution(64, 48, false);
            BuildScene();
            RunUntil(() => FFmpegCodec.Started && RecordingManager.Instance.CurrentSettings.captureMode == RecordingManager.CaptureMode.FfmpegCapture);
        }

        public void Dispose()
        {
            Player.Reset();
            Screen.SetResolution(1920, 1080, false);
            Host.Out = previousOut;
            System.Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(folder, true);
        }

        static void Serialize(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);

        static string View(string name)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "001_GaldaNex", "UI", name);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException(name);
        }

        static void BuildScene()
        {
            var panel = ScriptableObject.CreateInstance<PanelSettings>();

            var ui = new GameObject("UIManager");
            ui.SetActive(false);
            Serialize(ui.AddComponent<UIManager>(), "panelSettings", panel);
            var window = new GameObject("RecordingWindow");
            window.transform.SetParent(ui.transform);
            var document = window.AddComponent<UIDocument>();
            document.panelSettings = panel;
            document.visualTreeAsset = VisualTreeAsset.FromFile(View("Recording.uxml"));
            var windowController = window.AddComponent<WindowController>();
            Serialize(windowController, "closeButtonController", true);
            var controller = window.AddComponent<RecordingController>();
            Serialize(controller, "document", document);
            Serialize(controller, "windowController", windowController);
            ui.SetActive(true);

            var stats = new GameObject("Stats");
            IVE_Main.ForceRenderRate = stats.AddComponent<ForceRenderRate>();

            var main = new GameObject("Recording");
            main.SetActive(false);
            main.AddComponent<RecorderUtils>();
            main.AddComponent<PowerScreensaver>();
            main.AddComponent<MovieUtils>();
            main.AddComponent<FFmpegCodec>();
            var manager = main.AddComponent<RecordingManager>();
            manager.ScreenCapture_Recorder = main.AddComponent<ScreenCapture_Recorder>();
            manager.FFmpeg_Recorder = main.AddComponent<FFmpeg_Recorder>();
            manager.GameBar_Recorder = main.AddComponent<WindowsGameBar_Recorder>();
            manager.cursorTexture = new Texture2D(16, 16);
            Serialize(manager, "panelSettings", panel);
            main.SetActive(true);
        }

        // Frames until the condition holds; ffmpeg runs beside the frame loop, so real time passes too.
        static void RunUntil(Func<bool> done, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Player.Frame();
                Thread.Sleep(2);
            }
        }

        static void Run(params string[] commands)
        {
            foreach (var command in commands)
                Host.Execute(command);
        }

        string Recordings => Path.Combine(folder, "VSLRecordings");

        // J52: the settings window offers the capture modes and the encoders that ffmpeg has and can use.
        [Fact]
        public void RecordingSettingsOfferTheModesAndTheEncodersOfFfmpeg()
        {
            UIManager.ShowWindow<RecordingController>();
            Run("frames 1", "set showAdvanced true", "frames 1", "dump captureMode", "dump encoder", "set captureMode ScreenCapture", "dump saveMode");

            var text = output.ToString();
            Assert.Contains("#captureMode = FfmpegCapture [FfmpegCapture|ScreenCapture|WindowsGameBar]", text);
            Assert.Matches(@"#encoder = libx26\d \[[^\]]*libx264", text);
            Assert.Contains("[MERGED|TRACKS|TRACKS_FRAMES]", text);
            Assert.Equal(RecordingManager.CaptureMode.ScreenCapture, UIManager.GetWindowController<RecordingController>().GetValues().captureMode);
        }

        // J54: LeftCtrl+R starts the ScreenCapture recording and stopping it encodes the frames into
        // VSLRecordings/movie_N/movie_N.mp4; the next recording takes the next number.
        [Fact]
        public void CtrlRRecordsTheScreenCaptureIntoTheNextMovieFolder()
        {
            Directory.CreateDirectory(Path.Combine(Recordings, "movie_4"));
            UIManager.ShowWindow<RecordingController>();
            Run("set captureMode ScreenCapture", "keydown LeftControl", "key R", "keyup LeftControl", "frames 10");
            RunUntil(() => RecordingManager.Instance.Recording);
            Run("frames 10");
            RecordingManager.Instance.StopRecording(RecordingManager.RecordingState.Finished);
            RunUntil(() => !RecordingManager.Instance.Recording);

            var movie = Path.Combine(Recordings, "movie_5", "movie_5.mp4");
            Assert.True(File.Exists(movie), output.ToString());
            Assert.False(Directory.Exists(Path.Combine(Recordings, "movie_5", "frames")));
            Assert.Contains("Registrazione salvata: " + movie, output.ToString());
        }

        // J54, error path: the FfmpegCapture mode needs Windows' gdigrab; ffmpeg's error fails the
        // recording with the message box, and the recording log opens.
        [Fact]
        public void FfmpegCaptureFailsAsFfmpegReportsIt()
        {
            Run("answer ok", "keydown LeftControl", "key R", "keyup LeftControl");
            RunUntil(() => RecordingManager.Instance.Recording);
            RunUntil(() => !RecordingManager.Instance.Recording);

            var text = output.ToString();
            Assert.Contains("MessageBox: Informazione" + System.Environment.NewLine + "Registrazione fallita (vedi errori)", text);
            Assert.Contains("-f gdigrab", File.ReadAllText(Path.Combine(folder, "RecordingLog.txt")));
            Assert.False(File.Exists(Path.Combine(Recordings, "movie_1", "movie_1.mp4")));
        }

        // J55: F3 shows the window size in a wait box, Esc in an information box.
        [Fact]
        public void F3AndEscShowTheWindowSize()
        {
            Run("key F1", "key F2", "key F3", "frames 1", "answer ok", "key Escape", "frames 1");

            var text = output.ToString();
            Assert.Contains("WaitWindow: Attendere..." + System.Environment.NewLine + "64x48", text);
            Assert.Contains("MessageBox: Informazione" + System.Environment.NewLine + "64x48", text);
        }

        // J56: a movie that Unity cannot play fails validation; on yes it is re-encoded beside it into
        // _recodedForUnity.mp4, which then passes; a second re-encode only offers the existing file.
        [Fact]
        public void AMovieThatFailsValidationIsReencodedForUnity()
        {
            var movie = Path.Combine(folder, "clip.avi");
            Ffmpeg($"-f lavfi -i testsrc=s=32x24:d=0.2:r=10 -c:v mpeg4 -y \"{movie}\"");
            var recoded = Path.Combine(folder, "clip_recodedForUnity.mp4");
            string replaced = null;

            Assert.False(MovieUtils.Instance.Validate(movie));
            Run("answer yes", "answer yes");
            if (MovieUtils.Instance.CodifyMsg(movie, "item 3") == System.Windows.Forms.DialogResult.Yes)
                FFmpeg.MovieRecoding(movie, file => replaced = file);
            RunUntil(() => replaced != null);

            Assert.Equal(recoded, replaced);
            Assert.True(MovieUtils.Instance.Validate(recoded));
            Assert.Contains("(item 3) ha una codifica non adatta a Unity.", output.ToString());
            Assert.Contains("Creato un file, con la corretta codifica, denominato", output.ToString());

            Run("answer no");
            FFmpeg.MovieRecoding(movie, file => replaced = null);
            Assert.Contains("Esiste gia' un file denominato", output.ToString());
            Assert.Equal(recoded, replaced);
        }

        // J57: opening a recorded movie: the picker opens in VSLRecordings; a cancel opens nothing.
        [Fact]
        public void OpenMovieOffersTheRecordingsAndACancelOpensNothing()
        {
            Run("file");
            RecordingManager.Instance.OpenMovie();

            Assert.Contains("Registrazioni effettuate", output.ToString());
            Assert.DoesNotContain("Exception", output.ToString());
        }

        // The loudness analysis of an audio file is the one ffmpeg's loudnorm filter measures; a silent
        // file is marked silent.
        [Fact]
        public void LoudnessOfAToneAndOfSilence()
        {
            var tone = Path.Combine(folder, "tono 440.wav");
            var silence = Path.Combine(folder, "silenzio.wav");
            Ffmpeg($"-f lavfi -i sine=frequency=440:duration=2 -y \"{tone}\"");
            Ffmpeg($"-f lavfi -i anullsrc=r=44100:cl=mono -t 1 -y \"{silence}\"");

            var loudness = Loudness.GetParameters(tone);
            var quiet = Loudness.GetParameters(silence);

            Assert.True(loudness.IsAnalysed);
            Assert.False(loudness.IsSilent);
            Assert.InRange(loudness.Integrated, -30f, -10f);
            Assert.InRange(loudness.TruePeak, -20f, 0f);
            Assert.True(quiet.IsSilent);
        }

        static void Ffmpeg(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg", "-hide_banner -loglevel error " + arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }
    }
}
