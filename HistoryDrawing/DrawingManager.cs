using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using HistoryData;
using HistoryUtils;

namespace HistoryDrawing
{
    /// <summary>
    /// Lays out the filtered items as a <see cref="HistoryDrawing"/> and hands the drawing
    /// primitives of all drawings, in absolute chart coordinates, to the current
    /// <see cref="ImageRenderer"/>.
    /// </summary>
    public class DrawingManager
    {
        public enum RenderMode { Color = 0, Grayscale = 1, BlackWhite = 2 }
        public enum Direction { Up, Down, Left, Right }
        public enum Alignment { Left, Center, Right }

        private PictureBox pictureBox;
        private IList<Drawing> drawings = new List<Drawing>();
        private IDictionary<string, Panel> panels = new Dictionary<string, Panel>();
        private IDictionary<string, Image> imageCache = new Dictionary<string, Image>();
        private ItemCollection shownItems = new ItemCollection();
        private double pixelsPerSecond = 1;

        /// <summary>
        /// The picture box must sit in a Windows Forms panel, which gets the scroll bars and
        /// forwards the mouse events.
        /// </summary>
        public DrawingManager(PictureBox pb)
        {
            pictureBox = pb;
            ColorManager = new ColorManager();
            AutoGroup = new SmartAutoGroup();
            // The renderer reads the mode in its constructor.
            CurrentRenderMode = (RenderMode)Config.Instance.RenderMode;
            ImageRenderer = new ImageRenderer(this, pb);
        }

        public RenderMode CurrentRenderMode { get; private set; }
        /// <summary>
        /// Export and printing switch to their own renderer and back.
        /// </summary>
        public ImageRenderer ImageRenderer { get; set; }
        public HistoryDrawing HistoryDrawing { get; private set; }
        public ColorManager ColorManager { get; private set; }
        public SmartAutoGroup AutoGroup { get; private set; }
        public BigDateTime Start { get; private set; }
        /// <summary>
        /// Starts at the period end of the last item, so the end second is its own start.
        /// </summary>
        public BigDateTime End { get; private set; }
        public int RowHeight { get; private set; }
        public Item SelectedItem { get; set; }
        public Drawing DrawingPointedTo { get; set; }

        /// <summary>
        /// Filters the loaded items, groups them and lays them out, namespace panels nested as
        /// their namespaces, then draws the chart.
        /// </summary>
        public void loadItems(Filter filter, Filter highlightFilter = null)
        {
            CurrentRenderMode = (RenderMode)Config.Instance.RenderMode;
            ImageRenderer.renderModeChanged();
            RowHeight = Math.Max(4, (int)measureString("Xg", Config.Instance.ChartFontCurrent).Height - 4);
            ColorManager.reset();
            drawings = new List<Drawing>();
            panels = new Dictionary<string, Panel>();
            DrawingPointedTo = null;
            HistoryDrawing = null;

            ItemCollection items = DataManager.LoadedItems == null ? new ItemCollection() : DataManager.LoadedItems.filter(filter);
            if (items.isEmpty())
            {
                shownItems = items;
                ImageRenderer.setDefaultImage();
                return;
            }
            ItemCollection highlighted = highlightFilter == null ? null : items.filter(highlightFilter);
            BigDateTime start, end;
            items.getStartEndTimes(out start, out end, true);
            if (filter != null && filter.HaveTimes && filter.FilterStart != null && filter.FilterEnd != null)
            {
                start = filter.FilterStart;
                end = filter.FilterEnd;
            }
            Start = new BigDateTime(start.SecondsInCalenderC);
            End = new BigDateTime(end.SecondsPeriodEndInCalenderC);
            setScale();

            AutoGroup.OriginalCollection = items;
            AutoGroup.OriginalHighlightCollection = highlighted;
            // Items within one row height of time fall into one group.
            AutoGroup.TimeSpanWidthSeconds = (long)(RowHeight / pixelsPerSecond);
            shownItems = AutoGroup.performGrouping();
            ISet<string> highlightKeys = new HashSet<string>();
            foreach (Item i in AutoGroup.GroupedHighlightCollection)
            {
                highlightKeys.Add(i.Key);
            }

            HistoryDrawing = new HistoryDrawing();
            HistoryDrawing.DrawingManager = this;
            HistoryDrawing.Name = Config.Instance.ChartTitle;
            HistoryDrawing.setup();
            ISet<string> added = new HashSet<string>();
            foreach (Item i in shownItems)
            {
                if (added.Add(i.Key))
                {
                    ItemDrawing d = getItemDrawing(i);
                    d.Highlight = highlightKeys.Contains(i.Key);
                    getPanelByNameSpace(i.Namespace, true).addChild(d);
                }
            }
            HistoryDrawing.prepareDrawing();
            // The chart's own box starts at absolute (0, 0).
            HistoryDrawing.PointZeroX = -HistoryDrawing.X;
            HistoryDrawing.PointZeroY = -HistoryDrawing.Y;
            HistoryDrawing.doAbsolutPositioning();
            ImageRenderer.resize(HistoryDrawing.Width, HistoryDrawing.Height);
            redraw();
        }

