/*
 * Holds a sorted set of namespaces, ordered and deduplicated by FullNameBrackets, with helpers
 * that list children and roots. When AutoAddMissing is set, adding a namespace also adds its
 * missing ancestors, and removing one also removes all its descendants. With the flag off, the set
 * changes only by the namespace given.
 */
namespace HistoryData {
    using System.Collections.Generic;
    using System.Collections;

    public class NamespaceCollection : IEnumerable<Namespace> {
        private SortedSet<Namespace> namespaces = new SortedSet<Namespace>();

        public NamespaceCollection(bool autoAddMissing = false) {
            AutoAddMissing = autoAddMissing;
        }

        public bool AutoAddMissing { get; set; }

        public Namespace getParent(Namespace ns) {
            return ns.Parent;
        }

        /// <summary>
        /// The getter lists FullName strings in sorted order; the setter replaces the whole set,
        /// and a null list leaves it empty.
        /// </summary>
        public IList<string> List {
            get {
                IList<string> list = new List<string>();
                foreach (Namespace ns in namespaces) {
                    list.Add(ns.FullName);
                }
                return list;
            }
            set {
                namespaces = new SortedSet<Namespace>();
                if (value == null) {
                    return;
                }
                foreach (string s in value) {
                    namespaces.Add(new Namespace(s));
                }
            }
        }

        /// <summary>
        /// Returns direct children only, matched by the parent's FullNameBrackets; a null argument
        /// returns the namespaces that have no parent. The new collection has AutoAddMissing off.
        /// </summary>
        public NamespaceCollection getChilds(Namespace nspace) {
            NamespaceCollection collection = new NamespaceCollection();
            if (nspace == null) {
                foreach (Namespace ns in namespaces) {
                    if (ns.Parent == null) {
                        // we found a root namespace
                        collection.addNamespace(ns);
                    }
                }
            } else {
                foreach (Namespace ns in namespaces) {
                    if (ns.Parent != null) {
                        if (ns.Parent.FullNameBrackets == nspace.FullNameBrackets) {
                            collection.addNamespace(ns);
                        }
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// all namespaces in this collection
        /// </summary>
        public SortedSet<Namespace> Namespaces {
            // Returns the live set, so changes made through it bypass the ancestor and descendant
            // handling.
            get {
                return namespaces;
            }
        }

        /// <summary>
        /// all root namespaces in this collection
        /// </summary>
        public NamespaceCollection RootNamespaces {
            get {
                return getChilds(null);
            }
        }

        public void addNamespace(Namespace ns) {
            // Nothing happens for a namespace already present, not even the ancestor check.
            if (!namespaces.Contains(ns)) {
                namespaces.Add(ns);
                if (AutoAddMissing) {
                    IList<Namespace> toAdd = new List<Namespace>();
                    findMissingNamespaces(ns, toAdd);
                    addMissingNamespaces(toAdd);
                }
            }
        }

        public void removeNamespace(Namespace ns) {
            if (namespaces.Contains(ns)) {
                if (AutoAddMissing) {
                    IList<Namespace> toRemove = new List<Namespace>();
                    findAllChildNamespaces(ns, toRemove);
                    removeNamespaces(toRemove);
                }
                // Descendants are removed first, then the namespace itself; without AutoAddMissing
                // the children stay behind.
                namespaces.Remove(ns);
            }
        }

        public bool Contains(Namespace ns) {
            return namespaces.Contains(ns);
        }

        /// <summary>
        /// The new set holds the same Namespace objects as this one.
        /// </summary>
        public NamespaceCollection copy() {
            NamespaceCollection nsc = new NamespaceCollection();
            nsc.namespaces = new SortedSet<Namespace>(this.namespaces);
            nsc.AutoAddMissing = this.AutoAddMissing;
            return nsc;
        }

        public void addMissingNamespaces() {
            IList<Namespace> toAdd = new List<Namespace>();
            // Siblings can report the same missing parent twice; SortedSet.Add ignores the repeat.
            foreach (Namespace ns in namespaces) {
                findMissingNamespaces(ns, toAdd);
            }
            addMissingNamespaces(toAdd);
        }

        /// <summary>
        /// Climbs until it meets an ancestor that is present and takes everything above that one as
        /// present too. Example: with only "a" in the set, "a.b.c" adds "a.b" and stops at "a".
        /// </summary>
        private void findMissingNamespaces(Namespace ns, IList<Namespace> toAdd) {
            if (ns == null) {
                return;
            }
            if (ns.Parent == null) {
                return;
            }
            if (Contains(ns.Parent)) {
                return;
            }
            toAdd.Add(ns.Parent);
            findMissingNamespaces(ns.Parent, toAdd);
        }

        public void addMissingNamespaces(IList<Namespace> toAdd) {
            foreach (Namespace ns in toAdd) {
                namespaces.Add(ns);
            }
        }

        private void findAllChildNamespaces(Namespace ns, IList<Namespace> toRemove) {
            // Each call runs getChilds, which scans the whole set, so the walk costs one full scan
            // for every namespace visited.
            NamespaceCollection childs = getChilds(ns);
            foreach (Namespace c in childs.Namespaces) {
                toRemove.Add(c);
                findAllChildNamespaces(c, toRemove);
            }
        }

        public void removeNamespaces(IList<Namespace> toRemove) {
            foreach (Namespace ns in toRemove) {
                namespaces.Remove(ns);
            }
        }

        public IEnumerator<Namespace> GetEnumerator() {
            return namespaces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return namespaces.GetEnumerator();
        }
    }
}
