/*
 * Copies chosen worksheets of an open workbook into a new workbook as a static hard copy. The copy
 * carries values without formulas, formats, tab colors, and row and column sizes, drops hidden
 * rows and columns, and pastes charts and pictures as bitmaps. ExportHardCopy lists visible sheets
 * via GetVisibleSheets and passes them, with the workbook name, to a task pane. CreateHardCopy
 * takes a selection and a name, suspends Excel's screen updating, alerts, link prompts and events,
 * adds a workbook and runs ExportSheets, which calls per-sheet helpers in an order set by the
 * sheet's AutoFilter mode. Theme colors are retried per sheet until one attempt succeeds.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using static IxreLio.Common.Util.COMUtil;
using static IxreLio.Common.Util.ExcelUtil;
using Shape = Microsoft.Office.Interop.Excel.Shape;
using Shapes = Microsoft.Office.Interop.Excel.Shapes;

namespace IxreLio.Excel.Export
{
    /// <summary>
    /// Holds no fields and every method is static, so state carried between calls lives in Excel
    /// itself: the application settings CreateHardCopy switches off, the clipboard used by
    /// CopyCells and CopyChartsAsImages, and the active sheet and selection.
    /// </summary>
    internal static class HardCopyController
    {
        /// <summary>
        /// Entry point for offering the export choice. It resolves the workbook via GetWorkbook and
        /// reports a known error when none is open or when it has no worksheets. Otherwise it fills
        /// the hard-copy task pane with the visible sheets. The early returns sit inside the try,
        /// so the finally block still releases the workbook wrapper whenever one was obtained.
        /// </summary>
        internal static void ExportHardCopy()
        {
            Workbook wb = GetWorkbook();
            try
            {
                if (wb == null)
                {
                    Notifications.ShowKnownError(KnownError.NoWorkbookOpen);
                    return;
                }
                // GetVisibleSheets returns null only when the Worksheets collection is missing or
                // empty. A workbook whose sheets are all hidden yields an empty list, passes this
                // check and opens the pane with no items.
                List<HardCopySheet> sheets = GetVisibleSheets(wb);
                if (sheets == null)
                {
                    Notifications.ShowKnownError(KnownError.HardCopyCannotBeGeneratedFromThisWorkbook);
                    return;
                }
                // The callback captures sheets and wb and reads wb.Name, while the finally block
                // below releases wb once WithTaskPane returns.
                TaskPaneController.WithTaskPane<HardCopyPane>(ThisAddIn.Instance.HardCopyPane, p =>
                {
                    if (p == null)
                    {
                        return;
                    }
                    // The pane receives plain HardCopySheet items and the workbook's name rather
                    // than the workbook object. CreateHardCopy accepts the same kind of data, a
                    // list of HardCopySheet and a name, and looks the workbook up again through
                    // GetWorkbook(wbName).
                    p.SetHardCopyItems(sheets, wb.Name);
                    p.Show();
                }, false, false, null);
            }
            finally
            {
                if (wb != null)
                {
                    // Releases only the runtime callable wrapper; the workbook itself stays open
                    // in Excel.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                }
            }
        }

        /// <summary>
        /// Builds the hard copy. It resolves Excel and the source workbook by name, then adds a
        /// fresh workbook whose default first sheet serves as a placeholder. The selected sheets
        /// are exported after that placeholder, which is then deleted. Excel settings are switched
        /// off for the run and set back on in the finally block. The closing message appears only
        /// when the try block finishes without returning early or throwing.
        /// </summary>
        internal static void CreateHardCopy(List<HardCopySheet> selection, string wbName, bool maintainCellLocation)
        {
            // The out flag says whether this method owns the application wrapper; the finally
            // block releases excel only when release is true. When excel is null the method
            // returns at once, without any message.
            _Application excel = GetExcelApp(out bool release);
            Workbook from = GetWorkbook(wbName);
            if (excel == null)
            {
                return;
            }
            // A name that no longer resolves, for example a workbook closed or renamed since the
            // name was taken, ends here with a known error. This happens before any Excel setting
            // has been changed.
            if (from == null)
            {
                Notifications.ShowKnownError(KnownError.HardCopyCannotBeGeneratedFromThisWorkbook);
                return;
            }
            // The progress form is shown before the work begins and closed in the finally block.
            // The using statement then disposes it, including when an exception leaves the method.
            using (ProgressForm progress = new ProgressForm(true, false, false))
            {
                progress.Show();
                // These wrappers are declared outside the try so the finally block can release
                // whichever of them were obtained before a return or an exception.
                Workbooks wbs = null;
                Workbook to = null;
                Sheets sheets = null;
                Worksheet export = null;
                bool themesExported;
                try
                {
                    // Turning these off keeps Excel from redrawing, prompting about links or
                    // alerts, and running event handlers while sheets are added, pasted into and
                    // deleted. With DisplayAlerts false, the placeholder sheet can be deleted
                    // without a confirmation dialog. The finally block sets all four back to true.
                    excel.ScreenUpdating = false;
                    excel.AskToUpdateLinks = false;
                    excel.DisplayAlerts = false;
                    excel.EnableEvents = false;
                    wbs = excel.Workbooks;
                    // Returns inside this try still pass through the finally block, so settings
                    // are restored and the progress form closed, but no message is shown.
                    if (wbs == null)
                    {
                        return;
                    }
                    progress.SetProgress("Creating export file...", 32, 100);
                    // Workbooks.Add creates a workbook with Excel's default sheets; the first of
                    // them becomes the placeholder export below. A null result returns through the
                    // finally block without a message.
                    to = wbs.Add();
                    if (to == null)
                    {
                        return;
                    }
                    sheets = to.Worksheets;
                    if (sheets == null)
                    {
                        Notifications.ShowError(
                            "Export could not be created. Please try again.");
                        return;
                    }
                    // The placeholder gives ExportSheets a last sheet to add after, so exported
                    // sheets are appended in order behind it. It is deleted once exporting is
                    // done.
                    export = (Worksheet)sheets[1];
                    // RENAME FIRST SHEET
                    try
                    {
                        // Renaming frees the placeholder's default name. A source sheet with that
                        // same name can then take it when ExportSheets renames each new sheet,
                        // since sheet names in one workbook must be unique. If this rename fails,
                        // it is ignored.
                        export.Name = "HCFE_SHEET1";
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    // themesExported stays false when no selected sheet got as far as the theme
                    // step or when every attempt failed. An exception that ExportSheets lets out,
                    // such as one from building its name lookup, skips the rest of this block and
                    // the closing message.
                    ExportSheets(from, to, sheets, selection, progress, maintainCellLocation, out themesExported);
                    // A theme failure only informs the user; the sheets already exported stay in
                    // the new workbook.
                    if (!themesExported)
                    {
                        Notifications.ShowInformation(
                            "Themes could not be exported. Hard Copy will still be created.\n\nThe reason is most likely a locked file. Please unlock your file and try again.\n\nif you do not require themes, you can use the generated export.");
                    }
                    try
                    {
                        // Removing the placeholder leaves only exported sheets. Excel refuses to
                        // delete a workbook's only sheet, so when nothing was exported this
                        // throws, the placeholder stays, and the empty catch accepts it.
                        export?.Delete();
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                }
                finally
                {
                    // The wrappers are released however the try block ended. The new workbook
                    // itself stays open and unsaved, which the closing message asks the user to
                    // deal with.
                    if (to != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(to);
                    }
                    if (sheets != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sheets);
                    }
                    if (wbs != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(wbs);
                    }
                    if (export != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(export);
                    }
                    // from is non-null here, because the null case returned before the try began.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(from);
                    if (excel != null)
                    {
                        try
                        {
                            // The four settings are set to true rather than to the values they had
                            // before the run. A failure here is ignored so that releasing excel
                            // and closing the progress form still happen.
                            excel.EnableEvents = true;
                            excel.ScreenUpdating = true;
                            excel.AskToUpdateLinks = true;
                            excel.DisplayAlerts = true;
                        }
                        catch
                        {
                            // DO NOTHING
                        }
                        if (release)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                        }
                    }
                    // Closes the form on every path through the try, including early returns and
                    // exceptions.
                    progress.Close();
                }
                // Reached only when the try block completed without a return or an exception. A
                // return inside the try exits right after the finally block, and an exception
                // propagates past this line.
                Notifications.ShowInformation(
                    "Hard Copy created. Make sure to save the export.");
            }
        }

        /// <summary>
        /// Walks every worksheet of the source workbook in its own order and exports those whose
        /// names are in the selection, so the new workbook follows source order rather than
        /// selection order. For each match it appends a sheet after the current last one and names
        /// it like the source. It copies values, then runs formatting and hidden-item removal in an
        /// order set by AutoFilter mode, optionally reinserts hidden items, and selects A1. An
        /// exception abandons only the rest of that sheet.
        /// </summary>
        private static void ExportSheets(Workbook fromWb, Workbook toWb, Sheets targetSheets, List<HardCopySheet> selection, ProgressForm progress, bool maintainCellLocation, out bool themesExported)
        {
            themesExported = false;
            // Selection is keyed by WorksheetName with the default, case-sensitive string
            // comparer. A duplicate or null name throws here, before the try, and the exception
            // leaves ExportSheets.
            Dictionary<string, HardCopySheet> selectedByName = selection.ToDictionary(s => s.WorksheetName);
            Sheets fromWbWorksheets = null;
            try
            {
                if (targetSheets == null)
                {
                    return;
                }
                fromWbWorksheets = fromWb.Worksheets;
                if (fromWbWorksheets == null)
                {
                    return;
                }
                // Count is read once; the loop adds sheets only to the target workbook, never to
                // the source, so it stays valid.
                int fromWbSheetCount = fromWbWorksheets.Count;
                int step = 0;
                // Each exported sheet advances step six times: the theme attempt or its plain
                // tick, values, formatting, hidden columns, hidden rows and charts. Reinsertion
                // adds one more when maintainCellLocation is set. For example, three selected
                // sheets with maintainCellLocation give steps = 3 * 7 = 21. Selected names missing
                // from the source, and sheets abandoned midway, still count toward steps, so the
                // bar can stop short of the end.
                int stepCount = 6 + (maintainCellLocation ? 1 : 0);
                int steps = selectedByName.Count * stepCount;
                string progressTextStart = "Removing sensitive data of sheet";
                // COM collections are 1-based, so the loop runs from 1 to the count inclusive.
                for (int i = 1; i <= fromWbSheetCount; i++)
                {
                    Worksheet from = null;
                    Worksheet lastSheet = null;
                    Worksheet export = null;
                    try
                    {
                        from = (Worksheet)fromWbWorksheets[i];
                        if (from == null)
                        {
                            continue;
                        }
                        // Unselected sheets are skipped before anything is added to the target, so
                        // they cost no steps.
                        if (!selectedByName.ContainsKey(from.Name))
                        {
                            continue;
                        }
                        // The current last sheet is read on each pass, and every new sheet is
                        // added after it, so exported sheets line up behind the placeholder in
                        // source order. Example: the placeholder plus one exported sheet gives a
                        // count of 2, so the next sheet goes after the exported one.
                        lastSheet = (Worksheet)targetSheets[targetSheets.Count];
                        export = (Worksheet)targetSheets.Add(After: lastSheet);
                        if (export == null)
                        {
                            continue;
                        }
                        // RENAME IMMEDIATELY
                        try
                        {
                            // When the name cannot be taken, the sheet keeps the default name
                            // Excel gave it, and the rest of the export still runs.
                            export.Name = from.Name;
                        }
                        catch
                        {
                            // DO NOTHING
                        }
                        // CHECK THEMES ONLY IF MOST LIKELY SUCCEED - BEST EFFORT
                        if (!themesExported)
                        {
                            progress.SetTitle("Exporting themes...");
                            progress.SetProgress(
                                "Attempting to export color themes...", ++step, steps);
                            // Writes colors into the new workbook's theme by temporarily changing
                            // a cell on the source sheet and restoring it afterwards, through
                            // ExportThemeColorsFromWorksheet and CopyThemeColor.
                            themesExported = ExportThemeColorsFromWorksheet(fromWb, toWb, from);
                            progress.SetTitle("Exporting sheets...");
                        }
                        else
                        {
                            progress.SetProgress(++step);
                        }
                        // Row and column extents come from GetLastCellNumberWithFallback searching
                        // formulas. Both values bound the block, starting at A1, that is copied
                        // for values and formats.
                        int rows = GetLastCellNumberWithFallback(from,
                                                                 LastCellType.Row,
                                                                 LookWhere: XlFindLookIn.xlFormulas);
                        int cols = GetLastCellNumberWithFallback(from,
                                                                 LastCellType.Column,
                                                                 LookWhere: Microsoft.Office.Interop.Excel.XlFindLookIn.xlFormulas);
                        // A negative extent means the lookup failed. The sheet was already added
                        // and named, so the target keeps an empty sheet under that name.
                        if (rows < 0
                            || cols < 0)
                        {
                            continue;
                        }
                        // MANDATORY TO COPY FIRST CONTENT VALUES OF SHEET
                        // ALWAYS AS VALUES, OTHERWISE IF CONTENT IS TOO LARGE AND A PIVOT FORMULA
                        // AN EXPORTER WILL (RANDOMLY) ERROR INSTEAD OF JUST COPYING VALUES
                        progress.SetProgress(
                            "Exporting sheet '" + from.Name + "'...", ++step, steps);
                        // Values for the block from A1 to (rows, cols) are copied in one read and
                        // one write, so formulas reach the target only as their results.
                        CopyValues(from, export, rows, cols);
                        // FILTERS, ETC,... MUST BE CONDITIONAL WHAT TO START WITH
                        bool isFilterMode = from.AutoFilterMode;
                        // Both lists start empty. removeHiddenAndCopyCharts replaces them with the
                        // source indices that ProcessRowsAndColumns deleted, columns into
                        // deletedCols and rows into deletedRows.
                        List<int> deletedRows = new List<int>();
                        List<int> deletedCols = new List<int>();
                        // The lambdas close over step, export, from, rows, cols and the two lists.
                        // Whichever runs first advances the same counter, and the reinsertion step
                        // sees the lists they assigned.
                        Action copyFormatting = () =>
                        {
                            progress.SetProgress(
                                "Exporting formatting of sheet '" + from.Name + "'...", ++step, steps);
                            // Passing true makes CopyFormats size the target block from export's
                            // own last row and column instead of rows and cols. This matters when
                            // rows or columns were already deleted from export.
                            CopyFormats(from, export, rows, cols, true);
                            CopyTabColor(from, export);
                        };
                        // Columns are processed before rows. Each call deletes hidden items from
                        // export, copies widths or heights for the rest, and returns the deleted
                        // source indices.
                        Action removeHiddenAndCopyCharts = () =>
                        {
                            string progressText = progressTextStart + " '" + from.Name + "'";
                            progress.SetProgress(progressText + ", Step 1 of 2...", ++step, steps);
                            deletedCols = ProcessRowsAndColumns(export, from, true, progress,
                                                                progressText + ", Step 1 of 2");
                            progress.SetProgress(progressText + ", Step 2 of 2...", ++step, steps);
                            deletedRows = ProcessRowsAndColumns(export, from, false, progress,
                                                                progressText + ", Step 2 of 2");
                            progress.SetProgress(
                                "Exporting charts of sheet '" + from.Name + "'...", ++step, steps);
                            CopyChartsAsImages(from, export);
                        };
                        // In filter mode the hidden rows and columns are removed before formats
                        // are pasted. Otherwise formats are pasted first, while export still has
                        // the source's full row and column layout, and the deletions then take the
                        // formats of hidden items with them.
                        if (isFilterMode)
                        {
                            removeHiddenAndCopyCharts.Invoke();
                            copyFormatting.Invoke();
                        }
                        else
                        {
                            copyFormatting.Invoke();
                            removeHiddenAndCopyCharts.Invoke();
                        }
                        // Puts back a blank, hidden column or row at each deleted source index, so
                        // every remaining cell returns to its source address. Columns go first,
                        // then rows, each in ascending order. Example: hidden columns 2 and 4
                        // leave source column 5 at export column 3; inserting at 2 moves it to 4,
                        // and inserting at 4 moves it back to 5.
                        if (maintainCellLocation)
                        {
                            progress.SetProgress(
                                "Exporting formatting of sheet '" + from.Name + "'...", ++step, steps);
                            InsertHiddenRanges(export, deletedCols, true, progress);
                            InsertHiddenRanges(export, deletedRows, false, progress);
                        }
                        // Leaves A1 selected on the exported sheet; a failure here, like any other
                        // on this sheet, lands in the empty catch below.
                        SelectFirstCell(export);
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        // Releases the source sheet and the sheet used as insertion anchor for
                        // this pass; fromWbWorksheets is released once, after the loop.
                        if (from != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(from);
                        }
                        if (lastSheet != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(lastSheet);
                        }
                    }
                }
            }
            finally
            {
                if (fromWbWorksheets != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromWbWorksheets);
                }
            }
        }

        /// <summary>
        /// Inserts one blank, hidden row or column at each index in indices, in list order, on
        /// export. ExportSheets passes the ascending source positions returned by
        /// ProcessRowsAndColumns, so each insertion lands where the source had a hidden item. Each
        /// index is handled in its own try, so a failure on one does not stop the later ones.
        /// </summary>
        private static void InsertHiddenRanges(Worksheet export, List<int> indices, bool isCols, ProgressForm progress)
        {
            Range cells = null;
            Range rowsOrCols = null;
            try
            {
                cells = export.Cells;
                if (cells == null)
                {
                    return;
                }
                rowsOrCols = isCols ? export.Columns : export.Rows;
                if (rowsOrCols == null)
                {
                    return;
                }
                int i = 0;
                foreach (int item in indices)
                {
                    // Updates only the label, counting from 1; the third of five indices shows
                    // "item 3 of 5".
                    progress.SetText($"Ensuring data integrity for item {++i} of {indices.Count}...");
                    Range existing = null;
                    Range target = null;
                    try
                    {
                        // Indexing the Columns or Rows collection by a number returns that whole
                        // column or row.
                        existing = (Range)rowsOrCols[item];
                        if (existing == null)
                        {
                            continue;
                        }
                        // Shifting right or down moves the current occupant of that position, and
                        // everything after it, one place on, which frees the index for the blank
                        // item.
                        existing.Insert(isCols ? XlInsertShiftDirection.xlShiftToRight : XlInsertShiftDirection.xlShiftDown);
                        // The same index now refers to the newly inserted row or column. Clear
                        // removes whatever contents and formats it took on during insertion, and
                        // hiding it keeps the visible layout equal to the source's.
                        target = (Range)rowsOrCols[item];
                        target.Clear();
                        target.Hidden = true;
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        if (existing != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(existing);
                        }
                        if (target != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(target);
                        }
                    }
                }
            }
            finally
            {
                if (cells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                }
                if (rowsOrCols != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rowsOrCols);
                }
            }
        }

        /// <summary>
        /// Selects and activates A1 of export, then releases the wrappers for the cell collection
        /// and the cell. Exceptions are not caught here and go to the caller.
        /// </summary>
        private static void SelectFirstCell(Worksheet export)
        {
            Range cells = null;
            Range cell = null;
            try
            {
                cells = export.Cells;
                if (cells == null)
                {
                    return;
                }
                cell = (Range)cells[1, 1];
                if (cell == null)
                {
                    return;
                }
                cell.Select();
                cell.Activate();
            }
            finally
            {
                if (cells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                }
                if (cell != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);
                }
            }
        }

        /// <summary>
        /// Reads the source block from A1 spanning rows by cols through GetRangeContent in values
        /// mode, then writes it into the target with SetRangeContent in the same mode. Formulas
        /// arrive as their current results.
        /// </summary>
        private static void CopyValues(Worksheet from, Worksheet to, int rows, int cols)
        {
            SetRangeContent(to, GetRangeContent(from, 1, 1, rows, cols, ContentType.Values), ContentType.Values);
        }

        /// <summary>
        /// Copies the tab color. Either Tab being null returns without change, and both wrappers
        /// are released in the finally block. An exception from the color assignment goes to the
        /// caller.
        /// </summary>
        private static void CopyTabColor(Worksheet from, Worksheet to)
        {
            Tab fromTab = null;
            Tab toTab = null;
            try
            {
                fromTab = from.Tab;
                toTab = to.Tab;
                if (fromTab == null)
                {
                    return;
                }
                if (toTab == null)
                {
                    return;
                }
                toTab.Color = fromTab.Color;
            }
            finally
            {
                if (fromTab != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromTab);
                }
                if (toTab != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toTab);
                }
            }
        }

        /// <summary>
        /// Takes dynamic arguments so the same code serves a Borders collection and a single
        /// Border, resolving each property at run time. Each property has its own try, so one the
        /// object does not support skips just that property, whether it fails in the runtime binder
        /// or in COM. The assignments run in order, so ThemeColor and TintAndShade come after Color
        /// and ColorIndex and can replace the color they set.
        /// </summary>
        private static void CopyConditionalFormatBorderStyle(dynamic from, dynamic to)
        {
            // NOT ALL PROPS MAY BE IMPLEMENTED
            try
            {
                to.LineStyle = from.LineStyle;
            }
            catch
            {
                // DO NOTHING
            }
            try
            {
                to.Color = from.Color;
            }
            catch
            {
                // DO NOTHING
            }
            try
            {
                to.ColorIndex = from.ColorIndex;
            }
            catch
            {
                // DO NOTHING
            }
            try
            {
                to.ThemeColor = from.ThemeColor;
            }
            catch
            {
                // DO NOTHING
            }
            try
            {
                to.TintAndShade = from.TintAndShade;
            }
            catch
            {
                // DO NOTHING
            }
        }

        /// <summary>
        /// Copies one border edge, chosen by index, from one Borders collection to the other. The
        /// indexers are not wrapped in a try, so an index that a collection rejects throws to the
        /// caller. Only the style copy inside CopyConditionalFormatBorderStyle is guarded per
        /// property.
        /// </summary>
        private static void CopyConditionalFormatBorder(XlBordersIndex index, Borders from, Borders to)
        {
            Border fromBorder = null;
            Border toBorder = null;
            try
            {
                fromBorder = from[index];
                toBorder = to[index];
                if (fromBorder == null)
                {
                    return;
                }
                if (toBorder == null)
                {
                    return;
                }
                CopyConditionalFormatBorderStyle(fromBorder, toBorder);
            }
            finally
            {
                if (fromBorder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromBorder);
                }
                if (toBorder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toBorder);
                }
            }
        }

        /// <summary>
        /// Copies the borders of a conditional format: first the collection-wide style, then each
        /// of the eight edges and inner lines one at a time. The arguments are dynamic, so any rule
        /// type exposing Borders can be passed. An exception from a cast or an edge lookup leaves
        /// this method after the finally block releases both collections.
        /// </summary>
        private static void CopyConditionalFormatBorders(dynamic from, dynamic to)
        {
            Borders fromCfBorders = null;
            Borders toCfBorders = null;
            try
            {
                fromCfBorders = (Borders)from.Borders;
                toCfBorders = (Borders)to.Borders;
                if (fromCfBorders == null)
                {
                    return;
                }
                if (toCfBorders == null)
                {
                    return;
                }
                // Applying the collection-wide style first sets all edges together. The per-edge
                // copies that follow then overwrite individual edges with their own values.
                CopyConditionalFormatBorderStyle(fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlEdgeLeft,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlEdgeRight,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlEdgeTop,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlEdgeBottom,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlDiagonalUp,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlDiagonalDown,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlInsideHorizontal,
                                            fromCfBorders, toCfBorders);
                CopyConditionalFormatBorder(XlBordersIndex.xlInsideVertical,
                                            fromCfBorders, toCfBorders);
            }
            finally
            {
                if (fromCfBorders != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromCfBorders);
                }
                if (toCfBorders != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toCfBorders);
                }
            }
        }

        /// <summary>
        /// Copies the fill of a conditional format one property at a time, each in its own try, so
        /// a property the source or target rule does not support is skipped and the rest still
        /// copy. A null Interior on either side ends the copy without error.
        /// </summary>
        private static void CopyConditionalFormatInterior(dynamic from, dynamic to)
        {
            Interior fromCfInterior = null;
            Interior toCfInterior = null;
            try
            {
                fromCfInterior = (Interior)from.Interior;
                toCfInterior = (Interior)to.Interior;
                if (fromCfInterior == null)
                {
                    return;
                }
                if (toCfInterior == null)
                {
                    return;
                }
                // INTERIOR CHANGE FOR DATABARS OPACITY IS NOT BY DEFAULT SET THEREFORE THROWS A COMERROR
                // SO NOT ALL PROPS MAY BE IMPLEMENTED
                try
                {
                    // Pattern comes first, then the colors. As with borders, ThemeColor and
                    // TintAndShade are assigned after Color and ColorIndex and can replace them.
                    toCfInterior.Pattern = fromCfInterior.Pattern;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.PatternColor = fromCfInterior.PatternColor;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.PatternColorIndex = fromCfInterior.PatternColorIndex;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.Color = fromCfInterior.Color;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.ColorIndex = fromCfInterior.ColorIndex;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.InvertIfNegative = fromCfInterior.InvertIfNegative;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.ThemeColor = fromCfInterior.ThemeColor;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfInterior.TintAndShade = fromCfInterior.TintAndShade;
                }
                catch
                {
                    // DO NOTHING
                }
            }
            finally
            {
                if (fromCfInterior != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromCfInterior);
                }
                if (toCfInterior != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toCfInterior);
                }
            }
        }

        /// <summary>
        /// Copies the font of a conditional format property by property, each in its own try, so
        /// unsupported properties are skipped one by one. Both Font objects are taken from the
        /// dynamic arguments and cast; a null on either side returns without copying.
        /// </summary>
        private static void CopyConditionalFormatFont(dynamic from, dynamic to)
        {
            Font fromCfFont = null;
            Font toCfFont = null;
            try
            {
                fromCfFont = (Font)from.Font;
                toCfFont = (Font)to.Font;
                if (fromCfFont == null)
                {
                    return;
                }
                if (toCfFont == null)
                {
                    return;
                }
                // SOME PROPS ARE NOT IMPLEMENTED
                try
                {
                    // FontStyle is copied before Bold and Italic, so those two, assigned next,
                    // have the final say over boldness and slant.
                    toCfFont.FontStyle = fromCfFont.FontStyle;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.OutlineFont = fromCfFont.OutlineFont;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Bold = fromCfFont.Bold;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Italic = fromCfFont.Italic;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Strikethrough = fromCfFont.Strikethrough;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Subscript = fromCfFont.Subscript;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Superscript = fromCfFont.Superscript;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Underline = fromCfFont.Underline;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.ThemeColor = fromCfFont.ThemeColor;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.ThemeFont = fromCfFont.ThemeFont;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.TintAndShade = fromCfFont.TintAndShade;
                }
                catch
                {
                    // DO NOTHING
                }
                // Here Color and ColorIndex come after ThemeColor and TintAndShade, the reverse of
                // the interior and border order. For fonts, the plain color assignments are
                // therefore applied last.
                try
                {
                    toCfFont.Color = fromCfFont.Color;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.ColorIndex = fromCfFont.ColorIndex;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Background = fromCfFont.Background;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Shadow = fromCfFont.Shadow;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Size = fromCfFont.Size;
                }
                catch
                {
                    // DO NOTHING
                }
                try
                {
                    toCfFont.Name = fromCfFont.Name;
                }
                catch
                {
                    // DO NOTHING
                }
            }
            finally
            {
                if (fromCfFont != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromCfFont);
                }
                if (toCfFont != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toCfFont);
                }
            }
        }

        /// <summary>
        /// Replaces the conditional formats of to with copies of those on from. Existing target
        /// rules are deleted first. Each source rule is then identified with COMUtil.GetType,
        /// rebuilt with the matching FormatConditions add method, given its settings property by
        /// property, and moved with ModifyAppliesToRange onto the source rule's AppliesTo range.
        /// Rule types the switch does not handle are skipped. An exception skips only the remainder
        /// of that rule.
        /// </summary>
        private static void CopyConditionalFormats(Range from, Range to, ProgressForm progress)
        {
            FormatConditions fromFcs = null;
            FormatConditions toFcs = null;
            try
            {
                fromFcs = from.FormatConditions;
                toFcs = to.FormatConditions;
                // With no source rules the method returns before clearing, so the target keeps
                // whatever rules it had.
                if (fromFcs == null
                    || fromFcs.Count <= 0)
                {
                    return;
                }
                // TARGET MUST BE EMPTY
                for (int i = toFcs.Count; i >= 1; i--)
                {
                    // Rules are fetched from the end down, which keeps indexes valid while
                    // deleting. With three rules, deleting 3, then 2, then 1 always addresses an
                    // existing item; going upward would shift later rules down and skip some.
                    dynamic cf = null;
                    try
                    {
                        // cf is dynamic because rules of different kinds come back from Item.
                        // Delete is bound at run time, and a failed delete leaves that rule in
                        // place.
                        cf = toFcs.Item(i);
                        cf.Delete();
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        // IsComObject guards the release, since ReleaseComObject throws for a
                        // value that is not a COM wrapper.
                        if (cf != null
                            && System.Runtime.InteropServices.Marshal.IsComObject(cf))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(cf);
                        }
                    }
                }
                // The source collection is not changed inside this loop, so re-reading Count on
                // each pass gives the same bound.
                for (int i = 1; i <= fromFcs.Count; i++)
                {
                    // Updates only the label, for example "Copying conditional format 2 of 5...".
                    progress.SetText($"Copying conditional format {i} of {fromFcs.Count}...");
                    object cf = null;
                    Range target = null;
                    try
                    {
                        cf = fromFcs.Item(i);
                        // Dispatches on the run-time COM type of the rule. Each case declares its
                        // own source and target wrappers, and target receives the source rule's
                        // AppliesTo range, which the outer finally releases.
                        switch (COMUtil.GetType(cf))
                        {
                            case ComType.Databar:
                                Databar sourceDb = null;
                                Databar targetDb = null;
                                DataBarBorder sourceDbBorder = null;
                                DataBarBorder targetDbBorder = null;
                                NegativeBarFormat sourceDbNbf = null;
                                NegativeBarFormat targetDbNbf = null;
                                ConditionValue sourceMax = null;
                                ConditionValue targetMax = null;
                                ConditionValue sourceMin = null;
                                ConditionValue targetMin = null;
                                try
                                {
                                    sourceDb = cf as Databar;
                                    // AddDatabar creates a data bar with default settings on the
                                    // range of toFcs. Its properties are then overwritten one
                                    // group at a time, and ModifyAppliesToRange at the end moves
                                    // it onto the source rule's range.
                                    targetDb = (Databar)toFcs.AddDatabar();
                                    target = sourceDb.AppliesTo;
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        sourceMax = sourceDb.MaxPoint;
                                        targetMax = targetDb.MaxPoint;
                                        // The end point is set through Modify, passing the
                                        // source's type and value together.
                                        targetMax.Modify(sourceMax.Type, sourceMax.Value);
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        sourceMin = sourceDb.MinPoint;
                                        targetMin = targetDb.MinPoint;
                                        targetMin.Modify(sourceMin.Type, sourceMin.Value);
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        sourceDbNbf = sourceDb.NegativeBarFormat;
                                        targetDbNbf = targetDb.NegativeBarFormat;
                                        targetDbNbf.ColorType = sourceDbNbf.ColorType;
                                        targetDbNbf.BorderColorType = sourceDbNbf.BorderColorType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        sourceDbBorder = sourceDb.BarBorder;
                                        targetDbBorder = targetDb.BarBorder;
                                        targetDbBorder.Type = sourceDbBorder.Type;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.PercentMax = sourceDb.PercentMax;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.PercentMin = sourceDb.PercentMin;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.BarFillType = sourceDb.BarFillType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.Direction = sourceDb.Direction;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.Formula = sourceDb.Formula;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.Priority = sourceDb.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.ScopeType = sourceDb.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetDb.ShowValue = sourceDb.ShowValue;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    // This call sits outside the per-property tries. If it throws,
                                    // the outer catch skips the rest, and the new data bar stays
                                    // on the range it was created for.
                                    targetDb.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceDb != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceDb);
                                    }
                                    if (targetDb != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetDb);
                                    }
                                    if (sourceDbBorder != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceDbBorder);
                                    }
                                    if (targetDbBorder != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetDbBorder);
                                    }
                                    if (sourceDbNbf != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceDbNbf);
                                    }
                                    if (targetDbNbf != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetDbNbf);
                                    }
                                    if (sourceMax != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceMax);
                                    }
                                    if (targetMax != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetMax);
                                    }
                                    if (sourceMin != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceMin);
                                    }
                                    if (targetMin != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetMin);
                                    }
                                }
                                break;
                            case ComType.AboveAverage:
                                AboveAverage sourceAa = null;
                                AboveAverage targetAa = null;
                                try
                                {
                                    sourceAa = cf as AboveAverage;
                                    // As with the data bar, the rule is created with defaults and
                                    // then takes borders, font and interior from the source
                                    // through the dynamic helpers, in that order, before its own
                                    // properties.
                                    targetAa = (AboveAverage)toFcs.AddAboveAverage();
                                    target = sourceAa.AppliesTo;
                                    CopyConditionalFormatBorders(sourceAa, targetAa);
                                    CopyConditionalFormatFont(sourceAa, targetAa);
                                    CopyConditionalFormatInterior(sourceAa, targetAa);
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetAa.Priority = sourceAa.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.ScopeType = sourceAa.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.StopIfTrue = sourceAa.StopIfTrue;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.AboveBelow = sourceAa.AboveBelow;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.NumStdDev = sourceAa.NumStdDev;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.CalcFor = sourceAa.CalcFor;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetAa.NumberFormat = sourceAa.NumberFormat;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetAa.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceAa != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceAa);
                                    }
                                    if (targetAa != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetAa);
                                    }
                                }
                                break;
                            case ComType.UniqueValues:
                                UniqueValues sourceUv = null;
                                UniqueValues targetUv = null;
                                try
                                {
                                    sourceUv = cf as UniqueValues;
                                    // Same pattern as the average rule, but the helpers run in the
                                    // order interior, font, borders.
                                    targetUv = (UniqueValues)toFcs.AddUniqueValues();
                                    target = sourceUv.AppliesTo;
                                    CopyConditionalFormatInterior(sourceUv, targetUv);
                                    CopyConditionalFormatFont(sourceUv, targetUv);
                                    CopyConditionalFormatBorders(sourceUv, targetUv);
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetUv.Priority = sourceUv.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetUv.ScopeType = sourceUv.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetUv.StopIfTrue = sourceUv.StopIfTrue;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetUv.DupeUnique = sourceUv.DupeUnique;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetUv.NumberFormat = sourceUv.NumberFormat;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetUv.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceUv != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceUv);
                                    }
                                    if (targetUv != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetUv);
                                    }
                                }
                                break;
                            case ComType.ColorScale:
                                ColorScale sourceCs = null;
                                ColorScale targetCs = null;
                                ColorScaleCriteria sourceCsc = null;
                                ColorScaleCriteria targetCsc = null;
                                try
                                {
                                    sourceCs = cf as ColorScale;
                                    // AddColorScale is passed sourceCs.Type. The criteria loop
                                    // below then copies stop by stop, and an index the target
                                    // lacks fails inside that iteration's try and is skipped.
                                    targetCs = (ColorScale)toFcs.AddColorScale(sourceCs.Type);
                                    target = sourceCs.AppliesTo;
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetCs.Priority = sourceCs.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetCs.ScopeType = sourceCs.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetCs.Formula = sourceCs.Formula;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    // COLOR SCALE CRITERIA
                                    try
                                    {
                                        sourceCsc = sourceCs.ColorScaleCriteria;
                                        targetCsc = targetCs.ColorScaleCriteria;
                                        // Criteria are matched by position, and for each stop
                                        // Value is set before Type.
                                        for (int sc = 1; sc <= sourceCsc.Count; sc++)
                                        {
                                            ColorScaleCriterion sourceCse = null;
                                            ColorScaleCriterion targetCse = null;
                                            try
                                            {
                                                sourceCse = sourceCsc[sc];
                                                targetCse = targetCsc[sc];
                                                targetCse.Value = sourceCse.Value;
                                                targetCse.Type = sourceCse.Type;
                                            }
                                            catch
                                            {
                                                // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                            }
                                            finally
                                            {
                                                if (sourceCse != null)
                                                {
                                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceCse);
                                                }
                                                if (targetCse != null)
                                                {
                                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetCse);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetCs.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceCs != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceCs);
                                    }
                                    if (targetCs != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetCs);
                                    }
                                }
                                break;
                            case ComType.Top10:
                                Top10 sourceT10 = null;
                                Top10 targetT10 = null;
                                try
                                {
                                    sourceT10 = cf as Top10;
                                    targetT10 = (Top10)toFcs.AddTop10();
                                    target = sourceT10.AppliesTo;
                                    // Same pattern as the unique-values rule: interior, font and
                                    // borders first, then the ranking properties one by one.
                                    CopyConditionalFormatInterior(sourceT10, targetT10);
                                    CopyConditionalFormatFont(sourceT10, targetT10);
                                    CopyConditionalFormatBorders(sourceT10, targetT10);
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetT10.Priority = sourceT10.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.ScopeType = sourceT10.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.StopIfTrue = sourceT10.StopIfTrue;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.TopBottom = sourceT10.TopBottom;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.Rank = sourceT10.Rank;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.Percent = sourceT10.Percent;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.CalcFor = sourceT10.CalcFor;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetT10.NumberFormat = sourceT10.NumberFormat;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetT10.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceT10 != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceT10);
                                    }
                                    if (targetT10 != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetT10);
                                    }
                                }
                                break;
                            case ComType.IconSetCondition:
                                IconSetCondition sourceIsc = null;
                                IconSetCondition targetIsc = null;
                                IconCriteria sourceIcnC = null;
                                IconCriteria targetIcnC = null;
                                try
                                {
                                    sourceIsc = cf as IconSetCondition;
                                    // The icon set rule starts with Excel's default icon set. Its
                                    // criteria are copied by position before IconSet is assigned
                                    // further down, and a position the target lacks fails in that
                                    // iteration's try and is skipped.
                                    targetIsc = (IconSetCondition)toFcs.AddIconSetCondition();
                                    target = sourceIsc.AppliesTo;
                                    // ICON CRITERIA
                                    try
                                    {
                                        sourceIcnC = sourceIsc.IconCriteria;
                                        targetIcnC = targetIsc.IconCriteria;
                                        for (int icn = 1; icn <= sourceIcnC.Count; icn++)
                                        {
                                            IconCriterion sourceIc = null;
                                            IconCriterion targetIc = null;
                                            try
                                            {
                                                sourceIc = sourceIcnC[icn];
                                                targetIc = targetIcnC[icn];
                                                // Icon, Value, Type and Operator are set in sequence
                                                // inside one try, so a failure on one skips the
                                                // remaining ones for that criterion.
                                                targetIc.Icon = sourceIc.Icon;
                                                targetIc.Value = sourceIc.Value;
                                                targetIc.Type = sourceIc.Type;
                                                targetIc.Operator = sourceIc.Operator;
                                            }
                                            catch
                                            {
                                                // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                            }
                                            finally
                                            {
                                                if (sourceIc != null)
                                                {
                                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceIc);
                                                }
                                                if (targetIc != null)
                                                {
                                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetIc);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetIsc.Priority = sourceIsc.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.ScopeType = sourceIsc.ScopeType;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.ReverseOrder = sourceIsc.ReverseOrder;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.ShowIconOnly = sourceIsc.ShowIconOnly;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.IconSet = sourceIsc.IconSet;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.Formula = sourceIsc.Formula;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetIsc.PercentileValues = sourceIsc.PercentileValues;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetIsc.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceIsc != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceIsc);
                                    }
                                    if (targetIsc != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetIsc);
                                    }
                                }
                                break;
                            case ComType.FormatCondition:
                                FormatCondition sourceFc = null;
                                FormatCondition targetFc = null;
                                try
                                {
                                    sourceFc = cf as FormatCondition;
                                    // target is taken from the source rule before Add is called,
                                    // so even if Add throws, the outer finally still releases it.
                                    target = sourceFc.AppliesTo;
                                    // Add receives the source rule's type, operator, both
                                    // formulas, text, text operator, date operator and scope in
                                    // one call, with Type cast to XlFormatConditionType. If Excel
                                    // rejects the combination, the outer catch skips the rule and
                                    // nothing is added.
                                    targetFc = (FormatCondition)toFcs.Add((XlFormatConditionType)sourceFc.Type,
                                                                          sourceFc.Operator,
                                                                          sourceFc.Formula1,
                                                                          sourceFc.Formula2,
                                                                          sourceFc.Text,
                                                                          sourceFc.TextOperator,
                                                                          sourceFc.DateOperator,
                                                                          sourceFc.ScopeType);
                                    // OTHER VARS BELOW
                                    try
                                    {
                                        targetFc.Priority = sourceFc.Priority;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    try
                                    {
                                        targetFc.StopIfTrue = sourceFc.StopIfTrue;
                                    }
                                    catch
                                    {
                                        // DO NOTHING (OPTIONAL VARS ARE NOT AVAILABLE)
                                    }
                                    targetFc.ModifyAppliesToRange(target);
                                }
                                finally
                                {
                                    if (sourceFc != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceFc);
                                    }
                                    if (targetFc != null)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(targetFc);
                                    }
                                }
                                break;
                            // continue inside the switch moves on to the next rule, and the
                            // finally below still runs for this pass.
                            default:
                                continue;
                        }
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        // Releases the rule wrapper and its AppliesTo range on each pass, whether
                        // the rule was copied, skipped or failed.
                        if (cf != null
                            && System.Runtime.InteropServices.Marshal.IsComObject(cf))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(cf);
                        }
                        if (target != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(target);
                        }
                    }
                }
            }
            finally
            {
                if (fromFcs != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromFcs);
                }
                if (toFcs != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toFcs);
                }
            }
        }

        /// <summary>
        /// Copies a range to the clipboard and pastes only the part named by type into to, with no
        /// arithmetic operation. The clipboard's previous contents are replaced. Any failure in the
        /// copy or the paste is swallowed, so the caller cannot tell whether anything was pasted.
        /// </summary>
        private static void CopyCells(Range from, Range to, XlPasteType type)
        {
            try
            {
                from.Copy();
                // NOTE: USING XLPASTEALL WILL INHERIT THE FOLLOWING FROM SOURCE:
                // Method 'CondFmtNoOrder' was called on a missing object
                // Caused by conditional formats referring to other sheets (this is limitation how it is copied and generally speaking doesn't make sense)
                to.PasteSpecial(type, XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            }
            catch
            {
                // DO NOTHING
            }
        }

        // DONE ON C# LEVEL INSTEAD OF VBA (TOO LARGE DATA)
        private static void CopyFormats(Worksheet from, Worksheet to, int rows, int cols, bool useNewCellCounts = false)
        {
            // Pastes the formats of the source block, from A1 spanning rows by cols, onto a block
            // at the target's A1. With useNewCellCounts, the target block takes its size from
            // GetLastRow and GetLastColumn on the target instead. If building either block throws,
            // the whole sheet's cells are used on both sides.
            Range toCells = null;
            Range fromCells = null;
            Range toFirstCell = null;
            Range fromFirstCell = null;
            Range toRange = null;
            Range fromRange = null;
            bool resizeFailed = false;
            try
            {
                toCells = to.Cells;
                fromCells = from.Cells;
                if (toCells == null)
                {
                    return;
                }
                if (fromCells == null)
                {
                    return;
                }
                // Example: a 100 by 10 source block, with two hidden rows already deleted, gives a
                // 98-row target block when GetLastRow reports 98. The source block stays 100 by
                // 10.
                int newRowCount = useNewCellCounts ? GetLastRow(to) : rows;
                int newColCount = useNewCellCounts ? GetLastColumn(to) : cols;
                try
                {
                    toFirstCell = (Range)toCells[1, 1];
                    fromFirstCell = (Range)fromCells[1, 1];
                    if (toFirstCell == null)
                    {
                        return;
                    }
                    if (fromFirstCell == null)
                    {
                        return;
                    }
                    // Resize on A1 yields the block starting at A1. A count below 1 makes Resize
                    // throw, which leads to the whole-sheet fallback below.
                    toRange = toFirstCell.Resize[newRowCount, newColCount];
                    fromRange = fromFirstCell.Resize[rows, cols];
                    if (toRange == null)
                    {
                        return;
                    }
                    if (fromRange == null)
                    {
                        return;
                    }
                }
                catch
                {
                    // Any failure while taking the first cells or resizing switches to copying the
                    // formats of the entire sheets. The null-result returns inside this try leave
                    // through the outer finally without copying anything.
                    resizeFailed = true;
                }
                if (resizeFailed)
                {
                    // AT THIS POINT YOU CAN BASICALLY ONLY HOPE FOR BEST THAT THE TARGET WILL ACCEPT THE SIZE, OTHERWISE NO ERROR CAN HAPPEN
                    CopyCells(fromCells, toCells, XlPasteType.xlPasteFormats);
                    return;
                }
                // COPY CELLS
                CopyCells(fromRange, toRange, XlPasteType.xlPasteFormats);
            }
            finally
            {
                // Releases each of the six wrappers that was obtained, whichever path was taken.
                if (toCells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toCells);
                }
                if (fromCells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromCells);
                }
                if (toFirstCell != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toFirstCell);
                }
                if (fromFirstCell != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromFirstCell);
                }
                if (toRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(toRange);
                }
                if (fromRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fromRange);
                }
            }
        }

        /// <summary>
        /// Returns the theme color scheme of wb, or null when it has no theme. The OfficeTheme
        /// wrapper is released here; the returned scheme wrapper belongs to the caller, which
        /// releases it.
        /// </summary>
        private static ThemeColorScheme GetTheme(Workbook wb)
        {
            OfficeTheme theme = null;
            try
            {
                theme = wb.Theme;
                if (theme == null)
                {
                    return null;
                }
                // The return value is computed before the finally block runs, so the scheme is
                // read while theme is still held.
                return theme.ThemeColorScheme;
            }
            finally
            {
                if (theme != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(theme);
                }
            }
        }

        /// <summary>
        /// Transfers one theme color into target. It sets r's fill to theme color index of r's own
        /// workbook and reads the resulting RGB back from Color. That RGB goes into target's slot
        /// targetIndex, which defaults to index. The finally block then restores the cell's
        /// original fill, or its lack of one.
        /// </summary>
        private static void CopyThemeColor(ThemeColorScheme target, MsoThemeColorSchemeIndex index, Range r, MsoThemeColorSchemeIndex? targetIndex = null)
        {
            Interior interior = null;
            ThemeColor themeColor = null;
            int color = -1;
            bool noFill = false;
            try
            {
                if (targetIndex == null)
                {
                    targetIndex = index;
                }
                interior = r.Interior;
                if (interior == null)
                {
                    return;
                }
                // Records whether the cell had no fill, since Color still reports a value then and
                // writing it back would give a solid fill. An unfilled cell therefore gets
                // ColorIndex none back instead of a fill of the reported color.
                noFill = Convert.ToInt32(interior.ColorIndex) == (int)XlColorIndex.xlColorIndexNone;
                // color keeps -1 until this read succeeds, so the finally block restores a color
                // only if one was actually read.
                color = Convert.ToInt32(interior.Color);
                interior.ThemeColor = index; // THIS OVERWRITES BLACK (A LA SMART BLACK)
                // The slot is looked up in target, while the RGB written into it is read from the
                // cell after the theme color was applied, which gives the source workbook's value
                // for index.
                themeColor = target.Colors((MsoThemeColorSchemeIndex)targetIndex);
                if (themeColor == null)
                {
                    return;
                }
                themeColor.RGB = Convert.ToInt32(interior.Color); // FIXES THIS
            }
            finally
            {
                // Restoration runs even after an exception, provided interior was obtained; the
                // noFill case takes precedence over color.
                if (interior != null)
                {
                    if (noFill)
                    {
                        interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    }
                    else if (color >= 0)
                    {
                        interior.Color = color;
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(interior);
                }
                if (themeColor != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(themeColor);
                }
            }
        }

        /// <summary>
        /// Copies the source workbook's theme colors into to by sampling them on one scratch cell
        /// of ws, in column A just below the last used row. Returns true only when all twelve
        /// CopyThemeColor calls return without throwing. Any exception, such as one from a cell
        /// whose fill cannot be changed, yields false. from is only null-checked; colors are read
        /// through ws.
        /// </summary>
        private static bool ExportThemeColorsFromWorksheet(Workbook from, Workbook to, Worksheet ws)
        {
            ThemeColorScheme themeColors = null;
            Range range = null;
            Range cells = null;
            Range ref2 = null;
            Range ref3 = null;
            try
            {
                if (from == null)
                {
                    return false;
                }
                if (to == null)
                {
                    return false;
                }
                themeColors = GetTheme(to);
                if (themeColors == null)
                {
                    return false;
                }
                // Using the row after the last used one keeps the sampled cell outside the data,
                // and CopyThemeColor restores its fill afterwards.
                int lastRow = GetLastCellNumberWithFallback(ws,
                                                         LastCellType.Row,
                                                         LookWhere: XlFindLookIn.xlFormulas);
                if (lastRow < 0)
                {
                    return false;
                }
                cells = ws.Cells;
                if (cells == null)
                {
                    return false;
                }
                try
                {
                    // Example: a last row of 20 samples A21. When lastRow + 1 is past the sheet's
                    // last row, the indexer throws and column A of the last row itself is used.
                    range = (Range)cells[lastRow + 1, 1];
                }
                catch
                {
                    range = (Range)cells[lastRow, 1];
                }
                if (range == null)
                {
                    return false;
                }
                // Dark and light slots are crossed: Dark1 is read into target's Light1 and Light1
                // into Dark1, and likewise for Dark2 and Light2. The six accents and both
                // hyperlink colors land in the slot of the same name.
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeDark1, range,
                               MsoThemeColorSchemeIndex.msoThemeLight1);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeLight1, range,
                               MsoThemeColorSchemeIndex.msoThemeDark1);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeDark2, range,
                               MsoThemeColorSchemeIndex.msoThemeLight2);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeLight2, range,
                               MsoThemeColorSchemeIndex.msoThemeDark2);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent1, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent2, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent3, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent4, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent5, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeAccent6, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeHyperlink, range);
                CopyThemeColor(themeColors, MsoThemeColorSchemeIndex.msoThemeFollowedHyperlink, range);
                // Reaching here means every call finished without an exception; a CopyThemeColor
                // that returned early on a null interior or slot also counts as finished.
                return true;
            }
            catch
            {
                // DO NOTHING
            }
            finally
            {
                if (themeColors != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(themeColors);
                }
                if (range != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                }
                if (cells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                }
                if (ref2 != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ref2);
                }
                if (ref3 != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ref3);
                }
            }
            // Reached only after an exception was caught above, so the method reports failure.
            return false;
        }

        /// <summary>
        /// Pastes a bitmap copy of each chart, picture, linked picture, diagram or mixed-type shape
        /// of from onto to. Each pasted copy then gets the original's top, left, width and height.
        /// Other shape types are skipped. The work goes through the clipboard, and a failure on one
        /// shape skips only that shape.
        /// </summary>
        private static void CopyChartsAsImages(Worksheet from, Worksheet to)
        {
            Shapes shapes = null;
            Shapes newShapes = null;
            try
            {
                shapes = from.Shapes;
                newShapes = to.Shapes;
                if (shapes == null
                    || shapes.Count <= 0)
                {
                    return;
                }
                if (newShapes == null)
                {
                    return;
                }
                // Count is read once; pastes go to the other sheet, so the source count does not
                // change during the loop.
                int count = shapes.Count;
                for (int i = 1; i <= count; i++)
                {
                    Shape fromShape = null;
                    Shape toShape = null;
                    try
                    {
                        fromShape = shapes.Item(i);
                        MsoShapeType shapeType = fromShape.Type;
                        if (shapeType == MsoShapeType.msoChart
                            || shapeType == MsoShapeType.msoShapeTypeMixed
                            || shapeType == MsoShapeType.msoLinkedPicture
                            || shapeType == MsoShapeType.msoPicture
                            || shapeType == MsoShapeType.msoDiagram)
                        {
                            // CopyPicture with screen appearance and bitmap format puts an image
                            // of the shape on the clipboard, so the target gets a static picture,
                            // not a live chart.
                            fromShape.CopyPicture(XlPictureAppearance.xlScreen,
                                              XlCopyPictureFormat.xlBitmap);
                            // Worksheet.Paste without a destination places the picture at the
                            // current selection, which is why position and size are set explicitly
                            // afterwards.
                            to.Paste();
                            // ADJUST TOP AND LEFT TO BE SURE IT WILL BE PLACED EXACTLY WHERE THE ORIGINAL IS
                            toShape = newShapes.Item(newShapes.Count);
                            if (toShape == null)
                            {
                                continue;
                            }
                            toShape.Top = fromShape.Top;
                            toShape.Left = fromShape.Left;
                            toShape.Width = fromShape.Width;
                            toShape.Height = fromShape.Height;
                        }
                        continue;
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        if (fromShape != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(fromShape);
                        }
                        if (toShape != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(toShape);
                        }
                    }
                }
            }
            finally
            {
                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }
                if (newShapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(newShapes);
                }
            }
        }

        /// <summary>
        /// Walks source rows or columns from 1 to the last used one and mirrors them on target. A
        /// hidden source item deletes the matching target item and records its source index; a
        /// visible one copies its width or height. targetIndex tracks where the current source item
        /// sits on target. Example: with columns 2 and 4 of 5 hidden, target positions go 1, 2
        /// deleted, 2, 3 deleted, 3, and the result is [2, 4].
        /// </summary>
        private static List<int> ProcessRowsAndColumns(Worksheet target, Worksheet source, bool isCols, ProgressForm progress, string progressTextStart)
        {
            List<int> deleted = new List<int>();
            Range sourceRowsOrCols = null;
            Range targetRowsOrCols = null;
            Range sourceCells = null;
            Range targetCells = null;
            try
            {
                sourceCells = source.Cells;
                sourceRowsOrCols = isCols ? source.Columns : source.Rows;
                targetCells = target.Cells;
                targetRowsOrCols = isCols ? target.Columns : target.Rows;
                if (sourceCells == null)
                {
                    return deleted;
                }
                if (targetCells == null)
                {
                    return deleted;
                }
                if (sourceRowsOrCols == null)
                {
                    return deleted;
                }
                if (targetRowsOrCols == null)
                {
                    return deleted;
                }
                // The walk is bounded by the source's last used row or column as found by
                // formulas. Hidden items beyond it are neither deleted nor reported, and their
                // sizes are not copied.
                int last = GetLastCellNumberWithFallback(source, isCols ? LastCellType.Column : LastCellType.Row,
                                                            LookWhere: XlFindLookIn.xlFormulas);
                int targetIndex = 0;
                // LOOP OVER ALL COLS AND PROCURE CORRECT IMPLEMENTATION (VISIBLE OR NON-VISIBLE)
                for (int i = 1; i <= last; i++)
                {
                    // VISUAL IDENTIFICATION FOR ANY MID SIZED WB (BIG WBS DON'T BENEFIT FROM SHOWING FORMAT FOR EVERY ITEM)
                    if (last > 50)
                    {
                        // The label is updated only for more than 50 items, for example "(Item 7
                        // of 120)".
                        progress.SetText($"{progressTextStart} (Item {i} of {last})...");
                    }
                    // targetIndex is advanced before the item is read and wound back after a
                    // deletion, because deleting shifts the next target item into the current
                    // position.
                    targetIndex += 1;
                    Range from = null;
                    Range to = null;
                    try
                    {
                        from = (Range)sourceRowsOrCols[i];
                        to = (Range)targetRowsOrCols[targetIndex];
                        if (from == null)
                        {
                            continue;
                        }
                        if (to == null)
                        {
                            continue;
                        }
                        // Hidden comes back as an object, so GetBoolFromDynamic converts it before
                        // testing.
                        if (GetBoolFromDynamic(from.Hidden))
                        {
                            try
                            {
                                to.Delete();
                                deleted.Add(i);
                            }
                            catch
                            {
                                // DO NOTHING
                            }
                            targetIndex -= 1;
                            continue;
                        }
                        if (isCols)
                        {
                            // Only the size is copied for visible items; the rest of their
                            // formatting comes from CopyFormats.
                            to.ColumnWidth = from.ColumnWidth;
                        }
                        else
                        {
                            to.RowHeight = from.RowHeight;
                        }
                        continue;
                    }
                    catch
                    {
                        // DO NOTHING
                    }
                    finally
                    {
                        if (from != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(from);
                        }
                        if (to != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(to);
                        }
                    }
                }
                return deleted;
            }
            finally
            {
                if (sourceRowsOrCols != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceRowsOrCols);
                }
                if (targetRowsOrCols != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetRowsOrCols);
                }
                if (sourceCells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sourceCells);
                }
                if (targetCells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetCells);
                }
            }
        }

        /// <summary>
        /// Builds the list offered for selection: one HardCopySheet per worksheet whose IsVisible
        /// is true, in workbook order, with a progress form shown meanwhile. Returns null when the
        /// workbook has no worksheets. A sheet that throws while being read is left out. Each
        /// Worksheet wrapper is released right after its HardCopySheet is built.
        /// </summary>
        private static List<HardCopySheet> GetVisibleSheets(Workbook wb)
        {
            Sheets worksheets = null;
            try
            {
                worksheets = wb.Worksheets;
                if (worksheets == null
                    || worksheets.Count <= 0)
                {
                    return null;
                }
                List<HardCopySheet> sheets = new List<HardCopySheet>();
                using (ProgressForm progress = new ProgressForm(true, false, false))
                {
                    progress.Show();
                    // Count is re-read on each pass and also drives the bar; the third of eight
                    // sheets shows 3 of 8.
                    for (int i = 1; i <= worksheets.Count; i++)
                    {
                        progress.SetProgress(
                            "Processing sheets and preparing export selection...", i, worksheets.Count);
                        Worksheet ws = null;
                        try
                        {
                            ws = (Worksheet)(worksheets[i]);
                            if (ws == null)
                            {
                                continue;
                            }
                            // Each HardCopySheet is built from the sheet and its workbook, and
                            // IsVisible on it decides whether the sheet is offered.
                            HardCopySheet sheet = new HardCopySheet(ws, wb);
                            if (!sheet.IsVisible)
                            {
                                continue;
                            }
                            sheets.Add(sheet);
                        }
                        catch
                        {
                            // DO NOTHING
                        }
                        finally
                        {
                            if (ws != null)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                            }
                        }
                    }
                    // Runs only when the loop finishes; on an exception the using statement still
                    // disposes the form.
                    progress.Close();
                }
                return sheets;
            }
            finally
            {
                if (worksheets != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheets);
                }
            }
        }
    }
}
