/*
 * Base class for everything the update manager can refresh. A subclass supplies Type, Name,
 * download and install. The base supplies the version check, which reads a version string from
 * buildUrl (by default urlbase + "version.txt") and compares it with Version. It also provides
 * helpers that download a URL to a file with progress reports, unpack a zip and delete a folder
 * tree. The manager calls initUpdate, then checkForUpdate, then download, install and
 * finalizeUpdate, or updateFailed when a step throws.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

using ICSharpCode.SharpZipLib.Zip;


namespace HistoryExplorerUpdate
{
    public abstract class Updater
    {
        protected Updater(Version v, String u)
        {
            Version = v;
            urlbase = u;
            // Needed starts as true, and the manager keeps an updater on recheck only while it
            // stays true.
            Needed = true;
        }

        public abstract String Type { get; }
        public abstract String Name { get; }
        public Boolean Needed { get; set;}
        public abstract void download();
        public abstract void install();

        private Version newVersion;
        private String urlbase;

        /// <summary>
        /// Acts on the thread that is currently inside a version request. That thread is tracked in
        /// the static myThread, which is reset to null once the response has been read.
        /// </summary>
        public static void Abort()
        {
            if (myThread != null)
            {
                myThread.Abort();
            }
        }
        private static Thread myThread;

        public Version Version { get; set; }
        public Version NewVersion { get { return newVersion; } }
        public String Url { get { return urlbase; } }
        
        /// <summary>
        /// Every request in this class and in its subclasses is created here, so an override
        /// changes version checks and downloads alike.
        /// </summary>
        protected virtual WebRequest createWebrequest(String url)
        {
            return WebRequest.Create(url);
        }
        
        /// <summary>
        /// Returns true only when the server version is strictly greater. For example, server "1.2"
        /// against current 1.1 gives true, and "1.1" against 1.1 gives false. A network error or
        /// unparsable text gives false, and leaves NewVersion as it was.
        /// </summary>
        internal virtual Boolean checkForUpdate()
        {
            try
            {
                myThread = Thread.CurrentThread;
                WebRequest request = createWebrequest(buildUrl());
                String versionText;
                using (WebResponse response = request.GetResponse())
                using (TextReader reader = new StreamReader(response.GetResponseStream()))
                {
                    versionText = reader.ReadToEnd();
                    myThread = null;
                }
                // Trim removes surrounding whitespace such as a trailing newline, which Version
                // would otherwise reject.
                newVersion = new Version(versionText.Trim());

                if (newVersion.CompareTo(Version) > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        protected virtual String buildUrl()
        {
            return urlbase + "version.txt";
        }

        /// <summary>
        /// FileMode.CreateNew throws if saveTo already exists, so callers clear their download
        /// folder first. DownloadFileSize is set from ContentLength, and DownloadProgressFile is
        /// updated after every chunk of up to 2048 bytes.
        /// </summary>
        protected void download(String url, String saveTo)
        {
            WebRequest request = createWebrequest(url);
            using (WebResponse response = request.GetResponse())
            {
                Stream inputstream = response.GetResponseStream();

                using (FileStream writer = new FileStream(saveTo, FileMode.CreateNew))
                {
                    Byte[] buffer = new Byte[2048];
                    Int64 read = 0;
                    UpdateManager.Instance.DownloadFileSize = response.ContentLength;
                    UpdateManager.Instance.invokeFireProgress();
                    // Without a content length (-1) the stream is read to its end.
                    while (response.ContentLength < 0 || response.ContentLength > read)
                    {
                        int size = inputstream.Read(buffer, 0, 2048);
                        // A zero-length read means the stream has ended. With an unknown length
                        // this is normal completion. With a known length that has not been
                        // reached, the file is closed and an IOException is raised, which update
                        // reports as a failed update.
                        if (size == 0)
                        {
                            if (response.ContentLength < 0)
                            {
                                break;
                            }
                            writer.Close();
                            response.Close();
                            throw new IOException("Download incomplete");
                        }
                        read += size;
                        writer.Write(buffer, 0, size);    
                        UpdateManager.Instance.DownloadProgressFile = read;
                        UpdateManager.Instance.invokeFireProgress();
    
                    }
                    writer.Close();

                    response.Close();
                }
            }
        }

        public virtual void cleanUp()
        {
        }

        /// <summary>
        /// Directory entries are skipped, and folders are created from each file's path instead.
        /// Backslashes in entry names become the platform separator, and existing files are
        /// overwritten by File.Create.
        /// </summary>
        protected void unzip(String zipfile, String targetdir)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(zipfile);
                zf = new ZipFile(fs);
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        // Ignore directories
                        continue;
                    }
                    String entryFileName = zipEntry.Name;
                    entryFileName = entryFileName.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                    // The unpacked length is available in the zipEntry.Size property.

                    Byte[] buffer = new Byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    String fullZipToPath = Path.Combine(targetdir, entryFileName);
                    String directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }

        }

        public virtual void initUpdate(){
        }

        public virtual void finalizeUpdate(){
        }

        public virtual void updateFailed()
        {
        }
        /// <summary>
        /// Deletes the files first, then each subfolder recursively, then the folder itself,
        /// because Directory.Delete without recursion needs an empty folder.
        /// </summary>
        protected void deleteDirectory(String path) {
            foreach (String file in Directory.GetFiles(path)) {
                File.Delete(file);
            }
            foreach (String dir in Directory.GetDirectories(path)) {
                deleteDirectory(dir);
            }
            Directory.Delete(path);
        }
  
    }
}
