/*
 * Decides whether each item is shown by comparing its level with a threshold. The threshold is a
 * per-namespace override found on the item's namespace or its nearest ancestor, or else the global
 * zoomLevel. While filtering, itemIsOK records, for every namespace and all its ancestors, which
 * levels passed and the lowest level that was rejected. beforeFilter clears those records so that
 * they describe a single pass. The zoom methods read the records to pick the next threshold,
 * either globally over a sorted level set or per namespace, and then drop overrides the new
 * threshold makes redundant. All dictionaries are keyed by FullNameBrackets.
 */
namespace HistoryData {
    using System.Collections.Generic;
    using System.Collections;
    using HistoryUtils;

    public class LevelFilter : Filter {
        /// <summary>
        /// Level given at construction; resetZoom returns zoomLevel to it.
        /// </summary>
        private int level;
        private int zoomLevel;
        /// <summary>
        /// For each namespace, the lowest level of any item rejected in it or in a sub-namespace; a
        /// zoom-in on that namespace moves to this level.
        /// </summary>
        private IDictionary<string, int> filteredNamespaceInfo = new Dictionary<string, int>();
        /// <summary>
        /// For each namespace, the highest and second-highest distinct levels of items that passed
        /// in it or in a sub-namespace; a zoom-out on that namespace moves to the second-highest.
        /// </summary>
        private IDictionary<string, LevelAndUpperLevel> passedNamespaceInfo = new Dictionary<string, LevelAndUpperLevel>();
        /// <summary>
        /// Per-namespace threshold overrides; an override also governs every sub-namespace that has
        /// none of its own.
        /// </summary>
        private IDictionary<string, int> levelNamespace = new Dictionary<string, int>();

        public LevelFilter(int l) {
            level = l;
            zoomLevel = l;
        }

        public override bool itemIsOK(Item i) {
            // Empty items are rejected before any statistics are recorded.
            if (i.isEmpty()) {
                return false;
            }
            // -1 means neither the namespace nor any ancestor carries an override, so the global
            // zoomLevel decides below; an override stored as -1 therefore behaves exactly like no
            // override.
            int namespaceLevel = getCurrentLevelForNamespace(i.Namespace);
            if (namespaceLevel != -1) {
                if (i.Level <= namespaceLevel) {
                    passedForNamespace(i);
                    return true;
                } else {
                    filteredForNamespace(i);
                    return false;
                }
            }
            if (i.Level <= zoomLevel) {
                passedForNamespace(i);
                return true;
            } else {
                filteredForNamespace(i);
                return false;
            }
        }

        /// <summary>
        /// The item's own namespace is updated first. If its entry does not change, the ancestors,
        /// whose entries cover a superset of its items, cannot change either, so the walk up is
        /// skipped.
        /// </summary>
        private void passedForNamespace(Item i) {
            if (passedNamespaceInfo.ContainsKey(i.Namespace.FullNameBrackets)) {
                if (!passedNamespaceInfo[i.Namespace.FullNameBrackets].considerLevel(i.Level)) {
                    return;
                }
            } else {
                passedNamespaceInfo.Add(i.Namespace.FullNameBrackets, new LevelAndUpperLevel(i.Level));
            }

            Namespace ns = i.Namespace;
            // Climbs toward the root and stops at the first ancestor whose entry is unchanged,
            // since the ancestors above it already hold that level too.
            while (ns.Parent != null) {
                ns = ns.Parent;
                if (passedNamespaceInfo.ContainsKey(ns.FullNameBrackets)) {
                    if (!passedNamespaceInfo[ns.FullNameBrackets].considerLevel(i.Level)) {
                        break;
                    }
                } else {
                    passedNamespaceInfo.Add(ns.FullNameBrackets, new LevelAndUpperLevel(i.Level));
                }
            }
        }

