/*
 * Keeps one local data file current by fetching a zipped replacement from a server folder named
 * after that file and unpacking it next to the file. The constructor builds the server folder from
 * the file name. download saves the zip into a "download" folder beside the file. install first
 * moves the current file into a "backup" folder and then unpacks the zip into the file's folder,
 * and both steps retry up to five times. initUpdate, finalizeUpdate and updateFailed all call
 * cleanUp, so each update starts and ends with no working folders left over.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Concurrent;

using ICSharpCode.SharpZipLib.Zip;
using HistoryUtils;
using System.Threading;

namespace HistoryExplorerUpdate
{
    public class DataUpdater : Updater
    {
        private String filename;

        /// <summary>
        /// The server folder uses the file name without its extension, in lower case. For example,
        /// "C:\data\Rome.xlsx" with base url U checks U + "/download/historydata/rome/".
        /// </summary>
        public DataUpdater(String fullfilename, Version v, String url) :
            base(v, url + "/download/historydata/" + Path.GetFileNameWithoutExtension(fullfilename).ToLower() + "/") {
            this.filename = fullfilename;
        }

        /// <summary>
        /// Maps "Report.XLS" to "xlsx", and any other extension to its lower-case text without the
        /// dot, for example ".CSV" to "csv".
        /// </summary>
        private static String GetExtension(String fullfilename) {
            String extension = Path.GetExtension(fullfilename).ToLower().Replace(".", "");
            if (extension == "xls") {
                extension = "xlsx";
            }
            return extension;
        }
        
        public override void install()
        {

            // The backup runs once, before the retry loop, so retries only repeat the unpacking.
            backUpFile();

            // Allows up to five attempts. Each failure sleeps five seconds, and the fifth failure
            // rethrows the last exception after a total of 25 seconds of waiting. On success the
            // counter is set to 0 to leave the loop.
            var counter = 5;
            while (counter > 0){
                try {
                    installInternal();
                    counter = 0;
                } catch {
                    counter--;
                    Thread.Sleep(5000);
                    if (counter == 0) {
                        throw;
                    }

                }                
            }   
          
        }

        private void installInternal()
        {
            String downloaddir = Path.Combine(Path.GetDirectoryName(this.filename), "download");
            // The zip name is the full file name in lower case plus ".zip". For example,
            // "Rome.xlsx" becomes "download\rome.xlsx.zip", which is the same path that download()
            // writes to.
            String zipfile = Path.Combine(downloaddir, Path.GetFileName(this.filename).ToLower() + ".zip");

            // Entries are unpacked into the data file's own folder, so an entry with the file's
            // name takes the place of the file that was just moved to backup.
            unzip(zipfile, Path.GetDirectoryName(filename));
        }

        public void backUpFile() {
            var counter = 5;
            while (counter > 0) {
                try {
                    backUpFileInternal();
                    counter = 0;
                } catch {
                    counter--;
                    Thread.Sleep(5000);
                    if (counter == 0) {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Returns without doing anything when the file does not exist yet, for example on a first
        /// install.
        /// </summary>
        private void backUpFileInternal() {
            if (!File.Exists(this.filename)) {
                return;
            }

            String backupdir = Path.Combine(Path.GetDirectoryName(this.filename), "backup");

            if (!Directory.Exists(backupdir)) {
                Directory.CreateDirectory(backupdir);
            }
            String backupfile = Path.Combine(backupdir, Path.GetFileName(this.filename));
            int count = 0;
            // dont want to override a backup file
            while (File.Exists(backupfile)) { 
                // The first name collision tries "name-0.ext", then "name-1.ext", and so on until
                // a free name is found.
                backupfile = Path.Combine(backupdir, Path.GetFileNameWithoutExtension(this.filename) + "-" + count + Path.GetExtension(this.filename));
                count ++;
            }

            // Moving the file rather than copying it leaves the original path empty for unzip to
            // fill.
            File.Move(this.filename, backupfile);
        }
        public override void download()
        {
            String downloaddir = Path.Combine(Path.GetDirectoryName(this.filename), "download");
            String zipfile = Path.Combine(downloaddir, Path.GetFileName(this.filename).ToLower() + ".zip");

            if (!Directory.Exists(downloaddir))
            {
                Directory.CreateDirectory(downloaddir);
            }

            // The remote name is FileName in lower case, so "Rome.xlsx" is fetched as Url +
            // "rome.xlsx.zip". Updater.download uses FileMode.CreateNew, and initUpdate's cleanUp
            // removes any old download folder beforehand.
            download(Url + this.FileName.ToLower() + ".zip", zipfile);
        }

        public override String Type
        {
            get { return UpdaterType; }
        }

        public override String Name
        {
            get { return "datafile.xslx"; }
        }
        public String FileName
        {
            get { return Path.GetFileName(filename); }
        }
        public String FullFileName
        {
            get { return filename; }
        }

        public static String UpdaterType
        {
            get { return "data"; }
        }

        /// <summary>
        /// Exceptions during deletion are swallowed, so cleanup never interrupts the update
        /// sequence.
        /// </summary>
        public override void cleanUp()  
        {
            try
            {
                String installdir = Path.Combine(Path.GetDirectoryName(this.filename), "install");
                String downloaddir = Path.Combine(Path.GetDirectoryName(this.filename), "download");
                if (Directory.Exists(installdir))
                {
                    deleteDirectory(installdir);
                }
                if (Directory.Exists(downloaddir))
                {
                    deleteDirectory(downloaddir);
                }
            }
            catch
            {
            }
        }
        public override void initUpdate() {
            cleanUp();
        }

        public override void finalizeUpdate() {
            cleanUp();
        }

        public override void updateFailed() {
            cleanUp();
        }



        /// <summary>
        /// Clears Needed, so the next recheckForUpdate drops this updater from the manager's list.
        /// </summary>
        public void Importer_Closed(Object imp) {
            this.Needed = false;
        }
    }
}
