namespace HistoryData {
    using HistoryUtils;
    using System.Collections.Generic;

    /// <summary>
    /// Merges items of the same namespace whose start and end fall into the same time slot into one
    /// summary item. Items belonging to groups below the minimum size, or to namespaces excluded
    /// via doNotGroupNameSpace, stay ungrouped.
    /// </summary>
    public class SmartAutoGroup {

        public SmartAutoGroup() {
            clearTempSettings();
        }

        /// <summary>
        /// the original ItemCollection, that won't be changed, the GroupItems are own Items, with their own Namespace
        /// </summary>
        public ItemCollection OriginalCollection { get; set; }

        /// <summary>
        /// the original ItemCollection of the hihglight, that won't be changed, the GroupItems are own Items, with their own Namespace
        /// </summary>
        public ItemCollection OriginalHighlightCollection { get; set; }

        /// <summary>
        /// if the Timespan each bunch of grouped items spans
        /// </summary>
        public long TimeSpanWidthSeconds { get; set; }

        /// <summary>
        /// the (temporary) grouped ItemCollection
        /// </summary>
        public ItemCollection GroupedCollection { get; private set; }

        /// <summary>
        /// the (temporary) grouped highlighted ItemCollection
        /// </summary>
        public ItemCollection GroupedHighlightCollection { get; private set; }

        /// <summary>
        /// a Map with a List of items that are contained in a group
        /// </summary>
        private IDictionary<string, GroupItems> GroupedItemToItemCollection { get; set; }

        /// <summary>
        /// performs the auto grouping. do not call this very often, because it will take very long
        /// </summary>
        /// <returns></returns>
        public ItemCollection performGrouping() {
            GroupedItemToItemCollection = new Dictionary<string, GroupItems>();
            GroupedCollection = new ItemCollection();
            GroupedHighlightCollection = new ItemCollection();
            ISet<string> groupedSet = new HashSet<string>();
            IDictionary<string, Item> inHighlightSet = new Dictionary<string, Item>();
            IDictionary<string, Item> groupedInHighlightSet = new Dictionary<string, Item>();
            IList<string> tooSmallGroups = new List<string>();
            // Grouping runs only when enabled in the config, when enough items exist, and when
            // stopGrouping has not been called. In every other case both collections are passed
            // through unchanged.
            if (Config.Instance.AutoGroupItems && Config.Instance.AutoGroupItemsMinItemCount <= OriginalCollection.getItemCount()
                && DoGrouping) {
                // create the group collection
                if (OriginalHighlightCollection != null) {
                    foreach (Item i in OriginalHighlightCollection) {
                        inHighlightSet.Add(i.Key, i);
                    }
                }
                // The group key is derived from the slotted times and the namespace only, because
                // the group item has no name yet. Every item sharing them therefore lands in one
                // bucket.
                foreach (Item i in OriginalCollection) {
                    // Global group items are never bucketed, so they always stay in
                    // GroupedCollection.
                    if (!i.IsGlobalGroup) {
                        Item groupItem = new Item();
                        groupItem.Start = makeGroupTime(i.Start);
                        if (i.End == null) {
                            groupItem.End = groupItem.Start;
                        } else {
                            groupItem.End = makeGroupTime(i.End);
                        }
                        groupItem.Namespace = i.Namespace;
                        if (!GroupedItemToItemCollection.ContainsKey(groupItem.Key)) {
                            GroupedItemToItemCollection.Add(groupItem.Key, new GroupItems(groupItem));
                        }
                        GroupedItemToItemCollection[groupItem.Key].GroupedItems.Add(i);
                    }
                }
                // only items that are needed as a group
                foreach (KeyValuePair<string, GroupItems> entry in GroupedItemToItemCollection) {
                    // remove too small groups and groups that are used to doNotGroup things
                    if (entry.Value.GroupedItems.getItemCount() >= Config.Instance.AutoGroupItemsMinGroupSize
                        && !doNotGroupThis.ContainsKey(entry.Value.GroupItem.Namespace.FullNameBrackets)) {
                        // fill set of original items that are contained in a group
                        foreach (Item i in entry.Value.GroupedItems) {
                            groupedSet.Add(i.Key);
                            // A highlighted item that gets grouped is replaced in the highlights
                            // by its group item, added once per group.
                            if (inHighlightSet.ContainsKey(i.Key)) {
                                inHighlightSet.Remove(i.Key);
                                if (!groupedInHighlightSet.ContainsKey(entry.Value.GroupItem.Key)) {
                                    groupedInHighlightSet.Add(entry.Value.GroupItem.Key, entry.Value.GroupItem);
                                }
                            }
                        }
                    } else {
                        tooSmallGroups.Add(entry.Key);
                    }
                }
                // remove all unneeded groups
                foreach (string key in tooSmallGroups) {
                    GroupedItemToItemCollection.Remove(key);
                }

                // now do a group for the real grouped collection
                // add all that are not in the groupedSet
                foreach (Item i in OriginalCollection) {
                    if (!groupedSet.Contains(i.Key)) {
                        GroupedCollection.Add(i);
                    }
                }
                // now create a group item with the name {10} GStart ...
                // {Anzahl_der_gruppierten_Elemente} Name_des_ersten_gruppierten_Elemente ...
                foreach (KeyValuePair<string, GroupItems> entry in GroupedItemToItemCollection) {
                    Item groupItem = entry.Value.GroupItem;
                    // The name is set only after keying, for example "{12} FirstName ...", and
                    // IsGroupItem blanks the name to rebuild the same key.
                    groupItem.Name = "{" + entry.Value.GroupedItems.getItemCount() + "} "
                        + entry.Value.GroupedItems.getAt(0).Name + " ...";
                    GroupedCollection.Add(entry.Value.GroupItem);
                }
                // the highlights
                foreach (KeyValuePair<string, Item> i in inHighlightSet) {
                    GroupedHighlightCollection.Add(i.Value);
                }
                foreach (KeyValuePair<string, Item> gitem in groupedInHighlightSet) {
                    GroupedHighlightCollection.Add(gitem.Value);
                }
            } else {
                foreach (Item i in OriginalCollection) {
                    GroupedCollection.Add(i);
                }
                if (OriginalHighlightCollection != null) {
                    foreach (Item i in OriginalHighlightCollection) {
                        GroupedHighlightCollection.Add(i);
                    }
                }
            }
            return GroupedCollection;
        }

