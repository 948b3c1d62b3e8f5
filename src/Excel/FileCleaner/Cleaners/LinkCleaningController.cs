/*
 * Finds references to other workbooks in the active Excel workbook and turns them into rows for a
 * cleaning view. GetItems gets the workbook and passes its worksheets to one scanner per source:
 * cell formulas, chart series, shapes, conditional formats, data validation, workbook names, and
 * then the workbook's own link sources. It joins the LinkNode lists they return and moves a
 * seven-step progress bar forward as it goes. Each scanner walks COM collections from index 1,
 * tests the text it reads with IsLinked, and releases the COM objects it fetched in finally
 * blocks. Most scanners log an error on a single item and carry on, while an error outside those
 * handlers skips the rest of that sheet.
 */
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

    /// <summary>
    /// Cleaning view for external links: it supplies the items, the columns and the filter menu
    /// that the shared cleaning UI shows.
    /// </summary>
    class LinkCleaningController : CleaningNodeView
    {
        /// <summary>
        /// Progress bar handed in by the caller of GetItems; it is stored here so the scan can
        /// report each step.
        /// </summary>
        ProgressBarController Progress;

        /// <summary>
        /// Runs the scanners in a fixed order and returns their nodes in that order, so rows appear
        /// grouped by source. It returns an empty list when no workbook is open.
        /// </summary>
        public override List<CleaningNode> GetItems(ProgressBarController progress)
        {
            List<CleaningNode> result = new List<CleaningNode>();
            Progress = progress;
            // Seven status messages are shown, but only six Increment calls are made. Finish,
            // rather than a seventh Increment, completes the bar after the last step.
            Progress.SetMaximum(7);
            int curStep = 0;
            int maxStep = 7;
            Excel.Sheets sheets = null;
            // This workbook reference belongs to this method and is released in the finally block.
            // GetStandardLinks gets and releases a separate reference of its own.
            Excel.Workbook wb = ExcelUtil.GetWorkbook();
            try
            {
                if (wb == null) { return result; }
                sheets = wb.Worksheets;

                // Scan cells
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                // Each scanner receives the same Sheets collection and walks it on its own from
                // index 1.
                result.AddRange(GetLinksFromWorksheetCells(sheets, wb));
                Progress.Increment();

                // Scan worksheet plot areas
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetCharts(sheets, wb));
                Progress.Increment();

                // Scan worksheet shapes
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetShapes(sheets, wb));
                Progress.Increment();

                // Scan worksheet conditional formatting
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetConditionalFormatting(sheets, wb));
                Progress.Increment();

                // Scan worksheet data validation
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromWorksheetDataValidation(sheets, wb));
                Progress.Increment();

                // Scan container named ranges
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                result.AddRange(GetLinksFromNames(wb));
                Progress.Increment();

                // Scan general links
                Progress.SetStatus($"{++curStep}/{maxStep} sources processing...");
                // GetStandardLinks takes no sheets because it asks the workbook for its link
                // sources directly.
                result.AddRange(GetStandardLinks());

                // Finish is reached only when every scan step returns normally. The scanners catch
                // their own errors, so the usual case is to get here.
                Progress.Finish();
            }
            finally
            {
                // Garbage collector
                if (wb != null) { Marshal.ReleaseComObject(wb); }
            }
            return result;
        }

        /// <summary>
        /// Builds the list view columns: the base columns shared by the cleaning views, followed by
        /// a link type column.
        /// </summary>
        public override List<OLVColumn> GetViewColumns()
        {
            List<OLVColumn> cols = new List<OLVColumn>();
            cols.AddRange(GetBaseViewColumns());
            // AspectName makes the list view read each row's TypeName property to fill this
            // column. The filter built below uses the same property.
            OLVColumn typeColumn = new OLVColumn()
            {
                Text = "Link Type",
                AspectName = "TypeName",
                Width = 100
            };
            cols.Add(typeColumn);
            return cols;
        }

        /// <summary>
        /// Builds a single "Type" filter menu whose choices are the names of the LinkType enum.
        /// </summary>
        public override ToolStripMenuItem[] GetFilterItems(FilterController filterController)
        {
            // Set up categories source dictionary
            Dictionary<string, object> typesList = new Dictionary<string, object>();
            // Enum names are unique, so Add never meets a duplicate key. Each name is its own
            // value, so the filter compares the TypeName text against the names.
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
            // An empty or missing sheet collection gives an empty list without touching Excel.
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            // Excel collections start at 1, so the loop runs from 1 to Count inclusive.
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
                    // A negative bound means the sheet has no usable extent, so the sheet is
                    // skipped.
                    if (lastRow < 0 || lastCol < 0) { continue; }
                    // The whole used block is read in one call rather than cell by cell. The loops
                    // below index this array from 1 in both directions, the same way they index
                    // the sheet.
                    object[,] formulas = ExcelUtil.GetRangeContent(ws, 1, 1, lastRow, lastCol, ContentType.Formulas);

                    // Search range for links
                    long r = 0;
                    cells = ws.Cells;
                    if (cells == null || cells.CountLarge <= 0) { continue; }
                    // The pre-increment starts r at 1 and stops after lastRow. For example, with
                    // lastRow 3 the loop visits rows 1, 2 and 3.
                    while (++r <= lastRow)
                    {
                        long c = 0;
                        while (++c <= lastCol)
                        {
                            // The cell's formula text is read from the array, not from the sheet.
                            // A COM call is made only for cells that pass the link test.
                            string formula = Convert.ToString(formulas[r, c]);
                            // For cells, a link needs both "[" and ".xl" in the formula. For
                            // example, "=[Book2.xlsx]Sheet1!A1" counts as a link, while a table
                            // reference such as "=SUM(Table1[Col])" does not.
                            if (IsLinked(LinkTarget.Cells, formula))
                            {
                                Excel.Range cell = null;
                                try
                                {
                                    // The sheet's Cells collection is indexed with the same row
                                    // and column as the array, so the node gets the matching cell.
                                    cell = (Excel.Range)cells[(int)r, (int)c];
                                    // This continue still runs the finally block and then moves to
                                    // the next column.
                                    if (cell == null) { continue; }
                                    result.Add(new LinkNode(formula, cell, ws, wb));
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one cell is logged without interrupting the
                                    // user, and scanning goes on with the next cell.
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
                    // The sheet-level objects are released whether the sheet was scanned, skipped
                    // or failed.
                    if (cells != null) { Marshal.ReleaseComObject(cells); }
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                }
            }
            return result;
        }

        /// <summary>
        /// Tests every shape on every sheet, including each member of a group shape. Matches are
        /// appended by ExtractLinkFromShape.
        /// </summary>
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
                        GroupShapes groupItems = null;
                        try
                        {
                            shape = shapes.Item(y);
                            if (shape == null) { continue; }

                            // Test shape
                            ExtractLinkFromShape(ref result, shape, ws, wb);

                            // Test grouped shapes
                            if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                            {
                                // The members of a group are reached only through GroupItems. The
                                // collection is kept in a variable so it can be released in the
                                // finally block below.
                                groupItems = shape.GroupItems;
                                // Leaving the loop here still releases the shape and groupItems in
                                // the finally block.
                                if (groupItems == null || groupItems.Count <= 0) { continue; }
                                for (int z = 1; z <= groupItems.Count; z++)
                                {
                                    Excel.Shape childShape = null;
                                    try
                                    {
                                        // Any error while reading a member falls to the catch of
                                        // the enclosing shape. That logs it and abandons the rest
                                        // of that group.
                                        childShape = groupItems.Item(z);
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
                            // A failing shape is logged and the loop moves on to the next shape on
                            // the same sheet.
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetShapes");
                        }
                        finally
                        {
                            if (shape != null) { Marshal.ReleaseComObject(shape); }
                            if (groupItems != null) { Marshal.ReleaseComObject(groupItems); }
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

        /// <summary>
        /// Appends a node for the shape when its drawing object's formula refers to another
        /// workbook. Shapes without a drawing object or without a formula are passed over silently.
        /// </summary>
        void ExtractLinkFromShape(ref List<LinkNode> result, Excel.Shape shape, Worksheet ws, Workbook wb)
        {
            object drawingObject = null;
            try
            {
                if (shape == null) { return; }
                // The shape's formula is read from its DrawingObject, not from the shape itself.
                drawingObject = shape.DrawingObject;
                if (drawingObject == null) { return; }
                string shapeFormula;
                try { shapeFormula = Convert.ToString(((dynamic)drawingObject).Formula); } // late bound: reflection sees no members on a COM object
                catch (Exception e) when (e is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException || e is COMException) { return; } // no Formula (e.g. a chart's)
                // Shapes are treated as linked when the formula holds a "[" at all; the ".xl" test
                // is not applied.
                if (!IsLinked(LinkTarget.Shapes, shapeFormula)) { return; }
                // The node keeps the shape itself, not the drawing object, which is released
                // below.
                result.Add(new LinkNode(shapeFormula, shape, ws, wb));
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "ExtractLinkFromShape");
            }
            finally
            {
                // The release is guarded with IsComObject because the drawing object is typed only
                // as object.
                if (drawingObject != null && Marshal.IsComObject(drawingObject)) { Marshal.ReleaseComObject(drawingObject); }
            }
        }

        /// <summary>
        /// Reads each chart series on each sheet and records the ones whose SERIES formula refers
        /// to another workbook.
        /// </summary>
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
                    // Missing.Value asks ChartObjects for the whole collection rather than a
                    // single chart.
                    charts = (ChartObjects)ws.ChartObjects(Missing.Value);
                    if (charts == null || charts.Count <= 0) { continue; }
                    for (int y = 1; y <= charts.Count; y++)
                    {
                        ChartObject chartObject = null;
                        Chart chart = null;
                        SeriesCollection seriesCollection = null;
                        try
                        {
                            chartObject = (ChartObject)charts.Item(y);
                            if (chartObject == null) { continue; }
                            chart = chartObject.Chart;
                            if (chart == null) { continue; }
                            // With Missing.Value, SeriesCollection likewise returns all of the
                            // chart's series.
                            seriesCollection = (SeriesCollection)chart.SeriesCollection(Missing.Value);
                            if (seriesCollection == null || seriesCollection.Count <= 0) { continue; }
                            for (int z = 1; z <= seriesCollection.Count; z++)
                            {
                                Series series = null;
                                try
                                {
                                    series = seriesCollection.Item(z);
                                    if (series == null) { continue; }
                                    // A series formula takes the form =SERIES(name, categories,
                                    // values, order). An external source appears as a bracketed
                                    // workbook name inside it.
                                    string chartLink = series.Formula;
                                    if (!IsLinked(LinkTarget.Charts, chartLink)) { continue; }
                                    // The node receives the chart index y and the series index z
                                    // as well as the series. Both indexes are 1-based positions in
                                    // the collections walked here.
                                    result.Add(new LinkNode(chartLink, ws, series, y, z));
                                }
                                finally
                                {
                                    // Only the series is released here. An error while reading it
                                    // is caught by the chart-level handler, which abandons the
                                    // rest of that chart.
                                    if (series != null) { Marshal.ReleaseComObject(series); }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetCharts");
                        }
                        finally
                        {
                            // Objects are released from innermost to outermost: series collection,
                            // chart, then chart object.
                            if (seriesCollection != null) { Marshal.ReleaseComObject(seriesCollection); }
                            if (chart != null) { Marshal.ReleaseComObject(chart); }
                            if (chartObject != null) { Marshal.ReleaseComObject(chartObject); }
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

        /// <summary>
        /// Reads the conditional formatting rules of each sheet and records those whose first
        /// formula mentions another workbook.
        /// </summary>
        List<LinkNode> GetLinksFromWorksheetConditionalFormatting(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                Excel.Range cells = null;
                FormatConditions conditions = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    cells = ws.Cells;
                    if (cells == null || cells.CountLarge <= 0) { continue; }
                    // The rules are taken from ws.Cells, the whole sheet, so every rule on the
                    // sheet is listed once, whatever range it covers.
                    conditions = cells.FormatConditions;
                    if (conditions == null || conditions.Count <= 0) { continue; }
                    for (int y = 1; y <= conditions.Count; y++)
                    {
                        FormatCondition condition = null;
                        try
                        {
                            condition = conditions.Item(y) as FormatCondition; // null for a colour scale, data bar, icon set, top or average rule
                            if (condition == null) { continue; }
                            // Only Formula1 is tested. A link that appears only in Formula2 of a
                            // between-style rule is not detected.
                            string formula = condition.Formula1;
                            if (!IsLinked(LinkTarget.ConditionalFormatting, formula)) { continue; }
                            // The rule's 1-based index y goes into the node along with the rule
                            // object.
                            result.Add(new LinkNode(formula, ws, condition, y));
                        }
                        catch (Exception ex)
                        {
                            // A rule whose Formula1 cannot be read is logged, and the next rule is
                            // tried.
                            ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetLinksFromWorksheetConditionalFormatting");
                        }
                        finally
                        {
                            if (condition != null) { Marshal.ReleaseComObject(condition); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (cells != null) { Marshal.ReleaseComObject(cells); }
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (conditions != null) { Marshal.ReleaseComObject(conditions); }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the SourceData of each pivot table on each sheet and records the tables whose
        /// source names another workbook.
        /// </summary>
        List<LinkNode> GetLinksFromWorksheetPivotTables(Excel.Sheets sheets, Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            if (sheets == null || sheets.Count <= 0) { return result; }
            for (int x = 1; x <= sheets.Count; x++)
            {
                Worksheet ws = null;
                PivotTables pivotTables = null;
                try
                {
                    ws = (Worksheet)sheets[x];
                    if (ws == null) { continue; }
                    // Missing.Value returns every pivot table on the sheet.
                    pivotTables = (PivotTables)ws.PivotTables(Missing.Value);
                    if (pivotTables == null || pivotTables.Count <= 0) { continue; }
                    for (int y = 1; y <= pivotTables.Count; y++)
                    {
                        PivotTable pivotTable = null;
                        try
                        {
                            pivotTable = pivotTables.Item(y);
                            if (pivotTable == null) { continue; }
                            // Convert.ToString turns a missing source into an empty string, which
                            // IsLinked then rejects.
                            string dataSource = Convert.ToString(pivotTable.SourceData);
                            if (!IsLinked(LinkTarget.PivotTables, dataSource)) { continue; }
                            result.Add(new LinkNode(dataSource, pivotTable, ws, y));
                        }
                        finally
                        {
                            // There is no catch at this level. A failing pivot table ends the scan
                            // of its sheet through the outer catch.
                            if (pivotTable != null) { Marshal.ReleaseComObject(pivotTable); }
                        }
                    }
                }
                catch { continue; } // Continue to next item if error happens (e.g. cast failed, method or property fail, etc.)
                finally
                {
                    if (ws != null) { Marshal.ReleaseComObject(ws); }
                    if (pivotTables != null) { Marshal.ReleaseComObject(pivotTables); }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the cells on each sheet that carry data validation and records those whose first
        /// validation formula mentions another workbook.
        /// </summary>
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
                    // SpecialCells throws when a sheet has no validated cells. The outer catch
                    // turns that into skipping the sheet.
                    validationCells = cells.SpecialCells(XlCellType.xlCellTypeAllValidation);
                    if (validationCells == null || validationCells.Count <= 0) { continue; }
                    // A validation applied to blocks apart is several areas: Rows, Columns and the cells' indexes are those of one area
                    areas = validationCells.Areas;
                    // Each area is a rectangular block, so the nested loops cover exactly the
                    // cells of that block.
                    for (int a = 1; a <= areas.Count; a++)
                    {
                        Excel.Range area = null;
                        try
                        {
                            area = areas[a];
                            // Rows and columns are kept in variables declared outside the loop.
                            // This lets the sheet-level finally release them if an area fails part
                            // way through.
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
                                        // Row and column are relative to the area's top-left cell.
                                        // For example, an area starting at C5 gives C5 for [1,1]
                                        // and D6 for [2,2].
                                        cell = (Excel.Range)area[row, col];
                                        if (cell == null) { continue; }
                                        cellValidation = cell.Validation;
                                        if (cellValidation == null) { continue; }
                                        // As with conditional formats, only Formula1 is checked. A
                                        // list validation such as "=[Book2.xlsx]Lists!$A$1:$A$9"
                                        // matches because of its "[".
                                        string formula = cellValidation.Formula1;
                                        if (!IsLinked(LinkTarget.DataValidation, formula)) { continue; }
                                        // The extra true argument separates this constructor call
                                        // from the one used for linked cell formulas.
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
                            // Setting the variable to null after release stops the outer finally
                            // from releasing the same object a second time.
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
                    // These run only when an area failed before its own finally could clear them.
                    if (rows != null) { Marshal.ReleaseComObject(rows); }
                    if (columns != null) { Marshal.ReleaseComObject(columns); }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks Excel for the workbook's registered link sources of two kinds, Excel links and OLE
        /// links. Each source becomes one node tagged with its kind.
        /// </summary>
        List<LinkNode> GetStandardLinks()
        {
            // A fresh workbook reference is fetched here and released in this method's finally
            // block, apart from the one GetItems holds.
            Excel.Workbook wb = ExcelUtil.GetWorkbook();
            List<LinkNode> result = new List<LinkNode>();
            try
            {
                if (wb == null) { return result; }

                // Get excel links
                IEnumerable<string> links = (IEnumerable<string>)wb.LinkSources(XlLinkType.xlLinkTypeExcelLinks);
                // A null result is skipped, and the OLE query below still runs.
                if (links != null)
                {
                    foreach (string link in links)
                    {
                        result.Add(new LinkNode(link, XlLinkType.xlLinkTypeExcelLinks));
                    }
                }
                // OLE links are queried even when the Excel link query returned nothing.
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
                // Any failure is logged and whatever was collected before it is still returned.
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "GetStandardLinks");
            }
            finally
            {
                // Garbage collector
                if (wb != null) { Marshal.ReleaseComObject(wb); }
            }
            return result;
        }

        /// <summary>
        /// Records each workbook-level name whose RefersTo points into another workbook. The node
        /// is given the file path taken from that reference rather than the whole formula.
        /// </summary>
        List<LinkNode> GetLinksFromNames(Excel.Workbook wb)
        {
            List<LinkNode> result = new List<LinkNode>();
            // The names come from ExcelUtil.GetNames with the workbook as source, not from the wb
            // argument. The wb argument is only passed on to the nodes.
            Names names = ExcelUtil.GetNames(null, NameSource.Workbook);
            try
            {
                if (names == null || names.Count <= 0) { return result; }
                for (int x = 1; x <= names.Count; x++)
                {
                    Microsoft.Office.Interop.Excel.Name excelName = null;
                    try
                    {
                        excelName = names.Item(x);
                        if (excelName == null) { continue; }
                        string refersToFormula = Convert.ToString(excelName.RefersTo);
                        if (!IsLinked(LinkTarget.Names, refersToFormula)) { continue; }

                        // The path starts two characters after "='" and ends just before "]". For
                        // "='C:\dir\[Book2.xlsx]Sheet1'!$A$1", start is 2 and end is 19.
                        int start = refersToFormula.IndexOf("='") + 2;
                        int end = refersToFormula.IndexOf("]") - 1;
                        // A reference without a backslash carries no folder path and is skipped.
                        int filenameEnd = refersToFormula.IndexOf("\\");
                        if (start < 0 || end < 0 || filenameEnd < 0) { continue; }
                        // Substring(2, 18) gives "C:\dir\[Book2.xlsx", and removing the brackets
                        // gives "C:\dir\Book2.xlsx".
                        string fileName = refersToFormula.Substring(start, end - start + 1).Replace("[", "").Replace("]", "");
                        result.Add(new LinkNode(fileName, excelName, wb));
                    }
                    finally
                    {
                        // Each name is released as soon as it is tested. The Names collection is
                        // released once, after the loop.
                        if (excelName != null) { Marshal.ReleaseComObject(excelName); }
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

        /// <summary>
        /// Decides from text alone whether a formula refers to another workbook. Cells need both
        /// "[" and ".xl", every other target needs only "[", and unknown targets return false.
        /// </summary>
        bool IsLinked(LinkTarget target, string link)
        {
            switch (target)
            {
                case LinkTarget.Cells:
                    // The extra ".xl" test for cells stops structured table references, which also
                    // use brackets, from being counted as links.
                    if (link.IndexOf("[") > -1) { return link.IndexOf(".xl") > -1; }
                    return false;
                case LinkTarget.Charts:
                case LinkTarget.ConditionalFormatting:
                case LinkTarget.DataValidation:
                case LinkTarget.Names:
                case LinkTarget.PivotTables:
                case LinkTarget.Shapes:
                    // For these sources a "[" alone is enough. For example,
                    // "=SERIES(,'[Book2.xlsx]S'!$A$1:$A$3,,1)" counts as a link.
                    return link.IndexOf("[") > -1;
            }
            return false;
        }
    }
}
