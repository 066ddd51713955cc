/*
 * Represents a calendar date, or a whole period, as a count of seconds in one of six calendars,
 * plus a reliability grade; three of the calendars count backward from their zero point. Setting
 * Date parses text such as "d.m.y h:m:s" into a start second and an end second, filling missing
 * parts with their earliest or latest value. Instances built from seconds instead produce their
 * text lazily through getDateParts and makeText, then cache it in dateAsText. The texts "min" and
 * "max" and the words for now and today stay as text and get special handling in the seconds,
 * display and comparison members. SecondsInCalenderC puts every calendar onto one signed axis
 * around the AfterChrist zero point, using the configured offsets for the creation and return
 * calendars, and the comparison operators and BigDateTimeInCalenderC build on it.
 */
using System;

namespace HistoryUtils {
    public class BigDateTime {
        /// <summary>
        /// Each Before/After pair shares one zero point: the Before member counts seconds backward
        /// from it and the After member counts forward. The constructors that take seconds switch
        /// to the partner member when given a negative count.
        /// </summary>
        public enum CalenderType {
            BeforeCreation,
            AfterCreation,
            BeforeChrist,
            AfterChrist,
            BeforeReturnOfChrist,
            AfterReturnOfChrist
        }

        /// <summary>
        /// Selects which parts makeText emits; only makeText reads PreferedDisplayFormat.
        /// </summary>
        public enum DisplayFormat {
            Year,
            YearMonthDay,
            YearMonthDayHourMinute,
            MonthDayHourMinute,
            All,
            HourMinute,
            HourMinuteSecond
        }

        /// <summary>
        /// The order here matches the Reliabilities array and the suffixes chosen in DisplayText
        /// and DisplayTextLong.
        /// </summary>
        public enum ReliabilityCategory {
            Exact,
            Approximatly,
            Unsafe
        }

        /// <summary>
        /// Text form of the date. Null means no text has been built yet, and the display getters
        /// then fill it from the seconds. It also holds the markers "min" and "max" and the
        /// now/today words that many members test for.
        /// </summary>
        private string dateAsText = null;
        /// <summary>
        /// Seconds from the zero point of the current calendar, counted backward in the Before
        /// calendars. The constructors that take seconds make it non-negative by switching the
        /// calendar.
        /// </summary>
        private long totalSeconds;
        /// <summary>
        /// 146097 days, the length of a 400-year Gregorian cycle, times 86400.
        /// </summary>
        private static long secondsPer400Years = 12622780800;
        /// <summary>
        /// 36524 days: 100 years of 365 days plus 24 leap days, because the century year itself is
        /// not counted as leap here.
        /// </summary>
        private static long secondsPer100Years = 86400L * (365 * 100 + 25 - 1);
        /// <summary>
        /// 1461 days, four years with one leap day; the product is computed in int and fits before
        /// it is widened to long.
        /// </summary>
        private static long secondsPer4Years = 86400 * (365 * 4 + 1);
        private static long secondsPerYear = 86400 * 365;
        private static long secondsPerDay = 86400;
        /// <summary>
        /// Last second of the period the text covers, e.g. 31.12. 23:59:59 for a bare year. -1
        /// means no period, and SecondsPeriodEnd then falls back to Seconds.
        /// </summary>
        private long totalSecondsEndOfPeriod = -1;
        private CalenderType calender;
        private ReliabilityCategory reliability;

        /// <summary>
        /// Compares the input with each translated short label in turn and keeps the last match.
        /// Text that matches nothing yields AfterChrist, and if two labels translate to the same
        /// text the later check wins.
        /// </summary>
        public static BigDateTime.CalenderType ConvertShortStringToCalenderType(string calender) {
            BigDateTime.CalenderType ctNew = CalenderType.AfterChrist;
            if (calender == BeforeCreationShortString) {
                ctNew = CalenderType.BeforeCreation;
            }
            if (calender == AfterCreationShortString) {
                ctNew = CalenderType.AfterCreation;
            }
            if (calender == BeforeChristShortString) {
                ctNew = CalenderType.BeforeChrist;
            }
            if (calender == AfterChristShortString) {
                ctNew = CalenderType.AfterChrist;
            }
            if (calender == BeforeReturnShortString) {
                ctNew = CalenderType.BeforeReturnOfChrist;
            }
            if (calender == AfterReturnShortString) {
                ctNew = CalenderType.AfterReturnOfChrist;
            }
            return ctNew;
        }

        /// <summary>
        /// Inverse of ConvertShortStringToCalenderType; a value outside the six members yields the
        /// empty string.
        /// </summary>
        public static string ConvertCalenderTypeToShortString(CalenderType ct) {
            string s = "";
            if (ct == CalenderType.BeforeCreation) {
                s = BeforeCreationShortString;
            }
            if (ct == CalenderType.AfterCreation) {
                s = AfterCreationShortString;
            }
            if (ct == CalenderType.BeforeChrist) {
                s = BeforeChristShortString;
            }
            if (ct == CalenderType.AfterChrist) {
                s = AfterChristShortString;
            }
            if (ct == CalenderType.BeforeReturnOfChrist) {
                s = BeforeReturnShortString;
            }
            if (ct == CalenderType.AfterReturnOfChrist) {
                s = AfterReturnShortString;
            }
            return s;
        }

        /// <summary>
        /// Same scheme as the short variant, but against the medium labels that CalenderDisplayText
        /// and DisplayText also use; unmatched input yields AfterChrist.
        /// </summary>
        public static BigDateTime.CalenderType ConvertStringToCalenderType(string calender) {
            BigDateTime.CalenderType ctNew = CalenderType.AfterChrist;
            if (calender == BeforeCreationString) {
                ctNew = CalenderType.BeforeCreation;
            }
            if (calender == AfterCreationString) {
                ctNew = CalenderType.AfterCreation;
            }
            if (calender == BeforeChristString) {
                ctNew = CalenderType.BeforeChrist;
            }
            if (calender == AfterChristString) {
                ctNew = CalenderType.AfterChrist;
            }
            if (calender == BeforeReturnString) {
                ctNew = CalenderType.BeforeReturnOfChrist;
            }
            if (calender == AfterReturnString) {
                ctNew = CalenderType.AfterReturnOfChrist;
            }
            return ctNew;
        }

        /// <summary>
        /// A value outside the six members yields the empty string.
        /// </summary>
        public static string ConvertCalenderTypeToString(CalenderType ct) {
            string s = "";
            if (ct == CalenderType.BeforeCreation) {
                s = BeforeCreationString;
            }
            if (ct == CalenderType.AfterCreation) {
                s = AfterCreationString;
            }
            if (ct == CalenderType.BeforeChrist) {
                s = BeforeChristString;
            }
            if (ct == CalenderType.AfterChrist) {
                s = AfterChristString;
            }
            if (ct == CalenderType.BeforeReturnOfChrist) {
                s = BeforeReturnString;
            }
            if (ct == CalenderType.AfterReturnOfChrist) {
                s = AfterReturnString;
            }
            return s;
        }

        /// <summary>
        /// Labels are listed in CalenderType order, so an index into this array cast to
        /// CalenderType gives the matching calendar. Each read builds a new array and asks the
        /// translator again.
        /// </summary>
        public static object[] CalenderNamesShort {
            get {
                object[] names = { 
                                     BigDateTime.BeforeCreationShortString,
                                     BigDateTime.AfterCreationShortString,
                                     BigDateTime.BeforeChristShortString,
                                     BigDateTime.AfterChristShortString,
                                     BigDateTime.BeforeReturnShortString,
                                     BigDateTime.AfterReturnShortString
                                 };
                return names;
            }
        }

