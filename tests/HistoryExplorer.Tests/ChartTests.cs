/*
 * Builds charts from in-memory items through the "new" importer and a DrawingManager hosted in an
 * 800x600 WinForms panel. The tests then check panel nesting, the mapping between time and x, row
 * snapping, culling to the visible area, single-child mode, control rescaling, grayscale output
 * and time-scale labels. Chart sets the static DataManager.Importer, so each new chart replaces
 * the data of the one before. Drawn texts are captured by swapping in a RecordingRenderer for one
 * redraw. Tests that change Config.Instance or ScaleHelper.ScaleFactor put the old values back in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PictureBox = System.Windows.Forms.PictureBox;
using Panel = HistoryDrawing.Panel;
using HistoryData;
using HistoryDrawing;
using HistoryUtils;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// Keeps the texts that the chart draws.
        /// </summary>
        private class RecordingRenderer : ImageRenderer
        {
            /// <summary>
            /// Kept in call order; a text drawn twice appears twice.
            /// </summary>
            public List<string> Texts = new List<string>();
            public RecordingRenderer(ImageRenderer previous, DrawingManager dm)
                : base(dm, previous.Width, previous.Height, previous.Width, previous.Height)
            {
            }
            public override void drawString(string text, Font font, Brush brush, int x, int y)
            {
                Texts.Add(text);
                base.drawString(text, font, brush, x, y);
            }
        }

        /// <summary>
        /// End stays null when not given, so the item is an event rather than a span. Start and End
        /// always share one calendar type.
        /// </summary>
        internal static Item NewItem(string name, string ns, string start, string end = null, string group = null,
                                     BigDateTime.CalenderType calender = BigDateTime.CalenderType.AfterChrist)
        {
            return new Item { Name = name, Namespace = new Namespace(ns), Start = new BigDateTime(start, calender), End = end == null ? null : new BigDateTime(end, calender), Group = group };
        }

        /// <summary>
        /// The picture box is put inside a panel because a box without a parent gets an offscreen
        /// renderer, as the last check of OnScreenOnlyTheVisibleAreaIsDrawn shows. loadItems(null)
        /// lays out the chart before it is returned.
        /// </summary>
        internal static DrawingManager Chart(params Item[] items)
        {
            Importer imp = DataManager.GetImporter("new", null);
            foreach (Item i in items)
            {
                imp.addItem(i);
            }
            // The importer is static, so this replaces the data of any chart built earlier.
            DataManager.Importer = imp;
            var panel = new System.Windows.Forms.Panel { Width = 800, Height = 600 };
            var pictureBox = new PictureBox();
            panel.Controls.Add(pictureBox);
            var dm = new DrawingManager(pictureBox);
            dm.loadItems(null);
            return dm;
        }

        /// <summary>
        /// Two patriarch events, one span (Exodus, 1446 to 1406 BC), one more event under Bible and
        /// a Flood item in group "global" with an empty namespace, all BC.
        /// </summary>
        private static DrawingManager SmallChart()
        {
            var bc = BigDateTime.CalenderType.BeforeChrist;
            return Chart(NewItem("Abraham", "Bible.Patriarchs", "2000", null, null, bc),
                         NewItem("Isaac", "Bible.Patriarchs", "1900", null, null, bc),
                         NewItem("Exodus", "Bible", "1446", "1406", null, bc),
                         NewItem("Temple", "Bible", "960", null, null, bc),
                         NewItem("Flood", "", "2300", null, "global", bc));
        }

        /// <summary>
        /// The recorder is in place for exactly one redraw and the screen renderer is restored
        /// afterwards. Later drawing therefore goes to the original image, and the list covers only
        /// that redraw.
        /// </summary>
        private static List<string> Record(DrawingManager dm)
        {
            ImageRenderer screen = dm.ImageRenderer;
            var recorder = new RecordingRenderer(screen, dm);
            dm.ImageRenderer = recorder;
            dm.redraw();
            dm.ImageRenderer = screen;
            return recorder.Texts;
        }

        /// <summary>
        /// Visits every pixel through GetPixel and counts those the test accepts; an image with no
        /// pixels gives 0.
        /// </summary>
        internal static int CountPixels(Bitmap image, Func<Color, bool> test)
        {
            int count = 0;
            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    if (test(image.GetPixel(x, y)))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        [Fact]
        public void ChartNestsNamespacePanelsAndPlacesItemsApart()
        {
            DrawingManager dm = SmallChart();

            // Exodus has an End, so it is the one TimeSpan under Bible, while Abraham and Isaac
            // are the two Events under Patriarchs.
            Panel bible = dm.getPanelByNameSpace(new Namespace("Bible"), false);
            Panel patriarchs = dm.getPanelByNameSpace(new Namespace("Bible.Patriarchs"), false);
            Assert.Same(bible, patriarchs.Parent);
            Assert.Same(dm.HistoryDrawing.TimeScalePanel, bible.Parent);
            Assert.Single(bible.Childs.OfType<HistoryDrawing.TimeSpan>());
            Assert.Equal(2, patriarchs.Childs.OfType<Event>().Count());
            // Flood, in group "global", is the only global event.
            Assert.Single(dm.getGlobalEvents());
            // In each panel, every item drawing and sub-panel is compared with every other one;
            // the hint output is ignored.
            foreach (Panel p in new[] { bible, patriarchs, dm.HistoryDrawing.TimeScalePanel })
            {
                var drawings = p.Childs.Where(c => c is ItemDrawing || c is Panel).ToList();
                foreach (Drawing a in drawings)
                {
                    int hint;
                    Assert.DoesNotContain(drawings, b => b != a && a.overlapping(b, out hint));
                }
            }
            List<string> texts = Record(dm);
            Assert.Contains("Abraham", texts);
            Assert.Contains("Exodus", texts);
            Assert.Contains("Patriarchs", texts);
            Assert.Contains("HistoryExplorer Evaluation", texts);
            // More than 100 pixels with a red channel below 128 show that something was painted,
            // not only recorded as text.
            Assert.True(CountPixels(dm.ImageRenderer.Image, c => c.R < 128) > 100);
        }

        [Fact]
        public void TimeMapsToXAndBackWithinTheScaleBounds()
        {
            DrawingManager dm = SmallChart();
            BigDateTime exodus = new BigDateTime("1446", BigDateTime.CalenderType.BeforeChrist);
            // The x is relative to the time scale's zero point, so PointZeroX is added before
            // mapping back. The round trip must land within one year of 1446 BC.
            long x = dm.getXForDateTime(exodus);
            BigDateTime back = dm.getDateTimeForX((int)(x + dm.HistoryDrawing.PointZeroX));
            Assert.InRange(back.SecondsInCalenderC - exodus.SecondsInCalenderC, -BigDateTime.SecondsPerYear, BigDateTime.SecondsPerYear);
            // dm.Start maps to 0. An earlier time is clamped to 0 by default, and it gives a
            // negative x only when false is passed.
            Assert.Equal(0, dm.getXForDateTime(dm.Start));
            Assert.Equal(0, dm.getXForSecondInCalenderC(dm.Start.SecondsInCalenderC - 1000000000));
            Assert.True(dm.getXForSecondInCalenderC(dm.Start.SecondsInCalenderC - 1000000000, false) < 0);

            // Ten seconds are drawn at DotsPerMinuteMax, 600 a minute, then widened to MinDrawingWidth.
            dm = Chart(NewItem("a", "A", "1.1.2000 0:00:00"), NewItem("b", "A", "1.1.2000 0:00:10"));
            Assert.Equal(Config.Instance.MinDrawingWidth, dm.getXForDateTime(dm.End));
            // A range from year 1 to year 10000000000 is clamped to MaxDrawingWidth.
            dm = Chart(NewItem("a", "A", "10000000000", null), NewItem("b", "A", "1"));
            Assert.Equal(Config.Instance.MaxDrawingWidth, dm.getXForDateTime(dm.End));
        }

        [Fact]
        public void RowsSnapToRowHeightPlusOne()
        {
            DrawingManager dm = SmallChart();
            // Rows lie RowHeight + 1 apart, and getNextRowPosition rounds up to the next multiple:
            // 0 gives 0, 1 and step give step, and step + 1 gives 2 * step.
            int step = dm.RowHeight + 1;
            Assert.Equal(new[] { 0, step, step, 2 * step }, new[] { 0, 1, step, step + 1 }.Select(dm.getNextRowPosition));
        }

        [Fact]
        public void OnScreenOnlyTheVisibleAreaIsDrawn()
        {
            DrawingManager dm = SmallChart();
            ImageRenderer screen = dm.ImageRenderer;
            // An x relative to the chart's zero point that lands 10 pixels past the right edge of
            // the visible window (XOffset + VisibleWidth).
            long outside = -dm.HistoryDrawing.PointZeroX + screen.XOffset + screen.VisibleWidth + 10;

            // drawPanel reports whether it drew. The absolute x 0 is inside the window, so it
            // draws, and the x past the edge does not.
            Assert.True(dm.drawPanel(dm.HistoryDrawing, Color.Red, -dm.HistoryDrawing.PointZeroX, 0, 10, 10, 255, 0, null, false, false));
            Assert.False(dm.drawPanel(dm.HistoryDrawing, Color.Red, outside, 0, 10, 10, 255, 0, null, false, false));
            // A half-scale renderer of half the size draws the same out-of-window panel, so only
            // the screen renderer skips it.
            dm.ImageRenderer = new ScaleImageRenderer(screen, dm, 0.5f, false, screen.Width / 2, screen.Height / 2);
            Assert.True(dm.drawPanel(dm.HistoryDrawing, Color.Red, outside, 0, 10, 10, 255, 0, null, false, false));
            // A picture box outside a panel gets an offscreen image of its own.
            Assert.False(new DrawingManager(new PictureBox()).ImageRenderer.RenderToScreen);
        }

        [Fact]
        public void WithoutPanelsASingleItemStandsForItsNamespaceUntilASecondComes()
        {
            // Config.Instance is shared by all tests, so the flag is restored in finally.
            bool showPanels = Config.Instance.ShowPanels;
            Config.Instance.ShowPanels = false;
            try
            {
                DrawingManager dm = Chart(NewItem("Noah", "Flood", "2300"), NewItem("Abraham", "Bible", "2000"));
                Panel flood = dm.getPanelByNameSpace(new Namespace("Flood"), false);
                // Flood holds only Noah, so its panel is in single-child mode.
                Assert.True(flood.SingleChildMode);
                // Single-child mode is recomputed by prepareDrawing, so the second item clears it
                // only after that call.
                flood.addItem(NewItem("Ark", "Flood", "2290"));
                dm.HistoryDrawing.prepareDrawing();
                Assert.False(flood.SingleChildMode);
            }
            finally
            {
                Config.Instance.ShowPanels = showPanels;
            }
        }

        [Fact]
        public void RescaleWorksFromTheOriginalSizes()
        {
            var root = new System.Windows.Forms.Form();
            // Hooking ControlAdded registers the label with the helper when it is added to the
            // form.
            var helper = new ScaleHelper(root);
            root.ControlAdded += helper.controlAdded;
            var label = new System.Windows.Forms.Label { Font = new Font(FontFamily.GenericSansSerif, 10f), Height = 20 };
            root.Controls.Add(label);
            try
            {
                ScaleHelper.ScaleFactor = new SizeF(1.5f, 1.5f);
                // A second rescale still gives 15 and 30 (10 * 1.5, 20 * 1.5), so scaling works
                // from the first sizes and does not compound.
                helper.rescale();
                helper.rescale();
                Assert.Equal(15f, label.Font.Size);
                Assert.Equal(30, label.Height);
                // Removing and re-adding the scaled label must not record 15 and 30 as its base
                // sizes; at factor 1 it goes back to 10 and 20.
                root.Controls.Remove(label);
                root.Controls.Add(label);

                ScaleHelper.ScaleFactor = new SizeF(1f, 1f);
                helper.rescale();
                Assert.Equal(10f, label.Font.Size);
                Assert.Equal(20, label.Height);
            }
            finally
            {
                // ScaleFactor is static, so it is reset even when an assertion fails.
                ScaleHelper.ScaleFactor = new SizeF(1f, 1f);
            }
        }

        [Fact]
        public void GrayscaleModeLeavesNoColouredPixel()
        {
            // Render mode 1 is expected to select Grayscale; mode 0 is restored in finally.
            Config.Instance.RenderMode = 1;
            try
            {
                DrawingManager dm = SmallChart();
                Assert.Equal(DrawingManager.RenderMode.Grayscale, dm.CurrentRenderMode);
                // A pixel counts as coloured when red and green, or green and blue, differ by more
                // than 8.
                Assert.Equal(0, CountPixels(dm.ImageRenderer.Image, c => Math.Abs(c.R - c.G) > 8 || Math.Abs(c.G - c.B) > 8));
            }
            finally
            {
                Config.Instance.RenderMode = 0;
            }
        }

        [Fact]
        public void TimeScaleTicksStepFromBeforeChristToAnnoDomini()
        {
            // The range runs from 35 BC to AD 35, so the scale crosses from one era to the other.
            DrawingManager dm = Chart(NewItem("a", "A", "35", null, null, BigDateTime.CalenderType.BeforeChrist), NewItem("b", "A", "35"));
            // Only texts made entirely of digits are taken as tick labels. There is no year 0, so
            // 1 follows 10 BC.
            var ticks = Record(dm).Where(t => t.All(char.IsDigit)).ToList();

            // Labels above and below the scale: 30, 20, 10 BC, then 1, 10, 20, 30 AD.
            Assert.Equal(new[] { "30", "20", "10", "1", "10", "20", "30" }, ticks.Where((t, n) => n % 2 == 0));
        }
    }
}
