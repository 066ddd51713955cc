/*
 * Abstract base for the drawing of a single history item, which subclasses such as Event extend
 * with their own sizing and painting. Setup may attach an ItemImage and register it as a child of
 * the same parent panel; the item's colour is then worked out from its group on each
 * prepareDrawing, and a chart label is cached between setups. The image is kept in step with the
 * item: setting FirstRowPosition moves it one row below, prepareDrawingImage shifts it right of X,
 * and overlap checks and hit tests cover both the item and its image.
 */
using System.Drawing;
using HistoryUtils;

namespace HistoryDrawing
{
    #region doc
    /// <summary>
    /// An ItemDrawing represents <see cref="HistoryData.Item"/> in the rendered image.
    /// </summary>
    #endregion
    public abstract class ItemDrawing : Drawing
    {
        /// <summary>
        /// Set once in the constructor and only read through Item afterwards.
        /// </summary>
        private HistoryData.Item item;
        /// <summary>
        /// Cached chart label; null means it has to be rebuilt on the next ChartName read.
        /// </summary>
        private string chartName;

        #region doc
        /// <summary>
        /// Constructor with the <see cref="HistoryData.Item"/>
        /// </summary>
        /// <param name="i">Item represented by this <see cref="ItemDrawing"/></param>
        #endregion
        public ItemDrawing(HistoryData.Item i)
        {
            item = i;
            // do not forget! (important)
            Highlight = false;
        }

        #region doc
        /// <summary>
        /// The represented <see cref="HistoryData.Item"/>.
        /// </summary>
        #endregion
        public HistoryData.Item Item
        {
            get
            {
                return item;
            }
        }

        #region doc
        /// <summary>
        /// The Color for this <see cref="ItemDrawing"/>.
        /// </summary>
        #endregion
        public Color Color
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// Attached image.
        /// </summary>
        #endregion
        public ItemImage Image
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// Name of the <see cref="Item"/>.
        /// </summary>
        #endregion
        public virtual string Name
        {
            get
            {
                return Item.Name;
            }
        }

        #region doc
        /// <summary>
        /// Name of the <see cref="Item"/> for Charts.
        /// </summary>
        #endregion
        public virtual string ChartName
        {
            get
            {
                // Built once from Item.Name and kept until setup clears the cache.
                if (chartName == null)
                {
                    chartName = makeDrawingChartName(Item.Name, ", ", true);
                }
                return chartName;
            }
        }

        ///<inherit/>
        internal override bool ShowsItem
        {
            get
            {
                return true;
            }
        }

        ///<inherit/>
        internal override void setup()
        {
            base.setup();

            // The image is only attached when images are enabled.
            Image = Config.Instance.ShowImages ? DrawingManager.getItemImage(this) : null;
            if (Image != null)
            {
                // The image becomes a sibling of this drawing; Panel.addChild sets Parent before
                // calling setup, so Parent is already available here.
                Image.Parent = Parent;
                Parent.addChild(Image);
            }
            // Clearing the cache makes ChartName rebuild the label after every setup.
            chartName = null;
        }

        ///<inherit/>
        public override void prepareDrawing()
        {
            prepareDrawingColor();
            // Starts from row zero; going through the overridden setter also resets the image to
            // the row below.
            FirstRowPosition = 0;
        }

        #region doc
        /// <summary>
        /// Do the preparing for the <see cref="Color"/>.
        /// </summary>
        #endregion
        public void prepareDrawingColor()
        {
            // no color on this one
            if (item.Group == null || item.Group == "" || item.IsPlaceHolderGroup)
            {
                // Ungrouped and placeholder-group items take the parent panel's colour, so they
                // carry no group colour of their own.
                Color = Parent.PanelColor;
            }
            else
            {
                if (item.IsGlobalGroup)
                {
                    // aha! this is a Global Group
                    Color = DrawingManager.ColorManager.getColor(Config.Instance.Translator.translate("global"), Parent.PanelColor);
                    // A bright colour given as a hex string replaces the translated "global"
                    // colour.
                    if (item.GlobalGroupColorBright != null)
                    {
                        int c = HEConvert.ConvertHexString(item.GlobalGroupColorBright);
                        // Only values that fit in 24 bits are used, for example 0x336699 gives red
                        // 51, green 102 and blue 153; a negative or larger result keeps the
                        // ColorManager colour.
                        if (c >= 0 && c < (256 * 256 * 256))
                            Color = Color.FromArgb((c >> 16) % 256, (c >> 8) % 256, c % 256);
                    }
                }
                else
                {
                    // get new color
                    Color = DrawingManager.ColorManager.getColor(item.Group, Parent.PanelColor);
                }
            }
        }

