/*
 * Turns item lists into XML, tab-separated text or semicolon-separated text, and reads items back
 * from an XML string. XmlData does the actual XML reading and writing.
 */
namespace HistoryData {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Xml;
    using HistoryUtils;

    /// <summary>
    /// class to Read and write items to Strings
    /// </summary>
    public class StringXMLData {

        public static string convertToXMLString(IList<Item> items) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Line breaks inside values are written as character references so that they survive a
            // round trip, and the indentation itself uses CRLF.
            settings.NewLineHandling = NewLineHandling.Entitize;
            settings.NewLineChars = "\r\n";
            StringWriter sw = new StringWriter();
            XmlWriter writer = XmlWriter.Create(sw, settings);
            XmlData.writeItemsToXml(writer, items);
            // Closing flushes the writer into the StringWriter, so sw holds the full text only
            // after this call.
            writer.Close();
            return sw.ToString();
        }

        /// <summary>
        /// Writes one line per item, with fields separated by tabs and each line ended by CRLF. A
        /// null namespace, start or end leaves its field empty, and values are written without
        /// escaping.
        /// </summary>
        public static string convertToString(IList<Item> items) {
            TextWriter output = new StringWriter();
            foreach (Item i in items) {
                output.Write(i.Name);
                output.Write('\t');
                if (i.Namespace != null) {
                    output.Write(i.Namespace.FullName);
                }
                output.Write('\t');
                if (i.Start != null) {
                    output.Write(i.Start.DisplayText);
                }
                output.Write('\t');
                if (i.End != null) {
                    output.Write(i.End.DisplayText);
                }
                output.Write('\t');
                output.Write(i.Description);
                output.Write('\t');
                output.Write(i.Links);
                output.Write('\t');
                output.Write(i.Bibliography);
                output.Write('\t');
                output.Write(i.Bibletexts);
                output.Write('\t');
                output.Write(i.Author);
                output.Write('\t');
                output.Write(i.Level);
                output.Write('\t');
                output.Write(i.Group);
                output.Write('\t');
                output.Write(i.Image);
                output.Write("\r\n");
            }
            output.Close();
            return output.ToString() ?? "";
        }

        /// <summary>
        /// Uses the same twelve fields as convertToString, separated by semicolons. Every value
        /// passes through writeCSV, except that a null namespace, start or end leaves the field
        /// completely empty rather than "".
        /// </summary>
        public static string convertToCSVString(IList<Item> items) {
            TextWriter output = new StringWriter();
            foreach (Item i in items) {
                writeCSV(output, i.Name); output.Write(';');
                if (i.Namespace != null) {
                    writeCSV(output, i.Namespace.FullName);
                }
                output.Write(';');
                if (i.Start != null) {
                    writeCSV(output, i.Start.DisplayText);
                }
                output.Write(';');
                if (i.End != null) {
                    writeCSV(output, i.End.DisplayText);
                }
                output.Write(';');
                writeCSV(output, i.Description);
                output.Write(';');
                writeCSV(output, i.Links);
                output.Write(';');
                writeCSV(output, i.Bibliography);
                output.Write(';');
                writeCSV(output, i.Bibletexts);
                output.Write(';');
                writeCSV(output, i.Author);
                output.Write(';');
                writeCSV(output, i.Level.ToString());
                output.Write(';');
                writeCSV(output, i.Group);
                output.Write(';');
                writeCSV(output, i.Image);
                output.Write("\r\n");
            }
            output.Close();
            return output.ToString();
        }

        /// <summary>
        /// Wraps the value in quotes, turns CRLF into LF and doubles inner quotes, so He said "hi"
        /// becomes "He said ""hi""". A null value gives "".
        /// </summary>
        private static void writeCSV(TextWriter tw, string s) {
            tw.Write("\"");
            if (s != null) {
                tw.Write(s.Replace("\r\n", "\n").Replace("\"", "\"\""));
            }
            tw.Write("\"");
        }

        public static IList<Item> convertXMLStringToItems(string xml, ItemMetaInformation imi) {
            // Any failure while parsing makes the method return null instead of throwing, so
            // callers must test for null.
            try {
                StringReader sr = new StringReader(xml);
                XmlTextReader xReader = new XmlTextReader(sr);
                // With no resolver, external resources referenced by the document are not loaded.
                xReader.XmlResolver = null;
                return XmlData.readItemsfromXml(xReader, imi);
            } catch {
                // do nothing further
            }
            return null;
        }
    }
}
