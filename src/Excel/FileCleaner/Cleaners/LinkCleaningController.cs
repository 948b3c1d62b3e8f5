using BrightIdeasSoftware;
using IxreLio.Common.Api;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using System.Management;

namespace IxreLio.Excel.FileCleaner.Cleaners
{
    using Excel = Microsoft.Office.Interop.Excel;

    class LinkCleaningController : CleaningNodeView
    {
        ProgressBarController Progress;

        public override List<CleaningNode> GetItems(ProgressBarController progress)
        {
            List<CleaningNode> result = new List<CleaningNode>();
            Progress = progress;
            Progress.SetMaximum(7);
            int curStep = 0;
            int maxStep = 7;
            Excel.Sheets wss = null;
            Excel.Workbook wb = ExcelUtil.GetWorkbook();
            try
            {
                if (wb == null) { return result; }
                wss = wb.Worksheets;

                // Scan cells
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetCells(wss, wb));
                Progress.Increment();

                // Scan worksheet plot areas
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetCharts(wss, wb));
                Progress.Increment();

                // Scan worksheet shapes
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetShapes(wss, wb));
                Progress.Increment();

                // Scan worksheet conditional formatting
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetConditionalFormatting(wss, wb));
                Progress.Increment();

                // Scan worksheet data validation
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetDataValidation(wss, wb));
                Progress.Increment();

                // Scan container named ranges
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromNames(wb));
                Progress.Increment();

                // Scan general links
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetStandardLinks());

                Progress.Finish();
            }
            finally
            {
                // Garbage collector
                if (wb != null) { Marshal.ReleaseComObject(wb); }
            }
            return result;
        }

        public override List<OLVColumn> GetViewColumns()
        {
            List<OLVColumn> cols = new List<OLVColumn>();
            cols.AddRange(GetBaseViewColumns());
            OLVColumn typeCol = new OLVColumn()
            {
                Text = "Link Type",
                AspectName = "TypeName",
                Width = 100
            };
            cols.Add(typeCol);
            return cols;
        }

        public override ToolStripMenuItem[] GetFilterItems(FilterController filterController)
        {
            // Set up categories source dictionary
            Dictionary<string, object> typesList = new Dictionary<string, object>();
            foreach (string name in Enum.GetNames(typeof(LinkType)))
            {
                typesList.Add(name, name);
            }

            // Generate Filter Menu Items
            List<ToolStripMenuItem> filterOptions = new List<ToolStripMenuItem>()
            {
                FileCleaningController.GetFilterItem(filterController, "Type", "TypeName", typesList)
            };
            return filterOptions.ToArray();
        }

        /// <summary>
        /// Gets the cells with any link from the worksheets.
        /// </summary>
        /// <param name="sheets">Worksheets that may contain a link</param>
        /// <param name="wb">Workbook holding the worksheets</param>
        /// <returns>Returns a list of the linked cells found</returns>
        List<LinkNode> GetLinksFromWorksheetCells(Excel.Sheets sheets, Excel.Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                Excel.Range cells = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }

                    // Get range content formulas, which contain link formats
                    int lastRow = ExcelUtil.GetLastRow(ws);
                    int lastCol = ExcelUtil.GetLastColumn(ws);
                    if (lastRow < 0 || lastCol < 0) { continue; }
                    object[,] test = ExcelUtil.GetRangeContent(ws, 1, 1, lastRow, lastCol, ContentType.Formulas);

                    // Search range for links
                    long r = 0;
                    cells = ws.Cells;
                    if (cells == null || cells.CountLarge <= 0) { continue; }
                    while (++r <= lastRow)
                    {
                        long c = 0;
                        while (++c <= lastCol)
                        {
                            string formula = Convert.ToString(test[r, c]);
                            if (IsLinked(LinkTarget.Cells, formula))
                            {
                                Excel.Range cell = null;
                                try
                                {
                                    cell = (Excel.Range)cells[(int)r, (int)c];
                                    if (cell == null) { continue; }
                                    result.Add(new LinkNode(formula, cell, ws, wb));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetCells");
                                }
                                finally
                                {
                                    if (cell != null) { Marshal.ReleaseComObject(cell); }
                                }
                            }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (cells != null) { Marshal.ReleaseComObject(cells); }
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                }
            }
            return result;
        }

        List<LinkNode> GetLinksFromWorksheetShapes(Excel.Sheets sheets, Excel.Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                Excel.Shapes shapes = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    shapes = ws.Shapes;
                    if (shapes == null || shapes.Count <= 0) { continue; }
                    for (int y = 1; y <= shapes.Count; y++)
                    {
                        Excel.Shape shape = null;
                        GroupShapes gs = null;
                        try
                        {
                            shape = shapes.Item(y);
                            if (shape == null) { continue; }

                            // Test shape
                            ExtractLinkFromShape(ref result, shape, ws, wb);

                            // Test grouped shapes
                            if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                            {
                                gs = shape.GroupItems;
                                if (gs == null || gs.Count <= 0) { continue; }
                                for (int z = 1; z <= gs.Count; z++)
                                {
                                    Excel.Shape childShape = null;
                                    try
                                    {
                                        childShape = gs.Item(z);
                                        if (childShape == null) { continue; }

                                        // Test child shapes
                                        ExtractLinkFromShape(ref result, childShape, ws, wb);
                                    }
                                    finally { if (childShape != null) { Marshal.ReleaseComObject(childShape); } }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetShapes");
                        }
                        finally
                        {
                            if (shape != null) { Marshal.ReleaseComObject(shape); }
                            if (gs != null) { Marshal.ReleaseComObject(gs); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (shapes != null) { Marshal.ReleaseComObject(shapes); }
                }
            }
            return result;
        }

        void ExtractLinkFromShape(ref List<LinkNode> result, Excel.Shape shape, Worksheet ws, Workbook wb)
        {
            object drawingObject = null;
            try
            {
                if (shape == null) { return; }
                drawingObject = shape.DrawingObject;
                if (drawingObject == null) { return; }
                string result_shape;
                try { result_shape = Convert.ToString(((dynamic)drawingObject).Formula); } // late bound: reflection sees no members on a COM object
                catch (Exception e) when (e is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException || e is COMException) { return; } // no Formula (e.g. a chart's)
                if (!IsLinked(LinkTarget.Shapes, result_shape)) { return; }
                result.Add(new LinkNode(result_shape, shape, ws, wb));
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "ExtractLinkFromShape");
            }
            finally
            {
                if (drawingObject != null && Marshal.IsComObject(drawingObject)) { Marshal.ReleaseComObject(drawingObject); }
            }
        }

        List<LinkNode> GetLinksFromWorksheetCharts(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                ChartObjects charts = null;
                try
                {
                    // Extract charts collection
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    charts = (ChartObjects)ws.ChartObjects(Missing.Value);
                    if (charts == null || charts.Count <= 0) { continue; }
                    for (int y = 1; y <= charts.Count; y++)
                    {
                        ChartObject cObj = null;
                        Chart cObjChart = null;
                        SeriesCollection sc = null;
                        try
                        {
                            cObj = (ChartObject)charts.Item(y);
                            if (cObj == null) { continue; }
                            cObjChart = cObj.Chart;
                            if (cObjChart == null) { continue; }
                            sc = (SeriesCollection)cObjChart.SeriesCollection(Missing.Value);
                            if (sc == null || sc.Count <= 0) { continue; }
                            for (int z = 1; z <= sc.Count; z++)
                            {
                                Series ser = null;
                                try
                                {
                                    ser = sc.Item(z);
                                    if (ser == null) { continue; }
                                    string chartLink = ser.Formula;
                                    if (!IsLinked(LinkTarget.Charts, chartLink)) { continue; }
                                    result.Add(new LinkNode(chartLink, ws, ser, y, z));
                                }
                                finally
                                {
                                    if (ser != null) { Marshal.ReleaseComObject(ser); }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetCharts");
                        }
                        finally
                        {
                            if (sc != null) { Marshal.ReleaseComObject(sc); }
                            if (cObjChart != null) { Marshal.ReleaseComObject(cObjChart); }
                            if (cObj != null) { Marshal.ReleaseComObject(cObj); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (charts != null) { Marshal.ReleaseComObject(charts); }
                }
            }
            return result;
        }

        List<LinkNode> GetLinksFromWorksheetConditionalFormatting(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                Excel.Range cells = null;
                FormatConditions conds = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    cells = ws.Cells;
                    if (cells == null || cells.CountLarge <= 0) { continue; }
                    conds = cells.FormatConditions;
                    if (conds == null || conds.Count <= 0) { continue; }
                    for (int y = 1; y <= conds.Count; y++)
                    {
                        FormatCondition cond = null;
                        try
                        {
                            cond = conds.Item(y) as FormatCondition; // null for a colour scale, data bar, icon set, top or average rule
                            if (cond == null) { continue; }
                            string formular1 = cond.Formula1;
                            if (!IsLinked(LinkTarget.ConditionalFormatting, formular1)) { continue; }
                            result.Add(new LinkNode(formular1, ws, cond, y));
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetConditionalFormatting");
                        }
                        finally
                        {
                            if (cond != null) { Marshal.ReleaseComObject(cond); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (cells != null) { Marshal.ReleaseComObject(cells); }
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (conds != null) { Marshal.ReleaseComObject(conds); }
                }
            }
            return result;
        }

        List<LinkNode> GetLinksFromWorksheetPivotTables(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                PivotTables pts = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    pts = (PivotTables)ws.PivotTables(Missing.Value);
                    if (pts == null || pts.Count <= 0) { continue; }
                    for (int y = 1; y <= pts.Count; y++)
                    {
                        PivotTable pt = null;
                        try
                        {
                            pt = pts.Item(y);
                            if (pt == null) { continue; }
                            string dataSource = Convert.ToString(pt.SourceData);
                            if (!IsLinked(LinkTarget.PivotTables, dataSource)) { continue; }
                            result.Add(new LinkNode(dataSource, pt, ws, y));
                        }
                        finally
                        {
                            if (pt != null) { Marshal.ReleaseComObject(pt); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (pts != null) { Marshal.ReleaseComObject(pts); }
                }
            }
            return result;
        }

        List<LinkNode> GetLinksFromWorksheetDataValidation(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                Excel.Range cells = null;
                Excel.Range validationCells = null;
                Excel.Areas areas = null;
                Excel.Range rows = null;
                Excel.Range columns = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    cells = ws.Cells;
                    if (cells == null || cells.CountLarge <= 0) { continue; }
                    validationCells = cells.SpecialCells(XlCellType.xlCellTypeAllValidation);
                    if (validationCells == null || validationCells.Count <= 0) { continue; }
                    // A validation applied to blocks apart is several areas: Rows, Columns and the cells' indexes are those of one area
                    areas = validationCells.Areas;
                    for (int a = 1; a <= areas.Count; a++)
                    {
                        Excel.Range area = null;
                        try
                        {
                            area = areas[a];
                            rows = area.Rows;
                            columns = area.Columns;
                            if (rows == null || rows.Count <= 0) { continue; }
                            if (columns == null || columns.Count <= 0) { continue; }
                            for (int row = 1; row <= rows.Count; row++)
                            {
                                for (int col = 1; col <= columns.Count; col++)
                                {
                                    Excel.Range cell = null;
                                    Validation cellValidation = null;
                                    try
                                    {
                                        cell = (Excel.Range)area[row, col];
                                        if (cell == null) { continue; }
                                        cellValidation = cell.Validation;
                                        if (cellValidation == null) { continue; }
                                        string formula = cellValidation.Formula1;
                                        if (!IsLinked(LinkTarget.DataValidation, formula)) { continue; }
                                        result.Add(new LinkNode(formula, cell, ws, wb, true));
                                    }
                                    finally
                                    {
                                        if (cell != null) { Marshal.ReleaseComObject(cell); }
                                        if (cellValidation != null) { Marshal.ReleaseComObject(cellValidation); }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (area != null) { Marshal.ReleaseComObject(area); }
                            if (rows != null) { Marshal.ReleaseComObject(rows); rows = null; }
                            if (columns != null) { Marshal.ReleaseComObject(columns); columns = null; }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (cells != null) { Marshal.ReleaseComObject(cells); }
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (validationCells != null) { Marshal.ReleaseComObject(validationCells); }
                    if (areas != null) { Marshal.ReleaseComObject(areas); }
                    if (rows != null) { Marshal.ReleaseComObject(rows); }
                    if (columns != null) { Marshal.ReleaseComObject(columns); }
                }
            }
            return result;
        }

        List<LinkNode> GetStandardLinks()
        {
            Excel.Workbook wb = ExcelUtil.GetWorkbook();
            List<LinkNode> result = new List<LinkNode>();
            try
            {
                if (wb == null) { return result; }

                // Get excel links
                IEnumerable<string> links = (IEnumerable<string>)wb.LinkSources(XlLinkType.xlLinkTypeExcelLinks);
                if (links != null)
                {
                    foreach (string link in links)
                    {
                        result.Add(new LinkNode(link, XlLinkType.xlLinkTypeExcelLinks));
                    }
                }
                links = (IEnumerable<string>)wb.LinkSources(XlLinkType.xlLinkTypeOLELinks);
                if (links != null)
                {
                    foreach (string link in links)
                    {
                        result.Add(new LinkNode(link, XlLinkType.xlLinkTypeOLELinks));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetStandardLinks");
            }
            finally
            {
                // Garbage collector
                if (wb != null) { Marshal.ReleaseComObject(wb); }
            }
            return result;
        }

        List<LinkNode> GetLinksFromNames(Excel.Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            Names names = ExcelUtil.GetNames(null, NameSource.Workbook);
            try
            {
                if (names == null || names.Count <= 0) { return result; }
                for (int x = 1; x <= names.Count; x++)
                {
                    Microsoft.Office.Interop.Excel.Name n = null;
                    try
                    {
                        n = names.Item(x);
                        if (n == null) { continue; }
                        string refersToFormula = Convert.ToString(n.RefersTo);
                        if (!IsLinked(LinkTarget.Names, refersToFormula)) { continue; }

                        int start = refersToFormula.IndexOf("='") + 2;
                        int end = refersToFormula.IndexOf("]") - 1;
                        int filenameEnd = refersToFormula.IndexOf("\\");
                        if (start < 0 || end < 0 || filenameEnd < 0) { continue; }
                        string fileName = refersToFormula.Substring(start, end - start + 1).Replace("[", "").Replace("]", "");
                        result.Add(new LinkNode(fileName, n, wb));
                    }
                    finally
                    {
                        if (n != null) { Marshal.ReleaseComObject(n); }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromNames");
            }
            finally
            {
                // Garbage collector
                if (names != null) { Marshal.ReleaseComObject(names); }
            }
            return result;
        }

        bool IsLinked(LinkTarget t, string link)
        {
            switch (t)
            {
                case LinkTarget.Cells:
                    if (link.IndexOf("[") > -1) { return link.IndexOf(".xl") > -1; }
                    return false;
                case LinkTarget.Charts:
                case LinkTarget.ConditionalFormatting:
                case LinkTarget.DataValidation:
                case LinkTarget.Names:
                case LinkTarget.PivotTables:
                case LinkTarget.Shapes:
                    return link.IndexOf("[") > -1;
            }
            return false;
        }
    }
}
