/*
 * Combines a list of child filters into one filter. An item passes only when every child accepts
 * it. Each zoom, level or setup call is forwarded to the children in list order, and the
 * message-returning calls thread the string through the chain so each child receives the previous
 * child's result. Level-availability queries answer true as soon as any child does, while the time
 * bounds come from the first child that has times. With no children, every item passes, no times
 * are reported and messages come back unchanged.
 */
using System;
using System.Collections.Generic;

namespace HistoryData
{
    public class ComplexFilter : Filter
    {
        /// <summary>
        /// Children in evaluation order; the Filters property hands out this very list, so callers
        /// add or remove children directly.
        /// </summary>
        IList<Filter> filters = new List<Filter>();
        public ComplexFilter()
            : base()
        { }
        public IList<Filter> Filters
        {
            get { return filters; }
        }
        /// <summary>
        /// Logical AND that stops at the first child rejecting the item, so later children are not
        /// asked; an empty list accepts every item.
        /// </summary>
        public override bool itemIsOK(Item i)
        {
            foreach (Filter f in filters)
            {
                if (!f.itemIsOK(i))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each child's returned message becomes the next child's input: if the first child returns
        /// "A", the second receives "A", and the last child's result is returned.
        /// </summary>
        public override String zoomTimeInOut(int delta, HistoryUtils.BigDateTime timeMin, HistoryUtils.BigDateTime timeMax, String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.zoomTimeInOut(delta, timeMin, timeMax, msg);
            }
            return msg;
        }
        public override String zoomTime(HistoryUtils.BigDateTime timeFrom, HistoryUtils.BigDateTime timeTo, String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.zoomTime(timeFrom, timeTo, msg);
            }
            return msg;
        }
        public override String resetZoom(String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.resetZoom(msg);
            }
            return msg;
        }
        /// <summary>
        /// True if at least one child has times; the two bound properties below rely on this flag
        /// to pick their child.
        /// </summary>
        public override bool HaveTimes
        {
            get
            {
                foreach (Filter f in filters)
                {
                    if (f.HaveTimes)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Only the first child in list order that has times is consulted, so a later child's
        /// bounds are never returned; FilterStart uses the same rule, so both bounds come from one
        /// child as long as the children do not change between the two calls.
        /// </summary>
        public override HistoryUtils.BigDateTime FilterEnd
        {
            get
            {
                foreach (Filter f in filters)
                {
                    if (f.HaveTimes)
                    {
                        return f.FilterEnd;
                    }
                }
                return null;
            }
        }
        public override HistoryUtils.BigDateTime FilterStart
        {
            get
            {
                foreach (Filter f in filters)
                {
                    if (f.HaveTimes)
                    {
                        return f.FilterStart;
                    }
                }
                return null;
            }
        }
        public override String zoomTimeLeftRight(int delta, HistoryUtils.BigDateTime timeMin, HistoryUtils.BigDateTime timeMax, String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.zoomTimeLeftRight(delta, timeMin, timeMax, msg);
            }
            return msg;
        }
        public override String zoomLevelInOut(int delta, SortedSet<int> levels, String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.zoomLevelInOut(delta, levels, msg);
            }
            return msg;
        }
        public override String zoomLevelInOut(int delta, Namespace ns, String msg)
        {
            foreach (Filter f in filters)
            {
                msg = f.zoomLevelInOut(delta, ns, msg);
            }
            return msg;
        }
        /// <summary>
        /// One child offering fewer levels is enough; the three sibling availability queries follow
        /// the same OR rule.
        /// </summary>
        public override bool lessLevelsAvailable(Namespace ns)
        {
            foreach (Filter f in filters)
            {
                if (f.lessLevelsAvailable(ns))
                {
                    return true;
                }
            }
            return false;
        }
        public override bool moreLevelsAvailable(Namespace ns)
        {
            foreach (Filter f in filters)
            {
                if (f.moreLevelsAvailable(ns))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every child receives the same collection instance.
        /// </summary>
        public override void setDeselectedNamespaces(NamespaceCollection nsc)
        {
            foreach (Filter f in filters)
            {
                f.setDeselectedNamespaces(nsc);
            }
        }
        public override bool lessLevelsAvailable(SortedSet<int> levels)
        {
            foreach (Filter f in filters)
            {
                if (f.lessLevelsAvailable(levels))
                {
                    return true;
                }
            }
            return false;
        }
        public override bool moreLevelsAvailable(SortedSet<int> levels)
        {
            foreach (Filter f in filters)
            {
                if (f.moreLevelsAvailable(levels))
                {
                    return true;
                }
            }
            return false;
        }
        internal override void beforeFilter()
        {
            foreach (Filter f in filters)
            {
                f.beforeFilter();
            }
        }
        /// <summary>
        /// Each child is copied through its own copy method into a fresh list, so later changes to
        /// either composite's child list leave the other alone.
        /// </summary>
        public override Filter copy()
        {
            ComplexFilter n = new ComplexFilter();
            foreach (Filter f in filters)
            {
                n.Filters.Add(f.copy());
            }
            return n;
        }
    }
}
