using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MiniExcelLibs;
using Xunit;

namespace IVE.Tests
{
    // The chart data table: an .xlsx workbook beside the environment, one sheet per chart,
    // written by Chart Add, Chart Edit and Chart Points as the player start runs them.
    public class ChartDataTableTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-charts-" + Guid.NewGuid().ToString("N"));

        public ChartDataTableTests()
        {
            Directory.CreateDirectory(folder);
            PlayerRun.StudioEnvironment(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        string Table => Path.Combine(folder, "Studio_Config", "Studio.xlsx");

        string Start(params string[] commands) => PlayerRun.Start(folder, string.Join("\n", commands) + "\n");

        string[] Sheets() => MiniExcel.GetSheetNames(Table).ToArray();

        System.Collections.Generic.Dictionary<string, string> Rows(string sheet) => MiniExcel.Query(Table, true, sheet)
            .Cast<System.Collections.Generic.IDictionary<string, object>>().ToDictionary(r => (string)r["Campo"], r => (string)r["Valore"]);

        // A bar chart VENDITE over a CSV file of the working folder, then its Categories Edit window.
        string[] BarChartCategories(string csv, string text)
        {
            File.WriteAllText(Path.Combine(folder, csv), text);
            return new[] { "frames 40", "click chart-add-btn", "frames 2", "set chart-type_drop Bar",
                "set chart-name_field vendite", "click add-chart_btn", "frames 60",
                "click chart-edit-btn", "frames 5", "set data-link_field " + Path.Combine(folder, csv), "click apply_btn", "frames 60",
                "click chart-categories-btn", "frames 5" };
        }

        static string[] Values(string output, string field) =>
            output.Split('\n').Where(l => l.StartsWith(field + " = ")).Select(l => l.Substring(field.Length + 3).Trim()).ToArray();

        [Fact]
        public void AddedChartsGetASheetEachAndANameIsTakenOnce()
        {
            var output = Start("frames 40", "click chart-add-btn", "frames 2",
                "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "set chart-name_field Vendite", "click add-chart_btn", "frames 20",
                "set chart-name_field costi", "click add-chart_btn", "frames 40");

            Assert.Contains("Creato il nuovo grafico VENDITE", output);
            Assert.Contains("Esiste gia' un grafico di nome VENDITE", output);
            Assert.Contains("Creato il nuovo grafico COSTI", output);
            Assert.Equal(new[] { "VENDITE", "COSTI" }, Sheets());
            Assert.Contains("<DataTable>Studio_Config/Studio.xlsx</DataTable>", File.ReadAllText(Path.Combine(folder, "Studio.xml")));
        }

        [Fact]
        public void EditingRenamesTheSheetAndRemovingDropsIt()
        {
            Start("frames 40", "click chart-add-btn", "frames 2",
                "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "set chart-name_field costi", "click add-chart_btn", "frames 40");

            // A new start loads both charts from the table and edits the first one.
            var output = Start("frames 40", "click chart-edit-btn", "frames 5",
                "set name_field ricavi", "click apply_btn", "frames 40",
                "answer yes", "click remove_btn", "frames 40");

            Assert.Contains("Vuoi rimuovere il grafico RICAVI?", output);
            Assert.Contains("Rimozione effettuata!", output);
            Assert.Equal(new[] { "COSTI" }, Sheets());
        }

        [Fact]
        public void PointsOfAStandChartAreKeptInItsSheet()
        {
            var output = Start("frames 40", "click chart-add-btn", "frames 2",
                "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "click chart-point-btn", "frames 5", "set title_field Nord", "click apply_btn", "frames 20",
                "click add-point_btn", "frames 40", "click chart-categories-btn", "frames 5");

            Assert.Contains("Modifiche Effettuate!", output);
            // Categories Edit refuses a stand chart with its message.
            Assert.Contains("Operazioni applicabili solo a cluster di tipo Graph, Bar o Pie", output);
            Assert.DoesNotContain("[Exception]", output);
            var rows = Rows("VENDITE");
            Assert.Equal("Nord", rows["Point[0].Title"]);
            Assert.True(rows.ContainsKey("Point[1].Title"));
            Assert.False(rows.ContainsKey("Point[2].Title"));
        }

        // Settings/Chart Option: the slots, the 3D text and the fade-in effect applied are saved in the scene's
        // chart options and shown again at the next start.
        [Fact]
        public void ChartOptionsAreSavedInTheSceneAndReadBack()
        {
            var output = Start("frames 40", "click chart-add-btn", "frames 2", "set chart-name_field vendite", "click add-chart_btn", "frames 60",
                "click opt-chart-btn", "frames 5", "set slot-number_slider 4", "set text3d_field Vendite 2026", "set effect-in_drop SLIDE_UP",
                "set fade-in-time_slider 1.5", "click apply_btn", "frames 20");

            Assert.Contains("Modifiche Effettuate!", output);
            var chart = XElement.Load(Path.Combine(folder, "Studio.xml")).Descendants("chart").Single();
            Assert.Equal("4", (string)chart.Element("Slot").Attribute("number"));
            Assert.Equal("Vendite 2026", (string)chart.Element("Text3d").Attribute("text"));
            Assert.Equal("SLIDE_UP 1.50", $"{chart.Element("Animation").Attribute("fadeEffectIn").Value} {chart.Element("Animation").Attribute("fadeTimeIn").Value}");
            output = Start("frames 40", "click opt-chart-btn", "frames 5", "dump slot-number_slider", "dump effect-in_drop");
            Assert.Equal(new[] { "4" }, Values(output, "SliderInt #slot-number_slider"));
            Assert.Equal(new[] { "SLIDE_UP [SCALE|SLIDE_UP|SLIDE_DOWN|SLIDE_LEFT|SLIDE_RIGHT]" }, Values(output, "DropdownField #effect-in_drop"));
        }

        // Chart/Show lists the charts of the scene; the one shown is the one Chart Edit then edits.
        [Fact]
        public void ChartShowBringsTheChosenChartForward()
        {
            string[] Show(string name) => new[] { "click Chart", "frames 1", "click Show", "frames 1", "click " + name, "frames 60",
                "click chart-edit-btn", "frames 5", "dump name_field" };
            var output = Start(new[] { "frames 40", "click chart-add-btn", "frames 2",
                "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "set chart-name_field costi", "click add-chart_btn", "frames 40" }.Concat(Show("VENDITE")).Concat(Show("COSTI")).ToArray());

            Assert.Equal(new[] { "VENDITE", "COSTI" }, Values(output, "TextField #name_field"));
        }

        // A chart track of the timeline, with its event on the chart, is kept at the next start (in the window and
        // in the file), and the player window's chart tab lists the chart.
        [Fact]
        public void ChartTrackAndPlayerChartTabHaveTheChartAtTheNextStart()
        {
            Start("frames 40", "click chart-add-btn", "frames 2", "set chart-name_field vendite", "click add-chart_btn", "frames 60",
                "click Tools", "frames 1", "click Timeline", "frames 5", "click new-btn", "frames 10", "set timeline-name Grafici",
                "set add-track-drop Chart", "frames 5", "click VENDITE", "click select-btn", "frames 5", "dblclick Chart-Chart/VENDITE", "frames 5",
                "click ChartSet", "click select-btn", "frames 5", "click apply_btn", "frames 5", "click save-btn", "frames 10");

            var output = Start("frames 40", "click chart-tab-btn", "frames 2", "dump object-to-display-drop",
                "click Tools", "frames 1", "click Timeline", "frames 5", "set open-drop Grafici", "frames 10", "dump tracks-container");

            Assert.Contains("Label #Chart-Chart/VENDITE-0-label \"ChartSet\"", output);
            Assert.Equal("Chart/VENDITE ChartSet", string.Join(" ", XElement.Load(Path.Combine(folder, "Studio.xml")).Descendants("track")
                .Select(t => $"{t.Attribute("item").Value} {t.Element("event")?.Attribute("type").Value}")));
            Assert.Contains("[VENDITE|None]", Values(output, "DropdownField #object-to-display-drop \"Mostra:\"").Single());
        }

        // Categories Edit of a bar chart over a CSV link: the two month columns are shown, the text column is
        // refused; a new start (the chart shown again) finds the choice kept in the table.
        [Fact]
        public void CategoriesShownAreKeptAndATextColumnIsRefused()
        {
            var output = Start(BarChartCategories("vendite.csv", "Regione;Gennaio;Febbraio\nNord;10;20\nSud;30;40\n").Concat(new[] { "set column-show_check true",
                "set data-column_drop Gennaio", "set column-show_check true", "set data-column_drop Febbraio", "set column-show_check true",
                "click apply_btn", "frames 60" }).ToArray());
            Assert.Contains("La colonna che si vuole mostrate (Regione) e' di tipo alfanumerico", output);

            output = Start("frames 40", "click Chart", "frames 1", "click Show", "frames 1", "click VENDITE", "frames 60",
                "click chart-categories-btn", "frames 5", "dump column-show_check",
                "set data-column_drop Gennaio", "dump column-show_check", "set data-column_drop Febbraio", "dump column-show_check");

            Assert.Equal(new[] { "False", "True", "True" }, Values(output, "Toggle #column-show_check"));
        }

        // A date filter applied in Categories Edit ends the dates the chart steps through at the last one
        // that passes (the date field shows it); Apply keeps the filter in the chart's sheet.
        [Fact]
        public void DateFilterEndsTheChartDatesAndIsKept()
        {
            var output = Start(BarChartCategories("date.csv", "Data;Vendite\n01/01/2024;10\n02/02/2024;20\n03/03/2024;30\n").Concat(new[] {
                "set data-column_drop Data", "set column-abscissa_check true", "frames 30",
                "set data-column_drop Vendite", "set column-show_check true", "frames 30", "dump date-value_field",
                "set data-column_drop Data", "set filter_drop LESS", "set filter_field 15/02/2024", "click apply-filter_btn", "frames 60",
                "dump date-value_field", "click apply_btn", "frames 60" }).ToArray());

            Assert.Equal(new[] { "3/3/2024", "2/2/2024" }, Values(output, "TextField #date-value_field"));
            Assert.Equal("LESS", Rows("VENDITE")["LegendCategories[0].filterOperator"]);
            Assert.Equal("15/02/2024", Rows("VENDITE")["LegendCategories[0].filterValue"]);
        }

        // Every date of the column is read as day/month/year, as the first one is, so a day past 12 is kept.
        [Fact]
        public void LaterDatesAreReadDayFirst()
        {
            var output = Start(BarChartCategories("date.csv", "Data;Vendite\n01/01/2024;10\n13/02/2024;20\n20/03/2024;30\n").Concat(new[] {
                "set data-column_drop Data", "set column-abscissa_check true", "frames 30",
                "set data-column_drop Vendite", "set column-show_check true", "frames 30", "dump date-value_field" }).ToArray());

            Assert.Equal(new[] { "20/3/2024" }, Values(output, "TextField #date-value_field"));
        }

        // A date range filter with equality keeps both bound days and no day past the upper one, in either order.
        [Fact]
        public void DateRangeFilterKeepsItsBoundDays()
        {
            var output = Start(BarChartCategories("date.csv", "Data;Vendite\n01/01/2024;10\n02/01/2024;20\n03/01/2024;30\n").Concat(new[] {
                "set data-column_drop Data", "set column-abscissa_check true", "frames 30",
                "set data-column_drop Vendite", "set column-show_check true", "frames 30",
                "set data-column_drop Data", "set filter_drop BETWEEN__EQUAL", "set filter_field 01/01/2024&&02/01/2024", "click apply-filter_btn", "frames 60",
                "dump date-value_field", "set date-index_slider 0", "dump date-value_field",
                "set filter_field 03/01/2024&&02/01/2024", "click apply-filter_btn", "frames 60",
                "set date-index_slider 0", "dump date-value_field" }).ToArray());

            Assert.Equal(new[] { "2/1/2024", "1/1/2024", "2/1/2024" }, Values(output, "TextField #date-value_field"));
        }

        // Closing Categories Edit with a change asks to save it: "no" gives the chart back as it was, "yes" keeps it.
        [Fact]
        public void ClosingCategoriesAsksToSave()
        {
            string[] ChangeAndClose(string answer) => new[] { "set legend-title_field Titolo", "frames 5", "answer " + answer,
                "click CloseButton", "frames 60", "click chart-categories-btn", "frames 5", "dump legend-title_field" };
            var output = Start(BarChartCategories("vendite.csv", "Regione;Gennaio\nNord;10\n").Concat(ChangeAndClose("no")).Concat(ChangeAndClose("yes")).ToArray());

            Assert.Contains("Vuoi salvare le modifiche del grafico VENDITE?", output);
            Assert.Equal(new[] { "", "Titolo" }, Values(output, "TextField #legend-title_field"));
        }

        // Environment/Export of a scene whose table is named with a leading digit, its chart over a CSV link:
        // the package is written, and the open chart keeps its own link.
        [Fact]
        public void ExportTakesATableNamedWithADigitAndLeavesTheOpenChartsLink()
        {
            var studio = Path.Combine(folder, "Studio.xml");
            File.WriteAllText(studio, File.ReadAllText(studio).Replace("id=\"Studio\"", "id=\"2026\""));
            var output = Start(BarChartCategories("vendite.csv", "Regione;Gennaio\nNord;10\n").Concat(new[] { "click CloseButton", "frames 5",
                $"file {folder}", "click Environment", "click Export", "frames 20", "click chart-edit-btn", "frames 5", "dump data-link_field" }).ToArray());

            Assert.Contains($"Esportato il Data Package: \n{Path.Combine(folder, "Studio.ivepackage")}", output);
            Assert.Equal(new[] { Path.Combine(folder, "vendite.csv") }, Values(output, "TextField #data-link_field"));
        }

        // Chart Option's switch try goes from a chart to the next one in Chart/Show's order (charts, then carousels).
        [Fact]
        public void SwitchTryShowsTheNextChartBeforeTheCarousels()
        {
            var studio = XElement.Load(Path.Combine(folder, "Studio.xml"));
            studio.Descendants("Carousels").Single().Add(new XElement("carousel", new XAttribute("id", "Giostra"), new XElement("config", new XAttribute("index", "0"))));
            studio.Save(Path.Combine(folder, "Studio.xml"));
            var output = Start("frames 40", "click chart-add-btn", "frames 2", "set chart-name_field vendite", "click add-chart_btn", "frames 40",
                "set chart-name_field costi", "click add-chart_btn", "frames 40", "set chart-type_drop Carousel", "set select-carousel_drop Giostra", "click add-chart_btn", "frames 40",
                "click CloseButton", "click Chart", "frames 1", "click Show", "frames 1", "click VENDITE", "frames 60",
                "click opt-chart-btn", "frames 5", "click try-animation-switch_btn", "frames 60", "click CloseButton", "frames 5",
                "click chart-edit-btn", "frames 5", "dump name_field");

            Assert.Equal(new[] { "COSTI" }, Values(output, "TextField #name_field"));
        }
    }
}