        /// <summary>
        /// Fits the time span into the visible width, bounded by the dots per 1000 years and per
        /// minute and by the chart width settings.
        /// </summary>
        private void setScale()
        {
            Config config = Config.Instance;
            double span = Math.Max(1.0, (double)End.SecondsInCalenderC - Start.SecondsInCalenderC);
            int visibleWidth = pictureBox.Parent != null ? pictureBox.Parent.ClientSize.Width : pictureBox.Width;
            pixelsPerSecond = Math.Max(1, visibleWidth - 2 * (2 * RowHeight + 4)) / span;
            pixelsPerSecond = Math.Max(pixelsPerSecond, config.DotsPer1000YearMin / (1000.0 * BigDateTime.SecondsPerYear));
            pixelsPerSecond = Math.Min(pixelsPerSecond, config.DotsPerMinuteMax / 60.0);
            pixelsPerSecond = Math.Max(pixelsPerSecond, config.MinDrawingWidth / span);
            pixelsPerSecond = Math.Min(pixelsPerSecond, config.MaxDrawingWidth / span);
        }

        /// <summary>
        /// Paints the laid-out chart again, for example after scrolling or once per printed page.
        /// </summary>
        public void redraw()
        {
            if (HistoryDrawing == null)
            {
                ImageRenderer.setDefaultImage();
                return;
            }
            ImageRenderer.startDrawing();
            // drawBackground decides what draw paints, so it runs first.
            HistoryDrawing.drawBackground();
            HistoryDrawing.draw();
            ImageRenderer.drawingComplete();
        }

        /// <summary>
        /// The chart keeps its layout for printing; the printer lays its page grid over it.
        /// </summary>
        public void initializedPrinting(int pageWidth, int pageHeight)
        {
        }

        internal void addDrawing(Drawing d)
        {
            drawings.Add(d);
        }

        #region time and position
        /// <summary>
        /// The x of a second, counted from Start. With clampToChart, seconds outside the chart
        /// are moved to its edge.
        /// </summary>
        public long getXForSecondInCalenderC(long sec, bool clampToChart = true)
        {
            if (clampToChart)
            {
                sec = Math.Max(Start.SecondsInCalenderC, Math.Min(End.SecondsInCalenderC, sec));
            }
            return (long)Math.Round(((double)sec - Start.SecondsInCalenderC) * pixelsPerSecond);
        }

        public long getXForDateTime(BigDateTime t)
        {
            return getXForSecondInCalenderC(t.SecondsInCalenderC);
        }

        /// <summary>
        /// The inverse of getXForSecondInCalenderC for an absolute x.
        /// </summary>
        public BigDateTime getDateTimeForX(int absX)
        {
            return new BigDateTime(Start.SecondsInCalenderC + (long)Math.Round((absX - HistoryDrawing.PointZeroX) / pixelsPerSecond));
        }

