/*
 * Draws the chart's time axis: vertical tick lines with date labels above and below them, coloured
 * lines for global events, and a horizontal axis line. When output goes to the screen it also
 * draws a copy of the labels that stays at the top and bottom of the visible area, with hit tests
 * and markers that use that copy. prepareDrawing picks a tick spacing by stepping up through
 * minute, day, month and year units until one step is wider than a sample date label, and it
 * collects the global event times. drawPanel then walks from the first aligned tick to the chart
 * end through getFirstStep and getNextStep, which share ScaleMode and ScaleUnit. prepareDrawing
 * must run before the static drawPanel, because that pass reads GlobalEvents, which is null until
 * then.
 */
using System.Collections.Generic;
using System.Drawing;
using HistoryUtils;
using HistoryData;


namespace HistoryDrawing
{
    /// <summary>
    /// Panel that owns the time axis; its border is 4 × BorderWithBase, which is two row heights on
    /// each side (RowHeight 20 gives 40 pixels).
    /// </summary>
    public class TimeScalePanel : Panel
    {
        internal TimeScalePanel() : base() { }

        /// <summary>
        /// Chart pixel positions of the first and last instant, refreshed by getPanelLocation.
        /// </summary>
        private long xStart;
        private long xEnd;

        /// <summary>
        /// Tick spacing counted in units of ScaleMode. The two only make sense together, since
        /// getNextScaleUnit can switch the mode and restart the unit at 1.
        /// </summary>
        public long ScaleUnit { get; set; }
        public TimeDisplayMode ScaleMode { get; set; }
        /// <summary>
        /// Calendar-second instants of each global event start and, where the item has an end, of
        /// its period end; rebuilt by every prepareDrawing.
        /// </summary>
        internal IList<GlobalEvent> GlobalEvents { get; private set; } 

        /// <summary>
        /// Spans the panel from the chart's first pixel to its last plus a border on each side,
        /// without letting the right edge move left, and adds room for two rows of labels below.
        /// </summary>
        protected override void getPanelLocation()
        {
            base.getPanelLocation();
            xStart = DrawingManager.getXForDateTime(DrawingManager.Start);
            xEnd = DrawingManager.getXForDateTime(DrawingManager.End);

            // Right edge before this pass. For example, an old edge of 900 and a new X + Width of
            // 850 widens Width by 50, so the edge stays at 900.
            long oldLastPixel = X + Width;

            X = xStart - BorderWith;

            // +1 keeps the last pixel inside the range.
            Width = (int)(xEnd - xStart + 1 + 2 * BorderWith);
            if (X + Width < oldLastPixel)
            {
                Width = (int)(oldLastPixel - X);
            }


            // Minimum height of the tick area before the label rows are added.
            if (Height < 100)
            {
                Height = 100;
            }

            // The two rows below the tick area hold the lower date labels and the horizontal axis.
            Height += 2 * DrawingManager.RowHeight;

        }

        /// <summary>
        /// Chooses the tick spacing and collects the global events that drawPanel reads.
        /// </summary>
        public override void prepareDrawing()
        {
            base.prepareDrawing();

            // Restarts from the finest spacing, one minute, so each preparation chooses again from
            // scratch.
            ScaleUnit = 1;
            ScaleMode = TimeDisplayMode.Minutes;

            long drawEndSeconds = DrawingManager.End.SecondsPeriodEndInCalenderC;
            long drawStartSeconds = DrawingManager.Start.SecondsInCalenderC;
            // A placeholder date string sets the smallest allowed gap between ticks; 1 pixel for
            // rounding and 20 pixels of space between labels are added to its width.
            SizeF dateStringSize = DrawingManager.measureString("XX.XX.XXXX", Config.Instance.ChartFontCurrent);
            int dateStringWidth = (int)dateStringSize.Width+1;
            dateStringWidth += 20;
            // Widens the step until one step covers at least the label gap. Example: at 3 pixels
            // per minute and a gap of 80, units 1, 2, 5, 10 and 15 give 3 to 45 pixels, and 30
            // minutes gives 90, where the loop stops. Both ends are measured from second 0 and
            // subtracted, so the chart's position does not matter.
            while (DrawingManager.getXForSecondInCalenderC(getOneStepInSeconds(), false) - DrawingManager.getXForSecondInCalenderC(0, false) < dateStringWidth)
            {
                ScaleUnit = getNextScaleUnit(ScaleUnit);
            }


            GlobalEvents = new List<GlobalEvent>();
            ItemCollection items = DrawingManager.getGlobalEvents();
            foreach (Item item in items)
            {
                // Each event gives one line at its start.
                GlobalEvents.Add(new GlobalEvent(item.Start.SecondsInCalenderC, item.GlobalGroupNamespace, item.GlobalGroupColorDark, item.GlobalGroupColorBright));
                // Items with an end also get a second line at the end of their period.
                if (item.End != null)
                {
                    GlobalEvents.Add(new GlobalEvent(item.End.SecondsPeriodEndInCalenderC, item.GlobalGroupNamespace, item.GlobalGroupColorDark, item.GlobalGroupColorBright));
                }
            }
        }

