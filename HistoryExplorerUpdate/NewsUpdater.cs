/*
 * Fetches the current news list from the server and stores it in the application configuration.
 * The version check asks news.php in version mode. download reads the plain list and splits it on
 * "|" into News items held in newNews. install saves those items into Config on the main form's
 * thread and adopts the new version. The other update hooks do nothing here.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using HistoryUtils;




namespace HistoryExplorerUpdate
{
    public class NewsUpdater : Updater
    {
        private IList<News> newNews = new List<News>();

        public NewsUpdater(String v, String u) :
            base(buildVersion(v),  u){
        }

        /// <summary>
        /// A null or unparsable version string becomes 0.0, so any news version the server
        /// publishes counts as newer.
        /// </summary>
        private static Version buildVersion(String v)
        {
            try
            {
                return new Version(v);
            }
            catch
            {
                return new Version(0,0);
            }                
                
        }
        public static String UpdaterType { get { return "news"; } }
        public override String Type
        {
            get { return UpdaterType; }
        }

        public override String Name
        {
            get { return "News"; }
        }
        protected override String buildUrl() {
            return Url + "/news.php?mode=version";
        }
        public override void install() {

            // Invoke runs the code on the main form's thread and blocks until it has finished.
            UpdateManager.Instance.MainForm.Invoke(
                (MethodInvoker)(() => { installDlg(null, null); }));
        }

        private void installDlg(Object sender, EventArgs e) {
            // Resets the view count, stores and saves the new version text and items, and then
            // raises Version so that later checks report only newer news.
            Config.Instance.NewsViewCount = 0;
            Config.Instance.NewsVersion = this.NewVersion.ToString();
            Config.Instance.News = newNews;
            Config.Instance.save();

            this.Version = this.NewVersion;
        }
      
 
        public override void download()
        {

            WebRequest request = createWebrequest(Url + "/news.php?mode=plain");
            String rawnews;
            using (WebResponse response = request.GetResponse())
            using (TextReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF7))
            {
                rawnews = reader.ReadToEnd();
            }

            char[] delimiterChars = { '|' };
            // For example, "a|b| |c" gives three News items, "a", "b" and "c". Each part is
            // trimmed, and empty or whitespace-only parts are skipped.
            string[] news = rawnews.Trim().Split(delimiterChars);

            // The list is replaced rather than appended to, so repeated downloads never duplicate
            // items.
            newNews = new List<News>();
            foreach (String n in news) {
                 if (n.Trim() != "") {
                    newNews.Add(new News(n.Trim()));
                 }
            }            
        }

        public override void initUpdate(){
        }

        public override void finalizeUpdate(){
        }

        public override void updateFailed()
        {
        }
  
    }



}
