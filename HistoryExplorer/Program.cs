using System;
using System.Windows.Forms;

namespace HistoryExplorer
{
    public static class Program
    {
        /// <summary>
        /// Starts the main window; the first argument may name a data file or folder to open.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }
    }
}