        /// <summary>
        /// Step length in seconds for the current mode and unit. Months count as 30 days here,
        /// which only affects the choice of spacing, because getNextStep moves months by the
        /// calendar.
        /// </summary>
        private long getOneStepInSeconds()
        {
            if (ScaleMode == TimeDisplayMode.Minutes)
            {
                return ScaleUnit * 60;
            }
            else if (ScaleMode == TimeDisplayMode.Days)
            {
                return ScaleUnit * BigDateTime.SecondsPerDay;
            }
            else if (ScaleMode == TimeDisplayMode.Months)
            {
                return ScaleUnit * BigDateTime.SecondsPerDay * 30;
            }
            else // ScaleMode == TimeDisplayMode.Years
            {
                return ScaleUnit * BigDateTime.SecondsPerYear;
            }
        }


        /// <summary>
        /// Returns the next coarser unit. When a ladder runs out, it switches ScaleMode as a side
        /// effect and returns 1 in the new mode. The ladders are: minutes 1, 2, 5, 10, 15, 30, 60,
        /// 120, 180, 360, 720; days 1, 2, 3, 7, 14; months 1, 2, 3, 6; years 1, 2, 5, and then
        /// those values times each power of ten.
        /// </summary>
        private long getNextScaleUnit(long scaleunit)
        {
            if (ScaleMode == TimeDisplayMode.Minutes)
            {
                if (scaleunit == 1)
                {
                    return 2;
                }
                else if (scaleunit <= 2)
                {
                    return 5;
                }
                else if (scaleunit <= 5)
                {
                    return 10;
                }
                else if (scaleunit <= 10)
                {
                    return 15;
                }
                else if (scaleunit <= 15)
                {
                    return 30;
                }
                else if (scaleunit <= 30)
                {
                    return 60;
                }
                else if (scaleunit <= 60)
                {
                    return 120;
                }
                else if (scaleunit <= 120)
                {
                    return 180;
                }
                else if (scaleunit <= 180)
                {
                    return 360;
                }
                else if (scaleunit <= 360)
                {
                    return 720;
                }
                else
                {
                    // After 720 minutes (12 hours) the scale moves to whole days.
                    ScaleMode = TimeDisplayMode.Days;
                    return 1;
                }
            }

            else if (ScaleMode == TimeDisplayMode.Days)
            {
                if (scaleunit == 1)
                {
                    return 2;
                }
                else if (scaleunit <= 2)
                {
                    return 3;
                }
                else if (scaleunit <= 3)
                {
                    return 7;
                }
                else if (scaleunit <= 7)
                {
                    return 14;
                }
                else
                {
                    // After 14 days the scale moves to months.
                    ScaleMode = TimeDisplayMode.Months;
                    return 1;
                }
            }
            else if (ScaleMode == TimeDisplayMode.Months)
            {
                if (scaleunit == 1)
                {
                    return 2;
                }
                else if (scaleunit <= 2)
                {
                    return 3;
                }
                else if (scaleunit <= 3)
                {
                    return 6;
                }
                // After 6 months the scale moves to years.
                ScaleMode = TimeDisplayMode.Years;
                return 1;
            }
            // Years repeat the 1-2-5 pattern in each decade by recursing on the unit divided by
            // ten: 10 → next(1)·10 = 20, 20 → 50, 50 → next(5)·10 = 100, 100 → next(10)·10 = 200.
            if (scaleunit > 5)  //year
            {
                return getNextScaleUnit(scaleunit / 10) * 10;
            }
            else if (scaleunit < 2)
            {
                return 2;
            }
            else if (scaleunit < 5)
            {
                return 5;
            }
            // A unit of 5 moves up to 10.
            return 10;
        }

