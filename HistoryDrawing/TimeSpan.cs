/*
 * Draws an item that covers a period as a horizontal bar in one row, clipped to the chart's start
 * and end, with the item's name just right of the bar. prepareDrawing clips the period, records
 * which ends were cut and sizes the drawing to the bar plus the name. draw then picks colours by
 * render mode and group and paints the bar with the cut flags. On screen it also draws highlight,
 * selection and pointer shading, and finally writes the name.
 */
using System;
using System.Drawing;
using HistoryUtils;
using HistoryData;

namespace HistoryDrawing
{

    /// <summary>
    /// Bar drawing for an item with a start and an end; draw reads the pixel range and cut flags
    /// that prepareDrawing leaves behind.
    /// </summary>
    public class TimeSpan : ItemDrawing
    {
        internal TimeSpan(Item i) : base(i) { }

        /// <summary>
        /// Pixel positions of the visible period's ends after clipping.
        /// </summary>
        private long xStart;
        private long xEnd;
        /// <summary>
        /// True when the period reaches past the chart's start or end; passed to drawPanel for that
        /// end of the bar.
        /// </summary>
        private bool startCutted;
        private bool endCutted;

        public override void prepareDrawing()
        {
            base.prepareDrawing();
            long start = Item.ChartStartSecondsCalenderC;
            long end = Item.ChartEndSecondsCalenderC;
            
            // Clips the period to the chart range, which includes the last second of the end
            // period.
            if (start < DrawingManager.Start.SecondsInCalenderC)
            {
                start = DrawingManager.Start.SecondsInCalenderC;
                startCutted = true;
            }
            else
            {
                startCutted = false;
            }
            if (end > DrawingManager.End.SecondsPeriodEndInCalenderC)
            {
                end = DrawingManager.End.SecondsPeriodEndInCalenderC;
                endCutted = true;
            }
            else
            {
                endCutted = false;
            }
            xStart = DrawingManager.getXForSecondInCalenderC(start);
            xEnd = DrawingManager.getXForSecondInCalenderC(end);
            // Leaves half a row of room left of the bar start.
            X = xStart - DrawingManager.RowHeight / 2;

            SizeF nameSize = DrawingManager.measureString(ChartName, Config.Instance.ChartFontCurrent);
            int nameWidth = (int)nameSize.Width + 1;


            Height = DrawingManager.RowHeight;
            // Bar length plus a full row plus the name width: with RowHeight 20, a 100-pixel bar
            // and a 60-pixel name this gives 180.
            Width = (int)(xEnd - xStart + DrawingManager.RowHeight + nameWidth);    //need a little bit more space for item name

            prepareDrawingImage();
        }

        public override void draw()
        {
            // j is the gap between the bar end and the name, and dist2Time is half the bar's
            // thickness. With RowHeight 20 the bar runs from Y + 5 to Y + 15, centred on r.
            int j = DrawingManager.RowHeight / 4;
            int dist2Time = DrawingManager.RowHeight/4;
            int r = DrawingManager.RowHeight/2;

            int width = 1;
            Color outlineColor = Color.FromArgb(255, 0, 0, 0);

            // Fill colour of the bar. The outline colour is dark blue for items with an image
            // on screen, or the group colour for global-group items.
            Color fillColor = Color;

            Color groupColor = Color.Red;
            
            if (Item.ImageAvailable && DrawingManager.ImageRenderer.RenderToScreen)
            {
                outlineColor = Color.DarkBlue;
            }
            if (Item.IsGlobalGroup)
            {
                if (Item.GlobalGroupColorDark != null)
                {
                    // Same conversion as the time scale's event lines: only 0 to 16777215 is
                    // accepted, split into red, green and blue bytes; otherwise the group colour
                    // stays red.
                    int color = HEConvert.ConvertHexString(Item.GlobalGroupColorDark);
                    if (color >= 0 && color < 16777216)
                    {
                        groupColor = Color.FromArgb(color / (256 * 256) % 256, color / 256 % 256, color % 256);
                    }
                }
                outlineColor = groupColor;
            }

            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.Grayscale)
            {
                outlineColor = Color.Black;
                fillColor = Color.LightGray;
                groupColor = Color.Gray;
            }
            // Black-and-white output has no outline and a thinner bar: 5 × 3 / 5 = 3, so the bar
            // runs from Y + 7 to Y + 13 at RowHeight 20.
            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
            {
                outlineColor = Color.Black;
                fillColor = Color.Black;
                groupColor = Color.Black;
                width = 0;
                dist2Time = dist2Time * 3/5;
            }

            int textMarginToEnd = 3;
            // +1 so a period inside one pixel still gets a one-pixel bar.
            int barWidth = (int)(xEnd - xStart) + 1;
            DrawingManager.drawPanel(this, fillColor, xStart, Y + r - dist2Time, barWidth, dist2Time + dist2Time, 255, width, outlineColor, startCutted, endCutted);

            if (Highlight && DrawingManager.ImageRenderer.RenderToScreen)
            {
                DrawingManager.drawHighlighting(this, Color.Yellow, X, Y, Width, Height);
            }
            if (DrawingManager.SelectedItem != null && Item.isEqual(DrawingManager.SelectedItem) && DrawingManager.ImageRenderer.RenderToScreen)
            {
                DrawingManager.drawHighlighting(this, Color.LightSkyBlue, X, Y, Width, Height);
            }
            // The pointer highlight also applies when the pointed-to namespace panel is
            // represented by this item.
            if (DrawingManager.DrawingPointedTo != null)
            {
                if (DrawingManager.DrawingPointedTo == this ||
                    (DrawingManager.DrawingPointedTo is NamespacePanel && ((NamespacePanel)DrawingManager.DrawingPointedTo).Representative != null && ((NamespacePanel)DrawingManager.DrawingPointedTo).Representative == this))
                {
                    if (DrawingManager.ImageRenderer.RenderToScreen)
                    {
                        DrawingManager.drawHighlighting(this, Color.LightSteelBlue, X, Y, Width, Height);
                    }
                }
            }

            // The name sits j pixels right of the bar end, raised by the text margin; global-group
            // items use the group colour.
            if (Item.IsGlobalGroup)
            {
                DrawingManager.drawString(this, ChartName, Config.Instance.ChartFontCurrent, xEnd + j, Y - textMarginToEnd, DrawingManager.Alignment.Left, groupColor);
            }
            else
            {
                DrawingManager.drawString(this, ChartName, Config.Instance.ChartFontCurrent, xEnd + j, Y - textMarginToEnd, DrawingManager.Alignment.Left, outlineColor);
            }

            drawImage();
        }
    }
}
