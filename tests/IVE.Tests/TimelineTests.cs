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

        // A scene with two views and the given items, timelines and splines, named by the settings of the working folder.
        string Environment(params XElement[] content)
        {
            var timelines = content.Where(x => x.Name == "timeline");
            var file = Path.Combine(folder, "Studio.xml");
            XElement View(string id, string position) => new XElement("view", new XAttribute("id", id),
                new XElement("camera", new XAttribute("position", position), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")));
            new XElement("IveSceneManager",
                new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", "Studio"),
                    new XElement("object3d", content.Where(x => x.Name == "item")), new XElement("Carousels"),
                    new XElement("Views", View("Frontale", "(0.000, 1.600, -8.000)"), View("Laterale", "(5.000, 1.600, -5.000)")),
                    new XElement("Timelines", timelines), new XElement("Splines", content.Where(x => x.Name == "spline")))).Save(file);
            PlayerRun.Settings(folder, file);
            return file;
        }

        string Start(string commands) => PlayerRun.Start(folder, commands);

        // Tools/Timeline, a new timeline named, a performer and a slide track added (the performer twice: the
        // second time the window says the track is there; a chart track is refused, the scene has no chart), saved:
        // the environment file holds the timeline.
        [Fact]
        public void TimelineEditorSavesANewTimelineWithItsTracks()
        {
            var file = Environment();

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n"
                + "set timeline-name Apertura\nset add-track-drop Performer\nframes 2\nset add-track-drop Performer\nframes 2\n"
                + "set add-track-drop Slide\nframes 2\nset add-track-drop Chart\nframes 2\nclick save-btn\nframes 10\ndump tracks-container\ndump open-drop\n");

            Assert.Contains("Esiste gia' una traccia del tipo Performer - Track", output);
            Assert.Contains("Non sono presenti item di tipo Chart all'interno della scena Studio", output);
            Assert.Contains("Label #Performer-Track-track-label \"Performer: Track\"", output);
            Assert.Contains("Label #Slide-1-track-label \"Slide: 1\"", output);
            Assert.Contains("DropdownField #open-drop \"Open:\" = Apertura [Apertura]", output);
            var timeline = XElement.Load(file).Descendants("timeline").Single();
            Assert.Equal("Apertura", (string)timeline.Attribute("id"));
            Assert.Equal(new[] { "Performer Track", "Slide 1" }, timeline.Elements("track").Select(t => $"{t.Attribute("type").Value} {t.Attribute("item").Value}"));
        }

        // Commands that add an overlay track and, with a double click on its row at 1 s, an overlay event whose text
        // is set in the event dialog.
        const string OverlayEvent = "frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n"
            + "set timeline-name Notizie\nset add-track-drop Overlay\nframes 2\nset time-tracker 1\ndblclick Overlay-1\nframes 5\n"
            + "click Overlay\nclick select-btn\nframes 5\nset overlay-text Buonasera\nclick apply_btn\nframes 5\n";

        // An event added on a track at the tracker, its type chosen and its dialog applied; a second one where
        // it would cover the first is refused; saved with the timeline.
        [Fact]
        public void EventAddedAtTheTrackerIsSavedAndAnOverlapIsRefused()
        {
            var file = Environment();

            var output = Start(OverlayEvent + "set time-tracker 0.5\ndblclick Overlay-1\nframes 2\nclick save-btn\nframes 10\ndump tracks-container\n");

            Assert.Contains("Non si puo' aggiunger l'evento nella posizione scelta", output);
            Assert.Contains("Start: 0.50; Duration: 1.00;", output);
            Assert.Contains("Label #Overlay-1-0-label \"Overlay\"", output);
            Assert.DoesNotContain("#Overlay-1-1", output);
            var evt = XElement.Load(file).Descendants("timeline").Single().Descendants("event").Single();
            Assert.Equal("Overlay", (string)evt.Attribute("type"));
            Assert.Equal("1.00", (string)evt.Attribute("start_time"));
            Assert.Equal("2.00", (string)evt.Attribute("end_time"));
        }

        // Under an Italian culture (decimal comma) the event's times are saved with a point, as the environment
        // file is read back.
        [Fact]
        public void EventTimesAreSavedWithAPointUnderAnItalianCulture()
        {
            var file = Environment();

            PlayerRun.Start(folder, OverlayEvent + "click save-btn\nframes 10\n", 120, ("LANG", "it_IT.UTF-8"));

            var evt = XElement.Load(file).Descendants("event").Single();
            Assert.Equal("1.00-2.00", $"{evt.Attribute("start_time").Value}-{evt.Attribute("end_time").Value}");
        }

        // Two performer events; from the first one's dialog the event shift moves the later events of the
        // track by 1.5 s; the second one's start cannot be set over the first (it stops at its end); saved.
        [Fact]
        public void EventShiftMovesLaterEventsAndTheStartStopsAtThePreviousEvent()
        {
            var file = Environment();
            const string Add = "dblclick Performer-Track\nframes 5\nclick apply_btn\nframes 5\n";

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n"
                + "set timeline-name Turni\nset add-track-drop Performer\nframes 2\nset time-tracker 1\n" + Add + "set time-tracker 3\n" + Add
                + "click Performer-Track-0\nframes 5\nclick eventShift\nframes 5\nset shiftTime 1.5\nset condition_2 true\nset condition_3 true\n"
                + "click apply_btn\nframes 5\nclick apply_btn\nframes 5\nclick Performer-Track-1\nframes 5\ndump start-time_slider\n"
                + "set start-time_slider 0.5\ndump start-time_slider\nclick apply_btn\nframes 5\nclick save-btn\nframes 10\n");

            Assert.Contains("Slider #start-time_slider = 4.5", output);
            Assert.Contains("Slider #start-time_slider = 2\n", output.Replace("\r", ""));
            var events = XElement.Load(file).Descendants("event").Select(e => $"{e.Attribute("start_time").Value}-{e.Attribute("end_time").Value}");
            Assert.Equal(new[] { "1.00-2.00", "2.00-3.00" }, events);
        }

        // A movie item on its quad, with its clip and an image that ffmpeg makes in Media of the working folder.
        XElement Schermo()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Media"));
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -f lavfi -i testsrc=s=64x36:d=1:r=10 "
                + "-map 0 -pix_fmt yuv420p Media/clip.mp4 -map 0 -frames:v 1 Media/logo.png")
                { WorkingDirectory = folder, UseShellExecute = false }))
                ffmpeg.WaitForExit();
            return new XElement("item", new XAttribute("id", "Schermo"), new XAttribute("type", "MOVIE"), new XAttribute("path", "Media/clip.mp4"),
                new XAttribute("position", "(0.000, 2.000, 4.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"));
        }

        // Commands that add a slide track and open its first event, a SlideSet on the movie object Schermo.
        const string SlideSetOnSchermo = "set add-track-drop Slide\nframes 2\ndblclick Slide-1\nframes 5\nclick SlideSet\nclick select-btn\nframes 5\n"
            + "click image-on_btn\nframes 5\nclick Object3D\nclick Schermo\nclick select-btn\nframes 5\n";

        // An object track's ObjectMove, absolute, a camera track's move to a view, smoothed, and an image track's
        // event showing its image file are saved; a slide track's first event is a SlideSet on an object of the
        // scene, chosen in the object picker; with one image only it is refused.
        [Fact]
        public void MoveAndImageEventsAreSavedAndASlideSetOnAnObjectNeedsTwoImages()
        {
            var logo = Path.Combine(folder, "Media", "logo.png");
            var file = Environment(Schermo());

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\nset add-track-drop Object\nframes 2\n"
                + "click Schermo\nclick select-btn\nframes 5\ndblclick Object-Object3D/Schermo\nframes 5\nclick ObjectMove\nclick select-btn\nframes 5\n"
                + "set operation-drop Absolute\nclick apply_btn\nframes 5\nset add-track-drop Camera\nframes 2\nclick Laterale\nclick select-btn\nframes 5\n"
                + "dblclick Camera-Laterale\nframes 5\nset InterpolationMode Smoothstep\nclick apply_btn\nframes 5\n"
                + $"file {logo}\nset add-track-drop Image\nframes 2\nclick New Image\nclick select-btn\nframes 10\ndblclick Image-{logo}\nframes 5\nclick apply_btn\nframes 5\n"
                + "click save-btn\nframes 10\n" + SlideSetOnSchermo + "set path-1_field Media/clip.mp4\nclick apply_btn\nframes 5\ndump selected-obj_label\n");

            Assert.DoesNotContain("Could not find GameObject", output);
            Assert.Contains("Bisogna specificare almeno 2 immagini per eseguire un'operazione di Sliding", output);
            Assert.Contains("Label #selected-obj_label \"Object3D/Schermo\"", output);
            var events = XElement.Load(file).Descendants("event").Select(e => $"{e.Attribute("type").Value} {(string)e.Attribute("field") ?? (string)e.Attribute("path")}");
            Assert.Equal(new[] { "ObjectMove Absolute", "CameraMove Smoothstep", "ImageApply " + logo }, events);
        }

        // Under an Italian culture (decimal comma) an object's absolute move is saved with points, as the
        // timeline reads it back.
        [Fact]
        public void ObjectMoveIsSavedWithPointsUnderAnItalianCulture()
        {
            var item = Schermo();
            item.SetAttributeValue("position", "(0.500, 2.000, 4.000)");
            var file = Environment(item);

            PlayerRun.Start(folder, "frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\nset add-track-drop Object\nframes 2\n"
                + "click Schermo\nclick select-btn\nframes 5\ndblclick Object-Object3D/Schermo\nframes 5\nclick ObjectMove\nclick select-btn\nframes 5\n"
                + "set operation-drop Absolute\nclick apply_btn\nframes 5\nclick save-btn\nframes 10\n", 120, ("LANG", "it_IT.UTF-8"));

            Assert.StartsWith("(0.5,2,4,0,0,0,", (string)XElement.Load(file).Descendants("event").Single().Attribute("value"));
        }

        // A SlideSet of two images on the movie object takes the material of its quad (the one every Unity
        // renderer holds), is applied, saved with its images and played.
        [Fact]
        public void SlideSetOfTwoImagesOnAMovieObjectIsSavedAndPlayed()
        {
            var file = Environment(Schermo());

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\n" + SlideSetOnSchermo
                + "set path-1_field Media/logo.png\nset path-2_field Media/logo.png\nclick apply_btn\nframes 5\nclick save-btn\nframes 10\nclick play_btn\nframes 60\n");

            Assert.DoesNotContain("Bisogna specificare il materiale", output);
            Assert.DoesNotContain("Exception", output);
            var evt = XElement.Load(file).Descendants("event").Single();
            Assert.Equal("SlideSet Object3D/Schermo", $"{evt.Attribute("type").Value} {evt.Attribute("objectToApply").Value}");
            Assert.Equal(new[] { "Media/logo.png", "Media/logo.png" }, evt.Elements("image").Select(i => i.Value));
        }

        // A CustomFX event on the movie object's renderer takes a dissolve effect of the list, is saved with it
        // and played (its dissolve materials made from the object's).
        [Fact]
        public void CustomFxDissolveOnAMovieObjectIsSavedAndPlayed()
        {
            var file = Environment(Schermo());

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nclick new-btn\nframes 10\nset add-track-drop CustomFX\nframes 2\n"
                + "click Object3D\nclick Schermo\nclick select-btn\nframes 5\ndblclick CustomFX-Object3D/Schermo\nframes 5\nset mesh-renderer_toggle true\n"
                + "set select-effect-drop ReverseDissolveUnlit\nclick apply_btn\nframes 5\nclick save-btn\nframes 10\nclick play_btn\nframes 120\n");

            Assert.DoesNotContain("Exception", output);
            var evt = XElement.Load(file).Descendants("event").Single();
            Assert.Equal("MeshRenderer Material ReverseDissolveUnlit", $"{evt.Attribute("component").Value} {evt.Attribute("field").Value} {evt.Attribute("value").Value}");
        }

        // The overlay's text, in the font of the font list, and its background's width are saved and the text shown in the overlay while the
        // timeline plays; the saved timeline, opened and played again, shows it in the player output's overlay.
        [Fact]
        public void OverlayTextIsShownWhilePlayingAndSaved()
        {
            var file = Environment();

            var output = Start(OverlayEvent.Replace("Buonasera\n", "Buonasera\nset rect-start-width 1000\n") + "click play_btn\nframes 75\ndump Text\nframes 60\nclick save-btn\nframes 10\n");

            Assert.Contains("Label #Text \"Buonasera\"", output);
            Assert.Equal("(x:0.00, y:980.00, width:1000.00, height:80.00)", (string)XElement.Load(file).Descendants("OverlayBackground").Single().Attribute("startDimension"));
            var text = XElement.Load(file).Descendants("OverlayText").Single();
            Assert.Equal("Buonasera", (string)text.Attribute("text"));
            Assert.Equal("Lato-Regular SDF", (string)text.Attribute("fontName"));

            // Opened again in a new run, the saved timeline plays its overlay in the player output (PlayerOverlay).
            output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Notizie\nframes 5\nclick play_btn\nframes 75\ndump\n");
            Assert.DoesNotContain("Exception", output);
            var playerOverlay = output.Split(new[] { "UIDocument " }, StringSplitOptions.None).Single(d => d.StartsWith("PlayerOverlay"));
            Assert.Contains("Label #Text \"Buonasera\"", playerOverlay);
        }

        // An RSS overlay reads the feed file of its URL (its count can go up to the feed's items once the
        // event is opened again); the font editor's font, size and alignment are applied; while playing the overlay
        // shows the first two items with their times; all saved.
        [Fact]
        public void RssOverlayShowsTheFeedItemsInTheEditedFont()
        {
            var file = Environment();
            var feed = Path.Combine(folder, "notizie.xml");
            new XElement("rss", new XElement("channel", new[] { ("Piove a Roma", "08:30"), ("Sole a Napoli", "09:15"), ("Neve a Torino", "10:00") }
                .Select(i => new XElement("item", new XElement("title", i.Item1), new XElement("pubDate", $"Mon, 14 Dec 2026 {i.Item2}:00"))))).Save(feed);

            var output = Start(OverlayEvent.Replace("set overlay-text Buonasera\n", $"set Type RSS\nset rss-url file://{feed}\n")
                + "click Overlay-1-0\nframes 5\nset rss-numbers 2\nclick font-editor\nframes 5\nset Fonts Lato-Bold SDF\nset font-size_slider 48\nset Align Center\n"
                + "click Apply\nframes 5\nclick apply_btn\nframes 5\nclick play_btn\nframes 75\ndump Text\nframes 60\nclick save-btn\nframes 10\n");

            Assert.Contains("Label #Text \"08:30 Piove a Roma" + new string(' ', 40) + "09:15 Sole a Napoli\"", output);
            var overlay = XElement.Load(file).Descendants("event").Single();
            Assert.Equal($"file://{feed} 2", $"{overlay.Element("OverlayRss").Attribute("url").Value} {overlay.Element("OverlayRss").Attribute("showNumbers").Value}");
            var text = overlay.Element("OverlayText");
            Assert.Equal("Lato-Bold SDF 48 Center", $"{text.Attribute("fontName").Value} {text.Attribute("fontSize").Value} {text.Attribute("textAlign").Value}");
        }

        // A timeline with a performer event from 1 s to 2 s.
        static XElement Apertura() => new XElement("timeline", new XAttribute("id", "Apertura"),
            new XElement("track", new XAttribute("type", "Performer"), new XAttribute("item", "Track"),
                new XElement("event", new XAttribute("type", "Performer"), new XAttribute("start_time", "1.00"), new XAttribute("end_time", "2.00"),
                    new XAttribute("performerType", "IMAGE"), new XAttribute("flip", "false"), new XAttribute("imageIndex", "0"))));

        // An empty timeline refuses to play and leaves the window as it was; a timeline opened from the list then
        // plays: while it plays only pause and stop work and the tracker follows it; at its end the toolbar is back and
        // the tracker stands at the end; rewind puts it at 0.
        [Fact]
        public void TimelinePlaysToItsEndAndRewinds()
        {
            Environment(Apertura(),
                new XElement("timeline", new XAttribute("id", "Chiusura")));

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Chiusura\nframes 10\nclick play_btn\nframes 10\n"
                + "set open-drop Apertura\nframes 10\ndump tracks-container\nclick play_btn\nframes 30\ndump play-toolbar\nframes 200\ndump play-toolbar\nclick rewind_btn\ndump time-label\n");

            Assert.Contains("La Timeline Chiusura non contiene alcun evento.", output);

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

        // A timeline saved with a camera move and a performer movie event, as the window writes them: a new
        // start loads the environment with its scene, and the timeline window opens it with both events.
        [Fact]
        public void TimelineWithACameraMoveAndAPerformerMovieOpensAtTheNextStart()
        {
            var file = Environment(Schermo(), new XElement("timeline", new XAttribute("id", "Volo"),
                new XElement("track", new XAttribute("type", "Camera"), new XAttribute("item", "Laterale"), new XElement("event", new XAttribute("type", "CameraMove"),
                    new XAttribute("start_time", "0.00"), new XAttribute("end_time", "1.00"), new XAttribute("field", "Linear"))),
                new XElement("track", new XAttribute("type", "Performer"), new XAttribute("item", "Track"), new XElement("event", new XAttribute("type", "Performer"),
                    new XAttribute("start_time", "1.00"), new XAttribute("end_time", "2.00"), new XAttribute("performerType", "MOVIE"), new XAttribute("moviePath", "Media/clip.mp4")))));

            var output = Start("frames 30\ndump MenuBar-container\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Volo\nframes 10\ndump tracks-container\n");

            Assert.DoesNotContain("Exception", output);
            Assert.Contains($"\"Editing Environment -> {file}", output);
            Assert.Contains("Label #Camera-Laterale-0-label \"CameraMove\"", output);
            Assert.Contains("Label #Performer-Track-0-label \"Performer MOVIE\"", output);
        }

        // RightCtrl+Return in the timeline window plays it from the tracker (0.5 s of a timeline ending at 2 s)
        // with the UI on the second display; at its end the UI is back on the first.
        [Fact]
        public void FullScreenPlayMovesTheUiToTheSecondDisplayUntilTheEnd()
        {
            Environment(Apertura());

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Timeline\nframes 5\nset open-drop Apertura\nframes 10\n"
                + "set time-tracker 0.5\nkeydown RightControl\nkey Return\nkeyup RightControl\nframes 65\ndump\nframes 20\ndump\n");

            var timeline = output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("UIDocument Timeline ") || l == "UIDocument Timeline").ToArray();
            Assert.Equal(new[] { "UIDocument Timeline [display 1]", "UIDocument Timeline" }, timeline);
        }

        // Tools/Format opens the timeline window as a format: only the tracks a format edits can be added; an
        // overlay track added and saved.
        [Fact]
        public void FormatOffersItsTracksAndSaves()
        {
            var file = Environment();

            var output = Start("frames 30\nclick Tools\nframes 1\nclick Format\nframes 5\nclick new-btn\nframes 10\n"
                + "set timeline-name Telegiornale\nset add-track-drop Overlay\nframes 2\nclick save-btn\nframes 10\ndump BodyWindow\n");

            Assert.Contains("TextField #timeline-name \"Format Name:\" = Telegiornale", output);
            Assert.Contains("DropdownField #add-track-drop \"Add Track:\" =  [Movie|Audio|Slide|Book|Performer|Overlay]", output);
            Assert.Contains("Label #Overlay-1-track-label \"Overlay: 1\"", output);
            Assert.Contains("Salvata la Timeline Telegiornale della scena Studio", output);
            var track = XElement.Load(file).Descendants("timeline").Single(x => (string)x.Attribute("id") == "Telegiornale").Element("track");
            Assert.Equal("Overlay", (string)track.Attribute("type"));
        }

        // Tools/Chroma Key: applying the Default values untouched is no change; changed values, applied on the
        // Default preset that cannot be overwritten, are added as a new preset in the environment file; renaming a
        // preset (Blu) onto an existing name (Verde) is refused; closing on a preset left untouched asks nothing.
        [Fact]
        public void ChromaKeyChangedValuesAreSavedAsANewPreset()
        {
            var file = Environment();
            var environment = XElement.Load(file);
            environment.Add(new[] { ("Verde", "0.6"), ("Blu", "0.3") }.Select(p => new XElement("ChromaKey",
                new XAttribute("Type", "BASE"), new XAttribute("Name", p.Item1), new XElement("Base", new XAttribute("dChroma", p.Item2)))));
            environment.Save(file);

            var output = Start("frames 30\nclick Tools\nframes 1\nclick \"Chroma Key\"\nframes 5\nclick apply_btn\nframes 2\n"
                + "set d-chroma_slider 0.7\nframes 2\nanswer yes\nclick apply_btn\nframes 5\ndump chromakey-name-drop\n"
                + "set chromakey-name-drop Blu\nset chromakey-rename Verde\nframes 2\nclick apply_btn\nframes 2\n"
                + "set chromakey-name-drop Verde\nframes 2\nclick CloseButton\nframes 5\n");

            Assert.Contains("Nessuna modifica effettuata sul Chroma Key BASE Default", output);
            Assert.Contains("Il Chroma Key BASE Default non puo' essere sovrascritto.", output);
            Assert.Contains("Esiste gia' un Chroma Key di tipo BASE e nome Verde", output);
            Assert.DoesNotContain("Vuoi salvare", output);
            var presets = XElement.Load(file).Elements("ChromaKey").ToList();
            Assert.Equal(new[] { "BASE", "BASE", "BASE" }, presets.Select(p => (string)p.Attribute("Type")));
            var name = (string)presets[2].Attribute("Name");
            Assert.Equal(new[] { "Verde", "Blu", name }, presets.Select(p => (string)p.Attribute("Name")));
            Assert.Contains($"Salvate le impostazioni del Chroma Key BASE {name}", output);
            Assert.Contains($"DropdownField #chromakey-name-drop = Default [Default|Verde|Blu|{name}]", output);
        }

        // Tools/Spline, a new spline of the camera with its options applied, named and saved: the window
        // shows its two points on the track and the environment file holds the spline with them.
        [Fact]
        public void SplineEditorSavesANewSplineWithItsPoints()
        {
            var file = Environment();

            var output = Start(NewSpline
                + "click apply-change-btn\nframes 5\nset timeline-name Volo\nclick save-btn\nframes 5\ndump tracks-container\ndump open-drop\n");

            Assert.Contains("Label #Spline-Camera_Free-track-label \"Spline: Camera Free\"", output);
            Assert.Contains("VisualElement #Spline-Camera_Free-0", output);
            Assert.Contains("VisualElement #Spline-Camera_Free-1", output);
            Assert.Contains("DropdownField #open-drop \"Open:\" = Volo", output);
            var spline = XElement.Load(file).Descendants("spline").Single(x => (string)x.Attribute("id") == "Volo");
            Assert.Equal("Camera", (string)spline.Attribute("item"));
            Assert.Equal(2, spline.Descendants("point").Count());
        }

        // Under an Italian culture (decimal comma) a new spline's length is saved with a point, as the environment
        // file is read back.
        [Fact]
        public void SplineLengthIsSavedWithAPointUnderAnItalianCulture()
        {
            var file = Environment();

            PlayerRun.Start(folder, NewSpline + "click apply-change-btn\nframes 5\nset timeline-name Volo\nclick save-btn\nframes 5\n", 120, ("LANG", "it_IT.UTF-8"));

            Assert.Equal("10.0", (string)XElement.Load(file).Descendants("spline").Single().Attribute("time"));
        }

        const string NewSpline = "frames 30\nclick Tools\nframes 1\nclick Spline\nframes 5\nclick new-btn\nframes 5\n";

        // Points added on the track: at its end (asked, taken from the current view) and between the first two,
        // the new one viewed and set to the view from its dialog; edited as a ping-pong looking at a new look-at
        // spline; path options; played (the preview camera follows); stopped, renamed and saved.
        [Fact]
        public void SplinePointsModeAndLookAtAreEditedPlayedAndSaved()
        {
            var file = Environment();

            var output = Start(NewSpline + "click apply-change-btn\nframes 5\nset time-tracker 10\nanswer yes\ndblclick Spline-Camera_Free\nframes 5\n"
                + "set time-tracker 2.5\ndblclick Spline-Camera_Free\nframes 5\nclick Spline-Camera_Free-1\nframes 5\nclick point-view_btn\n"
                + "click set-point-current-view_btn\nclick apply_btn\nframes 5\nclick Spline-Camera_Free-edit\nframes 5\nset spline-mode-drop PINGPONG\n"
                + "set lookat-mode-drop Spline\nclick create-lookat-spline-btn\nframes 2\nclick apply-change-btn\nframes 5\nclick path-option-btn\nframes 5\nset point_size_slider 2\n"
                + "click play_btn\nframes 100\ndump time-label\nclick stop_btn\nframes 5\nset timeline-name Volo\nclick save-btn\nframes 5\n");

            Assert.Contains("Vuoi aggiungere un punto coincidente con la vista corrente?", output);
            Assert.Contains("Label #time-label \"1.98 s\"", output);
            Assert.DoesNotContain("Exception", output);
            var splines = XElement.Load(file).Descendants("spline").ToList();
            Assert.Equal(new[] { "Volo", "VoloLookAt" }, splines.Select(x => x.Attribute("id").Value));
            var spline = splines[0];
            Assert.Equal("PINGPONG Spline VoloLookAt", $"{spline.Attribute("mode").Value} {spline.Element("lookAt").Attribute("mode").Value} {spline.Element("lookAt").Attribute("spline").Value}");
            Assert.Equal(new[] { "(-2.000, 1.600, -4.000)", "(1.000, 2.600, -3.000)", "(2.000, 1.600, -4.000)", "(0.000, 1.600, -8.000)" },
                spline.Descendants("point").Select(p => p.Attribute("position").Value));
        }

        // A 20 s spline opened, its options edited (the mode) and applied, saved: it keeps its length.
        [Fact]
        public void SplineOptionsKeepALongSplineLength()
        {
            XElement Point(string x) => new XElement("point", new XAttribute("position", $"({x}, 1.600, -4.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"));
            var file = Environment(new XElement("spline", new XAttribute("id", "Volo"), new XAttribute("item", "Camera"), new XAttribute("time", "20.0"),
                new XAttribute("mode", "ONCE"), new XAttribute("speed", "TIME"), new XAttribute("loop", "false"), new XAttribute("laps", "1"),
                new XElement("lookAt", new XAttribute("mode", "None")), new XElement("path", new XAttribute("type", "Free"), Point("-2.000"), Point("2.000"))));

            Start("frames 30\nclick Tools\nframes 1\nclick Spline\nframes 5\nset open-drop Volo\nframes 5\nclick Spline-Camera_Free-edit\nframes 5\n"
                + "set spline-mode-drop LOOP\nclick apply-change-btn\nframes 5\nclick save-btn\nframes 5\n");

            var spline = XElement.Load(file).Descendants("spline").Single();
            Assert.Equal("LOOP 20.0", $"{spline.Attribute("mode").Value} {spline.Attribute("time").Value}");
        }

        // A new spline, one of its points moved to the view and not saved, then deleted: it leaves the open list.
        [Fact]
        public void SplineDeletedWithUnsavedEditsLeavesTheOpenList()
        {
            var file = Environment();

            var output = Start(NewSpline + "click apply-change-btn\nframes 5\nclick Spline-Camera_Free-1\nframes 5\nclick point-view_btn\n"
                + "click set-point-current-view_btn\nclick apply_btn\nframes 5\nanswer yes\nclick clear-btn\nframes 30\ndump open-drop\n");

            Assert.Contains("DropdownField #open-drop \"Open:\" =  []", output);
            Assert.Empty(XElement.Load(file).Descendants("spline"));
        }

        // A circle spline has its points on the circle: adding one is refused.
        [Fact]
        public void CircleSplineRefusesANewPoint()
        {
            Environment();

            var output = Start(NewSpline + "set path-type-drop Circle\nclick apply-change-btn\nframes 5\nset time-tracker 5\ndblclick Spline-Camera_Circle\nframes 5\ndump tracks-container\n");

            Assert.Contains("Non si puo' aggiungere o eliminare punti ad una spline di tipo circle", output);
            Assert.Contains("VisualElement #Spline-Camera_Circle-4", output);
            Assert.DoesNotContain("#Spline-Camera_Circle-5", output);
        }
    }
}