        protected override bool ShouldDrawBackground { get { return false; } }

        /// <summary>
        /// Paints only the on-screen copy of the labels, which follows scrolling; the static scale
        /// comes from the parameterless drawPanel.
        /// </summary>
        public override void draw()
        {
            base.draw();
            drawPanel(false, true);
        }

        /// <summary>
        /// Static variant: tick lines, labels at the panel's top and bottom, global event lines and
        /// the axis.
        /// </summary>
        protected override bool drawPanel()
        {
            return drawPanel(true, false);
        }

        /// <summary>
        /// Draws either the static scale (drawTimeScale) or the on-screen copy
        /// (drawMobileTimeScale). Each tick from the first aligned step up to the chart end gets a
        /// colour from its position relative to second zero, the creation offset and now. Always
        /// returns true.
        /// </summary>
        protected bool drawPanel(bool drawTimeScale, bool drawMobileTimeScale)
        {
            long seconds = DrawingManager.Start.SecondsInCalenderC;                        // ------  Anfang: Wieviele Sekunden steh hinter der Achse

            long secondsEnd = DrawingManager.End.SecondsPeriodEndInCalenderC;                    // ------  Ende: Wieviele Sekunden steht hinter der Achse

            // Ticks later than now are drawn faint or not at all.
            long secondsNow = BigDateTime.Now.SecondsInCalenderC;

            BigDateTime time = new BigDateTime(seconds, BigDateTime.CalenderType.AfterChrist);


            // Bottom end of the tick lines, half a base border below the top of the two label
            // rows; y2 is the line the horizontal axis runs along.
            int y1 = Y + Height - 2 * DrawingManager.RowHeight + BorderWithBase/2;  //add halve margine  cf Y + Height - h
            int y2 = Y + Height - 2 * DrawingManager.RowHeight;
            // Top end of the tick lines; the upper labels sit one row and one base border above
            // it.
            int lineTop = Y + BorderWith - BorderWithBase;
            int lineLength = y1 - lineTop;

            // Pixels of the whole drawing below this panel. The lower on-screen band uses it to
            // keep the same distance from the bottom of the visible area.
            int heightBelow = DrawingManager.HistoryDrawing.Height - Y - Height;
            // Whether the previous tick lay before second zero, so that the tick crossing zero can
            // be drawn darker.
            bool alreadyPast = false;
            // Second of the previous tick; if it repeats, the step did not advance.
            long lastTimeScaleTime = long.MinValue;

            if (Config.Instance.ShowTimeScale)
            {
                // On screen, three white bands go behind the overlay labels: one at the top of the
                // visible area and two at its bottom.
                if (drawMobileTimeScale && DrawingManager.ImageRenderer.RenderToScreen)
                {
                    // free upper space
                    DrawingManager.drawPanel(this, Color.FromArgb(0, 255, 255, 255), DrawingManager.ImageRenderer.XOffset + X, DrawingManager.ImageRenderer.YOffset - Y, DrawingManager.ImageRenderer.VisibleWidth, DrawingManager.RowHeight + BorderWithBase, 170, 0, null, false, false);
                    // lower background
                    DrawingManager.drawPanel(this, Color.FromArgb(0, 255, 255, 255), DrawingManager.ImageRenderer.XOffset + X, DrawingManager.ImageRenderer.YOffset - Y + DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight - 7, DrawingManager.ImageRenderer.VisibleWidth, 13, 130, 0, null, false, false);
                    // lower foreground
                    DrawingManager.drawPanel(this, Color.FromArgb(0, 255, 255, 255), DrawingManager.ImageRenderer.XOffset + X, DrawingManager.ImageRenderer.YOffset - Y + DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight + 7, DrawingManager.ImageRenderer.VisibleWidth, 2 * DrawingManager.RowHeight - 7, 170, 0, null, false, false);
                }

                // Aligns the first tick to a whole step at or after the chart start.
                time = getFirstStep(time);

                // The range includes the last second of the chart's end period.
                while (time.SecondsInCalenderC<= secondsEnd)
                {
                    bool draw = true;
                    long xpos = DrawingManager.getXForSecondInCalenderC(time.SecondsInCalenderC);
                    Color c_scale = Color.FromArgb(70, 0, 0, 0);
                    Color c_text = Color.Black;
                    // Darker tick where the previous tick was negative and this one is not, which
                    // marks the crossing of zero.
                    if (alreadyPast && time.SecondsInCalenderC >= 0)
                    {
                        c_scale = Color.FromArgb(110, 0, 0, 0);
                    }
                    if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
                    {
                        c_scale = Color.Black;
                        c_text = Color.Black;
                    }
                    // Blue marks a step that returned the same second as the tick before it.
                    if (lastTimeScaleTime == time.SecondsInCalenderC)
                    {
                        c_scale = Color.Blue;
                    }
                    // Ticks before the configured creation offset (when one is set) or after now
                    // follow the ShowTimeScaleBeforeCreationAndForFuture setting and are drawn
                    // faint.
                    if ((Config.Instance.HaveOffsetCreation && time.SecondsInCalenderC < Config.Instance.OffsetCreation.SecondsInCalenderC) || time.SecondsInCalenderC > secondsNow)
                    {
                        draw = Config.Instance.ShowTimeScaleBeforeCreationAndForFuture;
                        c_scale = Color.FromArgb(30, 0, 0, 0);
                        c_text = Color.Gray;
                        if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
                        {
                            c_scale = Color.Black;
                            c_text = Color.Black;
                        }
                    }

                    if (draw)
                    {
                        if (drawTimeScale)
                        {
                             DrawingManager.drawLine(this, c_scale, xpos, y1, DrawingManager.Direction.Up, lineLength, false, false);  
                        }

                        // Labels are drawn only for a new second. The static scale puts them above
                        // and below the ticks when not on screen; the overlay puts them at the top
                        // and bottom of the visible area when on screen.
                        if (lastTimeScaleTime != time.SecondsInCalenderC)
                        {
                            if (drawTimeScale && !DrawingManager.ImageRenderer.RenderToScreen)
                            {
                                DrawingManager.drawString(this, toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, lineTop - DrawingManager.RowHeight - BorderWithBase, DrawingManager.Alignment.Center, c_text);  // Up
                                DrawingManager.drawString(this, toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, y1 + BorderWithBase/2, DrawingManager.Alignment.Center, c_text);
                            }
                            if (drawMobileTimeScale && DrawingManager.ImageRenderer.RenderToScreen)
                            {
                                DrawingManager.drawString(this, toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, DrawingManager.ImageRenderer.YOffset, DrawingManager.Alignment.Center, c_text);
                                DrawingManager.drawString(this, toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, DrawingManager.ImageRenderer.YOffset - Y + DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight + BorderWithBase, DrawingManager.Alignment.Center, c_text);
                            }
                        }
                        else
                        {
                            // A repeated second would loop forever, so the walk ends here. The
                            // static scale first marks the spot with blue ERROR labels.
                            if (!drawTimeScale)
                                break;
                            DrawingManager.drawString(this, "ERROR " + toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, y1 + BorderWithBase/2, DrawingManager.Alignment.Center, Color.Blue);
                            DrawingManager.drawString(this, "ERROR " + toDisplayString(time), Config.Instance.ChartFontCurrent, xpos, lineTop - DrawingManager.RowHeight - BorderWithBase, DrawingManager.Alignment.Center, Color.Blue);
                            break;
                        }
                    }
                    // Recorded after drawing, so the next tick can compare itself with this one.
                    alreadyPast = time.SecondsInCalenderC < 0;
                    lastTimeScaleTime = time.SecondsInCalenderC;
                    time = getNextStep(time);
                }
            }

            // Draw global event lines.
            if (drawTimeScale)
            {
                // Global event lines belong to the static scale only, and only events inside the
                // chart's range are drawn.
                foreach (GlobalEvent ge in GlobalEvents)
                {
                    if (ge.Time >= seconds && ge.Time <= secondsEnd)
                    {
                        Color c = Color.Red;
                        if (ge.ColorDark != null)
                        {
                            // The converted value is accepted only in the range 0 to 16777215,
                            // then split into red, green and blue bytes: 3368601 (0x336699) gives
                            // 51, 102, 153. Any other value leaves the line red.
                            int color = HEConvert.ConvertHexString(ge.ColorDark);
                            if (color >= 0 && color < 16777216)
                            {
                                c = Color.FromArgb(color / (256 * 256) % 256, color / 256 % 256, color % 256);
                            }
                        }
                        // Grayscale and black-and-white output draw event lines in black.
                        if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.Grayscale)
                        {
                            c = Color.Black;
                        }
                        if (DrawingManager.CurrentRenderMode == DrawingManager.RenderMode.BlackWhite)
                        {
                            c = Color.Black;
                        }
                        // An event with a namespace is drawn on that namespace's panel, running
                        // its full height up from its bottom. If no such panel is found, the line
                        // falls back to the full tick height on this panel.
                        if (ge.Namespace != "")
                        {
                            int yTmp = y1;
                            int yLengthTmp = lineLength;
                            Panel pan = DrawingManager.getPanelByNameSpace(new Namespace(ge.Namespace), false);
                            if (pan != null)
                            {
                                yTmp = pan.Height + pan.Y;
                                yLengthTmp = pan.Height;
                            }
                            else
                            {
                                pan = this;
                            }
                            DrawingManager.drawLine(pan, c, DrawingManager.getXForSecondInCalenderC(ge.Time), yTmp, DrawingManager.Direction.Up, yLengthTmp, false, false);
                        }
                        else
                        {
                            DrawingManager.drawLine(this, c, DrawingManager.getXForSecondInCalenderC(ge.Time), y1, DrawingManager.Direction.Up, lineLength, false, false);
                        }
                    }
                }
            }

