/*
 * Holds one timeline entry: a name, a Namespace, start and end dates with optional finer chart
 * dates, descriptive texts, a group string and an optional image reference. The string properties
 * read back an empty string in place of null, and Level never reads below 1. The Group string can
 * mark an entry as global or placeholder by starting with a translated keyword, optionally
 * followed by colon-separated parts that the PlaceHolder and GlobalGroup properties pick out. isOk
 * checks that the dates are present, parse, are ordered and lie inside the allowed range, and
 * reasonForNotOk names the first rule that fails.
 */
using System;
using System.Linq;
using HistoryUtils;

namespace HistoryData
{
    public class Item
    {

        // Variablen und ihre Defaultwerte.
        private ItemMetaInformation information;
        private String name;  // mit default null
        /// <summary>
        /// Null until set. The Namespace getter then builds a new empty Namespace on every read, so
        /// changes made to that returned object are not kept.
        /// </summary>
        private Namespace nspace;
        private String description;
        private String links;
        private String bibliography;
        private String bibletexts;
        private String author;
        private String group;
        /// <summary>
        /// Cached PlaceHolderCount. The value -1 means not yet computed, and every Group assignment
        /// sets it back to -1.
        /// </summary>
        private int pHCount = -1;
        /// <summary>
        /// Raw level as set; Level reports any value below 1 as 1.
        /// </summary>
        private int levelInt = 1;

        /// <summary>
        /// Items built this way have no meta information, so DisplayInformation shows an empty
        /// data-file entry for them.
        /// </summary>
        public Item()
        {
            information = null;
            Level = 1;
            Modified = false;
        }

        public Item(ItemMetaInformation i)
        {
             information = i;
             Level = 1;
             Modified = false;
        }

        /// <summary>
        /// The getters are read, so a null string in the original becomes an empty string in the
        /// copy, and a null Namespace becomes a new empty Namespace. Start, End and the detailed
        /// chart dates are rebuilt as new BigDateTime objects from Date, Calender and Reliability.
        /// Information, Image, Level and Modified are taken over as they are.
        /// </summary>
        public Item copy()
        {
            
            Item i = new Item(Information);
            i.Author = Author;
            i.Bibletexts = Bibletexts;
            i.Bibliography = Bibliography;
            i.Description = Description;
            if (End != null)
                i.End = new BigDateTime(End.Date,End.Calender,End.Reliability);
            else i.End = null;
            i.Group = Group;
            i.Image = Image;
            i.Level = Level;
            i.Links = Links;
            i.Modified = Modified;
            i.Name = Name;
            i.Namespace = Namespace;
            if (Start != null)
                i.Start = new BigDateTime(Start.Date,Start.Calender,Start.Reliability);
            else i.Start = null;
            if (DetailedChartStart != null)
                i.DetailedChartStart = new BigDateTime(DetailedChartStart.Date,DetailedChartStart.Calender,DetailedChartStart.Reliability);
            else i.DetailedChartStart = null;
            if (DetailedChartEnd != null)
                i.DetailedChartEnd = new BigDateTime(DetailedChartEnd.Date,DetailedChartEnd.Calender,DetailedChartEnd.Reliability);
            else i.DetailedChartEnd = null;
            return i;
        }
 
        public ItemMetaInformation Information
        {
            get { return information; }
        }

        public String Name    {
            get { return ((name==null) ? "" : name); }
            set { name = value; } 
        }

        public Namespace Namespace
        {
            get { return ((nspace == null ) ? new Namespace("") : nspace); }
            set { nspace = value; }
        }

        public BigDateTime Start { get; set; } 
        public BigDateTime End { get; set; } 
        public BigDateTime DetailedChartStart { get; set; } 
        public BigDateTime DetailedChartEnd { get; set; } 

        /// <summary>
        /// Only Start counts here; a DetailedChartStart on its own does not.
        /// </summary>
        public bool HaveChartStart
        {
            get { return (Start != null); }
        }

