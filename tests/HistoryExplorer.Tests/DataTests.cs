/*
 * Writes test files with TestFiles, loads them through the "xml", "xlsx", "dir" and "new"
 * importers, and checks which items survive and what the import log says. Further tests cover how
 * a folder import handles an Excel file beside a same-named XML file, and that reload adds no
 * duplicates. They also check that saving under the temporary licence writes nothing, and that
 * items round-trip through XML, tab text and CSV. xUnit makes a new instance per test, so the
 * constructor sets German before every test.
 */
using System.IO;
using System.Linq;
using HistoryData;
using HistoryUtils;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class DataTests
    {
        // The asserted texts are German, whatever the machine's locale.
        public DataTests()
        {
            Config.Instance.Language = "de";
        }

        /// <summary>
        /// LoadData works on the static DataManager.Importer, so the importer is set first; it is
        /// then returned for the assertions.
        /// </summary>
        internal static Importer Load(string type, string resource)
        {
            DataManager.Importer = DataManager.GetImporter(type, resource);
            Assert.True(DataManager.LoadData());
            return DataManager.Importer;
        }

        [Fact]
        public void XmlImportKeepsValidItemsAndLogsTheOthers()
        {
            // Abraham has a calendar name that is no calendar. In Backwards, 1900 BC lies after
            // the end, 2000 BC. Broken has an unreadable namespace, and Moses is valid.
            string file = TestFiles.WriteXml(TestFiles.NewFolder(), "data.xml",
                TestFiles.Item("Abraham", "Patriarchs", TestFiles.Date("Start", "2000", "unknown")),
                TestFiles.Item("Backwards", "Patriarchs", TestFiles.Date("Start", "1900", "BeforeChrist"), TestFiles.Date("End", "2000", "BeforeChrist")),
                TestFiles.Item("Broken", "a.b]", TestFiles.Date("Start", "1800", "BeforeChrist")),
                TestFiles.Item("Moses", "Prophets", TestFiles.Date("Start", "1400", "BeforeChrist"), TestFiles.Date("End", "1300", "BeforeChrist")));

            Importer imp = Load("xml", file);

            // Only the valid items survive, in file order.
            Assert.Equal(new[] { "Abraham", "Moses" }, imp.Items.Select(i => i.Name));
            Assert.Contains("Zeile verworfen: Name: Backwards", imp.ImportLog);
            Assert.Contains("--- Das Startdatum liegt hinter dem Endedatum", imp.ImportLog);
            // The unreadable namespace is logged, and the items after it are still read.
            Assert.Contains("Zeile verworfen: Name: Broken", imp.ImportLog);
            // A calendar name that is no calendar keeps the default.
            Assert.Equal(BigDateTime.CalenderType.AfterChrist, imp.Items.getAt(0).Start.Calender);
        }

        [Theory]
        [InlineData("1.0")]
        [InlineData("2.0")]
        public void ExcelImportReadsBothFileFormats(string format)
        {
            // The 2.0 row has an extra column after each date year ("5.2300" after the start,
            // empty after the end), which moves the "vC" calendar columns one place right. "Ark"
            // is the description and the last 2 the level.
            string[] noah = format == "1.0"
                ? new[] { "Noah", "Flood", "2300", "vC", "", "2200", "vC", "", "Ark", "", "", "", "", "", "2" }
                : new[] { "Noah", "Flood", "2300", "5.2300", "vC", "", "2200", "", "vC", "", "Ark", "", "", "", "", "", "2" };
            // The second row's start "xyz" cannot be read, so the row is dropped and logged.
            string file = TestFiles.WriteXlsx(TestFiles.NewFolder(), "data.xlsx", format, noah, new[] { "Late", "Flood", "xyz" });

            Importer imp = Load("xlsx", file);

            Item item = imp.Items.Single();
            Assert.Equal("Excel test", imp.Information.Content);
            Assert.Equal("Flood", item.Namespace.FullName);
            Assert.Equal(BigDateTime.CalenderType.BeforeChrist, item.End.Calender);
            // With "vC" read as BeforeChrist, 2300 BC lies before 2200 BC.
            Assert.True(item.Start < item.End);
            Assert.Equal("Ark", item.Description);
            Assert.Equal(2, item.Level);
            // Only the 2.0 layout has a filled chart-start column.
            Assert.Equal(format == "2.0", item.DetailedChartStart != null);
            Assert.Contains("Das Startdatum kann nicht interpretiert werden.", imp.ImportLog);
        }

        [Fact]
        public void FolderImportSkipsExcelBesideSameNamedXml()
        {
            // a.xml and a.xlsx share a base name, while b.xlsx has no XML twin.
            string dir = TestFiles.NewFolder();
            TestFiles.WriteXml(dir, "a.xml", TestFiles.Item("FromXml", "A", TestFiles.Date("Start", "100")));
            TestFiles.WriteXlsx(dir, "a.xlsx", "1.0", new[] { "Shadowed", "A", "100" });
            TestFiles.WriteXlsx(dir, "b.xlsx", "1.0", new[] { "FromExcel", "B", "200" });

            Importer imp = Load("dir", dir);

            // The names are sorted so the check does not depend on file order.
            Assert.Equal(new[] { "FromExcel", "FromXml" }, imp.Items.Select(i => i.Name).OrderBy(n => n));
            Assert.Contains("a.xlsx Die XLS Datei wurde nicht importiert", imp.ImportLog);
            // One file importer for each file actually read: a.xml and b.xlsx.
            Assert.Equal(2, imp.FileImporters.Count);
        }

        [Fact]
        public void FolderReloadKeepsEachItemOnce()
        {
            string dir = TestFiles.NewFolder();
            TestFiles.WriteXml(dir, "a.xml", TestFiles.Item("One", "A", TestFiles.Date("Start", "100")), TestFiles.Item("Two", "A", TestFiles.Date("Start", "200")));
            Importer imp = Load("dir", dir);

            // Reloading the same importer must replace the items, not add them again, and must not
            // log a duplicate entry.
            imp.reload();

            Assert.Equal(2, imp.Items.getItemCount());
            Assert.Equal(2, imp.AllItems.Count);
            Assert.DoesNotContain("doppelter Eintrag", imp.ImportLog);
        }

        [Fact]
        public void NewCollectionTakesPastedItemsAndTheTrialSavesNothing()
        {
            // A "new" importer with no resource starts as a new collection.
            Importer imp = DataManager.GetImporter("new", null);
            Assert.True(imp.IsNew);
            // The pasted XML is converted with the importer's own meta information.
            foreach (Item i in StringXMLData.convertXMLStringToItems("<Items>" + TestFiles.Item("Pasted", "P", TestFiles.Date("Start", "30")) + "</Items>", imp.Information))
            {
                imp.addItem(i);
            }
            // Set by hand so the collection counts as modified before the save.
            imp.ListModification = true;
            string file = Path.Combine(TestFiles.NewFolder(), "saved.xml");

            // Under the temporary licence the save writes no file, and the items and the modified
            // flag stay as they were.
            new XmlData(imp, file).save();

            Assert.Equal("Pasted", imp.Items.Single().Name);
            Assert.True(imp.isModified());
            Assert.True(License.getLicense().IsTemporary);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ItemsConvertToXmlTextAndCsvAndBack()
        {
            // Exodus has an empty End element between Start and ChartStart, level 3, and a
            // description containing quotes.
            string xml = "<Items>" + TestFiles.Item("Exodus", "Prophets", TestFiles.Date("Start", "1400", "BeforeChrist") + "<End />" + TestFiles.Date("ChartStart", "5.1400", "BeforeChrist"), "", 3, "say \"go\"")
                + TestFiles.Item("Temple", "Kings", TestFiles.Date("Start", "960", "BeforeChrist"), TestFiles.Date("End", "950", "BeforeChrist")) + "</Items>";
            var items = StringXMLData.convertXMLStringToItems(xml, new ItemMetaInformation());
            Assert.Equal("5.1400", items[0].DetailedChartStart.Date);

            // Round trip: items to an XML string and back.
            var again = StringXMLData.convertXMLStringToItems(StringXMLData.convertToXMLString(items), new ItemMetaInformation());
            Assert.Equal(new[] { "Exodus", "Temple" }, again.Select(i => i.Name));
            // An event is written with an empty End; the ChartStart after it survives the round trip.
            Assert.Equal("5.1400", again[0].DetailedChartStart.Date);
            Assert.Equal(3, again[0].Level);

            // Tab text gives one CRLF-ended line per item with tab-separated fields, name first
            // and namespace second.
            string[] lines = StringXMLData.convertToString(items).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.Equal(new[] { "Temple", "Kings" }, lines[1].Split('\t').Take(2));
            // CSV quotes every field, separates fields with semicolons and doubles inner quotes.
            Assert.StartsWith("\"Exodus\";\"Prophets\";", StringXMLData.convertToCSVString(items));
            Assert.Contains("\"say \"\"go\"\"\"", StringXMLData.convertToCSVString(items));
        }
    }
}
