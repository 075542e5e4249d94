using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The live operation jobs from the player start, as the README runs it, with one microphone.
    public class LiveTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-live-" + Guid.NewGuid().ToString("N"));

        public LiveTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // Two scenes, the first with two views, their voice commands in the folder VoiceCommand.
        string Environment()
        {
            var file = Path.Combine(folder, "Studio.xml");
            XElement View(string id) => new XElement("view", new XAttribute("id", id),
                new XElement("camera", new XAttribute("position", "(0.000, 1.600, -8.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")));
            XElement Scene(string id, params string[] views) => new XElement("scene", new XAttribute("id", id),
                new XElement("object3d"), new XElement("Carousels"), new XElement("Views", views.Select(View)),
                new XElement("Timelines"), new XElement("Splines"));
            new XElement("IveSceneManager", new XElement("VoiceCommand", "VoiceCommand"),
                Scene("Studio", "Frontale", "Laterale"), Scene("Esterno", "Piazza")).Save(file);
            PlayerRun.Settings(folder, file);
            return file;
        }

        string Start(string commands, string cameras = "Camera") =>
            PlayerRun.Start(folder, commands, 120, ("IVE_MICROPHONES", "Microfono USB"), ("IVE_LIVE_CAMERAS", cameras));

        // The status line of the menu bar (the file, then the scene and view once one is chosen), in the order of
        // the dumps.
        static string[] Status(string output, string file) => output.Split('\n')
            .Select(l => l.Trim().TrimEnd('"'))
            .Where(l => l.StartsWith($"Label \"Editing Environment -> {file}"))
            .Select(l => l.Substring(l.IndexOf(file) + file.Length)).ToArray();

        // The keys the settings map: V the next view, S the next scene, M hides the menu bar and the toolbar.
        [Fact]
        public void SettingsKeysChangeViewSceneAndHideTheMenu()
        {
            var file = Environment();

            var output = Start("frames 30\nkey V\nframes 3\ndump\nkey S\nframes 3\ndump\nkey M\nframes 3\ndump\n");

            Assert.Equal(new[] { ": scene Studio, view Laterale", ": scene Esterno, view Piazza" }, Status(output, file));
            Assert.Contains("UIDocument MenuBar [hidden]", output);
            Assert.Contains("UIDocument Toolbar [hidden]", output);
        }

        // The scene's Italian grammar, made from ComandiVocali.xml, hears a third scene that does not exist
        // (nothing changes), the second view, then the next scene.
        [Fact]
        public void VoiceCommandsChangeViewAndScene()
        {
            var file = Environment();

            var output = Start("frames 30\ndump\nsay \"vai alla scena terza\" Inquadra=INQUADRA Vista=SCENA Identificativo=3\nframes 3\ndump\n"
                + "say \"inquadra la vista seconda\" Inquadra=INQUADRA Vista=VISTA Identificativo=2\nframes 3\ndump\n"
                + "say \"vai alla scena successiva\" Inquadra=INQUADRA Vista=SCENA Identificativo=SUCCESSIVO\nframes 5\ndump\n");

            Assert.Contains("[Voice] Status: OK", output);
            Assert.Equal(new[] { "", "", ": scene Studio, view Laterale", ": scene Esterno, view Piazza" },
                Status(output, file));
            Assert.True(File.Exists(Path.Combine(folder, "VoiceCommand", "Studio.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "VoiceCommand", "Esterno.xml")));
        }

        // Tools/Voice Command shows the microphone, the grammar file of the scene and its phrases by rule; a view
        // added in Set Up is among them, and heard, without a restart.
        [Fact]
        public void VoiceCommandWindowListsTheMicrophoneTheFileAndThePhrases()
        {
            Environment();

            var output = Start("frames 30\nclick setup-view-btn\nframes 2\nanswer no\nclick add-view_btn\nframes 3\n"
                + "say \"inquadra la vista Studio_3\" Inquadra=INQUADRA Vista=VISTA NomeVista=Studio_3\nframes 3\n"
                + "click Tools\nframes 1\nclick \"Voice Command\"\nframes 3\ndump BodyWindow\n");

            Assert.Contains("Riconosciuto: inquadra la vista Studio_3 con confidenza High", output);
            Assert.Contains("Label #microphone-label \"Microfono attivo: Microfono USB\"", output);
            Assert.Contains($"Label #file-label \"File: {Path.Combine(folder, "VoiceCommand", "Studio.xml")}\"", output);
            foreach (var text in new[] { "Inquadra", "inquadra", "Vista", "alla scena", "Identificativo", "successiva", "AzioneCarousel", "scorri il carousel", "apri", "Studio_3" })
                Assert.Contains($"Label \"{text}\"", output);
        }

        // The wheel off the picture, or over the open view window, does nothing; on the picture it zooms; a right
        // drag turns the camera; D with the wheel moves it sideways. "Camera from here" of the view window shows where
        // the camera got to.
        [Fact]
        public void MouseAndKeysMoveTheCamera()
        {
            Environment();
            const string Here = "click camera_btn\nframes 1\ndump camera_label\n";

            var output = Start("frames 30\nclick setup-view-btn\nframes 3\nmouse 5000 5000 scroll 1\nframes 3\n"
                + "mouse 400 300 scroll 1\nframes 3\n" + Here
                + "mouse 1500 500 scroll 1\nframes 3\n" + Here
                + "keydown Mouse1\nframes 3\nmouse 1550 500\nframes 1\nmouse 1600 500\nframes 2\nkeyup Mouse1\nframes 2\n" + Here
                + "keydown D\nmouse 1500 500 scroll 1\nframes 1\nkeyup D\nframes 2\n" + Here);

            Assert.Equal(new[] { "(0.00, 1.60, -8.00) rot (0.00, 0.00, 0.00)", "(0.00, 1.60, -7.00) rot (0.00, 0.00, 0.00)",
                "(0.00, 1.60, -7.00) rot (0.00, 10.00, 0.00)", "(1.16, 1.60, -6.19) rot (0.00, 10.00, 0.00)" },
                output.Split('\n').Where(l => l.Contains("#camera_label")).Select(l => l.Substring(l.IndexOf("pos ") + 4, l.IndexOf(" fov") - l.IndexOf("pos ") - 4)));
        }

        // The player window: the scene dropdown changes the scene; a view button chooses the next view, Go
        // moves there in the transition time (only Stop works meanwhile); the timeline tab plays a timeline (its
        // overlay is shown), stops it (hidden) and the slider seeks it.
        [Fact]
        public void PlayerWindowChangesSceneGoesToTheNextViewAndPlaysATimeline()
        {
            var file = Environment();
            var scene = XElement.Load(file);
            scene.Element("scene").Element("Timelines").Add(new XElement("timeline", new XAttribute("id", "Notizie"),
                new XElement("track", new XAttribute("type", "Overlay"), new XAttribute("item", "1"),
                    new XElement("event", new XAttribute("type", "Overlay"), new XAttribute("start_time", "1.00"), new XAttribute("end_time", "2.00"),
                        new XElement("OverlayText", new XAttribute("text", "In onda"), new XAttribute("fontName", "Lato-Regular SDF"))))));
            scene.Save(file);

            var output = Start("frames 30\nset scene-drop Esterno\nframes 5\ndump current-view-label\nset scene-drop Studio\nframes 5\n"
                + "click view-2-btn\nframes 5\nset transition-duration-slider 1\nclick go-next-btn\nframes 10\ndump transition\nframes 60\ndump current-view-label\n"
                + "click timeline-tab-btn\nset select-timeline-drop Notizie\nframes 2\nclick play_btn\nframes 75\ndump Text\ndump play_slider\n"
                + "click stop_btn\nframes 5\ndump Text\ndump play_slider\nset play_slider 1.5\nframes 5\ndump Text\ndump play_slider\n");

            Assert.Equal(new[] { "Vista corrente: Piazza", "Vista corrente: Laterale" },
                output.Split('\n').Where(l => l.Contains("#current-view-label")).Select(l => l.Split('"')[1]));
            Assert.Contains("Label #remaining-time-label \"0.80 s\"\n  Button #go-next-btn \"Go\" [disabled]\n  Button #stop-camera-btn \"Stop\"\n", output.Replace("\r", ""));
            Assert.Equal(new[] { "Label #Text \"In onda\"", "Slider #play_slider = 0", "Slider #play_slider = 0", "Label #Text \"In onda\"", "Slider #play_slider = 1.5" },
                output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Label #Text") || l.StartsWith("Slider #play_slider")));
        }

        // The player window's Camera button opens the live camera settings: the silhouettes, then the two
        // devices; the second device in its second mode is what the performer then runs (the Set Up performer
        // window reads it off the device).
        [Fact]
        public void CameraDeviceWindowPutsThePerformerOnTheChosenDeviceAndMode()
        {
            var file = Environment();
            var scene = XElement.Load(file);
            scene.Element("scene").AddFirst(new XElement("performer", new XAttribute("index", "0"), new XAttribute("name", "Conduttore"), new XAttribute("type", "LIVECAMERA"),
                new XElement("livecamera", new XAttribute("name", "Cam A"), new XAttribute("index", "0"), new XAttribute("mode", "0"))));
            foreach (var view in scene.Element("scene").Element("Views").Elements("view"))
                view.Add(new XElement("performer", new XAttribute("index", "0")));
            scene.Save(file);

            var output = Start("frames 30\nclick camera-device-btn\nframes 5\ndump select-live-camera-drop\nset select-live-camera-drop \"Cam B\"\nframes 30\n"
                + "set select-resolution-drop 1280x720\nframes 30\nclick setup-performer-btn\nframes 5\ndump camera-options-section-container\n", "Cam A;Cam B");

            Assert.Contains("DropdownField #select-live-camera-drop = Cam A [Silhouette|Cam A|Cam B]", output);
            Assert.Contains("DropdownField #select-live-camera-drop = Cam B [Cam A|Cam B]", output);
            Assert.Contains("DropdownField #select-resolution-drop = 1280x720 [1920x1080|1280x720]", output);
            Assert.Contains("DropdownField #fps-drop = 50.00 [50.00]", output);
            Assert.DoesNotContain("Exception", output);
        }

        // A carousel of an image and a movie. Holding Tab, a click beside the items brings nothing forward;
        // a click on the centred item brings it forward (detached from the wheel, it is listed on its own when a
        // timeline track picks its object); the left arrow first turns the movie to the centre. A second Tab-click
        // on the item brought forward sends it back to the wheel.
        [Fact]
        public void ArrowsAndTabClickBringTheCentredItemForward()
        {
            var file = Environment();
            foreach (var media in new[] { "-f lavfi -i color=c=red:s=64x36 -frames:v 1 foto.png", "-f lavfi -i testsrc=s=64x36:d=1:r=10 -pix_fmt yuv420p clip.mp4" })
                using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + media) { WorkingDirectory = folder, UseShellExecute = false }))
                    ffmpeg.WaitForExit();
            XElement Item(string id, string type, string path) => new XElement("item", new XAttribute("id", id), new XAttribute("type", type), new XAttribute("path", path),
                new XAttribute("position", "(0.000, 0.000, 0.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"));
            var scene = XElement.Load(file);
            scene.Element("scene").Element("Carousels").Add(new XElement("carousel", new XAttribute("id", "Giostra"), new XAttribute("currentConfig", "0"),
                Item("Foto", "IMAGE", "foto.png"), Item("Clip", "MOVIE", "clip.mp4"),
                new XElement("config", new XAttribute("index", "0"), new XAttribute("startingItem", "0"), new XAttribute("amplitud", "(3.000, 1.000, 3.000)"),
                    new XAttribute("position", "(0.000, 1.000, 5.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"))));
            scene.Element("scene").Element("Views").Element("view").Add(new XElement("carousel", new XAttribute("id", "Giostra")));
            scene.Save(file);
            // The Player window, open at start over the middle of the picture, is closed first.
            const string Closed = "frames 60\nclick CloseButton\nframes 1\n";
            string Click(int y) => $"keydown Tab\nmouse 960 {y}\nframes 3\nmouse 960 {y} left\nframes 60\nkeyup Tab\nframes 5\n";
            const string Objects = "click tools-timeline-btn\nframes 5\nclick new-btn\nframes 5\nset add-track-drop Object\nframes 5\ndump Middle_Container\n";
            string[] Listed(string output) => output.Split('\n').Where(l => l.Contains("Foldout")).Select(l => l.Trim()).ToArray();

            Assert.Equal(new[] { "Foldout \"Giostra\" = False", "Foldout \"Foto\" = False", "Foldout \"Performer\" = False" },
                Listed(Start(Closed + Click(800) + Click(490) + Objects)));
            Assert.Equal(new[] { "Foldout \"Giostra\" = False", "Foldout \"Clip\" = False", "Foldout \"Performer\" = False" },
                Listed(Start(Closed + "key LeftArrow\nframes 100\n" + Click(490) + Objects)));
            Assert.Equal(new[] { "Foldout \"Giostra\" = False", "Foldout \"Performer\" = False" },
                Listed(Start(Closed + Click(490) + Click(490) + Objects)));
        }

        // The button held down on the item brought forward sends it back to the wheel once; it does not come
        // forward again while the button is still down.
        [Fact]
        public void HoldingTheButtonSendsTheItemBackOnce()
        {
            var file = Environment();
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y -f lavfi -i color=c=red:s=64x36 -frames:v 1 foto.png") { WorkingDirectory = folder, UseShellExecute = false }))
                ffmpeg.WaitForExit();
            var scene = XElement.Load(file);
            scene.Element("scene").Element("Carousels").Add(new XElement("carousel", new XAttribute("id", "Giostra"), new XAttribute("currentConfig", "0"),
                new XElement("item", new XAttribute("id", "Foto"), new XAttribute("type", "IMAGE"), new XAttribute("path", "foto.png")),
                new XElement("config", new XAttribute("index", "0"), new XAttribute("startingItem", "0"), new XAttribute("amplitud", "(3.000, 1.000, 3.000)"),
                    new XAttribute("position", "(0.000, 1.000, 5.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"))));
            scene.Element("scene").Element("Views").Element("view").Add(new XElement("carousel", new XAttribute("id", "Giostra")));
            scene.Save(file);
            const string Hold = "keydown Tab\nmouse 960 490\nframes 3\nkeydown Mouse0\nframes 10\nkeyup Mouse0\nframes 60\nkeyup Tab\nframes 5\n";

            var output = Start("frames 60\nclick CloseButton\nframes 1\n" + Hold + Hold
                + "click tools-timeline-btn\nframes 5\nclick new-btn\nframes 5\nset add-track-drop Object\nframes 5\ndump Middle_Container\n");

            Assert.Equal(new[] { "Foldout \"Giostra\" = False", "Foldout \"Performer\" = False" },
                output.Split('\n').Where(l => l.Contains("Foldout")).Select(l => l.Trim()));
        }

        // A point light's position and rotation are read with their z, so applying the environment options saves
        // them as they were.
        [Fact]
        public void EnvironmentOptionsKeepTheLightPositionAndRotation()
        {
            var file = Environment();
            var scene = XElement.Load(file);
            scene.Element("scene").Add(new XElement("environment", new XElement("Lights", new XElement("light", new XAttribute("name", "Luce"),
                new XAttribute("active", "True"), new XAttribute("type", "Point"), new XAttribute("position", "(1.00, 2.00, 3.00)"),
                new XAttribute("rotation", "(10.00, 20.00, 30.00)"), new XAttribute("range", "10")))));
            scene.Save(file);

            Start("frames 30\nclick opt-environment-btn\nframes 3\nclick lights_tab\nframes 1\nset light-intensity_slider 2\nclick apply-changes-button\nframes 3\n");

            var light = XElement.Load(file).Descendants("light").Single();
            Assert.Equal("(1.00, 2.00, 3.00) (10.00, 20.00, 30.00) 2.00", $"{light.Attribute("position").Value} {light.Attribute("rotation").Value} {light.Attribute("intensity").Value}");
        }
    }
}
