using System;
using System.Linq;
using System.Drawing;
using HistoryUtils;

namespace HistoryDrawing
{
    #region doc
    /// <summary>
    /// A <see cref="HistoryDrawing"/> collects all <see cref="ItemDrawing"/>s and a <see cref="TimeScalePanel"/>
    /// and a <see cref="Title"/>.
    /// </summary>
    #endregion
    public class HistoryDrawing: TitlePanel
    {
        private string name;
        private TimeScalePanel timeScalePanel = new TimeScalePanel();

        #region doc
        /// <summary>
        /// Construtor for a <see cref="HistoryDrawing"/>.
        /// </summary>
        #endregion
        public HistoryDrawing()
            : base()
        { }

        #region doc
        /// <summary>
        /// The <see cref="TimeScalePanel"/> for this <see cref="HistoryDrawing"/>.
        /// </summary>
        #endregion
        public TimeScalePanel TimeScalePanel
        {
            get
            {
                return timeScalePanel;
            }
        }

        ///<inherit/>
        public override void addItem(HistoryData.Item i)
        {
            // we dont need panel structure! it will be automatically sorted in
            timeScalePanel.addItem(i);
        }

        ///<inherit/>
        internal override void addChild(Drawing drawing)
        {
            // no need to put it somewhere
            timeScalePanel.addChild(drawing);
        }

        ///<inherit/>
        internal override void setup()
        {
            Title.Font = Config.Instance.ChartTitleFontCurrent;
            // base.addChild is needed here; addChild in this class would put the time scale panel
            // inside itself.
            base.addChild(timeScalePanel);
            base.setup();
        }

        ///<inherit/>
        protected override Color setupPanelColor()
        {
            // The chart background is always white, whatever the colour manager returns.
            return Color.White;
        }

        ///<inherit/>
        public override string Name
        {
            get
            {
                if (name != null && name.Trim() != "")
                {
                    if (name.Contains("#"))
                    {
                        string text = HEConvert.MakeTimeSpanText(DrawingManager.Start, DrawingManager.End, false, false, false);
                        return name.Replace("#", text);
                    }
                    return name;
                }
                else
                {
                    // Without a name, the title is the time span of the chart.
                    return HEConvert.MakeTimeSpanText(DrawingManager.Start, DrawingManager.End, false, false, false);
                }
            }
            set
            {
                name = value;
            }
        }

        ///<inherit/>
        protected override void doTitlePositioning()
        {
            base.doTitlePositioning();
            // After the base placement the title is centred horizontally over the whole chart.
            Title.X = X + (Width - Title.Width) / 2;
        }

        #region doc
        /// <summary>
        /// Draw a selection showing in the <see cref="HistoryDrawing"/>.
        /// </summary>
        /// <param name="selectionXFrom">Absolute X start</param>
        /// <param name="selectionXTo">Absolute X end</param>
        #endregion
        public void drawSelection(int selectionXFrom, int selectionXTo)
        {
            timeScalePanel.drawSelection(selectionXFrom, selectionXTo);
        }
        #region doc
        /// <summary>
        /// Checks if a marker for this <see cref="TimeScalePanel"/> would be drawn in a certain area
        /// given as <paramref name="x"/> and <paramref name="y"/>.
        /// </summary>
        /// <param name="x">The x (absolute) to check</param>
        /// <param name="y">The y (absolute) to check</param>
        /// <param name="drawAlways">Always even if the value given is out of range</param>
        /// <returns><code>true</code> if would be drawn, <code>false</code> otherwise</returns>
        #endregion
        public bool willDrawMarker(int x, int y, bool drawAlways)
        {
            return timeScalePanel.willDrawMarker(x, y, drawAlways, false);
        }

        #region doc
        /// <summary>
        /// Draw a marker for this <see cref="TimeScalePanel"/>.
        /// </summary>
        /// <param name="x">The x (absolute) to check</param>
        /// <param name="y">The y (absolute) to check</param>
        /// <param name="text">Text to show beside the marker</param>
        /// <param name="drawAlwaysY">True to draw even overflow in   y</param>
        /// <param name="drawAlwaysX">True to draw even overflow in   x</param>
        /// <param name="drawUpper">should draw in upper time scale</param>
        /// <param name="drawLower">should draw in lower time scale</param>
        /// <param name="c">Color to use</param>
        /// <param name="drawLine">Should draw a full line?</param>
        #endregion
        public void drawMarker(int x, int y, string text, bool drawAlwaysY, bool drawAlwaysX, bool drawUpper, bool drawLower,
            Color c, bool drawLine)
        {
            timeScalePanel.drawMarker(x, y, text, drawAlwaysY, drawAlwaysX, drawUpper, drawLower, c, drawLine);
        }

        #region doc
        /// <summary>
        /// Tells the <see cref="TimeScalePanel"/> about a new DoubleClick and if the DoubleClick
        /// is valid (e.g. in the correct area or order), than it will be executed against the <see cref="DrawingManager"/>.
        /// </summary>
        /// <param name="x">The x (absolute) of the DoubleClick</param>
        /// <param name="y">The y (absolute) of the DoubleClick</param>
        /// <returns><code>true</code> if some changes where made</returns>
        #endregion
        public bool TimeScaleDoubleClicked(int x, int y)
        {
            return timeScalePanel.DoubleClicked(x, y);
        }

        ///<inherit/>
        public override void draw()
        {
            base.draw();
            // The watermark is drawn last so it lies over all other content.
            if (License.getLicense().IsTemporary)
            {
                // print watermark!
                Font watermarkFont = new Font("Arial", 50, FontStyle.Bold);
                SizeF s = DrawingManager.measureString("HistoryExplorer Evaluation", watermarkFont);
                // Centred in the visible part of the image, not the whole chart, so it stays in
                // view when scrolled; the colour is partly transparent grey.
                DrawingManager.drawString(this, "HistoryExplorer Evaluation", watermarkFont, DrawingManager.ImageRenderer.XOffset + DrawingManager.ImageRenderer.VisibleWidth / 2 - (int)(s.Width) / 2, DrawingManager.ImageRenderer.YOffset + DrawingManager.ImageRenderer.VisibleHeight / 2 - (int)(s.Height )/ 2, DrawingManager.Alignment.Left, Color.FromArgb(80, 80, 80, 80));
            }
        }

        /// <summary>
        /// Marks this as the top level panel, so its background is drawn plain and without borders.
        /// </summary>
        protected override bool TopLevelPanel
        {
            get
            {
                return true;
            }
        }
    }
}