        ///<inherit/>
        protected void prepareDrawingImage()
        {
            if (Image != null)
            {
                // Subclasses call this after setting X; Event sets X to its event x minus half a
                // row, so the image starts exactly at the event x.
                Image.X = X + DrawingManager.RowHeight / 2;
            }
        }
        
        ///<inherit/>
        protected void drawImage()
        {
            if (Image != null)
                Image.draw();
        }

        ///<inherit/>
        public override int FirstRowPosition
        {
            get
            {
                return base.FirstRowPosition;
            }
            set
            {
                base.FirstRowPosition = value;
                if (Image != null)
                {
                    // The image sits one row height plus one pixel below the item, e.g. with
                    // RowHeight 16 and value 32 the image row is 49.
                    Image.FirstRowPosition = value + DrawingManager.RowHeight + 1;
                }
            }
        }

        ///<inherit/>
        internal override void doRelativPositioning()
        {
            base.doRelativPositioning();
            // ambigous position problem
            if (Image != null)
            {
                // Registering the image right after this drawing puts it in the parent's
                // positioned list, so later overlap checks and the panel bounds include it.
                Parent.drawingPositioned(Image);
            }

        }

        ///<inherit/>
        public override bool overlapping(Drawing newd, out int yDeltaHint)
        {
            int hint1 = 0, hint2 = 0;
            bool o1 = base.overlapping(newd, out hint1);
            bool o2 = false;
            if (Image != null)
                o2 = Image.overlapping(newd, out hint2);
            if (o1 || o2)
            {
                // When both the item and its image collide, the larger hint is returned so one
                // shift clears both, e.g. hints 3 and 8 give 8.
                if (o1 && o2)
                {
                    if (hint1 < hint2)
                    {
                        yDeltaHint = hint2;
                    }
                    else
                        yDeltaHint = hint1;
                }
                else
                    if (o2)
                        yDeltaHint = hint2;
                    else
                        yDeltaHint = hint1;
                return true;
            }
            // No collision means no shift is needed.
            yDeltaHint = 0;
            return false;
        }

        ///<inherit/>
        public override bool overlapping(long x, int y, int width, int height, out int yDeltaHint)
        {
            int hint1 = 0, hint2 = 0;
            bool o1 = base.overlapping(x, y, width, height, out hint1);
            bool o2 = false;
            if (Image != null)
                o2 = Image.overlapping(x, y, width, height, out hint2);
            if (o1 || o2)
            {
                // Same merge rule as the drawing overload, applied to a plain rectangle.
                if (o1 && o2)
                {
                    if (hint1 < hint2)
                    {
                        yDeltaHint = hint2;
                    }
                    else
                        yDeltaHint = hint1;
                }
                else
                    if (o2)
                        yDeltaHint = hint2;
                    else
                        yDeltaHint = hint1;
                return true;
            }
            yDeltaHint = 0;
            return false;
        }

        ///<inherit/>
        public override Drawing getDrawingForAbsolutePosition(int x, int y)
        {
            // The item itself is tried first, and the image is only tried when the item is not
            // hit.
            Drawing d = base.getDrawingForAbsolutePosition(x, y);
            if (d == null && Image != null)
                d = Image.getDrawingForAbsolutePosition(x, y);
            return d;
        }

        #region doc
        /// <summary>
        /// Flag indicating if the <see cref="Item"/> for this <see cref="ItemDrawing"/> should be highlighted.
        /// </summary>
        #endregion
        internal bool Highlight
        {
            // Starts false in the constructor; Event draws its yellow highlight only when this is
            // true and rendering goes to the screen.
            get;
            set;
        }
    }
}