        /// <summary>
        /// The first row start at or below y; rows are RowHeight plus one pixel apart.
        /// </summary>
        public int getNextRowPosition(int y)
        {
            int step = RowHeight + 1;
            return (int)Math.Ceiling(y / (double)step) * step;
        }

        /// <summary>
        /// Absolute mouse coordinates against the drawing's absolute box, edges included.
        /// </summary>
        public bool drawingIncludesLocation(Drawing d, int absX, int absY)
        {
            int x = getAbsoluteX(d, d.X);
            int y = getAbsoluteY(d, d.Y);
            return absX >= x && absX <= x + d.Width && absY >= y && absY <= y + d.Height;
        }

        /// <summary>
        /// A drawing's coordinates are in its parent's frame; the chart itself has no parent.
        /// </summary>
        private Panel getFrame(Drawing d)
        {
            return d.Parent ?? (Panel)d;
        }

        private int getAbsoluteX(Drawing d, long x)
        {
            return (int)(x + getFrame(d).PointZeroX);
        }

        private int getAbsoluteY(Drawing d, int y)
        {
            return y + getFrame(d).PointZeroY;
        }

        /// <summary>
        /// On screen only what lies in the visible area is drawn.
        /// </summary>
        private bool isVisible(int x, int y, int width, int height)
        {
            return !ImageRenderer.RenderToScreen || ImageRenderer.isInVisibleArea(x, y, width, height);
        }
        #endregion

        #region drawings and lookups
        public ItemCollection getGlobalEvents()
        {
            return shownItems.getGlobalItems();
        }

        /// <summary>
        /// The panel of a namespace; with create, missing panels are made, parents first. The
        /// empty namespace is the chart itself.
        /// </summary>
        public Panel getPanelByNameSpace(Namespace ns, bool create)
        {
            if (ns == null || ns.FullName == "")
            {
                return HistoryDrawing;
            }
            Panel p;
            if (panels.TryGetValue(ns.FullNameBrackets, out p) || !create)
            {
                return p;
            }
            Panel parent = getPanelByNameSpace(ns.Parent, true);
            p = new NamespacePanel(ns);
            parent.addChild(p);
            panels.Add(ns.FullNameBrackets, p);
            return p;
        }

        /// <summary>
        /// An item with a chart end is a time span, any other an event.
        /// </summary>
        public ItemDrawing getItemDrawing(Item i)
        {
            if (i.HaveChartEnd)
            {
                return new TimeSpan(i);
            }
            return new Event(i);
        }

