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
        public News(string news)
        {
            char[] del = { '#' };
            string[] news2 = news.Split(del, 4);
            if (news2.Length > 0)
            {
                this.Language = news2[0].ToLower();
            }
            if (news2.Length > 1)
            {
                this.Date = news2[1];
            }
            if (news2.Length > 2)
            {
                this.Header = news2[2];
            }
            if (news2.Length > 3)
            {
                this.Body = news2[3];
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
