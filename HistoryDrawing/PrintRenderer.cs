/*
 * Prints the chart of an existing renderer across as many pages as it needs. It cuts the chart
 * into a grid of equal tiles and prints one tile on each page. The constructor hooks the print
 * document's begin, page and end events, and finished unhooks them. StartPrinting picks the
 * orientation, the first PrintPage call lays out the grid through initPrinting, and every
 * PrintPage call scrolls to its tile, masks the page outside it and moves on to the next tile.
 * Drawing calls that reach the api overrides are shifted by the centring margins and multiplied by
 * Scale.
 */
namespace HistoryDrawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;

    public class PrintRenderer : ImageRenderer
    {
        /// <summary>
        /// Opaque colours given to translucent fills on the current page, each with its unscaled,
        /// centred rectangle; apiFillRectangle blends new translucent fills against these.
        /// </summary>
        private IList<KeyValuePair<Rectangle, Color>> rectangleColors;

        /// <summary>
        /// The 100 by 100 visible size passed to the base is replaced by the tile size once
        /// initPrinting lays out the first page. The handlers stay attached to pdoc until finished
        /// is called.
        /// </summary>
        public PrintRenderer(PrintDocument pdoc, ImageRenderer previous, DrawingManager dm)
            : base(dm, previous.Width, previous.Height, 100, 100)
        {
            this.PreviousRenderer = previous;
            this.Document = pdoc;
            pdoc.BeginPrint += this.StartPrinting;
            pdoc.PrintPage += this.PrintPage;
            pdoc.EndPrint += this.PrintingDone;
            this.Rows = 0;
            this.Columns = 0;
            this.PageWidth = 0;
            this.PageHeight = 0;
            // A value of -1 in both marks that no layout has been computed yet, so the next
            // PrintPage calls initPrinting as the first page.
            this.CurrentRow = -1;
            this.CurrentColumn = -1;
            // Stays PrintToFile until StartPrinting records the action of the running job.
            this.Action = PrintAction.PrintToFile;
            this.XMiddle = 0;
            this.YMiddle = 0;
        }

        public ImageRenderer PreviousRenderer { get; private set; }

        public PrintDocument Document { get; set; }

        private PrintAction Action { get; set; }

        /// <summary>
        /// Chart units of blank space left and right of the tile, which centre the tile on the
        /// page.
        /// </summary>
        private int XMiddle { get; set; }

        private int YMiddle { get; set; }

        private int Rows { get; set; }

        private int Columns { get; set; }

        private int CurrentRow { get; set; }

        private int CurrentColumn { get; set; }

        private int PageWidth { get; set; }

        private int PageHeight { get; set; }

        private float PaperPageWidth { get; set; }

        private float PaperPageHeight { get; set; }

        /// <summary>
        /// Paper units per chart unit; every api override multiplies coordinates, pen widths and
        /// font sizes by it.
        /// </summary>
        private float Scale { get; set; }

        /// <summary>
        /// Chooses landscape when the chart is wider than tall, so the chart's long side runs along
        /// the paper's long side. With OriginAtMargins off, the paper size is later taken from the
        /// printable area rather than the margins.
        /// </summary>
        public void StartPrinting(object sender, PrintEventArgs ev)
        {
            this.Action = ev.PrintAction;

            this.Document.OriginAtMargins = false;
            if (this.Width > this.Height)
            {
                this.Document.DefaultPageSettings.Landscape = true;
            }
            else
            {
                this.Document.DefaultPageSettings.Landscape = false;
            }
        }

        /// <summary>
        /// Detaches the three handlers from the document; until this is called the renderer keeps
        /// reacting to that document's print jobs.
        /// </summary>
        public void finished()
        {
            this.Document.BeginPrint -= this.StartPrinting;
            this.Document.PrintPage -= this.PrintPage;
            this.Document.EndPrint -= this.PrintingDone;
        }

        /// <summary>
        /// Goes back to the first tile rather than to -1, so a later job on the same document
        /// starts at page one and reuses the grid already computed instead of laying it out again.
        /// </summary>
        public void PrintingDone(object sender, PrintEventArgs ev)
        {
            this.CurrentRow = 0;
            this.CurrentColumn = 0;
        }

        /// <summary>
        /// Prints one tile. Tiles run down a column first: with 2 rows and 3 columns the pages are
        /// (row, column) (0,0), (1,0), (0,1), (1,1), (0,2), (1,2), and HasMorePages turns false
        /// after the sixth.
        /// </summary>
        public void PrintPage(object sender, PrintPageEventArgs ev)
        {
            // Blending memory is kept per page, so fills from earlier pages never tint this one.
            this.rectangleColors = new List<KeyValuePair<Rectangle, Color>>();

            // The page's Graphics is used only during this call and is cleared at the end.
            this.RendererGraphics = ev.Graphics;

            this.RendererGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            this.RendererGraphics.CompositingQuality = CompositingQuality.HighQuality;
            this.RendererGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            if (this.CurrentColumn < 0 && this.CurrentRow < 0)
            {
                this.initPrinting(ev, true);
            }
            else
            {
                this.initPrinting(ev, false);
            }

            ev.PageSettings.Landscape = this.Document.DefaultPageSettings.Landscape;

            // Moves the view to the tile's top-left corner in chart units; for example, column 2
            // with VisibleWidth 401 starts at x 802.
            this.scrollTo((this.VisibleWidth * this.CurrentColumn), (this.VisibleHeight * this.CurrentRow));

            // PageWidth serves as a generous overhang, so the white strips also cover anything
            // drawn past the page edges.
            int offset = this.PageWidth;
            // Paints white over the margins in page coordinates, hiding chart parts that belong to
            // neighbouring tiles.
            if (this.XMiddle > 0)
            {
                this.apiFillRectangleNoMiddleCorrection(Brushes.White, -offset, -offset, this.XMiddle + offset, this.PageHeight + offset + offset);
                this.apiFillRectangleNoMiddleCorrection(Brushes.White, this.PageWidth - this.XMiddle, -offset, this.XMiddle + offset, this.PageHeight + offset + offset);
            }

            if (this.YMiddle > 0)
            {
                this.apiFillRectangleNoMiddleCorrection(Brushes.White, -offset, -offset, this.PageWidth + offset + offset, this.YMiddle + offset);
                this.apiFillRectangleNoMiddleCorrection(Brushes.White, -offset, this.PageHeight - this.YMiddle, this.PageWidth + offset + offset, this.YMiddle + offset);
            }

            // Grey crosses just outside the tile's corners show where pages join; the chart's four
            // outer corners get none, since no neighbour meets there.
            if (this.CurrentRow != 0 || this.CurrentColumn != 0)
            {
                this.drawMarker(this.XMiddle - 1, this.YMiddle - 1, Color.LightGray);
            }

            if (this.CurrentRow != this.Rows - 1 || this.CurrentColumn != 0)
            {
                this.drawMarker(this.XMiddle - 1, this.YMiddle + this.VisibleHeight + 1, Color.LightGray);
            }

            if (this.CurrentRow != 0 || this.CurrentColumn != this.Columns - 1)
            {
                this.drawMarker(this.XMiddle + this.VisibleWidth + 1, this.YMiddle - 1, Color.LightGray);
            }

            if (this.CurrentRow != this.Rows - 1 || this.CurrentColumn != this.Columns - 1)
            {
                this.drawMarker(this.XMiddle + this.VisibleWidth + 1, this.YMiddle + this.VisibleHeight + 1, Color.LightGray);
            }

            // more pages?
            ev.HasMorePages = true;

            // Rows advance first; when they wrap the column advances, and passing the last column
            // ends the job.
            this.CurrentRow++;
            if (this.CurrentRow >= this.Rows)
            {
                this.CurrentRow = 0;
                this.CurrentColumn++;
                if (this.CurrentColumn >= this.Columns)
                {
                    ev.HasMorePages = false;
                }
            }

            this.RendererGraphics = null;
        }

        /// <summary>
        /// Computes Scale and applies the preview offset on every page; only the first page also
        /// sizes the paper, the tile grid and the centring margins.
        /// </summary>
        private void initPrinting(PrintPageEventArgs ev, bool firstPage)
        {
            RectangleF margin = ev.MarginBounds;
            RectangleF printing = ev.PageSettings.PrintableArea;

            // pixels per line
            SizeF textSize = this.measureString("Xg", HistoryUtils.Config.Instance.ChartFontCurrent);
            // The measured height minus 4, truncated, is taken as the printed line height; a
            // result near zero or below falls back to 10.
            float lineHeight = (int)(textSize.Height - 4);
            if(lineHeight < 0.1)
            {
                lineHeight = 10;
            }

            // Maps one chart row to one printed line; for example, a line height of 14 with a
            // RowHeight of 20 gives 0.7. A value below 0.1 falls back to 1.
            this.Scale = lineHeight / RendererDrawingManager.RowHeight;
            if(this.Scale < 0.1)
            {
                this.Scale = 1;
            }

            // Moves the origin to the printable area's corner so preview pages line up with
            // printed ones; this runs on every page because each page gets a fresh Graphics.
            if (this.Action == PrintAction.PrintToPreview)
            {
                this.RendererGraphics.TranslateTransform(printing.X, printing.Y);
            }

            if (firstPage)
            {
                // PrintableArea is given for portrait paper, so width and height swap in
                // landscape; both are floored to whole paper units.
                this.PaperPageWidth = (float)Math.Floor(this.Document.OriginAtMargins ? margin.Width : (ev.PageSettings.Landscape ? printing.Height : printing.Width));
                this.PaperPageHeight = (float)Math.Floor(this.Document.OriginAtMargins ? margin.Height : (ev.PageSettings.Landscape ? printing.Width : printing.Height));

                // Page size in chart units is the paper size divided by Scale; for example, 1000
                // paper units at Scale 2 gives 500.
                this.PageWidth = (int)(this.PaperPageWidth / this.Scale);
                this.PageHeight = (int)(this.PaperPageHeight / this.Scale);

                // tell the drawing manager that we have new area
                this.RendererDrawingManager.initializedPrinting(this.PageWidth, this.PageHeight);

                // The drawing manager has already been told the raw page size, which may be 0.
                // Only the grid below uses the 500-unit fallback, which also keeps its divisions
                // from dividing by zero.
                if (this.PageWidth == 0)
                {
                    this.PageWidth = 500;
                }

                if (this.PageHeight == 0)
                {
                    this.PageHeight = 500;
                }

                // Width divided by PageWidth, rounded up: a width of 1200 on 500-unit pages gives
                // 2 with remainder 200, so 3 columns.
                this.Columns = this.Width / this.PageWidth;
                if (this.Width % this.PageWidth > 0)
                {
                    this.Columns++;
                }

                this.Rows = this.Height / this.PageHeight;
                if (this.Height % this.PageHeight > 0)
                {
                    this.Rows++;
                }

                // Tiles split the chart evenly rather than filling whole pages, and the +1 keeps
                // Rows times VisibleHeight at least Height despite integer division. With a width
                // of 1200 and 3 columns, VisibleWidth is 401 and XMiddle is (500 - 401) / 2 = 49.
                this.VisibleHeight = (this.Height / this.Rows) + 1;
                this.VisibleWidth = (this.Width / this.Columns) + 1;

                this.XMiddle = (this.PageWidth - this.VisibleWidth) / 2;
                this.YMiddle = (this.PageHeight - this.VisibleHeight) / 2;
                this.CurrentRow = 0;
                this.CurrentColumn = 0;
            }
        }

        /// <summary>
        /// Draws a 7-unit cross centred on (x, y) in page coordinates, without the centring offset.
        /// </summary>
        private void drawMarker(int x, int y, Color c)
        {
            using (Pen pen = new Pen(c, 1f))
            {
                this.apiDrawLineNoMiddleCorrection(pen, x - 3, y, x + 3, y);
                this.apiDrawLineNoMiddleCorrection(pen, x, y - 3, x, y + 3);
            }
        }

        /// <summary>
        /// Shifts by the centring margins, then scales the position and the font size; the scaled
        /// font is disposed after drawing.
        /// </summary>
        protected override void apiDrawString(string text, Font font, Brush brush, int x, int y)
        {
            x += this.XMiddle;
            y += this.YMiddle;
            using (Font scaled = new Font(font.FontFamily, font.Size * this.Scale, font.Style))
            {
                this.RendererGraphics.DrawString(text, scaled, brush, x * this.Scale, y * this.Scale);
            }
        }

        protected override void apiDrawRectangle(Pen p, int x, int y, int width, int height)
        {
            x += this.XMiddle;
            y += this.YMiddle;
            // The copy keeps the colour and dash style but scales the width, so lines keep their
            // weight on paper.
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawRectangle(scaled, x * this.Scale, y * this.Scale, width * this.Scale, height * this.Scale);
            }
        }

        protected override void apiDrawLine(Pen p, int x1, int y1, int x2, int y2)
        {
            x1 += this.XMiddle;
            y1 += this.YMiddle;
            x2 += this.XMiddle;
            y2 += this.YMiddle;
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLine(scaled, x1 * this.Scale, y1 * this.Scale, x2 * this.Scale, y2 * this.Scale);
            }
        }

        protected void apiDrawLineNoMiddleCorrection(Pen p, int x1, int y1, int x2, int y2)
        {
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLine(scaled, x1 * this.Scale, y1 * this.Scale, x2 * this.Scale, y2 * this.Scale);
            }
        }

        /// <summary>
        /// Each point is shifted and scaled the same way as in apiDrawLine.
        /// </summary>
        protected override void apiDrawLines(Pen p, Point[] points)
        {
            PointF[] newPoints = new PointF[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                newPoints[i] = new PointF((points[i].X + this.XMiddle) * this.Scale, (points[i].Y + this.YMiddle) * this.Scale);
            }

            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLines(scaled, newPoints);
            }
        }

        protected override void apiFillRectangle(Brush b, int x, int y, int width, int height)
        {
            x += this.XMiddle;
            y += this.YMiddle;

            // issue 153 - slow render
            // we will compute color to paper and then use it - it will be faster
            SolidBrush sb = b as SolidBrush;
            if (sb != null)
            {
                Color c = sb.Color;
                if (c.A < 255)
                {
                    // A translucent colour is mixed against white, or against the colour of the
                    // last recorded fill on this page that overlaps the rectangle.
                    Color background = Color.White;
                    //// select one background for our rectangle
                    Rectangle r = new Rectangle(x, y, width, height);
                    foreach (var item in this.rectangleColors)
                    {
                        if (r.IntersectsWith(item.Key))
                        {
                            background = item.Value;
                        }
                    }

                    // An alpha mix with integer division: red 0 at alpha 128 over white gives (255
                    // * 127 + 0 * 128) / 255 = 127.
                    Color newColor = Color.FromArgb(
                                        255,
                                        ((background.R * (255 - sb.Color.A)) + (sb.Color.R * sb.Color.A)) / 255,
                                        ((background.G * (255 - sb.Color.A)) + (sb.Color.G * sb.Color.A)) / 255,
                                        ((background.B * (255 - sb.Color.A)) + (sb.Color.B * sb.Color.A)) / 255);
                    b = new SolidBrush(newColor);
                    //// remember this rectangle and color
                    this.rectangleColors.Add(new KeyValuePair<Rectangle, Color>(r, newColor));
                }
            }

            // The position moves up and left by half of Scale, so by 1 at Scale 2.
            this.RendererGraphics.FillRectangle(b, (x * this.Scale) - (this.Scale / 2), (y * this.Scale) - (this.Scale / 2), width * this.Scale, height * this.Scale);
            // dodajemy pomniejszenie wspolczynnika skali, ktore czasami powodowalo, ze sie nie rysowalo
            if (sb != null && b != sb)
            {
                // the mixed brush made above
                b.Dispose();
            }
        }

        /// <summary>
        /// Fills in page coordinates without the centring offset; used for the white margin strips.
        /// </summary>
        protected void apiFillRectangleNoMiddleCorrection(Brush b, int x, int y, int width, int height)
        {
            this.RendererGraphics.FillRectangle(b, (x * this.Scale) - (this.Scale / 2), (y * this.Scale) - (this.Scale / 2), width * this.Scale, height * this.Scale);
            // dodajemy pomniejszenie wspolczynnika skali, ktore czasami powodowalo, ze sie nie rysowalo
        }

        protected override void apiDrawImage(Image image, int x, int y, int width, int height)
        {
            x += this.XMiddle;
            y += this.YMiddle;
            // The image is placed and stretched to the scaled box, with no blending.
            this.RendererGraphics.DrawImage(image, x * this.Scale, y * this.Scale, width * this.Scale, height * this.Scale);
        }
    }
}