        /// <summary>
        /// The item's image ("name|w*h") from the images folder of its source, at the given size
        /// or fitted into the default import size; null when there is none or it cannot be read.
        /// </summary>
        public ItemImage getItemImage(ItemDrawing d)
        {
            string name;
            int width, height;
            if (!d.Item.ImageAvailable || !Item.ToImageComponents(d.Item.Image, out name, out width, out height))
            {
                return null;
            }
            try
            {
                string path = Path.Combine(d.Item.Information.ImageBase, name);
                Image original;
                if (!imageCache.TryGetValue(path, out original))
                {
                    original = new Bitmap(path);
                    imageCache[path] = original;
                }
                if (width <= 0 || height <= 0)
                {
                    double fit = Math.Min(Config.Instance.DefaultWidthImageImport / (double)original.Width, Config.Instance.DefaultHeightImageImport / (double)original.Height);
                    width = (int)(original.Width * fit);
                    height = (int)(original.Height * fit);
                }
                int min = Config.Instance.MinImageWidthHeight;
                return new ItemImage(d, new Bitmap(original, Math.Max(min, width), Math.Max(min, height)));
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region drawing primitives
        public SizeF measureString(string text, Font f)
        {
            return ImageRenderer.measureString(text, f);
        }

        /// <summary>
        /// A line of length pixels from (x, y) in direction dir. An open start or end gets an arrow
        /// head.
        /// </summary>
        public void drawLine(Drawing d, Color c, long x, int y, Direction dir, int length, bool openStart, bool openEnd)
        {
            int x1 = getAbsoluteX(d, x);
            int y1 = getAbsoluteY(d, y);
            int dx = dir == Direction.Right ? 1 : dir == Direction.Left ? -1 : 0;
            int dy = dir == Direction.Down ? 1 : dir == Direction.Up ? -1 : 0;
            int x2 = x1 + dx * length;
            int y2 = y1 + dy * length;
            if (!isVisible(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1) + 1, Math.Abs(y2 - y1) + 1))
            {
                return;
            }
            Pen pen = new Pen(c);
            ImageRenderer.drawLine(pen, x1, y1, x2, y2);
            if (openStart)
            {
                drawArrowHead(pen, x1, y1, -dx, -dy);
            }
            if (openEnd)
            {
                drawArrowHead(pen, x2, y2, dx, dy);
            }
        }

        private void drawArrowHead(Pen pen, int x, int y, int dx, int dy)
        {
            int size = Math.Max(2, RowHeight / 4);
            ImageRenderer.drawLine(pen, x, y, x - dx * size - dy * size, y - dy * size - dx * size);
            ImageRenderer.drawLine(pen, x, y, x - dx * size + dy * size, y - dy * size + dx * size);
        }

        /// <summary>
        /// y is the top of the text; x its left edge, middle or right edge after the alignment.
        /// Without a colour the text is black.
        /// </summary>
        public void drawString(Drawing d, string s, Font f, long x, int y, Alignment a, Color? c)
        {
            int ax = getAbsoluteX(d, x);
            int ay = getAbsoluteY(d, y);
            SizeF size = measureString(s, f);
            if (a == Alignment.Center)
            {
                ax -= (int)(size.Width / 2);
            }
            else if (a == Alignment.Right)
            {
                ax -= (int)size.Width;
            }
            if (isVisible(ax, ay, (int)size.Width + 1, (int)size.Height + 1))
            {
                ImageRenderer.drawString(s, f, new SolidBrush(c ?? Color.Black), ax, ay);
            }
        }

        /// <summary>
        /// A box filled with fill at fillAlpha (0 leaves it unfilled) and framed borderWidth pixels
        /// wide. A cut start or end gets an arrow head. Returns false when the box lies outside the
        /// visible area on screen, so that nothing inside it needs drawing.
        /// </summary>
        public bool drawPanel(Drawing d, Color fill, long x, int y, int w, int h, int fillAlpha, int borderWidth,
                              Color? borderColor, bool openStart, bool openEnd)
        {
            int ax = getAbsoluteX(d, x);
            int ay = getAbsoluteY(d, y);
            if (!isVisible(ax, ay, w, h))
            {
                return false;
            }
            if (fillAlpha > 0)
            {
                ImageRenderer.fillRectangle(new SolidBrush(Color.FromArgb(fillAlpha, fill)), ax, ay, w, h);
            }
            Pen pen = new Pen(borderColor ?? Color.Black);
            for (int i = 0; borderColor != null && i < borderWidth; i++)
            {
                ImageRenderer.drawRectangle(pen, ax + i, ay + i, w - 2 * i, h - 2 * i);
            }
            if (openStart)
            {
                drawArrowHead(pen, ax - 1, ay + h / 2, -1, 0);
            }
            if (openEnd)
            {
                drawArrowHead(pen, ax + w + 1, ay + h / 2, 1, 0);
            }
            return true;
        }

        /// <summary>
        /// A see-through fill over the box, so what lies beneath still shows.
        /// </summary>
        public void drawHighlighting(Drawing d, Color c, long x, int y, int w, int h)
        {
            ImageRenderer.fillRectangle(new SolidBrush(Color.FromArgb(90, c)), getAbsoluteX(d, x), getAbsoluteY(d, y), w, h);
        }

        public void drawImage(Drawing d, Image img, long x, int y, int w, int h)
        {
            ImageRenderer.drawImage(img, getAbsoluteX(d, x), getAbsoluteY(d, y), w, h);
        }
        #endregion
    }
}
