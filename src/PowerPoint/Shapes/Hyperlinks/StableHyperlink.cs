/*
 * Wraps a hyperlink item and finds its text again after earlier links in the same shape have
 * changed length. FetchCurrentTextLocation estimates the new start from the previous link's ends
 * in the HyperlinkList, searches the shape's text from there, and refreshes the item from the
 * range it finds. Delete removes the live PowerPoint hyperlink. The constructor sets IsValid to
 * true, and nothing here clears it.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Selection;

namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    internal class StableHyperlink
    {
        internal PPItem Source { get; private set; }
        public bool IsValid { get; private set; }
        public string ScreenTip
        {
            get
            {
                // Empty when the link is invalid; null if Source is null.
                if (!this.IsValid) { return string.Empty; }
                return this.Source?.HyperlinkScreenTip;

            }
        }
        public string Text
        {
            get
            {
                if (!this.IsValid) { return string.Empty; }
                return this.Source?.HyperlinkText;

            }
        }
        public StableHyperlink(PPItem item)
        {
            this.Source = item;
            this.IsValid = true;
        }

        /// <summary>
        /// Moves the start by the gap that used to lie between the previous link's end and this
        /// link's start. For example, with TextStart 30, initial end 20 and current end 25, the gap
        /// is 10, so start is 35 and Find searches after 34. The search ignores case and whole
        /// words. Any failure leaves Source unchanged.
        /// </summary>
        public void FetchCurrentTextLocation(string text, HyperlinkList allHyperlinks)
        {
            TextRange shapeRng = null, foundRng = null;
            try
            {
                if (this.Source == null) { return; }
                if (this.Source.TextLength <= 0) { return; }
                shapeRng = PPUtil.GetTextRangeOfShape(this.Source);
                if (shapeRng == null) { return; }
                var lastRange = allHyperlinks.GetLastHyperlinkEnd(this.Source);

                var diff = this.Source.TextStart - lastRange.InitialEnd;
                // A gap of zero or less starts the search right at the previous link's current
                // end.
                var start = diff > 0 ? lastRange.CurrentEnd + diff : lastRange.CurrentEnd;
                foundRng = shapeRng.Find(text, start - 1, MsoTriState.msoFalse, MsoTriState.msoFalse);
                if (foundRng == null) { return; }

                this.Source.FetchDetailsFromTextRange(foundRng, true);

                return;
            }
            catch { return; }
            finally
            {
                if (shapeRng != null) { Marshal.ReleaseComObject(shapeRng); }
                if (foundRng != null) { Marshal.ReleaseComObject(foundRng); }
            }
        }
        
        internal Hyperlink GetHyperlink()
        {
            return PPUtil.GetHyperlinkFromTextRange(this.Source);
        }
        
        /// <summary>
        /// Exceptions from the lookup or the deletion are swallowed. The interop object is released
        /// either way.
        /// </summary>
        internal void Delete()
        {
            if (!this.IsValid) { return; }
            Microsoft.Office.Interop.PowerPoint.Hyperlink l = this.GetHyperlink();
            try
            {
                if (l != null) { l.Delete(); }
                return;
            }
            catch { return; } finally { if (l != null) { Marshal.ReleaseComObject(l); } }
        }
    }
}
