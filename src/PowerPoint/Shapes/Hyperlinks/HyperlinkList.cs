/*
 * Keeps the matched hyperlink items in order, together with a HyperlinkEnd for each link, grouped
 * by shape ID and hyperlink index. Add and Remove keep both structures in step.
 * UpdateTextEndForHyperlink records a new end after the text changes. GetLastHyperlinkEnd hands
 * back the entry of the previous hyperlink index in the same shape, which StableHyperlink uses to
 * shift its search start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreLio.PowerPoint.Selection;

namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    internal class HyperlinkList
    {
        private List<PPItem> Hyperlinks { get; set; }
        private Dictionary<int, Dictionary<int, HyperlinkEnd>> LinkEndForShape { get; set; }
        internal int Count { get { return this.Hyperlinks?.Count ?? 0; } }
        internal PPItem this[int index]
        {
            get
            {
                if (this.Hyperlinks == null) { return null; }
                // An index at or past Count yields null instead of an exception.
                if (this.Hyperlinks.Count <= index) { return null; }
                return this.Hyperlinks[index];
            }
        }

        internal HyperlinkList()
        {
            this.Hyperlinks = new List<PPItem>();
            this.LinkEndForShape = new Dictionary<int, Dictionary<int, HyperlinkEnd>>();
        }

        internal void Add(PPItem l)
        {
            this.Hyperlinks.Add(l);
            if (!this.LinkEndForShape.ContainsKey(l.ShapeID))
            {
                this.LinkEndForShape.Add(l.ShapeID, new Dictionary<int, HyperlinkEnd>());
            }
            // Dictionary.Add throws if the same HyperlinkIndex is added twice for one shape.
            this.LinkEndForShape[l.ShapeID].Add(l.HyperlinkIndex, new HyperlinkEnd(l.TextEnd));
        }

        internal void Remove(PPItem l)
        {
            this.Hyperlinks.Remove(l);
            if (!this.LinkEndForShape.ContainsKey(l.ShapeID)) { return; }
            this.LinkEndForShape[l.ShapeID].Remove(l.HyperlinkIndex);
        }

        internal void UpdateTextEndForHyperlink(PPItem l, int newEnd)
        {
            if (!this.LinkEndForShape.ContainsKey(l.ShapeID)) { return; }
            // The link's index must already have been added for this shape, or the inner lookup
            // throws.
            this.LinkEndForShape[l.ShapeID][l.HyperlinkIndex].UpdateCurrentEnd(newEnd);
        }

        /// <summary>
        /// Returns the stored entry for HyperlinkIndex - 1, or a fresh zero end if that index is 0
        /// or below or is not recorded. For example, index 3 reads entry 2 of the same shape, while
        /// index 1 gets a zero end.
        /// </summary>
        internal HyperlinkEnd GetLastHyperlinkEnd(PPItem link)
        {
            var lastIndex = link.HyperlinkIndex - 1;
            if (lastIndex <= 0) { return new HyperlinkEnd(0); }
            if (!this.LinkEndForShape.ContainsKey(link.ShapeID)) { return new HyperlinkEnd(0); }
            if (!this.LinkEndForShape[link.ShapeID].ContainsKey(lastIndex)) { return new HyperlinkEnd(0); }
            return this.LinkEndForShape[link.ShapeID][lastIndex];
        }
    }
}
