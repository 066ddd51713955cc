/*
 * Groups the spreadsheet and XML data files that sit directly in one folder into child importers
 * and drives them as one unit. The constructor scans the folder once. It creates an XmlData
 * importer for each .xml file, and an XlsxImporter for each .xls, .xlsx or .xlsm file when the
 * spreadsheet interface is available and no .xml file with the same base name sits beside it. The
 * lifecycle calls beforeImport, import, afterImport, rebuildLists, reload and close are passed on
 * to the children. The calendar-date status is then merged from the children's flags and texts.
 */
using System;
using System.Collections.Generic;
using System.IO;

using HistoryUtils;

namespace HistoryData
{
    public class DirectoryImporter : Importer
    {
        /// <summary>
        /// Folder path given to the constructor; Resource and WorkingDirectory both return it.
        /// </summary>
        private string directory;
        /// <summary>
        /// Child importers in discovery order. beforeImport replaces this list with the children
        /// that opened without an exception, so later calls no longer reach the others.
        /// </summary>
        private IList<Importer> importers = new List<Importer>();

        public DirectoryImporter(String dir)
        {
            directory = dir;
            Information.Resource = dir;
            // The group is marked read-only when Config reports the folder as lying on a CD-ROM.
            IsReadOnly = Config.PathIsOnCDROM(dir);
            // The folder is scanned only here; rebuildLists and reload work on the existing child
            // list and do not look at the folder again.
            loadImporters();
        }

        private void loadImporters()
        {
            //suche in diesem Verzeichnis alle xls und xml Dateien und erstelle für diese einen Importer

            if (Directory.Exists(directory))
            {
                // GetFiles without a pattern returns only the files at the top level, so
                // subfolders are not searched.
                string[] files = Directory.GetFiles(directory);
                foreach (string file in files)
                {
                    // Lower-casing makes the match case-insensitive, so .XLSX or .Xml are accepted
                    // as well.
                    string extension = Path.GetExtension(file).ToLower();
                    if (extension == ".xls" || extension == ".xlsx" || extension == ".xlsm")
                    {
                        // When the spreadsheet interface is unavailable, spreadsheets are passed
                        // over without any log entry.
                        if (XlsxImporter.XlsxInterfaceAvailable)
                        {
                            bool add = true;

                            // An XML file with the same base name takes priority: data.xlsx is
                            // skipped and logged when data.xml exists in the same folder.
                            if (File.Exists(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".xml")))
                            {
                                logImport(file + " " + Config.Instance.Translator.translate("FileSkipped", "Die XLS Datei wurde nicht importiert, da eine gleichnamige XML Datei gefunden wurde."));
                                add = false;
                            }

                            if (!add)
                                continue;

                            Importer importer = new XlsxImporter(file);
                            // Each child is linked to this group through GroupImporter before it
                            // is stored.
                            importer.GroupImporter = this;
                            importers.Add(importer);
                        }
                    }
                    else if (extension == ".xml")
                    {
                        // XML files are added without the interface check that spreadsheets need.
                        Importer importer = new XmlData(file);
                        importer.GroupImporter = this;
                        importers.Add(importer);
                    }
                }
            }
        }

        public override bool CanImport
        {
            // Importable while the folder exists, whether or not any child files were found.
            get { return Directory.Exists(directory); }
        }


        /// <summary>
        /// The base runs first, then every child is opened. The catch swallows any failure without
        /// logging it, and a child that throws is left out of the new list.
        /// </summary>
        public override void beforeImport()
        {
            base.beforeImport();
            IList<Importer> openedImporters = new List<Importer>();
            //prüfe zunächst, alle Dateien geöffnet werden können
            foreach(Importer importer in importers)
            {
                try
                {
                    importer.beforeImport();
                    openedImporters.Add(importer);
                }
                catch
                { 
                    //Datei geöffnet, kann nicht bearbeitet werden
                }
            }
            importers = openedImporters;
        }

        /// <summary>
        /// Nothing happens when License reports an invalid license. Otherwise each child imports in
        /// turn, and exceptions are ignored so one bad file does not stop the rest. Then the
        /// calendar status is merged and the AllItems count is logged.
        /// </summary>
        public override void import()
        {
            if (License.getLicense().IsValid)
            {
                    foreach (Importer importer in importers)
                    {
                        try
                        {
                            importer.import();
                        }
                        catch
                        {
                        }
                    }
                      
                    checkCalenderDates();
                    logImport(Config.Instance.Translator.translate("ReadSuccess", "erfolgreich gelesen") + " " + AllItems.Count);
                
            }
        }

