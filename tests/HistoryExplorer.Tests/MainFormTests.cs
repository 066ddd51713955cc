/*
 * Drives MainForm end to end: opens a source by path, calls its search, highlight, zoom, pan,
 * selection, export, print, copy and paste, menu and licence methods. It checks ShownItems,
 * StatusText and the DrawingManager. WithForm shows the form, runs one test body and always closes
 * the form. BibleXml supplies five items in two namespaces. The restart test reads a freshly built
 * Config to check what the form stored.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HistoryData;
using HistoryDrawing;
using HistoryExplorer;
using HistoryUtils;
using Xunit;
using Panel = HistoryDrawing.Panel;

namespace HistoryExplorer.Tests
{
    public class MainFormTests
    {
        // The asserted texts are German, whatever the machine's locale.
        public MainFormTests()
        {
            Config.Instance.Language = "de";
        }

        /// <summary>
        /// Abraham and David are spans, Isaac and Temple are events, and Jacob is the one item at
        /// level 2.
        /// </summary>
        private static string BibleXml(string dir)
        {
            string bc = "BeforeChrist";
            return TestFiles.WriteXml(dir, "bible.xml",
                TestFiles.Item("Abraham", "Bible.Patriarchs", TestFiles.Date("Start", "2000", bc), TestFiles.Date("End", "1825", bc)),
                TestFiles.Item("Isaac", "Bible.Patriarchs", TestFiles.Date("Start", "1900", bc)),
                TestFiles.Item("Jacob", "Bible.Patriarchs", TestFiles.Date("Start", "1840", bc), null, 2),
                TestFiles.Item("David", "Bible.Kings", TestFiles.Date("Start", "1010", bc), TestFiles.Date("End", "970", bc)),
                TestFiles.Item("Temple", "Bible.Kings", TestFiles.Date("Start", "960", bc)));
        }

        /// <summary>
        /// A null path starts the form without a command-line argument; the form is closed even
        /// when an assertion fails.
        /// </summary>
        internal static void WithForm(string path, Action<MainForm> test)
        {
            var form = new MainForm(path == null ? new string[0] : new[] { path });
            try
            {
                form.Show();
                test(form);
            }
            finally
            {
                form.Close();
            }
        }

        private static string[] Shown(MainForm form)
        {
            return form.ShownItems.Select(i => i.Name).OrderBy(n => n).ToArray();
        }

        private static void AssertChartIsShown(MainForm form)
        {
            // The form must hold exactly one WinForms panel with exactly one picture box, and that
            // box must show the renderer's current image.
            PictureBox box = form.Controls.OfType<System.Windows.Forms.Panel>().Single().Controls.OfType<PictureBox>().Single();
            Assert.Same(form.DrawingManager.ImageRenderer.Image, box.Image);
        }

        /// <summary>
        /// A drawing's position is relative to its parent panel, so the parent's zero point is
        /// added. The extra 2 pixels land just inside the drawing's top-left corner.
        /// </summary>
        private static Point At(Drawing d)
        {
            Panel frame = d.Parent;
            return new Point((int)(d.X + frame.PointZeroX) + 2, d.Y + frame.PointZeroY + 2);
        }

        /// <summary>
        /// Follows the menu by item text, taking each level from the previous item's drop-down, and
        /// clicks the last item. Single throws unless exactly one item matches, and at least one
        /// text is needed.
        /// </summary>
        private static void ClickMenu(MainForm form, params string[] path)
        {
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("xlsx")]
        [InlineData("dir")]
        public void OpeningASourceDrawsItsChart(string kind)
        {
            string dir = TestFiles.NewFolder();
            // For "dir" the folder itself is opened, and both files are written into it, giving 5
            // + 1 = 6 items.
            string path = kind == "xml" ? BibleXml(dir)
                        : kind == "xlsx" ? TestFiles.WriteXlsx(dir, "egypt.xlsx", "1.0", new[] { "Pyramid", "Egypt", "2560", "vC" })
                        : dir;
            if (kind == "dir")
            {
                BibleXml(dir);
                TestFiles.WriteXlsx(dir, "egypt.xlsx", "1.0", new[] { "Pyramid", "Egypt", "2560", "vC" });
            }

            WithForm(path, form =>
            {
                Assert.NotNull(form.DrawingManager.HistoryDrawing);
                Assert.Equal(kind == "xml" ? 5 : kind == "xlsx" ? 1 : 6, form.ShownItems.Count);
                // The opened path becomes the first recent file.
                Assert.Equal(path, Config.Instance.RecentFiles[0]);
            });
        }

        [Fact]
        public void SearchAndHighlightApplyToTheChart()
        {
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                // A query that matches nothing empties the chart, and an empty query brings the
                // items back.
                form.search("zzz");
                Assert.Empty(form.ShownItems);
                form.search("");
                AssertChartIsShown(form);
                form.search("isaac | temple");
                Assert.Equal(new[] { "Isaac", "Temple" }, Shown(form));
                form.search("");
                // Highlighting does not filter; the match is collected in
                // GroupedHighlightCollection.
                form.highlight("david");
                Assert.Equal("David", form.DrawingManager.AutoGroup.GroupedHighlightCollection.Single().Name);
            });
        }

        [Fact]
        public void ZoomAndDetailLevelsChangeWhatIsDrawn()
        {
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                // Eight zoom steps narrow the window until fewer than five items remain, and the
                // status shows the date range.
                for (int n = 0; n < 8; n++)
                {
                    form.zoomTime(1);
                }
                Assert.True(form.ShownItems.Count < 5);
                Assert.Contains("Chr.", form.StatusText);
                form.panTime(-1);
                form.resetZoom();
                Assert.Equal(5, form.ShownItems.Count);

                // One level down from the start hides Jacob, who is at level 2.
                form.zoomLevel(-1);
                Assert.Equal("Level 1", form.StatusText);
                Assert.DoesNotContain("Jacob", Shown(form));
            });
        }

        [Fact]
        public void DeselectedNamespacesHideTheirItems()
        {
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                form.setDeselectedNamespaces(new[] { "Bible.Kings" }.ToList());
                Assert.Equal(new[] { "Abraham", "Isaac", "Jacob" }, Shown(form));
                // The deselected namespace gets no panel at all.
                Assert.Null(form.DrawingManager.getPanelByNameSpace(new Namespace("Bible.Kings"), false));
                form.setDeselectedNamespaces(new string[0].ToList());
            });
        }

        [Fact]
        public void MouseSelectsZoomsToARangeAndChangesDetail()
        {
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                DrawingManager dm = form.DrawingManager;
                Panel patriarchs = dm.getPanelByNameSpace(new Namespace("Bible.Patriarchs"), false);
                ItemDrawing isaac = patriarchs.Childs.OfType<ItemDrawing>().Single(d => d.Item.Name == "Isaac");
                Point p = At(isaac);
                // Selecting Isaac puts its display information into the status text.
                form.selectAt(p.X, p.Y);
                Assert.Equal(isaac.Item.DisplayInformation, form.StatusText);

                // A right double-click on the Patriarchs panel lowers that namespace's detail, so
                // Jacob disappears.
                form.doubleClickAt(At(patriarchs).X, At(patriarchs).Y, MouseButtons.Right);
                Assert.DoesNotContain("Jacob", Shown(form));

                int y = dm.ImageRenderer.YOffset + 2;
                // Two left double-clicks at 1950 BC and 1850 BC zoom to that range, which only
                // Abraham (2000 to 1825 BC) and Isaac (1900 BC) reach.
                form.doubleClickAt((int)(dm.getXForDateTime(new BigDateTime("1950", BigDateTime.CalenderType.BeforeChrist)) + dm.HistoryDrawing.PointZeroX), y, MouseButtons.Left);
                form.doubleClickAt((int)(dm.getXForDateTime(new BigDateTime("1850", BigDateTime.CalenderType.BeforeChrist)) + dm.HistoryDrawing.PointZeroX), y, MouseButtons.Left);
                Assert.Equal(new[] { "Abraham", "Isaac" }, Shown(form));
            });
        }

        [Fact]
        public void DoubleClickOnAGroupItemStopsGroupingInItsNamespace()
        {
            string dir = TestFiles.NewFolder();
            // Sixty items in one namespace across three start years get grouped on load.
            string file = TestFiles.WriteXml(dir, "crowd.xml", Enumerable.Range(0, 60).Select(n => TestFiles.Item("crowd" + n, "Crowd", TestFiles.Date("Start", (100 + n % 3).ToString()))).ToArray());
            WithForm(file, form =>
            {
                Panel crowd = form.DrawingManager.getPanelByNameSpace(new Namespace("Crowd"), false);
                ItemDrawing group = crowd.Childs.OfType<ItemDrawing>().First(d => form.DrawingManager.AutoGroup.IsGroupItem(d.Item));
                // Double-clicking a group item stops grouping in Crowd, so all 60 items are drawn
                // singly.
                form.doubleClickAt(At(group).X, At(group).Y, MouseButtons.Left);
                Assert.Equal(60, form.DrawingManager.getPanelByNameSpace(new Namespace("Crowd"), false).Childs.OfType<ItemDrawing>().Count());
            });
        }

        [Fact]
        public void ExportWritesThePngAndPrintingYieldsPages()
        {
            string png = Path.Combine(TestFiles.NewFolder(), "chart.png");
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                form.exportImage(png);
                using (var image = new Bitmap(png))
                {
                    // The PNG has the renderer's size and more than 100 opaque dark pixels.
                    Assert.Equal(form.DrawingManager.ImageRenderer.Width, image.Width);
                    Assert.Equal(form.DrawingManager.ImageRenderer.Height, image.Height);
                    Assert.True(ChartTests.CountPixels(image, c => c.A == 255 && c.R < 128) > 100);
                }
                // The preview controller collects pages instead of printing, so at least one page
                // must be recorded.
                var preview = new PreviewPrintController();
                form.print(preview);
                Assert.NotEmpty(preview.GetPreviewPageInfo());
            });
        }

        [Fact]
        public void CopiedItemsPasteIntoANewCollection()
        {
            string xml = null;
            WithForm(BibleXml(TestFiles.NewFolder()), form =>
            {
                // The XML text from the first form is pasted into the second one.
                xml = form.itemsAsText("xml");
                Assert.Contains("\"Abraham\";\"Bible.Patriarchs\"", form.itemsAsText("csv"));
                Assert.StartsWith("Abraham\tBible.Patriarchs\t", form.itemsAsText("text"));
            });
            WithForm(null, form =>
            {
                // A fresh "new" collection takes the pasted items and counts as modified.
                form.openSource("new", null);
                form.paste(xml);
                Assert.Equal(new[] { "Abraham", "David", "Isaac", "Jacob", "Temple" }, Shown(form));
                AssertChartIsShown(form);
                Assert.True(DataManager.Importer.isModified());
            });
        }

        [Fact]
        public void RecentFilesSourceAndViewSettingsPersistAcrossARestart()
        {
            string file = BibleXml(TestFiles.NewFolder());
            bool images = Config.Instance.ShowImages;
            WithForm(file, form =>
            {
                // Toggles ShowImages, whose old value is kept to restore it afterwards.
                ClickMenu(form, "Ansicht", "Bilder anzeigen");
                ClickMenu(form, "Ansicht", "Darstellung", "Graustufen");
                Assert.Equal(DrawingManager.RenderMode.Grayscale, form.DrawingManager.CurrentRenderMode);
                // After switching to English, the status uses the "B.C." range format.
                ClickMenu(form, "Ansicht", "Sprache", "en");
                form.zoomTime(1);
                Assert.Matches(@"^\d+ B\.C\. - \d+ B\.C\. \(\d+ years\)$", form.StatusText);
            });

            // The non-public constructor builds a second Config, as on a restart. It is created
            // before the shared instance is reset, so it reads the values stored during this run.
            Config again = (Config)Activator.CreateInstance(typeof(Config), true);
            Config.Instance.RenderMode = 0;
            Config.Instance.ShowImages = images;
            Assert.Equal(file, again.RecentFiles[0]);
            Assert.Equal("xml", again.ImporterType);
            Assert.Equal(file, again.ImporterRessource);
            Assert.Equal(!images, again.ShowImages);
            Assert.Equal(1, again.RenderMode);
            Assert.Equal("en", again.Language);
        }

        [Fact]
        public void LicenceRefusesAnInvalidKeyAndNewsFollowTheLanguage()
        {
            WithForm(null, form =>
            {
                // The temporary licence is shown, an invalid key is refused, and the refused key
                // is not kept.
                Assert.StartsWith("Lizenz gültig bis", form.LicenseText);
                Assert.False(form.enterLicenseKey("0123456789ABCDEF"));
                Assert.True(License.getLicense().IsTemporary);
                Assert.NotEqual("0123456789ABCDEF", License.getLicense().LicenseKey);

                // The news item for the current language must appear in the form's news text.
                News news = Config.Instance.News.First(n => n.Language == Config.Instance.Language);
                Assert.Contains(news.Header, form.NewsText);
            });
        }
    }
}
