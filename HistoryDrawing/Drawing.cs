/*
 * Base for the drawable items that a DrawingManager tracks and a parent Panel places. Subclasses
 * fill in prepareDrawing and draw. Positioning runs in two phases: relative positioning asks the
 * parent for a Y, then absolute positioning. Overlap tests compare bounding boxes and also suggest
 * how far to move down.
 */
namespace HistoryDrawing
{
    using HistoryUtils;
    using System.Drawing.Imaging;

    public abstract class Drawing
    {
        private DrawingManager drawingManager;

        internal Drawing() { }

        public DrawingManager DrawingManager
        {
            get
            {
                return this.drawingManager;
            }
            internal set
            {
                this.drawingManager = value;
                // Assigning a manager also registers this drawing with that manager.
                this.drawingManager.addDrawing(this);
            }
        }
        public Panel Parent { get; set; }

        public abstract void draw();
        public virtual void drawBackground()
        {
        }

        public long X { get; internal set; }
        /// <summary>
        /// Y is the first row position unless a subclass overrides it.
        /// </summary>
        public virtual int Y { get { return FirstRowPosition; } }

        public virtual int FirstRowPosition { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }

        internal virtual void doRelativPositioning()
        {
            // The parent computes this drawing's Y, and only when a parent exists and positioning
            // is needed.
            if (Parent != null && this.NeedsPositioning)
                Parent.getYPosition(this);
        }
        internal virtual bool ShowsItem { get { return false; } }
        internal virtual void doAbsolutPositioning() { }
        internal virtual bool NeedsPositioning { get { return true; } }

        public abstract void prepareDrawing();

        public virtual bool overlapping(Drawing newd, out int yDeltaHint)
        {
            // The new drawing is asked about this drawing's box, so the hint says how far the new
            // drawing must move.
            return newd.overlapping(this.X, this.Y, this.Width, this.Height, out yDeltaHint);
        }

        public virtual bool overlapping(long x, int y, int width, int height, out int yDeltaHint)
        {
            yDeltaHint = 0;
            // Boxes that just touch still count as overlapping.
            if (x + width < this.X || this.X + this.Width < x) return false;
            if (y + height < this.Y || this.Y + this.Height < y) return false;
            // Example: box y=10, height=5 and this.Y=12 give 4, moving this to row 16, one row
            // below the box.
            yDeltaHint = y + height + 1 - this.Y;
            return true;
        }

        internal virtual void setup()
        {
        }

        public virtual Drawing getDrawingForAbsolutePosition(int x, int y)
        {
            // Returns itself when the manager reports the point inside it, otherwise null.
            if (this.DrawingManager.drawingIncludesLocation(this, x, y))
                return this;

            return null;
        }
        protected string makeDrawingChartName(string myName, string sep = ", ", bool myNameInFront = true)
        {
            // Names are only joined when the parent shows a single child. The parent's own chart
            // name is built recursively with " - " and its name last.
            if (Parent != null && Parent.SingleChildMode)
            {
                var parentName = Parent.Name;
                var parentDrawingChartName = Parent.makeDrawingChartName(parentName, " - ", false);
                // Example: parent "A" (grandparent not single-child) and myName "B" give "B, A". A
                // matching name gives the parent's chart name alone.
                if (parentName != myName)
                {
                    if (parentDrawingChartName == "") return myName;
                    if (myNameInFront)
                        return myName + sep + parentDrawingChartName;
                    else
                        return parentDrawingChartName + sep + myName;
                }
                else
                    return parentDrawingChartName;
            }
            else
                return myName;
        }
    }
}
