/*
 * Coordinates all updaters for one main form through a singleton that Init must create before any
 * other use. add queues an updater and starts a background thread. That thread asks each queued
 * updater for a newer version, collects the ones that have one in needUpdate, and then raises
 * UpdateInfo on the form's thread. update(type) downloads, installs and finalizes every pending
 * updater of one type in turn, and reports progress through UpdateProgressInfo and the Download*
 * properties. allUpdaters remembers every registered updater so that recheckForUpdate can queue
 * the ones still needed, and allUpdated records which updaters completed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Concurrent;

using HistoryUtils;

namespace HistoryExplorerUpdate
{
    public class UpdateManager
    {
        /**************** Singleton */

        public delegate void updateInfo(UpdateManager upman);
        
        private UpdateManager(Form mf)
        {
            form = mf;
        }

        private Form form;

        /// <summary>
        /// Must run before Instance is used, because Updater.download and NewsUpdater.install read
        /// Instance. Calling it again replaces the manager together with all of its registered
        /// updaters.
        /// </summary>
        public static void Init(Form mf)
        {
          instance = new UpdateManager(mf);
        }

        public static UpdateManager Instance
        {
            get { return instance; }
        }
        public Form MainForm {
            get { return form; }
        }
        private static UpdateManager instance;


        /**************** members */


        private Thread checkerThread;
        private IList<Updater> allUpdaters = new List<Updater>();
        private IList<Updater> allUpdated = new List<Updater>();
        private ConcurrentQueue<Updater> checkingVersions = new ConcurrentQueue<Updater>();
        private ConcurrentBag<Updater> needUpdate = new ConcurrentBag<Updater>();

        /// <summary>
        /// An updater already in allUpdaters is not added twice. An updater whose Url already has a
        /// pending update is not checked again, so needUpdate gets no duplicate. initUpdate runs
        /// before queueing, so the working folders are cleared before the check.
        /// </summary>
        public void add(Updater u)
        {
            if (!allUpdaters.Contains(u))
            {
                allUpdaters.Add(u);
            }
            if (!waitingForUpdate(u))
            {
                u.initUpdate();
                checkingVersions.Enqueue(u);
                // Only one checker thread is started. While it runs, new entries are picked up by
                // its dequeue loop.
                if (checkerThread == null)
                {
                    checkerThread = new Thread(checkForUpdates);
                    checkerThread.Start();
                }
            }
        }

        public void recheckForUpdate()
        {
            // Forgets completed updates and keeps only the updaters that are still Needed. Each of
            // those is queued again through add.
            allUpdated.Clear();

            IList<Updater> neededUpdaters = new List<Updater>();
            foreach (Updater updater in allUpdaters)
            {
                if (updater.Needed)
                {
                    neededUpdaters.Add(updater);
                }
            }
            allUpdaters = neededUpdaters;

            foreach (Updater updater in allUpdaters)
            {
                add(updater);
            }
        }

        public event updateInfo UpdateInfo;
        public event updateInfo UpdateProgressInfo;


        private void checkForUpdates()
        {
            try
            {
                Updater u = null;
                // Checks run one after another on this thread. A failed check returns false, so
                // that updater is simply skipped.
                while (checkingVersions.TryDequeue(out u))
                {
                    if (u.checkForUpdate())
                    {
                        needUpdate.Add(u);
                    }
                }

                // Cleared before firing, so a handler that calls add starts a fresh checker
                // thread.
                checkerThread = null;
                try
                {
                    invokeFire();
                }
                catch
                {
                    // gui not available. ignore
                }
            }
            finally
            {
                checkerThread = null;
            }
        }

        /// <summary>
        /// Matches by Url, so two updaters for the same server folder count as one.
        /// </summary>
        private Boolean waitingForUpdate(Updater u)
        {
            foreach (Updater updater in needUpdate)
            {
                if (updater.Url == u.Url)
                {
                    return true;
                }
            }
            return false;
        }

        private void fire(object sender, EventArgs e)
        {
            if (UpdateInfo != null)
            {
                UpdateInfo(this);
            }
        }

        private void fireProgress(object sender, EventArgs e)
        {
            if (UpdateProgressInfo != null)
            {
                UpdateProgressInfo(this);
            }
        }

        internal void invokeFire()
        {
            // Handlers always run on the main form's thread. From another thread, Invoke marshals
            // the call and waits for it to finish.
            if (Application.OpenForms[0].InvokeRequired)
            {
                form.Invoke((MethodInvoker)delegate { fire(null, null); });
            }
            else
            {
                fire(null, null);
            }
        }
        internal void invokeFireProgress()
        {
            if (Application.OpenForms[0].InvokeRequired)
            {
                form.Invoke((MethodInvoker)delegate { fireProgress(null, null); });
            }
            else
            {
                fireProgress(null, null);
            }
        }

        public Boolean updatesAvailable()
        {
            return needUpdate.Count > 0;
        }

        /// <summary>
        /// True when any pending updater has the given type.
        /// </summary>
        public Boolean updatesAvailable(String type)
        {
            foreach (Updater updater in needUpdate)
            {
                if (updater.Type == type)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when an updater of the given type has completed since the last recheckForUpdate.
        /// </summary>
        public Boolean updated(String type)
        {
            foreach (Updater updater in allUpdated)
            {
                if (updater.Type == type)
                {
                    return true;
                }
            }
            return false;
        }

        public void update(String type)
        {

            IList<Updater> notUpdateable = new List<Updater>();
            Updater u = null;

            // The first pass counts the pending updaters of this type, so the GUI can show "file n
            // of count" while they are processed.
            var downloadCount = 0;
            foreach (Updater updater in needUpdate)
            {
                if (updater.Type == type)                {
                    downloadCount++;
                }
            }
            resetDownloadProgressInfo();
            DownloadFileCount = downloadCount;
            invokeFireProgress();

            downloadCount = 0;
            // TryTake empties the bag. Updaters of other types are set aside and added back at the
            // end, so update("data") leaves "software" and "news" pending. A failed updater is not
            // added back; it shows a message, runs updateFailed, and waits for the next check.
            while (needUpdate.TryTake(out u))
            {
                if (u.Type == type)
                {
                    try {
                        downloadCount++;
                        DownloadFileCurrent = downloadCount;
                        invokeFireProgress();
                        u.download();
                        u.install();
                        u.finalizeUpdate();
                        if (!allUpdated.Contains(u)) {
                            allUpdated.Add(u);
                        }
                    }
                    catch
                    {
                        MessageBox.Show(Config.Instance.Translator.translate("UpdateFailed1", "Aktualisierung von") + " " + u.Name + " " + Config.Instance.Translator.translate("UpdateFailed2", "ist fehlgeschlagen"));
                        u.updateFailed();

                    }


                }
                else { 
                    notUpdateable.Add(u);
                }
            
            }
            foreach (Updater updater in notUpdateable)
            {
                needUpdate.Add(updater);
            }
            try
            {
                invokeFire();
            }
            catch
            {
                // gui not available. ignore
            }
        }



        public static void terminateProcess()
        {
            Application.Exit();
        }

        // additional needed info for gui


        public Int64 DownloadProgressFile { get; internal set; }
        public Int64 DownloadFileSize { get; internal set; }

        public Int32 DownloadFileCount { get; internal set; }
        public Int32 DownloadFileCurrent { get; internal set; }
        /// <summary>
        /// For example, 512 of 2048 bytes gives 25. A size of 0 gives 0 instead of dividing by
        /// zero.
        /// </summary>
        public Int32 DownloadFileProgressPercent { 
            get {
                if (DownloadFileSize == 0) {
                    return 0;
                }
                return (Int32)(100 * DownloadProgressFile / DownloadFileSize);
            } 
        }
        /// <summary>
        /// Called at the start of each update(type) run, so the progress values from an earlier run
        /// do not carry over.
        /// </summary>
        public void resetDownloadProgressInfo() {
            DownloadFileCount = 0;
            DownloadFileCurrent = 0;
            DownloadFileSize = 0;
            DownloadProgressFile = 0;
        }

    }
}
