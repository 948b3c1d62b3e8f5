/*
 * Reads PowerPoint's current selection once, at construction, and turns its first selected shape
 * into a PPItem that outlives the COM objects. The selection type is stored before any other read,
 * so IsEmpty and the other properties can still answer when building the item stops early or
 * fails. Every COM object taken in the constructor, including the active slide and presentation,
 * is released in its finally block. IsIdentical compares two such snapshots by the name parsed
 * from their link IDs.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using PPU = IxreLio.Common.Util.PPUtil;

namespace IxreLio.PowerPoint.Selection
{
    class PPSelection
    {
        public PPItem Selection { get; private set; }

        public bool IsEmpty
        {
            get
            {
                // A shapes selection counts as non-empty only for a Shape item, and the
                // constructor gives a shape that holds text a Text item, so such a selection
                // reports empty. Any other selection type, such as slides, also counts as empty.
                switch (Type)
                {
                    case PpSelectionType.ppSelectionNone:
                        { return true; }
                    case PpSelectionType.ppSelectionShapes:
                        { return !HasShape; }
                    case PpSelectionType.ppSelectionText:
                        { return !HasTextRange; }
                    default:
                        { return true; }
                }
            }
        }

        public bool HasShape => Selection?.Type == PPItemType.Shape;
        public bool HasTextRange => Selection?.Type == PPItemType.Text;
        public PpSelectionType Type { get; private set; }
        public bool IsInsideTable => Selection?.IsInTable ?? false;
        /// <summary>
        /// True for an item that FetchTableDetails marked as being in a table but that is of type
        /// Shape rather than Text.
        /// </summary>
        public bool IsMultipleTableCells => IsInsideTable && !HasTextRange;

        public PPSelection(bool fastCheck = true)
        {
            Selection = null;
            Microsoft.Office.Interop.PowerPoint.Selection myPPSelection = PPUtil.GetCurrentSelection();
            Slide activeSlide = PPUtil.GetSlide(); 
            Presentation activePresentation = PPUtil.GetPresentation(); 
            
            Shape ppSelectedShape = null;
            ShapeRange ppSelectedShapeRange = null;
            TextFrame ppSelectedTextFrame = null;
            TextRange ppSelectedRange = null;

            try
            {

                if (myPPSelection == null)
                {
                    return;
                }
                Type = myPPSelection.Type;

                if (Type == PpSelectionType.ppSelectionNone)
                {
                    return;
                }
                else
                {
                    ppSelectedShapeRange = myPPSelection.ShapeRange;
                    if (ppSelectedShapeRange == null || ppSelectedShapeRange.Count <= 0)
                    {
                        return;
                    }

                    // COM collections are 1-based, and only the first shape of a multi-shape
                    // selection is examined.
                    ppSelectedShape = ppSelectedShapeRange[1];

                    if (myPPSelection.Type == PpSelectionType.ppSelectionShapes)
                    {
                        // A shape without a text frame becomes a Shape item; a frame without text
                        // leaves Selection null.
                        if (ppSelectedShape.HasTextFrame != MsoTriState.msoTrue)
                        {
                            Selection = new PPItem(ppSelectedShape, activeSlide, activePresentation);
                            return;
                        }

                        ppSelectedTextFrame = ppSelectedShape.TextFrame;

                        if (ppSelectedTextFrame.HasText != MsoTriState.msoTrue)
                        {
                            return;
                        }
                        ppSelectedRange = ppSelectedTextFrame.TextRange;
                        if (ppSelectedRange == null)
                        {
                            return;
                        }

                        // The whole frame's text range is used, so the item spans all the text of
                        // the shape.
                        Selection = new PPItem(ppSelectedRange, ppSelectedShape, activeSlide, activePresentation);
                    }
                    else
                    {
                        // Every other non-empty selection type is treated as text and uses the
                        // selection's own range, while the first shape is still passed in for
                        // shape details and table cell detection.
                        ppSelectedRange = myPPSelection.TextRange;

                        if (ppSelectedRange == null)
                        {
                            return;
                        }

                        Selection = new PPItem(ppSelectedRange, ppSelectedShape, activeSlide, activePresentation);
                    }
                }
            }
            catch (System.Exception)
            {
                // Selection is assigned only as the last step of each path, so any failure returns
                // with it still null.
                return;
            }
            finally
            {
                if (myPPSelection != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myPPSelection);
                if (ppSelectedShape != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ppSelectedShape);
                if (ppSelectedShapeRange != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ppSelectedShapeRange);
                if (ppSelectedTextFrame != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ppSelectedTextFrame);
                if (ppSelectedRange != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ppSelectedRange);
                // The slide and presentation are released here as well, so PPItem must copy
                // everything it needs while it is being constructed.
                if (activeSlide != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(activeSlide);
                if (activePresentation != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(activePresentation);
            }
        }

        /// <summary>
        /// Compare the link name of the current selection to another, return true if they are identical, false otherwise.
        /// </summary>
        /// <param name="nextSelection"></param>
        /// <returns></returns>
        internal bool IsIdentical(PPSelection nextSelection)
        {
            // Both selections need a non-empty LinkID, so two selections of the same unlinked
            // shape still compare as not identical.
            if (nextSelection == null)
                return false;

            if (Selection == null || nextSelection.Selection == null)
                return false;

            if (string.IsNullOrEmpty(Selection.LinkID))
                return false;

            if (string.IsNullOrEmpty(nextSelection.Selection.LinkID))
                return false;

            // Only the names parsed by ExcelLink are compared, so link IDs that differ elsewhere
            // but share a name count as identical.
            ExcelLink curSel = new ExcelLink(Selection.LinkID);
            ExcelLink other = new ExcelLink(nextSelection.Selection.LinkID);

            return curSel.Name.Equals(other.Name);
        }
    }
}
