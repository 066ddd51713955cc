/*
 * Filters items against a time window and lets the user zoom and pan that window. The
 * constructor's start and end are kept unchanged for resetZoom, while zoomStart and zoomEnd hold
 * the current view. itemIsOK compares each item's chart seconds with the zoom window. Every zoom
 * method works in raw seconds, rebuilds both zoom bounds as exact AfterChrist dates, and returns
 * either a span text built by HEConvert or a translated limit message.
 */
using HistoryUtils;

namespace HistoryData
{
	public class TimeFilter : Filter
	{
		/// <summary>
		/// Seconds, compared against differences of SecondsInCalenderC values; it is the narrowest
		/// window zoomTimeInOut and zoomTime allow.
		/// </summary>
		private const int MinTimeSpan = 300; // 5 minutes

		private BigDateTime start;
		private BigDateTime end;

		private BigDateTime zoomStart;
		private BigDateTime zoomEnd;

		public TimeFilter(BigDateTime s, BigDateTime e)
		{
			this.start = s;
			this.end = e;
			this.zoomStart = s;
			this.zoomEnd = e;
		}


		/// <summary>
		/// An item passes when its chart period overlaps the zoom window. An item without a chart
		/// end is treated as a point at its chart start. A null zoom bound leaves that side of the
		/// window open.
		/// </summary>
		public override bool itemIsOK(Item i)
		{
			if (i.Start == null)
			{
				return false;
			}
			if (zoomStart != null && !i.HaveChartEnd && zoomStart.SecondsInCalenderC > i.ChartStartSecondsCalenderC)
			{
				return false;
			}
			if ((zoomStart != null && i.HaveChartEnd && zoomStart.SecondsInCalenderC > i.ChartEndSecondsCalenderC))
			{
				return false;
			}
			// zoomEnd is taken at the end of its period, so an item starting anywhere inside the
			// last period still passes.
			if (zoomEnd != null && zoomEnd.SecondsPeriodEndInCalenderC < i.ChartStartSecondsCalenderC)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Positive delta shrinks the window by a tenth of its width on each side, and negative
		/// delta grows it by an eighth. For example, 0..1000 zooms in to 100..900 and out to
		/// -125..1125 before clamping to timeMin/timeMax. A non-empty incoming msg is returned in
		/// place of the span text.
		/// </summary>
		public override string zoomTimeInOut(int delta, BigDateTime timeMin, BigDateTime timeMax, string msg)
		{
			long span = 0;
			long maxS = 0;
			long minS = 0;

			if (delta > 0)
			{
				if (zoomEnd.SecondsPeriodEndInCalenderC > zoomStart.SecondsInCalenderC) // avoid too sharp a zoom in
				{
					span = (zoomEnd.SecondsPeriodEndInCalenderC - zoomStart.SecondsInCalenderC) / 10;
					if (span == 0)
					{
						span = 1;
					}
					maxS = zoomEnd.SecondsPeriodEndInCalenderC - span;
					minS = zoomStart.SecondsInCalenderC + span;
					// For example, a width of 330 gives span 33 and 264 left, so the message is
					// returned and the zoom window is left as it was.
					if (maxS - minS < MinTimeSpan) // minimum time range
					{
						msg = Config.Instance.Translator.translate("TimeMinReached", "Minimum erreicht");
						return msg;
					}
				}
			}
			if (delta < 0)
			{
				span = (zoomEnd.SecondsPeriodEndInCalenderC - zoomStart.SecondsInCalenderC) / 8;
				if (span == 0)
				{
					span = 1;
				}
				maxS = zoomEnd.SecondsPeriodEndInCalenderC + span;
				minS = zoomStart.SecondsInCalenderC - span;
			}
			if (maxS < minS)
			{
				maxS = minS + 1;
			}

			// This message is chosen only when both sides overflow at once. Because msg is then
			// non-empty, the span text below is not produced.
			if (maxS > timeMax.SecondsPeriodEndInCalenderC && minS < timeMin.SecondsInCalenderC)
			{
				msg = Config.Instance.Translator.translate("TimeMaxReached", "Maximum erreicht");
			}

			if (maxS > timeMax.SecondsPeriodEndInCalenderC)
			{
				maxS = timeMax.SecondsPeriodEndInCalenderC;
			}
			if (minS < timeMin.SecondsInCalenderC)
			{
				minS = timeMin.SecondsInCalenderC;
			}

			zoomEnd = new BigDateTime(maxS, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			zoomStart = new BigDateTime(minS, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			if (msg == "")
			{
				msg = HEConvert.MakeTimeSpanText(this.zoomStart, this.zoomEnd, true, true, false);
			}
			return msg;
		}


		/// <summary>
		/// Shifts the window by an eighth of its width while keeping the width. For example, 0..800
		/// with delta &gt; 0 becomes 100..900. A window narrower than 8 seconds is treated as 8
		/// wide, so the shift is at least 1 second.
		/// </summary>
		public override string zoomTimeLeftRight(int delta, BigDateTime timeMin, BigDateTime timeMax, string msg)
		{
			long span = 0;
			long maxS = 0;
			long minS = 0;

			if (delta > 0)
			{
				span = zoomEnd.SecondsPeriodEndInCalenderC - zoomStart.SecondsInCalenderC;
				if (span < 8)
				{
					span = 8;
				}
				maxS = zoomEnd.SecondsPeriodEndInCalenderC + span / 8;
				minS = zoomStart.SecondsInCalenderC + span / 8;
			}
			if (delta < 0)
			{
				span = zoomEnd.SecondsPeriodEndInCalenderC - zoomStart.SecondsInCalenderC;
				if (span < 8)
				{
					span = 8;
				}
				maxS = zoomEnd.SecondsPeriodEndInCalenderC - span / 8;
				minS = zoomStart.SecondsInCalenderC - span / 8;
			}
			// Hitting either limit pins the window to that limit and keeps the full span, so the
			// window stops at the edge instead of shrinking.
			if (maxS > timeMax.SecondsPeriodEndInCalenderC)
			{
				maxS = timeMax.SecondsPeriodEndInCalenderC;
				minS = maxS - span;
			}
			if (minS < timeMin.SecondsInCalenderC)
			{
				minS = timeMin.SecondsInCalenderC;
				maxS = minS + span;
			}
			// if direction is right, do not slide back
			if (delta > 0)
			{
				// This only changes anything when the real width was below span. For example, a
				// width of 4 is raised to span 8 by moving the trailing edge.
				if (minS > maxS - span)
				{
					minS = maxS - span;
				}
			}
			else // direction is left, do not slide forward
			{
				if (maxS < minS + span)
				{
					maxS = minS + span;
				}
			}

			zoomEnd = new BigDateTime(maxS, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			zoomStart = new BigDateTime(minS, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			msg = HEConvert.MakeTimeSpanText(this.zoomStart, this.zoomEnd, true, true, false);

			return msg;
		}


		/// <summary>
		/// Sets the window directly and ignores msg. Both bounds are clamped to the loaded items'
		/// time range: timeFrom stays at least MinTimeSpan before the history end, and timeTo stays
		/// at least MinTimeSpan after the history start.
		/// </summary>
		public override string zoomTime(BigDateTime timeFrom, BigDateTime timeTo, string msg)
		{
			BigDateTime hStart = null;
			BigDateTime hEnd = null;

			DataManager.LoadedItems.getStartEndTimes(out hStart, out hEnd, true);

			// The limits are rebuilt as AfterChrist dates, so the comparisons below use the
			// same calendar as the zoom window.
			hStart = new BigDateTime(hStart.SecondsInCalenderC, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			hEnd = new BigDateTime(hEnd.SecondsPeriodEndInCalenderC, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			BigDateTime minHistoryEnd = new BigDateTime(hStart.SecondsInCalenderC + MinTimeSpan, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			BigDateTime maxHistoryEnd = new BigDateTime(hEnd.SecondsPeriodEndInCalenderC - MinTimeSpan, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);

			if (timeFrom > maxHistoryEnd)
			{
				timeFrom = maxHistoryEnd;
			}
			// This check runs after the maxHistoryEnd check, so with a history shorter than
			// MinTimeSpan the history start wins.
			if (timeFrom < hStart)
			{
				timeFrom = hStart;
			}
			if (timeTo > hEnd)
			{
				timeTo = hEnd;
			}
			if (timeTo < minHistoryEnd)
			{
				timeTo = minHistoryEnd;
			}
			// timeTo is measured from its start second here, not its period end, and is moved
			// forward to exactly timeFrom + MinTimeSpan.
			if (timeTo.SecondsInCalenderC - timeFrom.SecondsInCalenderC < MinTimeSpan)
			{
				timeTo = new BigDateTime(timeFrom.SecondsInCalenderC + MinTimeSpan, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
			}

			zoomEnd = timeTo;
			zoomStart = timeFrom;
			msg = HEConvert.MakeTimeSpanText(this.zoomStart, this.zoomEnd, true, true, false);
			return msg;
		}


		/// <summary>
		/// Returns msg unchanged, so the caller supplies any text to show.
		/// </summary>
		public override string resetZoom(string msg)
		{
			this.zoomEnd = end;
			this.zoomStart = start;
			return msg;
		}

		public override bool HaveTimes => true;

		/// <summary>
		/// FilterStart and FilterEnd report the current zoom window, not the constructor bounds.
		/// </summary>
		public override BigDateTime FilterEnd => zoomEnd;

		public override BigDateTime FilterStart => zoomStart;

		/// <summary>
		/// The copy keeps this filter's current zoom window, so it starts with the same view and
		/// resets to the same bounds.
		/// </summary>
		public override Filter copy()
		{
			TimeFilter f = new TimeFilter(start, end);
			f.zoomStart = this.zoomStart;
			f.zoomEnd = this.zoomEnd;
			return f;
		}

	}
}