        /// <summary>
        /// Snaps seconds to the middle of the slot so that every time in a slot maps to one value.
        /// For example, width 100 turns 250 into 250-50+50=250 and 299 into 250. Negative values
        /// are mirrored, so -250 becomes -250.
        /// </summary>
        private BigDateTime makeGroupTime(BigDateTime bt) {
            // A width of 0 would divide by zero, so the time is copied unchanged and only
            // identical times group together.
            if (TimeSpanWidthSeconds == 0) {
                // to make the time unavailable
                return bt.copy();
            }
            long sec = bt.SecondsInCalenderC;
            if (sec >= 0) {
                sec = sec - sec % TimeSpanWidthSeconds + TimeSpanWidthSeconds / 2;
            } else {
                sec = -sec;
                sec = sec - sec % TimeSpanWidthSeconds + TimeSpanWidthSeconds / 2;
                sec = -sec;
            }
            return new BigDateTime(sec, BigDateTime.CalenderType.AfterChrist);
        }

        /// <summary>
        /// Only valid after performGrouping, which creates the lookup dictionary.
        /// </summary>
        public bool IsGroupItem(Item i) {
            i = i.copy();
            i.Name = "";
            return GroupedItemToItemCollection.ContainsKey(i.Key);
        }

        private IDictionary<string, Item> doNotGroupThis { get; set; }

        public bool DoGrouping { get; private set; }

        /// <summary>
        /// if an item is a normal item and in the namesspace of item i and a group,
        /// it won't be grouped. this is just computed for grouped items
        /// 
        /// it is better to call .doNotGroupNameSpace(item) after calling performGrouping but before drawing the items :)
        /// </summary>
        public void doNotGroupNameSpace(Item i) {
            // Works on a copy so the caller's item keeps its name.
            i = i.copy();
            i.Name = "";
            if (!doNotGroupThis.ContainsKey(i.Namespace.FullNameBrackets)) {
                doNotGroupThis.Add(i.Namespace.FullNameBrackets, i);
            }
        }

        /// <summary>
        /// stops grouping at all. no null :)
        /// </summary>
        public void stopGrouping() {
            DoGrouping = false;
        }

        /// <summary>
        /// clears all settings done by this class and reenables grouping
        /// </summary>
        public void clearTempSettings() {
            doNotGroupThis = new Dictionary<string, Item>();
            DoGrouping = true;
        }

        private class GroupItems {

            public GroupItems() {
                GroupItem = new Item();
                GroupedItems = new ItemCollection();
            }

            public GroupItems(Item groupItem) {
                GroupItem = groupItem;
                GroupedItems = new ItemCollection();
            }

            public Item GroupItem { get; set; }
            public ItemCollection GroupedItems { get; set; }
        }
    }
}
