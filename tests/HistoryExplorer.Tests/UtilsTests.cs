/*
 * Checks HistoryUtils helpers: the Config singleton's round trip through config.xml, the licence
 * state with no stored licence, ordering and parsing of BigDateTime across its six calendars, and
 * year ticks across the change from BC to AD.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HistoryUtils;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class UtilsTests
    {
        // The asserted texts are German, whatever the machine's locale.
        public UtilsTests()
        {
            Config.Instance.Language = "de";
        }

        [Fact]
        public void ConfigKeepsItsSettingsInConfigXml()
        {
            Config config = Config.Instance;
            // These namespace strings, one empty, one with $ markers and one with dots and
            // brackets, must come back from the file unchanged.
            config.DeselectedNamespaces = new List<string> { "", "x$$$empty$$$", "a.[b.c]" };
            config.addEntryToRecentFilesList("/data/one.xml");
            config.addEntryToRecentFilesList("/data/two.xml");
            // Re-adding one.xml must leave it first, ahead of two.xml.
            config.addEntryToRecentFilesList("/data/one.xml");
            config.News = new List<News> { new News("de#1 May#Header#Body") };
            config.FilterStart = new BigDateTime("100");
            config.save();
            string file = Path.Combine(config.LocalAppData, "config.xml");
            // Replaces the saved calendar name with a text that names no calendar value, for the
            // fallback asserted at the end.
            File.WriteAllText(file, File.ReadAllText(file).Replace(">AfterChrist<", ">n. Chr.<"));

            // The nonpublic constructor is called through reflection to get a second instance read
            // from the file just written, instead of the existing singleton.
            Config again = (Config)Activator.CreateInstance(typeof(Config), true);

            Assert.Equal(config.DeselectedNamespaces, again.DeselectedNamespaces);
            Assert.Equal(new[] { "/data/one.xml", "/data/two.xml" }, again.RecentFiles.Take(2));
            Assert.Equal("de#1 May#Header#Body", again.News.Single().ToString());
            // A calendar that is no calendar name keeps the default.
            Assert.Equal(BigDateTime.CalenderType.AfterChrist, again.FilterStart.Calender);
        }

        [Fact]
        public void FreshHomeRunsTheFourDayTrial()
        {
            // With no stored licence the getter returns a temporary one that is valid and expires
            // within four days of now.
            License license = License.getLicense();

            Assert.True(license.IsTemporary);
            Assert.False(license.IsPermanent);
            Assert.True(license.IsValid);
            Assert.InRange(license.ExpirationDate, DateTime.Now, DateTime.Now.AddDays(4));
        }

        [Fact]
        public void DatesOfTheSixCalendarsCompareOnOneScale()
        {
            // The dates are listed in increasing order, one per calendar, so the loop below checks
            // that each calendar lies wholly after the previous one.
            var dates = new[]
            {
                new BigDateTime("100", BigDateTime.CalenderType.BeforeCreation),
                new BigDateTime("100", BigDateTime.CalenderType.AfterCreation),
                new BigDateTime("1.2.100", BigDateTime.CalenderType.BeforeChrist),
                new BigDateTime("3.100 12:30", BigDateTime.CalenderType.AfterChrist),
                new BigDateTime("10", BigDateTime.CalenderType.BeforeReturnOfChrist),
                new BigDateTime("10", BigDateTime.CalenderType.AfterReturnOfChrist),
            };
            Assert.All(dates, d => Assert.False(d.DateError));
            for (int n = 1; n < dates.Length; n++)
            {
                Assert.True(dates[n - 1] < dates[n]);
            }
            // Text that is no date sets DateError rather than throwing.
            Assert.True(new BigDateTime("xyz").DateError);

            // A month and a year beyond the int range.
            BigDateTime far = new BigDateTime("5.3000000000");
            Assert.False(far.DateError);
            // A bare year compares as its start: 5.3000000000 lies after year 3000000000 begins
            // and before 3000000001 does.
            Assert.True(new BigDateTime("3000000000") < far && far < new BigDateTime("3000000001"));

            // A year set to now keeps no period end of the year.
            far.Date = "now";
            Assert.Equal(far.Seconds, far.SecondsPeriodEnd);
        }

        [Fact]
        public void YearTicksStepFromBeforeChristToTheFirstYear()
        {
            BigDateTime tick = new BigDateTime("20", BigDateTime.CalenderType.BeforeChrist);
            var ticks = new List<string>();
            for (int n = 0; n < 4; n++)
            {
                // Each step goes to the next start of a year divisible by 10; from 20 BC it
                // reaches 10 BC, then 1 AD because there is no year 0, then 10 AD and 20 AD.
                tick = tick.getNextStartOfYear(10);
                ticks.Add(tick.DisplayTextShort);
            }
            Assert.Equal(new[] { "1.1.10 0:00:00 v.Chr.", "1.1.1 0:00:00 n.Chr.", "1.1.10 0:00:00 n.Chr.", "1.1.20 0:00:00 n.Chr." }, ticks);
            // The step out of 1 BC lands on 1 AD as well.
            Assert.Equal("1.1.1 0:00:00 n.Chr.", new BigDateTime("1", BigDateTime.CalenderType.BeforeChrist).getNextStartOfYear(10).DisplayTextShort);
        }
    }
}
