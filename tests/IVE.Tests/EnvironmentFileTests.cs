using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GaldaNex;
using StandIn;
using UnityEngine;
using Xunit;

namespace IVE.Tests
{
    // The environment file: what GaldaNex.Manager.Load builds from it, what Save, SaveAs and
    // SaveDefault write, and what a missing or malformed file gives.
    public class EnvironmentFileTests : IDisposable
    {
        readonly string folder;
        readonly string file;
        readonly StringWriter output = new StringWriter();
        readonly TextWriter previous;
        readonly Manager manager = new Manager();

        public EnvironmentFileTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "ive-environment-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "Studio.xml");
            File.Copy(DataFile("Environment.xml"), file);
            previous = Host.Out;
            Host.Out = output;
            StartEngine();
            IVE_Main.IveSceneManager = file;
        }

        public void Dispose()
        {
            manager.Unload();
            Host.Out = previous;
            Directory.Delete(folder, true);
        }

        // What IVE_Main's start sets before it loads the environment: the main camera, the loader
        // and the engine with its settings file.
        static void StartEngine()
        {
            if (Camera.main == null)
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
            }
            if (IVE_Main.IVE_Loader == null)
                IVE_Main.IVE_Loader = new GameObject("Main").AddComponent<IVE_Loader>();
            if (!Engine.HasStarted)
            {
                var start = Engine.Start("IVE_PLAYER");
                while (start.MoveNext()) { }
            }
            Assert.True(Engine.HasStarted);
        }

        static string DataFile(string name)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "tests", "IVE.Tests", "Data", name);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException(name);
        }

        static XElement Normalized(XElement element) => XElement.Parse(element.ToString(SaveOptions.DisableFormatting));

        static void AssertSameElement(XElement expected, XElement actual) =>
            Assert.True(XNode.DeepEquals(Normalized(expected), Normalized(actual)), $"expected{System.Environment.NewLine}{expected}{System.Environment.NewLine}got{System.Environment.NewLine}{actual}");

        [Fact]
        public void LoadBuildsTheScenesOfTheFile()
        {
            manager.Load(file);

            Assert.Equal(new[] { "Studio", "Esterno" }, manager.GetScenes().Select(x => x.id));
            var studio = manager.GetSceneById("Studio");

            Assert.Equal(new[] { "Libro:BOOK", "Clip:MOVIE", "Logo:IMAGE", "Telecamera:VIDEO" }, studio.object3dList.Select(x => $"{x.id}:{x.type}"));
            var clip = studio.object3dList[1];
            Assert.Equal(1.5, clip.movie.movieStartTime, 3);
            Assert.Equal(0.8f, clip.movie.volume, 3);
            Assert.False(clip.movie.playOnAwake);
            Assert.Equal(new Vector3(1, 0.5f, 2), studio.object3dList[0].place.pos);
            Assert.Equal(Path.Combine(folder, "Media", "clip.mp4"), manager.GetFullPath(clip.path));

            var carousel = manager.GetCarouselById("Studio", "Giostra");
            Assert.Equal(new[] { "Foto", "Regia" }, carousel.itemList.Select(x => x.id));
            Assert.All(carousel.itemList, x => Assert.Equal(ParentType.CAROUSEL, x.parentType));
            Assert.Equal(new[] { 0, 1 }, carousel.configList.Select(x => x.index));
            Assert.Equal(new Vector3(5, 0.5f, 2), carousel.GetCurrentConfig().amplitud);
            Assert.Equal(0.75f, carousel.itemList[0].foreground.animationTime);

            Assert.Equal(new[] { "Frontale:0", "Laterale:-1" }, studio.viewList.Select(x => $"{x.id}:{x.performerIndex}"));
            Assert.Equal(new[] { "Giostra" }, studio.viewList[0].carousels);
            Assert.Equal(45f, studio.viewList[1].camera.fov);

            var timeline = studio.Timelines.Single();
            Assert.Equal("Apertura", timeline.id);
            Assert.Equal(new[] { "Object:3", "Camera:1", "Movie:1" }, timeline.Tracks.Select(x => $"{x.Type}:{x.Events.Count}"));
            var move = timeline.Tracks[0].Events[2];
            Assert.Equal(GaldaNex.EventType.ObjectMove, move.Type);
            Assert.Equal(2f, move.StartTime);
            Assert.Equal(2f, move.Duration);
            Assert.Equal("Object3D/Logo", move.TrackItem);
            Assert.True(timeline.Tracks[2].Events[0].Movie.IsEvent);

            var spline = studio.Splines.Single();
            Assert.Equal(3, spline.Points.Count);
            Assert.Equal(new Vector3(0, 3, -8), spline.Points[1].pos);
            Assert.Equal(SplineLookAtMode.FixedPoint, spline.lookAtMode);
            Assert.Equal(SplineSpeedMode.SPEED, spline.speed);

            var performer = studio.GetPerformer(0);
            Assert.Equal("Conduttore", performer.name);
            Assert.Equal(Path.Combine(folder, "Media", "conduttore.mp4"), performer.moviePath);
            Assert.True(performer.chromaKeyId.ItsMe(ChromaKeyType.ADVANCED, "Verde studio"));
            Assert.Equal(new Vector3(1, 2, 1), performer.place.scale);

            Assert.NotNull(manager.GetSceneElement("Studio").Element("chart"));

            Assert.Equal(new[] { "BASE Default", "ADVANCED Default", "ADVANCED Verde studio", "BASE Blu" }, manager.ChromaKeys.Select(x => x.Id.Description));
            Assert.Equal(0.4f, manager.ChromaKeys[3].BaseSettings.dChroma);
            Assert.Equal(2, manager.ChromaKeys[3].BaseSettings.blurIterations);
            Assert.Equal(0.1f, manager.ChromaKeys[2].Crop.Left);

            Assert.Equal("Piazza", manager.GetSceneById("Esterno").viewList.Single().id);
            Assert.True(manager.IsValidEnvironment(file));
        }

        // The model writes back the elements it was read from.
        [Fact]
        public void TheModelWritesTheElementsItWasReadFrom()
        {
            manager.Load(file);
            var studio = manager.GetSceneById("Studio");
            var sceneElement = manager.GetSceneElement("Studio");

            foreach (var item in studio.object3dList)
                AssertSameElement(manager.GetSceneItemElement(sceneElement, item.id), item.GetElement(false));
            AssertSameElement(manager.GetSceneCarouselElement(sceneElement, "Giostra"), studio.carouselList[0].GetElement());
            foreach (var view in studio.viewList)
                AssertSameElement(manager.GetViewElement("Studio", view.id), view.GetElement());
            AssertSameElement(sceneElement.Element("Splines").Element("spline"), studio.Splines[0].GetElement());
        }

        [Fact]
        public void SaveAndSaveAsWriteTheSameContent()
        {
            var original = XElement.Load(file);
            manager.Load(file);

            var copy = Path.Combine(folder, "Copia.xml");
            manager.SaveAs(copy);
            Assert.Equal(copy, manager.xmlFile);
            AssertSameElement(original, XElement.Load(copy));

            manager.Save();
            AssertSameElement(original, XElement.Load(copy));

            var other = new Manager();
            other.Load(copy);
            try
            {
                Assert.Equal(new[] { "Studio", "Esterno" }, other.GetScenes().Select(x => x.id));
                Assert.Equal(4, other.ChromaKeys.Count);
            }
            finally
            {
                other.Unload();
            }
        }

        [Fact]
        public void SaveDefaultWritesAFileThatLoadsAgain()
        {
            var newFile = Path.Combine(folder, "Nuovo.xml");
            manager.SaveDefault(newFile);

            Assert.True(manager.IsValidEnvironment(newFile));
            IVE_Main.IveSceneManager = newFile;
            manager.Load(newFile);
            var scene = manager.GetScenes().Single();
            Assert.Equal("Scene_1", scene.id);
            Assert.Equal("Scene_1_1", scene.viewList.Single().id);
            Assert.Equal(2, manager.ChromaKeys.Count);
            Assert.Equal(Path.Combine(folder, "VoiceCommand"), manager.voiceDir);
        }

        [Fact]
        public void AMissingFileIsReportedAndGivesNoScene()
        {
            var missing = Path.Combine(folder, "Assente.xml");
            manager.Load(missing);

            Assert.Empty(manager.GetScenes());
            Assert.False(manager.IsValidEnvironment(missing));
            var lines = output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.TrimEnd('\r'));
            Assert.Contains("MessageBox: Errore", lines);
            Assert.Contains(lines, x => x.StartsWith("Non riesco a leggere il file " + missing));
        }

        [Fact]
        public void AMalformedFileIsReportedAndNotOverwritten()
        {
            var malformed = Path.Combine(folder, "Rotto.xml");
            const string text = "<IveSceneManager><scene id=\"Studio\"><object3d>";
            File.WriteAllText(malformed, text);

            manager.Load(malformed);
            manager.Save();

            Assert.Empty(manager.GetScenes());
            Assert.False(manager.IsValidEnvironment(malformed));
            Assert.Equal(text, File.ReadAllText(malformed));
            Assert.Contains("Non riesco a leggere il file " + malformed, output.ToString());
        }
    }
}