            // Horizontal axis running from two base borders inside the left edge to two inside the
            // right. Since BorderWith = 4·BorderWithBase, it starts at X + 2·BorderWithBase and is
            // Width − 4·BorderWithBase long.
            if (drawTimeScale && !DrawingManager.ImageRenderer.RenderToScreen)
            {
                DrawingManager.drawLine(this, Color.Black, X + BorderWith - 2 * BorderWithBase, y2, DrawingManager.Direction.Right, Width - 2 * BorderWith + 4 * BorderWithBase, true, true);   // down
            }
            // On screen, the axis follows the lower overlay band instead.
            if (drawMobileTimeScale && DrawingManager.ImageRenderer.RenderToScreen)
            {
                DrawingManager.drawLine(this, Color.Black, X + BorderWith - 2 * BorderWithBase, DrawingManager.ImageRenderer.YOffset - Y + DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight, DrawingManager.Direction.Right, Width - 2 * BorderWith + 4 * BorderWithBase, true, true);   // down
            }

            return true;
        }

        /// <summary>
        /// Returns the first tick at or after the given time.
        /// </summary>
        private BigDateTime getFirstStep(BigDateTime time)
        {
            if (ScaleMode == TimeDisplayMode.Minutes || ScaleMode == TimeDisplayMode.Days)
            {
                long step = getOneStepInSeconds();
                long secondsTemp = time.SecondsInCalenderC;
                // Rounds up to a multiple of the step. For zero or less, C#'s remainder is not
                // positive, so subtracting it moves upward: −150 with a 60-second step has
                // remainder −30 and becomes −120.
                if (secondsTemp <= 0)
                {
                    if (secondsTemp % step != 0)
                    {
                        secondsTemp -= (secondsTemp % step);
                    }
                }
                else
                {
                    // For positive values, 150 gives (149 % 60) − 60 + 1 = −30 and becomes 180. An
                    // exact multiple such as 120 gives 59 − 60 + 1 = 0 and stays as it is.
                    secondsTemp -= ((secondsTemp - 1) % step) - step + 1;
                }
                return new BigDateTime(secondsTemp, BigDateTime.CalenderType.AfterChrist);
            }
            else if (ScaleMode == TimeDisplayMode.Months)
            {
                // Stepping back one second first lets a start that already lies on a month
                // boundary be the first tick, matching the minute and day branch.
                time = new BigDateTime(time.SecondsInCalenderC - 1, BigDateTime.CalenderType.AfterChrist);
                time = time.getNextStartOfMonth((int)ScaleUnit);

                return time;
            }
            else // ScaleMode == TimeDisplayMode.Years
            {
                // Same one-second step back, here for year boundaries.
                time = new BigDateTime(time.SecondsInCalenderC - 1, BigDateTime.CalenderType.AfterChrist);
                time = time.getNextStartOfYear(ScaleUnit);

                return time;
            }
        }

