/*
 * Converts strings to numbers, reliability markers and calendar types and back, shortens paths and
 * file names, and builds readable text for one BigDateTime or for the span between two. The
 * calendar conversions hand straight off to BigDateTime's own static methods. The span text picks
 * a display precision from the length of the span and applies it to copies, so the caller's
 * objects keep their format. It can also append a rounded length in the largest unit that fits,
 * with every word passed through Config.Instance.Translator. MakeTimeText, by contrast, changes
 * the format settings on the object it is given.
 */
using HistoryUtils;
using System;

namespace HistoryUtils
{
    public class HEConvert
    {
        /// <summary>
        /// Returns defaultValue whenever Convert.ToInt32 throws, for example on non-numeric text or
        /// a value outside int range. A null string gives 0 rather than defaultValue, because
        /// Convert.ToInt32 maps a null string to 0 without throwing.
        /// </summary>
        public static int ConvertToInt(String s, int defaultValue)
        {
            int i = defaultValue;
            try
            {
                i = Convert.ToInt32(s);
            }
            catch
            {
            }

            return i;
        }

        /// <summary>
        /// Works like ConvertToInt but with 64-bit range, and a null string again gives 0 rather
        /// than defaultValue.
        /// </summary>
        public static long ConvertToLong(String s, long defaultValue)
        {
            long i = defaultValue;
            try
            {
                i = Convert.ToInt64(s);
            }
            catch
            {
            }

            return i;
        }

        /// <summary>
        /// Maps "~" to Approximatly and "?" to Unsafe; any other input, including null and empty,
        /// yields Exact. ConvertToString below reverses this, so a round trip keeps the category.
        /// </summary>
        public static BigDateTime.ReliabilityCategory ConvertToReliability(String reliability)
        {
            BigDateTime.ReliabilityCategory rc = BigDateTime.ReliabilityCategory.Exact;

            if (reliability == "~")
            {
                rc = BigDateTime.ReliabilityCategory.Approximatly;
            }
            if (reliability == "?")
            {
                rc = BigDateTime.ReliabilityCategory.Unsafe;
            }

            return rc;
        }

        public static String ConvertToString(BigDateTime.ReliabilityCategory reliability)
        {
            switch (reliability)
            {
                case BigDateTime.ReliabilityCategory.Approximatly:
                    return "~"; // Approximatly
                case BigDateTime.ReliabilityCategory.Unsafe:
                    return "?"; // Unsafe
                default:
                    return "";  // Exact
            }
        }

        public static BigDateTime.CalenderType ConvertShortStringToCalenderType(String calender)
        {
            return BigDateTime.ConvertShortStringToCalenderType(calender);
        }

        public static String ConvertCalenderTypeToShortString(BigDateTime.CalenderType ct)
        {
            return BigDateTime.ConvertCalenderTypeToShortString(ct);
        }

        public static BigDateTime.CalenderType ConvertStringToCalenderType(String calender)
        {
            return BigDateTime.ConvertStringToCalenderType(calender);
        }

        public static String ConvertCalenderTypeToString(BigDateTime.CalenderType ct)
        {
            return BigDateTime.ConvertCalenderTypeToString(ct);
        }

        /// <summary>
        /// Keeps the head up to and including the first backslash, joins it to the tail with " ...
        /// ", and aims at a total of length characters. With no backslash, or one past index 10,
        /// the head is the first 11 characters. Example: for a 40-character path with its first
        /// backslash at index 2 and length 20, the head has 3 characters and the tail 20-6-2 = 12,
        /// giving 3 + 5 + 12 = 20.
        /// </summary>
        public static String ConvertToShortPath(String path, int length)
        {
            if (path == null)
            {
                return "";
            }
            if (path.Length <= length)
            {
                return path;
            }

            int i = path.IndexOf('\\');
            if (i > 10 || i < 0)
            {
                i = 10;
            }
            String start = path.Substring(0, i + 1);
            // The 6 covers the five-character separator plus the extra head character from i + 1.
            // Math.Max keeps n from going negative when length is very small; the result is then
            // only the head and the separator.
            int n = Math.Max(0, length - 6 - i);
            String end = path.Substring(path.Length - n, n);

            return start + " ... " + end;
        }

        /// <summary>
        /// Convenience overload that throws away the separate start, end and difference texts.
        /// </summary>
        public static String MakeTimeSpanText(BigDateTime start, BigDateTime end, bool includeDiff = false, bool useShortFormat = false, bool returnDiffOnly = false)
        {
            String startDate, endDate, dateDiff;
            return MakeTimeSpanText(start, end, out startDate, out endDate, out dateDiff, includeDiff, useShortFormat, returnDiffOnly);
        }

