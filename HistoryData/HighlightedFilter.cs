/*
 * A text filter that accepts no item while its search text is null or empty; otherwise the text
 * match decides.
 */
using System;

namespace HistoryData
{
    public class HighlightedFilter : TextFilter
    {
        public HighlightedFilter(String text)
            : base(text)
        {
        }
        public override bool itemIsOK(Item i)
        {
            if (Text == null || Text == "")
            {
                return false;
            }
            return base.itemIsOK(i);
        }
    }
}
