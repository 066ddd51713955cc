using System;
using System.Collections.Generic;
using System.Linq;
using HistoryUtils;
using System.Drawing;
using HistoryData;

namespace HistoryDrawing
{
    #region doc
    /// <summary>
    /// A <see cref="Panel"/> is purly used as a so called container, that can hold nested <see cref="Panel"/>s,
    /// which themselfs can have <see cref="ItemDrawing"/>s (like <see cref="Event"/> or <see cref="TimeSpan"/>) as childs.
    /// <para />
    /// Since this is an intern mechanism, do not make your derived drawings childs of a <see cref="Panel"/>.
    /// </summary>
    #endregion
    public class Panel : Drawing
    {
        /// <summary>
        /// All children in insertion order; only positionedDrawings are drawn and hit-tested.
        /// </summary>
        private IList<Drawing> childs = new List<Drawing>();
        private IList<Drawing> positionedDrawings;
        private Color myColor = Color.White;
        private IList<Drawing> doNotDrawPlaceholders;
        private string chartName;
        private bool didDraw;

        ///<inherit/>
        internal Panel(): base()
        {        }

        ///<inherit/>
        public override int Y
        {
            get
            {
                if (SingleChildMode)
                {
                    // In single child mode the panel has no frame of its own and takes the
                    // position of its only item.
                    return FirstItemDrawing.Y;
                }
                // The panel starts one border width above its first row so the border surrounds
                // the children.
                return FirstRowPosition - BorderWith;
            }
        }

        ///<inherit/>
        public override int FirstRowPosition
        {
            get
            {
                if (SingleChildMode)
                {
                    return FirstItemDrawing.FirstRowPosition;
                }
                return base.FirstRowPosition;
            }
            set
            {
                if (SingleChildMode)
                {
                    // Writes go to the representing child so both stay on the same row.
                    FirstItemDrawing.FirstRowPosition = value;
                }
                else
                    base.FirstRowPosition = value;
            }
        }

        #region doc
        /// <summary>
        /// Set to indicate if this <see cref="Panel"/> must draw itself, or if ok should 
        /// use a single child panel. This might be the case in "named" <see cref="Panel.Childs"/>, since the
        /// name have to be drawn twice then.
        /// </summary>
        #endregion
        public virtual bool AllowSingleChildMode
        {
            get
            {
                return false;
            }
        }

        #region doc
        /// <summary>
        /// Flag indicating if this <see cref="Panel"/> should use a single child <see cref="Panel"/>
        /// </summary>
        #endregion
        public bool SingleChildMode
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// The absolut x coordinate of my start, representing <see cref="HistoryData.Time"/> 0.
        /// </summary>
        #endregion
        public long PointZeroX
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// The absolute y coordinate of my start of the first row position.
        /// </summary>
        #endregion
        public int PointZeroY
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// The color to draw this <see cref="Panel"/>
        /// </summary>
        #endregion
        public Color PanelColor
        {
            get;
            set;
        }

        #region doc
        /// <summary>
        /// The border width for this <see cref="Panel"/>.
        /// </summary>
        #endregion
        protected virtual int BorderWith
        {
            get
            {
                return 4;
            }
        }

        #region doc
        /// <summary>
        /// A list of the childs of this <see cref="Panel"/>
        /// </summary>
        #endregion
        public IList<Drawing> Childs
        {
            get
            {
                return childs;
            }
        }