        public long ChartStartSecondsCalenderC
        {
            // Prefers the finer DetailedChartStart. Otherwise Start is read directly, so it has to
            // be set when there is no detailed start.
            get { return (DetailedChartStart != null) ? DetailedChartStart.SecondsInCalenderC : Start.SecondsInCalenderC; }
        }


        public BigDateTime ChartStart
        {
            // Same preference as ChartStartSecondsCalenderC, but returns the date object; the
            // result is null only when both dates are null.
            get { return (DetailedChartStart != null) ? DetailedChartStart : Start; }
        }

        public bool HaveChartEnd
        {
            // Only End counts here, in the same way as HaveChartStart.
            get { return (End != null); }
        }

        public long ChartEndSecondsCalenderC
        {
            // Not symmetric with the start side: a DetailedChartEnd contributes
            // SecondsInCalenderC, while End contributes SecondsPeriodEndInCalenderC. End must be
            // set when there is no detailed end.
            get { return  ((DetailedChartEnd != null) ? DetailedChartEnd.SecondsInCalenderC : End.SecondsPeriodEndInCalenderC); }
        }

        public BigDateTime ChartEnd
        {
            // Returns DetailedChartEnd when set, else End, without the period-end handling of
            // ChartEndSecondsCalenderC.
            get { return (DetailedChartEnd != null) ? DetailedChartEnd : End; }
        }

        public String Description {
            get { return (( description == null) ? "" : description); }
            set { description = value; } 
        }

        public String Links {
            get { return ((links == null) ? "" : links); }
            set { links = value; } 
        }

        public String Bibliography {
            get { return ((bibliography == null) ? "" : bibliography); }
            set { bibliography = value; } 
        }

        public String Bibletexts {
            get { return ((bibletexts == null) ? "" : bibletexts); }
            set { bibletexts = value; } 
        }

        public String Author {
            get { return ((author == null) ? "" : author); }
            set { author = value; } 
        }

        public String Group
        {
            get { return ((group == null) ? "" : group); }
            // Values are stored trimmed, so " global " matches the keyword. Every assignment, even
            // of the same value, clears the cached placeholder count.
            set
            {
                if(value != null)
                {
                    group = value.Trim();
                }
                else
                    group = null; 
                pHCount = -1; 
            } 
        }

        public Boolean IsGlobalGroup
        {
            // Compares with the translated keyword global, either alone or followed by a colon and
            // further parts.
            get
            {
                if (Group == null)
                    return false;
                else if( Group == Config.Instance.Translator.translate("global") )  // deutsch, für eine globale Gruppe ohne Gruppenzusätze
                    return true;
                else if (Group.StartsWith(Config.Instance.Translator.translate("global") + ":")) // Gruppenstring beginnt mit global:, also globale Gruppe mit Zusätzen
                    return true;
                else
                    return false;
            }
        }

        public Boolean IsPlaceHolderGroup
        {
            // Same test as IsGlobalGroup, using the translated keyword placeholder.
            get
            {
                if (Group == null)
                    return false;
                else if (Group == Config.Instance.Translator.translate("placeholder")) // deutsch, für eine Platzhaltergruppe ohne Gruppenzusätze
                    return true;
                else if (Group.StartsWith(Config.Instance.Translator.translate("placeholder") + ":"))  // Gruppenstring beginnt mit placeholder:, also Platzhaltergruppe mit Zusätzen
                    return true;
                else
                    return false;
            }
        }

        public Int32 PlaceHolderCount
        {
            // For a placeholder group written as keyword:3:red, the second part 3 is parsed and
            // cached. A group with no colon, a missing number or a non-number gives 1, and so does
            // a group that is not a placeholder group. A parsed value of 0 or below is returned,
            // but it is not above 0, so it is parsed again on the next read.
            get
            {
                if (pHCount > 0)
                    return pHCount;
                if ((IsPlaceHolderGroup) && (Group.Contains(":")))
                {
                    String[] spl = Group.Split(":".ToCharArray());
                    Int32 tmp = 0;
                    if ((spl.Length > 1) && (Int32.TryParse(spl[1], out tmp)))
                    {
                        pHCount = tmp;
                        return pHCount;
                    }
                }
                pHCount = 1;
                return 1;
            }
        }

