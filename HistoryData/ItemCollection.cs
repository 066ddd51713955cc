/*
 * Wraps a list of Item objects in insertion order and makes it enumerable. It offers helpers that
 * build new collections or summaries from that list. filter, getItems, getItemsByGroup and
 * getGlobalItems each return a new ItemCollection holding the same Item objects, not copies, so a
 * change to an item shows in both. getStartEndTimes, getLevels and getNamespaces scan every item
 * to derive the overall time range, the sorted set of levels and a NamespaceCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HistoryUtils;

namespace HistoryData
{
    public class ItemCollection : IEnumerable<Item>, System.Collections.IEnumerable
    {
        /// <summary>
        /// Backing list; both GetEnumerator methods return its enumerator, so adding items while
        /// iterating throws, as List does.
        /// </summary>
        private IList<Item>  items = new List<Item>();

        public ItemCollection()
	    {
	    
	    }

        /// <summary>
        /// Zero-based index in insertion order; an index outside the list throws.
        /// </summary>
        public Item getAt(int i)
        {
            return items[i];
        }

        /// <summary>
        /// A null filter keeps every item. Otherwise beforeFilter is called once, before the first
        /// itemIsOK, and the kept items stay in their original order.
        /// </summary>
        public ItemCollection filter(Filter f)
        {
            ItemCollection newItems = new ItemCollection();
            if (f != null)
            f.beforeFilter();
            
            foreach(Item item in this)
            {
                if( (f==null) || f.itemIsOK(item) )
                {
                    newItems.Add( item );
                }
            }
            return newItems;
        }


        public Int32 getItemCount()    
        {
            return items.Count;
	    }


        /// <summary>
        /// Namespaces are added in item order to a NamespaceCollection created with true.
        /// </summary>
        public NamespaceCollection getNamespaces(bool onlyIfOK = false)
        {
            NamespaceCollection namespaces = new NamespaceCollection(true);
            foreach(Item item in items)
            {
                // With onlyIfOK only the namespaces of items passing isOk are added.
                if(!onlyIfOK || item.isOk())
                namespaces.addNamespace(item.Namespace);
            }

            return namespaces;
        }


        public void Add(Item i)
        {
            items.Add(i);
        }


        public IEnumerator<Item> GetEnumerator ()
        {
            return items.GetEnumerator();
        }


        System.Collections.IEnumerator 
	    System.Collections.IEnumerable.GetEnumerator ()
	    {
            return items.GetEnumerator();
	    }


        /// <summary>
        /// Starts from BigDateTime.Max and Min and widens the range with each item, so an empty
        /// collection returns start Max and end Min unchanged. Results are new Exact after-Christ
        /// dates built from second counts. In chart mode the chart start and chart end seconds are
        /// used, with the chart start standing in when an item has no End. Otherwise Start and
        /// End's period end are used, and every item must then have a Start.
        /// </summary>
        public void getStartEndTimes(out BigDateTime start, out BigDateTime end, Boolean useChartTimes  = false)
        {
            start = BigDateTime.Max;
            end = BigDateTime.Min;
            if(useChartTimes)
            foreach(Item i in this)
            {
                if (i.ChartStartSecondsCalenderC < start.SecondsInCalenderC)
                {
                    start = new BigDateTime(i.ChartStartSecondsCalenderC, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
                }
                if (!i.HaveChartEnd && i.ChartStartSecondsCalenderC > end.SecondsPeriodEndInCalenderC)
                {
                    end = new BigDateTime(i.ChartStartSecondsCalenderC, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
                }
                if (i.HaveChartEnd && i.ChartEndSecondsCalenderC > end.SecondsPeriodEndInCalenderC)
                {
                    end = new BigDateTime(i.ChartEndSecondsCalenderC, BigDateTime.CalenderType.AfterChrist, BigDateTime.ReliabilityCategory.Exact);
                }   
            }
            else
            foreach(Item i in this)
            {
                if(i.Start.SecondsInCalenderC<start.SecondsInCalenderC)
                {
                    start = new BigDateTime(i.Start.SecondsInCalenderC,BigDateTime.CalenderType.AfterChrist,BigDateTime.ReliabilityCategory.Exact);
                }
                if(i.End==null && i.Start.SecondsInCalenderC>end.SecondsPeriodEndInCalenderC)
                {
                    end = new BigDateTime(i.Start.SecondsInCalenderC,BigDateTime.CalenderType.AfterChrist,BigDateTime.ReliabilityCategory.Exact);
                }             
                if(i.End!=null && i.End.SecondsPeriodEndInCalenderC>end.SecondsPeriodEndInCalenderC)
                {
                    end = new BigDateTime(i.End.SecondsPeriodEndInCalenderC,BigDateTime.CalenderType.AfterChrist,BigDateTime.ReliabilityCategory.Exact);
                }
            }   

        }

        public SortedSet<int> getLevels()
        {
            // Kept sorted in ascending order; values are at least 1 because Level never reads
            // below 1.
            SortedSet<int> levels = new SortedSet<int>();
            foreach (Item i in this)
            {
                if (!levels.Contains(i.Level))
                {
                    levels.Add(i.Level);
                }
            }
            return levels;
        }

        public bool isEmpty()
        {
            return items.Count == 0;
        }

        /// <summary>
        /// A null namespace returns every item. Otherwise items are matched by bracketed full name,
        /// so equal names match even when the Namespace objects differ.
        /// </summary>
        public ItemCollection getItems(Namespace ns = null)
        {
            ItemCollection items = new ItemCollection();
            foreach (Item item in this)
            {
                 if (ns == null || ns.FullNameBrackets == item.Namespace.FullNameBrackets)
                 {
                     items.Add(item);
                 }
            }
            return items;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the trimmed Group. A null argument matches
        /// nothing, since Group returns an empty string and never null.
        /// </summary>
        public ItemCollection getItemsByGroup(String group)
        {
            ItemCollection items = new ItemCollection();
            foreach (Item item in this)
            {
                if (group == item.Group)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Relies on IsGlobalGroup, so both the bare keyword and the keyword followed by colon
        /// parts qualify.
        /// </summary>
        public ItemCollection getGlobalItems()
        {
            ItemCollection items = new ItemCollection();
            foreach (Item item in this)
            {
                if (item.IsGlobalGroup )
                {
                    items.Add(item);
                }
            }
            return items;
        }
    }
}
