/*
 * Draws an item's image, recoloured to match the DrawingManager's render mode. prepareDrawing must
 * run before draw, since draw uses the display copy it builds; the reported size adds a 2-pixel
 * margin on every side and the image is drawn inside it.
 */
using System.Drawing;

namespace HistoryDrawing
{
    public class ItemImage : Drawing
    {
        Image imageOrig;
        Image imageDisplay;
        ItemDrawing itemDrawing;

        #region constructor
        public ItemImage(ItemDrawing id, Image im) {
            itemDrawing = id;
            imageOrig = im;
        }

        /// <summary>
        /// Rebuilds the display copy for the current mode, disposing the previous copy unless it is
        /// the original itself. Grayscale and black-and-white modes cast the original to Bitmap and
        /// copy it pixel by pixel, keeping alpha.
        /// </summary>
        public override void prepareDrawing() {
            if (imageDisplay != imageOrig) {
                imageDisplay?.Dispose();
            }
            switch (DrawingManager.CurrentRenderMode) {
                case DrawingManager.RenderMode.Grayscale:
                    imageDisplay = new Bitmap(imageOrig.Width, imageOrig.Height);
                    for (int x = 0; x < imageOrig.Width; x++) {
                        for (int y = 0; y < imageOrig.Height; y++) {
                            Color c = ((Bitmap)imageOrig).GetPixel(x, y);
                            // Plain average of the channels: (200, 100, 30) gives 110.
                            int gray = (c.R + c.G + c.B) / 3;
                            ((Bitmap)imageDisplay).SetPixel(x, y, Color.FromArgb(c.A, gray, gray, gray));
                        }
                    }
                break;
                case DrawingManager.RenderMode.BlackWhite:
                imageDisplay = new Bitmap(imageOrig.Width, imageOrig.Height);
                for (int x = 0; x < imageOrig.Width; x++) {
                        for (int y = 0; y < imageOrig.Height; y++) {
                        Color c = ((Bitmap)imageOrig).GetPixel(x, y);
                        int value = 0;
                        // Alpha weights the test: opaque white gives 765 × 255 = 195075, above the
                        // threshold, so white; opaque (128, 128, 128) gives 97920, so black; a
                        // fully transparent pixel always becomes black with alpha 0.
                        if ((c.R + c.G + c.B) * c.A > 146115) {
                            value = 255;
                        }
                        ((Bitmap)imageDisplay).SetPixel(x, y, Color.FromArgb(c.A, value, value, value));
                        }
                }
                    break;
                default:
                    imageDisplay = imageOrig;
                    break;
            }
        }

        public override int Y {
            get {
                // Lifts the image a quarter row above the position the base class computes.
                return base.Y - DrawingManager.RowHeight / 4;
            }
        }

        public ItemDrawing ItemDrawing {
            get {
                return itemDrawing;
            }
        }
        #endregion

        public override void draw() {
            DrawingManager.drawImage(this, imageDisplay, X + 2, Y + 2, imageOrig.Width, imageOrig.Height);
            if (ItemDrawing.Highlight) {
                DrawingManager.drawHighlighting(this, Color.Yellow, X + 2, Y + 2, imageOrig.Width, imageOrig.Height);
            }
        }

        public override int Width {
            get {
                return imageOrig.Width + 4;
            }
            set {
                // do nothing
            }
        }

        public override int Height {
            get {
                return imageOrig.Height + 4;
            }
            set {
                // do nothing
            }
        }
        
        internal override bool NeedsPositioning {
            get {
                return false;
            }
        }
    }
}
