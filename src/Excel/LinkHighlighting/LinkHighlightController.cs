/*
 * Collects the linked exports found on the active worksheet, shows them in a task pane, and
 * briefly marks a chosen export with a red rectangle. Exports come from two sources. The first is
 * workbook names that contain a fixed marker and whose range lies on the sheet. The second is
 * every shape on the sheet, each passed to the export list. Highlighting draws a padded outline
 * shape and starts a one-shot timer that deletes it after 1.5 seconds, and the shape and timer are
 * kept in static properties so a new highlight first removes the previous one. COM objects
 * obtained along the way are released in finally blocks.
 */
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxreLio.Excel.LinkHighlighting
{
    using Excel = Microsoft.Office.Interop.Excel;
    static class LinkHighlightController
    {
        #region private helper properties
        /// <summary>
        /// Removes the highlight after its interval; a new one is created on each highlight and
        /// disposed on its first tick.
        /// </summary>
        private static Timer HighlightTimer { get; set; } = null;
        /// <summary>
        /// The rectangle from the latest highlight, shared by CreateHighlightShape,
        /// DeleteHighlightShape and Timer_Tick.
        /// </summary>
        private static Excel.Shape HighlightShape { get; set; } = null;
        #endregion

        #region public properties
        internal static bool PaneIsClosed
        {
            get
            {
                // Reports whatever TaskPaneController says about the link highlight pane.
                return TaskPaneController.IsPaneClosed(ThisAddIn.Instance.LinkHighlightPane);
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Screen updating is off while the sheet is scanned and is restored in finally even if the
        /// scan throws; the Excel reference is released only when GetExcelApp reports that the
        /// caller owns it.
        /// </summary>
        internal static void ShowLinkHighlightPane()
        {
            var excelApp = ExcelUtil.GetExcelApp(out bool releaseApp);
            if (excelApp == null)
                return;
            try
            {
                excelApp.ScreenUpdating = false;
                var exports = GetLinksInActiveSheet();
                // The callback may receive a null pane, in which case the exports are dropped.
                TaskPaneController.WithTaskPane<LinkHighlightPane>(ThisAddIn.Instance.LinkHighlightPane,
                                                pane => { pane?.SetExports(exports); });
            }
            finally
            {
                if (excelApp != null)
                {
                    excelApp.ScreenUpdating = true;
                    if (releaseApp)
                        Marshal.ReleaseComObject(excelApp);
                }
            }
        }

        /// <summary>
        /// Activates the export's location and chart, then draws the rectangle on the worksheet
        /// looked up by sheet and workbook name. Charts use the chart's own bounds and other
        /// exports use the export's bounds. Any exception is swallowed, so a failed highlight
        /// leaves the sheet unchanged.
        /// </summary>
        internal static void Highlight(ExcelExport export)
        {
            export.Location?.Activate();
            export.Chart?.Activate();
            Excel.Worksheet ws = null;
            try
            {
                ws = ExcelUtil.GetWorksheet(export.WorksheetName, export.WorkbookName);
                if (ws is null)
                    return;
                if (export.Type == ExcelExportType.Chart)
                {
                    CreateHighlightShape(ws, export.Chart.Left, export.Chart.Top, export.Chart.Width, export.Chart.Height);
                    export.Chart.Activate(false);
                }
                else
                    CreateHighlightShape(ws, export.Left, export.Top, export.Width, export.Height);
            }
            catch { }
            finally
            {
                if (ws != null) Marshal.ReleaseComObject(ws);
            }
        }

        /// <summary>
        /// Draws an unfilled rectangle with a red 6-point outline, 15 points larger than the target
        /// on every side. For example, a target at left 100, top 50, width 200 and height 80 gives
        /// a rectangle at 85, 35 with size 230 by 110. Failures removing the previous rectangle or
        /// timer are ignored.
        /// </summary>
        private static void CreateHighlightShape(Excel.Worksheet ws, double left, double top, double width, double height)
        {
            try
            {
                DeleteHighlightShape();
                HighlightTimer?.Stop();
            }
            catch { }
            Excel.Shapes shapes = null;
            Excel.FillFormat shapeFill = null;
            Excel.LineFormat shapeLine = null;
            Excel.ColorFormat shapeColor = null;
            // The 1500 ms interval is how long the rectangle stays visible.
            HighlightTimer = new Timer { Interval = 1500 }; //1.5sec
            HighlightTimer.Tick += Timer_Tick;
            try
            {
                shapes = ws.Shapes;
                if (shapes is null)
                    return;
                HighlightShape = shapes.AddShape(
                    Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle,
                    // added padding for charts
                    (float)left - 15,
                    (float)top - 15,
                    (float)width + 30,
                    (float)height + 30
                );
                shapeFill = HighlightShape.Fill;
                if (shapeFill is null)
                    return;
                shapeFill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                shapeLine = HighlightShape.Line;
                if (shapeLine is null)
                    return;
                shapeLine.Weight = 6;

                shapeColor = shapeLine.ForeColor;
                if (shapeColor is null)
                    return;
                shapeColor.RGB = ColorTranslator.ToOle(Color.Red);
            }
            catch { }
            finally
            {
                if (shapes != null) Marshal.ReleaseComObject(shapes);
                if (shapeFill != null) Marshal.ReleaseComObject(shapeFill);
                if (shapeLine != null) Marshal.ReleaseComObject(shapeLine);
                if (shapeColor != null) Marshal.ReleaseComObject(shapeColor);
            }
            // Reached when styling completes or when it throws and the catch absorbs the error; an
            // early return on a null COM member exits before this, so no timer runs in that case.
            HighlightTimer.Start();
        }

        /// <summary>
        /// Delete may fail if the shape is already gone; the reference is released either way.
        /// </summary>
        private static void DeleteHighlightShape()
        {
            try
            {
                HighlightShape?.Delete();
            }
            catch { }
            finally
            {
                if (HighlightShape != null)
                    Marshal.ReleaseComObject(HighlightShape);
            }
        }

        /// <summary>
        /// Stopping and disposing the timer on its first tick makes it fire once per highlight.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e)
        {
            HighlightTimer?.Stop();
            HighlightTimer?.Dispose();
            DeleteHighlightShape();
        }
        #endregion

        /// <summary>
        /// Only names containing the "___VVRNG_" marker are considered. With checkWs false, the
        /// export is built against the given sheet without checking where the range lives.
        /// Otherwise the range's sheet must have the same name as ws; only names are compared, not
        /// workbooks. Any COM error yields null.
        /// </summary>
        private static ExcelExport GetExportFromName(Excel.Name name, Excel.Worksheet ws, bool checkWs = true)
        {
            Excel.Range range = null;
            Excel.Worksheet belongsToWs = null;
            try
            {
                if (!name.Name.Contains("___VVRNG_"))
                    return null;
                range = name.RefersToRange;
                if (range is null)
                    return null;
                if (!checkWs)
                    return new ExcelExport(range, ws);
                belongsToWs = range.Worksheet;
                if (belongsToWs is null)
                    return null;
                if (!belongsToWs.Name.Equals(ws.Name))
                    return null;
                return new ExcelExport(range, belongsToWs);
            }
            catch { }
            finally
            {
                if (belongsToWs != null) Marshal.ReleaseComObject(belongsToWs);
                if (range != null) Marshal.ReleaseComObject(range);
            }
            return null;
        }

        /// <summary>
        /// Restricts the scan to names whose range is on the active sheet; the sheet and workbook
        /// references are released after the list is built.
        /// </summary>
        private static ExcelExportList GetLinksInActiveSheet()
        {
            var ws = ExcelUtil.GetWorksheet();
            var wb = ExcelUtil.GetWorkbook();
            try
            {
                return GetLinksInSheet(ws, wb, true);
            }
            finally
            {
                if (ws != null) Marshal.ReleaseComObject(ws);
                if (wb != null) Marshal.ReleaseComObject(wb);
            }
        }
        /// <summary>
        /// Returns null when either the sheet or the workbook is missing. Otherwise workbook names
        /// are added first, then every shape on the sheet. exitOnFirst only limits the name scan,
        /// since all shapes are still visited.
        /// </summary>
        internal static ExcelExportList GetLinksInSheet(Excel.Worksheet ws, Excel.Workbook wb, bool specifiedSheetOnly = false, bool exitOnFirst = false)
        {
            Excel.Shapes shapes = null;
            try
            {
                if (ws is null)
                    return null;
                if (wb is null)
                    return null;
                var exportList = new ExcelExportList(wb);
                exportList.AddExports(FetchExportedNames(wb, ws, specifiedSheetOnly, exitOnFirst));

                shapes = ws.Shapes;
                if (shapes is null || shapes.Count <= 0)
                    return exportList;
                // COM collections are indexed from 1, so the loop runs to Count inclusive.
                for (int i = 1; i <= shapes.Count; i++)
                {
                    Excel.Shape shape = null;
                    try
                    {
                        shape = shapes.Item(i);
                        if (shape is null)
                            continue;
                        exportList.AddExport(new ExcelExport(shape, ws, wb));
                    }
                    finally
                    {
                        if (shape != null) Marshal.ReleaseComObject(shape);
                    }
                }
                return exportList;
            }
            finally
            {
                if (shapes != null) Marshal.ReleaseComObject(shapes);
            }

        }

        /// <summary>
        /// withNames is read through dynamic, so any object exposing Names works; here it is the
        /// workbook. Names that produce no export or an invalid one are skipped. With exitOnFirst
        /// the loop stops after the first valid export. With no names, an empty list is returned
        /// rather than null.
        /// </summary>
        private static List<ExcelExport> FetchExportedNames(object withNames, Excel.Worksheet activeSheet, bool compareNameSheetWithActivateName = false, bool exitOnFirst = false)
        {
            Excel.Names names = null;
            var exportList = new List<ExcelExport>();
            try
            {
                names = ((dynamic)withNames).Names;
                if (names is null || names.Count <= 0)
                    return exportList;
                for (int i = 1; i <= names.Count; i++)
                {
                    Excel.Name name = null;
                    try
                    {
                        // Type.Missing fills the optional arguments so the name is fetched by
                        // position alone.
                        name = names.Item(i, Type.Missing, Type.Missing);
                        if (name is null)
                            continue;
                        var export = GetExportFromName(name, activeSheet, compareNameSheetWithActivateName);
                        if (export is null || !export.IsValid)
                            continue;
                        exportList.Add(export);
                        if (exitOnFirst)
                            break;
                    }
                    finally
                    {
                        if (name != null) Marshal.ReleaseComObject(name);
                    }
                }
            }
            finally
            {
                if (names != null) Marshal.ReleaseComObject(names);
            }
            return exportList;
        }
    }
}
