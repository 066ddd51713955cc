/*
 * Abstract base for item filters: subclasses must supply item acceptance and copying, while every
 * other member has a neutral default, so a filter overrides only what it supports. Message-passing
 * calls return the incoming message unchanged, availability queries answer false, no times or
 * bounds are reported and the setup hook does nothing.
 */
using System;
using System.Collections.Generic;
using HistoryUtils;

namespace HistoryData
{
    public abstract class Filter
    {
        public Filter()
        {
        }
        /// <summary>
        /// Decides whether a single item passes.
        /// </summary>
        public abstract bool itemIsOK(Item i);
        /// <summary>
        /// Message convention: each zoom call receives the current message and returns it, possibly
        /// changed; a filter that does not take part hands it back as is.
        /// </summary>
        public virtual String zoomTimeInOut(int delta, BigDateTime timeMin, BigDateTime timeMax, String msg)
        {
            return msg;
        }
        public virtual String resetZoom(String msg)
        {
            return msg;
        }
        public virtual String zoomTimeLeftRight(int delta, BigDateTime timeMin, BigDateTime timeMax, String msg)
        {
            return msg;
        }
        public virtual String zoomLevelInOut(int delta, SortedSet<int> levels, String msg)
        {
            return msg;
        }
        public virtual String zoomLevelInOut(int delta, Namespace ns, String msg)
        {
            return msg;
        }
        public virtual bool lessLevelsAvailable(Namespace ns)
        {
            return false;
        }
        public virtual bool moreLevelsAvailable(Namespace ns)
        {
            return false;
        }
        public virtual void setDeselectedNamespaces(NamespaceCollection nsc)
        {
        }
        public virtual bool lessLevelsAvailable(SortedSet<int> levels)
        {
            return false;
        }
        public virtual bool moreLevelsAvailable(SortedSet<int> levels)
        {
            return false;
        }
        public virtual bool HaveTimes
        {
            get { return false; }
        }
        public virtual BigDateTime FilterStart
        {
            get { return null; }
        }
        public virtual BigDateTime FilterEnd
        {
            get { return null; }
        }
        public virtual String zoomTime(BigDateTime timeFrom, BigDateTime timeTo, String msg)
        {
            return msg;
        }
        internal virtual void beforeFilter()
        {
        }
        /// <summary>
        /// Must return an independent filter; ComplexFilter builds its copies from these.
        /// </summary>
        public abstract Filter copy();
    }
}
