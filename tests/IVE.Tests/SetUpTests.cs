/*
 * Each test builds a throwaway environment in its own temp folder, runs a command script through
 * the player, then checks what the player printed and the XML it saved. The environment is a
 * Studio.xml scene-manager file plus media that ffmpeg generates. The constructor does all the
 * setup, ending with PlayerRun.Settings, and Dispose deletes the folder. Tests that need a
 * different starting environment load, edit and resave Studio.xml before calling Start, because
 * the player reads it only then. Start runs the script; Bundle adds database entries beforehand;
 * Scene and Ids read the saved file back afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The Set Up jobs through the player start as the README runs it (Start.exe player under mono, one
    // run a test), on an environment with two views, two scene items (an image and a movie) and a carousel.
    public class SetUpTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) makes each instance's folder unique.
        /// Xunit creates a new instance for every Fact, so tests never share files or leftover
        /// player output.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-setup-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Absolute path of Studio.xml, set once in the constructor. Scene reloads this file after
        /// each run.
        /// </summary>
        readonly string file;

        public SetUpTests()
        {
            // Media must exist first, because the ffmpeg commands below write to the relative path
            // Media/… from the working directory, which is the folder itself.
            Directory.CreateDirectory(Path.Combine(folder, "Media"));
            // The lavfi colour source writes a single red 64x36 frame as a PNG, which the Logo
            // item and the image tests use.
            Ffmpeg("-f lavfi -i color=c=red:s=64x36 -frames:v 1 Media/logo.png");
            // testsrc with d=1 at r=10 gives a one-second, ten-frame movie. yuv420p keeps it a
            // common H.264 pixel format.
            Ffmpeg("-f lavfi -i testsrc=s=64x36:d=1:r=10 -pix_fmt yuv420p Media/clip.mp4");
            // foto.png is a byte copy of logo.png under another name, so the carousel item Foto
            // has its own path, distinct from the scene item Logo.
            File.Copy(Path.Combine(folder, "Media", "logo.png"), Path.Combine(folder, "Media", "foto.png"));
            // The book file is taken from the repository's resources, so the BOOK item tests load
            // real book XML.
            File.Copy(Path.Combine(PlayerRun.RepoRoot(), "001_GaldaNex", "Resources", "New Book.xml"), Path.Combine(folder, "Media", "libro.xml"));
            file = Path.Combine(folder, "Studio.xml");
            // Every item gets zero rotation and unit scale, so only id, type, path and position
            // differ between calls.
            XElement Item(string id, string type, string path, string position) => new XElement("item",
                new XAttribute("id", id), new XAttribute("type", type), new XAttribute("path", path), new XAttribute("position", position),
                new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"));
            // The optional extra elements, such as carousel references, go between the camera and
            // the performer element. The performer index starts at -1, and
            // PerformersAreAddedToTwoViews… later expects "0" in both views once a performer is
            // assigned.
            XElement View(string id, string position, string rotation, params XElement[] more) => new XElement("view", new XAttribute("id", id),
                new XElement("camera", new XAttribute("position", position), new XAttribute("rotation", rotation), new XAttribute("fov", "60")),
                more, new XElement("performer", new XAttribute("index", "-1")));
            // Both configs share the same values and differ only in index. CarouselEdit… later
            // changes the amplitude x of config 1 from 3 to 5 and checks that config 0 survives.
            XElement Config(int index) => new XElement("config", new XAttribute("index", index), new XAttribute("startingItem", "0"),
                new XAttribute("amplitud", "(3.000, 1.000, 3.000)"), new XAttribute("position", "(0.000, 1.000, 5.000)"),
                new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)"));
            // The starting environment has one scene Studio with two object3d items (Logo, Clip),
            // one carousel Giostra holding Foto with configs 0 and 1, and two views. Frontale
            // comes first and lists Giostra; Laterale lists no carousel. Timelines and Splines
            // start empty. Many asserts depend on this exact order and content.
            new XElement("IveSceneManager",
                new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", "Studio"),
                    new XElement("object3d", Item("Logo", "IMAGE", "Media/logo.png", "(0.000, 2.000, 4.000)"), Item("Clip", "MOVIE", "Media/clip.mp4", "(-2.000, 1.000, 3.000)")),
                    new XElement("Carousels", new XElement("carousel", new XAttribute("id", "Giostra"), new XAttribute("currentConfig", "0"),
                        Item("Foto", "IMAGE", "Media/foto.png", "(0.000, 0.000, 0.000)"), Config(0), Config(1))),
                    new XElement("Views",
                        View("Frontale", "(0.000, 1.600, -8.000)", "(0.000, 0.000, 0.000)", new XElement("carousel", new XAttribute("id", "Giostra"))),
                        View("Laterale", "(6.000, 1.600, 0.000)", "(0.000, -90.000, 0.000)")),
                    new XElement("Timelines"), new XElement("Splines"))).Save(file);
            // This runs after Save, so the settings point at a file that already exists.
            PlayerRun.Settings(folder, file);
        }

        /// <summary>
        /// The recursive delete also removes Media, Database, VoiceCommand and everything else the
        /// player wrote during the test.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Relative output paths in args resolve against folder. -nostdin keeps ffmpeg from waiting
        /// for console input, and -y overwrites without asking. WaitForExit makes sure the file
        /// exists before the next step uses it. The exit code is not read.
        /// </summary>
        void Ffmpeg(string args)
        {
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + args) { WorkingDirectory = folder, UseShellExecute = false }))
                process.WaitForExit();
        }

        // The start with the commands after the environment has loaded (and capture devices and NDI sources when asked).
        string Start(string commands, string cameras = "", string ndi = "") => PlayerRun.Start(folder, "frames 60\n" + commands.Replace("; ", "\n") + "\n", 120,
            ("IVE_LIVE_CAMERAS", cameras), ("IVE_NDI_SOURCES", ndi));

        // A bundle folder of the PelneRix database, Database/GROUP/NAME: NAME.xml and the bundle NAME, a zip holding
        // NAME.prefab in the prefab XML form (as the BuildPipeline stand-in writes it).
        void Bundle(string group, string name, string prefab)
        {
            // CreateDirectory builds every missing level of Database/GROUP/NAME and returns the
            // directory, whose FullName is the absolute path used below.
            var dir = Directory.CreateDirectory(Path.Combine(folder, "Database", group, name)).FullName;
            // The descriptor's root element is named after the group, with both id and type set.
            // So "Object" gives <Object id="Sedia" type="Object"/>.
            new XElement(group, new XAttribute("id", name), new XAttribute("type", group)).Save(Path.Combine(dir, name + ".xml"));
            // The archive file is named NAME with no extension and holds one entry, NAME.prefab.
            // The nested usings dispose the writer before the archive, so the entry is flushed
            // before the zip is closed.
            using (var zip = ZipFile.Open(Path.Combine(dir, name), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(name + ".prefab").Open()))
                writer.Write(prefab);
        }

        /// <summary>
        /// The file is reloaded on every call, so the result reflects whatever the player last
        /// saved. It returns null when no scene has that id.
        /// </summary>
        XElement Scene(string id) => XElement.Load(file).Elements("scene").FirstOrDefault(x => (string)x.Attribute("id") == id);

        /// <summary>
        /// Only direct children are read. An element without an id yields a null entry rather than
        /// being skipped.
        /// </summary>
        static string[] Ids(XElement parent, string name) => parent.Elements(name).Select(x => (string)x.Attribute("id")).ToArray();

        [Fact]
        public void SceneEditAddsRenamesWithoutIllegalCharactersAndNeverRemovesTheLastScene()
        {
            // "; " separates commands. The name "Nuova:scena?" must be saved as "Nuova_scena_",
            // with ':' and '?' each replaced by '_'. "answer yes" comes before the first remove,
            // which removes Studio. The second remove must then be refused, because one scene is
            // left.
            var output = Start("click setup-scene-btn; frames 2; click add-scene_btn; frames 2; set scene-name_field Nuova:scena?; click apply_btn; frames 2; "
                + "answer yes; set select-scene_btn Studio; click remove-scene_btn; frames 2; click remove-scene_btn; frames 2");

            Assert.Contains("Salvata la scena Nuova_scena_", output);
            Assert.Contains("Sicuro di voler rimuovere tutta la scena Studio?", output);
            Assert.Contains("Non posso rimuovere l'unica scena presente nell'ambiente", output);
            // Only the renamed new scene remains, so Studio was removed and the last scene was
            // kept.
            Assert.Equal(new[] { "Nuova_scena_" }, Ids(XElement.Load(file), "scene"));
            // Saving the scene also writes a voice-command file named after it under VoiceCommand.
            Assert.True(File.Exists(Path.Combine(folder, "VoiceCommand", "Nuova_scena_.xml")), output);
        }

        [Fact]
        public void SceneItemAddsAnImageAMovieALiveCameraAndABookAndSaysWhatIsMissing()
        {
            // The first action has no file and is refused with "Selezionare un file"; NDI without
            // a source is refused too. Marchio gets its id typed in. The movie takes its id from
            // the file name, "clip", which differs from Clip only in case. VIDEO uses the live
            // camera "Cam A" passed through IVE_LIVE_CAMERAS and takes the camera's name as its
            // id.
            var output = Start("click setup-scene-item-btn; frames 2; click item-action_btn; set item-type_drop NDI; click item-action_btn; "
                + $"set item-type_drop IMAGE; file {folder}/Media/logo.png; click item-browse_btn; set item-id_field Marchio; click item-action_btn; frames 30; "
                + $"click add-item_tab; set item-type_drop MOVIE; file {folder}/Media/clip.mp4; click item-browse_btn; click item-action_btn; frames 60; "
                + $"click add-item_tab; set item-type_drop VIDEO; click item-action_btn; frames 30; click reset_btn; frames 2; "
                + $"click add-item_tab; set item-type_drop BOOK; file {folder}/Media/libro.xml; click item-browse_btn; click item-action_btn; frames 60", "Cam A");

            Assert.Contains("Selezionare un file", output);
            Assert.Contains("Selezionare una sorgente NDI", output);
            Assert.Contains("Aggiunto l'oggetto Marchio alla scena Studio", output);
            Assert.Contains("Aggiunto l'oggetto clip alla scena Studio", output);
            Assert.Contains("Aggiunto l'oggetto libro alla scena Studio", output);
            Assert.DoesNotContain("[Exception]", output);
            var items = Scene("Studio").Element("object3d").Elements("item").ToList();
            // The first two ids are the constructor's Logo and Clip. The new items follow in the
            // order they were added.
            Assert.Equal(new[] { "Logo", "Clip", "Marchio", "clip", "Cam A", "libro" }, items.Select(x => (string)x.Attribute("id")));
            Assert.Equal(new[] { "IMAGE", "MOVIE", "VIDEO", "BOOK" }, items.Skip(2).Select(x => (string)x.Attribute("type")));
            // The scene's voice-command file lists item ids, so the newly added movie appears
            // there.
            Assert.Contains("<item>clip</item>", File.ReadAllText(Path.Combine(folder, "VoiceCommand", "Studio.xml")));
        }

        [Fact]
        public void SceneItemAddsObjectAndSceneBundlesOfTheDatabaseButNotAFolderWithoutOne()
        {
            // Sedia is an Object bundle with a box collider. Piazza is a Scene bundle whose child
            // holds a Camera, which triggers the Camera message asserted below.
            Bundle("Object", "Sedia", "<GameObject name=\"Sedia\"><Component type=\"UnityEngine.BoxCollider\"/></GameObject>");
            Bundle("Scene", "Piazza", "<GameObject name=\"Piazza\"><GameObject name=\"Cam\" position=\"0,2,-6\"><Component type=\"UnityEngine.Camera\"/></GameObject></GameObject>");
            // The lighting JSON sits in a RenderingLighting subfolder of the Piazza bundle. This
            // is the lighting the scene is expected to take over.
            File.WriteAllText(Directory.CreateDirectory(Path.Combine(folder, "Database", "Scene", "Piazza", "RenderingLighting")).FullName
                + "/RenderingLightingEnvironment.json", "{\"fog\":true}");
            // Vuota is a database folder with no descriptor or bundle. Browsing to it must give
            // "Could not find Object3d file" and add nothing.
            Directory.CreateDirectory(Path.Combine(folder, "Database", "Object", "Vuota"));
            // Two answers, yes then no, are queued before the action for the questions that adding
            // the Piazza scene bundle raises.
            var output = Start($"click setup-scene-item-btn; frames 2; file {folder}/Database/Object/Vuota; click item-browse_btn; click item-action_btn; frames 30; "
                + $"file {folder}/Database/Object/Sedia; click item-browse_btn; click item-action_btn; frames 30; "
                + $"click add-item_tab; file {folder}/Database/Scene/Piazza; click item-browse_btn; answer yes; answer no; click item-action_btn; frames 30");

            Assert.Contains("Could not find Object3d file", output);
            Assert.Contains("L'item Piazza contiene una Camera.", output);
            // The scene bundle's lighting becomes the scene's, with no error on the way.
            Assert.DoesNotContain("CopyLightingSettings", output);
            // The scene's environment/render element now names the Piazza bundle as its lighting
            // source.
            Assert.Equal("Piazza", (string)Scene("Studio").Element("environment").Element("render").Attribute("RenderingLightId"));
            var items = Scene("Studio").Element("object3d").Elements("item").Skip(2).ToList();
            // Database item paths are relative to the environment folder and point at the
            // descriptor XML, not at the bundle zip.
            Assert.Equal(new[] { "Database/Object/Sedia/Sedia.xml", "Database/Scene/Piazza/Piazza.xml" }, items.Select(x => (string)x.Attribute("path")));
            Assert.Equal(new[] { "Sedia", "Piazza" }, items.Select(x => (string)x.Attribute("id")));
            // The object is placed in front of the camera; the scene stays where it was made.
            Assert.Equal(new[] { "(0.000, 1.600, -5.000)", "(0.000, 0.000, 0.000)" }, items.Select(x => (string)x.Attribute("position")));
            var voice = File.ReadAllText(Path.Combine(folder, "VoiceCommand", "Studio.xml"));
            Assert.Contains("<item>Sedia</item>", voice);
            // Object bundles get a voice command; scene bundles do not.
            Assert.DoesNotContain("<item>Piazza</item>", voice);
        }

        [Fact]
        public void NdiSourcesAreAddedToSceneAndCarouselAndAnItemTakesAnotherSource()
        {
            // IVE_NDI_SOURCES lists the sources, separated by ';'. The second NDI item starts as
            // REGIA 1. Switching its input to REGIA 2 is refused because another item already has
            // that id. Switching to REGIA 3 is applied. The carousel then takes REGIA 1, which no
            // scene item uses any more.
            var output = Start("click setup-scene-item-btn; frames 2; set item-type_drop NDI; set ndi-source_drop REGIA 2; click item-action_btn; frames 30; "
                + "click add-item_tab; set item-type_drop NDI; set ndi-source_drop REGIA 1; click item-action_btn; frames 30; "
                + "set ndi-input_drop REGIA 2; click apply_btn; frames 2; set ndi-input_drop REGIA 3; click apply_btn; frames 2; "
                + "click setup-carousel-item-btn; frames 2; set item-type_drop NDI; set ndi-source_drop REGIA 1; click item-action_btn; frames 30", ndi: "REGIA 1;REGIA 2;REGIA 3");

            Assert.Contains("Un item con id REGIA 2", output);
            Assert.Contains("Aggiornati i dati dell'item REGIA 3", output);
            var items = Scene("Studio").Element("object3d").Elements("item").Skip(2).ToList();
            // REGIA 1 was replaced by REGIA 3, so the scene ends with the paths REGIA 2 and REGIA
            // 3.
            Assert.Equal(new[] { "REGIA 2", "REGIA 3" }, items.Select(x => (string)x.Attribute("path")));
            Assert.All(items, x => Assert.Equal("NDI", (string)x.Attribute("type")));
            // The carousel keeps its constructor item Foto and gains the NDI item.
            Assert.Equal(new[] { "Foto", "REGIA 1" }, Ids(Scene("Studio").Element("Carousels").Element("carousel"), "item"));
        }

        [Fact]
        public void DoubleClickedItemOpensItsEditorThatAppliesDuplicatesAndRemoves()
        {
            // Two left clicks at the same pixel, one frame apart, act as the double click. The
            // dump shows they hit Logo. Renaming to Clip is refused as a duplicate; Marchio with x
            // 1.5 is applied. The duplicate gets a "^1" suffix, and Clip is then removed with a
            // confirmed yes.
            var output = Start("click CloseButton; frames 1; mouse 960 571 left; frames 1; mouse 960 571 left; frames 3; dump change-id_field; "
                + "set change-id_field Clip; click apply_btn; frames 2; set change-id_field Marchio; set x_field 1.5; click apply_btn; frames 2; "
                + "click duplicate-item_btn; frames 3; set select-item_drop Clip; frames 2; answer yes; click remove-item_btn; frames 40");

            Assert.Contains("TextField #change-id_field = Logo", output);
            Assert.Contains("Un item con id Clip", output);
            Assert.Contains("Aggiornati i dati dell'item Marchio", output);
            Assert.Contains("Rimosso l'oggetto Clip", output);
            var items = Scene("Studio").Element("object3d").Elements("item").ToList();
            Assert.Equal(new[] { "Marchio", "Marchio^1" }, items.Select(x => (string)x.Attribute("id")));
            // Only x changed, from 0 to 1.5. The y of 2 and z of 4 are kept from the constructor's
            // (0, 2, 4).
            Assert.Equal("(1.500, 2.000, 4.000)", (string)items[0].Attribute("position"));
        }

        // Edit Item shows a movie item's saved start time also when a shorter movie was shown before it.
        [Fact]
        public void AMovieItemShowsItsStartTimeAfterAShorterMovie()
        {
            // With d=4 at r=10, this movie lasts four seconds (40 frames). A saved start of 3
            // seconds fits inside it but lies beyond the one-second clip.mp4.
            Ffmpeg("-f lavfi -i testsrc=s=64x36:d=4:r=10 -pix_fmt yuv420p Media/lungo.mp4");
            var env = XElement.Load(file);
            // The XElement copy constructor duplicates Clip with all its attributes. Only id and
            // path are then changed, and a movie child with the start time is added.
            var lungo = new XElement(env.Descendants("item").Single(x => (string)x.Attribute("id") == "Clip"));
            lungo.SetAttributeValue("id", "Lungo");
            lungo.SetAttributeValue("path", "Media/lungo.mp4");
            lungo.Add(new XElement("movie", new XAttribute("movieStartTime", "3")));
            env.Descendants("object3d").Single().Add(lungo);
            env.Save(file);

            // Clip is selected first, so the shorter movie is shown before Lungo.
            var output = Start("click setup-scene-item-btn; frames 2; click edit-item_tab; frames 2; set select-item_drop Clip; frames 30; "
                + "set select-item_drop Lungo; frames 30; dump movie-start-time");

            // The last dump line is used, because earlier lines can also mention the slider.
            Assert.Equal("Slider #movie-start-time = 3", output.Split('\n').Last(l => l.Contains("#movie-start-time")).Trim());
        }

        [Fact]
        public void RenamingAnItemLeavesTheSplineOfAnItemWhoseIdStartsWithItsId()
        {
            var env = XElement.Load(file);
            // Clip becomes Logo2, an id that starts with "Logo". The spline below refers to it as
            // Object3D/Logo2.
            env.Descendants("item").Single(x => (string)x.Attribute("id") == "Clip").SetAttributeValue("id", "Logo2");
            // Each point shares y 1 and z 3 and differs only in the x passed in.
            XElement Point(string x) => new XElement("point", new XAttribute("position", $"({x}, 1.000, 3.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"));
            env.Descendants("Splines").Single().Add(new XElement("spline", new XAttribute("id", "Volo"), new XAttribute("item", "Object3D/Logo2"), new XAttribute("time", "5.0"),
                new XAttribute("mode", "ONCE"), new XAttribute("speed", "TIME"), new XAttribute("loop", "false"), new XAttribute("laps", "1"),
                new XElement("lookAt", new XAttribute("mode", "None")), new XElement("path", new XAttribute("type", "Free"), Point("-2.000"), Point("2.000"))));
            env.Save(file);
            // The same double click as in DoubleClickedItem… opens Logo, which is renamed to
            // Marchio.
            var output = Start("click CloseButton; frames 1; mouse 960 571 left; frames 1; mouse 960 571 left; frames 3; set change-id_field Marchio; click apply_btn; frames 2");

            Assert.Contains("Aggiornati i dati dell'item Marchio", output);
            // Renaming Logo must not rewrite the reference to Logo2, even though that id begins
            // with the old one.
            Assert.Equal("Object3D/Logo2", (string)Scene("Studio").Element("Splines").Element("spline").Attribute("item"));
        }

        [Fact]
        public void AnExistingPerformerAddedToAnotherViewStaysOneAndTheTreeRootOpensNothing()
        {
            // Conduttore is added to Frontale. next-view moves to Laterale, where the existing
            // performer is added. The dump must list Conduttore once. Double-clicking the tree
            // root Scenes must open no editor and throw nothing.
            var output = Start("click setup-performer-btn; frames 3; click add-new-performer-btn; frames 3; set performer-name-field Conduttore; click apply_btn; frames 3; "
                + "click setup-view-btn; frames 2; click next-view_btn; frames 2; click setup-performer-btn; frames 3; click add-existing-performer-btn; frames 3; "
                + "dump select-performer-drop; click Tools; click Environment Tree; frames 2; dblclick Scenes; frames 2", "Cam A");

            Assert.Contains("Aggiunto il Performer alla Vista Laterale", output);
            Assert.Contains("[Conduttore]", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void ViewEditAddsRenamesReframesMakesFirstAndRemovesViews()
        {
            // Renaming Frontale to Laterale is refused; then Principale with carousel None is
            // saved. add-view creates Studio_3, and first-view is clicked twice so the second
            // click reports it is already first. Laterale is then removed with a confirmed yes.
            var output = Start("click setup-view-btn; frames 2; set view-name_field Laterale; click apply_btn; frames 2; "
                + "set view-name_field Principale; set carousel_drop None; click apply_btn; frames 2; "
                + "click next-view_btn; frames 2; answer no; click add-view_btn; frames 2; click first-view_btn; frames 2; click first-view_btn; frames 2; "
                + "answer yes; set select-view_drop Laterale; click remove-view_btn; frames 2; set select-view_drop Studio_3; dump select-view_drop");

            Assert.Contains("Esiste gia' una vista di nome Laterale", output);
            Assert.Contains("Salvata la vista Principale", output);
            Assert.Contains("Vuoi che la vista Studio_3 diventi la vista principale?", output);
            Assert.Contains("La vista Studio_3 e' ora la vista principale", output);
            Assert.Contains("La vista Studio_3 e' gia' la vista principale", output);
            Assert.Contains("Rimossa la vista Laterale dalla scena Studio", output);
            var views = Scene("Studio").Element("Views");
            // Studio_3 comes first because it was made the main view; Laterale is gone.
            Assert.Equal(new[] { "Studio_3", "Principale" }, Ids(views, "view"));
            // The renamed view shows no carousel now; the new one shows every carousel of the scene.
            Assert.Empty(Ids(views.Elements("view").Last(), "carousel"));
            Assert.Equal(new[] { "Giostra" }, Ids(views.Elements("view").First(), "carousel"));
            Assert.Contains("<item>Studio_3</item>", File.ReadAllText(Path.Combine(folder, "VoiceCommand", "Studio.xml")));
        }

        [Fact]
        public void ViewEditNeverRemovesTheLastViewNorKeepsAnEmptyName()
        {
            // Setting the name with no value empties it, and apply is refused. The confirmed
            // remove deletes the current view Frontale; the second remove is refused for the last
            // view.
            var output = Start("click setup-view-btn; frames 2; set view-name_field; click apply_btn; frames 2; "
                + "answer yes; click remove-view_btn; frames 2; click remove-view_btn; frames 2");

            Assert.Contains("Il nome della vista non puo' essere vuoto", output);
            Assert.Contains("Non posso rimuovere l'unica vista della scena", output);
            // Only Laterale is left, with its name unchanged.
            Assert.Equal(new[] { "Laterale" }, Ids(Scene("Studio").Element("Views"), "view"));
        }

        [Fact]
        public void CarouselEditSelectsRenamesAddsToEveryViewAndRemovesOnlyWhenConfirmed()
        {
            // A second carousel Ruota, first of the view Laterale.
            var env = XElement.Load(file);
            // The copy takes Giostra's configs but none of its items, so Ruota starts empty.
            var ruota = new XElement(env.Element("scene").Element("Carousels").Element("carousel"));
            ruota.SetAttributeValue("id", "Ruota");
            ruota.Elements("item").Remove();
            env.Element("scene").Element("Carousels").Add(ruota);
            // The reference goes right after Laterale's camera, so Ruota is that view's first
            // carousel.
            env.Element("scene").Element("Views").Elements("view").Last().Element("camera").AddAfterSelf(new XElement("carousel", new XAttribute("id", "Ruota")));
            env.Save(file);
            // Renaming Ruota to Giostra is refused, and the first remove is declined. nextcarousel
            // shows Giostra; addcarousel creates Carousel_…; Ruota is then removed with yes. Last,
            // Giostra's configuration 1 gets x 5.
            var output = Start("click setup-carousel-btn; frames 2; set select-carousel_drop Ruota; frames 2; dump WindowTitle; "
                + "set carouselname_field Giostra; click apply_btn; frames 2; answer no; click remove-carousel_btn; frames 2; "
                + "click nextcarousel_btn; frames 2; dump WindowTitle; click addcarousel_btn; frames 2; dump WindowTitle; "
                + "set select-carousel_drop Ruota; frames 2; answer yes; click remove-carousel_btn; frames 2; "
                + "set select-carousel_drop Giostra; frames 2; click nextconfiguration_btn; frames 2; set x_field 5; click apply_btn; frames 2");

            Assert.Contains("Label #WindowTitle \"Carousel: Ruota; Config: 0\"", output);
            Assert.Contains("Esiste gia' un Carousel di nome Giostra", output);
            Assert.Contains("Label #WindowTitle \"Carousel: Giostra; Config: 0; First Item: Foto\"", output);
            Assert.Matches("Label #WindowTitle \"Carousel: Carousel_[0-9_]+; Config: 0\"", output);
            // Splitting on the question and subtracting one counts its occurrences. It was asked
            // at both remove attempts, declined once and confirmed once.
            Assert.Equal(2, output.Split(new[] { "Vuoi rimuovere il carousel Ruota dalla scena Studio?" }, StringSplitOptions.None).Length - 1);
            var scene = Scene("Studio");
            var ids = Ids(scene.Element("Carousels"), "carousel");
            Assert.Equal("Giostra", ids[0]);
            Assert.StartsWith("Carousel_", ids.Skip(1).Single());
            // The added carousel is referenced by every view, not only the current one.
            Assert.All(scene.Element("Views").Elements("view"), v => Assert.Contains(ids[1], Ids(v, "carousel")));
            // Removing Ruota also removed its references from every view.
            Assert.DoesNotContain("Ruota", scene.Element("Views").ToString());
            // Applying the second configuration keeps the first one, with the amplitude changed in the second.
            Assert.Equal(new[] { "0", "1" }, scene.Element("Carousels").Element("carousel").Elements("config").Select(x => (string)x.Attribute("index")).OrderBy(x => x));
            // The amplitude x goes from 3 to 5 in config 1 only; y and z stay as in the
            // constructor.
            Assert.Equal("(5.000, 1.000, 3.000)", (string)scene.Element("Carousels").Element("carousel").Elements("config").Single(x => (string)x.Attribute("index") == "1").Attribute("amplitud"));
        }

        [Fact]
        public void CarouselItemRefusesAViewWithoutTheCarouselAndAddsItemsWithNewIds()
        {
            // The database item added last in the script is this Sedia bundle.
            Bundle("Object", "Sedia", "<GameObject name=\"Sedia\"><Component type=\"UnityEngine.BoxCollider\"/></GameObject>");
            // From Frontale, one next-view goes to Laterale, which lacks Giostra, so carousel
            // items are refused. A second next-view returns to Frontale, where items are accepted.
            // The second logo.png is refused because an item with id logo exists already.
            var output = Start("click setup-view-btn; frames 2; click next-view_btn; frames 2; click setup-carousel-item-btn; frames 2; "
                + "click setup-view-btn; frames 2; click next-view_btn; frames 2; click setup-carousel-item-btn; frames 2; "
                + $"set item-type_drop IMAGE; file {folder}/Media/logo.png; click item-browse_btn; click item-action_btn; frames 60; "
                + $"file {folder}/Media/logo.png; click item-browse_btn; click item-action_btn; frames 10; "
                + $"set item-type_drop BOOK; file {folder}/Media/libro.xml; click item-browse_btn; click item-action_btn; frames 60; "
                + $"set item-type_drop DATABASE; file {folder}/Database/Object/Sedia; click item-browse_btn; click item-action_btn; frames 60; "
                + "click edit-item_tab; frames 2; dump select-item_drop; dump change-id_field");

            Assert.Contains("non e' presente nella Carousel List della vista corrente (Laterale)", output);
            Assert.Contains("Aggiunto l'oggetto logo al carousel Giostra", output);
            Assert.Contains("Un oggetto con id logo", output);
            // The item just added is the one the edit tab shows.
            Assert.Contains("DropdownField #select-item_drop = Sedia", output);
            Assert.Contains("TextField #change-id_field = Sedia", output);
            // Foto is first from the constructor, followed by the three items accepted in order.
            Assert.Equal(new[] { "Foto", "logo", "libro", "Sedia" }, Ids(Scene("Studio").Element("Carousels").Element("carousel"), "item"));
        }

        [Fact]
        public void PerformersAreAddedToTwoViewsAndAnotherViewTakesOneInViewEdit()
        {
            // Conduttore is saved as a live-camera performer, and its removal is declined. On
            // Laterale, switching the drop to Conduttore while Ospite is still being typed is
            // refused. View edit then assigns Conduttore to Laterale.
            var output = Start("click setup-performer-btn; frames 3; click add-new-performer-btn; frames 3; set performer-name-field Conduttore; "
                + "set performer-type-drop DCK_LIVECAMERA; frames 5; click apply_btn; frames 3; answer no; click remove-performer_btn; frames 2; "
                + "click setup-view-btn; frames 2; click next-view_btn; frames 2; click setup-performer-btn; frames 3; click add-new-performer-btn; frames 3; "
                + "set performer-name-field Ospite; set select-performer-drop Conduttore; frames 2; answer no; "
                + "click setup-view-btn; frames 2; set select-view_drop Laterale; set performer_drop Conduttore; click apply_btn; frames 2", "Cam A");

            Assert.Contains("Aggiunto il Performer alla Vista Frontale", output);
            Assert.Contains("Vuoi rimuovere il Performer di Vista Frontale?", output);
            Assert.Contains("Non puoi cambiare il Performer mentre vi sono modifiche in corso.", output);
            Assert.Contains("Salvata la vista Laterale", output);
            var scene = Scene("Studio");
            Assert.DoesNotContain("Exception", output);
            // The performer is stored once at scene level, and each view refers to it by index 0.
            Assert.Equal("Conduttore", (string)scene.Element("performer").Attribute("name"));
            Assert.All(scene.Element("Views").Elements("view"), v => Assert.Equal("0", (string)v.Element("performer").Attribute("index")));
        }

        [Fact]
        public void GizmoHandlesMoveTheItemUntilTHidesThem()
        {
            // The image Logo at (-4.5, 2, 4) seen from (0, 1.6, -8): its centre at pixel (609, 571), left of the Player and
            // item windows in the middle of the picture, the up arrow above it.
            var scene = XElement.Load(file);
            // The first item is Logo, moved to x -4.5 so that it is clear of the windows.
            scene.Descendants("item").First().SetAttributeValue("position", "(-4.500, 2.000, 4.000)");
            scene.Save(file);
            // The double click selects Logo. The first drag starts at y 600 and ends at 680 on
            // screen. After key T, a drag from 600 up to 500 must have no effect.
            var output = Start("mouse 609 571 left; frames 1; mouse 609 571 left; frames 3; "
                + "mouse 609 600; frames 2; keydown Mouse0; frames 1; mouse 609 680; frames 2; keyup Mouse0; frames 2; dump position_v3; "
                + "key T; frames 2; mouse 609 600; frames 2; keydown Mouse0; frames 1; mouse 609 500; frames 2; keyup Mouse0; frames 2; dump position_v3");

            // Three pieces mean exactly two dumps: dumps[1] follows the first drag and dumps[2]
            // follows T.
            var dumps = output.Split(new[] { "VisualElement #position_v3" }, StringSplitOptions.None);
            Assert.Equal(3, dumps.Length);
            // The first drag moved the item, so y is no longer its starting 2.000.
            Assert.DoesNotContain("TextField #y_field = 2.000", dumps[1]);
            // After T the y line is the same as after the first drag, so the second drag moved
            // nothing.
            Assert.Contains(dumps[1].Split('\n').First(l => l.Contains("#y_field")), dumps[2]);
        }

        [Fact]
        public void TreeRowsOpenTheirEditors()
        {
            // A copy Palco of the scene; a performer named in Set Up/Performer of Studio is saved into Studio when Palco's row is opened.
            var env = XElement.Load(file);
            // Copying the scene element copies its whole subtree. Palco starts as Studio's twin,
            // with no scene-level performer.
            var palco = new XElement(env.Element("scene"));
            palco.SetAttributeValue("id", "Palco");
            env.Add(palco);
            env.Save(file);
            // Conduttore is typed but not applied. Opening Palco's row prompts, and "yes" saves
            // the pending performer into Studio first. The Laterale row opens the view editor and
            // the Clip row opens the item editor.
            var output = Start("click setup-performer-btn; frames 3; click add-new-performer-btn; frames 3; set performer-name-field Conduttore; "
                + "click Tools; click Environment Tree; frames 2; click Scenes; answer yes; dblclick Palco; frames 5; "
                + "click Tools; click Environment Tree; frames 2; click Scenes; click Studio; click Views; dblclick Laterale; frames 2; dump select-view_drop; "
                + "click Tools; click Environment Tree; frames 2; click Scenes; click Studio; click Objects3d; dblclick Clip; frames 2; dump change-id_field", "Cam A");

            Assert.Contains("DropdownField #select-view_drop \"View\" = Laterale [Frontale|Laterale]", output);
            Assert.Contains("TextField #change-id_field = Clip", output);
            Assert.Equal("Conduttore", (string)Scene("Studio").Element("performer").Attribute("name"));
            // Palco got no performer, so the save went only to the scene being edited.
            Assert.Null(Scene("Palco").Element("performer"));
        }
    }
}