        /// <summary>
        /// Children are finished before base.afterImport runs, the reverse of beforeImport where
        /// the base goes first. Child exceptions are ignored.
        /// </summary>
        public override void afterImport()
        {
            foreach (Importer importer in importers)
            {
                try
                {
                    importer.afterImport();
                }
                catch
                { }
            }
            base.afterImport();
        }

        /// <summary>
        /// Recomputes the status from scratch. It starts as OK with empty info, and each child that
        /// is not OK clears the flag and adds its text; children with texts A and B give A, CRLF,
        /// B. The translated hint is appended and logged only when the status is not OK and this
        /// group has no GroupImporter, so a nested group leaves the hint to the topmost one.
        /// </summary>
        protected override void checkCalenderDates()
        {
            CalenderDatesOK = true;
            CalanderDatesMissMatchInfo = "";
            foreach (Importer importer in importers)
            {
                if (!importer.CalenderDatesOK)
                {
                    CalenderDatesOK = false;
                    if (CalanderDatesMissMatchInfo != "") CalanderDatesMissMatchInfo += "\r\n";
                    CalanderDatesMissMatchInfo += importer.CalanderDatesMissMatchInfo;
                }
            }
            if (!CalenderDatesOK && GroupImporter==null)
            {
                // logge dieses nur einmal.... am besten am höchsten Punkt
                String info = Config.Instance.Translator.translate("CalanderDatesMissMatchHint", "Passen Sie ggf. die Einstellungen in den Optionen oder den Datenfiles an.");
                CalanderDatesMissMatchInfo += "\r\n" + info;
                logImport(info);
            }
        }

        public override string Type
        {
            get { return "dir"; }
        }
        public override string Resource
        {
            get { return directory; }
        }
        public override string ResourceForDisplayLong
        {
            get
            {
                // Builds a Folder header, the shortened folder path, a blank line and a Files
                // header, then one CRLF-separated line per child with its short resource.
                String ret = "--- " + Config.Instance.Translator.translate("Folder", "Ordner") + " ---" + "\r\n" + ResourceForDisplayShort + "\r\n\r\n--- "
                                 + Config.Instance.Translator.translate("Files", "Dateien") + " ---";
                foreach (Importer importer in importers)
                {
                    ret += "\r\n" + importer.ResourceForDisplayShort;
                }
                return ret;
            }
        }
        public override string ResourceForDisplayShort
        {
            get
            {
                String s = Resource;
                // HEConvert shortens paths longer than 43 characters to that width; a null or
                // shorter path is returned unchanged.
                if (s != null && s.Length > 43) return HEConvert.ConvertToShortPath(s, 43);
                return s;
            }
        }


        public override IList<Importer> FileImporters
        {
            // Returns the same list object that the lifecycle calls iterate, not a copy.
            get { return importers; }
        }

        /// <summary>
        /// This group's lists are cleared with resetLists(true) before the children rebuild theirs.
        /// The calendar status is recomputed last so that it reads the children's current flags.
        /// </summary>
        public override void rebuildLists()
        {
            resetLists(true);
            foreach (Importer importer in importers)
            {
                importer.rebuildLists();
            }
            if (Resource != null)
            {
                logImport(Config.Instance.Translator.translate("ReadSuccess", "erfolgreich gelesen") + " " + AllItems.Count);
            }
            checkCalenderDates();
        }

        /// <summary>
        /// Same order as rebuildLists, but the children are reloaded and no count is logged.
        /// </summary>
        public override void reload()
        {
            resetLists(true);
            foreach (Importer importer in importers)
            {
                importer.reload();
            }
            checkCalenderDates();
        }

        public override string WorkingDirectory
        {
            get { return Resource; }
        }

        public void RemoveImporter(Importer importer)
        {
            // List.Remove leaves the list unchanged when the importer is not in it.
            importers.Remove(importer);
        }

        /// <summary>
        /// Only XmlData children can be added here. An importer that already has a GroupImporter
        /// keeps it, and an importer already in the list is added a second time.
        /// </summary>
        public void AddImporter(XmlData importer)
        {
            if (importer.GroupImporter == null) importer.GroupImporter = this;
            importers.Add(importer);
        }

        public override bool IsGroupImporter
        {
            get { return true; }
        }

        /// <summary>
        /// True as soon as one child reports a modification; an empty group reports false.
        /// </summary>
        public override bool isModified()
        {
            foreach (Importer importer in importers)
            {
                if (importer.isModified()) return true;
            }
            return false;
        }

        /// <summary>
        /// The base is closed first, then each child through FileImporters, which is the importers
        /// list itself.
        /// </summary>
        public override void close()
        {
            base.close();
            foreach (Importer f in FileImporters)
            {
                f.close();
            }

        }

    }
}