        /// <summary>
        /// A null start or end returns an empty string and leaves all three out parameters empty.
        /// </summary>
        public static String MakeTimeSpanText(BigDateTime start, BigDateTime end, out String startDate, out String endDate, out String dateDiff, bool includeDiff = false, bool useShortFormat = false, bool returnDiffOnly = false)
        {
            startDate = "";
            endDate = "";
            dateDiff = "";

            if (start == null || end == null)
            {
                return "";
            }
            // The span runs from the start's SecondsInCalenderC to the end's
            // SecondsPeriodEndInCalenderC. Under 15 minutes it shows everything, under a week it
            // goes down to minutes, under three years down to days, and otherwise it shows only
            // years.
            long diff = end.SecondsPeriodEndInCalenderC - start.SecondsInCalenderC;
            BigDateTime.DisplayFormat df = BigDateTime.DisplayFormat.Year;
            if (diff < 15L*60)
            {
                df = BigDateTime.DisplayFormat.All;
            }
            else if (diff < BigDateTime.SecondsPerDay*7)
            {
                df = BigDateTime.DisplayFormat.YearMonthDayHourMinute;
            }
            else if (diff < BigDateTime.SecondsPerYear * 3)
            {
                df = BigDateTime.DisplayFormat.YearMonthDay;
            }

            // The format changes are made on copies, so the caller's BigDateTime objects keep
            // their own PreferedDisplayFormat. resetDateAsText follows the change on each copy,
            // before any display text is read.
            BigDateTime s = start.copy();
            BigDateTime e = end.copy();
            s.PreferedDisplayFormat = df;
            e.PreferedDisplayFormat = df;
            s.resetDateAsText();
            e.resetDateAsText();

            String span = "";

            // Each unit is used until the count would reach 3 of the next larger unit: under 180 s
            // seconds, under 3 hours minutes, under 3 days hours, under 3 weeks days, under 90
            // days weeks, under 3 years months, otherwise years. Adding 1 before the integer
            // division rounds up a span one second short of a whole unit; for example 7199 s gives
            // 7200/60 = 120 minutes.
            if (includeDiff)
            {
                if (diff < 180)
                {
                    span = diff + " " + Config.Instance.Translator.translate("Sekunden");
                }
                else if (diff < 3 * 60 * 60)
                {
                    long val = (diff + 1) / 60;
                    span = val + " " + Config.Instance.Translator.translate("Minuten");
                }
                else if (diff < BigDateTime.SecondsPerDay * 3)
                {
                    long val = (diff + 1) / (60 * 60);
                    span = val + " " + Config.Instance.Translator.translate("Stunden");
                }
                else if (diff < BigDateTime.SecondsPerDay * 7 * 3)
                {
                    long val = (diff + 1) / (BigDateTime.SecondsPerDay);
                    span = val + " " + Config.Instance.Translator.translate("Tage");
                }
                else if (diff < BigDateTime.SecondsPerDay * 30 * 3)
                {
                    long val = (diff + 1) / (BigDateTime.SecondsPerDay * 7);
                    span = val + " " + Config.Instance.Translator.translate("Wochen");
                }
                else if (diff < BigDateTime.SecondsPerYear * 3)
                {
                    long val = (diff + 1) / (BigDateTime.SecondsPerDay * 30);
                    span = val + " " + Config.Instance.Translator.translate("Monate");
                }
                else
                {
                    // Years are counted by dividing out 400-, 100- and 4-year blocks, using
                    // BigDateTime's second counts for each block, and then single years from what
                    // remains. The blocks are added back as val400*400 + val100*100 + val4*4 +
                    // val1. This avoids multiplying a single year length.
                    diff = diff + 1;
                    long val400 = diff / BigDateTime.SecondsPer400Years;
                    diff %= BigDateTime.SecondsPer400Years;
                    long val100 = diff / BigDateTime.SecondsPer100Years;
                    diff %= BigDateTime.SecondsPer100Years;
                    long val4 = diff / BigDateTime.SecondsPer4Years;
                    diff %= BigDateTime.SecondsPer4Years;

                    long val1 = diff / BigDateTime.SecondsPerYear;
                    long val = val400*400 + val100*100 + val4 * 4 + val1;

                    span = val + " " + Config.Instance.Translator.translate("Jahre");
                }
            }

            // Returns only the span text, which is empty unless includeDiff is also set; the out
            // parameters stay empty.
            if (returnDiffOnly)
            {
                return span;
            }

            // The short form joins the dates with " - " and the long form with the translated
            // "bis". Both add the span in parentheses only when includeDiff is set, and the out
            // parameters receive the same pieces separately.
            if (useShortFormat)
            {
                startDate = s.DisplayTextShort;
                endDate = e.DisplayTextShort;
                dateDiff = span;

                if (includeDiff)
                {
                    return s.DisplayTextShort + " - " + e.DisplayTextShort + " (" + span + ")";
                }
                else
                {
                    return s.DisplayTextShort + " - " + e.DisplayTextShort;
                }
            }
            else
            {
                startDate = s.DisplayTextLong;
                endDate = e.DisplayTextLong;
                dateDiff = span;

                if (includeDiff)
                {
                    return s.DisplayTextLong + " " + Config.Instance.Translator.translate("bis") + " " + e.DisplayTextLong + " (" + span + ")";
                }
                else
                {
                    return s.DisplayTextLong + " " + Config.Instance.Translator.translate("bis") + " " + e.DisplayTextLong;
                }
            }
        }

