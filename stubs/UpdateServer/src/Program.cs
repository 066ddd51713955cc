// Stand-in for the download server that the HistoryExplorer updaters ask, which cannot be had here.
// It serves the files of a folder by path on 127.0.0.1. A requested .zip that is missing is made
// from the folder of the same name without ".zip". news.php answers from news.txt in the folder:
// its first line is the news version, every further line an entry "lang#date#header#body".
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace UpdateServer
{
    public static class Program
    {
        /// <summary>
        /// UpdateServer PORT FOLDER
        /// </summary>
        public static void Main(string[] args)
        {
            string root = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    answer(context, root);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(context.Request.Url + ": " + e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void answer(HttpListenerContext context, string root)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
            byte[] body;
            if (path == "news.php")
            {
                string[] lines = File.ReadAllLines(Path.Combine(root, "news.txt"));
                string text = context.Request.QueryString["mode"] == "version" ? lines[0] : string.Join("|", lines.Skip(1).Where(l => l.Trim() != ""));
                // The updater reads the news as UTF-7.
                body = Encoding.UTF7.GetBytes(text);
            }
            else
            {
                string file = Path.GetFullPath(Path.Combine(root, path));
                string folder = file.EndsWith(".zip") ? file.Substring(0, file.Length - 4) : null;
                if (!file.StartsWith(root) || !(File.Exists(file) || Directory.Exists(folder)))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.Exists(file) ? File.ReadAllBytes(file) : zip(folder);
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static byte[] zip(string folder)
        {
            string file = Path.GetTempFileName();
            File.Delete(file);
            ZipFile.CreateFromDirectory(folder, file);
            byte[] body = File.ReadAllBytes(file);
            File.Delete(file);
            return body;
        }
    }
}
