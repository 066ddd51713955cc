using HistoryUtils;
using System.Drawing;

namespace HistoryDrawing
{
	#region doc
	/// <summary>
	/// A <see cref="Event"/> is an <see cref="ItemDrawing"/> that represents an <see cref="HistoryData.Item"/>.
	/// </summary>
	#endregion
	public class Event : ItemDrawing
	{
		/// <summary>
		/// Absolute x of the event time; the marker is centred on it while X is the left edge of
		/// the whole label.
		/// </summary>
		private long xOfEvent;

		internal Event(HistoryData.Item i) : base(i)
		{ }

		///<inherit/>
		public override void prepareDrawing()
		{
			base.prepareDrawing();
			xOfEvent = DrawingManager.getXForSecondInCalenderC(Item.ChartStartSecondsCalenderC, true);
			// The left edge starts half a row before the event time, so the marker's centre lands
			// on the event x.
			X = xOfEvent - DrawingManager.RowHeight/2;
			SizeF s = DrawingManager.measureString(ChartName, Config.Instance.ChartFontCurrent);
			int textWidth = (int)(s.Width) + 1;
			// some pixel over the dot and then size of the text
			Height = DrawingManager.RowHeight;
			// One row height is reserved for the marker, then the text width; the extra pixel in
			// textWidth covers rounding down of the measured width.
			Width = DrawingManager.RowHeight + textWidth;
			prepareDrawingImage();
		}

		///<inherit/>
		public override void draw()
		{
			// The cross arms are a quarter row long on each side; with a row height of 16, hx is 4
			// and each arm is 8 pixels.
			int hx = DrawingManager.RowHeight / 4;
			int hy = DrawingManager.RowHeight / 2;
			int yo = 3;
			// Default outline is opaque black; it becomes dark blue on screen when the item has an
			// image, to show there is more to see.
			Color outlineColor = Color.FromArgb(255, 0, 0, 0);
			Color crossColor = Color;
			Color groupColor = Color.Red;
			if (Item.ImageAvailable && DrawingManager.ImageRenderer.RenderToScreen)
			{
				outlineColor = Color.DarkBlue;
			}
			if (Item.IsGlobalGroup)
			{
				if (Item.GlobalGroupColorDark != null)
				{
					int c = HEConvert.ConvertHexString(Item.GlobalGroupColorDark);
					if (c >= 0 && c < (256 * 256 * 256))
						groupColor = Color.FromArgb((c >> 16) % 256, (c >> 8) % 256, c % 256);
				}
				// Global group events use the dark group colour, or red if none is valid, for both
				// the outline and the label.
				outlineColor = groupColor;
			}

			// Greyscale and black-and-white modes override all colours, including the group
			// colours chosen above.
			if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.Grayscale)
			{
				outlineColor = Color.Black;
				crossColor = Color.LightGray;
				groupColor = Color.Gray;
			}
			if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
			{
				outlineColor = Color.Black;
				crossColor = Color.Black;
				groupColor = Color.Black;
			}

			// Four offset lines draw a one-pixel outline around the cross; the two lines in
			// crossColor drawn after them form its centre.
			DrawingManager.drawLine(this, outlineColor, xOfEvent - hx, Y + hy + 1, DrawingManager.Direction.Right, hx + hx, false, false);
			DrawingManager.drawLine(this, outlineColor, xOfEvent - hx, Y + hy - 1, DrawingManager.Direction.Right, hx + hx, false, false);
			DrawingManager.drawLine(this, outlineColor, xOfEvent + 1, Y + hy - hx, DrawingManager.Direction.Down, hx + hx, false, false);
			DrawingManager.drawLine(this, outlineColor, xOfEvent - 1, Y + hy - hx, DrawingManager.Direction.Down, hx + hx, false, false);
			DrawingManager.drawLine(this, crossColor, xOfEvent - hx, Y + hy, DrawingManager.Direction.Right, hx + hx, false, false);
			DrawingManager.drawLine(this, crossColor, xOfEvent, Y + hy - hx, DrawingManager.Direction.Down, hx + hx, false, false);

			// if we are selected, we should be highlighted!
			if (Highlight && DrawingManager.ImageRenderer.RenderToScreen)
			{
				// Highlighting is only drawn on screen, never in exported images.
				DrawingManager.drawHighlighting(this, Color.Yellow, X, Y, Width, Height);
			}
			// check if this item is also the selection (should always be the case...)
			if (DrawingManager.SelectedItem != null && Item.isEqual(DrawingManager.SelectedItem) && DrawingManager.ImageRenderer.RenderToScreen)
			{
				DrawingManager.drawHighlighting(this, Color.LightSkyBlue, X, Y, Width, Height);
			}

			// check special highlighting
			if (DrawingManager.DrawingPointedTo != null)
			{
				// An event is also highlighted when the pointed panel is represented by it, which
				// is how a collapsed panel shows up.
				if (DrawingManager.DrawingPointedTo == this ||
					(
					DrawingManager.DrawingPointedTo is NamespacePanel &&
					((NamespacePanel)DrawingManager.DrawingPointedTo).Representative != null &&
					((NamespacePanel)DrawingManager.DrawingPointedTo).Representative == this
					)
					)
				{
					if (DrawingManager.ImageRenderer.RenderToScreen)
						DrawingManager.drawHighlighting(this, Color.LightSteelBlue, X, Y, Width, Height);
				}
			}

			if (Item.IsGlobalGroup)
			{
				// The label starts right of the cross arm and three pixels above the row so it
				// sits level with the marker.
				DrawingManager.drawString(this, ChartName, Config.Instance.ChartFontCurrent, xOfEvent + hx, Y - yo, DrawingManager.Alignment.Left, groupColor);
			}
			else
			{
				DrawingManager.drawString(this, ChartName, Config.Instance.ChartFontCurrent, xOfEvent + hx, Y - yo, DrawingManager.Alignment.Left, outlineColor);
			}

			drawImage();
		}
	}
}