        /// <summary>
        /// Minute and day ticks advance by a fixed number of seconds; month and year ticks advance
        /// by calendar starts, so they land on real boundaries.
        /// </summary>
        private BigDateTime getNextStep(BigDateTime time)
        {
            if (ScaleMode == TimeDisplayMode.Minutes || ScaleMode == TimeDisplayMode.Days)
            {
                long step = getOneStepInSeconds();
                return new BigDateTime(time.SecondsInCalenderC + step, BigDateTime.CalenderType.AfterChrist);
            }
            else if (ScaleMode == TimeDisplayMode.Months)
            {
                time = time.getNextStartOfMonth((int)ScaleUnit);
                return time;
            }
            else // ScaleMode == TimeDisplayMode.Years
            {
                time = time.getNextStartOfYear(ScaleUnit);
                return time;
            }
        }

        /// <summary>
        /// The label format depends on the scale mode and unit.
        /// </summary>
        private string toDisplayString(BigDateTime time)
        {
            return HEConvert.MakeTimeText(time, ScaleMode, ScaleUnit, false, true);
        }

        /// <summary>
        /// Half a row: RowHeight 20 gives 10, which makes BorderWith 40.
        /// </summary>
        protected int BorderWithBase { get { return DrawingManager.RowHeight / 2; } }