        #region doc
        /// <summary>
        /// Name of this <see cref="Panel"/> that is drawn on asociated charts.
        /// </summary>
        #endregion
        public virtual string ChartName
        {
            get
            {
                if (chartName == null)
                {
                    chartName = makeDrawingChartName(Name, ", ", true);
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

        #region doc
        /// <summary>
        /// Name of this <see cref="Panel"/>.
        /// </summary>
        #endregion
        public virtual string Name
        {
            get;
            set;
        }

        internal virtual void addChild(Drawing drawing)
        {
            Childs.Add(drawing);
            drawing.DrawingManager = DrawingManager;
            // The parent and manager are set before setup, because setup of an item uses Parent to
            // attach its image.
            drawing.Parent = this;
            drawing.setup();
        }

        ///<inherit/>
        public virtual void addItem(Item i)
        {
            ItemDrawing d = DrawingManager.getItemDrawing(i);
            addChild(d);
        }

        ///<inherit/>
        protected virtual bool ShouldDrawBackground
        {
            get
            {
                return true;
            }
        }

        ///<inherit/>
        public override void drawBackground()
        {
            Color fillColor = PanelColor;
            Color borderColor = fillColor;
            // The fill alphas are passed with the colours to drawPanel; black-and-white mode sets them
            // to zero and widens the border to 2.
            int fillAlphaPlain = 50;
            int fillAlphaBordered = 35;
            int borderWidthBordered = 1;
            int borderWidthPlain = 0;
            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.Grayscale)
            {
                fillColor = Color.LightGray;
                borderColor = Color.Gray;
            }
            if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
            {
                fillColor = Color.White;
                borderColor = Color.Black;
                fillAlphaPlain = 0;
                fillAlphaBordered = 0;
                borderWidthPlain = 2;
                borderWidthBordered = 2;
            }
            // The top level background is plain and borderless, since its area is painted earlier.
            if (TopLevelPanel)
            {
                // draw earlier!
                fillColor = PanelColor;
                borderColor = PanelColor;
                fillAlphaPlain = 0;
                fillAlphaBordered = 0;
                borderWidthPlain = 0;
                borderWidthBordered = 0;
            }

            if (!SingleChildMode && ShouldDrawBackground)
            {
                if (Config.Instance.ShowPanelBorders)
                    didDraw = DrawingManager.drawPanel(this, fillColor, X, Y, Width, Height, fillAlphaBordered, borderWidthBordered, borderColor, false, false);
                else
                    didDraw = DrawingManager.drawPanel(this, fillColor, X, Y, Width, Height, fillAlphaPlain, borderWidthPlain, borderColor, false, false);
            }
            if (!ShouldDrawBackground)
            {
                // A panel that draws no background still lets its children draw theirs.
                didDraw = true;
            }

            // forward if im not drawing, so my child is not!
            if (didDraw || SingleChildMode)
            {
                // If drawPanel declined to draw this panel, the children are skipped too, so no
                // child shows outside its panel.
                foreach (Drawing d in positionedDrawings)
                {
                    d.drawBackground();
                }
            }
        }

        #region doc
        /// <summary>
        /// Flag used to help decide to draw this Panel or not.
        /// </summary>
        /// <returns><code>true</code> if this <see cref="Panel"/> draws well or <see cref="SingleChildMode"/></returns>
        #endregion
        protected virtual bool drawPanel()
        {
            return didDraw || SingleChildMode;
        }

        ///<inherit/>
        protected virtual bool HaveJustOneItemDrawing
        {
            get
            {
                // Placeholders set aside by handlePlaceHolders are not counted, so a panel holding
                // one item plus its placeholder counts as one.
                int found = 0;
                foreach (Drawing d in Childs)
                {
                    if (d.ShowsItem)
                    {
                        // count only the ones
                        if (doNotDrawPlaceholders == null || !doNotDrawPlaceholders.Contains(d))
                        {
                            found++;
                        }
                    }
                    // shortcut!
                    if (found > 1)
                        break;
                }
                return found == 1;
            }
        }

        ///<inherit/>
        protected virtual Drawing FirstItemDrawing
        {
            get
            {
                foreach (Drawing d in Childs)
                {
                    if (d.ShowsItem)
                    {
                        // count only the ones
                        if (doNotDrawPlaceholders == null || !doNotDrawPlaceholders.Contains(d))
                        {
                            return d;
                        }
                    }
                }
                // Null when there is no visible item; single child mode is only set when exactly
                // one exists.
                return null;
            }
        }

        ///<inherit/>
        protected virtual void prepareDrawingPanel()
        {
            // State from the previous pass is cleared first, because placeholder handling and
            // single child mode are worked out again each pass.
            doNotDrawPlaceholders = null;
            didDraw = false;
            SingleChildMode = false;
            if (AllowSingleChildMode)
            {
                if (!Config.Instance.ShowPanels)
                {
                    handlePlaceHolders();
                    if(HaveJustOneItemDrawing)
                    {
                        SingleChildMode = true;
                    }
                }
            }
            // The position list is rebuilt each pass; children add themselves to it while being
            // positioned.
            positionedDrawings = new List<Drawing>();
            X = 0;
            FirstRowPosition = 0;
            Width = 0;
            Height = 0;
            chartName = null;
            PanelColor = setupPanelColor();
        }

        private void handlePlaceHolders()
        {
            int found = 0;
            IList<Drawing> holders = new List<Drawing>();
            int numChilds = Childs.Count;
            foreach (Drawing d in Childs)
            {
                ItemDrawing di = d as ItemDrawing;
                if (d.ShowsItem)
                {
                    // A placeholder named like its panel is hidden only when its PlaceHolderCount
                    // is below the child count minus one.
                    if (di != null && di.Name == di.Parent.Name && di.Item.IsPlaceHolderGroup &&
                    di.Item.PlaceHolderCount < numChilds - 1)                
                        // do not draw place holders that hold more then one item
                        // if we are showing the background clipping is ok even if there are
                        // signle item place holders.
                        holders.Add(di);
                    else
                        found++;
                }
                if (di != null && di.Name == di.Parent.Name)
                {
                    // The last item named like the panel becomes its representative, whether or
                    // not it is hidden.
                    Representative = di;
                }
            }
            // Placeholders are only hidden when at least one other item remains visible, so the
            // panel never ends up empty.
            if (found > 0 && holders.Count > 0)
                doNotDrawPlaceholders = holders;
        }

        #region doc
        /// <summary>
        /// Gets the representing <see cref="ItemDrawing"/> for this <see cref="Panel"/>, if this <see cref="Panel"/>
        /// is in <see cref="Panel.AllowSingleChildMode"/>.
        /// </summary>
        #endregion
        public ItemDrawing Representative
        {
            get;
            private set;
        }

        #region doc
        /// <summary>
        /// Setup the panel color for this <see cref="Panel"/> and return it.
        /// </summary>
        /// <returns>A color not <code>null</code></returns>
        #endregion
        protected virtual Color setupPanelColor()
        {
            // can get color from parent or use default
            if (Parent != null)
            {
                return DrawingManager.ColorManager.getColor(null, Parent.PanelColor);
            }
            else
            {
                return DrawingManager.ColorManager.getColor(null, null);
            }
        }

        ///<inherit/>
        protected virtual void drawingPanelPrepared()
        {
            getPanelLocation();
        }

        #region doc
        /// <summary>
        /// Do the get location of this panel after positioning of the childs.
        /// </summary>
        #endregion
        protected virtual void getPanelLocation()
        {
            if (positionedDrawings.Count > 0)
            {
                // Starts from extreme values so the first child always replaces them.
                X = long.MaxValue;
                long maxX = long.MinValue;
                int maxY = int.MinValue;
                // get location from childs
                foreach (Drawing d in positionedDrawings)
                {
                    if (d.X < X)
                    {
                        X = d.X;
                    }
					if (d.X + d.Width > maxX)
                    {
						maxX = d.X + d.Width;
                    }
                    if (d.Y + d.Height > maxY)
                    {
                        maxY = d.Y + d.Height;
                    }
                }
                // now set me a bit bigger then the childs
                // and shift coordinates for background
				// SingleChildMode <=> (Background is drawn earlier so we do not need to add backgound space) 
				if(SingleChildMode)
				{
					// In single child mode the size fits the child exactly, with no border added.
					Width = (int)(maxX - X);
					Height = (maxY - Y);
				}
				else { 
					X -= BorderWith;
					// X was already moved left by the border, so adding it once more gives a
					// border on both sides.
					Width = (int)(maxX - X + BorderWith);
					Height = (maxY - Y + BorderWith);
				}
            }
            else
            {
                // now i have no childs! this is a bad design?
                X = -BorderWith;
                Width = BorderWith + BorderWith;
                Height = BorderWith + BorderWith;
            }
        }

        #region doc
        /// <summary>
        /// Checks if the <paramref name="newd"/> drawing would overlap this <see cref="Panel"/>.
        /// </summary>
        /// <param name="newd">The drawing you want to check</param>
        /// <param name="yDeltaHint">A hint about how much you want to shift your y to fit</param>
        /// <returns><code>true</code> if overlapping, <code>false</code> otherwise</returns>
        #endregion
        protected bool positionConflict(Drawing newd, out int yDeltaHint)
        {
            foreach (Drawing d in positionedDrawings)
            {
                if (d.overlapping(newd, out yDeltaHint))
                    return true;
            }
            yDeltaHint = 0;
            return false;
        }

        ///<inherit/>
        public override void draw()
        {
            // if we have a Clip already, than ignore
            // this is very strict, making sure ALL childs
            // correspond yes!
            if (drawPanel())
                foreach (Drawing d in positionedDrawings)
                {
                    d.draw();
                }
        }

        ///<inherit/>
        public override void prepareDrawing()
        {
            prepareDrawingPanel();
            foreach (Drawing i in Childs)
            {
                // Hidden placeholders are neither prepared nor positioned, so they take no room.
                if ((doNotDrawPlaceholders == null || !doNotDrawPlaceholders.Contains(i)))
                {
                    i.prepareDrawing();
                    i.doRelativPositioning();
                }
            }
            // post! and reprepare placeholders
            if (doNotDrawPlaceholders != null)
            {
                foreach (ItemDrawing d in doNotDrawPlaceholders)
                {
                    // Hidden placeholders still get a colour, because their group colour is still
                    // looked up through the colour manager.
                    d.prepareDrawingColor();
                }
            }
            // The panel's own location can only be found once all children are positioned.
            drawingPanelPrepared();
        }

        #region doc
        /// <summary>
        /// Assign a <see cref="Drawing.FirstRowPosition"/> (y) for the <paramref name="d"/> drawing.
        /// </summary>
        /// <param name="d">The <see cref="Drawing"/> to get a y</param>
        /// <remarks>
        /// This method itself only positions your drawing (sets y), not x.
        /// The vertical position of your drawing is not overlapping any other drawing in its actual
        /// <see cref="Panel"/>. It is allways positioned near to your relative x, as the horizontal
        /// position is not changed and supposed as <see cref="Drawing.doRelativPositioning"/> did it.
        /// </remarks>
        #endregion
        public void getYPosition(Drawing d)
        {
            // Placement always starts from row zero and only moves down.
            d.FirstRowPosition = 0;
            int hint = 0;
            bool tryit = true;
            // A drawing reaching above the panel top is first pushed down to the next row that
            // makes Y non-negative.
            if (d.Y < 0)
                d.FirstRowPosition = DrawingManager.getNextRowPosition(d.FirstRowPosition - d.Y);
            // Checks repeat until a full pass over all placed drawings finds no overlap, because a
            // shift can cause a new overlap with an earlier drawing.
            while (d.Y < 0 || tryit)
            {
                tryit = false;
                foreach (Drawing p in positionedDrawings)
                {
                    if (p.overlapping(d, out hint))
                    {
                        d.FirstRowPosition = DrawingManager.getNextRowPosition(d.FirstRowPosition + hint);
                        hint = 0;
                        tryit = true;
                    }
                }
            }
            // Drawing is now ready for use 
            drawingPositioned(d);
        }

        internal void drawingPositioned(Drawing d)
        {
            positionedDrawings.Add(d);
        }

        ///<inherit/>
        internal override void doAbsolutPositioning()
        {
            if (Parent != null)
            {
                if (SingleChildMode)
                {
                    // A single child panel adds no row offset of its own; its child already holds
                    // the row.
                    PointZeroY = Parent.PointZeroY;
                }
                else
                    PointZeroY = Parent.PointZeroY + FirstRowPosition;
                PointZeroX = Parent.PointZeroX;
            }
            foreach (Drawing d in positionedDrawings)
            {
                if (d.NeedsPositioning)
                {
                    d.doAbsolutPositioning();
                }
            }
        }

        ///<inherit/>
        public override Drawing getDrawingForAbsolutePosition(int x, int y)
        {
            if (SingleChildMode)
            {
                // Hit tests go straight to the representing item, since the panel is invisible in
                // this mode.
                return FirstItemDrawing.getDrawingForAbsolutePosition(x, y);
            }
            // only if in panel area!
            if (DrawingManager.drawingIncludesLocation(this, x, y))
            {
                // try childs
                foreach (Drawing d in positionedDrawings)
                {
                    Drawing f = d.getDrawingForAbsolutePosition(x, y);
                    if (f != null)
                        return f;
                }
                // no child found, so this is the one
                return this;
            }
            // not found
            return null;
        }

        ///<inherit/>
        public override bool overlapping(Drawing newd, out int yDeltaHint)
        {
            if (SingleChildMode)
            {
                return FirstItemDrawing.overlapping(newd, out yDeltaHint);
            }
            return base.overlapping(newd, out yDeltaHint);
        }

        ///<inherit/>
        public override bool overlapping(long x, int y, int width, int height, out int yDeltaHint)
        {
            if (SingleChildMode)
            {
                return FirstItemDrawing.overlapping(x, y, width, height, out yDeltaHint);
            }
            return base.overlapping(x, y, width, height, out yDeltaHint);
        }

        #region doc
        /// <summary>
        /// Flag to denote that this is a ToplevelPanel, e.g. <see cref="TimeScalePanel"/>.
        /// </summary>
        #endregion
        protected virtual bool TopLevelPanel
        {
            get
            {
                return false;
            }
        }
    }
}
