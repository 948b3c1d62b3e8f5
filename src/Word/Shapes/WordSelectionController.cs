/*
 * Tracks whether the Word selection holds linked content and turns that selection into updatable
 * items. RefreshWordSelection caches the answer in IsLinked, which GetUpdateablesFromSelection
 * checks before any COM work, so selection-based actions find nothing until the cache is
 * refreshed. GetUpdateablesFromRange picks pictures, fields or both by selection type. GoToSource
 * uses the result to jump to a single link's source in Excel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Errors;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.Common.UX;

namespace IxreLio.Word.Shapes
{
    static partial class WordSelectionController
    {
        /// <summary>
        /// Stays false until RefreshWordSelection first runs.
        /// </summary>
        internal static bool IsLinked { get; private set; } = false;

        internal static void RefreshWordSelection()
        {
            IsLinked = IsSelectionLinked();
        }

        internal static void GoToSource()
        {
            // If no Excel application can be obtained, the user is told Excel is closed and
            // nothing else happens. An instance reported as newly created is released on exit.
            var app = ExcelUtil.GetExcelApp(out bool createdNew);
            if (app == null)
            {
                Notifications.ShowKnownError(KnownError.ExcelClosed);
                return;
            }
            try
            {
                UpdateablesList selectedField = GetUpdateablesFromSelection(onlyOneLink: true);
                // Exactly one item is required; null, empty and multiple results each show their
                // own error.
                if (selectedField == null || selectedField.Count <= 0)
                {
                    Notifications.ShowKnownError(KnownError.ErrorOnLinkExtraction);
                    return;
                }
                else if (selectedField.Count > 1)
                {
                    Notifications.ShowKnownError(KnownError.MultipleLinksSelected);
                    return;
                }

                // The link's workbook must be open before the jump.
                if (!selectedField[0].Link.FileIsOpen)
                {
                    Notifications.ShowKnownError(KnownError.LinkNotOpen);
                    return;
                }

                selectedField[0].Link.GoToSource();
            }
            finally
            {
                if (app != null && createdNew) { System.Runtime.InteropServices.Marshal.ReleaseComObject(app); }
            }
        }

        /// <summary>
        /// Returns null when the cached flag is false, when no document or selection exists, or
        /// when an exception is logged. Errors reach the user only if showError is set.
        /// </summary>
        internal static UpdateablesList GetUpdateablesFromSelection(
            UpdateMode mode = UpdateMode.All, bool showError = false, bool onlyOneLink = false)
        {
            if (!IsLinked) { return null; }

            // The selection type reported here decides below whether shapes or fields are
            // searched.
            Selection sel = WordUtil.GetSelection(out WdSelectionType type);
            Document d = WordUtil.GetDocument();

            Shape s = null; InlineShape iS = null; Range r = null;
            try
            {
                if (d == null)
                {
                    if (showError)
                    {
                        Notifications.ShowKnownError(KnownError.NoActiveWordDocument);
                    }
                    return null;
                }
                if (sel == null)
                {
                    if (showError)
                    {
                        Notifications.ShowKnownError(KnownError.NoSelection);
                    }
                    return null;
                }
                var result = new UpdateablesList(mode);

                r = sel.Range;
                result.AddRange(GetUpdateablesFromRange(r, d, onlyOneLink, type));

                return result;
            }
            catch (Exception ex)
            {
                Common.Errors.ErrorLogger.LogError(ex, MethodSource.Word, showError);
            }
            finally
            {
                if (sel != null) { Marshal.ReleaseComObject(sel); }
                if (d != null) { Marshal.ReleaseComObject(d); }
                if (s != null) { Marshal.ReleaseComObject(s); }
                if (iS != null) { Marshal.ReleaseComObject(iS); }
                if (r != null) { Marshal.ReleaseComObject(r); }
            }
            return null;
        }

        private static UpdateablesList GetUpdateablesFromRange(Range r, Document d,
            bool onlyFirstLink, WdSelectionType type = WdSelectionType.wdSelectionNormal)
        {
            // Each call builds an update-all list; the mode chosen by the caller lives on the
            // outer list.
            var result = new UpdateablesList(UpdateMode.All);
            int rStart = r.Start; int rEnd = r.End;

            Range sRange = null;
            try
            {
                // A second range over the same positions, fetched by document name, is used for
                // pictures, while r itself goes to the field search.
                sRange = WordUtil.GetRange(rStart, rEnd, d.Name);
                switch (type)
                {
                    // A selected shape yields only pictures; fields are not scanned.
                    case WdSelectionType.wdSelectionShape:
                    case WdSelectionType.wdSelectionInlineShape:
                        result.AddRange(ShapeController.GetPictures(sRange));
                        break;
                    default:
                        result.AddRange(FieldController.GetFields(r, d, selectionOnly: true, firstOnly: onlyFirstLink));

                        // Text selections always search fields but look for pictures only when the
                        // selection is not collapsed; for example, a bare cursor at 42 to 42 finds
                        // fields only.
                        if (rStart != rEnd)
                        {
                            result.AddRange(ShapeController.GetPictures(sRange));
                        }
                        break;
                }
            }
            finally
            {
                if (sRange != null) { Marshal.ReleaseComObject(sRange); }
            }

            return result;
        }
    }
}
