/*
 * Tests the Environment menu and toolbar by scripting whole player runs through PlayerRun and then
 * checking the printed output, the environment XML files, the recent list saved in IVE_PLAYER.xml
 * and the files left on disk. xUnit builds a new instance for each test, so the constructor gives
 * every test its own temporary folder. That folder holds ffmpeg-made media, Studio.xml,
 * Esterno.xml and a settings file that opens Studio.xml and whose recent list names a file that
 * does not exist. Each test queues its commands and answers up front, runs the player once, and
 * reads the results afterwards; Dispose removes everything.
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
    // The Environment menu and toolbar jobs through the player start as the README runs it (Start.exe
    // player under mono, one run a test), from Studio.xml (an image and a movie) with Esterno.xml beside it.
    public class EnvironmentMenuTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no hyphens, so each test instance gets a
        /// folder that no other run shares.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-envmenu-" + Guid.NewGuid().ToString("N"));
        readonly string studio, esterno;

        public EnvironmentMenuTests()
        {
            // Media must exist before ffmpeg runs, because ffmpeg writes the relative Media/...
            // paths inside the test folder and does not create folders.
            Directory.CreateDirectory(Path.Combine(folder, "Media"));
            // A single red 64x36 frame saved as the PNG that both environments use as their IMAGE
            // item.
            Ffmpeg("-f lavfi -i color=c=red:s=64x36 -frames:v 1 Media/logo.png");
            // A one-second test pattern at 10 fps, so 10 frames, used as Studio's MOVIE item.
            Ffmpeg("-f lavfi -i testsrc=s=64x36:d=1:r=10 -pix_fmt yuv420p Media/clip.mp4");
            studio = Environment("Studio", ("Logo", "IMAGE", "Media/logo.png"), ("Clip", "MOVIE", "Media/clip.mp4"));
            esterno = Environment("Esterno", ("Foto", "IMAGE", "Media/logo.png"));
            var settings = PlayerRun.Settings(folder, studio);
            // Sparito.xml is never created, so the recent list starts with a missing file; the
            // recent-list tests expect that entry to be dropped.
            settings.Descendants("setting").First(x => (string)x.Attribute("id") == "RecentIveSceneManager").Add(new XElement("value", Path.Combine(folder, "Sparito.xml")));
            // The player reads IVE_PLAYER.xml from the test folder, and Recent() reads the same
            // file back after the run.
            settings.Save(Path.Combine(folder, "IVE_PLAYER.xml"));
        }

        /// <summary>
        /// Recursive delete also removes everything the player wrote during the test, such as
        /// packages, copies, config folders and recordings.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        void Ffmpeg(string args)
        {
            // -nostdin keeps ffmpeg from waiting on input and -y lets it overwrite;
            // WorkingDirectory makes the relative output paths land in the test folder.
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + args) { WorkingDirectory = folder, UseShellExecute = false }))
                process.WaitForExit();
        }

        // An environment file of one scene (named like the file) with one view and the given items.
        string Environment(string name, params (string id, string type, string path)[] items)
        {
            // The scene id is the file name, so Studio.xml holds scene "Studio"; every item gets
            // the same position, rotation and scale, and the single view "Frontale" sits behind
            // them.
            var file = Path.Combine(folder, name + ".xml");
            new XElement("IveSceneManager", new XElement("VoiceCommand", "VoiceCommand"),
                new XElement("scene", new XAttribute("id", name),
                    new XElement("object3d", items.Select(i => new XElement("item", new XAttribute("id", i.id), new XAttribute("type", i.type), new XAttribute("path", i.path),
                        new XAttribute("position", "(0.000, 1.000, 4.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("scale", "(1.000, 1.000, 1.000)")))),
                    new XElement("Carousels"),
                    new XElement("Views", new XElement("view", new XAttribute("id", "Frontale"),
                        new XElement("camera", new XAttribute("position", "(0.000, 1.600, -8.000)"), new XAttribute("rotation", "(0.000, 0.000, 0.000)"), new XAttribute("fov", "60")))),
                    new XElement("Timelines"), new XElement("Splines"))).Save(file);
            // The full path is returned, and the tests compare it against the paths the player
            // prints and stores.
            return file;
        }

        // The start with the commands after the environment has loaded; what it printed.
        string Start(params string[] commands) => PlayerRun.Start(folder, "frames 60\n" + string.Join("\n", commands) + "\n", 120, ("IVE_MICROPHONES", "Microfono (USB)"));

        /// <summary>
        /// Builds the menu bar label exactly as the dump prints it, quotes included;
        /// Editing("/t/Nuovo.xml") gives "\"Editing Environment -&gt; /t/Nuovo.xml\"", so only the
        /// full path matches.
        /// </summary>
        static string Editing(string file) => $"\"Editing Environment -> {file}\"";

        /// <summary>
        /// Reads the recent list in document order, which the tests treat as newest first; First
        /// throws if the setting was removed.
        /// </summary>
        string[] Recent() => XElement.Load(Path.Combine(folder, "IVE_PLAYER.xml")).Descendants("setting")
            .First(x => (string)x.Attribute("id") == "RecentIveSceneManager").Elements("value").Select(x => x.Value).ToArray();

        /// <summary>
        /// Only top-level scene elements count, so renaming a scene shows up as a changed id here.
        /// </summary>
        static string[] SceneIds(string file) => XElement.Load(file).Elements("scene").Select(x => (string)x.Attribute("id")).ToArray();

        [Fact]
        public void NewWritesAStartingEnvironmentAndEditsIt()
        {
            // The bare "file" command queued before the first click gives that New no path to
            // pick.
            var nuovo = Path.Combine(folder, "Nuovo.xml");
            // The second time with a pending Scene Item edit, saved when New asks; New goes on to its picker.
            var output = Start("file", "click env-new-btn", "frames 5", "click setup-scene-item-btn", "frames 2", "click edit-item_tab", "frames 2",
                "set select-item_drop Logo", "frames 2", "set x_field 1.5", "answer yes", $"file {nuovo}", "click Environment", "click New", "frames 60", "dump MenuBar-container");

            // This question comes from the pending Logo edit (x set to 1.5), and the queued
            // "answer yes" replies to it before the picker opens.
            Assert.Contains("Vuoi salvare le modifiche dell'Item Logo?", output);
            Assert.Contains("Save file: Select a working directory and a file name", output);
            // A new environment holds just one scene, named Scene_1, whatever name the file has.
            Assert.Equal(new[] { "Scene_1" }, SceneIds(nuovo));
            Assert.Contains(Editing(nuovo), output);
            // Only the new file remains, so the missing Sparito.xml was dropped and Studio.xml was
            // not kept in the list.
            Assert.Equal(new[] { nuovo }, Recent());
            // The config folder is named after the file stem with "_Config" and sits beside the
            // file.
            Assert.True(Directory.Exists(Path.Combine(folder, "Nuovo_Config")), output);
        }

        [Fact]
        public void OpenRefusesTheFileAlreadyOpenUnderAnotherSpellingAndLoadsAnother()
        {
            // Media/.. resolves to Studio.xml itself, the environment already open, so the check
            // has to compare resolved paths and not the spelling.
            var output = Start($"file {folder}/Media/../Studio.xml", "click env-open-btn", "frames 5",
                $"file {esterno}", "click Environment", "click Open", "frames 60", "dump MenuBar-container");

            // The message names the open file by the path the fixture wrote, not by the spelling
            // given to the picker.
            Assert.Contains($"L'Environment\n{studio}\ne' quello attualmente aperto", output);
            Assert.Contains(Editing(esterno), output);
            Assert.Equal(new[] { esterno }, Recent());
        }

        // A data package of Esterno.xml and its image, as the export writes one.
        string Package(bool withEnvironment)
        {
            // The package is zipped from its own source folder so that the test folder's files are
            // not swept into it.
            var source = Path.Combine(folder, "sorgente");
            Directory.CreateDirectory(Path.Combine(source, "Media"));
            File.Copy(Path.Combine(folder, "Media", "logo.png"), Path.Combine(source, "Media", "logo.png"));
            if (withEnvironment)
                File.Copy(esterno, Path.Combine(source, "Esterno.xml"));
            var package = Path.Combine(folder, "Pacco.ivepackage");
            // CreateFromDirectory stores the folder's contents without the folder itself, so the
            // entries are Media/logo.png and, when asked for, Esterno.xml at the root.
            ZipFile.CreateFromDirectory(source, package);
            // Pacco.ivepackage unpacks into a Pacco folder beside it; creating that folder with an
            // old file in it first forces the overwrite question.
            Directory.CreateDirectory(Path.Combine(folder, "Pacco"));
            File.WriteAllText(Path.Combine(folder, "Pacco", "vecchio.txt"), "");
            return package;
        }

        [Fact]
        public void OpenPackageAsksBeforeOverwritingItsFolderThenUnpacksAndLoadsIt()
        {
            var package = Package(true);

            // "answer yes" is queued before the file pick so that it answers the overwrite
            // question raised while opening.
            var output = Start("answer yes", $"file {package}", "click env-open-btn", "frames 60", "dump MenuBar-container");

            Assert.Contains($"Esiste gia' una directory di nome \n{Path.Combine(folder, "Pacco")}\nVuoi sovrascriverla?", output);
            Assert.Contains(Editing(Path.Combine(folder, "Pacco", "Esterno.xml")), output);
            Assert.True(File.Exists(Path.Combine(folder, "Pacco", "Media", "logo.png")));
            // The old file is gone, so answering yes replaces the folder instead of merging into
            // it.
            Assert.False(File.Exists(Path.Combine(folder, "Pacco", "vecchio.txt")));
        }

        [Fact]
        public void OpenPackageAnsweredNoLeavesItsFolder()
        {
            var package = Package(true);

            var output = Start("answer no", $"file {package}", "click env-open-btn", "frames 60", "dump MenuBar-container");

            // Answering no unpacks nothing: the folder still holds only the old file.
            Assert.Equal(new[] { "vecchio.txt" }, Directory.GetFiles(Path.Combine(folder, "Pacco")).Select(Path.GetFileName));
            // The menu bar is shown again, on the environment still open.
            Assert.Contains(Editing(studio), output);
            // No recent entry names a file that exists, so neither the package's environment nor
            // Studio.xml was added; at most Sparito.xml is left.
            Assert.DoesNotContain(Recent(), File.Exists);
        }

        [Fact]
        public void OpenPackageWithoutEnvironmentFileSaysSo()
        {
            var package = Package(false);
            // With no Pacco folder there is no overwrite question, and the run reaches the
            // missing-XML message.
            Directory.Delete(Path.Combine(folder, "Pacco"), true);

            var output = Start($"file {package}", "click env-open-btn", "frames 60", "dump MenuBar-container");

            Assert.Contains("Non ho trovato alcun file xml nella directory " + Path.Combine(folder, "Pacco"), output);
            Assert.Contains(Editing(studio), output);
        }

        [Fact]
        public void RecentListsTheOpenedFilesNewestFirstAndOpensOne()
        {
            // Opens Esterno and then Studio so that Studio is newest, then picks Esterno from the
            // Recent submenu by its path label.
            var output = Start($"file {esterno}", "click env-open-btn", "frames 60", $"file {studio}", "click env-open-btn", "frames 60",
                "click Environment", "click Recent", "frames 1", "dump Environment/Recent", $"click {esterno}", "frames 60", "dump MenuBar-container");

            // The dumped submenu labels each entry with its full path.
            Assert.Contains($"Label \"{studio}\"", output);
            Assert.Contains(Editing(esterno), output);
            // The file that no longer exists is dropped from the list.
            Assert.Equal(new[] { esterno, studio }, Recent());
        }

        [Fact]
        public void SaveAsksEachChangedWindowAndSavesOrResets()
        {
            // The first rename is answered yes and saved; the second is answered no, which should
            // reset the field.
            var output = Start("click setup-scene-btn", "frames 2", "set scene-name_field Regia", "answer yes", "click env-save-btn", "frames 5",
                "set scene-name_field Palco", "answer no", "click env-save-btn", "frames 5", "dump scene-name_field");

            Assert.Contains("Vuoi salvare le modifiche effettuate della Scena Studio?", output);
            Assert.Contains("Salvata la scena Regia", output);
            // After the "no" the field shows Regia again, the last saved name, and not Palco.
            Assert.Contains("TextField #scene-name_field = Regia", output);
            Assert.Equal(new[] { "Regia" }, SceneIds(studio));
        }

        [Fact]
        public void SaveAsWritesTheFileWithItsConfigFolderAndChartTable()
        {
            // The copy goes into a subfolder so the test can count the XML files written there.
            var copia = Path.Combine(folder, "Copie", "Copia.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(copia));

            // After the chart is added, Save as runs three times: with an empty pick, then twice
            // to the same copy path. Then Studio's scene is renamed and saved, and finally the
            // copy is opened to show its chart.
            var output = Start("click chart-add-btn", "frames 2", "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "file", "click Environment", "click Save as", "frames 5", $"file {copia}", "click Environment", "click Save as", "frames 5",
                $"file {copia}", "click Environment", "click Save as", "frames 5",
                "click setup-scene-btn", "frames 2", "set scene-name_field Regia", "answer yes", "click env-save-btn", "frames 5",
                $"file {copia}", "click env-open-btn", "frames 60", "click Chart", "frames 1", "click Show", "frames 1", "dump Chart/Show");

            Assert.Contains("Save file: Save Studio as", output);
            Assert.DoesNotContain("[Exception]", output);
            // The program goes on editing the file that the menu bar names; the copy opens with its chart.
            Assert.Equal(new[] { "Regia" }, SceneIds(studio));
            // The copy keeps the scene as it stood at Save as, so the later rename reached only
            // Studio.xml.
            Assert.Equal(new[] { "Studio" }, SceneIds(copia));
            // The chart was named "vendite" and is listed in upper case.
            Assert.Contains("Label \"VENDITE\"", output);
            Assert.Equal(new[] { "Logo", "Clip" }, XElement.Load(copia).Descendants("item").Select(x => (string)x.Attribute("id")));
            // The chart table is written both into the copy's config folder and beside the copy,
            // under the environment's name.
            Assert.True(File.Exists(Path.Combine(folder, "Copie", "Copia_Config", "Studio.xlsx")), output);
            Assert.True(File.Exists(Path.Combine(folder, "Copie", "Studio.xlsx")), output);
            // Saving twice to the same path still leaves one XML file in the folder.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "Copie"), "*.xml"));
        }

        [Fact]
        public void ExportPackagesTheMediaWithPathsInsideAndAsksBeforeOverwriting()
        {
            // The picked folder is where the package goes; the second export finds it there and is
            // answered no.
            var output = Start($"file {folder}", "click Environment", "click Export", "frames 10",
                "answer no", $"file {folder}", "click Environment", "click Export", "frames 10");

            // The package takes the environment's name with the .ivepackage extension.
            var package = Path.Combine(folder, "Studio.ivepackage");
            Assert.Contains($"Esportato il Data Package: \n{package}", output);
            Assert.Contains($"Esiste gia' un Data Package di nome \n{package}\nVuoi sovrascriverlo?", output);
            using (var zip = ZipFile.OpenRead(package))
            {
                // Media are filed by item type: IMAGE items under Database/Image, MOVIE items
                // under Database/Movie.
                Assert.Contains("Database/Image/logo.png", zip.Entries.Select(e => e.FullName));
                Assert.Contains("Database/Movie/clip.mp4", zip.Entries.Select(e => e.FullName));
                // The packaged XML has its item paths rewritten to those Database entries, in item
                // order.
                using (var stream = zip.GetEntry("Studio.xml").Open())
                    Assert.Equal(new[] { "Database/Image/logo.png", "Database/Movie/clip.mp4" }, XElement.Load(stream).Descendants("item").Select(x => (string)x.Attribute("path")));
            }
            // The open environment keeps its own paths, and the working folder is gone.
            Assert.Equal(new[] { "Media/logo.png", "Media/clip.mp4" }, XElement.Load(studio).Descendants("item").Select(x => (string)x.Attribute("path")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Studio")));
        }

        [Fact]
        public void ExitAsksToSaveTheChangedWindowAndQuits()
        {
            // The scene rename leaves the window changed, so Exit has to ask before quitting; the
            // queued yes saves it.
            var output = Start("click setup-scene-btn", "frames 2", "set scene-name_field Regia", "answer yes", "click Environment", "click Exit", "frames 30",
                "dump MenuBar-container");

            Assert.Contains("Vuoi salvare le modifiche effettuate della Scena Studio?", output);
            Assert.Contains("Salvata la scena Regia", output);
            Assert.Equal(new[] { "Regia" }, SceneIds(studio));
            // No menu bar label in the final dump shows that the player quit and did not return to
            // editing.
            Assert.DoesNotContain("Editing Environment", output);
        }

        [Fact]
        public void ExitAnsweredNoQuitsWithoutSaving()
        {
            var output = Start("click setup-scene-btn", "frames 2", "set scene-name_field Regia", "answer no", "click Environment", "click Exit", "frames 30",
                "dump MenuBar-container");

            Assert.Contains("Vuoi salvare le modifiche effettuate della Scena Studio?", output);
            // Answering no leaves the file unchanged, and the player still quits.
            Assert.Equal(new[] { "Studio" }, SceneIds(studio));
            Assert.DoesNotContain("Editing Environment", output);
        }

        [Fact]
        public void ExitWhileRecordingStopsAndSavesTheMovieFirst()
        {
            // Ctrl+R, with the screen-capture mode set, starts a recording that is still running
            // when Exit is chosen.
            var output = Start("click Settings", "click Recording", "frames 2", "set captureMode ScreenCapture",
                "keydown LeftControl", "key R", "keyup LeftControl", "frames 10", "click Environment", "click Exit", "frames 100", "dump MenuBar-container");

            // Recordings go to VSLRecordings under the test folder, one numbered folder per movie.
            var movie = Path.Combine(folder, "VSLRecordings", "movie_1", "movie_1.mp4");
            Assert.Contains("Registrazione salvata: " + movie, output);
            Assert.True(File.Exists(movie), output);
            Assert.DoesNotContain("Editing Environment", output);
        }

        // A file that cannot be read is reported and left as it is; a missing one is written as a starting environment.
        [Fact]
        public void OpenReportsAMalformedFileAndStartsAMissingOne()
        {
            // Rotto.xml is cut off after an open object3d, so it cannot be parsed; Assente.xml is
            // never written before the run.
            var rotto = Path.Combine(folder, "Rotto.xml");
            var assente = Path.Combine(folder, "Assente.xml");
            File.WriteAllText(rotto, "<IveSceneManager><scene id=\"Studio\"><object3d>");

            var output = Start($"file {rotto}", "click env-open-btn", "frames 60", $"file {assente}", "click Environment", "click Open", "frames 60", "dump MenuBar-container");

            Assert.Contains("Non riesco a leggere il file " + rotto, output);
            // The unreadable file must come through byte for byte, so it was not overwritten with
            // a starting environment.
            Assert.Equal("<IveSceneManager><scene id=\"Studio\"><object3d>", File.ReadAllText(rotto));
            Assert.Equal(new[] { "Scene_1" }, SceneIds(assente));
            Assert.Contains(Editing(assente), output);
        }

        // An advanced chroma key preset is saved in the environment file with its thresholds as set, not rounded.
        [Fact]
        public void ChromaKeyThresholdsAreSavedAsSet()
        {
            // The queued yes answers the confirmation raised by apply_btn.
            Start("click Tools", "frames 1", "click \"Chroma Key\"", "frames 5", "set chromakey-type-drop ADVANCED", "frames 2",
                "set Min 0.123457", "frames 2", "answer yes", "click apply_btn", "frames 5");

            // Single() requires exactly one Main element; its Threshold has the form "(min, max)".
            var threshold = (string)XElement.Load(studio).Descendants("Main").Single().Attribute("Threshold");
            // The brackets are trimmed, the value is split on the comma and parsed with the
            // invariant culture (leading spaces are allowed), then compared as exact floats, so
            // any rounding of 0.123457 would fail the test.
            Assert.Equal(new[] { 0.123457f, 0.25341684f }, threshold.Trim('(', ')').Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)));
        }

        // A chroma key preset renamed, changed and overwritten takes the performers that used it along to its new name.
        [Fact]
        public void ChromaKeyRenamedPresetKeepsItsPerformers()
        {
            // The file is given a BASE preset named Verde and a performer in the scene whose own
            // ChromaKey refers to Verde by name.
            var environment = XElement.Load(studio);
            environment.Add(new XElement("ChromaKey", new XAttribute("Type", "BASE"), new XAttribute("Name", "Verde"), new XElement("Base", new XAttribute("dChroma", "0.6"))));
            environment.Element("scene").Add(new XElement("performer", new XAttribute("index", "0"), new XAttribute("name", "Attore"), new XAttribute("type", "MOVIE"),
                new XElement("movie", new XAttribute("path", "Media/clip.mp4")), new XElement("ChromaKey", new XAttribute("Type", "BASE"), new XAttribute("Name", "Verde"))));
            environment.Save(studio);

            // The preset is renamed to Smeraldo and its dChroma changed from 0.6 to 0.7; the two
            // yes answers reply to the two questions apply_btn raises.
            Start("click Tools", "frames 1", "click \"Chroma Key\"", "frames 5", "set chromakey-name-drop Verde", "frames 2", "set chromakey-rename Smeraldo", "set d-chroma_slider 0.7", "frames 2",
                "answer yes", "answer yes", "click apply_btn", "frames 5");

            environment = XElement.Load(studio);
            Assert.Equal("Smeraldo", (string)environment.Element("ChromaKey").Attribute("Name"));
            // The performer's reference follows the rename, so it does not point at a preset that
            // no longer exists.
            Assert.Equal("Smeraldo", (string)environment.Element("scene").Element("performer").Element("ChromaKey").Attribute("Name"));
        }
    }
}