        public String PlaceHolderColor
        {
            // Third colon part, for example red from keyword:3:red. The result is null for a group
            // that is not a placeholder group or that has fewer than three parts.
            get
            {
                if ((IsPlaceHolderGroup) && (Group.Contains(":")))
                {
                    String[] spl = Group.Split(":".ToCharArray());
                    if (spl.Length > 2)
                        return spl[2];
                }
                return null;
            }

        }

        public String GlobalGroupNamespace
        {
            // Colon parts are read as keyword:dark:bright:namespace. With four or more parts,
            // everything from the fourth on is joined back with colons, so global:a:b:x:y gives
            // x:y. Exactly three parts, colours only, gives an empty string. Two parts, as in
            // global:x, give the text after the first colon, x.
            get
            {
                if (IsGlobalGroup && Group.Contains(":") )
                {
                    String[] spl = Group.Split(":".ToCharArray());
                    if(spl.Length >=4)
                    {
                        String ns=spl[3];
                        for(int i=4;i<spl.Length;i++)
                        {
                            ns += ":" + spl[i];
                        }
                        return ns;
                    }
                    else if(spl.Length == 3)
                    {
                        return "";
                    }
                    else
                    {
                        return Group.Substring(Group.IndexOf(":")+1);
                    }



                }
                return "";

            
            }
        }


        public String GlobalGroupColorDark
        {
            // Second colon part, returned only when there are at least three parts. For global:x
            // the result is null because a single extra part is read as the namespace.
            get
            {
                if (IsGlobalGroup && Group.Contains(":"))
                {
                    String[] spl = Group.Split(":".ToCharArray());
                    if (spl.Length >=3)
                        return spl[1];
                }
                return null;
            }

        }


        public String GlobalGroupColorBright
        {
            // Third colon part, under the same three-part condition as GlobalGroupColorDark.
            get
            {
                if (IsGlobalGroup && Group.Contains(":"))
                {
                    String[] spl = Group.Split(":".ToCharArray());
                    if (spl.Length >= 3)
                        return spl[2];
                }
                return null;
            }

        }


        public Int32 Level
        {
            // Zero and negative values read back as 1; both constructors also start at 1.
            get { return levelInt <1 ? 1 : levelInt; }
            set { levelInt = value; }
        }

        /// <summary>
        /// ToImageString builds this string and ToImageComponents splits it.
        /// </summary>
        public String Image { get; set; } // inklusive groesseninfo "|50*50"

        public Boolean Modified { get; set; }

        /// <summary>
        /// An empty string counts as no image, the same as null.
        /// </summary>
        public bool ImageAvailable { get { return ( Image != null && Image != "" ); }  }

