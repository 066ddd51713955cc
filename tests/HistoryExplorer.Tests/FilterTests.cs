/*
 * Runs filters over an in-memory ItemCollection. TimeFilter zooms and pans between a minimum and a
 * maximum date, and LevelFilter steps through the levels found in the data. NamespaceFilter hides
 * deselected namespaces, TextFilter reads a query syntax, and SmartAutoGroup merges crowded items.
 * Names applies a filter and returns the surviving names in collection order. Status messages are
 * compared in German, so each test sets that language.
 */
using System.Collections.Generic;
using System.Linq;
using HistoryData;
using HistoryUtils;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class FilterTests
    {
        // The asserted texts are German, whatever the machine's locale.
        public FilterTests()
        {
            Config.Instance.Language = "de";
        }

        private static ItemCollection Items(params Item[] items)
        {
            var collection = new ItemCollection();
            foreach (Item i in items)
            {
                collection.Add(i);
            }
            return collection;
        }

        /// <summary>
        /// Start uses the default calendar, and the item has no End.
        /// </summary>
        private static Item Item(string name, string ns, string start, int level = 1, string description = null)
        {
            return new Item { Name = name, Namespace = new Namespace(ns), Start = new BigDateTime(start), Level = level, Description = description };
        }

        private static string[] Names(ItemCollection items, Filter f)
        {
            return items.filter(f).Select(i => i.Name).ToArray();
        }

        [Fact]
        public void TimeFilterZoomsAndPansWithinLimits()
        {
            // Range from year 1 to year 1000, with one item near each end.
            BigDateTime min = new BigDateTime("1"), max = new BigDateTime("1000");
            var items = Items(Item("early", "A", "10"), Item("late", "A", "990"));
            var f = new TimeFilter(min, max);

            string msg = "";
            // Zooms in until the minimum message appears; the 500-step bound stops the loop if it
            // never does.
            for (int step = 0; step < 500 && msg != "Minimum erreicht"; step++)
            {
                msg = f.zoomTimeInOut(1, min, max, "");
            }
            Assert.Equal("Minimum erreicht", msg);
            // The window never gets narrower than 300 seconds, and at that width neither item
            // falls inside it.
            Assert.True(f.FilterEnd.SecondsPeriodEndInCalenderC - f.FilterStart.SecondsInCalenderC >= 300);
            Assert.Empty(Names(items, f));

            f.resetZoom("");
            // After a reset, one zoom-in step fixes the width that panning must keep.
            f.zoomTimeInOut(1, min, max, "");
            long width = f.FilterEnd.SecondsInCalenderC - f.FilterStart.SecondsInCalenderC;
            // Twenty steps to the right stop at the end of year 1000, the window keeps its width,
            // and only "late" stays inside.
            for (int step = 0; step < 20; step++)
            {
                f.zoomTimeLeftRight(1, min, max, "");
            }
            Assert.Equal(max.SecondsPeriodEndInCalenderC, f.FilterEnd.SecondsInCalenderC);
            Assert.Equal(width, f.FilterEnd.SecondsInCalenderC - f.FilterStart.SecondsInCalenderC);
            Assert.Equal(new[] { "late" }, Names(items, f));

            msg = "";
            // Zooming out ends at the full range, from the start of year 1 to the end of year
            // 1000.
            for (int step = 0; step < 20 && msg != "Maximum erreicht"; step++)
            {
                msg = f.zoomTimeInOut(-1, min, max, "");
            }
            Assert.Equal("Maximum erreicht", msg);
            Assert.Equal(max.SecondsPeriodEndInCalenderC, f.FilterEnd.SecondsInCalenderC);
            Assert.Equal(min.SecondsInCalenderC, f.FilterStart.SecondsInCalenderC);
            Assert.Equal(new[] { "early", "late" }, Names(items, f));
        }

        [Fact]
        public void LevelFilterStepsThroughTheLevelsInTheData()
        {
            var items = Items(Item("one", "A", "1", 1), Item("three", "A", "2", 3), Item("five", "A.B", "3", 5), Item("other", "C", "4", 5));
            // The data has levels 1, 3 and 5.
            SortedSet<int> levels = items.getLevels();
            var f = new LevelFilter(3);
            // Level 3 shows the items up to level 3.
            Assert.Equal(new[] { "one", "three" }, Names(items, f));

            // Zooming in goes to the next level present in the data, 5 rather than 4, and shows
            // all four items.
            Assert.Equal("Level 5", f.zoomLevelInOut(1, levels, ""));
            Assert.Equal(4, Names(items, f).Length);
            Assert.Equal("Maximum erreicht", f.zoomLevelInOut(1, levels, ""));

            // Two steps down go 5 to 3 to 1, and a third gives the minimum message.
            f.zoomLevelInOut(-1, levels, "");
            f.zoomLevelInOut(-1, levels, "");
            Assert.Equal("Minimum erreicht", f.zoomLevelInOut(-1, levels, ""));
            Assert.Equal(new[] { "one" }, Names(items, f));

            // More detail for one namespace shows its next level and leaves the others.
            f.zoomLevelInOut(1, new Namespace("A"), "");
            Assert.Equal(new[] { "one", "three" }, Names(items, f));
            Assert.True(f.lessLevelsAvailable(new Namespace("A")));

            // A start level between two levels of the data steps to the next one, and one above
            // them all steps down to the highest.
            Assert.Equal("Level 5", new LevelFilter(4).zoomLevelInOut(1, levels, ""));
            Assert.Equal("Level 5", new LevelFilter(6).zoomLevelInOut(-1, levels, ""));
        }

        [Fact]
        public void NamespaceFilterHidesOnlyTheDeselectedNamespace()
        {
            var items = Items(Item("a", "A", "1"), Item("ab", "A.B", "2"), Item("abc", "A.B.C", "3"));
            var deselected = new NamespaceCollection();
            // Deselecting A.B hides only "ab", and its child namespace A.B.C stays visible.
            deselected.addNamespace(new Namespace("A.B"));

            Assert.Equal(new[] { "a", "abc" }, Names(items, new NamespaceFilter(deselected)));

            // Only items that pass isOk name the namespaces when asked for them.
            items.Add(new Item { Name = "undated", Namespace = new Namespace("D") });
            // Without the flag all four namespaces count, and with true the undated item's D is
            // left out.
            Assert.Equal(4, items.getNamespaces().Count());
            Assert.Equal(3, items.getNamespaces(true).Count());
        }

        [Theory]
        [InlineData("isaac", "Abraham Isaac|Isaac blessing")]
        [InlineData("abraham | moses", "Abraham Isaac|Moses")]
        [InlineData("isaac & -abraham", "Isaac blessing")]
        [InlineData("(jacob | moses) & law", "Moses")]
        [InlineData("\"blessing isaac\"", "")]
        public void TextFilterReadsOperatorsBracketsAndQuotes(string query, string expected)
        {
            // As the cases show, matching ignores case and also searches descriptions ("law" finds
            // Moses). "|" means or, "&" means and, and "-" excludes. A quoted phrase must appear
            // in that word order, so "blessing isaac" finds nothing.
            var items = Items(Item("Abraham Isaac", "Patriarchs", "1"), Item("Isaac blessing", "Patriarchs", "2"),
                              Item("Moses", "Prophets", "3", 1, "gives the Law"), Item("Jacob", "Patriarchs", "4"));

            Assert.Equal(expected, string.Join("|", Names(items, new TextFilter(query))));
        }

        [Fact]
        public void SmartAutoGroupMergesItemsOfOneSlotAndNamespace()
        {
            var list = new List<Item>();
            for (int n = 0; n < 60; n++)
            {
                // 58 items in Busy and 2 in Quiet, with starting years cycling through 100 to 104.
                list.Add(Item("crowd" + n, n < 58 ? "Busy" : "Quiet", (100 + n % 5).ToString()));
            }
            var group = new SmartAutoGroup { OriginalCollection = Items(list.ToArray()), TimeSpanWidthSeconds = new BigDateTime("200").Seconds };

            ItemCollection grouped = group.performGrouping();

            // All 58 Busy items merge into one group named by count and first name, while Quiet's
            // two items stay apart.
            Item groupItem = grouped.Single(i => i.Namespace.FullName == "Busy");
            Assert.Equal("{58} crowd0 ...", groupItem.Name);
            Assert.True(group.IsGroupItem(groupItem));
            Assert.Equal(2, grouped.Count(i => i.Namespace.FullName == "Quiet"));

            // Excluding the group item's namespace makes the next grouping return all 60 items.
            group.doNotGroupNameSpace(groupItem);
            Assert.Equal(60, group.performGrouping().getItemCount());
        }
    }
}