        /// <summary>
        /// Same order as CalenderNamesShort, with the medium labels.
        /// </summary>
        public static object[] CalenderNames {
            get {
                object[] names = { 
                                     BigDateTime.BeforeCreationString,
                                     BigDateTime.AfterCreationString,
                                     BigDateTime.BeforeChristString,
                                     BigDateTime.AfterChristString,
                                     BigDateTime.BeforeReturnString,
                                     BigDateTime.AfterReturnString
                                 };
                return names;
            }
        }

        /// <summary>
        /// Marks in ReliabilityCategory order: none for Exact, then "~" and "?", the same marks
        /// DisplayText puts in brackets.
        /// </summary>
        public static object[] Reliabilities {
            get {
                object[] names = { 
                                     "",
                                     "~",
                                     "?"
                                 };
                return names;
            }
        }

        /// <summary>
        /// Each label getter calls the translator anew on every read, passing its key and a fixed
        /// short text.
        /// </summary>
        public static string BeforeCreationShortString {
            get {
                return Config.Instance.Translator.translate("BeforeCreationShortString", "vS");
            }
        }

        public static string AfterCreationShortString {
            get {
                return Config.Instance.Translator.translate("AfterCreationShortString", "nS");
            }
        }

        public static string BeforeChristShortString {
            get {
                return Config.Instance.Translator.translate("BeforeChristShortString", "vC");
            }
        }

        public static string AfterChristShortString {
            get {
                return Config.Instance.Translator.translate("AfterChristShortString", "nC");
            }
        }

        public static string BeforeReturnShortString {
            get {
                return Config.Instance.Translator.translate("BeforeReturnShortString", "vW");
            }
        }

        public static string AfterReturnShortString {
            get {
                return Config.Instance.Translator.translate("AfterReturnShortString", "nW");
            }
        }

        /// <summary>
        /// Written only by the part-based makeSeconds: true when no year could be read, false
        /// otherwise. While it is true, the display getters return the raw text with no calendar or
        /// reliability suffix.
        /// </summary>
        public bool DateError { get; private set; }

        /// <summary>
        /// Assigning null to Date runs calculateSeconds, whose null branch sets start and end to 0,
        /// the AfterChrist zero point.
        /// </summary>
        public BigDateTime() {
            DateError = false;
            this.calender = CalenderType.AfterChrist;
            this.Date = null;
            this.reliability = ReliabilityCategory.Exact;
            this.PreferedDisplayFormat = DisplayFormat.All;
        }

        /// <summary>
        /// The calendar must be assigned before Date, because the Date setter parses the text at
        /// once and the parse depends on the calendar. Reliability plays no part in parsing.
        /// </summary>
        public BigDateTime(string date, CalenderType ct = CalenderType.AfterChrist, ReliabilityCategory rc = ReliabilityCategory.Exact) {
            DateError = false;
            this.calender = ct;
            this.Date = date;
            this.reliability = rc;
            this.PreferedDisplayFormat = DisplayFormat.All;
        }

        /// <summary>
        /// A negative count is mirrored into the partner calendar: -86400 in AfterChrist becomes
        /// 86400 in BeforeChrist, one day before the shared zero point. The text stays null and is
        /// built from the seconds on first display.
        /// </summary>
        public BigDateTime(long sec, CalenderType ct = CalenderType.AfterChrist, ReliabilityCategory rc = ReliabilityCategory.Exact) {
            DateError = false;
            if (sec < 0) {
                sec = -sec;
                switch (ct) {
                    case CalenderType.AfterChrist:
                        ct = CalenderType.BeforeChrist;
                        break;
                    case CalenderType.BeforeChrist:
                        ct = CalenderType.AfterChrist;
                        break;
                    case CalenderType.AfterCreation:
                        ct = CalenderType.BeforeCreation;
                        break;
                    case CalenderType.BeforeCreation:
                        ct = CalenderType.AfterCreation;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        ct = CalenderType.BeforeReturnOfChrist;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        ct = CalenderType.AfterReturnOfChrist;
                        break;
                }
            }
            totalSeconds = sec;
            totalSecondsEndOfPeriod = -1;
            calender = ct;
            reliability = rc;
            dateAsText = null;
            this.PreferedDisplayFormat = DisplayFormat.All;
        }
        /// <summary>
        /// Works like the single-count constructor, with an end of period added. When sec is
        /// negative, both values are negated together and the calendar is switched; only sec is
        /// tested for the sign.
        /// </summary>
        public BigDateTime(long sec, long secEOP, CalenderType ct = CalenderType.AfterChrist, ReliabilityCategory rc = ReliabilityCategory.Exact) {
            DateError = false;
            if (sec < 0) {
                sec = -sec;
                secEOP = -secEOP;
                switch (ct) {
                    case CalenderType.AfterChrist:
                        ct = CalenderType.BeforeChrist;
                        break;
                    case CalenderType.BeforeChrist:
                        ct = CalenderType.AfterChrist;
                        break;
                    case CalenderType.AfterCreation:
                        ct = CalenderType.BeforeCreation;
                        break;
                    case CalenderType.BeforeCreation:
                        ct = CalenderType.AfterCreation;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        ct = CalenderType.BeforeReturnOfChrist;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        ct = CalenderType.AfterReturnOfChrist;
                        break;
                }
            }
            totalSeconds = sec;
            totalSecondsEndOfPeriod = secEOP;
            calender = ct;
            reliability = rc;
            dateAsText = null;
            this.PreferedDisplayFormat = DisplayFormat.All;
        }

        /// <summary>
        /// Copies fields directly instead of going through the Date setter, so the seconds are
        /// taken as they are and not parsed again from the text. PreferedDisplayFormat and
        /// AllowBigNumberOptimazationForDisplay are not carried over, so the copy has All and
        /// false.
        /// </summary>
        public BigDateTime copy() {
            BigDateTime bdt = new BigDateTime();
            bdt.DateError = this.DateError;
            bdt.calender = this.calender;
            bdt.dateAsText = this.dateAsText;
            bdt.reliability = this.reliability;
            bdt.totalSeconds = this.totalSeconds;
            bdt.totalSecondsEndOfPeriod = this.totalSecondsEndOfPeriod;
            return bdt;
        }

        public static long SecondsPerYear {
            get { return secondsPerYear; }
        }

        public static long SecondsPer4Years {
            get { return secondsPer4Years; }
        }

        public static long SecondsPer100Years {
            get { return secondsPer100Years; }
        }

        public static long SecondsPer400Years {
            get { return secondsPer400Years; }
        }

        public static long SecondsPerDay {
            get { return secondsPerDay; }
        }

        /// <summary>
        /// The precision shown drops to the coarsest part on which the two bounds differ. A bare
        /// year parses to 1.1.2000 0:00:00 through 31.12.2000 23:59:59; the months differ, so only
        /// "2000" is produced. "1.5.2000" spans 0:00:00 to 23:59:59 of one day, so the date is kept
        /// without a time. The years of the two bounds are not compared.
        /// </summary>
        private string makeText(long sec, long secEOP) {
            long year, yearEOP;
            int month, monthEOP, day, dayEOP, hour, hourEOP, minute, minuteEOP, seconds, secondsEOP;
            this.getDateParts(sec, out year, out month, out day, out hour, out minute, out seconds);
            if (secEOP >= 0) {
                this.getDateParts(secEOP, out yearEOP, out monthEOP, out dayEOP, out hourEOP, out minuteEOP, out secondsEOP);
                if (month != monthEOP || day != dayEOP) {
                    // -1 marks a part as unknown for the part-based makeText, which then leaves
                    // that part out.
                    month = -1;
                    day = -1;
                    hour = -1;
                    minute = -1;
                    seconds = -1;
                } else if (hour != hourEOP || minute != minuteEOP) {
                    hour = -1;
                    minute = -1;
                    seconds = -1;
                } else if (seconds != secondsEOP) {
                    seconds = -1;
                }
            }
            return makeText(year, month, day, hour, minute, seconds);
        }