        /// <summary>
        /// All of these must hold. The Name is not blank, and ChartStart exists without a
        /// DateError. ChartEnd is either missing, or has no DateError and is not before ChartStart.
        /// ChartStart, and any ChartEnd, lie strictly inside plus or minus TwentyBioYearsSec. A
        /// DetailedChartStart needs a Start and no DateError of its own; when Start parses, the
        /// detail must not begin before Start nor end after Start's period end. The same holds for
        /// DetailedChartEnd against End.
        /// </summary>
        public bool isOk()
        {
            return ((this.Name != null) && (this.Name.Trim() != "") &&
                    (ChartStart != null) && (!ChartStart.DateError) &&
                    ((ChartEnd == null) || ((!ChartEnd.DateError) && (ChartEnd >= ChartStart))) &&
                    ((ChartStart.SecondsInCalenderC > -TwentyBioYearsSec) && (ChartStart.SecondsInCalenderC < TwentyBioYearsSec)) &&
                    ((ChartEnd == null) || ((ChartEnd.SecondsInCalenderC > -TwentyBioYearsSec) && (ChartEnd.SecondsInCalenderC < TwentyBioYearsSec)))&&
                   ((DetailedChartStart == null) || ((Start != null) && (!DetailedChartStart.DateError) && ((Start.DateError) || ((!Start.DateError) && !((Start.SecondsInCalenderC > DetailedChartStart.SecondsInCalenderC) || (Start.SecondsPeriodEndInCalenderC < DetailedChartStart.SecondsPeriodEndInCalenderC)))))) &&
                   ((DetailedChartEnd == null) || ((End != null) && (!DetailedChartEnd.DateError) && ((End.DateError) || ((!End.DateError) && !((End.SecondsInCalenderC > DetailedChartEnd.SecondsInCalenderC) || (End.SecondsPeriodEndInCalenderC < DetailedChartEnd.SecondsPeriodEndInCalenderC)))))) 
                   );
        }

        /// <summary>
        /// True only when the name is blank, Start and End are both null, the namespace full name
        /// is empty, and description, bible texts, bibliography and links are all empty. Author,
        /// Group, Image and the detailed dates are not looked at.
        /// </summary>
        public bool isEmpty()
        {
                return ( ( this.Name == null || this.Name.Trim() == ""  ) 
                            && this.Start == null && this.End == null 
                            && this.Namespace.FullName == "" && (this.Description == null ||  this.Description == "") && (this.Bibletexts == null || this.Bibletexts == "") && (this.Bibliography == null || this.Bibliography == "") && (this.Links == null || this.Links == "")
                        );
        }

        public bool isTooLittleData()
        {
                // Checked first in reasonForNotOk, so an item with a DetailedChartStart but no
                // Start gets the too-little-data message rather than ChartStartButNoStart.
                return ( this.Name == null || this.Name.Trim() == "" || this.Start == null  );
        }

        /// <summary>
        /// Returns an empty string for a valid item. Otherwise it returns the translated message of
        /// the first failing check, in this order: too little data, end before start, start out of
        /// range, end out of range, unparsable start, unparsable end, then the detailed start and
        /// detailed end checks. The range checks come before the parse checks. The last line is
        /// reached when none of these checks matches.
        /// </summary>
        public String reasonForNotOk()
        {
            if (this.isOk())
                return "";
            if (this.isTooLittleData())
                return Config.Instance.Translator.translate("EmptyLine", "Enthält zu wenig Daten, Name und/oder Start fehlt");
            if ((ChartStart != null) && (ChartEnd != null) && (ChartEnd < ChartStart))
                return Config.Instance.Translator.translate("StartCreaterEnd", "Das Startdatum liegt hinter dem Endedatum");
            if ((ChartStart!= null) && ((ChartStart.SecondsInCalenderC <= -TwentyBioYearsSec) || (ChartStart.SecondsInCalenderC >= TwentyBioYearsSec)))
                return Config.Instance.Translator.translate("StartExceedsRange", "Das Startdatum liegt außerhalb des gültigen Bereiches");
            if ((ChartEnd != null) && ((ChartEnd.SecondsInCalenderC <= -TwentyBioYearsSec) || (ChartEnd.SecondsInCalenderC >= TwentyBioYearsSec)))
                return Config.Instance.Translator.translate("EndExceedsRange", "Das Endedatum liegt außerhalb des gültigen Bereiches");
            if((ChartStart!=null) && (ChartStart.DateError))
                return Config.Instance.Translator.translate("ChartStartError", "Das Startdatum kann nicht interpretiert werden.");
            if ((ChartEnd != null) && (ChartEnd.DateError))
                return Config.Instance.Translator.translate("ChartEndError", "Das Endedatum kann nicht interpretiert werden.");
            if ((DetailedChartStart != null) && (Start == null))
                return Config.Instance.Translator.translate("ChartStartButNoStart", "Ein ChartStart Datum ist gesetzt. Start ist nicht gesetzt.");
            if ((DetailedChartStart != null) && (Start!=null)&&(!Start.DateError) && !( (Start.SecondsInCalenderC <= DetailedChartStart.SecondsInCalenderC)&&(Start.SecondsPeriodEndInCalenderC >= DetailedChartStart.SecondsPeriodEndInCalenderC)) )
                return Config.Instance.Translator.translate("ChartStartNotWithinStart", "Das ChartStart Datum liegt nicht innerhalb des Start Datums.");
            if ((DetailedChartEnd != null) && (End == null))
                return Config.Instance.Translator.translate("ChartEndButNoEnd", "Ein ChartEnd Datum ist gesetzt. End ist nicht gesetzt.");
            if ((DetailedChartEnd != null) && (End != null) && (!End.DateError) && !((End.SecondsInCalenderC <= DetailedChartEnd.SecondsInCalenderC)&&(End.SecondsPeriodEndInCalenderC >= DetailedChartEnd.SecondsPeriodEndInCalenderC)))
                return Config.Instance.Translator.translate("ChartEndNotWithinEnd", "Das ChartEnd Datum liegt nicht innerhalb des End Datums.");
            return Config.Instance.Translator.translate("UnknownError", "Unbekannter Fehler");
        }

