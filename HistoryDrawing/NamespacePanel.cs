/*
 * Title panel for one namespace, coloured by its full name, indexing its item children by item
 * key. On screen it adds highlight overlays when the namespace is highlighted, when its
 * representative item is selected or pointed at, or when the panel itself is pointed at.
 */
using System.Collections.Generic;
using System.Drawing;
using HistoryData;

namespace HistoryDrawing
{
    public class NamespacePanel : TitlePanel
    {
        Namespace nameSpace;
        IDictionary<string, ItemDrawing> keyToChild = new Dictionary<string, ItemDrawing>();

        #region constructor
        public NamespacePanel(Namespace ns) {
            nameSpace = ns;
            Highlight = false;
        }
        #endregion
        
        #region properties
        /// <summary>
        /// The name comes from the namespace; assignments are ignored.
        /// </summary>
        public override string Name {
            get {
                return nameSpace.Name;
            }
            set {
                // do nothing
            }
        }
        
        public Namespace Namespace {
            get {
                return nameSpace;
            }
        }

        internal IDictionary<string, ItemDrawing> KeyToItemDrawing {
            get {
                return keyToChild;
            }
        }

        internal bool Highlight { get; set; }
        #endregion

        protected override Color setupPanelColor() {
            // The color is derived from the namespace's full name with the parent's color passed
            // in, so Parent must be set before this runs.
            return DrawingManager.ColorManager.getColor(nameSpace.FullName, Parent.PanelColor);
        }

        public override bool AllowSingleChildMode {
            get {
                return true;
            }
        }

        /// <summary>
        /// Only item drawings are indexed; Dictionary.Add throws if two children share an item key.
        /// </summary>
        internal override void addChild(Drawing drawing) {
            base.addChild(drawing);
            ItemDrawing itemDrawing = drawing as ItemDrawing;
            if (itemDrawing != null) { // watch out, a child is not an item drawing in case of nested namespace panels
                keyToChild.Add(itemDrawing.Item.Key, itemDrawing);
            }
        }

        /// <summary>
        /// Overlays are drawn only when the base panel was drawn and only on screen, in the order
        /// orange, light sky blue, light steel blue, so a later match paints over an earlier one.
        /// The base result is passed through.
        /// </summary>
        protected override bool drawPanel() {
            if (base.drawPanel()) {
                // draw highlights
                if (Highlight && DrawingManager.ImageRenderer.RenderToScreen) { // difference to chart panel
                    DrawingManager.drawHighlighting(this, Color.Orange, X, Y, Width, Height);
                }
                if (DrawingManager.SelectedItem != null && Representative != null && Representative.Item.isEqual(DrawingManager.SelectedItem) && DrawingManager.ImageRenderer.RenderToScreen) { // if representative is null, start and end date equal. But that means the namespace is not on the screen so no highlighting is necessary anyway.
                    DrawingManager.drawHighlighting(this, Color.LightSkyBlue, X, Y, Width, Height);
                }
                if (DrawingManager.DrawingPointedTo != null && DrawingManager.DrawingPointedTo == this && DrawingManager.ImageRenderer.RenderToScreen) {
                    DrawingManager.drawHighlighting(this, Color.LightSteelBlue, X, Y, Width, Height);
                }
                if (DrawingManager.DrawingPointedTo != null && DrawingManager.DrawingPointedTo is ItemDrawing && Representative != null && ((ItemDrawing)DrawingManager.DrawingPointedTo).Item.isEqual(Representative.Item) && DrawingManager.ImageRenderer.RenderToScreen) {
                    DrawingManager.drawHighlighting(this, Color.LightSteelBlue, X, Y, Width, Height);
                }
                return true;
            } else {
                return false;
            }
        }
    }
}