        public BigDateTime.DisplayFormat PreferedDisplayFormat {
            get;
            set;
        }
        /// <summary>
        /// Read only by makeText, to abbreviate round years as billions, millions or thousands.
        /// </summary>
        public bool AllowBigNumberOptimazationForDisplay {
            get;
            set;
        }

        /// <summary>
        /// Starts from the year text, then prefixes day and month or replaces the text, depending
        /// on PreferedDisplayFormat. A day or month passed as -1 yields the year alone in every
        /// format, and an hour or minute of -1 drops the time.
        /// </summary>
        private string makeText(long year, int month, int day, int hour, int minute, int seconds) {
            string s = "";
            if (AllowBigNumberOptimazationForDisplay) {
                // Example: 3000000 gives "3" plus the translated million word, 25000 gives "25"
                // plus the thousand word, and 5000 stays "5000" because of the 10000 floor.
                if (year % 1000000000 == 0) {
                    long year2 = year / 1000000000;
                    s = year2.ToString() + " " + Config.Instance.Translator.translate("Billion", "Mrd");
                } else if (year % 1000000 == 0) {
                    long year2 = year / 1000000;
                    s = year2.ToString() + " " + Config.Instance.Translator.translate("Million", "Mio");
                } else if (year % 1000 == 0 && year >= 10000) {
                    s = (year / 1000).ToString() + " " + Config.Instance.Translator.translate("Thousand", "Tsd");
                } else {
                    s = year.ToString();
                }
            } else {
                s = year.ToString();
            }
            if (this.PreferedDisplayFormat == DisplayFormat.Year) {
                return s;
            } else if (day > 0 && month > 0) {
                // MonthDayHourMinute drops the year: day 5, month 3 gives "5.3"; every other
                // format here gives "5.3.2020".
                if (this.PreferedDisplayFormat == DisplayFormat.MonthDayHourMinute) {
                    s = day.ToString() + "." + month.ToString();
                } else {
                    s = day.ToString() + "." + month.ToString() + "." + s;
                }
                if (this.PreferedDisplayFormat == DisplayFormat.YearMonthDay) {
                    return s;
                } else if (this.PreferedDisplayFormat == DisplayFormat.HourMinute || this.PreferedDisplayFormat == DisplayFormat.HourMinuteSecond) {
                    s = "";
                }

                if (hour >= 0 && minute >= 0) {
                    // The hour is not padded; the minute always has two digits, as in "5.3.2020
                    // 14:07".
                    s = s + " " + hour + ":" + minute.ToString("00");

                    if (this.PreferedDisplayFormat == DisplayFormat.HourMinute || this.PreferedDisplayFormat == DisplayFormat.YearMonthDayHourMinute || this.PreferedDisplayFormat == DisplayFormat.MonthDayHourMinute) {
                        return s;
                    } else if (seconds >= 0) {
                        if (this.PreferedDisplayFormat == DisplayFormat.All || this.PreferedDisplayFormat == DisplayFormat.HourMinuteSecond) {
                            s = s + ":" + seconds.ToString("00");
                        }

                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Inverse of the part-based makeSeconds, for the current calendar. The count is split into
        /// 400-, 100-, 4- and 1-year blocks, the year is derived from the block counts, and the
        /// remainder is mapped to a day of the year and a time. In the Before calendars the
        /// remainder counts back from the end of the year and is mirrored at the end.
        /// getNextStartOfMonth and getNextStartOfYear also use it.
        /// </summary>
        private void getDateParts(long sec, out long year, out int month, out int day, out int hour, out int minute, out int second) {
            if (calender == CalenderType.BeforeChrist || calender == CalenderType.BeforeCreation || calender == CalenderType.BeforeReturnOfChrist) {
                // The one-second shift makes a count that lands exactly on a year start fall into
                // that year. For example, 365*86400, which is 1.1. 0:00:00 of year 1 before, stays
                // in year 1 instead of moving to year 2.
                sec--;
            }
            long n400Years = sec / BigDateTime.secondsPer400Years;
            sec %= BigDateTime.secondsPer400Years;
            long n100Years = sec / BigDateTime.secondsPer100Years;
            sec %= BigDateTime.secondsPer100Years;
            long n4Years = sec / BigDateTime.secondsPer4Years;
            sec %= BigDateTime.secondsPer4Years;
            long n1Year = sec / BigDateTime.secondsPerYear;
            sec %= BigDateTime.secondsPerYear;
            // The first year after a zero point is year 1; there is no year 0.
            year = 1
                + n400Years * 400 + n100Years * 100 + n4Years * 4 + n1Year;
            bool isLeap = this.isLeapYear(year);
            if (calender == CalenderType.BeforeChrist || calender == CalenderType.BeforeCreation || calender == CalenderType.BeforeReturnOfChrist) {
                sec++;
                // A 4-year block is 1461 days and a year 365, so the last day of a block yields
                // n1Year 4, and likewise n100Years 4 on the last day of a 400-year block. The year
                // then comes out one too high, and the day is moved back into the preceding leap
                // year.
                if (n1Year == 4 || (n100Years == 4 && n4Years == 0 && n1Year == 0)) {
                    if (year > 3 && this.isLeapYear(year - 1) && sec <= BigDateTime.secondsPerDay) {
                        year = year - 1;
                        sec += secondsPerYear;
                        isLeap = true;
                    }
                }
                if (isLeap) {
                    // Converts seconds before the end of the year into seconds from its start. For
                    // example, 1 second before the zero point gives 365*86400 - 1, which is day
                    // 365, 23:59:59 of year 1 before.
                    sec = secondsPerYear + 3600 * 24 - sec;
                } else {
                    sec = secondsPerYear - sec;
                }
            } else {
                // Forward form of the same correction. 1460 days after the zero point gives n1Year
                // 4, year 5 and no seconds left; year 4 is leap, so the result becomes year 4 with
                // 365 days, which is day 366, 31.12. of year 4.
                if (this.isLeapYear(year - 1)) {
                    if (sec < BigDateTime.SecondsPerDay) {
                        if (n1Year == 4 || (n100Years == 4 && n4Years == 0 && n1Year == 0)) {
                            isLeap = true;
                            sec += secondsPerYear;
                            year = year - 1;
                        }
                    }
                }
            }
            // The day of the year is 1-based; the time of day stays in sec.
            int doy = (int)(1 + sec / BigDateTime.secondsPerDay);
            sec %= BigDateTime.secondsPerDay;
            int iIsLeapOffset = 0;
            if (isLeap) {
                iIsLeapOffset = 1;
            }
            // The thresholds are the cumulative days at the end of each month; from February's end
            // onward each one moves up by one in a leap year.
            if (doy <= 31) {
                day = doy;
                month = 1;
            } else if (doy <= 59 + iIsLeapOffset) {
                day = doy - 31;
                month = 2;
            } else if (doy <= 90 + iIsLeapOffset) {
                day = doy - 59 - iIsLeapOffset;
                month = 3;
            } else if (doy <= 120 + iIsLeapOffset) {
                day = doy - 90 - iIsLeapOffset;
                month = 4;
            } else if (doy <= 151 + iIsLeapOffset) {
                day = doy - 120 - iIsLeapOffset;
                month = 5;
            } else if (doy <= 181 + iIsLeapOffset) {
                day = doy - 151 - iIsLeapOffset;
                month = 6;
            } else if (doy <= 212 + iIsLeapOffset) {
                day = doy - 181 - iIsLeapOffset;
                month = 7;
            } else if (doy <= 243 + iIsLeapOffset) {
                day = doy - 212 - iIsLeapOffset;
                month = 8;
            } else if (doy <= 273 + iIsLeapOffset) {
                day = doy - 243 - iIsLeapOffset;
                month = 9;
            } else if (doy <= 304 + iIsLeapOffset) {
                day = doy - 273 - iIsLeapOffset;
                month = 10;
            } else if (doy <= 334 + iIsLeapOffset) {
                day = doy - 304 - iIsLeapOffset;
                month = 11;
            } else {
                day = doy - 334 - iIsLeapOffset;
                month = 12;
            }
            hour = (int)(sec / 3600);
            sec %= 3600;
            minute = (int)(sec / 60);
            second = (int)(sec % 60);
        }

        /// <summary>
        /// Applies the Gregorian rule to every year number of every calendar, the Before ones
        /// included: divisible by 400 is leap, else divisible by 100 is common, else divisible by 4
        /// is leap.
        /// </summary>
        private bool isLeapYear(long year) {
            if (year % 400 == 0) {
                return true;
            } else if (year % 100 == 0) {
                return false;
            } else if (year % 4 == 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Parses text into seconds: the start of the period, or its last second when endOfPeriod
        /// is set. The date part may be "d.m.y", "m.y" or a year alone, taken as the last piece,
        /// with '.', '-', '/' or '\' as separators. An optional time after the first space may be
        /// "h:m:s", "h:m" or an hour alone. Each piece is converted with -1 as the fallback, which
        /// the other overload reads as a missing part.
        /// </summary>
        private long makeSeconds(string date, bool endOfPeriod) {
            // Result for null text and for any exception during parsing: 0, or 1 in the Before
            // calendars.
            long sec = 0;
            if (this.Calender == CalenderType.BeforeChrist || this.Calender == CalenderType.BeforeCreation || this.Calender == CalenderType.BeforeReturnOfChrist) {
                sec = 1;
            }
            if (date == null) {
                return sec;
            }
            date = date.Trim();
            char[] delimiterSpace = { ' ' };
            char[] delimiterDate = { '.', '-', '/', '\\' };
            char[] delimiterTime = { ':' };
            long year = -1;
            int month = -1;
            int day = -1;
            int hour = -1;
            int minute = -1;
            int seconds = -1;
            try {
                // Only the first two space-separated pieces are read; anything after them is
                // ignored.
                string[] time = date.Split(delimiterSpace);
                string[] dateParts = time[0].Split(delimiterDate);
                if (dateParts.Length == 3) {
                    day = HEConvert.ConvertToInt(dateParts[0], -1);
                    month = HEConvert.ConvertToInt(dateParts[1], -1);
                    year = HEConvert.ConvertToLong(dateParts[2], -1);
                } else if (dateParts.Length == 2) {
                    day = -1;
                    month = HEConvert.ConvertToInt(dateParts[0], -1);
                    year = HEConvert.ConvertToLong(dateParts[1], -1);
                } else {
                    day = -1;
                    month = -1;
                    year = HEConvert.ConvertToLong(dateParts[dateParts.Length - 1], -1);
                }
                if (time.Length > 1) {
                    string[] timeParts = time[1].Split(delimiterTime);
                    if (timeParts.Length == 3) {
                        hour = HEConvert.ConvertToInt(timeParts[0], -1);
                        minute = HEConvert.ConvertToInt(timeParts[1], -1);
                        seconds = HEConvert.ConvertToInt(timeParts[2], -1);
                    } else if (timeParts.Length == 2) {
                        hour = HEConvert.ConvertToInt(timeParts[0], -1);
                        minute = HEConvert.ConvertToInt(timeParts[1], -1);
                        seconds = -1;
                    } else {
                        hour = HEConvert.ConvertToInt(timeParts[timeParts.Length - 1], -1);
                        minute = -1;
                        seconds = -1;
                    }
                }
                // Reads the Calender property, so the calendar has to be set before the text is
                // parsed.
                return makeSeconds(this.Calender, year, month, day, hour, minute, seconds, endOfPeriod);
            } catch {
                return sec;
            }
        }

        /// <summary>
        /// Turns date parts into seconds from the zero point of cal. A year of -1 sets DateError
        /// and returns 0. Any other part given as -1 is filled with its first value, or with its
        /// last value when endOfPeriod is set. DateError is written on the instance the method is
        /// called on, including the calls from getNextStartOfMonth and getNextStartOfYear.
        /// </summary>
        private long makeSeconds(CalenderType cal, long year, int month, int day, int hour = 0, int min = 0, int sec = 0, bool endOfPeriod = false) {
            if (year == -1) {
                this.DateError = true;
                return 0;
            }
            this.DateError = false;
            bool isLeap = this.isLeapYear(year);
            if (!endOfPeriod) {
                if (month == -1) {
                    month = 1;
                }
                if (day == -1) {
                    day = 1;
                }
                if (hour == -1) {
                    hour = 0;
                }
                if (min == -1) {
                    min = 0;
                }
                if (sec == -1) {
                    sec = 0;
                }
            } else {
                // The end of the period is December, the last day of the month (29 only for a leap
                // February) and 23:59:59. For example, "2.2024" ends at 29.2.2024 23:59:59.
                if (month == -1) {
                    month = 12;
                }
                if (day == -1) {
                    switch (month) {
                        case 1: day = 31;
                            break;
                        case 2:
                            if (isLeap) {
                                day = 29;
                            } else {
                                day = 28;
                            }
                            break;
                        case 3: day = 31;
                            break;
                        case 4: day = 30;
                            break;
                        case 5: day = 31;
                            break;
                        case 6: day = 30;
                            break;
                        case 7: day = 31;
                            break;
                        case 8: day = 31;
                            break;
                        case 9: day = 30;
                            break;
                        case 10: day = 31;
                            break;
                        case 11: day = 30;
                            break;
                        case 12:
                        default: day = 31;
                            break;
                    }
                }
                if (hour == -1) {
                    hour = 23;
                }
                if (min == -1) {
                    min = 59;
                }
                if (sec == -1) {
                    sec = 59;
                }
            }
            // Counts 365 days for each year up to and including this one, adds every leap day up
            // to and including it, then removes this year's 365 days. Year 5: 1825+1-0+0-365 =
            // 1461 = 4*365+1. Year 4: 1460+1-365 = 1096, and the step below removes its own leap
            // day, giving 1095.
            long daysBeforeYear = year * 365 + year / 4 - year / 100 + year / 400 - 365;
            long daysInYear = 0;
            int isLeapInt = 0;
            if (isLeap) {
                daysBeforeYear--;
                isLeapInt = 1;
            }
            // Days in the months before the given one; a month outside 1 to 12 adds nothing.
            switch (month) {
                case 1: daysInYear = 0;
                    break;
                case 2: daysInYear = 31;
                    break;
                case 3: daysInYear = 59 + isLeapInt;
                    break;
                case 4: daysInYear = 90 + isLeapInt;
                    break;
                case 5: daysInYear = 120 + isLeapInt;
                    break;
                case 6: daysInYear = 151 + isLeapInt;
                    break;
                case 7: daysInYear = 181 + isLeapInt;
                    break;
                case 8: daysInYear = 212 + isLeapInt;
                    break;
                case 9: daysInYear = 243 + isLeapInt;
                    break;
                case 10: daysInYear = 273 + isLeapInt;
                    break;
                case 11: daysInYear = 304 + isLeapInt;
                    break;
                case 12: daysInYear = 334 + isLeapInt;
                    break;
            }
            daysInYear += day - 1;
            long secondsInDay = hour * 3600 + min * 60 + sec;
            // The Before calendars count from the end of the year. 31.12. 23:59:59 of year 1
            // before: daysInYear 364 becomes 0 and secondsInDay 86399 becomes 1, giving 1 second.
            // 1.1. 0:00:00 of the same year gives 364 days plus 86400 seconds, which is 365 days.
            if (cal == BigDateTime.CalenderType.BeforeChrist || cal == BigDateTime.CalenderType.BeforeCreation || cal == BigDateTime.CalenderType.BeforeReturnOfChrist) {
                daysInYear = 364 + isLeapInt - daysInYear;
                secondsInDay = 3600 * 24 - secondsInDay;
            }
            return (daysBeforeYear + daysInYear) * 24 * 3600 + secondsInDay;
        }

        /// <summary>
        /// For the now words, the value is reread from the clock on every access. DateTime.Ticks
        /// counts 100-nanosecond units from 1.1. of year 1, so dividing by 10^7 gives local seconds
        /// on the AfterChrist axis that makeSeconds uses.
        /// </summary>
        public long Seconds {
            get {
                if (dateAsText == "jetzt" || dateAsText == "now") {
                    totalSeconds = DateTime.Now.Ticks / 10000000;
                }
                return this.totalSeconds;
            }
        }

        public long SecondsPeriodStart {
            get {
                return this.Seconds;
            }
        }

        /// <summary>
        /// Falls back to the start when no period end is stored.
        /// </summary>
        public long SecondsPeriodEnd {
            get {
                if (this.totalSecondsEndOfPeriod >= 0) {
                    return this.totalSecondsEndOfPeriod;
                } else {
                    return this.Seconds;
                }
            }
        }

        /// <summary>
        /// Same mapping as SecondsInCalenderC, applied to the end of the period instead of the
        /// start.
        /// </summary>
        public long SecondsPeriodEndInCalenderC {
            get {
                if (dateAsText == "min") {
                    return long.MinValue;
                } else if (dateAsText == "max") {
                    return long.MaxValue;
                } else {
                    switch (this.Calender) {
                        case CalenderType.BeforeCreation:
                            return -this.SecondsPeriodEnd - HistoryUtils.Config.Instance.OffsetCreation.Seconds;
                        case CalenderType.AfterCreation:
                            return this.SecondsPeriodEnd - HistoryUtils.Config.Instance.OffsetCreation.Seconds;
                        case CalenderType.BeforeChrist:
                            return -this.SecondsPeriodEnd;
                        case CalenderType.AfterChrist:
                            return this.SecondsPeriodEnd;
                        case CalenderType.BeforeReturnOfChrist:
                            return -this.SecondsPeriodEnd + HistoryUtils.Config.Instance.OffsetSecondComing.Seconds;
                        case CalenderType.AfterReturnOfChrist:
                            return this.SecondsPeriodEnd + HistoryUtils.Config.Instance.OffsetSecondComing.Seconds;
                        default:
                            return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the date onto one signed axis: AfterChrist counts are positive and BeforeChrist
        /// counts are negated. The creation calendars take their zero at minus
        /// OffsetCreation.Seconds and the return calendars at plus OffsetSecondComing.Seconds.
        /// "min" and "max" map to the long extremes so they sort outside every other date. Example:
        /// 86400 in BeforeChrist gives -86400.
        /// </summary>
        public long SecondsInCalenderC {
            get {
                if (dateAsText == "min") {
                    return long.MinValue;
                } else if (dateAsText == "max") {
                    return long.MaxValue;
                } else {
                    switch (this.Calender) {
                        case CalenderType.BeforeCreation:
                            return -this.Seconds - HistoryUtils.Config.Instance.OffsetCreation.Seconds;
                        case CalenderType.AfterCreation:
                            return this.Seconds - HistoryUtils.Config.Instance.OffsetCreation.Seconds;
                        case CalenderType.BeforeChrist:
                            return -this.Seconds;
                        case CalenderType.AfterChrist:
                            return this.Seconds;
                        case CalenderType.BeforeReturnOfChrist:
                            return -this.Seconds + HistoryUtils.Config.Instance.OffsetSecondComing.Seconds;
                        case CalenderType.AfterReturnOfChrist:
                            return this.Seconds + HistoryUtils.Config.Instance.OffsetSecondComing.Seconds;
                        default:
                            return 0;
                    }
                }
            }
        }

        /// <summary>
        /// True when the text is a bare integer such as "2000", which makeSeconds reads as a year
        /// alone.
        /// </summary>
        private bool DateIsYearsOnly {
            get {
                long res = 0;
                if (this.dateAsText == null) {
                    return false;
                } else {
                    return long.TryParse(this.dateAsText, out res);
                }
            }
        }

        /// <summary>
        /// BeforeChrist and AfterChrist dates return this same instance. Year-only dates in the
        /// other calendars are converted by year arithmetic when the configured offset text is
        /// year-only too, so the result stays a year-only text. Every other case goes through
        /// SecondsInCalenderC. Every converted result is marked Unsafe.
        /// </summary>
        public BigDateTime BigDateTimeInCalenderC {
            get {
                if (dateAsText == "max") {
                    return new BigDateTime("max", CalenderType.AfterChrist, ReliabilityCategory.Exact);
                } else if (dateAsText == "min") {
                    return new BigDateTime("min", CalenderType.BeforeChrist, ReliabilityCategory.Exact);
                } else if (this.Calender == CalenderType.BeforeChrist || this.Calender == CalenderType.AfterChrist) {
                    return this;
                } else if (this.DateIsYearsOnly && this.Calender == CalenderType.AfterCreation && HistoryUtils.Config.Instance.OffsetCreation.DateIsYearsOnly) {
                    long year = 0;
                    long offsetYear = 0;
                    long.TryParse(this.dateAsText, out year);
                    long.TryParse(HistoryUtils.Config.Instance.OffsetCreation.dateAsText, out offsetYear);
                    // Example with an offset text of "4000": year 4500 gives 4500-4000-1 = 499,
                    // i.e. 499 AfterChrist; year 1 gives -4000, i.e. 4000 BeforeChrist.
                    year = year - offsetYear - 1;
                    if (year < 0) {
                        year = -year;
                        return new BigDateTime(year.ToString(),CalenderType.BeforeChrist, ReliabilityCategory.Unsafe);
                    } else {
                        return new BigDateTime(year.ToString(), CalenderType.AfterChrist, ReliabilityCategory.Unsafe);
                    }

                } else if (this.DateIsYearsOnly && this.Calender == CalenderType.BeforeCreation && HistoryUtils.Config.Instance.OffsetCreation.DateIsYearsOnly) {
                    long year = 0;
                    long offsetYear = 0;
                    long.TryParse(this.dateAsText, out year);
                    long.TryParse(HistoryUtils.Config.Instance.OffsetCreation.dateAsText, out offsetYear);
                    // Example with an offset text of "4000": year 10 gives -10-4000 = -4010, i.e.
                    // 4010 BeforeChrist.
                    year = -year - offsetYear;
                    if (year < 0) {
                        year = -year;
                        return new BigDateTime(year.ToString(), CalenderType.BeforeChrist, ReliabilityCategory.Unsafe);
                    } else {
                        return new BigDateTime(year.ToString(), CalenderType.AfterChrist, ReliabilityCategory.Unsafe);
                    }
                } else if (this.DateIsYearsOnly && this.Calender == CalenderType.AfterReturnOfChrist && HistoryUtils.Config.Instance.OffsetSecondComing.DateIsYearsOnly) {
                    long year = 0;
                    long offsetYear = 0;
                    long.TryParse(this.dateAsText, out year);
                    long.TryParse(HistoryUtils.Config.Instance.OffsetSecondComing.dateAsText, out offsetYear);
                    // Example with an offset text of "2000": year 5 gives 5+2000-1 = 2004, i.e.
                    // AfterChrist.
                    year = year + offsetYear - 1;
                    if (year < 0) {
                        year = -year;
                        return new BigDateTime(year.ToString(), CalenderType.BeforeChrist, ReliabilityCategory.Unsafe);
                    } else {
                        return new BigDateTime(year.ToString(), CalenderType.AfterChrist, ReliabilityCategory.Unsafe);
                    }

                } else if (this.DateIsYearsOnly && this.Calender == CalenderType.BeforeReturnOfChrist && HistoryUtils.Config.Instance.OffsetSecondComing.DateIsYearsOnly) {
                    long year = 0;
                    long offsetYear = 0;
                    long.TryParse(this.dateAsText, out year);
                    long.TryParse(HistoryUtils.Config.Instance.OffsetSecondComing.dateAsText, out offsetYear);
                    // Example with an offset text of "2000": year 10 gives -10+2000 = 1990, i.e.
                    // AfterChrist.
                    year = -year + offsetYear;
                    if (year < 0) {
                        year = -year;
                        return new BigDateTime(year.ToString(), CalenderType.BeforeChrist, ReliabilityCategory.Unsafe);
                    } else {
                        return new BigDateTime(year.ToString(), CalenderType.AfterChrist, ReliabilityCategory.Unsafe);
                    }

                } else {
                    // A negative result goes to the BeforeChrist constructor with both bounds
                    // negated, so the stored counts are positive.
                    long sec = this.SecondsInCalenderC;
                    if (sec >= 0) {
                        return new BigDateTime(sec, this.SecondsPeriodEndInCalenderC, CalenderType.AfterChrist, ReliabilityCategory.Unsafe);
                    } else {
                        return new BigDateTime(-sec, -this.SecondsPeriodEndInCalenderC, CalenderType.BeforeChrist, ReliabilityCategory.Unsafe);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a point inside the period, in the same calendar, moved corSec seconds later in
        /// time; corSec is negated in the Before calendars because their counts run backward. A
        /// year-only date with beautify gives 1 July 0:00:00 of that year. Any other date gives the
        /// midpoint of start and end, plus one second in the After calendars.
        /// </summary>
        public BigDateTime getPeriodMiddle(int corSec = 0, bool beautify = true) {
            BigDateTime bdtMid = null;
            int corSec2 = 1;
            switch (this.calender) {
                case CalenderType.BeforeCreation:
                case CalenderType.BeforeChrist:
                case CalenderType.BeforeReturnOfChrist:
                    {
                        corSec = -corSec;
                        corSec2 = 0;
                        break;
                    }
            }
            if (this.DateIsYearsOnly) {
                if (beautify) {
                    // DisplayTextNoCal is the bare year text here, because the date is year-only.
                    bdtMid = new BigDateTime("1.7." + DisplayTextNoCal + " 0:00:00", this.calender);
                    if (corSec != 0) {
                        // Rebuilt from seconds; if the sum is negative, the seconds constructor
                        // switches to the partner calendar.
                        bdtMid = new BigDateTime(bdtMid.Seconds + corSec, this.calender);
                    }
                    return bdtMid;
                }
            }
            // Each bound is halved before adding. Example in an After calendar: start 100 and end
            // 199 give 50 + 99 + 1 = 150.
            return new BigDateTime(this.Seconds / 2 + this.SecondsPeriodEnd / 2 + corSec2 + corSec, this.calender);
        }

        /// <summary>
        /// The setter parses the cached text again under the new calendar, so "100" then means year
        /// 100 counted from the new zero point. With no cached text, calculateSeconds takes its
        /// null branch.
        /// </summary>
        public CalenderType Calender {
            get { return this.calender; }
            set {
                this.calender = value;
                this.calculateSeconds();
            }
        }

        public ReliabilityCategory Reliability {
            get { return this.reliability; }
            set { this.reliability = value; }
        }

        /// <summary>
        /// The medium label, without a leading space; DisplayText and DisplayTextShort append the
        /// same labels.
        /// </summary>
        public string CalenderDisplayText {
            get {
                string s = "";
                switch (this.Calender) {
                    case CalenderType.BeforeCreation:
                        s = BigDateTime.BeforeCreationString;
                        break;
                    case CalenderType.AfterCreation:
                        s = BigDateTime.AfterCreationString;
                        break;
                    case CalenderType.BeforeChrist:
                        s = BigDateTime.BeforeChristString;
                        break;
                    case CalenderType.AfterChrist:
                        s = BigDateTime.AfterChristString;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        s = BigDateTime.BeforeReturnString;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        s = BigDateTime.AfterReturnString;
                        break;
                }
                return s;
            }
        }
        /// <summary>
        /// Text plus the medium calendar label, not the ShortString one, with no reliability
        /// suffix. It builds and caches the text if needed. An error or a now/today word is
        /// returned unchanged, with no label.
        /// </summary>
        public string DisplayTextShort {
            get {
                string s = "";
                switch (this.Calender) {
                    case CalenderType.BeforeCreation:
                        s = " " + BigDateTime.BeforeCreationString;
                        break;
                    case CalenderType.AfterCreation:
                        s = " " + BigDateTime.AfterCreationString;
                        break;
                    case CalenderType.BeforeChrist:
                        s = " " + BigDateTime.BeforeChristString;
                        break;
                    case CalenderType.AfterChrist:
                        s = " " + BigDateTime.AfterChristString;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        s = " " + BigDateTime.BeforeReturnString;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        s = " " + BigDateTime.AfterReturnString;
                        break;
                }
                if (this.dateAsText == null) {
                    this.dateAsText = this.makeText(this.totalSeconds, this.totalSecondsEndOfPeriod);
                }
                if (this.DateError ||
                    this.dateAsText == "heute" ||
                    this.dateAsText == "today" ||
                    this.dateAsText == "now" ||
                    this.dateAsText == "jetzt" ||
                    this.dateAsText == Config.Instance.Translator.translate("today") ||
                    this.dateAsText == Config.Instance.Translator.translate("now")) {
                    return this.dateAsText;
                } else {
                    return this.dateAsText.Trim() + s;
                }
            }
        }

        public static string BeforeCreationString {
            get {
                return Config.Instance.Translator.translate("BeforeCreationString", "v.Sch.");
            }
        }

        public static string AfterCreationString {
            get {
                return Config.Instance.Translator.translate("AfterCreationString", "n.Sch.");
            }
        }

        public static string BeforeChristString {
            get {
                return Config.Instance.Translator.translate("BeforeChristString", "v.Chr.");
            }
        }

        public static string AfterChristString {
            get {
                return Config.Instance.Translator.translate("AfterChristString", "n.Chr.");
            }
        }

        public static string BeforeReturnString {
            get {
                return Config.Instance.Translator.translate("BeforeReturnString", "v.WK");
            }
        }

        public static string AfterReturnString {
            get {
                return Config.Instance.Translator.translate("AfterReturnString", "n.WK");
            }
        }

        /// <summary>
        /// Like DisplayTextShort, with " (~)" added for Approximatly and " (?)" for Unsafe, e.g.
        /// "2000" plus the label plus " (~)".
        /// </summary>
        public string DisplayText {
            get {
                string s = "";
                switch (this.Calender) {
                    case CalenderType.BeforeCreation:
                        s = " " + BigDateTime.BeforeCreationString;
                        break;
                    case CalenderType.AfterCreation:
                        s = " " + BigDateTime.AfterCreationString;
                        break;
                    case CalenderType.BeforeChrist:
                        s = " " + BigDateTime.BeforeChristString;
                        break;
                    case CalenderType.AfterChrist:
                        s = " " + BigDateTime.AfterChristString;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        s = " " + BigDateTime.BeforeReturnString;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        s = " " + BigDateTime.AfterReturnString;
                        break;
                }
                string rel = "";
                switch (this.Reliability) {
                    case ReliabilityCategory.Exact:
                        rel = "";
                        break;
                    case ReliabilityCategory.Approximatly:
                        rel = " (~)";
                        break;
                    case ReliabilityCategory.Unsafe:
                        rel = " (?)";
                        break;
                }
                if (this.dateAsText == null) {
                    this.dateAsText = this.makeText(this.totalSeconds, this.totalSecondsEndOfPeriod);
                }
                if (this.DateError ||
                    this.dateAsText == "heute" ||
                    this.dateAsText == "today" ||
                    this.dateAsText == "now" ||
                    this.dateAsText == "jetzt" ||
                    this.dateAsText == Config.Instance.Translator.translate("today") ||
                    this.dateAsText == Config.Instance.Translator.translate("now")) {
                    return this.dateAsText;
                } else {
                    return this.dateAsText.Trim() + s + rel;
                }
            }
        }

        /// <summary>
        /// The same test as IsDateToday, but without its null checks on Config.Instance and its
        /// Translator.
        /// </summary>
        public bool DateIsToday {
            get {
                return (this.dateAsText == "heute" ||
                        this.dateAsText == "today" ||
                        this.dateAsText == Config.Instance.Translator.translate("today"));
            }
        }

        /// <summary>
        /// The same test as IsDateNow, but without its null checks on Config.Instance and its
        /// Translator.
        /// </summary>
        public bool DateIsNow {
            get {
                return (this.dateAsText == "now" ||
                        this.dateAsText == "jetzt" ||
                        this.dateAsText == Config.Instance.Translator.translate("now"));
            }
        }

        /// <summary>
        /// The cached text with no suffix; getPeriodMiddle builds "1.7.&lt;year&gt;" from it.
        /// </summary>
        public string DisplayTextNoCal {
            get {
                if (this.dateAsText == null) {
                    this.dateAsText = this.makeText(this.totalSeconds, this.totalSecondsEndOfPeriod);
                }
                if (this.DateError ||
                    this.dateAsText == "heute" ||
                    this.dateAsText == "today" ||
                    this.dateAsText == "now" ||
                    this.dateAsText == "jetzt" ||
                    this.dateAsText == Config.Instance.Translator.translate("today") ||
                    this.dateAsText == Config.Instance.Translator.translate("now")) {
                    return this.dateAsText;
                } else {
                    return this.dateAsText.Trim();
                }
            }
        }

        /// <summary>
        /// The long labels are used only by DisplayTextLong.
        /// </summary>
        public static string BeforeCreationLongString {
            get {
                return Config.Instance.Translator.translate("BeforeCreationLongString", "vor Schöpfung");
            }
        }

        public static string AfterCreationLongString {
            get {
                return Config.Instance.Translator.translate("AfterCreationLongString", "nach Schöpfung");
            }
        }

        public static string BeforeChristLongString {
            get {
                return Config.Instance.Translator.translate("BeforeChristLongString", "v. Chr.");
            }
        }

        public static string AfterChristLongString {
            get {
                return Config.Instance.Translator.translate("AfterChristLongString", "n. Chr.");
            }
        }

        public static string BeforeReturnLongString {
            get {
                return Config.Instance.Translator.translate("BeforeReturnLongString", "vor Wiederkunft");
            }
        }

        public static string AfterReturnLongString {
            get {
                return Config.Instance.Translator.translate("AfterReturnLongString", "nach Wiederkunft");
            }
        }

        /// <summary>
        /// Cached text is not rebuilt when PreferedDisplayFormat or
        /// AllowBigNumberOptimazationForDisplay changes. Clearing it here makes the next display
        /// getter rebuild the text from the seconds with the current settings; the seconds
        /// themselves are left unchanged.
        /// </summary>
        public void resetDateAsText() {
            this.dateAsText = null;
        }

        /// <summary>
        /// Long calendar labels plus translated reliability words in brackets; special texts and
        /// errors are returned unchanged, as in DisplayText.
        /// </summary>
        public string DisplayTextLong {
            get {
                string s = "";
                switch (this.Calender) {
                    case CalenderType.BeforeCreation:
                        s = " " + BigDateTime.BeforeCreationLongString;
                        break;
                    case CalenderType.AfterCreation:
                        s = " " + BigDateTime.AfterCreationLongString;
                        break;
                    case CalenderType.BeforeChrist:
                        s = " " + BigDateTime.BeforeChristLongString;
                        break;
                    case CalenderType.AfterChrist:
                        s = " " + BigDateTime.AfterChristLongString;
                        break;
                    case CalenderType.BeforeReturnOfChrist:
                        s = " " + BigDateTime.BeforeReturnLongString;
                        break;
                    case CalenderType.AfterReturnOfChrist:
                        s = " " + BigDateTime.AfterReturnLongString;
                        break;
                }
                string rel = "";
                switch (this.Reliability) {
                    case ReliabilityCategory.Exact:
                        rel = "";
                        break;
                    case ReliabilityCategory.Approximatly:
                        rel = " (" + Config.Instance.Translator.translate("inexact", "ungenau") + ")";
                        break;
                    case ReliabilityCategory.Unsafe:
                        rel = " (" + Config.Instance.Translator.translate("estimated", "geschätzt") + ")";
                        break;
                }
                if (this.dateAsText == null) {
                    this.dateAsText = this.makeText(this.totalSeconds, this.totalSecondsEndOfPeriod);
                }
                if (this.DateError ||
                    this.dateAsText == "heute" ||
                    this.dateAsText == "today" ||
                    this.dateAsText == "now" ||
                    this.dateAsText == "jetzt" ||
                    this.dateAsText == Config.Instance.Translator.translate("today") ||
                    this.dateAsText == Config.Instance.Translator.translate("now")) {
                    return this.dateAsText;
                } else {
                    return this.dateAsText.Trim() + s + rel;
                }
            }
        }

        /// <summary>
        /// The getter builds the text from the seconds and caches it on the first read. The setter
        /// stores the text and parses both bounds again. Cached text stays as it is until Date is
        /// set again or resetDateAsText is called.
        /// </summary>
        public string Date {
            get {
                if (this.dateAsText == null) {
                    this.dateAsText = this.makeText(this.totalSeconds, this.totalSecondsEndOfPeriod);
                }
                return this.dateAsText;
            }
            set {
                this.dateAsText = value;
                this.calculateSeconds();
            }
        }
        /// <summary>
        /// Recognises the fixed now words and the translated one, checking Config.Instance and its
        /// Translator for null before translating.
        /// </summary>
        public bool IsDateNow {
            get {
                if (this.dateAsText != null) {
                    if (this.dateAsText == "jetzt" || 
                        this.dateAsText == "now" ||
                        (Config.Instance != null &&Config.Instance.Translator != null && this.dateAsText == Config.Instance.Translator.translate("now"))) {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsDateToday {
            get {
                if (this.dateAsText != null) {
                    if (this.dateAsText == "today" ||
                        this.dateAsText == "heute" ||
                        (Config.Instance != null && Config.Instance.Translator != null && this.dateAsText == Config.Instance.Translator.translate("today"))) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Recomputes both bounds from dateAsText. "max" and "min" leave the seconds untouched,
        /// because SecondsInCalenderC and the operators handle them by their text. Now reads the
        /// clock and has no period. Null gives the null result of makeSeconds, 0 or 1 in the Before
        /// calendars, for both bounds.
        /// </summary>
        private void calculateSeconds() {
            if (this.dateAsText == null) {
                this.totalSeconds = this.makeSeconds(this.dateAsText, false);
                this.totalSecondsEndOfPeriod = this.makeSeconds(this.dateAsText, true);
            } else if (this.dateAsText != "max") {
                if (this.dateAsText == "min") {
                } else if (this.IsDateNow) {
                    totalSeconds = DateTime.Now.Ticks / 10000000;
                    this.totalSecondsEndOfPeriod = -1;
                } else if (this.IsDateToday) {
                    // "today" is midnight of the local date, always counted AfterChrist whatever
                    // the calendar field says. Its period ends where it starts.
                    this.totalSeconds = this.makeSeconds(CalenderType.AfterChrist, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    this.totalSecondsEndOfPeriod = -1;
                } else {
                    this.totalSeconds = this.makeSeconds(this.dateAsText, false);
                    this.totalSecondsEndOfPeriod = this.makeSeconds(this.dateAsText, true);
                }
            }
        }

        /// <summary>
        /// Reads Date, so an instance built from seconds caches its generated text here.
        /// </summary>
        public override string ToString() {
            return Date;
        }

        /// <summary>
        /// The "min" tests run first, so "min" on either side decides before any seconds are
        /// compared; x is tested first, so two "min" values give false. "max" relies on
        /// SecondsInCalenderC returning long.MaxValue. Reading Date caches text on instances built
        /// from seconds.
        /// </summary>
        public static bool operator >(BigDateTime x, BigDateTime y) {
            if (x.Date == "min") {
                return false;
            } else if (y.Date == "min") {
                return true;
            } else {
                return x.SecondsInCalenderC > y.SecondsInCalenderC;
            }
        }

        /// <summary>
        /// Mirror of operator &gt;: the "max" tests run first and "min" relies on long.MinValue
        /// from SecondsInCalenderC.
        /// </summary>
        public static bool operator <(BigDateTime x, BigDateTime y) {
            if (x.Date == "max") {
                return false;
            } else if (y.Date == "max") {
                return true;
            } else {
                return x.SecondsInCalenderC < y.SecondsInCalenderC;
            }
        }

        /// <summary>
        /// Uses the same "min" tests as operator &gt; before comparing seconds.
        /// </summary>
        public static bool operator >=(BigDateTime x, BigDateTime y) {
            if (x.Date == "min") {
                return false;
            } else if (y.Date == "min") {
                return true;
            } else {
                return x.SecondsInCalenderC >= y.SecondsInCalenderC;
            }
        }

        /// <summary>
        /// Uses the same "max" tests as operator &lt; before comparing seconds.
        /// </summary>
        public static bool operator <=(BigDateTime x, BigDateTime y) {
            if (x.Date == "max") {
                return false;
            } else if (y.Date == "max") {
                return true;
            } else {
                return x.SecondsInCalenderC <= y.SecondsInCalenderC;
            }
        }

        /// <summary>
        /// Each read returns a new instance. Its text "min" makes SecondsInCalenderC return
        /// long.MinValue, so it sorts below every other date.
        /// </summary>
        public static BigDateTime Min {
            get {
                return new BigDateTime("min", CalenderType.BeforeChrist, ReliabilityCategory.Exact);
            }
        }

        public static BigDateTime Max {
            get {
                return new BigDateTime("max", CalenderType.AfterChrist, ReliabilityCategory.Exact);
            }
        }

        public bool IsMax {
            get {
                return this.Date == "max";
            }
        }

        public bool IsMin {
            get {
                return this.Date == "min";
            }
        }

        /// <summary>
        /// The text "now" makes Seconds reread the clock on every access, so the value keeps
        /// moving.
        /// </summary>
        public static BigDateTime Now {
            get {
                return new BigDateTime("now", CalenderType.AfterChrist, ReliabilityCategory.Exact);
            }
        }

        /// <summary>
        /// Returns day 1, 0:00:00 of the next month on the scaleUnit grid, where months 1,
        /// 1+scaleUnit and so on are the grid starts. With scaleUnit 3: month 5 becomes 7, month 6
        /// becomes 7, and month 12 becomes 13, i.e. January of the following year. With scaleUnit 1
        /// it is simply the next month.
        /// </summary>
        public BigDateTime getNextStartOfMonth(int scaleUnit) {
            long year;
            int month, day, hour, minute, second;
            this.getDateParts(this.totalSeconds, out year, out month, out day, out hour, out minute, out second);
            int monthsOverflow;
            if (scaleUnit == 1) {
                month++;
            } else {
                month += ((scaleUnit - (month % scaleUnit)) % scaleUnit) + 1;
            }
            // Example: month 13 gives an overflow of 1 and month 1.
            monthsOverflow = (month - 1) / 12;
            month = (month - 1) % 12 + 1;
            CalenderType ct = this.Calender;
            switch (this.Calender) {
                case CalenderType.BeforeCreation:
                case CalenderType.BeforeChrist:
                case CalenderType.BeforeReturnOfChrist:
                    // Years of a Before calendar count down toward the zero point. Passing year 1
                    // moves into the After partner: the next month after December of 1
                    // BeforeChrist gives year 0, which becomes 1 AfterChrist.
                    year -= monthsOverflow;
                    if (year <= 0) {
                        year = -year + 1;
                        if (this.Calender == CalenderType.BeforeCreation) {
                            ct = CalenderType.AfterCreation;
                        } else if (this.Calender == CalenderType.BeforeChrist) {
                            ct = CalenderType.AfterChrist;
                        } else if (this.Calender == CalenderType.BeforeReturnOfChrist) {
                            ct = CalenderType.AfterReturnOfChrist;
                        }
                    }
                    break;
                case CalenderType.AfterCreation:
                case CalenderType.AfterChrist:
                case CalenderType.AfterReturnOfChrist:
                    year += monthsOverflow;
                    break;
            }
            // makeSeconds also sets this instance's DateError to false.
            return new BigDateTime(this.makeSeconds(ct, year, month, 1), ct);
        }

        /// <summary>
        /// Returns 1 January of the next year that is a multiple of scaleUnit, strictly after the
        /// current year. Years of the Before calendars are made negative so that rounding up moves
        /// forward in time.
        /// </summary>
        public BigDateTime getNextStartOfYear(long scaleUnit) {
            long year;
            int month, day, hour, minute, second;
            this.getDateParts(this.totalSeconds, out year, out month, out day, out hour, out minute, out second);
            switch (this.Calender) {
                case CalenderType.BeforeCreation:
                case CalenderType.BeforeChrist:
                case CalenderType.BeforeReturnOfChrist:
                    year = -year;
                    break;
            }
            long yearOld = year;
            year++;
            // The C# remainder takes the sign of the dividend, so for negative years the
            // subtraction rounds toward zero, i.e. later in time: -25 with scaleUnit 10 becomes
            // -24, then -20, i.e. 20 before. Positive years round up to the next multiple: 2020
            // becomes 2021, then 2030.
            if (year <= 0) {
                year -= year % scaleUnit;
            } else {
                year -= (year - 1) % scaleUnit - scaleUnit + 1;
            }

            CalenderType ct = this.Calender;
            switch (this.Calender) {
                case CalenderType.BeforeCreation:
                    // Reaching 0 from a negative year crosses the zero point. Year 0 does not
                    // exist, so it becomes year 1 of the After partner: -5 with scaleUnit 10 gives
                    // 0, then 1 AfterChrist. Otherwise the sign is flipped back to a positive
                    // count of years before.
                    if (yearOld < 0 && year >= 0) {
                        ct = CalenderType.AfterCreation;
                        if (year == 0) {
                            year++;
                        }
                    } else {
                        year = -year;
                    }
                    break;
                case CalenderType.BeforeChrist:
                    if (yearOld < 0 && year >= 0) {
                        ct = CalenderType.AfterChrist;
                        if (year == 0) {
                            year++;
                        }
                    } else {
                        year = -year;
                    }
                    break;
                case CalenderType.BeforeReturnOfChrist:
                    if (yearOld < 0 && year >= 0) {
                        ct = CalenderType.AfterReturnOfChrist;
                        if (year == 0) {
                            year++;
                        }
                    } else {
                        year = -year;
                    }
                    break;
                case CalenderType.AfterCreation:
                case CalenderType.AfterChrist:
                case CalenderType.AfterReturnOfChrist:
                    break;
            }
            // Builds the start from January 1 at 0:00:00; makeSeconds also sets this instance's
            // DateError to false.
            return new BigDateTime(this.makeSeconds(ct, year, 1, 1), ct);
        }

    }

}
