/*
 * Updates the application itself in one of two ways, chosen once at construction. If
 * "installed.txt" sits beside the executing assembly, it downloads the MSI installer into the
 * local app-data "download" folder and starts it. Otherwise it downloads a zip beside the
 * executable, unpacks it into an "install" folder and runs install.cmd from there. In both cases
 * the user is told the program will restart and the application then exits, which is why
 * finalizeUpdate leaves the folders in place. initUpdate and updateFailed remove only the working
 * folders of the chosen mode.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;


using ICSharpCode.SharpZipLib.Zip;
using HistoryUtils;





namespace HistoryExplorerUpdate
{
    public class SoftwareUpdater : Updater
    {
        public SoftwareUpdater(Version v, String u):
            base(v, u + "/download/historyexplorer/") {

                // Only the existence of installed.txt is checked; its contents are never read.
                String installedfile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "installed.txt");
                this.useInstaller = File.Exists(installedfile);
        }

        public override void install()
        {
            // wenn mit installer installed, dann auch mit dem installer updaten
            if (this.useInstaller) {

                String appdatadir = Config.Instance.LocalAppData;
                String downloaddir = Path.Combine(appdatadir, "download");
                String installerfile = Path.Combine(downloaddir, "HistoryExplorerInstaller.msi");

                // The German text is the default that is passed to the translator with the key
                // "UpdateRestart".
                MessageBox.Show(Config.Instance.Translator.translate("UpdateRestart", "Der HistoryExplorer wird zur Aktualisierung neu gestartet."));

                var startInfo = new ProcessStartInfo(installerfile);
                startInfo.WorkingDirectory = downloaddir;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Process.Start returns without waiting, so the installer runs while this program
                // shuts down through terminateProcess.
                Process.Start(startInfo);            
            }
            // sonst per Script
            else {
                String executingdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                String downloaddir = Path.Combine(executingdir, "download");
                String installdir = Path.Combine(executingdir, "install");
                String zipfile = Path.Combine(downloaddir, "historyexplorer.zip");



                if (!Directory.Exists(installdir))
                {
                    Directory.CreateDirectory(installdir);
                }

                // Unpacking uses File.Create, so files that are already in the install folder are
                // overwritten.
                unzip(zipfile, installdir);

                MessageBox.Show(Config.Instance.Translator.translate("UpdateRestart", "Der HistoryExplorer wird zur Aktualisierung neu gestartet."));
                // The script comes from the unpacked zip. It runs minimized with the install
                // folder as its working directory, so relative paths in it resolve there.
                var startInfo = new ProcessStartInfo(Path.Combine(installdir, "install.cmd"));
                startInfo.WorkingDirectory = installdir;
                startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                Process.Start(startInfo);
            }
            // Reached in both modes, after the installer or the script has been started.
            UpdateManager.terminateProcess();
        }

        public override void download() {

            if (this.useInstaller) {

                String appdatadir = Config.Instance.LocalAppData;
                String downloaddir = Path.Combine(appdatadir, "download");
                String installerfile = Path.Combine(downloaddir, "HistoryExplorerInstaller.msi");

                if (!Directory.Exists(downloaddir)) {
                    Directory.CreateDirectory(downloaddir);
                }
                // Url ends in "/download/historyexplorer/", so this fetches the installer from the
                // same server folder whose "version.txt" the version check read.
                download(Url + "HistoryExplorerInstaller.msi", installerfile);
            }
            else {
                String executingdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                String downloaddir = Path.Combine(executingdir, "download");
                String zipfile = Path.Combine(downloaddir, "historyexplorer.zip");

                if (!Directory.Exists(downloaddir))
                {
                    Directory.CreateDirectory(downloaddir);
                }

                // Updater.download opens the target with CreateNew, and initUpdate's cleanUp
                // removes the download folder first so that an earlier zip cannot block it.
                download(Url + "historyexplorer.zip", zipfile);
            }
        }

        public override String Type
        {
            get { return UpdaterType; }
        }

        public override String Name
        {
            get { return "HistoryExplorer"; }
        }
        public static String UpdaterType
        {
            get { return "software"; }
        }

        public override void initUpdate()
        {
            cleanUp();
        }

        public override void finalizeUpdate()
        {
            // restart will clean up
        }

        public override void updateFailed()
        {
            cleanUp();
        }

        /// <summary>
        /// Each mode deletes only the folders it uses. Exceptions are swallowed, so cleanup never
        /// interrupts the update sequence.
        /// </summary>
        public override void cleanUp() {
            try
            {
                if (this.useInstaller)
                {
                    String appdatadir = Config.Instance.LocalAppData;
                    String downloaddir = Path.Combine(appdatadir, "download");
                    if (Directory.Exists(downloaddir))
                    {
                        deleteDirectory(downloaddir);
                    }

                    // Also removes a plain file named "download" if one exists in place of the
                    // folder.
                    if (File.Exists(downloaddir))
                    {
                        File.Delete(downloaddir);
                    }

                }
                else
                {
                    String executingdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    String downloaddir = Path.Combine(executingdir, "download");
                    String installdir = Path.Combine(executingdir, "install");

                    if (Directory.Exists(downloaddir))
                    {
                        deleteDirectory(downloaddir);
                    }

                    if (Directory.Exists(installdir))
                    {
                        deleteDirectory(installdir);
                    }
                }
            }
            catch
            {
            }
                                
        }

        private Boolean useInstaller;
    }



}