        protected override int BorderWith { get { return 4 * BorderWithBase; } }

        /// <summary>
        /// The time scale takes its parent's name; setting it renames the parent.
        /// </summary>
        public override string Name
        {
            get { return Parent.Name; }
            set { Parent.Name = value; }
        }





        //****************************************   Draw Selection
        //****************************************   Draw Selection
        //****************************************   Draw Selection


        public void drawSelection(int selectionXFrom, int selectionXTo)
        {
            // Selection shading exists only on screen. A steel-blue box covers the tick height
            // between the two x positions, including both, after subtracting PointZeroX.
            if (DrawingManager.ImageRenderer.RenderToScreen)
            {
                int y1 = Y + Height - 2 * DrawingManager.RowHeight + BorderWithBase / 2;  //add halve margine  cf Y + Height - h
                int lineTop = Y + BorderWith - BorderWithBase;
                int lineLength = y1 - lineTop;
                DrawingManager.drawPanel(this, Color.SteelBlue, selectionXFrom - PointZeroX, y1 - lineLength, selectionXTo - selectionXFrom + 1, lineLength, 80, 0, null, false, false);
            }
        }

        /// <summary>
        /// Hit test for the on-screen overlay. It succeeds when y falls in the top band or the
        /// lower band (the bands from drawPanel, shifted by YOffset) or drawAlwaysY is set, and x
        /// lies between the chart's first and last pixel; outside that x range drawAlwaysX decides.
        /// Off screen the result is always false.
        /// </summary>
        public bool willDrawMarker(int x, int y, bool drawAlwaysY, bool drawAlwaysX = false)
        {
            int heightBelow = DrawingManager.HistoryDrawing.Height - Y - Height;
            // Chart start and end in drawing coordinates; the end is widened by one pixel so its
            // last column counts.
            int xFrom = (int)(DrawingManager.getXForSecondInCalenderC(DrawingManager.Start.SecondsInCalenderC) + DrawingManager.HistoryDrawing.PointZeroX);
            int xTo = (int)(DrawingManager.getXForSecondInCalenderC(DrawingManager.End.SecondsPeriodEndInCalenderC) + DrawingManager.HistoryDrawing.PointZeroX) + 1;

            long seconds = DrawingManager.getDateTimeForX(x).SecondsInCalenderC;
            if (DrawingManager.ImageRenderer.RenderToScreen)
            {
                if (y >= 0 && y <= DrawingManager.RowHeight + BorderWithBase + DrawingManager.ImageRenderer.YOffset ||
                    y >= DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight - 7 + DrawingManager.ImageRenderer.YOffset && y <= DrawingManager.ImageRenderer.VisibleHeight - heightBelow + DrawingManager.ImageRenderer.YOffset ||
                    drawAlwaysY)
                {
                    if (xFrom <= x && x <= xTo)
                       return true;
                    return drawAlwaysX;
                }
            }
            return false;
        }

        /// <summary>
        /// True when, on screen, y lands in either overlay band; x is not checked.
        /// </summary>
        public bool DoubleClicked(int x, int y)
        {
            int heightBelow = DrawingManager.HistoryDrawing.Height - Y - Height;

            if (DrawingManager.ImageRenderer.RenderToScreen &&
               (y >= 0 && y <= DrawingManager.RowHeight + BorderWithBase + DrawingManager.ImageRenderer.YOffset ||
                y >= DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight - 7 + DrawingManager.ImageRenderer.YOffset &&
                   y <= DrawingManager.ImageRenderer.VisibleHeight - heightBelow + DrawingManager.ImageRenderer.YOffset))
            { 
                   return true;
            }

            return false;
        }

