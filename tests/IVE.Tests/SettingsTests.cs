using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The settings windows and rows of the Settings menu and the user manual through the player start, as BookTests runs it.
    public class SettingsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            PlayerRun.StudioEnvironment(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // The commands after the environment has loaded.
        string Start(params string[] commands) => PlayerRun.Start(folder, "frames 300\n" + string.Join("\n", commands) + "\n", 180);

        static string[] Settings(string voice) => new[] { "click Settings", "frames 1", "click " + voice, "frames 3" };

        // The camera's far plane and a new light with its intensity, made a spot light with its range (the
        // range field is enabled by the type), are applied and saved in the scene; the skybox that the scene
        // names is chosen among the skybox materials and kept.
        [Fact]
        public void EnvironmentOptionsSaveTheCameraAndANewLight()
        {
            var file = Path.Combine(folder, "Studio.xml");
            var xml = XElement.Load(file);
            xml.Element("scene").Add(new XElement("environment", new XElement("render", new XAttribute("skybox", "Skybox_Cielo"))));
            xml.Save(file);

            var output = Start("click opt-environment-btn", "frames 3", "set far_field 500", "click rendering_tab", "frames 1",
                "dump skybox-material_drop", "click lights_tab", "frames 1",
                "click add-light_btn", "frames 2", "set light-intensity_slider 2",
                "set light-type_drop Spot", "set light-range_field 25", "click apply-changes-button", "frames 3");

            Assert.Contains("DropdownField #skybox-material_drop \"Skybox Material\" = Skybox_Cielo [Skybox_Cielo|Skybox_Notte]", output);
            var environment = XElement.Load(file).Descendants("environment").Single();
            Assert.Equal("Skybox_Cielo", (string)environment.Element("render").Attribute("skybox"));
            Assert.Equal("500", (string)environment.Element("camera").Attribute("far"));
            var light = environment.Element("Lights").Element("light");
            Assert.Equal("Light_01", (string)light.Attribute("name"));
            Assert.Equal("2.00", (string)light.Attribute("intensity"));
            Assert.Equal("Spot 25", $"{light.Attribute("type").Value} {light.Attribute("range").Value}");
        }

        // The effect panels opened from the environment options edit the scene's profile, also after an Apply; it is read back at the next start.
        [Fact]
        public void EffectPanelsAreSavedAndReadBack()
        {
            var panels = new[] { "click opt-environment-btn", "frames 3", "click postprocess_tab", "frames 1", "click Bloom_btn", "frames 2" };
            Start(panels.Concat(new[] { "set activate true", "click apply", "frames 3", "set SoftKnee 0.8", "click Vignette_btn", "frames 2", "set activate true", "click apply", "frames 3" }).ToArray());

            var output = Start(panels.Concat(new[] { "dump activate", "dump SoftKnee", "click Vignette_btn", "frames 2", "dump activate", "click Grain_btn", "frames 2", "dump activate",
                "click ScreenSpaceReflections_btn", "frames 2", "set preset Custom", "dump maximumIterationCount" }).ToArray());

            var values = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Toggle #activate") || l.StartsWith("Slider #SoftKnee")).ToArray();
            Assert.Equal(new[] { "Toggle #activate = True", "Slider #SoftKnee = 0.8", "Toggle #activate = True", "Toggle #activate = False" }, values);
            // The reflections' own iteration count (16) is shown in the Custom preset.
            Assert.Contains("SliderInt #maximumIterationCount = 16", output);
        }

        // The audio meter shows the scene's saved overall gain, a cut (below 0 dB) too.
        [Fact]
        public void AudioMeterShowsTheSavedOverallCut()
        {
            var file = Path.Combine(folder, "Studio.xml");
            var environment = XElement.Load(file);
            environment.Element("scene").Add(new XElement("Loudness", new XAttribute("overallGain", "-6.5")));
            environment.Save(file);

            var output = Start(Settings("Audio Meter").Concat(new[] { "dump OverallVolume" }).ToArray());

            Assert.Contains("Slider #OverallVolume = -6.5", output);
        }

        // The chosen frame rate and interface size are ticked again at the next start.
        [Fact]
        public void FrameRateAndInterfaceSizeAreKeptForTheNextStart()
        {
            Start("click Settings", "frames 1", "click Frame Rate", "frames 1", "click HD: 60", "frames 2",
                "click Settings", "frames 1", "click User Interface", "frames 1", "click Size", "frames 1", "click 5", "frames 2");

            var output = Start("click Settings", "frames 1", "click Frame Rate", "frames 1", "dump Settings/Frame Rate",
                "click User Interface", "frames 1", "click Size", "frames 1", "dump Settings/User Interface/Size");

            // A row's first part is its tick, hidden unless the row is ticked.
            const string row = "VisualElement #SubMenuButtonsContainer-";
            var lines = output.Split('\n').Select(l => l.Trim()).ToArray();
            var ticked = Enumerable.Range(0, lines.Length - 1).Where(i => lines[i].StartsWith(row) && lines[i + 1] == "VisualElement").Select(i => lines[i].Substring(row.Length));
            Assert.Equal(new[] { "Settings/Frame Rate/HD: 60", "Settings/User Interface/Size/5" }, ticked);
        }

        // The user manual is shown in the browser at its address.
        [Fact]
        public void UserManualOpensItsAddress()
        {
            var output = Start("click Help", "frames 1", "click User Manual", "frames 2");

            Assert.Contains("Browser: https://manuals.example/user-manual.pdf", output);
        }

        // The chosen resolution is applied to the window and shown as the current one.
        [Fact]
        public void ResolutionWindowAppliesTheChosenSize()
        {
            var output = Start(Settings("Resolution").Concat(new[] { "set resolution_drop 1280x720", "click apply_btn", "frames 1", "dump current-resolution_label" }).ToArray());

            Assert.Contains("Risoluzione attuale 1280x720", output);
        }

        // The shortcuts window lists the keys, those of the settings file included (next scene moved to N).
        [Fact]
        public void ShortcutsWindowListsTheKeys()
        {
            var file = Path.Combine(folder, "IVE_PLAYER.xml");
            var settings = XElement.Load(file);
            settings.Descendants("value").Single(v => v.Value == "Keyboard(S)").SetAttributeValue("event", "N");
            settings.Save(file);

            var output = Start(Settings("Shortcuts").Concat(new[] { "dump shortcuts-list" }).ToArray());

            Assert.Contains("Label #shortcut-key \"N\"\n", output);
            Assert.DoesNotContain("Label #shortcut-key \"S\"", output);
            Assert.Contains("\"Tab (tenere premuto)\"", output);
            Assert.Contains("\"LeftCtrl + R\"", output);
            Assert.Contains("\"Avvia/ferma la registrazione\"", output);
        }

        // The free frame rate and size of the recording start at 30 fps and 1920x1080 and go up to 120 fps.
        [Fact]
        public void RecordingFreeRateAndSizeShowTheirValues()
        {
            var output = Start(Settings("Recording").Concat(new[] { "set frameRateMode FREE", "set sizeMode FREE", "dump BodyWindow", "set framerate 200", "dump framerate" }).ToArray());

            var sliders = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("SliderInt #")).ToArray();
            Assert.Equal(new[] { "SliderInt #framerate = 30", "SliderInt #width = 1920", "SliderInt #height = 1080" }, sliders.Take(3));
            Assert.Equal("SliderInt #framerate = 120", sliders.Last());
        }

        // Applied options (a logo's size among them) are kept for the next start of the program and shown again there.
        [Fact]
        public void MiscellaneousOptionsAreKeptForTheNextStart()
        {
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -f lavfi -i color=s=64x32 -frames:v 1 logo.png") { WorkingDirectory = folder, UseShellExecute = false }))
                ffmpeg.WaitForExit();
            Start(Settings("Miscellaneous").Concat(new[] { "file " + Path.Combine(folder, "logo.png"), "click logo-container_browse", "frames 2", "set logo-size 300", "frames 2",
                "click others_tab", "set vsync_toggle true", "set onCloseReset_toggle true", "click apply-changes-button", "frames 2" }).ToArray());

            var output = Start(Settings("Miscellaneous").Concat(new[] { "dump logo-size", "click others_tab", "dump vsync_toggle", "dump onCloseReset_toggle" }).ToArray());

            var values = output.Split('\n').Where(l => l.Contains("#logo-size") || l.Contains("#vsync_toggle") || l.Contains("#onCloseReset_toggle")).Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "SliderInt #logo-size = 300", "Toggle #vsync_toggle = True", "Toggle #onCloseReset_toggle = True" }, values);
        }
    }
}