        /// <summary>
        /// Changes the passed object itself, not a copy, so the caller's BigDateTime keeps the new
        /// PreferedDisplayFormat and big-number setting afterwards. When full is set, a more
        /// complete format is chosen per mode and DisplayTextShort is returned; otherwise a compact
        /// format is used and Date is returned. Years, the last mode, shows the year only.
        /// </summary>
        public static String MakeTimeText(BigDateTime time, TimeDisplayMode mode, long scaleUnit, bool full, bool optimzeBigNr)
        {
            if (full)
            {
                if (mode == TimeDisplayMode.Seconds)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.All;
                }
                else if (mode == TimeDisplayMode.Minutes)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.YearMonthDayHourMinute;
                }
                else if (mode == TimeDisplayMode.Days)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.YearMonthDay;
                }
                else if (mode == TimeDisplayMode.Months)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.YearMonthDay;
                }
                else
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.Year;
                }
            }
            else
            {
                if (mode == TimeDisplayMode.Seconds)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.HourMinute;
                }
                else if (mode == TimeDisplayMode.Minutes)
                {
                    // In the compact form, a scaleUnit of 60 or more adds month and day to hour
                    // and minute, so that neighbouring labels can be told apart.
                    if (scaleUnit>=60)
                    {
                        time.PreferedDisplayFormat = BigDateTime.DisplayFormat.MonthDayHourMinute;
                    }
                    else
                    {
                        time.PreferedDisplayFormat = BigDateTime.DisplayFormat.HourMinute;
                    }
                    
                }
                else if (mode == TimeDisplayMode.Days)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.YearMonthDay;
                }
                else if (mode == TimeDisplayMode.Months)
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.YearMonthDay;
                }
                else
                {
                    time.PreferedDisplayFormat = BigDateTime.DisplayFormat.Year;
                }
            }
            time.AllowBigNumberOptimazationForDisplay = optimzeBigNr;
            if (full)
            {
                return time.DisplayTextShort;
            }
            else
            {
                return time.Date;
            }
        }

        /// <summary>
        /// Parses hex digits without regard to case, most significant digit first: each step
        /// multiplies the total by 16 and adds the digit, so "1F" gives 1*16+15 = 31. A character
        /// outside 0-9 and a-f counts as 0 and does not stop the parse, so "1x" gives 16. Null
        /// returns 0.
        /// </summary>
        public static int ConvertHexString(String hex)
        {
            try
            {
                if (hex == null)
                {
                    return 0;
                }
                hex = hex.ToLower();
                int res = 0;

                for (int i = 0; i < hex.Length; i++)
                {
                    int d = 0;

                    switch (hex[i])
                    {
                        case '0': d = 0; break;
                        case '1': d = 1; break;
                        case '2': d = 2; break;
                        case '3': d = 3; break;
                        case '4': d = 4; break;
                        case '5': d = 5; break;
                        case '6': d = 6; break;
                        case '7': d = 7; break;
                        case '8': d = 8; break;
                        case '9': d = 9; break;
                        case 'a': d = 10; break;
                        case 'b': d = 11; break;
                        case 'c': d = 12; break;
                        case 'd': d = 13; break;
                        case 'e': d = 14; break;
                        case 'f': d = 15; break;
                        default: d = 0; break;
                    }

                    res = res * 16 + d;

                }

                return res;
            }
            catch
            {
            }

            return 0;
        }


        /// <summary>
        /// Replaces each character that Windows forbids in file names (/ \ : * " &lt; &gt; | ?)
        /// with an underscore. A null name returns an empty string.
        /// </summary>
        public static string ConvertToFileName(string name)
        {
            if (name==null)
            {
                return "";
            }
            name = name.Replace("/", "_");
            name = name.Replace("\\", "_");
            name = name.Replace(":", "_");
            name = name.Replace("*", "_");
            name = name.Replace("\"", "_");
            name = name.Replace("<", "_");
            name = name.Replace(">", "_");
            name = name.Replace("|", "_");
            name = name.Replace("?", "_");
            return name;
        }
    }
}