        /// <summary>
        /// Draws a label in a box of colour c at the top and/or bottom of the visible area, with an
        /// optional line over the tick height. Nothing is drawn when willDrawMarker rejects the
        /// point.
        /// </summary>
        public void drawMarker(int x, int y, string text, bool drawAlwaysY, bool drawAlwaysX, bool drawUpper, bool drawLower, Color c, bool drawLine)
        {
            if (willDrawMarker(x, y, drawAlwaysY, drawAlwaysX))
            {

                int y1 = Y + Height - 2 * DrawingManager.RowHeight + BorderWithBase/2;  //add halve margine  cf Y + Height - h
                int y2 = Y + Height - 2 * DrawingManager.RowHeight;
                int lineTop = Y + BorderWith - BorderWithBase;
                int lineLength = y1 - lineTop;
                int heightBelow =  DrawingManager.HistoryDrawing.Height - Y - Height;

                SizeF textSize = DrawingManager.measureString(text, Config.Instance.ChartFontCurrent);
                int stringWidth = (int)textSize.Width;
                int stringheight = (int)textSize.Height;
                int yNewUp = DrawingManager.ImageRenderer.YOffset;
                // Lower label row, matching the overlay labels in drawPanel.
                int yNewLow = DrawingManager.ImageRenderer.YOffset - Y + DrawingManager.ImageRenderer.VisibleHeight - heightBelow - 2 * DrawingManager.RowHeight + BorderWithBase;

                long sChartX = X;
                long eChartX = X + Width;
                long offsetX = 0;
                // Shifts the box right when it would start left of the panel. With X 0, x −
                // PointZeroX 10, text width 60 and a base border of 10, the box would start at
                // −25, so offsetX is 25.
                if (x - PointZeroX - (stringWidth + BorderWithBase) / 2 < sChartX)
                {
                    offsetX = sChartX - (x - PointZeroX - (stringWidth + BorderWithBase) / 2);
                }
                // Shifts the box left when it would end past the right edge. This check comes
                // second, so it wins when the box is wider than the panel.
                if (x - PointZeroX - (stringWidth + BorderWithBase) / 2 + stringWidth + BorderWithBase > eChartX)
                {
                    offsetX = eChartX+1 - (x - PointZeroX - (stringWidth + BorderWithBase) / 2 + stringWidth + BorderWithBase);
                }
                if (drawLine)
                {
                    DrawingManager.drawLine(this, c, x - PointZeroX, y1, DrawingManager.Direction.Up, lineLength, false, false);  //up
                }
                if (drawUpper)
                {
                    // Opaque box reaching half a base border above the text, with white text on
                    // it.
                    DrawingManager.drawPanel(this, c, offsetX + x - PointZeroX - (stringWidth + BorderWithBase) / 2, yNewUp - BorderWithBase / 2, stringWidth + BorderWithBase, stringheight + BorderWithBase, 255, 0, null, false, false);
                    DrawingManager.drawString(this, text, Config.Instance.ChartFontCurrent, offsetX + x - PointZeroX, yNewUp, DrawingManager.Alignment.Center, Color.White);
                }
                if (drawLower)
                {
                    DrawingManager.drawPanel(this, c, offsetX + x - PointZeroX - (stringWidth + BorderWithBase) / 2, yNewLow - BorderWithBase / 2, stringWidth + BorderWithBase, stringheight + BorderWithBase, 255, 0, null, false, false);
                    DrawingManager.drawString(this, text, Config.Instance.ChartFontCurrent, offsetX + x - PointZeroX, yNewLow, DrawingManager.Alignment.Center, Color.White);
                }
            }
        }

        protected override bool TopLevelPanel
        {
            get { return true; }
        }

        /// <summary>
        /// One vertical event line: Time in calendar seconds, the namespace whose panel it spans
        /// (empty for the full scale height) and colour strings; ColorDark sets the line colour
        /// when it converts to a valid value.
        /// </summary>
        public class GlobalEvent
        {
            public GlobalEvent(long t, string ns, string cD, string cB)
            {
                Time = t;
                Namespace = ns;
                ColorDark = cD;
                ColorBright = cB;
            }
            public long Time { get; set; }
            public string Namespace { get; set; }
            public string ColorDark { get; set; }
            public string ColorBright { get; set; }
        }

    }
}