        public String DisplayText
        {
            // Without Start only the name is shown; without End the name and the start text. With
            // both, the text is followed by a span computed from the chart dates, which can use
            // the detailed dates while Start and End are the ones displayed.
            get {
                    if (Start == null)
                        return ( Name == null ) ? "" : Name;
                    if (End == null)
                        return Name + ":  " + Start.DisplayTextLong;
                    return Name + ":  " + Start.DisplayTextLong + "  -  " + End.DisplayTextLong + "  (" + HEConvert.MakeTimeSpanText(ChartStart, ChartEnd,true, false, true) + ")";
            }
        }


        public String DisplayTextPlus
        {
            // The bracketed namespace is appended only when that form is not empty.
            get {
                if (Namespace != null && Namespace.FullNameBrackets != "")
                    return DisplayText + " / " + Namespace.FullNameBrackets;
                else
                    return DisplayText;
            }
        }

        public String DisplayInformation
        {
            // Builds CRLF-separated lines: category, author, time in the after-Christ calendar
            // with any detailed chart start in parentheses, and the data file. For items with an
            // End, the time line also holds the end, any detailed end and the time span. A group
            // line is added only when a group is set.
            get
            {
                String namespc=""; if (Namespace != null) namespc = Namespace.FullName;
                String startTime=""; if (Start != null) startTime = Start.BigDateTimeInCalenderC.DisplayText;
                String chartStartTime = ""; if (DetailedChartStart != null) chartStartTime = DetailedChartStart.BigDateTimeInCalenderC.DisplayText;
                String chartEndTime = ""; if (DetailedChartEnd != null) chartEndTime = DetailedChartEnd.BigDateTimeInCalenderC.DisplayText;
                String inforesource=""; if (Information != null) inforesource = Information.Resource;
                String group = ""; if (Group != null && Group != "") group = "\r\n" + Config.Instance.Translator.translate("Group", "Gruppe") + ": " + Group;
                if (End == null)
                    return Config.Instance.Translator.translate("Category", "Kategorie") + ": " + namespc + "\r\n" +
                        Config.Instance.Translator.translate("Autor") + ": " + Author + "\r\n" +
                        Config.Instance.Translator.translate("TimeInCalC", "Zeit im Kalender nach Christus") + ": " + startTime + (chartStartTime != "" ? "(" + chartStartTime + ")" : "") + "\r\n" +
                        Config.Instance.Translator.translate("DataFile", "Datenfile") + ": " + inforesource + group;
                else
                    return Config.Instance.Translator.translate("Category", "Kategorie") + ": " + namespc + "\r\n" +
                        Config.Instance.Translator.translate("Autor") + ": " + Author + "\r\n" +
                        Config.Instance.Translator.translate("TimeInCalC", "Zeit im Kalender nach Christus") + ": " + startTime + (chartStartTime != "" ? "(" + chartStartTime + ")" : "") + " - " + End.BigDateTimeInCalenderC.DisplayText + (chartEndTime != "" ? "(" + chartEndTime + ")" : "") + "  (" + HEConvert.MakeTimeSpanText(ChartStart, ChartEnd,true, false, true) + ")\r\n" +
                        Config.Instance.Translator.translate("DataFile", "Datenfile") + ": " + inforesource + group;
            }
        }
        /// <summary>
        /// Builds the image string in the form name|width*height: a.png with 50 and 40 gives
        /// a.png|50*40. A negative width or height returns the bare file name, a zero size is still
        /// encoded, and null stays null.
        /// </summary>
        public static String ToImageString(String filename, Int32 width, Int32 height)
        {
            if (filename == null)
                return null;
            if (width < 0 || height < 0)
                return filename;
            return filename + "|" + width + "*" + height;
        }

