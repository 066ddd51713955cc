/*
 * Redraws an existing renderer's chart at a fixed zoom, multiplying every coordinate, size, pen
 * width and font size by one Scale factor before passing it to the Graphics. No centring margins
 * are added, so chart point (10, 5) at Scale 2 lands at (20, 10). A constructor flag fixes whether
 * the output counts as on-screen rendering.
 */
namespace HistoryDrawing
{
    using System.Drawing;

    public class ScaleImageRenderer : ImageRenderer
    {
        private bool renderToScreenMode;

        /// <summary>
        /// The chart's full size comes from previous, while visWidth and visHeight set the visible
        /// area given to the base.
        /// </summary>
        public ScaleImageRenderer(ImageRenderer previous, DrawingManager dm, float scale, bool renderToScreen, int visWidth, int visHeight)
            : base(dm, previous.Width, previous.Height, visWidth, visHeight)
        {
            this.PreviousRenderer = previous;
            this.Scale = scale;
            this.renderToScreenMode = renderToScreen;
        }

        /// <summary>
        /// Reports the mode chosen at construction.
        /// </summary>
        public override bool RenderToScreen
        {
            get
            {
                return this.renderToScreenMode;
            }
        }

        public ImageRenderer PreviousRenderer { get; private set; }

        private float Scale { get; set; }

        /// <summary>
        /// A scaled font copy is created for each call and disposed after drawing.
        /// </summary>
        protected override void apiDrawString(string text, Font font, Brush brush, int x, int y)
        {
            using (Font scaled = new Font(font.FontFamily, font.Size * this.Scale, font.Style))
            {
                this.RendererGraphics.DrawString(text, scaled, brush, x * this.Scale, y * this.Scale);
            }
        }

        /// <summary>
        /// The pen copy keeps the colour and dash style and scales the width, so lines thicken with
        /// the zoom.
        /// </summary>
        protected override void apiDrawRectangle(Pen p, int x, int y, int width, int height)
        {
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawRectangle(scaled, x * this.Scale, y * this.Scale, width * this.Scale, height * this.Scale);
            }
        }

        protected override void apiDrawLine(Pen p, int x1, int y1, int x2, int y2)
        {
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLine(scaled, x1 * this.Scale, y1 * this.Scale, x2 * this.Scale, y2 * this.Scale);
            }
        }

        /// <summary>
        /// Draws the same as apiDrawLine, since this renderer has no centring offset to skip.
        /// </summary>
        protected void apiDrawLineNoMiddleCorrection(Pen p, int x1, int y1, int x2, int y2)
        {
            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLine(scaled, x1 * this.Scale, y1 * this.Scale, x2 * this.Scale, y2 * this.Scale);
            }
        }

        protected override void apiDrawLines(Pen p, Point[] points)
        {
            PointF[] newPoints = new PointF[points.Length];
            // Points become floating point, so fractional scales are not rounded away.
            for (int i = 0; i < points.Length; i++)
            {
                newPoints[i] = new PointF(points[i].X * this.Scale, points[i].Y * this.Scale);
            }

            using (Pen scaled = new Pen(p.Color, p.Width * this.Scale) { DashStyle = p.DashStyle })
            {
                this.RendererGraphics.DrawLines(scaled, newPoints);
            }
        }

        protected override void apiFillRectangle(Brush b, int x, int y, int width, int height)
        {
            // Shifts the fill up and left by half of Scale; at Scale 2, a fill at x 10 starts at
            // 19.
            this.RendererGraphics.FillRectangle(b, (x * this.Scale) - (this.Scale / 2), (y * this.Scale) - (this.Scale / 2), width * this.Scale, height * this.Scale);
            // dodajemy pomniejszenie wspolczynnika skali, ktore czasami powodowalo, ze sie nie rysowalo
        }

        protected void apiFillRectangleNoMiddleCorrection(Brush b, int x, int y, int width, int height)
        {
            this.RendererGraphics.FillRectangle(b, (x * this.Scale) - (this.Scale / 2), (y * this.Scale) - (this.Scale / 2), width * this.Scale, height * this.Scale);
            // dodajemy pomniejszenie wspolczynnika skali, ktore czasami powodowalo, ze sie nie rysowalo
        }

        protected override void apiDrawImage(Image image, int x, int y, int width, int height)
        {
            // The image is stretched to the scaled box.
            this.RendererGraphics.DrawImage(image, x * this.Scale, y * this.Scale, width * this.Scale, height * this.Scale);
        }
    }
}
