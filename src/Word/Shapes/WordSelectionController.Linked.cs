/*
 * Decides whether the current Word selection holds a linked picture or link field and caches the
 * answer in IsLinked. Pictures are searched when the selection is a shape, an inline shape or a
 * non-empty range. Fields are searched only when the selection is neither kind of shape. Any error
 * counts as not linked, and the selection, its range and the document are released in all cases.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Util;

namespace IxreLio.Word.Shapes
{
    static partial class WordSelectionController
    {
        /// <summary>
        /// Checks the Word selection itself for linked fields or pictures and sets IsLinked
        /// (SelectionController.IsSelectionLinked reads IsLinked, so it must not be called here)
        /// </summary>
        internal static bool IsSelectionLinked()
        {
            var sel = WordUtil.GetSelection(out WdSelectionType type);
            Document d = WordUtil.GetDocument();
            Range r = null;
            bool linked = false;
            try
            {
                if (sel != null && d != null)
                {
                    r = sel.Range;
                    // An insertion point skips the picture search: a text selection with Start 10
                    // and End 10 gives false here.
                    bool hasPictures = type == WdSelectionType.wdSelectionShape || type == WdSelectionType.wdSelectionInlineShape || r.Start != r.End;
                    linked = (hasPictures && ShapeController.HasLinkedPicture(r))
                        || (type != WdSelectionType.wdSelectionShape && type != WdSelectionType.wdSelectionInlineShape && FieldController.DoesSelectionContainLinkFields(r, d));
                }
            }
            catch
            {
                linked = false;
            }
            finally
            {
                if (r != null) { Marshal.ReleaseComObject(r); }
                if (sel != null) { Marshal.ReleaseComObject(sel); }
                if (d != null) { Marshal.ReleaseComObject(d); }
            }
            IsLinked = linked;
            return linked;
        }
    }
}