        /// <summary>
        /// Keeps the minimum rejected level per namespace; a level that is not lower than the
        /// stored one ends the update, both for the item's namespace and for each ancestor on the
        /// way up. Example: with 4 stored for [a] and [a].[b], an item at level 3 in [a].[b] lowers
        /// both to 3, while a later item at 5 changes nothing.
        /// </summary>
        private void filteredForNamespace(Item i) {
            if (filteredNamespaceInfo.ContainsKey(i.Namespace.FullNameBrackets)) {
                if (filteredNamespaceInfo[i.Namespace.FullNameBrackets] > i.Level) {
                    filteredNamespaceInfo[i.Namespace.FullNameBrackets] = i.Level;
                } else {
                    return;
                }
            } else {
                filteredNamespaceInfo.Add(i.Namespace.FullNameBrackets, i.Level);
            }

            Namespace ns = i.Namespace;
            while (ns.Parent != null) {
                ns = ns.Parent;
                if (filteredNamespaceInfo.ContainsKey(ns.FullNameBrackets)) {
                    if (filteredNamespaceInfo[ns.FullNameBrackets] > i.Level) {
                        filteredNamespaceInfo[ns.FullNameBrackets] = i.Level;
                    } else {
                        break;
                    }
                } else {
                    filteredNamespaceInfo.Add(ns.FullNameBrackets, i.Level);
                }
            }
        }

        /// <summary>
        /// Drops every namespace override and returns the global threshold to the constructed
        /// level; the message passes through unchanged.
        /// </summary>
        public override string resetZoom(string msg) {
            levelNamespace = new Dictionary<string, int>();
            zoomLevel = level;
            return msg;
        }

        /// <summary>
        /// Clears only the pass and reject statistics, so overrides and zoomLevel carry over into
        /// the next pass.
        /// </summary>
        internal override void beforeFilter() {
            passedNamespaceInfo = new Dictionary<string, LevelAndUpperLevel>();
            filteredNamespaceInfo = new Dictionary<string, int>();
        }

        public override bool moreLevelsAvailable(SortedSet<int> levels) {
            // A SortedSet enumerates in ascending order, so the last entry is the largest level
            // and the first is the smallest.
            IList<int> list = new List<int>(levels);
            if (list.Count > 0 && list[list.Count - 1] > zoomLevel) {
                return true;
            }
            return false;
        }

