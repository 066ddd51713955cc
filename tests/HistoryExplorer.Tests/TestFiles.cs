/*
 * Builds the inputs the import tests read: fresh temporary folders, XML history collections
 * assembled by string concatenation, and minimal xlsx workbooks zipped from hand-written
 * SpreadsheetML parts. Date output nests inside Item as its start or end element, and Item strings
 * go into WriteXml, which wraps them in the collection root after a fixed information block.
 * WriteXlsx lays the collection data and item rows out as lists of string rows, and Sheet turns
 * each list into a worksheet of inline-string cells. The assembly attribute runs all test classes
 * one after another, so tests that change shared singletons such as Config.Instance never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// Writes the data files the tests import: XML collections and xlsx workbooks.
    /// </summary>
    public static class TestFiles
    {
        public static string NewFolder()
        {
            // The GUID in "N" format (32 hex digits, no hyphens) gives each call its own folder,
            // so tests never see each other's files; nothing here deletes the folder afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "he-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Date(string element, string date, string calender = "AfterChrist")
        {
            // Values are inserted without escaping, so date and calendar texts must not contain
            // XML markup characters; the reliability is always Exact.
            return "<" + element + "><Date>" + date + "</Date><Calender>" + calender + "</Calender><Reliability>Exact</Reliability></" + element + ">";
        }

        public static string Item(string name, string ns, string start, string end = null, int level = 1, string description = "")
        {
            // A null end becomes an empty End element; level is written as its decimal text, while
            // name, namespace and description go in unescaped.
            return "<Item><Name>" + name + "</Name><Namespace>" + ns + "</Namespace>" + start + (end ?? "<End />")
                + "<Description>" + description + "</Description><Links /><Bibliography /><Bibletexts /><Author /><Level>" + level + "</Level><Group /></Item>";
        }

        public static string WriteXml(string dir, string file, params string[] items)
        {
            string path = Path.Combine(dir, file);
            // The item strings are concatenated in the given order inside Items, so calling with
            // no items writes a collection with an empty Items element.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><HistoryData><Information><Content>Test</Content><Publisher /><YearCreation /><YearReturn />"
                + "<License /><Version>1.0</Version><DownloadBase /><Language>de</Language></Information><Items>" + string.Concat(items) + "</Items></HistoryData>");
            return path;
        }

        /// <summary>
        /// A workbook of two sheets as XlsxImporter reads it: the collection data in column B of
        /// sheet 1 (row 11 the file format), the items from row 2 of sheet 2.
        /// </summary>
        public static string WriteXlsx(string dir, string file, string format, params string[][] itemRows)
        {
            // Row 1 of sheet 1 holds the root name and row 2 stays empty; the loop then fills rows
            // 3 to 11 in column B, so "2.1" lands in B8 and the ninth value, format, in B11.
            var info = new List<string[]> { new[] { "HistoryData" }, new string[0] };
            foreach (string value in new[] { "Excel test", "", "", "", "", "2.1", "", "de", format })
            {
                info.Add(new[] { "", value });
            }
            // Row 1 of sheet 2 is a header row, so the given item rows start at row 2; each inner
            // array is one row, its n-th string going to the n-th column from A.
            var items = new List<string[]> { new[] { "Name", "Namespace", "Start" } };
            items.AddRange(itemRows);
            string path = Path.Combine(dir, file);
            // Disposing the archive writes the zip directory and closes the file stream it owns,
            // which happens before the path is returned.
            using (ZipArchive zip = ZipFile(path))
            {
                // The package parts chain together: content types, root relationships pointing at
                // the workbook, the workbook naming the two sheets, and its relationships mapping
                // rId1 and rId2 to sheet1.xml and sheet2.xml.
                Entry(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/></Types>");
                Entry(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" "
                    + "Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Entry(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                    + "<sheets><sheet name=\"Info\" sheetId=\"1\" r:id=\"rId1\"/><sheet name=\"Items\" sheetId=\"2\" r:id=\"rId2\"/></sheets></workbook>");
                Entry(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
                    + "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet2.xml\"/></Relationships>");
                Entry(zip, "xl/worksheets/sheet1.xml", Sheet(info));
                Entry(zip, "xl/worksheets/sheet2.xml", Sheet(items));
            }
            return path;
        }

        private static ZipArchive ZipFile(string path)
        {
            // FileMode.Create overwrites an existing file of the same name.
            return new ZipArchive(new FileStream(path, FileMode.Create), ZipArchiveMode.Create);
        }

        private static void Entry(ZipArchive zip, string name, string text)
        {
            // UTF8Encoding(false) writes no byte order mark; disposing the writer closes the entry
            // stream, which must happen before the next entry can be created in Create mode.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        private static string Sheet(List<string[]> rows)
        {
            var sb = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            // Row numbers in the sheet are 1-based, so list index r becomes row r + 1.
            for (int r = 0; r < rows.Count; r++)
            {
                sb.Append("<row r=\"" + (r + 1) + "\">");
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Empty strings produce no cell at all, which leaves gaps such as column A of
                    // the info rows.
                    if (rows[r][c] != "")
                    {
                        // The column letter is 'A' plus the column index, so only the first 26
                        // columns get single letters; the text is XML-escaped and stored inline,
                        // so no shared-strings part is needed.
                        sb.Append("<c r=\"" + (char)('A' + c) + (r + 1) + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(rows[r][c]) + "</t></is></c>");
                    }
                }
                sb.Append("</row>");
            }
            return sb.Append("</sheetData></worksheet>").ToString();
        }
    }
}
