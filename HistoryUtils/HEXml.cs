/*
 * Reads and writes a BigDateTime as an XML element with Date, Calender and Reliability children,
 * and provides forward-only positioning helpers for XmlReader. Writing stores the enum names via
 * ToString and reading parses them back with Enum.TryParse, so both sides use the same text.
 * Reading relies on moveToElement to skip whitespace and other nodes between the children.
 */
using HistoryUtils;
using System;
using System.Xml;
namespace HistoryUtils
{
    public class HEXml
    {
        /// <summary>
        /// Acts only when the reader is on the named element and that element is not empty;
        /// otherwise it returns null without moving the reader. The children are searched for by
        /// name in the fixed order Date, Calender, Reliability.
        /// </summary>
        public static BigDateTime readElementBigDateTime(XmlReader reader, string element)
        {
            BigDateTime res = null;
            if (reader.Name == element && !reader.IsEmptyElement)
            {
                moveToElement(reader, "Date");
                string date = reader.ReadElementContentAsString();
                moveToElement(reader, "Calender");
                string calender = reader.ReadElementContentAsString();
                BigDateTime.CalenderType calenderType = BigDateTime.CalenderType.AfterChrist;
                // An unknown calendar name falls back to AfterChrist.
                if (!Enum.TryParse<BigDateTime.CalenderType>(calender, out calenderType))
                {
                    calenderType = BigDateTime.CalenderType.AfterChrist;
                }
                moveToElement(reader, "Reliability");
                string rel = reader.ReadElementContentAsString();
                BigDateTime.ReliabilityCategory reliability = BigDateTime.ReliabilityCategory.Exact;
                // The TryParse result is ignored here, so an unknown name leaves the enum's
                // default value.
                Enum.TryParse<BigDateTime.ReliabilityCategory>(rel, out reliability);
                // Moves past the Reliability content to the next element, so the caller carries on
                // after this value.
                moveToNextElement(reader);
                res = new BigDateTime(date, calenderType, reliability);
            }
            return res;
        }

        /// <summary>
        /// Reads forward until it meets text or CDATA and returns that content. It stops with null
        /// at an end tag, an empty element or the end of input, and any reader exception also gives
        /// null.
        /// </summary>
        public static string readElementContentAsString(XmlReader reader)
        {
            try
            {
                while (reader.NodeType != XmlNodeType.EndElement && !reader.IsEmptyElement)
                {
                    if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    {
                        return reader.ReadContentAsString();
                    }
                    if (!reader.Read())
                    {
                        return null;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Uses the same scan as readElementContentAsString, but returns defVal for missing
        /// content, end of input, or text that does not parse as an int.
        /// </summary>
        public static int readElementContentAsInt(XmlReader reader, int defVal)
        {
            try
            {
                while (reader.NodeType != XmlNodeType.EndElement && !reader.IsEmptyElement)
                {
                    if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    {
                        return reader.ReadContentAsInt();
                    }
                    if (!reader.Read())
                    {
                        return defVal;
                    }
                }
            }
            catch
            {
            }
            return defVal;
        }

        /// <summary>
        /// Always writes the element. A null bdt produces an empty element, which
        /// readElementBigDateTime reads back as null.
        /// </summary>
        public static void WriteElementBigDateTime(XmlWriter writer, string element, BigDateTime bdt)
        {
            writer.WriteStartElement(element);
            if (bdt != null)
            {
                writer.WriteElementString("Date", bdt.Date);
                writer.WriteElementString("Calender", bdt.Calender.ToString());
                writer.WriteElementString("Reliability", bdt.Reliability.ToString());
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Reads past the current node to the next element start, skipping text, whitespace and end
        /// tags; returns false at end of input.
        /// </summary>
        public static bool moveToNextElement(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike moveToNextElement, this does not move when the reader is already on a matching
        /// element. Otherwise it searches forward across nesting levels; false means the input
        /// ended without a match.
        /// </summary>
        public static bool moveToElement(XmlReader reader, string name)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
            {
                return true;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
