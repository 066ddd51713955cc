/*
 * Holds one news item, with language, date, header and body, that is read from and written back to
 * a single '#'-separated line. The text is split into at most four parts, so the body may itself
 * contain '#', and ToString rebuilds the same layout.
 */
using HistoryUtils;
using System;

namespace HistoryUtils
{
    public class News
    {
        public News()
        {
            this.Language = "";
            this.Date = "";
            this.Header = "";
            this.Body = "";
        }
        /// <summary>
        /// Fields missing from a short input stay null, unlike in the parameterless constructor.
        /// The language is lowercased, so "EN#..." comes back from ToString as "en#...".
        /// </summary>
        public News(string news)
        {
            char[] del = { '#' };
            string[] parts = news.Split(del, 4);
            if (parts.Length > 0)
            {
                this.Language = parts[0].ToLower();
            }
            if (parts.Length > 1)
            {
                this.Date = parts[1];
            }
            if (parts.Length > 2)
            {
                this.Header = parts[2];
            }
            if (parts.Length > 3)
            {
                this.Body = parts[3];
            }
        }

        public override string ToString()
        {
            return this.Language + "#" + this.Date + "#" + this.Header + "#" + this.Body;
        }

        public string Language { get; set; }

        public string Date { get; set; }

        public string Header { get; set; }

        public string Body { get; set; }
    }
}
