/*
 * Renders a chart into a bitmap through GDI+, either offscreen or into a PictureBox whose parent
 * Panel gets its own scroll bars. Width and Height hold the full drawing size, VisibleWidth and
 * VisibleHeight the bitmap's size, and XOffset and YOffset the scroll position. Public draw calls
 * subtract the offsets so callers work in chart coordinates, while forwarded mouse events add them
 * back. A pass runs startDrawing, the draw calls, then drawingComplete; scrolling stores the
 * offset and asks the DrawingManager to redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HistoryUtils;

namespace HistoryDrawing
{
    public class ImageRenderer
    {
        #region member fields
        PictureBox pictureBox;
        System.Windows.Forms.Panel parentPanel;
        HScrollBar hScrollBar;
        VScrollBar vScrollBar;
        #endregion

        #region constructors
        /// <summary>
        /// Offscreen renderer: without a panel, resize only stores the drawing size, and
        /// resizeVisibleImage builds the bitmap all drawing goes to.
        /// </summary>
        public ImageRenderer(DrawingManager dM, int width, int height, int visibleWidth, int visibleHeight) {
            RendererDrawingManager = dM;
            Background = Color.White;
            pictureBox = null;
            parentPanel = null;
            hScrollBar = null;
            vScrollBar = null;
            RendererGraphics = null;
            resize(width, height);
            resizeVisibleImage(visibleWidth, visibleHeight);
            renderModeChanged();
        }

        /// <summary>
        /// The picture box must not be null; scroll bars and mouse forwarding are set up only when
        /// its parent is a Panel.
        /// </summary>
        public ImageRenderer(DrawingManager dM, PictureBox pB) {
            RendererDrawingManager = dM;
            Background = Color.White;
            pictureBox = pB;
            parentPanel = pictureBox.Parent as System.Windows.Forms.Panel;
            if (parentPanel != null) {
                hScrollBar = new HScrollBar();
                hScrollBar.Scroll += hScrollBar_Scroll;
                hScrollBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                vScrollBar = new VScrollBar();
                vScrollBar.Scroll += vScrollBar_Scroll;
                vScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;

                parentPanel.Controls.Add(hScrollBar);
                parentPanel.Controls.Add(vScrollBar);
                // Width and Height are still zero here, so the 0 by 0 image this asks for equals
                // the initial visible size and resizeVisibleImage skips it; the bitmap is built
                // further down.
                setControlStates();

                pictureBox.MouseDoubleClick += pictureBox_MouseDoubleClick;
                pictureBox.MouseDown += pictureBox_MouseDown;
                pictureBox.MouseEnter += pictureBox_MouseEnter;
                pictureBox.MouseMove += pictureBox_MouseMove;
                pictureBox.MouseUp += pictureBox_MouseUp;
                pictureBox.MouseLeave += pictureBox_MouseLeave;
            }
            // Without an image, a 100x100 drawing area is created so that RendererGraphics exists
            // before renderModeChanged uses it; without a panel, resize leaves the bitmap out.
            if (pB.Image == null) {
                resize(100, 100);
                if (parentPanel == null) {
                    resizeVisibleImage(100, 100);
                }
            } else {
                // With an existing image, drawing goes straight into the picture box's own image,
                // and Image stays null until resizeVisibleImage builds a bitmap.
                RendererGraphics = Graphics.FromImage(pB.Image);
                RendererGraphics.PageUnit = GraphicsUnit.Pixel;
            }
            renderModeChanged();
        }
        #endregion
   
        #region properties
        internal Graphics RendererGraphics { get; set; }
        protected DrawingManager RendererDrawingManager { get; set; }
        /// <summary>
        /// NamespacePanel uses this to skip highlights when rendering offscreen.
        /// </summary>
        public virtual bool RenderToScreen {
            get {
                return parentPanel != null;
            }
        }
        #endregion
        
        #region clean-up
        /// <summary>
        /// Removes and disposes the scroll bars and unhooks the mouse handlers; it does nothing for
        /// an offscreen renderer and leaves the bitmap and Graphics alone.
        /// </summary>
        public void destroy() {
            if (parentPanel != null) {
                parentPanel.Controls.Remove(hScrollBar);
                parentPanel.Controls.Remove(vScrollBar);
                hScrollBar.Dispose();
                vScrollBar.Dispose();

                pictureBox.MouseDoubleClick -= pictureBox_MouseDoubleClick;
                pictureBox.MouseDown -= pictureBox_MouseDown;
                pictureBox.MouseEnter -= pictureBox_MouseEnter;
                pictureBox.MouseMove -= pictureBox_MouseMove;
                pictureBox.MouseUp -= pictureBox_MouseUp;
                pictureBox.MouseLeave -= pictureBox_MouseLeave;
            }      
        }
        #endregion

        #region scroll bars
        /// <summary>
        /// A bar is needed when the drawing exceeds the panel in its direction; once one is shown,
        /// the other is needed if the drawing exceeds the space the first leaves. Example: panel
        /// 500x300, bars 17 thick, drawing 800x290: 800 &gt; 500 needs the horizontal bar, 290 &gt;
        /// 283 the vertical one too, and the visible area becomes 483x283.
        /// </summary>
        private void setControlStates() {
            if (parentPanel != null) {
                bool vScrollBarAlways = false;
                bool hScrollBarAlways = false;
                int visibleWidth = parentPanel.Width;
                int visibleHeight = parentPanel.Height;
                if (Width > parentPanel.Width) {
                    hScrollBarAlways = true;
                    if (Height > parentPanel.Height - hScrollBar.Height) {
                        vScrollBarAlways = true;

                        visibleWidth = parentPanel.Width - vScrollBar.Width;
                        visibleHeight = parentPanel.Height - hScrollBar.Height;
                    }
                } else if (Height > parentPanel.Height) {
                    vScrollBarAlways = true;
                    if (Width > parentPanel.Width - vScrollBar.Width) {
                        hScrollBarAlways = true;

                        visibleWidth = parentPanel.Width - vScrollBar.Width;
                        visibleHeight = parentPanel.Height - hScrollBar.Height;
                    }
                }
                bool hChanged = false;
                bool vChanged = false;
                // Offsets are clamped only when the range or page size changed. Example: Width
                // 1000, visible 400, XOffset 700 becomes 600; a drawing narrower than the view
                // gives a negative bound, which the second check lifts to 0.
                if (Width > 0 && (hScrollBar.Maximum != Width || hScrollBar.LargeChange != visibleWidth)) {
                    hChanged = true;
                    if (XOffset > Width - visibleWidth) {
                        XOffset = Width - visibleWidth;
                    }
                    if (XOffset < 0) {
                        XOffset = 0;
                    }
                }
                if (Height > 0 && (vScrollBar.Maximum != Height || vScrollBar.LargeChange != visibleHeight)) {
                    vChanged = true;
                    if (YOffset > Height - visibleHeight) {
                        YOffset = Height - visibleHeight;
                    }
                    if (YOffset < 0) {
                        YOffset = 0;
                    }
                }

                // Maximum is the full size and LargeChange the visible size, so the thumb shows
                // the visible share; Value is rewritten only when the range changed, leaving it
                // alone on a plain redraw.
                hScrollBar.Visible = hScrollBarAlways;
                hScrollBar.SetBounds(0, parentPanel.Height - hScrollBar.Height, visibleWidth, hScrollBar.Height);
                hScrollBar.Maximum = Width;
                hScrollBar.LargeChange = visibleWidth;
                hScrollBar.SmallChange = visibleWidth / 10; // 10%
                if (hChanged) {
                    hScrollBar.Value = XOffset;
                }

                vScrollBar.Visible = vScrollBarAlways;
                vScrollBar.SetBounds(parentPanel.Width - vScrollBar.Width, 0, vScrollBar.Width, visibleHeight);
                vScrollBar.Maximum = Height;
                vScrollBar.LargeChange = visibleHeight;
                vScrollBar.SmallChange = visibleHeight / 10; // 10%
                if (vChanged) {
                    vScrollBar.Value = YOffset;
                }

                // The bitmap never exceeds the drawing, so a small chart gets a small picture box.
                int newWidth = Math.Min(Width, visibleWidth);
                int newHeight = Math.Min(Height, visibleHeight);

                resizeVisibleImage(newWidth, newHeight);
            }
        }

        /// <summary>
        /// An unchanged size returns at once, so this is cheap on every redraw. The new bitmap and
        /// Graphics are installed and shown before the old ones are disposed, and the text hint is
        /// set again because it belongs to each Graphics object.
        /// </summary>
        private void resizeVisibleImage(int width, int height) {
            if (width == VisibleWidth && height == VisibleHeight) {
                return;
            }
            VisibleWidth = width;
            VisibleHeight = height;
            Bitmap oldImage = Image;
            Graphics oldGraphics = RendererGraphics;
            
            Image = new Bitmap(width, height);
            RendererGraphics = Graphics.FromImage(Image);
            RendererGraphics.PageUnit = GraphicsUnit.Pixel;
            if (pictureBox != null) {
                pictureBox.SetBounds(0, 0, width, height);
                pictureBox.Image = Image;
            }
            oldGraphics?.Dispose();
            oldImage?.Dispose();
            renderModeChanged();
        }

        /// <summary>
        /// Without a panel setControlStates does nothing, so an offscreen renderer's bitmap keeps
        /// its size.
        /// </summary>
        public void resize(int width, int height) {
            Width = width;
            Height = height;
            setControlStates();
        }
        #endregion

        #region properties
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public int VisibleWidth { get; set; }
        public int VisibleHeight { get; set; }
        /// <summary>
        /// Set by clear and used by startDrawing to wipe each pass.
        /// </summary>
        public Color Background { get; private set; }
        public Bitmap Image { get; private set; }
        #endregion
        
        #region events
        /// <summary>
        /// Mouse events keep the picture box as sender and, except Enter and Leave, carry chart
        /// coordinates; Scroll is raised with the renderer as sender and null arguments.
        /// </summary>
        public event EventHandler Scroll;
        public event MouseEventHandler MouseDoubleClick;
        public event MouseEventHandler MouseDown;
        public event EventHandler MouseEnter;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseUp;
        public event EventHandler MouseLeave;

        private void pictureBox_MouseUp(object sender, MouseEventArgs e) {
            // A click at picture box pixel (10, 5) while scrolled to (300, 0) arrives as (310, 5),
            // the coordinates the draw calls take.
            MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, e.X + XOffset, e.Y + YOffset, e.Delta);
            if (MouseUp != null) {
                MouseUp(sender, args);
            }
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e) {
            if (MouseLeave != null) {
                MouseLeave(sender, e);
            }
        }

        private void pictureBox_MouseMove(object sender, MouseEventArgs e) {
            MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, e.X + XOffset, e.Y + YOffset, e.Delta);
            if (MouseMove != null) {
                MouseMove(sender, args);
            }
        }

        private void pictureBox_MouseEnter(object sender, EventArgs e) {
            if (MouseEnter != null) {
                MouseEnter(sender, e);
            }
        }

        private void pictureBox_MouseDown(object sender, MouseEventArgs e) {
            MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, e.X + XOffset, e.Y + YOffset, e.Delta);
            if (MouseDown != null) {
                MouseDown(sender, args);
            }
        }

        private void pictureBox_MouseDoubleClick(object sender, MouseEventArgs e) {
            MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, e.X + XOffset, e.Y + YOffset, e.Delta);
            if (MouseDoubleClick != null) {
                MouseDoubleClick(sender, args);
            }
        }
        

        #endregion

        /// <summary>
        /// Stores the new offset, redraws the whole chart through the DrawingManager, then notifies
        /// listeners.
        /// </summary>
        private void vScrollBar_Scroll(object sender, ScrollEventArgs e) {
            YOffset = e.NewValue;
            RendererDrawingManager.redraw();
            if (Scroll != null) {
                Scroll(this, null);
            }
        }

        private void hScrollBar_Scroll(object sender, ScrollEventArgs e) {
            XOffset = e.NewValue;
            RendererDrawingManager.redraw();
            if (Scroll != null) {
                Scroll(this, null);
            }
        }
       
        
        /// <summary>
        /// setControlStates runs first so the bitmap matches any size set since the last pass
        /// before it is cleared.
        /// </summary>
        public void startDrawing() {
            setControlStates();
            RendererGraphics.Clear(Background);
        }

        public void drawingComplete() {
            if (parentPanel != null) {
                pictureBox.Refresh();
            }
        }

        /// <summary>
        /// InitialImage must not be null. With resizeDrawingArea, RendererGraphics is pointed at
        /// that image before the scroll bars are laid out again.
        /// </summary>
        public void setDefaultImage(bool resizeDrawingArea = true) {
            pictureBox.Image = pictureBox.InitialImage;
            if (resizeDrawingArea) {
                pictureBox.Size = new Size(pictureBox.InitialImage.Width, pictureBox.InitialImage.Height);
                RendererGraphics = Graphics.FromImage(pictureBox.Image);
                setControlStates();
            }
            // The picture box no longer shows Image, so the next chart must build its bitmap anew.
            VisibleWidth = VisibleHeight = 0;
        }

        /// <summary>
        /// Values must lie in the bars' ranges or setting Value throws. Setting Value from code
        /// does not raise Scroll, so offsets and redraw are handled here directly.
        /// </summary>
        public void scrollTo(int x, int y) {
            if (parentPanel != null) {
                vScrollBar.Value = y;
                hScrollBar.Value = x;
            }
            XOffset = x;
            YOffset = y;
            RendererDrawingManager.redraw();
        }

        public virtual SizeF measureString(string text, Font chartFont) {
            return RendererGraphics.MeasureString(text, chartFont);
        }

        public virtual void clear(Color color) {
            Background = color;
            RendererGraphics.Clear(color);
        }

        /// <summary>
        /// Overlap test between a chart-coordinate box and the visible window; touching edges count
        /// as outside. Example: XOffset 100, VisibleWidth 400: a box at x 480, 30 wide, overlaps;
        /// one at x 500 does not.
        /// </summary>
        public bool isInVisibleArea(int x, int y, int width, int height) {
            if (x < XOffset + VisibleWidth && x + width > XOffset && y < YOffset + VisibleHeight && y + height > YOffset) {
                return true;
            }
            return false;
        }

        #region API calls
        /// <summary>
        /// Each public draw method translates to bitmap coordinates, then calls a protected api
        /// method that subclasses can override.
        /// </summary>
        public virtual void drawString(string text, Font font, Brush brush, int x, int y) {
            x -= XOffset;
            y -= YOffset;
            apiDrawString(text, font, brush, x, y);
        }

        protected virtual void apiDrawString(string text, Font font, Brush brush, int x, int y) {
            RendererGraphics.DrawString(text, font, brush, x, y);
        }


        public virtual void drawRectangle(Pen p, int x, int y, int width, int height) {
            x -= XOffset;
            y -= YOffset;
            // Under Wine, outlines are built from filled rectangles instead of a pen stroke.
            if (!Config.Instance.RunsOnWine) {
                apiDrawRectangle(p, x, y, width, height);
            } else {
                WineDrawRectangle(p, x, y, width, height);
            }
        }

        protected virtual void apiDrawRectangle(Pen p, int x, int y, int width, int height) {
            RendererGraphics.DrawRectangle(p, x, y, width, height);
        }


        public virtual void drawLine(Pen p, int x1, int y1, int x2, int y2) {
            x1 -= XOffset;
            y1 -= YOffset;
            x2 -= XOffset;
            y2 -= YOffset;
            if (!Config.Instance.RunsOnWine) {
                apiDrawLine(p, x1, y1, x2, y2);
            } else {
                WineDrawLine(p, x1, y1, x2, y2);
            }
        }

        protected virtual void apiDrawLine(Pen p, int x1, int y1, int x2, int y2) {
            RendererGraphics.DrawLine(p, x1, y1, x2, y2);
        }


        /// <summary>
        /// Offsets are subtracted inside the caller's array, so an array passed twice is shifted
        /// twice.
        /// </summary>
        public virtual void drawLines(Pen p, Point[] points) {
            for (int i = 0; i < points.Length; i++) {
                points[i].X -= XOffset;
                points[i].Y -= YOffset;
            }
            if (!Config.Instance.RunsOnWine) {
                apiDrawLines(p, points);
            } else {
                WineDrawLines(p, points);
            }
        }

        protected virtual void apiDrawLines(Pen p, Point[] points) {
            RendererGraphics.DrawLines(p, points);
        }


        public virtual void fillRectangle(Brush b, int x, int y, int width, int height) {
            x -= XOffset;
            y -= YOffset;
            apiFillRectangle(b, x, y, width, height);
        }

        protected virtual void apiFillRectangle(Brush b, int x, int y, int width, int height) {
            RendererGraphics.FillRectangle(b, x, y, width, height);
        }


        public virtual void drawImage(Image image, int x, int y, int width, int height) {
            x -= XOffset;
            y -= YOffset;
            apiDrawImage(image, x, y, width, height);
        }

        protected virtual void apiDrawImage(Image image, int x, int y, int width, int height) {
            RendererGraphics.DrawImage(image, x, y, width, height);
        }
        #endregion

        #region wine bugfixing
        /// <summary>
        /// Builds a line from filled rectangles with fixed-point steps scaled by 1000. The step
        /// count is the shorter axis length plus one; each rectangle spans one step on both axes
        /// plus a pixel, moved back when the step is negative. Example: dx 10, dy 0 gives one
        /// rectangle 11 wide and 1 high; dx -10 starts it 10 pixels left of x1. Only the pen's
        /// color is used.
        /// </summary>
        private void WineDrawLine(Pen p, int x1, int y1, int x2, int y2) {
            int dx = x2 - x1;
            int dy = y2 - y1;
            int steps = Math.Min(Math.Abs(dx), Math.Abs(dy)) + 1;
            int dx_step = (dx * 1000) / steps;
            int dy_step = (dy * 1000) / steps;
            long x = x1 * 1000;
            long y = y1 * 1000;
            Brush b = new SolidBrush(p.Color);
            for (int j = 0; j < steps; j++) {
                int xp = (int)(x / 1000);
                int yp = (int)(y / 1000);
                int pw = dx_step / 1000;
                if (pw < 0) {
                    pw = -pw;
                    xp -= pw;
                }
                int ph = dy_step / 1000;
                if (ph < 0) {
                    ph = -ph;
                    yp -= ph;
                }
                apiFillRectangle(b, xp, yp, pw + 1, ph + 1);
                x += dx_step;
                y += dy_step;
            }
            b.Dispose();
          
        }


        /// <summary>
        /// A closed five-point path, the first corner repeated last.
        /// </summary>
        private void WineDrawRectangle(Pen p, int x, int y, int width, int height) {
            Point[] points = new Point[5];
            points[0] = new Point(x, y);
            points[1] = new Point(x, y + height);
            points[2] = new Point(x + width, y + height);
            points[3] = new Point(x + width, y);
            points[4] = new Point(x, y);
            WineDrawLines(p, points);
        }

        /// <summary>
        /// Fewer than two points draws nothing.
        /// </summary>
        private void WineDrawLines(Pen p, Point[] points) {
            for (int i = 0; i < points.Length - 1; i++) {
                WineDrawLine(p, points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y);
            }
        }
        #endregion

        /// <summary>
        /// Black-and-white gets single-bit text so no gray anti-aliased pixels appear; other modes
        /// use ClearType. It must run after every new Graphics.
        /// </summary>
        public void renderModeChanged() {
            if (RendererDrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite) {
                RendererGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            } else {
                RendererGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            }
        }
    }
}
