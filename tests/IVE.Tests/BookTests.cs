using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The book jobs through the player start: Start.exe player under mono in a working folder with
    // the settings file and an environment file, driven by the Book menu, the book window and the pickers.
    public class BookTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-book-" + Guid.NewGuid().ToString("N"));

        public BookTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            // Two small images (a 1x1 PNG) for the pages.
            var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
            File.WriteAllBytes(Path.Combine(folder, "img", "uno.png"), png);
            File.WriteAllBytes(Path.Combine(folder, "img", "due.png"), png);
            PlayerRun.StudioEnvironment(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        // The commands after the environment has loaded.
        string Start(params string[] commands) => PlayerRun.Start(folder, "frames 300\n" + string.Join("\n", commands) + "\n", 180);

        static string[] Menu(string voice) => new[] { "click Book", "frames 1", "click " + voice, "frames 3" };

        string Book(string name) => Path.Combine(folder, name);

        // A new book of two papers with an image on pages 2 and 3, saved as Album.xml (or the file given).
        string[] NewAlbum(string file = "Album.xml") => Menu("New")
            .Concat(new[] { "click add-paper_btn", "frames 2", "click next-paper_btn", "frames 2" })
            .Concat(new[] { "file " + Book("img/uno.png"), "click add-image-p2_btn", "frames 2" })
            .Concat(new[] { "file " + Book("img/due.png"), "click add-image-p3_btn", "frames 2" })
            .Concat(new[] { "file " + Book(file) }).Concat(Menu("Save as")).ToArray();

        // The new book's papers and pages are saved, image paths relative to the book file.
        [Fact]
        public void NewBookWithTwoPapersAndImagesIsSavedAs()
        {
            var output = Start(NewAlbum().Concat(new[] { "dump current-paper_label" }).ToArray());

            var book = XElement.Load(Book("Album.xml"));
            Assert.Equal("Album", (string)book.Attribute("id"));
            Assert.Equal("2", (string)book.Attribute("papers"));
            Assert.Equal(new[] { "", "img/uno.png", "img/due.png", "" }, book.Descendants("page").Select(p => p.Value).ToArray());
            Assert.Contains("CurrentPaper: 2 of 3", output);
        }

        // A book file without id is refused with its message; a saved book opens on its first paper.
        [Fact]
        public void OpenRefusesABookWithoutIdAndOpensASavedOne()
        {
            new XElement("book", new XAttribute("papers", "1"), new XElement("pages")).Save(Book("Senza.xml"));
            Start(NewAlbum());

            var output = Start(new[] { "file " + Book("Senza.xml") }.Concat(Menu("Open"))
                .Concat(new[] { "file " + Book("Album.xml") }).Concat(Menu("Open"))
                .Concat(new[] { "dump bookid_field", "dump current-paper_label" }).ToArray());

            Assert.Contains("Could not find id attribute in book file", output);
            Assert.Contains("= Album", output);
            Assert.Contains("CurrentPaper: 1 of 3", output);
        }

        // Export copies the page images and the book file into a folder named after the book.
        [Fact]
        public void ExportWritesTheImagesAndTheBookIntoAFolder()
        {
            Directory.CreateDirectory(Book("export"));
            Start(NewAlbum());

            var output = Start(new[] { "file " + Book("Album.xml") }.Concat(Menu("Open"))
                .Concat(new[] { "file " + Book("export") }).Concat(Menu("Export")).ToArray());

            Assert.Contains("Esportato il Book", output);
            Assert.True(File.Exists(Book("export/Album/uno.png")), output);
            Assert.True(File.Exists(Book("export/Album/due.png")), output);
            var book = XElement.Load(Book("export/Album/Album.xml"));
            Assert.Equal("Album", (string)book.Attribute("id"));
            Assert.Equal("2", (string)book.Attribute("papers"));
            Assert.Equal(new[] { "", "uno.png", "due.png", "" }, book.Descendants("page").Select(p => p.Value).ToArray());
        }

        // A saved book added to a scene and to a carousel (Carousel Item never opened) from the book window's dropdowns lands in the environment file.
        [Fact]
        public void SavedBookIsAddedToTheScene()
        {
            var env = XElement.Load(Book("Studio.xml"));
            env.Descendants("Carousels").Single().Add(new XElement("carousel", new XAttribute("id", "Giostra"), new XElement("config", new XAttribute("index", "0"))));
            env.Save(Book("Studio.xml"));
            Start(NewAlbum());

            var output = Start(new[] { "file " + Book("Album.xml") }.Concat(Menu("Open"))
                .Concat(new[] { "set add-scene_drop Studio", "frames 10", "set add-carousel_drop Giostra of Studio", "frames 60" }).ToArray());

            var item = XElement.Load(Book("Studio.xml")).Element("scene").Element("object3d").Elements("item").Single();
            Assert.Equal("BOOK", (string)item.Attribute("type"));
            Assert.Equal("Album", (string)item.Attribute("id"));
            Assert.Equal("Album.xml", (string)item.Attribute("path"));
            Assert.DoesNotContain("Exception", output);
            Assert.Equal("Album", (string)XElement.Load(Book("Studio.xml")).Descendants("carousel").Single().Element("item").Attribute("id"));
        }

        // Closing a changed book asks whether to save it; "no" closes the window and leaves the file, "yes" saves it into its own file.
        [Fact]
        public void CloseAsksToSaveAChangedBook()
        {
            Directory.CreateDirectory(Book("libri"));
            Start(NewAlbum("libri/Album.xml"));
            string[] AddPaperAndClose(string answer) => new[] { "file " + Book("libri/Album.xml") }.Concat(Menu("Open"))
                .Concat(new[] { "click add-paper_btn", "frames 2", "answer " + answer }).Concat(Menu("Close")).Concat(new[] { "dump" }).ToArray();

            var output = Start(AddPaperAndClose("no"));

            Assert.Contains("Vuoi salvare le modifiche del book Album?", output);
            Assert.Contains("UIDocument BookNew" + System.Environment.NewLine + "  VisualElement #UXML_BaseWindow [hidden]", output.Replace("\r", ""));
            Assert.Equal("2", (string)XElement.Load(Book("libri/Album.xml")).Attribute("papers"));

            output = Start(AddPaperAndClose("yes"));

            Assert.Contains("UIDocument BookNew" + System.Environment.NewLine + "  VisualElement #UXML_BaseWindow [hidden]", output.Replace("\r", ""));
            Assert.Equal("3", (string)XElement.Load(Book("libri/Album.xml")).Attribute("papers"));
        }
    }
}
