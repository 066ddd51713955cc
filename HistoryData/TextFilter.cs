/*
 * Matches items against a search expression typed as text. The constructor lowercases the text,
 * splits it into words, quoted phrases and the single-character operators & | - ( ), and builds a
 * tree of pattern nodes once. itemIsOK then joins an item's text fields and asks the tree whether
 * they match, lowercasing that text too so matching ignores case. Operators apply strictly left to
 * right with no precedence, and words written side by side are joined by AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace HistoryData
{
    public class TextFilter : Filter
    {
        /// <summary>
        /// Parsing happens only here, so matches just evaluates the stored tree.
        /// </summary>
        public TextFilter(String t)
            : base()
        {
            text = t.ToLower();
            searchPattern = buildSearchPattern(text);
        }
        /// <summary>
        /// Null when the text produced no tokens, as with "" or "   "; then matches rejects every
        /// text.
        /// </summary>
        SearchPattern searchPattern;
        String text;
        protected String Text
        {
            get { return text; }
        }

        public bool matches(String text)
        {
            if (text == null)
            {
                return false;
            }
            if (searchPattern == null)
            {
                return false;
            }

            return searchPattern.matches(text.ToLower());
        }
        private SearchPattern buildSearchPattern(String pattern)
        {
            if (pattern == null)
            {
                return null;
            }
            return buildSearchPattern(getParts(pattern));
        }
        /// <summary>
        /// Consumes tokens from the front of the shared list: start is the root built so far and
        /// select is the node still waiting for a right operand. An operator that takes a left
        /// operand wraps the whole root, so "a | b &amp; c" becomes ((a | b) &amp; c). A nested
        /// call for "(" eats tokens through the matching ")", so the outer loop resumes after the
        /// group, while an unclosed "(" takes everything to the end.
        /// </summary>
        private SearchPattern buildSearchPattern(List<String> parts, bool breakAtBracketClose = false)
        {
            SearchPattern start = null;
            SearchPattern select = start;
            SearchPattern term = null;
            while (parts.Count > 0)
            {
                String first = parts[0];
                parts.RemoveAt(0);
                if (first == "&")
                {
                    term = new AndSearchPattern();
                }
                else if (first == "|")
                {
                    term = new OrSearchPattern();
                }
                else if (first == "-")
                {
                    term = new NotSearchPattern();
                }
                else if (first == "(")
                {
                    // The group's subtree fills the right slot, so a following word is ANDed with
                    // the root rather than placed inside, unless the group was empty.
                    term = new BracketsSearchPattern();
                    term.RightTerm = buildSearchPattern(parts, true);
                }
                else if (first == ")")
                {
                    // Inside a group, ")" ends the nested call and hands back its root.
                    if (breakAtBracketClose)
                    {
                        return start;
                    }
                    // an unbalanced ")" is ignored
                    continue;
                }
                else
                {
                    term = new TextSearchPattern(first);
                }
                if (start == null) // first search pattern ever.
                {
                    start = term;
                    select = term;
                }
                else if (term.CanTakeLeftTerm && term.LeftTerm == null)
                {
                    // Tracing "a | b": a is the root, then | takes a as its left operand, becomes
                    // the root and is selected, so b fills its right side.
                    term.LeftTerm = start;
                    start = term;
                    select = start;
                }
                else if (select != null && select.CanTakeRightTerm && select.RightTerm == null)
                {
                    // A plain term closes the selected operator, so selection returns to the root;
                    // an operator placed here, such as - after &, stays selected to receive the
                    // next term.
                    select.RightTerm = term;
                    if (term.CanTakeRightTerm)
                    {
                        select = term;
                    }
                    else
                    {
                        select = start;
                    }
                }
                else
                {
                    // No open slot, so the term joins by an implicit AND: "a b" becomes (a & b),
                    // and "a -b" becomes (a & -b) with - selected to receive b.
                    SearchPattern and = new AndSearchPattern();
                    and.LeftTerm = start;
                    and.RightTerm = term;
                    start = and;
                    if (term.CanTakeRightTerm)
                    {
                        select = term;
                    }
                    else
                    {
                        select = start;
                    }
                }
            }
            // Operators left without an operand keep a null slot, which matching treats as true,
            // so "a &" behaves like "a".
            return start;
        }
        /// <summary>
        /// Splits the lowercased text into tokens. Inside double or single quotes, everything up to
        /// the same quote mark is literal, spaces and operators included; empty quotes yield
        /// nothing and an unclosed quote runs to the end. Outside quotes, spaces separate words and
        /// the five operator characters always split, even mid-word: "x-ray" gives x, -, ray.
        /// Characters just before an opening quote are not flushed, so ab"cd" gives the single
        /// token abcd.
        /// </summary>
        private List<String> getParts(String text)
        {
            List<String> parts = new List<string>();
            String part = "";
            Boolean withinDQ = false;
            Boolean withinSQ = false;
            foreach (char c in text)
            {
                if (withinDQ)
                {
                    if (c == '"')
                    {
                        withinDQ = false;
                        if (part != "")
                        {
                            parts.Add(part);
                        }
                        part = "";
                    }
                    else
                    {
                        part = part + c;
                    }
                }
                else if (withinSQ)
                {
                    if (c == '\'')
                    {
                        withinSQ = false;
                        if (part != "")
                        {
                            parts.Add(part);
                        }
                        part = "";
                    }
                    else
                    {
                        part = part + c;
                    }
                }
                else if (c == '"')
                {
                    withinDQ = true;
                }
                else if (c == '\'')
                {
                    withinSQ = true;
                }
                else if (c == '-' || c == '|' || c == '&' || c == '(' || c == ')')
                {
                    if (part != "")
                    {
                        parts.Add(part);
                    }
                    parts.Add("" + c);
                    part = "";
                }
                else if (c == ' ')
                {
                    if (part != "")
                    {
                        parts.Add(part);
                    }
                    part = "";
                }
                else
                {
                    part = part + c;
                }
            }
            if (part != "")
            {
                parts.Add(part);
            }
            return parts;
        }
        /// <summary>
        /// Each field goes on its own line, so a keyword without a line break cannot span two
        /// fields, yet separate terms may match in different fields: "rome &amp; war" passes with
        /// rome in the name and war in the description.
        /// </summary>
        public override bool itemIsOK(Item i)
        {
            StringWriter w = new StringWriter();
            w.WriteLine(i.Name);
            w.WriteLine(i.Description);
            w.WriteLine(i.Bibletexts);
            w.WriteLine(i.Bibliography);
            w.WriteLine(i.Links);
            w.WriteLine(i.Group);
            w.WriteLine(i.Namespace.FullNameBrackets);
            return matches(w.ToString());
        }
        /// <summary>
        /// Re-parses the stored lowercased text, so the copy gets its own pattern tree; the result
        /// is a plain TextFilter whatever the runtime type of this filter.
        /// </summary>
        public override Filter copy()
        {
            return new TextFilter(text);
        }
        /// <summary>
        /// Tree node whose subclass constructors fix which operand slots it accepts; the parser
        /// reads those flags. ToString renders start, left operand, middle, right operand and end,
        /// so a group holding a | b prints ("a" | "b").
        /// </summary>
        abstract class SearchPattern
        {
            public abstract Boolean matches(String text);
            public virtual String DisplayString
            {
                get { return ""; }
            }
            public virtual String DisplayStringStart
            {
                get { return ""; }
            }
            public virtual String DisplayStringEnd
            {
                get { return ""; }
            }
            public SearchPattern LeftTerm { get; set; }
            public SearchPattern RightTerm { get; set; }
            public virtual Boolean CanTakeLeftTerm { get; protected set; }
            public virtual Boolean CanTakeRightTerm { get; protected set; }

            public override string ToString()
            {
                String s = "";
                s = s + DisplayStringStart;
                if (LeftTerm != null)
                {
                    s = s + LeftTerm.ToString();
                }
                s = s + DisplayString;
                if (RightTerm != null)
                {
                    s = s + RightTerm.ToString();
                }
                s = s + DisplayStringEnd;
                return s;
            }
        }
        class BracketsSearchPattern : SearchPattern
        {
            public BracketsSearchPattern()
            {
                CanTakeRightTerm = true;
                CanTakeLeftTerm = false;
            }
            public override Boolean matches(String text)
            {
                if (RightTerm == null)
                {
                    return true;
                }
                else
                {
                    return RightTerm.matches(text);
                }
            }
            public override string DisplayStringStart
            {
                get { return "("; }
            }
            public override string DisplayStringEnd
            {
                get { return ")"; }
            }
        }
        class AndSearchPattern : SearchPattern
        {
            public AndSearchPattern()
            {
                CanTakeRightTerm = true;
                CanTakeLeftTerm = true;
            }
            /// <summary>
            /// A missing operand counts as true, and both sides are always evaluated.
            /// </summary>
            public override Boolean matches(String text)
            {
                Boolean l = false;
                Boolean r = false;
                if (LeftTerm == null)
                {
                    l = true;
                }
                else
                {
                    l = LeftTerm.matches(text);
                }
                if (RightTerm == null)
                {
                    r = true;
                }
                else
                {
                    r = RightTerm.matches(text);
                }
                return l && r;
            }
            public override string DisplayString
            {
                get { return " & "; }
            }
        }
        class OrSearchPattern : SearchPattern
        {
            public OrSearchPattern()
            {
                CanTakeRightTerm = true;
                CanTakeLeftTerm = true;
            }
            /// <summary>
            /// A missing operand counts as true, so an OR with an empty side, as in "a |", matches
            /// every text.
            /// </summary>
            public override Boolean matches(String text)
            {
                Boolean l = false;
                Boolean r = false;
                if (LeftTerm == null)
                {
                    l = true;
                }
                else
                {
                    l = LeftTerm.matches(text);
                }
                if (RightTerm == null)
                {
                    r = true;
                }
                else
                {
                    r = RightTerm.matches(text);
                }
                return l || r;
            }
            public override string DisplayString
            {
                get { return " | "; }
            }
        }
        class NotSearchPattern : SearchPattern
        {
            public NotSearchPattern()
            {
                CanTakeRightTerm = true;
                CanTakeLeftTerm = false;
            }
            /// <summary>
            /// Negates its operand; without one it matches everything, so a trailing "-" adds no
            /// restriction.
            /// </summary>
            public override Boolean matches(String text)
            {
                if (RightTerm == null)
                {
                    return true;
                }
                else
                {
                    return !RightTerm.matches(text);
                }
            }
            public override string DisplayString
            {
                get { return " -"; }
            }
        }
        class TextSearchPattern : SearchPattern
        {
            public TextSearchPattern(String keyword)
            {
                CanTakeRightTerm = false;
                CanTakeLeftTerm = false;
                Text = keyword;
            }
            public String Text { get; set; }
            /// <summary>
            /// Plain substring test that is case-sensitive on its own; it works case-insensitively
            /// because TextFilter lowercases both the keyword and the text first.
            /// </summary>
            public override Boolean matches(String text)
            {
                if (text == null)
                {
                    return false;
                }

                return text.Contains(Text);
            }
            public override string DisplayString
            {
                get { return "\"" + Text + "\""; }
            }
        }
    }
}
