/*
 * Exercises the update checks against a local HTTP server process: the constructor fills a site
 * folder with version files, news and a newer demo collection, starts UpdateServer.exe under mono
 * on a free port, and each test points its updaters at that URL. Check registers the updaters with
 * the UpdateManager of a form and pumps window messages until the manager raises UpdateInfo, so
 * every test runs inside MainFormTests.WithForm. xUnit builds a new instance for each test, so
 * each test gets its own site and server, which Dispose kills.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using HistoryData;
using HistoryExplorerUpdate;
using HistoryUtils;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// Runs the download server stand-in on a free port of 127.0.0.1 over a folder the test fills.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly Process server;
        private readonly string url;

        public UpdateTests()
        {
            string site = TestFiles.NewFolder();
            Write(site, "download/historyexplorer/version.txt", "1.1.38.0");
            Write(site, "news.txt", "2.0\nde#1. Mai#Neue Daten#Text\nen#1 May#New data#Text");
            Write(site, "download/historydata/demo/version.txt", "1.1");
            // The collection is written inside a folder named demo.xml, so its file sits at
            // download/historydata/demo/demo.xml/demo.xml; its two items are the ones the data
            // update test expects after the reload.
            string newData = TestFiles.WriteXml(Directory.CreateDirectory(Path.Combine(site, "download/historydata/demo/demo.xml")).FullName, "demo.xml",
                TestFiles.Item("Abraham", "Bible", TestFiles.Date("Start", "2000", "BeforeChrist")),
                TestFiles.Item("David", "Bible", TestFiles.Date("Start", "1010", "BeforeChrist")));
            // Binding port 0 lets the system choose a free port, which is read and then released
            // so the server process can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location), "UpdateServer.exe");
            // mono runs the server with the port and the site folder as quoted arguments; standard
            // output is redirected so the constructor can wait on it.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + site + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so no request is made before the
            // server has started.
            server.StandardOutput.ReadLine();
            url = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            // Kill only ends the process; the site folder stays on disk.
            server.Kill();
        }

        private static void Write(string dir, string file, string text)
        {
            // Missing parent folders of the relative path are created first, for example
            // download/historyexplorer before its version.txt.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
            File.WriteAllText(Path.Combine(dir, file), text);
        }

        /// <summary>
        /// Adds the updaters to a manager of the window and waits until it reports.
        /// </summary>
        private static UpdateManager Check(Form form, params Updater[] updaters)
        {
            bool reported = false;
            UpdateManager.Init(form);
            // The handler is attached before any updater is added, so a report raised while adding
            // is not missed.
            UpdateManager.Instance.UpdateInfo += m => reported = true;
            foreach (Updater u in updaters)
            {
                UpdateManager.Instance.add(u);
            }
            // Polls every 10 ms for up to 30 seconds, calling DoEvents so the form's message queue
            // keeps running while waiting; the assert then fails the test if no report arrived in
            // time.
            for (DateTime until = DateTime.Now.AddSeconds(30); !reported && DateTime.Now < until; Thread.Sleep(10))
            {
                Application.DoEvents();
            }
            Assert.True(reported);
            return UpdateManager.Instance;
        }

        [Fact]
        public void OnlyNewerVersionsAreOffered()
        {
            string data = TestFiles.WriteXml(TestFiles.NewFolder(), "demo.xml");
            MainFormTests.WithForm(null, form =>
            {
                // News version "0" is below the served "2.0" and data version 1.0 below the served
                // 1.1, so both report updates; the software check compares the running Config
                // version with the served 1.1.38.0.
                UpdateManager manager = Check(form, new SoftwareUpdater(Config.Instance.Version, url), new NewsUpdater("0", url), new DataUpdater(data, new Version(1, 0), url));
                Assert.True(manager.updatesAvailable(SoftwareUpdater.UpdaterType));
                Assert.True(manager.updatesAvailable(NewsUpdater.UpdaterType));
                Assert.True(manager.updatesAvailable(DataUpdater.UpdaterType));

                manager = Check(form, new SoftwareUpdater(new Version(1, 1, 38, 0), url), new NewsUpdater("2.0", url), new DataUpdater(data, new Version(1, 1), url));
                Assert.False(manager.updatesAvailable());
            });
        }

        [Fact]
        public void NewsUpdateStoresTheNews()
        {
            MainFormTests.WithForm(null, form =>
            {
                // news.txt holds the version on its first line and one entry per following line
                // with four #-separated fields, the third being the header asserted below.
                Check(form, new NewsUpdater("0", url)).update(NewsUpdater.UpdaterType);

                Assert.Equal("2.0", Config.Instance.NewsVersion);
                Assert.Equal(new[] { "Neue Daten", "New data" }, Config.Instance.News.Select(n => n.Header));
                // Only the entry for the configured language is expected in the form's news text.
                Assert.Contains(Config.Instance.Language == "de" ? "Neue Daten" : "New data", form.NewsText);
            });
        }

        [Fact]
        public void DataUpdateBacksUpTheFileAndTheReloadShowsTheNewItems()
        {
            string dir = TestFiles.NewFolder();
            string file = TestFiles.WriteXml(dir, "demo.xml", TestFiles.Item("Abraham", "Bible", TestFiles.Date("Start", "2000", "BeforeChrist")));
            MainFormTests.WithForm(file, form =>
            {
                // The installed version comes from the imported file's information block, 1.0 as
                // WriteXml writes it, which is below the served 1.1.
                Check(form, new DataUpdater(file, DataManager.Importer.Information.Version, url)).update(DataUpdater.UpdaterType);
                form.reloadSource();

                // The update leaves a copy of the old file in a backup folder next to it, and the
                // reload must show both items of the downloaded collection.
                Assert.True(File.Exists(Path.Combine(dir, "backup", "demo.xml")));
                Assert.Equal(new[] { "Abraham", "David" }, form.ShownItems.Select(i => i.Name));
            });
        }
    }
}
