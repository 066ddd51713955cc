/*
 * Draws the parent's chart name in the big chart font, sized by measuring that text in
 * prepareDrawing. When the parent is the whole history drawing and output goes to the screen, the
 * title is instead centred in the visible area on a white backing. It is kept the same distance
 * above the bottom of the visible area as it has from the bottom of the drawing; otherwise it is
 * drawn in place.
 */
using System.Drawing;
using HistoryData;
using HistoryUtils;

namespace HistoryDrawing
{
    public class Title : Drawing
    {
        internal Title()
        {
            Font = Config.Instance.ChartBigFontCurrent;
        }

        public override void draw()
        {
            Color c = Color.DarkBlue;
            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.Grayscale)
            {
                c = Color.Black;
            }
            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
            {
                c = Color.Black;
            }

            // Drawn in place for nested titles or off-screen output. The colour is dark blue
            // (black in grayscale and black-and-white) only when on screen and the parent's
            // representative item has an image; otherwise no colour is passed.
            if (!IsDrawingTitle || !DrawingManager.ImageRenderer.RenderToScreen)
            {
                if (DrawingManager.ImageRenderer.RenderToScreen && Parent.Representative != null && Parent.Representative.Item != null && Parent.Representative.Item.ImageAvailable)
                {
                    DrawingManager.drawString(this, Parent.ChartName, Font, X, Y + 2, DrawingManager.Alignment.Left, c);
                }
                else
                {
                    DrawingManager.drawString(this, Parent.ChartName, Font, X, Y + 2, DrawingManager.Alignment.Left, null);
                }
                return;
            }

            // Distance from the title to the bottom of the whole drawing, applied again from the
            // bottom of the visible area.
            int h = DrawingManager.HistoryDrawing.Height - Y;

            // Backing and text positions subtract the parent's PointZero offsets; the text is
            // drawn two pixels below the backing's top.
            DrawingManager.drawPanel(this, Color.FromArgb(0, 255, 255, 255), DrawingManager.ImageRenderer.XOffset - Parent.PointZeroX + (DrawingManager.ImageRenderer.VisibleWidth) / 2 - width / 2, DrawingManager.ImageRenderer.YOffset - Parent.PointZeroY + DrawingManager.ImageRenderer.VisibleHeight - h + 2, width, height + 2, 170, 0, null, false, false);

            DrawingManager.drawString(this, Parent.ChartName, Font, DrawingManager.ImageRenderer.XOffset - Parent.PointZeroX + (DrawingManager.ImageRenderer.VisibleWidth) / 2 - width / 2, DrawingManager.ImageRenderer.YOffset - Parent.PointZeroY + DrawingManager.ImageRenderer.VisibleHeight - h + 4, DrawingManager.Alignment.Left, null);

        }

        public bool IsDrawingTitle
        {
            get
            {
                return Parent is HistoryDrawing;
            }
        }

        public override void prepareDrawing()
        {
            SizeF titleSize = DrawingManager.measureString(Parent.ChartName, Font);
            X = 0;
            FirstRowPosition = 0;

            // One and two pixels of extra room around the measured text.
            width = (int)titleSize.Width + 1;
            height = (int)titleSize.Height + 2;
        }

        public Font Font { get; set; }

        int width;
        public override int Width { get { return width; } }

        int height;
        public override int Height { get { return height; } }

        /// <summary>
        /// Nothing to do here: prepareDrawing already sets X and FirstRowPosition to 0.
        /// </summary>
        internal override void doRelativPositioning() { }
    }
}
