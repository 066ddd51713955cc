/*
 * Wires the menu entries, the search and highlight boxes and the chart's mouse events to public
 * methods that load a source through DataManager, build filters and have DrawingManager draw.
 * Opening a source closes the previous importer, installs a new one and loads it; importDone then
 * builds the time, level and namespace filters, and until timeFilter exists showChart, the zoom
 * and pan commands and ShownItems do nothing or return nothing. Every draw wraps the three stored
 * filters and the current search text in a fresh ComplexFilter. Update checks start only in
 * OnShown, so data files imported before that are registered there and later ones in importDone.
 * On close, the importer, the window size and its state are written to Config and saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HistoryData;
using HistoryDrawing;
using HistoryExplorerUpdate;
using HistoryUtils;

namespace HistoryExplorer
{
    /// <summary>
    /// The main window: menus, the search and highlight boxes, the chart and the status bar. The
    /// menu entries and mouse actions call the methods below, which a dialog only feeds.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The command-line arguments; OnLoad opens the first one as a path and ignores the rest.
        /// </summary>
        private string[] arguments;
        /// <summary>
        /// Its Text is read on every draw through Filter, so text typed without Enter still applies
        /// at the next redraw caused by any other command.
        /// </summary>
        private ToolStripTextBox searchBox = new ToolStripTextBox();
        /// <summary>
        /// Read by showChart on every draw; blank or whitespace-only text means no highlighting.
        /// </summary>
        private ToolStripTextBox highlightBox = new ToolStripTextBox();
        /// <summary>
        /// Receives zoom results, the selected item's information, download progress and read
        /// errors; StatusText exposes it read-only.
        /// </summary>
        private ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        /// <summary>
        /// Rebuilt from Config.Instance.RecentFiles by updateRecentMenu whenever a source is opened
        /// or saved under a new name.
        /// </summary>
        private ToolStripMenuItem recentMenu;
        private PictureBox pictureBox = new PictureBox();
        /// <summary>
        /// Null until setupFilters runs for the shown source; every chart command checks it and
        /// returns early while it is null.
        /// </summary>
        private TimeFilter timeFilter;
        /// <summary>
        /// Replaced, never edited, by setupFilters; Filter wraps this same instance each time, so
        /// it carries the state between calls while the wrapper is thrown away.
        /// </summary>
        private LevelFilter levelFilter;
        /// <summary>
        /// Replaced by setDeselectedNamespaces each time the deselection changes.
        /// </summary>
        private NamespaceFilter namespaceFilter;
        /// <summary>
        /// X pixel of the first double-click in the time scale band, or null when no range is being
        /// picked; chartMouseMove draws the selection from it to the pointer.
        /// </summary>
        private int? selectionStart;
        /// <summary>
        /// False until OnShown has set up UpdateManager; addDataUpdater does nothing before then.
        /// </summary>
        private bool updatesStarted;
        /// <summary>
        /// Update types already asked about, so offerUpdates asks about each at most once, whether
        /// it was accepted or declined.
        /// </summary>
        private ISet<string> offeredUpdates = new HashSet<string>();

        /// <summary>
        /// Builds the menus, tool strip, chart panel and status strip, scales them for the screen
        /// DPI, restores the size from Config and creates the DrawingManager; nothing is loaded
        /// until OnLoad.
        /// </summary>
        public MainForm(string[] args)
        {
            arguments = args;
            Text = "HistoryExplorer";
            ScaleHelper scaleHelper = new ScaleHelper(this);
            // Attached before any control is added, so every control added below reaches
            // scaleHelper.controlAdded.
            ControlAdded += scaleHelper.controlAdded;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = addMenu(menu, "File", "Datei");
            // The empty source has no resource; openSource returns before the recent-files list,
            // so it is never recorded.
            addItem(file, "New", "Neu", Keys.Control | Keys.N, (s, e) => openSource("new", null));
            // Any chosen file other than .xml ends up as the "xlsx" type in openPath.
            addItem(file, "OpenFile", "Datei öffnen...", Keys.Control | Keys.O, (s, e) => askFile(new OpenFileDialog { Filter = "XML, Excel|*.xml;*.xlsx;*.xls;*.xlsm" }, openPath));
            addItem(file, "OpenFolder", "Ordner öffnen...", Keys.Control | Keys.Shift | Keys.O, (s, e) => askFolder());
            addItem(file, "Save", "Speichern", Keys.Control | Keys.S, (s, e) => save());
            addItem(file, "SaveAs", "Speichern als XML...", Keys.Control | Keys.Shift | Keys.S, (s, e) => askFile(new SaveFileDialog { Filter = "XML|*.xml" }, saveAs));
            addItem(file, "ExportImage", "Bild exportieren...", Keys.Control | Keys.E, (s, e) => askFile(new SaveFileDialog { Filter = "PNG|*.png" }, exportImage));
            // A null controller makes print show a preview instead of printing directly.
            addItem(file, "Print", "Drucken...", Keys.Control | Keys.P, (s, e) => print(null));
            addItem(file, "ImportLog", "Importprotokoll...", Keys.Control | Keys.L, (s, e) => MessageBox.Show(this, ImportLogText));
            recentMenu = addMenu(file, "RecentFiles", "Zuletzt geöffnet");
            addItem(file, "Exit", "Beenden", Keys.Alt | Keys.F4, (s, e) => Close());

            ToolStripMenuItem edit = addMenu(menu, "Edit", "Bearbeiten");
            // The format strings go to itemsAsText; anything other than "xml" or "csv" gives
            // tab-separated text.
            addItem(edit, "CopyXml", "Als XML kopieren", Keys.Control | Keys.C, (s, e) => copy("xml"));
            addItem(edit, "CopyText", "Als Text kopieren", Keys.Control | Keys.Shift | Keys.C, (s, e) => copy("text"));
            addItem(edit, "CopyCsv", "Als CSV kopieren", Keys.Control | Keys.Alt | Keys.C, (s, e) => copy("csv"));
            // paste leaves the data unchanged when the clipboard text yields no items.
            addItem(edit, "Paste", "Einfügen", Keys.Control | Keys.V, (s, e) => paste(Clipboard.GetText()));

            ToolStripMenuItem view = addMenu(menu, "View", "Ansicht");
            // The deltas are +1 for in and right, -1 for out and left, handed on to the
            // ComplexFilter zoom calls.
            addItem(view, "ZoomIn", "Vergrößern", Keys.Control | Keys.Add, (s, e) => zoomTime(1));
            addItem(view, "ZoomOut", "Verkleinern", Keys.Control | Keys.Subtract, (s, e) => zoomTime(-1));
            addItem(view, "Left", "Links", Keys.Control | Keys.Left, (s, e) => panTime(-1));
            addItem(view, "Right", "Rechts", Keys.Control | Keys.Right, (s, e) => panTime(1));
            addItem(view, "ResetZoom", "Zurücksetzen", Keys.Control | Keys.D0, (s, e) => resetZoom());
            addItem(view, "MoreDetail", "Mehr Details", Keys.Control | Keys.Up, (s, e) => zoomLevel(1));
            addItem(view, "LessDetail", "Weniger Details", Keys.Control | Keys.Down, (s, e) => zoomLevel(-1));
            addItem(view, "Namespaces", "Namensräume...", Keys.None, (s, e) => askNamespaces());
            // The toggles capture c and read and write the Config singleton at click time, not at
            // build time.
            Config c = Config.Instance;
            addToggle(view, "ShowImages", "Bilder anzeigen", () => c.ShowImages, v => c.ShowImages = v);
            addToggle(view, "ShowPanels", "Bereiche anzeigen", () => c.ShowPanels, v => c.ShowPanels = v);
            addToggle(view, "ShowPanelBorders", "Bereichsränder anzeigen", () => c.ShowPanelBorders, v => c.ShowPanelBorders = v);
            addToggle(view, "ShowTimeScale", "Zeitskala anzeigen", () => c.ShowTimeScale, v => c.ShowTimeScale = v);
            addToggle(view, "ShowTimeScaleBeforeCreationAndForFuture", "Zeitskala vor der Schöpfung und in der Zukunft", () => c.ShowTimeScaleBeforeCreationAndForFuture, v => c.ShowTimeScaleBeforeCreationAndForFuture = v);
            addToggle(view, "AutoGroupItems", "Einträge gruppieren", () => c.AutoGroupItems, v => c.AutoGroupItems = v);
            ToolStripMenuItem mode = addMenu(view, "RenderMode", "Darstellung");
            // Each entry's index is the render mode value it stands for: 0 color, 1 grayscale, 2
            // black and white.
            string[] modes = { c.Translator.translate("Color", "Farbe"), c.Translator.translate("Grayscale", "Graustufen"), c.Translator.translate("BlackWhite", "Schwarzweiß") };
            for (int n = 0; n < modes.Length; n++)
            {
                // Copied per pass because a for loop shares one variable; capturing n would make
                // every entry see its final value 3.
                int renderMode = n;
                // The setter ignores the flipped value it receives and always sets this mode, so
                // clicking an already checked entry leaves it checked.
                addToggle(mode, modes[n], modes[n], () => c.RenderMode == renderMode, v => c.RenderMode = renderMode);
            }
            ToolStripMenuItem languages = addMenu(view, "Language", "Sprache");
            foreach (string language in c.Translator.Languages)
            {
                // Captured per pass so each entry tests and sets its own language name.
                string l = language;
                addToggle(languages, l, l, () => c.Language == l, v => c.Language = l);
            }

            ToolStripMenuItem help = addMenu(menu, "Help", "Hilfe");
            addItem(help, "News", "Neuigkeiten...", Keys.None, (s, e) => MessageBox.Show(this, NewsText));
            addItem(help, "License", "Lizenz...", Keys.None, (s, e) => askLicense());
            addItem(help, "CheckForUpdates", "Nach Aktualisierungen suchen", Keys.None, (s, e) =>
            {
                // Forgetting the offered types lets a manual check ask again about updates that
                // were declined before.
                offeredUpdates.Clear();
                UpdateManager.Instance.recheckForUpdate();
            });

            ToolStrip tools = new ToolStrip();
            // Mono sizes a tool strip text box by the minimum size of its text box only.
            searchBox.TextBox.MinimumSize = highlightBox.TextBox.MinimumSize = new Size(160, 0);
            searchBox.ToolTipText = c.Translator.translate("Search", "Suchen");
            highlightBox.ToolTipText = c.Translator.translate("Highlight", "Hervorheben");
            // Only Enter applies the text and redraws at once.
            searchBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) search(searchBox.Text); };
            highlightBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) highlight(highlightBox.Text); };
            tools.Items.AddRange(new ToolStripItem[] { new ToolStripLabel(searchBox.ToolTipText), searchBox, new ToolStripLabel(highlightBox.ToolTipText), highlightBox });

            System.Windows.Forms.Panel chartPanel = new System.Windows.Forms.Panel { Dock = DockStyle.Fill };
            chartPanel.Controls.Add(pictureBox);
            StatusStrip status = new StatusStrip();
            status.Items.Add(statusLabel);
            // WinForms docks from the end of the collection, so the status strip and menu take
            // their edges first, the tool strip sits under the menu and the chart panel, added
            // first, fills the rest.
            Controls.Add(chartPanel);
            Controls.Add(tools);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
            using (Graphics g = CreateGraphics())
            {
                // The factor is relative to 96 DPI, e.g. a 144 DPI screen gives 1.5; it must be
                // set before rescale uses it.
                ScaleHelper.ScaleFactor = new SizeF(g.DpiX / 96f, g.DpiY / 96f);
            }
            scaleHelper.rescale();

            // Applied after rescaling, so the stored size is not scaled again.
            Width = c.WindowWidth;
            Height = c.WindowHeight;
            if (c.WindowState == "maximized")
            {
                WindowState = FormWindowState.Maximized;
            }
            // Mono leaves InitialImage null; the renderer shows it while nothing is loaded.
            if (pictureBox.InitialImage == null)
            {
                pictureBox.InitialImage = new Bitmap(1, 1);
            }
            DrawingManager = new DrawingManager(pictureBox);
            // The renderer's mouse coordinates are absolute chart positions, which selectAt and
            // doubleClickAt expect.
            DrawingManager.ImageRenderer.MouseMove += chartMouseMove;
            DrawingManager.ImageRenderer.MouseDown += (s, e) => selectAt(e.X, e.Y);
            DrawingManager.ImageRenderer.MouseDoubleClick += (s, e) => doubleClickAt(e.X, e.Y, e.Button);
            // Detached again in OnFormClosed.
            DataManager.ImportDone += importDone;
            updateRecentMenu();
        }

        /// <summary>
        /// exportImage and print swap its ImageRenderer for a while and put the screen renderer
        /// back afterwards.
        /// </summary>
        public DrawingManager DrawingManager { get; private set; }

        public string StatusText
        {
            get { return statusLabel.Text; }
        }

        /// <summary>
        /// Loads the file or folder of the first argument, or else the last source.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (arguments.Length > 0)
            {
                // Made absolute so the recent-files list and Config store a full path.
                openPath(Path.GetFullPath(arguments[0]));
            }
            else if (Config.Instance.ImporterType != "")
            {
                // An empty ImporterType means no source was kept at the last close, so nothing
                // opens.
                openSource(Config.Instance.ImporterType, Config.Instance.ImporterRessource);
            }
        }

        /// <summary>
        /// Once the window is shown, the program, the news and each data file with a version and a
        /// download base look for updates on the download server.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Init has to run before UpdateManager.Instance is used below.
            UpdateManager.Init(this);
            UpdateManager.Instance.UpdateInfo += offerUpdates;
            // Shows, for example, "Download 2/5: 40 %" while the third of five files is at 40
            // percent.
            UpdateManager.Instance.UpdateProgressInfo += m => statusLabel.Text = translate("Download", "Herunterladen") + " " + m.DownloadFileCurrent + "/" + m.DownloadFileCount + ": " + m.DownloadFileProgressPercent + " %";
            UpdateManager.Instance.add(new SoftwareUpdater(Config.Instance.Version, Config.Instance.DownloadBase));
            UpdateManager.Instance.add(new NewsUpdater(Config.Instance.NewsVersion, Config.Instance.DownloadBase));
            // Set only now, so the files of a source imported before this point were skipped by
            // addDataUpdater and are registered by the loop below.
            updatesStarted = true;
            if (DataManager.Importer != null)
            {
                foreach (Importer file in DataManager.Importer.FileImporters)
                {
                    addDataUpdater(file);
                }
            }
        }

        /// <summary>
        /// Closes the shown source and keeps the window, the source and the settings in config.xml.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Detached first so closing the importer below cannot reach this form's handler.
            DataManager.ImportDone -= importDone;
            Updater.Abort();
            Config c = Config.Instance;
            Importer imp = DataManager.Importer;
            if (imp != null)
            {
                imp.close();
                // A new, never saved source is not recorded, so the source kept from before stays
                // in Config.
                if (!imp.IsNew)
                {
                    c.ImporterType = imp.Type;
                    c.ImporterRessource = imp.Resource;
                }
            }
            // RestoreBounds gives the normal-window size when the window is maximized or
            // minimized, so the next start gets that size.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            c.WindowWidth = bounds.Width;
            c.WindowHeight = bounds.Height;
            // A minimized window is stored as "window".
            c.WindowState = WindowState == FormWindowState.Maximized ? "maximized" : "window";
            c.save();
            base.OnFormClosed(e);
        }

        #region menus
        /// <summary>
        /// Looks up the text for key through the configured Translator, passing the German text
        /// along.
        /// </summary>
        private static string translate(string key, string text)
        {
            return Config.Instance.Translator.translate(key, text);
        }

        /// <summary>
        /// The parent must be a MenuStrip for a top-level menu or a ToolStripMenuItem for a
        /// submenu; any other type fails the cast.
        /// </summary>
        private static ToolStripMenuItem addMenu(object parent, string key, string text)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(translate(key, text));
            if (parent is MenuStrip)
            {
                ((MenuStrip)parent).Items.Add(item);
            }
            else
            {
                ((ToolStripMenuItem)parent).DropDownItems.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Keys.None leaves the entry without a shortcut.
        /// </summary>
        private static void addItem(ToolStripMenuItem parent, string key, string text, Keys keys, EventHandler click)
        {
            ToolStripMenuItem item = addMenu(parent, key, text);
            item.ShortcutKeys = keys;
            item.Click += click;
        }

        /// <summary>
        /// A menu entry with a check mark that shows and sets a setting, then draws again.
        /// </summary>
        private void addToggle(ToolStripMenuItem parent, string key, string text, Func<bool> get, Action<bool> set)
        {
            ToolStripMenuItem item = addMenu(parent, key, text);
            // The check mark is refreshed whenever the parent opens, so it shows the setting even
            // if it changed elsewhere.
            parent.DropDownOpening += (s, e) => item.Checked = get();
            item.Click += (s, e) =>
            {
                set(!get());
                showChart();
            };
        }

        private void updateRecentMenu()
        {
            // Cleared and rebuilt so the entries follow the current order of the Config list.
            recentMenu.DropDownItems.Clear();
            foreach (string path in Config.Instance.RecentFiles)
            {
                string p = path;
                recentMenu.DropDownItems.Add(p, null, (s, e) => openPath(p));
            }
        }

        private void askFile(FileDialog dialog, Action<string> action)
        {
            // The action runs only on OK; cancelling does nothing.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                action(dialog.FileName);
            }
        }

        private void askFolder()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                openPath(dialog.SelectedPath);
            }
        }
        #endregion

        #region sources
        /// <summary>
        /// Opens a folder, an XML file or an Excel file.
        /// </summary>
        public void openPath(string path)
        {
            // Example: "h.XML" gives ".xml" after ToLower and so "xml"; an existing folder gives
            // "dir"; any other file, ".xls" or not, gives "xlsx".
            string ext = Path.GetExtension(path).ToLower();
            openSource(Directory.Exists(path) ? "dir" : ext == ".xml" ? "xml" : "xlsx", path);
        }

        /// <summary>
        /// Replaces the shown source; the chart is drawn when the import is done.
        /// </summary>
        public void openSource(string type, string resource)
        {
            if (DataManager.Importer != null)
            {
                // The previous importer is closed before it is replaced.
                DataManager.Importer.close();
            }
            DataManager.Importer = DataManager.GetImporter(type, resource);
            if (type == "new")
            {
                // An empty source is never loaded or recorded; afterImport is called on it
                // directly instead.
                DataManager.Importer.afterImport();
                return;
            }
            // Recorded before loading, so a source that fails to read still stays in the recent
            // list.
            Config.Instance.addEntryToRecentFilesList(resource);
            updateRecentMenu();
            if (!DataManager.LoadData())
            {
                // On failure the status bar names the resource.
                statusLabel.Text = translate("ReadError", "Fehler beim Lesen von") + " " + resource;
            }
        }

        /// <summary>
        /// Each imported file with a version and a download base gets a data updater; the shown
        /// source gets its filters and chart.
        /// </summary>
        private void importDone(Importer imp)
        {
            // Runs for every import, including each file of a folder, so every file may get its
            // own updater.
            addDataUpdater(imp);
            // The files of a folder report their own import before the folder does.
            if (imp == DataManager.Importer)
            {
                setupFilters(imp);
            }
        }

        /// <summary>
        /// Sets up the filters for the loaded items: their whole time span, at most the highest
        /// level in the data, and the namespaces deselected before.
        /// </summary>
        private void setupFilters(Importer imp)
        {
            BigDateTime start, end;
            imp.Items.getStartEndTimes(out start, out end, true);
            timeFilter = new TimeFilter(start, end);
            SortedSet<int> levels = imp.Items.getLevels();
            // Example: FilterLevel 5 with data levels {1, 2, 3} gives 3; data without levels keeps
            // the configured level.
            levelFilter = new LevelFilter(levels.Count > 0 ? Math.Min(Config.Instance.FilterLevel, levels.Max) : Config.Instance.FilterLevel);
            // This also calls showChart, so the chart is drawn here with the new filters.
            setDeselectedNamespaces(Config.Instance.DeselectedNamespaces);
            // Grouping choices made by double-clicks on the previous data are dropped.
            DrawingManager.AutoGroup.clearTempSettings();
            Text = "HistoryExplorer - " + imp.ResourceForDisplayShort;
        }

        public string ImportLogText
        {
            get
            {
                Importer imp = DataManager.Importer;
                // An empty string without a source; the date mismatch information is appended on a
                // new line only when CalenderDatesOK is false.
                return imp == null ? "" : imp.ImportLog + (imp.CalenderDatesOK ? "" : "\r\n" + imp.CalanderDatesMissMatchInfo);
            }
        }

        public void save()
        {
            Importer imp = DataManager.Importer;
            // Saved in place only for an existing XML source; a new or non-XML source asks for an
            // XML file instead.
            if (imp is XmlData && !imp.IsNew)
            {
                imp.save();
            }
            else
            {
                askFile(new SaveFileDialog { Filter = "XML|*.xml" }, saveAs);
            }
        }

        public void saveAs(string file)
        {
            // Writes the shown importer's items to the file; the shown source stays the same
            // importer.
            new XmlData(DataManager.Importer, file).save();
            Config.Instance.addEntryToRecentFilesList(file);
            updateRecentMenu();
        }
        #endregion

        #region chart
        /// <summary>
        /// Built fresh on every read around the stored filters; a whitespace-only search adds no
        /// text filter.
        /// </summary>
        private ComplexFilter Filter
        {
            get
            {
                ComplexFilter filter = new ComplexFilter();
                filter.Filters.Add(timeFilter);
                filter.Filters.Add(levelFilter);
                filter.Filters.Add(namespaceFilter);
                if (searchBox.Text.Trim() != "")
                {
                    filter.Filters.Add(new TextFilter(searchBox.Text));
                }
                return filter;
            }
        }

        private void showChart()
        {
            if (timeFilter != null)
            {
                // No HighlightedFilter is made for blank text, so null reaches loadItems.
                HighlightedFilter highlight = highlightBox.Text.Trim() == "" ? null : new HighlightedFilter(highlightBox.Text);
                DrawingManager.loadItems(Filter, highlight);
            }
        }

        /// <summary>
        /// The items that pass the filters, as the chart shows them before grouping.
        /// </summary>
        public IList<Item> ShownItems
        {
            // Uses the same filter as the chart, so copying gives what is shown; without filters
            // the list is empty.
            get { return timeFilter == null ? new List<Item>() : DataManager.LoadedItems.filter(Filter).ToList(); }
        }

        public void search(string text)
        {
            // Sets the box as if typed, so later draws keep the search.
            searchBox.Text = text;
            showChart();
        }

        public void highlight(string text)
        {
            highlightBox.Text = text;
            showChart();
        }

        public void zoomTime(int delta)
        {
            if (timeFilter == null)
            {
                return;
            }
            BigDateTime start, end;
            // The data's full time span is passed along as the bounds of the zoom.
            DataManager.LoadedItems.getStartEndTimes(out start, out end, true);
            statusLabel.Text = Filter.zoomTimeInOut(delta, start, end, "");
            showChart();
        }

        public void panTime(int delta)
        {
            if (timeFilter == null)
            {
                return;
            }
            BigDateTime start, end;
            DataManager.LoadedItems.getStartEndTimes(out start, out end, true);
            statusLabel.Text = Filter.zoomTimeLeftRight(delta, start, end, "");
            showChart();
        }

        public void resetZoom()
        {
            if (timeFilter == null)
            {
                return;
            }
            statusLabel.Text = Filter.resetZoom("");
            // Temporary grouping choices are reset along with the zoom.
            DrawingManager.AutoGroup.clearTempSettings();
            showChart();
        }

        public void zoomLevel(int delta)
        {
            if (timeFilter == null)
            {
                return;
            }
            // The levels present in the data are passed along as the range to step through.
            statusLabel.Text = Filter.zoomLevelInOut(delta, DataManager.LoadedItems.getLevels(), "");
            showChart();
        }

        /// <summary>
        /// Hides the items of the given namespaces and keeps the choice in the settings.
        /// </summary>
        public void setDeselectedNamespaces(IList<string> names)
        {
            // Stored in Config at once, so it is saved at close and reapplied by setupFilters on
            // the next load.
            Config.Instance.DeselectedNamespaces = names;
            NamespaceCollection deselected = new NamespaceCollection();
            foreach (string name in names)
            {
                deselected.addNamespace(new Namespace(name));
            }
            namespaceFilter = new NamespaceFilter(deselected);
            showChart();
        }

        private void askNamespaces()
        {
            // Without loaded data there are no namespaces to offer.
            if (DataManager.LoadedItems == null)
            {
                return;
            }
            Form dialog = new Form { Text = translate("Namespaces", "Namensräume"), Width = 400, Height = 500 };
            CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            foreach (Namespace ns in DataManager.LoadedItems.getNamespaces())
            {
                // A checked entry means the namespace is shown.
                list.Items.Add(ns.FullName, !Config.Instance.DeselectedNamespaces.Contains(ns.FullName));
            }
            dialog.Controls.Add(list);
            dialog.Controls.Add(ok);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // The unchecked names replace the whole stored list, so names deselected earlier
                // but absent from the current data are dropped.
                setDeselectedNamespaces(list.Items.Cast<string>().Where(n => !list.CheckedItems.Contains(n)).ToList());
            }
        }

        /// <summary>
        /// Writes the whole chart as a PNG, scaled down to at most MaxExportSize pixels a side.
        /// </summary>
        public void exportImage(string file)
        {
            ImageRenderer screen = DrawingManager.ImageRenderer;
            // Never scales up: with MaxExportSize 4000, a 2000×1000 chart keeps scale 1, while an
            // 8000×2000 chart gets 0.5 and is written as 4000×1000.
            float scale = Math.Min(1f, Config.Instance.MaxExportSize / (float)Math.Max(screen.Width, screen.Height));
            ScaleImageRenderer export = new ScaleImageRenderer(screen, DrawingManager, scale, false, (int)(screen.Width * scale), (int)(screen.Height * scale));
            // The export renderer has to be installed and drawn before its image is saved; the
            // screen renderer is then put back and drawn again.
            DrawingManager.ImageRenderer = export;
            DrawingManager.redraw();
            export.Image.Save(file, ImageFormat.Png);
            DrawingManager.ImageRenderer = screen;
            DrawingManager.redraw();
        }

        /// <summary>
        /// Prints the chart over pages; without a controller the pages are shown in a preview.
        /// </summary>
        public void print(PrintController controller)
        {
            ImageRenderer screen = DrawingManager.ImageRenderer;
            PrintDocument document = new PrintDocument();
            // The printer renderer replaces the screen renderer until the printing or preview
            // ends.
            PrintRenderer printer = new PrintRenderer(document, screen, DrawingManager);
            DrawingManager.ImageRenderer = printer;
            if (controller != null)
            {
                document.PrintController = controller;
                document.Print();
            }
            else
            {
                new PrintPreviewDialog { Document = document }.ShowDialog(this);
            }
            // Runs after Print returns or the preview dialog closes, before the screen renderer is
            // put back.
            printer.finished();
            DrawingManager.ImageRenderer = screen;
            DrawingManager.redraw();
        }
        #endregion

        #region copy and paste
        /// <summary>
        /// The shown items as "xml", "csv" or tab-separated text.
        /// </summary>
        public string itemsAsText(string format)
        {
            if (format == "xml")
            {
                return StringXMLData.convertToXMLString(ShownItems);
            }
            return format == "csv" ? StringXMLData.convertToCSVString(ShownItems) : StringXMLData.convertToString(ShownItems);
        }

        private void copy(string format)
        {
            string text = itemsAsText(format);
            // Empty text is not put on the clipboard, since Clipboard.SetText rejects an empty
            // string.
            if (text != "")
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Adds the items of an XML text to the shown source.
        /// </summary>
        public void paste(string xml)
        {
            Importer imp = DataManager.Importer;
            // Parsed with the shown importer's information; without an importer there is nothing
            // to paste into.
            IList<Item> items = imp == null ? null : StringXMLData.convertXMLStringToItems(xml, imp.Information);
            if (items == null || items.Count == 0)
            {
                return;
            }
            foreach (Item i in items)
            {
                imp.addItem(i);
            }
            imp.ListModification = true;
            // The filters are rebuilt, so the time span widens to include the pasted items and the
            // zoom starts from the full span.
            setupFilters(imp);
        }
        #endregion

        #region mouse
        private void chartMouseMove(object sender, MouseEventArgs e)
        {
            HistoryDrawing.HistoryDrawing chart = DrawingManager.HistoryDrawing;
            if (chart == null)
            {
                return;
            }
            // Redrawn on every move to track the pointed-to drawing; the selection and marker are
            // drawn afterwards, since a redraw would cover them.
            DrawingManager.DrawingPointedTo = chart.getDrawingForAbsolutePosition(e.X, e.Y);
            DrawingManager.redraw();
            if (selectionStart != null)
            {
                chart.drawSelection(Math.Min(selectionStart.Value, e.X), Math.Max(selectionStart.Value, e.X));
            }
            if (chart.willDrawMarker(e.X, e.Y, false))
            {
                // The date under the pointer, in the time scale's current mode and unit.
                string date = HEConvert.MakeTimeText(DrawingManager.getDateTimeForX(e.X), chart.TimeScalePanel.ScaleMode, chart.TimeScalePanel.ScaleUnit, true, true);
                chart.drawMarker(e.X, e.Y, date, false, false, true, true, Color.SteelBlue, true);
            }
            // Called after the overlays so they appear together with the redrawn chart.
            DrawingManager.ImageRenderer.drawingComplete();
        }

        /// <summary>
        /// Selects the item under an absolute chart position and shows its information.
        /// </summary>
        public void selectAt(int x, int y)
        {
            if (DrawingManager.HistoryDrawing == null)
            {
                return;
            }
            // Only an item drawing selects; a click on a panel or empty space clears the selection
            // and the status text.
            ItemDrawing drawing = DrawingManager.HistoryDrawing.getDrawingForAbsolutePosition(x, y) as ItemDrawing;
            DrawingManager.SelectedItem = drawing == null ? null : drawing.Item;
            statusLabel.Text = drawing == null ? "" : drawing.Item.DisplayInformation;
            DrawingManager.redraw();
        }

        /// <summary>
        /// In the time scale band, two double-clicks zoom to the range between them. On a group
        /// item, grouping stops in its namespace; elsewhere in a namespace panel the left button
        /// gives more detail for that namespace and the right button less.
        /// </summary>
        public void doubleClickAt(int x, int y, MouseButtons button)
        {
            HistoryDrawing.HistoryDrawing chart = DrawingManager.HistoryDrawing;
            if (chart == null)
            {
                return;
            }
            // The first double-click in the band stores its x and draws a zero-width selection;
            // mouse moves then stretch it.
            if (chart.TimeScaleDoubleClicked(x, y))
            {
                if (selectionStart == null)
                {
                    selectionStart = x;
                    chart.drawSelection(x, x);
                    DrawingManager.ImageRenderer.drawingComplete();
                    return;
                }
                // Example: a first double-click at 300 and a second at 120 give from 120 and to
                // 300, whose dates become the new time range.
                int from = Math.Min(selectionStart.Value, x);
                int to = Math.Max(selectionStart.Value, x);
                // Cleared before zooming so the next double-click starts a new range.
                selectionStart = null;
                statusLabel.Text = Filter.zoomTime(DrawingManager.getDateTimeForX(from), DrawingManager.getDateTimeForX(to), "");
                showChart();
                return;
            }
            Drawing drawing = chart.getDrawingForAbsolutePosition(x, y);
            ItemDrawing item = drawing as ItemDrawing;
            // Double-clicking a group item stops grouping in its namespace for this session;
            // resetZoom and a new load undo it.
            if (item != null && DrawingManager.AutoGroup.IsGroupItem(item.Item))
            {
                DrawingManager.AutoGroup.doNotGroupNameSpace(item.Item);
                showChart();
                return;
            }
            // The panel is the drawing itself or its direct parent; drawings nested deeper do not
            // reach a panel.
            NamespacePanel panel = (drawing as NamespacePanel) ?? (drawing == null ? null : drawing.Parent as NamespacePanel);
            if (panel != null)
            {
                // The right button gives -1, less detail; any other button +1, more.
                statusLabel.Text = Filter.zoomLevelInOut(button == MouseButtons.Right ? -1 : 1, panel.Namespace, "");
                showChart();
            }
        }
        #endregion

        #region updates
        private void addDataUpdater(Importer file)
        {
            // Only a file resource with a version and a non-empty download base gets an updater,
            // and only after OnShown.
            if (updatesStarted && file.ResourceIsFile && file.Information.Version != null && !string.IsNullOrEmpty(file.Information.DownloadBase))
            {
                DataUpdater updater = new DataUpdater(file.Resource, file.Information.Version, file.Information.DownloadBase);
                // The updater is told when the file's importer closes.
                file.Closed += updater.Importer_Closed;
                UpdateManager.Instance.add(updater);
            }
        }

        /// <summary>
        /// Asks once per type of available update; the accepted ones run one after the other off
        /// the window's thread.
        /// </summary>
        private void offerUpdates(UpdateManager manager)
        {
            List<string> accepted = new List<string>();
            // Asked in a fixed order: data, news, then the program.
            foreach (string type in new[] { DataUpdater.UpdaterType, NewsUpdater.UpdaterType, SoftwareUpdater.UpdaterType })
            {
                // HashSet.Add returns false for a type already offered, and the && stops before
                // the message box, so no type is asked about twice.
                if (manager.updatesAvailable(type) && offeredUpdates.Add(type) &&
                    MessageBox.Show(this, translate("UpdateAvailable", "Eine Aktualisierung ist verfügbar") + ": " + type, Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    accepted.Add(type);
                }
            }
            if (accepted.Count > 0)
            {
                // The updates run on a background thread so the window stays responsive and the
                // thread does not keep the process alive.
                new Thread(() =>
                {
                    foreach (string type in accepted)
                    {
                        manager.update(type);
                        // BeginInvoke moves updateDone onto the window's thread, since it touches
                        // controls.
                        BeginInvoke((MethodInvoker)(() => updateDone(type)));
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// After a data update the source is loaded again; after a news update the news are shown.
        /// </summary>
        private void updateDone(string type)
        {
            // Clears the download progress text.
            statusLabel.Text = "";
            if (UpdateManager.Instance.updated(type) && type == DataUpdater.UpdaterType)
            {
                // Reloads so the updated data file is shown.
                reloadSource();
            }
            if (UpdateManager.Instance.updated(type) && type == NewsUpdater.UpdaterType)
            {
                MessageBox.Show(this, NewsText);
            }
        }

        public void reloadSource()
        {
            // Needs a shown source; it is also recorded again in the recent list.
            openSource(DataManager.Importer.Type, DataManager.Importer.Resource);
        }
        #endregion

        #region help
        /// <summary>
        /// The news in the current language.
        /// </summary>
        public string NewsText
        {
            get
            {
                // News entries of the current language, each date, header and body on its own
                // line, separated by a blank line; an empty string when there are none.
                return string.Join("\r\n\r\n", Config.Instance.News.Where(n => n.Language == Config.Instance.Language)
                                                                   .Select(n => n.Date + "\r\n" + n.Header + "\r\n" + n.Body));
            }
        }

        public string LicenseText
        {
            get
            {
                // Permanent wins over valid; anything else counts as no valid license.
                License license = License.getLicense();
                if (license.IsPermanent)
                {
                    return translate("LicensePermanent", "Unbegrenzte Lizenz");
                }
                if (license.IsValid)
                {
                    return translate("LicenseValidUntil", "Lizenz gültig bis") + " " + license.ExpirationDate.ToShortDateString();
                }
                return translate("LicenseExpired", "Keine gültige Lizenz");
            }
        }

        /// <summary>
        /// Stores the key and checks it again at once; it counts only when the check accepts it.
        /// </summary>
        public bool enterLicenseKey(string key)
        {
            // Trimmed so the stored key and the comparison below use the same text.
            key = key.Trim();
            License.setLicense(key);
            License license = License.getLicense();
            // The key must also match, so an earlier valid license does not make a wrong key look
            // accepted.
            return license.IsValid && license.LicenseKey == key;
        }

        private void askLicense()
        {
            Form dialog = new Form { Text = translate("License", "Lizenz"), Width = 400, Height = 150 };
            Label status = new Label { Text = LicenseText, Dock = DockStyle.Top };
            TextBox key = new TextBox { Dock = DockStyle.Top };
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // Both are docked to the top and the later one docks first, so the status label sits
            // above the key box.
            dialog.Controls.Add(key);
            dialog.Controls.Add(status);
            dialog.Controls.Add(ok);
            // A blank key shows no message and changes nothing.
            if (dialog.ShowDialog(this) == DialogResult.OK && key.Text.Trim() != "")
            {
                MessageBox.Show(this, enterLicenseKey(key.Text) ? LicenseText : translate("LicenseInvalid", "Der Lizenzschlüssel ist ungültig."));
            }
        }
        #endregion
    }
}
