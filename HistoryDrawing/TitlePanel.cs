using HistoryUtils;

namespace HistoryDrawing
{
    #region doc
    /// <summary>
    /// A <see cref="TitlePanel"/> draws a title for itself.
    /// </summary>
    #endregion
    public class TitlePanel: Panel
    {
        private Title title = new Title();

        #region doc
        /// <summary>
        /// Constructor for a <see cref="TitlePanel"/>.
        /// </summary>
        #endregion
        public TitlePanel()
            : base()
        { }

        #region doc
        /// <summary>
        /// The <see cref="Title"/> that belongs to this <see cref="TitlePanel"/>.
        /// </summary>
        #endregion
        protected Title Title
        {
            get
            {
                return title;
            }
        }

        ///<inherit/>
        protected override void drawingPanelPrepared()
        {
            // we need our height, so call it HERE!
            doTitlePositioning();
            // The title is positioned before the base call so getPanelLocation includes it in the
            // panel size.
            base.drawingPanelPrepared();
        }

        #region doc
        /// <summary>
        /// Positions the <see cref="Title"/> nicely.
        /// </summary>
        #endregion
        protected virtual void doTitlePositioning()
        {
            if (!SingleChildMode)
            {
                // The location is computed from the children first, so the title can start at the
                // current bottom of the panel.
                getPanelLocation();
                title.X = X + BorderWith;
                title.FirstRowPosition = Y + Height - title.Height;
                int hint = 0;
                while (title.Y < 0 || positionConflict(title, out hint))
                {
                    // A title above the panel top is shifted down by exactly the amount that makes
                    // its Y zero.
                    if (title.Y < 0)
                        hint = -title.Y;
                    title.FirstRowPosition += hint;
                }
                drawingPositioned(title);
            }
        }
        ///<inherit/>
        internal override void setup()
        {
            // we need the title i dont know it here yet BUT i have a sub TimeScale
            // and it will sit over me!
            base.addChild(title);
            base.setup();
        }
    }
}
