using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StandIn;
using UnityEngine;
using Xunit;

namespace IVE.Tests
{
    public class WindowsApiAndFfmpegTests
    {
        // A question box shows its caption and text and gives back the answer the user chose; with no
        // answer given, the box's first button (Yes) is taken.
        [Fact]
        public void RequestShowsItsBoxAndReturnsTheAnswer()
        {
            var output = new StringWriter();
            var previous = Host.Out;
            Host.Out = output;
            try
            {
                Host.Execute("answer no");
                var first = WindowsMessageBox.Request("Vuoi rimuovere il carousel C1 dalla scena Studio?", "Richiesta");
                var second = WindowsMessageBox.Request("Vuoi sovrascriverlo?");

                Assert.Equal(DialogResult.No, first);
                Assert.Equal(DialogResult.Yes, second);
                Assert.Equal(new[]
                {
                    "MessageBox: Richiesta", "Vuoi rimuovere il carousel C1 dalla scena Studio?",
                    "MessageBox: Richiesta", "Vuoi sovrascriverlo?",
                }, Lines(output));
            }
            finally
            {
                Host.Out = previous;
            }
        }

        // The loudness analysis of an audio file gives the values that ffmpeg's loudnorm filter measures;
        // a silent file is marked silent.
        [Fact]
        public void LoudnessOfAWavFileIsWhatFfmpegMeasures()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ive-loudness-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var tone = Path.Combine(folder, "tono 440.wav");
            var silence = Path.Combine(folder, "silenzio.wav");
            WriteWav(tone, 440, 0.3, 3);
            WriteWav(silence, 440, 0, 2);
            // FFmpeg hands its exit callbacks and log lines to the main thread through RecorderUtils.
            var recorder = new GameObject("RecorderUtils").AddComponent<RecorderUtils>();
            try
            {
                var measured = Measure(tone);
                var loudness = Loudness.GetParameters(tone);

                Assert.True(loudness.IsAnalysed);
                Assert.False(loudness.IsSilent);
                Assert.Equal(measured["Input Integrated:"], loudness.Integrated);
                Assert.Equal(measured["Input True Peak:"], loudness.TruePeak);
                Assert.Equal(measured["Input LRA:"], loudness.LRA);
                Assert.Equal(measured["Input Threshold:"], loudness.Threshold);
                Assert.InRange(loudness.Integrated, -30f, -10f);

                var quiet = Loudness.GetParameters(silence);
                Assert.True(quiet.IsAnalysed);
                Assert.True(quiet.IsSilent);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(recorder.gameObject);
                Directory.Delete(folder, true);
            }
        }

        static string[] Lines(StringWriter output)
            => output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();

        // Runs Debian's ffmpeg directly and reads the first number of each "Input ..." line of its summary.
        static System.Collections.Generic.Dictionary<string, float> Measure(string file)
        {
            var start = new ProcessStartInfo("/usr/bin/ffmpeg", $"-i \"{file}\" -af loudnorm=I=-16:TP=-1.5:LRA=11:print_format=summary -f null -")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            string text;
            using (var process = Process.Start(start))
            {
                text = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            var values = new System.Collections.Generic.Dictionary<string, float>();
            foreach (var label in new[] { "Input Integrated:", "Input True Peak:", "Input LRA:", "Input Threshold:" })
            {
                var line = text.Split('\n').First(l => l.StartsWith(label));
                values[label] = float.Parse(line.Substring(label.Length).Trim().Split(' ')[0], CultureInfo.InvariantCulture);
            }
            return values;
        }

        // A 16-bit mono PCM WAV file of a sine wave at 44.1 kHz.
        static void WriteWav(string path, double frequency, double amplitude, int seconds)
        {
            const int rate = 44100;
            int samples = rate * seconds;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                    writer.Write((short)Math.Round(amplitude * short.MaxValue * Math.Sin(2 * Math.PI * frequency * i / rate)));
            }
        }
    }
}
