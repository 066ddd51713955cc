/*
 * Hands out RGB colours for named items, keeping one colour per name so the same name always draws
 * the same way. Each new colour comes from stepping a phase counter and running it through three
 * sine waves. Candidates are dropped while they are too light, too dark, yellowish, purplish or
 * too close to a given parent colour. An empty name gets a fresh colour on every call and is not
 * cached.
 */
namespace HistoryDrawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using HistoryUtils;

    public class ColorManager
    {
        /// <summary>
        /// Cache filled by setColor and by getColor for names not seen before.
        /// </summary>
        private IDictionary<string, Color> nameToColor = new Dictionary<string, Color>();
        /// <summary>
        /// Phase counter, grows by 137 per candidate; reset returns the sequence to its start.
        /// </summary>
        private double dstep = 0.0;

        public ColorManager() { }

        public void reset()
        {
            this.dstep = 0.0;
        }

        private void nextStep()
        {
                // Example after reset: d=137 gives R=214, G=28, B=254, which the purple rule
                // rejects. The % 255 keeps each channel in 0..254.
                this.dstep += 137;
                var d = this.dstep;
                this.R = (int)((Math.Sin(2 * 1.0 * Math.PI * d / 360) + 1) / 2 * 255) % 255;
                this.G = (int)((Math.Sin(1.8 * Math.PI * (d + 120.0) / 360) + 1) / 2 * 255) % 255;
                this.B = (int)((Math.Sin(2.4 * Math.PI * (d + 240.0) / 360) + 1) / 2 * 255) % 255;
        }

        private void nextColor(Object parentColor)
        {
            this.nextStep();
            // Keeps stepping until a candidate passes, so dstep can advance several times per
            // colour.
            while (!this.colorOk(parentColor))
            {
                this.nextStep();
            }
        }

        private bool colorOk(Object parentColor)
        {
            if (parentColor != null)
            {
                Color pc = (Color)parentColor;
                // Sum of channel differences under 250 counts as too close to the parent.
                if (Math.Abs(pc.R - this.R) + Math.Abs(pc.G - this.G) + Math.Abs(pc.B - this.B) < 250)
                {
                    return false;
                }
            }

            // Rejects light colours, then dark ones in the next test.
            if (this.R + this.G + this.B >= 450
                && Math.Min(this.R, Math.Min(this.G, this.B)) >= 120)
                return false;
            if (this.R + this.G + this.B <= 200
                && Math.Max(this.R, Math.Max(this.G, this.B)) <= 90)
                return false;

            // gelb weg
            if (this.R >= 240 && this.G >= 210 && this.B >= 80)
                return false;
            if (this.R + this.G >= 480 && this.B >= 100)
                return false;
            // lila weg
            if (this.R >= 130 && this.B >= 130
                && this.R + this.B - this.G - this.G >= 50
                && this.R - this.B <= 110
                && this.B - this.R <= 110)
                return false;

            return true;
        }

        private int R { get; set; }
        private int G { get; set; }
        private int B { get; set; }

        public Color Color { get { return Color.FromArgb(this.R, this.G, this.B); } }

        public void setColor(string name, Color c)
        {
            this.nameToColor[name] = c;
        }

        public Color getColor(string name = null, Object parentColor = null)
        {
            if (name == null || "" == name.Trim())
            {
                this.nextColor(parentColor);
                return this.Color;
            }

            // The translated "global" name always maps to orange and is never cached.
            if (name.Trim() == Config.Instance.Translator.translate("global"))
                return Color.Orange;


            // The lookup uses the untrimmed name, while the checks above trim it.
            if (this.nameToColor.ContainsKey(name))
                return this.nameToColor[name];
            else
            {
                this.nextColor(parentColor);
                this.nameToColor[name] = this.Color;
                return this.Color;
            }
        }

    }
}
