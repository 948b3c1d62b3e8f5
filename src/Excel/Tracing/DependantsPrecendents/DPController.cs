/*
 * Collects the cells connected to the selected single cell and lets the user step through them one
 * activation at a time. Dependants are found by walking Excel's trace arrows, and precedents come
 * from the cell's parsed formula tree. SetUpCellConnections must run first: it resets the shared
 * static state (connection list, dedupe dictionary, mode and cursor), unlocks a locked sheet for
 * the duration, fills the list and activates the first connection. Iterate then advances the
 * cursor with wrap-around, and GoToSourceCell jumps back to the entry at position zero. COM
 * objects obtained here are released in finally blocks, and Excel events are switched off while
 * cells are activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common;
using IxreLio.Common.Errors;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.Excel.Model;
using IxreLio.Excel.Selection;
using IxreLio.Excel.Tracing.FormulaAudit;

namespace IxreLio.Excel.Tracing.DependantsPrecendents
{
    /// <summary>
    /// All state is static, so only one trace session exists at a time, and each new
    /// SetUpCellConnections call discards the previous one.
    /// </summary>
    internal static class DPController
    {
        /// <summary>
        /// Dedupe map keyed by ExcelItem.GetId for the arrow walk; its count drives the connection
        /// cap, and its values are appended after the source in CellConnections.
        /// </summary>
        private static Dictionary<string, ExcelItem> CellConnectionSetUp;
        /// <summary>
        /// Cells stepped through by Iterate; for dependants, position zero holds the source cell
        /// and the traced cells follow it. A list with one entry or none counts as nothing found.
        /// </summary>
        private static List<ExcelItem> CellConnections;
        /// <summary>
        /// Connection kind of the last setup; its enum name appears in the nothing-found message.
        /// </summary>
        private static ConnectionType _mode;
        /// <summary>
        /// Position in CellConnections of the cell last activated; setup and ResetIndex set it back
        /// to zero.
        /// </summary>
        private static int _index;

        /// <summary>
        /// Absolute A1 address of the traced cell, shown on the status bar as the origin while
        /// stepping.
        /// </summary>
        private static string SourceAddress;
        /// <summary>
        /// Activates the entry at position zero, then clears the status bar again and leaves the
        /// cursor at zero, so the next Iterate moves to position one.
        /// </summary>
        internal static void GoToSourceCell()
        {
            ResetIndex();
            ActivateNext();
            ResetIndex();
        }

        /// <summary>
        /// Steps to the next connection, wrapping past the end. Example with three entries: a
        /// cursor of 2 becomes 3, which is not below the count, so it resets to 0 and the first
        /// entry is activated. Setup calls this once, which moves the cursor from 0 to 1.
        /// </summary>
        internal static void Iterate()
        {
            if (CellConnections == null)
            {
                return;
            }

            _index++;
            if (_index >= CellConnections.Count)
            {
                ResetIndex();
            }

            ActivateNext();
        }

        private static void ActivateNext()
        {
            // With one entry or none, only the source is known at best, so the user gets a message
            // and nothing is activated.
            if (CellConnections == null || CellConnections.Count <= 1)
            {
                Notifications.ShowError("No " + Enum.GetName(typeof(ConnectionType), _mode) +
                                        " found. If the requested cells are on a hidden sheet or locked, they can not be picked up by JalmeRia.");
                return;
            }
            var app = ExcelUtil.GetExcelApp(out var releaseApp);
            if (app == null) return;

            try
            {
                try
                {
                    // Events are off so that activating another cell does not raise Excel events;
                    // the finally block turns them back on. A failure here is only logged, so
                    // activation still goes ahead.
                    app.EnableEvents = false;
                    app.StatusBar = "Origin: " + SourceAddress;
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(ex, MethodSource.Excel, false);
                }

                var newRange = CellConnections[_index];
                // A null entry is skipped, and the finally block still restores events.
                if (newRange == null) return;
                newRange.Activate(true, true);
            }
            finally
            {
                app.EnableEvents = true;
                if (releaseApp) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Returns the cursor to zero and hands the status bar back to Excel by setting it to
        /// false, which clears the origin text.
        /// </summary>
        private static void ResetIndex()
        {
            _index = 0;
            var app = ExcelUtil.GetExcelApp(out var releaseApp);
            if (app == null) return;

            try
            {
                app.StatusBar = false;
            }
            finally
            {
                if (releaseApp) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Rebuilds all state for the current selection. The collections are replaced before any
        /// check, so a rejected or failed setup leaves an empty list, and a later Iterate call
        /// reports that nothing was found.
        /// </summary>
        internal static void SetUpCellConnections(ConnectionType type)
        {
            CellConnectionSetUp = new Dictionary<string, ExcelItem>();
            CellConnections = new List<ExcelItem>();
            _index = 0;
            _mode = type;
            var app = ExcelUtil.GetExcelApp(out var releaseApp);
            if (app == null) return;

            var initialRange = ExcelUtil.GetSelectedRange();
            Range selectedCells = null;
            Worksheet ws = null;

            try
            {
                app.EnableEvents = false;

                // Returning here still runs the outer finally, which restores events and screen
                // updating.
                if (initialRange == null) return;
                selectedCells = initialRange.Cells;
                // Only a single cell can be traced, so any larger selection is rejected with a
                // message.
                if (selectedCells == null || selectedCells.Count != 1)
                {
                    Notifications.ShowKnownError(KnownError.MultipleCellsSelected, KnownTitle.None);
                    return;
                }

                ws = initialRange.Worksheet;
                if (ws == null) return;

                var wsName = ws.Name;
                var wsLocked = ExcelUtil.IsSheetLocked(ws);
                try
                {
                    // A locked sheet is unlocked for the trace and relocked by name in the finally
                    // below, even when tracing throws.
                    if (wsLocked) ModelController.SetSheetLock(wsName, false);

                    SourceAddress = initialRange.get_Address(true, true, XlReferenceStyle.xlA1);

                    if (type == ConnectionType.Dependants)
                    {
                        FillDependants(ws, initialRange);
                    }
                    else
                    {
                        FillPrecedents(ws, initialRange);
                    }

                    // Moves the cursor from 0 to 1 and activates the first connected cell, or
                    // reports none when the list has at most one entry.
                    Iterate();
                }
                catch
                {
                    // general failsafe
                }
                finally
                {
                    if (wsLocked) ModelController.SetSheetLock(wsName, true);
                }
            }
            finally
            {
                if (initialRange != null) Marshal.ReleaseComObject(initialRange);
                if (selectedCells != null) Marshal.ReleaseComObject(selectedCells);
                if (ws != null) Marshal.ReleaseComObject(ws);

                if (app != null)
                {
                    app.EnableEvents = true;
                    // Screen updating is forced back on here as well, because FillCellConnections
                    // switches it off.
                    app.ScreenUpdating = true;
                    if (releaseApp) Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Dependants are found by walking the arrows Excel draws from this cell toward its
        /// dependent cells.
        /// </summary>
        private static void FillDependants(Worksheet ws, Range range)
        {
            FillCellConnections(ws, range, false);
        }

        private static void FillPrecedents(Worksheet ws, Range range)
        {
            CellConnections.Clear();
            var sourceItem = new ExcelItem(range, ws);
            CellConnections.Add(sourceItem);
            var tree = FormulaTraceController.ParseFormulaTree(range, false, false, false);
            // Without a parse tree, only the source entry remains, so iterating reports that
            // nothing was found.
            if (tree == null) return;
            var nodes = tree.GetFlatMap();

            var uniqueItems = new Dictionary<string, ExcelItem>();

            foreach (var item in nodes)
            {
                Worksheet sheet = null;
                // A continue inside this try still runs the finally, so the sheet is released on
                // every path.
                try
                {
                    if (item == null) continue;
                    sheet = ExcelUtil.GetWorksheet(item);
                    if (sheet == null) continue;
                    // Nodes on hidden or very hidden sheets are dropped; only sheets whose
                    // visibility is exactly visible are kept.
                    if (sheet.Visible != XlSheetVisibility.xlSheetVisible) continue;
                }
                finally
                {
                    if (sheet != null) Marshal.ReleaseComObject(sheet);
                }

                // A reference repeated in the formula shares an id and is kept once, at its first
                // occurrence.
                if (!uniqueItems.ContainsKey(item.GetId()))
                {
                    uniqueItems.Add(item.GetId(), item);
                }
            }

            // Replaces the whole list, including the source entry added above, with the unique
            // visible nodes.
            CellConnections = uniqueItems.Values.ToList();
        }

        /// <summary>
        /// Walks Excel's trace arrows from the source cell with NavigateArrow, where arrowIndex
        /// picks the arrow and precedentsIndex the link on it. Each distinct cell reached goes into
        /// CellConnectionSetUp. With precedents false, as FillDependants passes it, the walk goes
        /// toward dependants.
        /// </summary>
        private static void FillCellConnections(Worksheet ws, Range range, bool precedents)
        {
            var app = ExcelUtil.GetExcelApp(out var releaseApp);
            if (app == null) return;

            try
            {
                // Screen updating stays off while the arrows are drawn, followed and removed.
                app.ScreenUpdating = false;

                try
                {
                    if (precedents)
                    {
                        range.ShowPrecedents();
                    }
                    else
                    {
                        range.ShowDependents();
                    }
                }
                catch
                {
                    // ignored
                }


                var sourceItem = new ExcelItem(range, ws);
                CellConnections.Add(sourceItem);
                var sourceId = sourceItem.GetId();

                long arrowIndex = 0;
                int precedentsIndex;
                var failures = 0;
                var isInitial = true;
                var hasCircular = true;
                // The cap is checked with greater-than, so the dictionary can reach 51 entries: at
                // 50 one more is added, and only then do the checks stop both loops.
                var maxConnections = 50; // do not snapshot more than 50 cell connections at once, user should refine his search

                do
                {
                    if (CellConnectionSetUp.Count > maxConnections) break;

                    // Counts the tries on this arrow, so that repeated null results give up after
                    // the sixth.
                    var attempts = 0;
                    arrowIndex++;
                    precedentsIndex = 0;

                    while (true)
                    {
                        // do not snapshot more than 50 cell connections at once, user should refine his search
                        if (CellConnectionSetUp.Count > maxConnections) break;

                        Worksheet arrowWs = null;
                        Range arrowRng = null;

                        try
                        {
                            precedentsIndex++;
                            attempts++;

                            try
                            {
                                arrowRng = (Range)range.NavigateArrow(precedents, arrowIndex, precedentsIndex);
                            }
                            catch
                            {
                                // for edge-cases when there are only some cells between worksheets referencing each other,
                                // e.g. cell A1 on sheet1 referencing B1 on sheet2 and the other way around.
                                // In this case, there are precedent cells if this cell on Sheet2 is activated, but Excel blocks
                                // this. Then, Null is returned and the loop would be executed over and over.
                                failures++;
                                break;
                            }

                            if (arrowRng == null)
                            {
                                // A null result is retried with the next link index; on the sixth
                                // try the arrow is abandoned without counting a failure.
                                if (attempts > 5) break;
                                continue;
                            }

                            arrowWs = arrowRng.Worksheet;
                            if (arrowWs == null) continue;

                            var connection = new ExcelItem(arrowRng, arrowWs);
                            // Landing back on the source cell itself marks the end of an arrow.
                            hasCircular = connection.GetId().Equals(sourceId);

                            // If the very first cell reached is the source, there is nothing to
                            // trace: the inner loop stops and, with isInitial still true, so does
                            // the outer one.
                            if (hasCircular && isInitial)
                            {
                                break;
                            }

                            // isInitial now records whether this step landed on the source.
                            // Example: reaching B1, then the source, then the source again. B1
                            // sets isInitial false and is added. The first source hit sets it true
                            // and moves on to the next arrow. The second hit breaks, ending both
                            // loops.
                            isInitial = hasCircular;
                            hasCircular = false;

                            // A source hit or an already collected cell moves on to the first link
                            // of the next arrow and counts one failure; the outer loop only checks
                            // the failure total after the inner loop exits.
                            if (isInitial || CellConnectionSetUp.ContainsKey(connection.GetId()))
                            {
                                arrowIndex++;
                                precedentsIndex = 0;
                                failures++;
                                continue;
                            }

                            if (failures > 0)
                            {
                                failures--; // less strictness for small changes in the formula
                            }

                            CellConnectionSetUp.Add(connection.GetId(), connection);
                        }
                        catch (Exception ex)
                        {
                            // Any other COM error ends this arrow, counts a failure, and is only
                            // logged.
                            failures++;
                            ErrorLogger.LogError(ex, MethodSource.Excel, false);
                            break;
                        }
                        finally
                        {
                            if (arrowWs != null) Marshal.ReleaseComObject(arrowWs);
                            if (arrowRng != null) Marshal.ReleaseComObject(arrowRng);
                        }
                    }
                } while (!isInitial && failures < 2);

                // transfer all non-repetitive connections into the list to be iterated
                CellConnections.AddRange(CellConnectionSetUp.Values.ToList());

                // Reset visuals
                try
                {
                    // Passing true removes the arrows drawn earlier; the finally block runs the
                    // same removal again, so the arrows are cleared even when the walk threw.
                    if (precedents)
                    {
                        range.ShowPrecedents(true);
                    }
                    else
                    {
                        range.ShowDependents(true);
                    }
                }
                catch
                {
                    // ignored
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, false);
            }
            finally
            {
                try
                {
                    // If the sheet reports as locked here, it is unlocked with screen updating off
                    // before the arrows are removed again; SetUpCellConnections relocks it
                    // afterwards when it was locked at the start.
                    if (ExcelUtil.IsSheetLocked(ws))
                    {
                        app.ScreenUpdating = false;
                        ModelController.SetSheetLock(ws.Name, false);
                    }
                }
                catch (Exception e)
                {
                    ErrorLogger.LogError(e, MethodSource.Excel, false);
                }

                // Reset visuals
                try
                {
                    if (precedents)
                    {
                        range.ShowPrecedents(true);
                    }
                    else
                    {
                        range.ShowDependents(true);
                    }
                }
                catch (Exception e)
                {
                    ErrorLogger.LogError(e, MethodSource.Excel, false);
                }

                // Screen updating is restored on every outcome before the application reference is
                // released.
                app.ScreenUpdating = true;

                if (releaseApp) Marshal.ReleaseComObject(app);
            }
        }
    }
}
