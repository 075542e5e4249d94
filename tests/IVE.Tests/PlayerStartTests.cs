using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IVE.Tests
{
    // The player start as the README runs it: Start.exe player under mono, in a working folder that
    // holds the settings file IVE_PLAYER.xml naming the environment file, with the commands on its input.
    public class PlayerStartTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-start-" + Guid.NewGuid().ToString("N"));

        public PlayerStartTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        string Start(string commands) => PlayerRun.Start(folder, commands);

        // The window of the document as `dump NAME-container` printed it last: its first line, "[hidden]" while closed.
        static string Window(string output, string document)
        {
            var lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var at = lines.FindLastIndex(l => l == $"TemplateContainer #{document}-container");
            Assert.True(at >= 0 && at + 1 < lines.Count, $"no dump of {document} in{System.Environment.NewLine}{output}");
            return lines[at + 1];
        }

        [Fact]
        public void StartLoadsTheEnvironmentOfTheSettingsAndTheMenuOpensTheWindows()
        {
            // Studio, and a second scene Esterno with the view Piazza and an image item whose file is missing.
            var file = PlayerRun.StudioEnvironment(folder);
            var environment = XElement.Load(file);
            var esterno = new XElement(environment.Element("scene"));
            esterno.SetAttributeValue("id", "Esterno");
            esterno.Element("object3d").Add(new XElement("item", new XAttribute("id", "Foto"), new XAttribute("type", "IMAGE"), new XAttribute("path", "manca.png")));
            esterno.Element("Views").Element("view").SetAttributeValue("id", "Piazza");
            environment.Add(esterno);
            environment.Save(file);

            var output = Start("frames 30\ndump LoadingText\ndump MenuBar-container\nclick Help\nclick About\nframes 2\ndump About-container\nclick virtual-set-site-button\nframes 1\n"
                + "click setup-scene-btn\nframes 2\ndump FitoutEditScene-container\n"
                + "click Tools\nframes 1\nclick \"Environment Tree\"\nframes 3\nclick Scenes\nclick Esterno\nframes 1\ndump Middle_Container\n");

            Assert.True(Directory.Exists(Path.Combine(folder, "Studio_Config")), output);
            Assert.Contains("Window title: IVE_PLAYER 1.0", output);
            Assert.DoesNotContain("[Exception]", output);
            Assert.Contains($"\"Editing Environment -> {file}", output);
            Assert.Equal("  UI_MenuBar #UI_MenuBar", Window(output, "MenuBar"));
            foreach (var menu in new[] { "Environment", "Set Up", "Book", "Chart", "Tools", "Settings", "Help" })
                Assert.Contains($"\"{menu}\"", output);
            // Help/About from the menu; the toolbar's scene button opens the scene edit window, which lists the
            // scenes built from the file.
            Assert.Equal("  VisualElement #UXML_BaseWindow", Window(output, "About"));
            Assert.Contains("Browser: https://www.virtualset.example", output);
            Assert.Equal("  VisualElement #UXML_BaseWindow", Window(output, "FitoutEditScene"));
            Assert.Contains("[Studio|Esterno]", output);
            // The item of the second scene whose file is missing is shown as an error and left out (the tree shows
            // that scene with no objects); once loaded, the loading text is gone.
            Assert.Contains("MessageBox: Errore\nCould not find Image file manca.png\nItem: Foto", output.Replace("\r", ""));
            Assert.Contains("Foldout \"Esterno\" = True", output);
            Assert.DoesNotContain("Objects3d", output);
            Assert.DoesNotContain("#LoadingText", output);
        }

        [Fact]
        public void StartSaysWhenTheEnvironmentFileIsMissing()
        {
            var file = Path.Combine(folder, "Missing.xml");
            PlayerRun.Settings(folder, file);

            var output = Start("frames 30\n");

            Assert.Contains("Non trovo il file", output);
            Assert.Contains(file, output);
            Assert.False(Directory.Exists(Path.Combine(folder, "Missing_Config")));
        }
    }
}