        /// <summary>
        /// Returns null for null input, and for any string that does not split into one or three
        /// parts.
        /// </summary>
        public static String ToImageFileName (String imagestring)
        {
            String filename;
            Int32 width, height;
            ToImageComponents(imagestring, out filename, out width, out height);
            return filename;
        }

        /// <summary>
        /// Splits on both | and *, so a.png|50*40 gives three parts, and the sizes are read through
        /// HEConvert.ConvertToInt with -1 as fallback. A plain name gives width and height -1 and
        /// returns true. Null input, or any other part count such as a|b with two parts, returns
        /// false with a null filename. A file name that itself contains | or * is therefore not
        /// read as one name.
        /// </summary>
        public static Boolean ToImageComponents(String imagestring, out String filename, out Int32 width, out Int32 height)
        {
            char[] splitters = { '|', '*' };
            String[] splits;
            if (imagestring != null)
            {

                splits = imagestring.Split(splitters);
                if (splits.Length == 1)
                {
                    filename = imagestring;
                    width = -1;
                    height = -1;
                    return true;
                }
                else if (splits.Length == 3)
                {
                    filename = splits[0];
                    width = HEConvert.ConvertToInt(splits[1], -1);
                    height = HEConvert.ConvertToInt(splits[2], -1);
                    return true;
                }
            }
            filename = null;
            width = -1;
            height = -1;
            return false;
        }

        /// <summary>
        /// Range limit of 20.1 billion years in seconds; chart dates must lie strictly inside plus
        /// or minus this value. The product fits in a long only while SecondsPerYear stays below
        /// about 4.5e8.
        /// </summary>
        private static long TwentyBioYearsSec = 20100000000L * BigDateTime.SecondsPerYear;

        public String Key
        {
            // Joins the name, the bracketed namespace and the string forms of Start and End with
            // |. A null Start or End adds an empty segment, because C# concatenation treats null
            // as an empty string.
            get { return Name + "|" + Namespace.FullNameBrackets + "|" + Start+"|"+End; }
        }

        /// <summary>
        /// Compares the name, the bracketed namespace and the start second. End matches when both
        /// ends are null or both have the same start second. Reliability and calendar are not
        /// compared, and Start must be set on both items.
        /// </summary>
        public bool isEqual(Item other)
        {
            return Name == other.Name && Namespace.FullNameBrackets == other.Namespace.FullNameBrackets && Start.SecondsInCalenderC == other.Start.SecondsInCalenderC && (End==null && other.End == null|| End!=null&&other.End!=null&&End.SecondsInCalenderC == other.End.SecondsInCalenderC);
        }
    }
}