        public override bool lessLevelsAvailable(SortedSet<int> levels) {
            IList<int> list = new List<int>(levels);
            if (list.Count > 0 && list[0] < zoomLevel) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the global zoomLevel to the neighbouring entry of the sorted levels. If zoomLevel
        /// is not itself in the set, its neighbours are the entries around it. For example, levels
        /// {1,3,5} with zoomLevel 2 give before=1 and next=3, and zoomLevel 6 gives before=5.
        /// </summary>
        public override string zoomLevelInOut(int delta, SortedSet<int> levels, string msg) {
            IList<int> list = new List<int>(levels);
            int before = int.MinValue;
            int next = int.MaxValue;

            // Scans for the first level that is at least zoomLevel; each smaller level overwrites
            // before, so before ends as the largest level under zoomLevel. If zoomLevel is itself
            // in the set, next is the entry after it. Trace with {1,3,5} and zoomLevel 3: index 0
            // sets before=1, index 1 matches with before=1, and next becomes 5.
            for (int i = 0; i < list.Count; i++) {
                if (list[i] >= zoomLevel) {
                    if (i - 1 >= 0) {
                        before = list[i - 1];
                    }
                    if (list[i] > zoomLevel) {
                        next = list[i];
                        break;
                    }
                    if (i + 1 >= levels.Count) {
                        break;
                    }
                    next = list[i + 1];
                    break;
                }
                before = list[i];
            }
            // A delta of zero changes nothing and returns msg as given.
            if (delta > 0) {
                if (next < int.MaxValue) {
                    // Zooming in to next also drops every override at or below it, in all
                    // namespaces, because the global threshold already shows those levels.
                    zoomLevel = next;
                    msg = Config.Instance.Translator.translate("Level") + " " + zoomLevel;
                    // remove all changes that had lower levels
                    removeAllSubNameSpaceSettings(null, true, zoomLevel);
                } else {
                    msg = Config.Instance.Translator.translate("LevelMaxReached", "Maximum erreicht");
                }
            }
            if (delta < 0) {
                if (before > int.MinValue) {
                    // Zooming out drops every override at or above the new threshold, in all
                    // namespaces.
                    zoomLevel = before;
                    msg = Config.Instance.Translator.translate("Level") + " " + zoomLevel;
                    // remove all changes that had higher levels
                    removeAllSubNameSpaceSettings(null, false, zoomLevel);
                } else {
                    msg = Config.Instance.Translator.translate("LevelMinReached", "Minimum erreicht");
                }
            }
            return msg;
        }

        public override string zoomLevelInOut(int delta, Namespace ns, string msg) {
            if (delta > 0) {
                // zoom in
                int nextLevel = getNextLevelForNamespace(ns, 1);
                // parentLevel is the threshold the namespace would inherit without an override of
                // its own: the parent's effective override, or the global zoomLevel.
                int parentLevel = -1;
                // curLevel may come from an ancestor's override rather than from the namespace's
                // own entry.
                int curLevel = getCurrentLevelForNamespace(ns);
                if (ns.Parent != null) {
                    parentLevel = getCurrentLevelForNamespace(ns.Parent);
                }
                if (parentLevel == -1) {
                    parentLevel = zoomLevel;
                }
                // When the next rejected level equals the inherited threshold, an own override
                // adds nothing, so any existing one is removed. Otherwise an override is written
                // only if it raises the current threshold or no override applies yet. Example:
                // zoomLevel 2, no overrides, items in [a] rejected at levels 3 and 6 give
                // nextLevel 3, curLevel -1 and parentLevel 2, so [a] gets override 3.
                if (nextLevel == parentLevel) {
                    if (levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                        levelNamespace.Remove(ns.FullNameBrackets);
                    }
                } else if (nextLevel > curLevel || curLevel == -1) {
                    if (levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                        levelNamespace[ns.FullNameBrackets] = nextLevel;
                    } else {
                        levelNamespace.Add(ns.FullNameBrackets, nextLevel);
                    }
                }
                msg = ns.FullName + ": " + Config.Instance.Translator.translate("Level") + " " + nextLevel;
                // Sub-namespace overrides at or below the new level are now covered by it and are
                // dropped; the namespace's own entry stays, because only strict sub-namespaces
                // match.
                removeAllSubNameSpaceSettings(ns, true, nextLevel);
            }
            if (delta < 0) {
                // zoom out
                int nextLevel = getNextLevelForNamespace(ns, -1);
                // -1 means the namespace recorded fewer than two distinct passed levels, so there
                // is nothing lower to step to.
                if (nextLevel < 0) {
                    return ns.FullNameBrackets + ": " + Config.Instance.Translator.translate("LevelMinReached", "Minimum erreicht");
                }
                int parentLevel = -1;
                int curLevel = getCurrentLevelForNamespace(ns);
                if (ns.Parent != null) {
                    parentLevel = getCurrentLevelForNamespace(ns.Parent);
                }
                if (parentLevel == -1) {
                    parentLevel = zoomLevel;
                }
                // If the new level is at or below the inherited threshold while the current
                // override lies above that threshold, the override is removed and the namespace
                // falls back to its parent. Otherwise an override is written when it lowers the
                // current or inherited threshold. Example: zoomLevel 5, items in [a] passed at 2,
                // 4 and 5, no overrides: nextLevel 4, curLevel -1, parentLevel 5, so [a] gets
                // override 4.
                if (nextLevel <= parentLevel && curLevel > parentLevel) {
                    if (levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                        levelNamespace.Remove(ns.FullNameBrackets);
                    }
                } else if (nextLevel < curLevel || nextLevel < parentLevel) {
                    if (levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                        levelNamespace[ns.FullNameBrackets] = nextLevel;
                    } else {
                        levelNamespace.Add(ns.FullNameBrackets, nextLevel);
                    }
                }
                msg = ns.FullName + ": " + Config.Instance.Translator.translate("Level") + " " + nextLevel;
                // Sub-namespace overrides at or above the new level are dropped.
                removeAllSubNameSpaceSettings(ns, false, nextLevel);
            }
            return msg;
        }

        /// <summary>
        /// Walks from the namespace toward the root and returns the first override found, or -1
        /// when the chain has none.
        /// </summary>
        private int getCurrentLevelForNamespace(Namespace ns) {
            while (!levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                if (ns.Parent == null) {
                    return -1;
                }
                ns = ns.Parent;
            }
            return levelNamespace[ns.FullNameBrackets];
        }

        /// <summary>
        /// Writes an override directly, without the clean-up of sub-namespace overrides that the
        /// zoom methods perform.
        /// </summary>
        public void setCurrentLevelForNamespace(Namespace ns, int level) {
            if (levelNamespace.ContainsKey(ns.FullNameBrackets)) {
                levelNamespace[ns.FullNameBrackets] = level;
            } else {
                levelNamespace.Add(ns.FullNameBrackets, level);
            }
        }

        /// <summary>
        /// A negative dir returns the second-highest passed level, the step that hides the
        /// namespace's top level; any other dir returns the lowest rejected level, the step that
        /// reveals the next hidden items. Both give -1 when the namespace has no entry.
        /// </summary>
        private int getNextLevelForNamespace(Namespace ns, int dir) {
            if (dir < 0) {
                if (passedNamespaceInfo.ContainsKey(ns.FullNameBrackets)) {
                    return passedNamespaceInfo[ns.FullNameBrackets].UpperLevel;
                } else {
                    return -1;
                }
            } else {
                if (filteredNamespaceInfo.ContainsKey(ns.FullNameBrackets)) {
                    return filteredNamespaceInfo[ns.FullNameBrackets];
                } else {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Collects matches first and removes them afterwards, because a Dictionary cannot be
        /// changed while it is enumerated. With ifLevelIsLower true it removes overrides at or
        /// below curLevel, otherwise those at or above it. A null curns applies to all namespaces,
        /// otherwise only to strict sub-namespaces of curns. Example: overrides {[a]=2, [a].[b]=4,
        /// [c]=6} with curns [a], true and curLevel 5 remove only [a].[b].
        /// </summary>
        private void removeAllSubNameSpaceSettings(Namespace curns, bool ifLevelIsLower, int curLevel) {
            IList<Namespace> toRemove = new List<Namespace>();
            foreach (KeyValuePair<string, int> kvp in levelNamespace) {
                // The key is parsed back into a Namespace only for the sub-namespace test.
                Namespace ns = new Namespace(kvp.Key);
                if (kvp.Value > curLevel && ifLevelIsLower) {
                    continue;
                }
                if (kvp.Value < curLevel && !ifLevelIsLower) {
                    continue;
                }
                if (curns != null && !ns.isSubNameSpaceOf(curns)) {
                    continue;
                }
                toRemove.Add(ns);
            }
            foreach (Namespace ns in toRemove) {
                levelNamespace.Remove(ns.FullNameBrackets);
            }
        }

        /// <summary>
        /// Reports a lower level only when a second distinct passed level above 0 was recorded for
        /// the namespace.
        /// </summary>
        public override bool lessLevelsAvailable(Namespace ns) {
            if (!passedNamespaceInfo.ContainsKey(ns.FullNameBrackets)) {
                return false;
            }
            if (passedNamespaceInfo[ns.FullNameBrackets].UpperLevel > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True once any item in the namespace or a sub-namespace was rejected in the last pass.
        /// </summary>
        public override bool moreLevelsAvailable(Namespace ns) {
            return filteredNamespaceInfo.ContainsKey(ns.FullNameBrackets);
        }

        /// <summary>
        /// The dictionaries are new, but their LevelAndUpperLevel values are the same objects as in
        /// the source filter.
        /// </summary>
        public override Filter copy() {
            LevelFilter f = new LevelFilter(0);
            f.filteredNamespaceInfo = new Dictionary<string, int>(this.filteredNamespaceInfo);
            f.level = this.level;
            f.levelNamespace = new Dictionary<string, int>(this.levelNamespace);
            f.passedNamespaceInfo = new Dictionary<string, LevelAndUpperLevel>(this.passedNamespaceInfo);
            f.zoomLevel = this.zoomLevel;
            return f;
        }

        /// <summary>
        /// Tracks the two highest distinct levels seen. Example: considering 3 gives Level 3 and
        /// UpperLevel -1; then 5 gives Level 5 and UpperLevel 3; then 4 gives UpperLevel 4; a later
        /// 2 or 5 changes nothing and returns false.
        /// </summary>
        private class LevelAndUpperLevel {
            internal LevelAndUpperLevel(int level) {
                Level = -1;
                UpperLevel = -1;
                considerLevel(level);
            }

            internal int Level { get; set; }
            internal int UpperLevel { get; set; }

            /// <summary>
            /// Returns whether either value changed; the callers use false to stop propagating to
            /// ancestors.
            /// </summary>
            internal bool considerLevel(int level) {
                if (level > Level) {
                    UpperLevel = Level;
                    Level = level;
                    return true;
                } else if (level > UpperLevel && level != Level) {
                    UpperLevel = level;
                    return true;
                }
                return false;
            }
        }
    }
}
