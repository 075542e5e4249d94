using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The audio jobs from the player start, as the README runs it: the audio meter and an audio track
    // added from a file, on sounds and a movie made with ffmpeg.
    public class AudioTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-audio-" + Guid.NewGuid().ToString("N"));

        public AudioTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        void Ffmpeg(string args)
        {
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + args) { WorkingDirectory = folder, UseShellExecute = false }))
                process.WaitForExit();
        }

        // Two tones of 2 s, a loud and a quiet one, and 2 s of silence.
        void Sounds()
        {
            Ffmpeg("-f lavfi -i sine=frequency=440:duration=2 -af volume=-6dB Forte.wav");
            Ffmpeg("-f lavfi -i sine=frequency=660:duration=2 -af volume=-20dB Piano.wav");
            Ffmpeg("-f lavfi -i anullsrc=r=44100:cl=mono -t 2 Muto.wav");
        }

        // A scene with one view, the given movie items and a timeline "Musica" with an audio track for each
        // file, named by the settings of the working folder.
        string Environment(XElement[] movies, params string[] sounds)
        {
            var file = Path.Combine(folder, "Studio.xml");
            new XElement("IveSceneManager",
                new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", "Studio"),
                    new XElement("object3d", movies), new XElement("Carousels"),
                    new XElement("Views", new XElement("view", new XAttribute("id", "Frontale"),
                        new XElement("camera", new XAttribute("position", "(0.000, 1.600, -8.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")))),
                    new XElement("Timelines", new XElement("timeline", new XAttribute("id", "Musica"),
                        sounds.Select(s => new XElement("track", new XAttribute("type", "Audio"), new XAttribute("item", s),
                            new XElement("event", new XAttribute("type", "AudioPlay"), new XAttribute("start_time", "0.00"), new XAttribute("end_time", "2.00")))))),
                    new XElement("Splines"))).Save(file);
            PlayerRun.Settings(folder, file);
            return file;
        }

        const string OpenMeter = "frames 30\nclick Settings\nframes 1\nclick \"Audio Meter\"\nframes 5\n";

        // Settings/Audio Meter lists the timeline's sounds and the movie; the analysis hides the silent one,
        // Normalize brings each to the mean level, Apply saves the gains; Clear drops the analysis (not saved
        // when the window closes unsaved); the timeline's Audio button asks to close the timeline first.
        [Fact]
        public void AudioMeterAnalysesNormalizesAppliesAndClears()
        {
            Sounds();
            Ffmpeg("-f lavfi -i testsrc=size=160x90:rate=25:duration=2 -f lavfi -i sine=frequency=330:duration=2 -shortest -c:v mpeg4 -c:a aac Clip.mp4");
            var file = Environment(new[] { new XElement("item", new XAttribute("id", "Clip"), new XAttribute("type", "MOVIE"), new XAttribute("path", "Clip.mp4")) },
                "Forte.wav", "Piano.wav", "Muto.wav");

            var output = PlayerRun.Start(folder, OpenMeter + "click loudnessAnalisys\nframes 5\ndump Middle_Container\nclick normalize\nframes 5\n"
                + "click apply\nframes 5\ndump WindowTitle\nclick clearAnalisys\nframes 5\ndump Middle_Container\ndump WindowTitle\n"
                + "answer no\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Musica\nframes 30\nclick audio-meter_btn\nframes 5\n");

            Assert.Contains($"I seguenti file sono stati rimossi perché silenziosi:\n{folder}/Muto.wav\n", output);
            Assert.Contains($"Eseguita la normalizzazione dei seguenti files:\n{folder}/Clip_recodedForUnity.mp4\n{folder}/Forte.wav\n{folder}/Piano.wav\n", output);
            var dumps = output.Split(new[] { "ScrollView #Middle_Container" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Equal(3, dumps[0].Split('\n').Count(l => l.Contains("Toggle #analysedToggle = True")));
            Assert.Contains("TemplateContainer [hidden]", dumps[0]);
            Assert.Equal(4, dumps[1].Split('\n').Count(l => l.Contains("Toggle #analysedToggle = False")));
            Assert.Contains("Label #WindowTitle \"Audio Meter\"", output);
            Assert.Contains("Label #WindowTitle \"*Audio Meter\"", output);
            Assert.Contains("Vuoi salvare le modifiche apportate agli audio?", output);
            Assert.Contains("Chiudere prima la Timeline per evitare conflitti con l'analisi dei livelli audio.", output);

            var loudness = XElement.Load(file).Descendants("Loudness").Single();
            var media = loudness.Elements("media").ToDictionary(m => (string)m.Attribute("url"));
            Assert.Equal(new[] { "Clip_recodedForUnity.mp4", "Forte.wav", "Muto.wav", "Piano.wav" }, media.Keys.OrderBy(k => k));
            Assert.Equal("true", (string)media["Muto.wav"].Attribute("silent"));
            var loud = new[] { "Clip_recodedForUnity.mp4", "Forte.wav", "Piano.wav" };
            float Value(string url, string name) => float.Parse((string)media[url].Attribute(name), System.Globalization.CultureInfo.InvariantCulture);
            var mean = loud.Average(u => Value(u, "integrated"));
            Assert.True(Value("Forte.wav", "integrated") > Value("Piano.wav", "integrated") + 10);
            foreach (var url in loud)
                Assert.Equal(mean - Value(url, "integrated"), Value(url, "gain"), 2);
            Assert.Equal(-25 - mean, (float)loudness.Attribute("overallGain"), 2);
        }

        // Error path: a file that ffmpeg cannot read measures nothing: the analysis takes it for silent
        // and, with no other sound, Normalize has nothing to do.
        [Fact]
        public void FileFfmpegCannotReadIsTakenForSilentAndNotNormalized()
        {
            File.WriteAllText(Path.Combine(folder, "Rotto.wav"), "non e' un suono");
            Environment(new XElement[0], "Rotto.wav");

            var output = PlayerRun.Start(folder, OpenMeter + "click loudnessAnalisys\nframes 5\nclick normalize\nframes 5\n");

            Assert.Contains($"I seguenti file sono stati rimossi perché silenziosi:\n{folder}/Rotto.wav\n", output);
            Assert.Contains("La normalizzazione non può essere eseguita perché non ci sono audio analizzati o tutte le tracce audio sono mute.", output);
        }

        // In the timeline window, Add track Audio takes a file: the track is named by its path relative
        // to the environment file, with one AudioPlay event as long as the sound (an mp3: 2 s and the encoder's
        // padding); the same file again is refused; saved with the timeline and in the scene's loudness list.
        [Fact]
        public void AudioTrackFromAFileIsSavedWithItsRelativePath()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Suoni"));
            Ffmpeg("-f lavfi -i sine=frequency=440:duration=2 Suoni/Forte.mp3");
            var file = Environment(new XElement[0]);
            var sound = Path.Combine(folder, "Suoni", "Forte.mp3");

            var output = PlayerRun.Start(folder, "frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n"
                + $"set timeline-name Sigla\nfile {sound}\nset add-track-drop Audio\nframes 5\nfile {sound}\nset add-track-drop Audio\nframes 5\n"
                + "click save-btn\nframes 10\ndump tracks-container\n");

            Assert.Contains("Open file: Select an Audio File", output);
            Assert.Contains("Esiste gia' una traccia del tipo Audio - Suoni/Forte.mp3", output);
            Assert.Contains("Label #Audio-Suoni/Forte.mp3-0-label \"AudioPlay\"", output);
            var xml = XElement.Load(file);
            var track = xml.Descendants("timeline").Single(t => (string)t.Attribute("id") == "Sigla").Elements("track").Single();
            Assert.Equal("Audio Suoni/Forte.mp3", $"{track.Attribute("type").Value} {track.Attribute("item").Value}");
            var evt = track.Elements("event").Single();
            Assert.Equal("AudioPlay 0.00 2.04", $"{evt.Attribute("type").Value} {evt.Attribute("start_time").Value} {evt.Attribute("end_time").Value}");
            Assert.Equal("AUDIO", (string)xml.Descendants("media").Single(m => (string)m.Attribute("url") == "Suoni/Forte.mp3").Attribute("type"));
        }
    }
}
