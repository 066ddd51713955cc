/*
 * Parses a dotted namespace path whose segments may be wrapped in brackets so that they can
 * contain dots, keeping only the last segment and the parent path as text. Parent builds a new
 * instance on each call, so namespaces are compared by FullNameBrackets, the form with every
 * segment bracketed. CompareTo, isSubNameSpaceOf and isEqual all use that form.
 */
namespace HistoryData {
    using HistoryUtils;
    using System;

    public class Namespace : IComparable {
        private string name;
        private string parent;
        private string fullName;
        private string fullNameBrackets;
        private bool usedBrackets = false;

        public Namespace(string fullname) {
            // A dot at index 0, or no dot at all, makes the whole string a single root segment.
            if (fullname.IndexOf('.') > 0) {
                int endOfSearch = fullname.Length - 1;
                // When the string ends in a bracketed segment, the search for the separating dot
                // starts before its opening bracket, so dots inside that segment are skipped.
                // Example: "a.[b.c]" gives parent "a" and name "b.c", and "[x.y]" finds no dot and
                // stays a root named "x.y".
                if (fullname.EndsWith("]")) {
                    endOfSearch = fullname.LastIndexOf('[');
                }
                int pos = fullname.LastIndexOf('.', endOfSearch);
                if (pos == -1) {
                    // no dots at all
                    parent = null;
                    name = fullname;
                } else {
                    parent = fullname.Substring(0, pos);
                    // A trailing dot, as in "a.", leaves an empty name.
                    if (fullname.Length > pos + 1) {
                        name = fullname.Substring(pos + 1);
                    } else {
                        name = "";
                    }
                }
                if (name.StartsWith("[") && name.EndsWith("]")) {
                    name = name.Substring(1, name.Length - 2);
                    usedBrackets = true;
                }
            } else {
                name = fullname;
                parent = null;
                if (name.StartsWith("[") && name.EndsWith("]")) {
                    name = name.Substring(1, name.Length - 2);
                    usedBrackets = true;
                }
            }
        }

        public Namespace Parent {
            get {
                if (parent == null) {
                    return null;
                } else {
                    return new Namespace(parent);
                }
            }
        }

        /// <summary>
        /// Brackets are restored only around a segment that had them, and the result is cached only
        /// for namespaces with a parent.
        /// </summary>
        public string FullName {
            get {
                if (fullName != null) {
                    return fullName;
                }
                string tname = name;
                if (usedBrackets) {
                    tname = "[" + tname + "]";
                }

                if (parent == null) {
                    return tname;
                } else {
                    fullName = parent + '.' + tname;
                    return fullName;
                }
            }
        }

        /// <summary>
        /// Brackets every segment, so "a.b" and "a.[b]" both give "[a].[b]" and compare as equal
        /// even though their FullName differs.
        /// </summary>
        public string FullNameBrackets {
            get {
                if (fullNameBrackets != null) {
                    return fullNameBrackets;
                } else if (FullName == "") {
                    fullNameBrackets = "";
                } else if (Parent == null) {
                    fullNameBrackets = "[" + Name + "]";
                } else {
                    fullNameBrackets = Parent.FullNameBrackets + ".[" + Name + "]";
                }
                return fullNameBrackets;
            }
        }

        public string Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// Anything that is not a Namespace sorts before this one.
        /// </summary>
        public int CompareTo(Object obj) {
            Namespace ns = obj as Namespace;
            if (ns == null) {
                return -1;
            }
            return FullNameBrackets.CompareTo(ns.FullNameBrackets);
        }

        public bool isSubNameSpaceOf(Namespace curns) {
            // A plain string prefix test that excludes the namespace itself.
            return FullNameBrackets.StartsWith(curns.FullNameBrackets) && FullNameBrackets != curns.FullNameBrackets;
        }

        public bool isEqual(Namespace curns) {
            return FullNameBrackets == curns.FullNameBrackets;
        }

        /// <summary>
        /// the root level is 0
        /// </summary>
        public int Level {
            // Counts parents, so "a.b.c" has level 2.
            get {
                int level = 0;
                for (Namespace ns = this; ns.Parent != null; ns = ns.Parent) {
                    level++;
                }
                return level;
            }
        }
    }
}
