/*
 * Records the original font and size of supported form controls and later reapplies them
 * multiplied by a shared static scale factor. Controls are recorded by prepare, which is reached
 * through the controlAdded event handler and also walks each control's children. rescale then
 * writes new fonts and sizes computed from those records, so repeated calls never compound. The
 * static rescale helpers let other code scale fonts and pixel sizes by the same factor.
 */
namespace HistoryDrawing
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public class ScaleHelper
    {
        private Control rootControl;

        /// <summary>
        /// Starts at a factor of 1 on both axes, under which rescaleHeight and rescaleWidth return
        /// their input unchanged.
        /// </summary>
        static ScaleHelper()
        {
            ScaleHelper.DefaultFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            ScaleHelper.ScaleFactor = new SizeF(1f, 1f);
        }

        public ScaleHelper(Control root)
        {
            this.rootControl = root;
        }

        public static SizeF ScaleFactor { get; set; }

        public static Font DefaultFont { get; set; }

        /// <summary>
        /// Builds a new Font on every read, and the caller owns it.
        /// </summary>
        public static Font DefaultFontScaled
        {
            get
            {
                return ScaleHelper.rescaleFont(DefaultFont);
            }
        }

        public static Font rescaleFont(Font orig)
        {
            return ScaleHelper.rescaleFont(orig, ScaleHelper.ScaleFactor.Height);
        }

        /// <summary>
        /// Keeps the family and style and multiplies the size; the new Font belongs to the caller.
        /// </summary>
        public static Font rescaleFont(Font orig, float factor)
        {
            return new Font(orig.FontFamily, orig.Size * factor, orig.Style);
        }

        public static int rescaleHeight(int orig)
        {
            return ScaleHelper.rescaleHeight(orig, ScaleHelper.ScaleFactor.Height);
        }

        public static int rescaleHeight(int orig, float factor)
        {
            // Truncates toward zero: 15 at factor 1.5 gives 22.
            return (int)(orig * factor);
        }

        public static int rescaleWidth(int orig)
        {
            return ScaleHelper.rescaleWidth(orig, ScaleHelper.ScaleFactor.Width);
        }

        public static int rescaleWidth(int orig, float factor)
        {
            return (int)(orig * factor);
        }

        /// <summary>
        /// Suited to a ControlAdded event; records the added control and all of its descendants.
        /// </summary>
        public void controlAdded(object sender, ControlEventArgs e)
        {
            this.prepare(e.Control);
        }

        public void rescale()
        {
            // A factor of 1 on both axes changes nothing, so no control is touched unless an
            // earlier rescale has to be undone.
            if (this.rescaled || ScaleHelper.ScaleFactor.Height != 1f || ScaleHelper.ScaleFactor.Width != 1f)
            {
                this.rescaled = true;
                // Labels scale both font and box, and text and combo boxes keep their font size
                // while their box scales. Buttons, check boxes, group boxes and grids get the
                // unscaled default font, list views get the scaled default font, and checked list
                // boxes get a default-size font with a scaled item height.
                foreach (var pair in this.control2Properties)
                {
                    if (pair.Key is Label)
                    {
                        // Label fonts grow by the factor like their box.
                        pair.Key.Font = ScaleHelper.rescaleFont(pair.Value.Font, ScaleHelper.ScaleFactor.Height);
                        pair.Key.Height = (int)(pair.Value.Height * ScaleHelper.ScaleFactor.Height);
                        pair.Key.Width = (int)(pair.Value.Width * ScaleHelper.ScaleFactor.Width);
                    }

                    if (pair.Key is ComboBox || pair.Key is TextBox)
                    {
                        pair.Key.Font = ScaleHelper.rescaleFont(pair.Value.Font, 1f);
                        pair.Key.Height = (int)(pair.Value.Height * ScaleHelper.ScaleFactor.Height);
                        pair.Key.Width = (int)(pair.Value.Width * ScaleHelper.ScaleFactor.Width);
                    }

                    if (pair.Key is TabPage || pair.Key is TabControl)
                    {
                        pair.Key.Font = ScaleHelper.rescaleFont(pair.Value.Font, 1f);
                    }

                    if (pair.Key is Button || pair.Key is CheckBox || pair.Key is GroupBox)
                    {
                        pair.Key.Font = DefaultFont;
                    }

                    if (pair.Key is ListView)
                    {
                        pair.Key.Font = rescaleFont(DefaultFont);
                    }

                    if (pair.Key is CheckedListBox)
                    {
                        CheckedListBox l = (CheckedListBox)pair.Key;
                        l.Font = rescaleFont(DefaultFont, 1f);
                        l.ItemHeight = (int)(pair.Value.ItemHeight * ScaleHelper.ScaleFactor.Height);
                    }

                    if (pair.Key is DataGridView)
                    {
                        pair.Key.Font = DefaultFont;
                    }
                }
            }
        }

        private void prepare(Control c)
        {
            // Controls of other types are never recorded and so never rescaled, but their children
            // are still searched.
            if (c is Label || c is TextBox || c is ComboBox || c is TabPage || c is TabControl || c is Button || c is CheckBox || c is GroupBox || c is ListView || c is DataGridView || c is CheckedListBox)
            {
                ControlProperties cp = new ControlProperties();
                cp.Font = c.Font;
                // A null font is recorded as the default font, so rescale always has a font to
                // copy.
                if (cp.Font == null)
                {
                    cp.Font = DefaultFont;
                }

                cp.Width = c.Width;
                cp.Height = c.Height;
                if (c is CheckedListBox)
                {
                    cp.ItemHeight = ((CheckedListBox)c).ItemHeight;
                }
                // A control that is added again keeps its first, original record.
                if (!this.control2Properties.ContainsKey(c))
                {
                    this.control2Properties.Add(c, cp);
                }
            }

            foreach (Control child in c.Controls)
            {
                this.prepare(child);
            }
        }

        /// <summary>
        /// Once true it stays true for the helper's lifetime.
        /// </summary>
        private bool rescaled;

        /// <summary>
        /// Original properties for each control, filled by prepare and read by rescale; entries are
        /// never removed.
        /// </summary>
        private Dictionary<Control, ControlProperties> control2Properties = new Dictionary<Control, ControlProperties>();

        private class ControlProperties
        {
            internal int Width { get; set; }
            internal int Height { get; set; }
            internal int ItemHeight { get; set; }
            internal Font Font { get; set; }
        }
    }
}
