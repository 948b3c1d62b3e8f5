/*
 * Tracks the current PowerPoint selection and whether it carries Excel links, and turns it into a
 * list of updateable links. RefreshSelection rebuilds Current and IsLinked. Exists,
 * IsInsideTableCell, GoToSource and GetLinksFromSelection then read that state, so
 * GetLinksFromSelection depends on Current having been set first. Fast mode returns links only for
 * shapes without a text frame, while full mode also reads tables and text hyperlinks. When the
 * presentation is flagged final, refreshing leaves Current null.
 */
using System.Runtime.InteropServices;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using IxreLio.PowerPoint.Finalize;
using IxreLio.PowerPoint.Shapes;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using ExcelInterop = Microsoft.Office.Interop.Excel;
using PPInterop = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.Selection
{
    static class PPSelectionController
    {
        /// <summary>
        /// Null until RefreshSelection runs on a non-final presentation; it is set only inside this
        /// class.
        /// </summary>
        internal static PPSelection Current { get; private set; }

        internal static bool IsLinked { get; private set; }

        internal static bool Exists
        {
            get
            {
                // A selection whose type is none counts as absent even when the wrapper object
                // exists.
                return Current != null && Current.Type != PPInterop.PpSelectionType.ppSelectionNone;
            }
        }

        internal static bool IsInsideTableCell
        {
            get
            {
                return Exists && Current.IsInsideTable;
            }
        }

        /// <summary>
        /// Both values are cleared first, so any early return leaves IsLinked false. On a final
        /// file Current also stays null and Exists reports false.
        /// </summary>
        internal static void RefreshSelection()
        {
            IsLinked = false;
            Current = null;
            if (FinalizeController.IsCurrentFileFinal()) { return; }

            PPSelection selection = new PPSelection(true);
            if (Current != null && Current.IsIdentical(selection)) { return; }

            Current = selection;
            // A selection spanning several table cells is kept as Current but never counts as
            // linked.
            if (!Exists || Current.IsMultipleTableCells) { return; }

            // A valid link ID on the selection settles the question without building any
            // updateables.
            if (ExcelLinkUtil.IsValidLink(Current.Selection?.LinkID))
            {
                IsLinked = true;
                return;
            }

            // A fast fetch yields a list only for a shape without a text frame, holding one
            // Updateable that wraps the selection. Text, tables and other types give null, which
            // leaves IsLinked false.
            var updateables = GetLinksFromSelection(true);
            IsLinked = updateables != null && updateables.Count > 0 && updateables[0] != null && updateables[0].HasValidLinks;
        }

        internal static bool GetErrorFromSelection()
        {
            if (!Exists)
            {
                Notifications.ShowKnownError(KnownError.NoSelection, KnownTitle.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes the selection first so the checks see the current state. An Excel application
        /// must be obtainable, and exactly one updateable whose source file is open is required
        /// before jumping to the source item.
        /// </summary>
        internal static void GoToSource()
        {
            RefreshSelection();
            bool createdNew = false;
            // createdNew decides whether the finally block below releases app.
            ExcelInterop._Application app = ExcelUtil.GetExcelApp(out createdNew);
            if (app == null)
            {
                Notifications.ShowKnownError(KnownError.ExcelClosed, KnownTitle.None);
                return;
            }

            try
            {
                if (!GetErrorFromSelection()) { return; }

                UpdateablesList updateables = GetLinksFromSelection(false);
                if (updateables == null || updateables.Count <= 0)
                {
                    Notifications.ShowKnownError(KnownError.ErrorOnLinkExtraction, KnownTitle.None);
                    return;
                }
                else if (updateables.Count > 1)
                {
                    Notifications.ShowKnownError(KnownError.MultipleLinksSelected, KnownTitle.None);
                    return;
                }
                else if (updateables[0].Link == null || !updateables[0].Link.FileIsOpen)
                {
                    Notifications.ShowKnownError(KnownError.LinkNotOpen, KnownTitle.None);
                    return;
                }

                updateables[0].Link.GoToSource(SourceType.Item, true);
            }
            finally
            {
                if (app != null && createdNew) { Marshal.ReleaseComObject(app); }
            }
        }

        /// <summary>
        /// In full mode, one FastHyperlinks helper is built over the selected text span and
        /// dimensions and is shared by the table and text paths. Fast mode skips the helper and all
        /// table and text parsing.
        /// </summary>
        internal static UpdateablesList GetLinksFromSelection(bool fastFetch = false)
        {
            if (Current == null) { return null; }
            if (Current.IsEmpty) { return null; }

            // Slide, shape and presentation are fetched before the type switch, and the outer
            // finally releases all three whichever branch returns.
            PPInterop.Slide s = PPUtil.GetSlide(Current);
            PPInterop.Shape shape = PPUtil.GetShape(Current);
            PPInterop.Presentation p = PPUtil.GetPresentation(Current?.Selection?.PresentationName);
            var fastHl = fastFetch ? null : new FastHyperlinks(s, p, Current.Selection.TextStart, Current.Selection.TextEnd, Current.Selection.Dimensions, true, null);
            try
            {
                switch (Current.Type)
                {
                    case PPInterop.PpSelectionType.ppSelectionShapes:
                        if (!Current.HasShape) { return null; }
                        if (shape == null) { return null; }

                        PPInterop.TextRange t = null;
                        try
                        {
                            // Example: a selected picture (no table, no text frame) returns one
                            // Updateable for the whole selection in both modes, while a text box
                            // in fast mode returns null.
                            if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                            { return fastFetch ? null : TableController.GetUpdateablesFromTable(shape, s, p, Current.Selection.ShapeID, fastHl, null); }
                            else if (shape.HasTextFrame != Microsoft.Office.Core.MsoTriState.msoTrue)
                            { return new UpdateablesList(UpdateMode.All) { new Updateable(Current.Selection) }; }
                            else
                            {
                                if (fastFetch) { return null; }
                                // The text range is fetched only to confirm that the shape yields
                                // text before its hyperlinks are read; the inner finally releases
                                // it.
                                t = PPUtil.GetTextRangeFromShape(shape);
                                if (t == null) { return null; }
                                return HyperlinkController.GetLinks(Current.Selection, s, fastHl, false);
                            }
                        }
                        finally
                        {
                            if (t != null) { Marshal.ReleaseComObject(t); }
                        }

                    case PPInterop.PpSelectionType.ppSelectionText:
                        if (fastFetch) { return null; }
                        return HyperlinkController.GetLinks(Current.Selection, s, fastHl, false);
                }
            }
            finally
            {
                if (s != null) { Marshal.ReleaseComObject(s); }
                if (shape != null) { Marshal.ReleaseComObject(shape); }
                if (p != null) { Marshal.ReleaseComObject(p); }
            }

            // Reached for selection types other than shapes and text, such as slides.
            return null;
        }
    }
}
