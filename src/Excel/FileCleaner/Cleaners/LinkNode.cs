using BrightIdeasSoftware;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using IxreLio.Excel.FileCleaner.Cleaners;
using IxreLio.Excel.Selection;
using System;
using System.Linq;
using System.Windows.Forms;
namespace IxreLio.Excel.FileCleaner.Cleaners
{
    /// <summary>
    /// Node that stores information about a link in an Excel file.
    /// Links can be stored in formulas of cells, formulas of shapes, conditional formatting of cells, formulas of pivot tables and charts,
    /// and references in names.
    /// </summary>
    public class LinkNode : CleaningNode
    {
        /// <summary>
        /// Gets or sets the type of the link.
        /// This defines where the link is stored (which area is affected).
        /// </summary>
        public LinkType Type { get; set; }

        /// <summary>
        /// Gets the name of the type, which is a string representation of the type.
        /// </summary>
        public string TypeName => System.Enum.GetName(typeof(LinkType), Type);

        /// <summary>
        /// Gets or sets the type of the xl link, which is used when breaking a standard link.
        /// </summary>
        public XlLinkType XlLinkType { get; set; }

        // This is used for charts.
        // This stores the object identifier (is -1 if no object is involved, i.e. when the file contains no chart)
        internal int ChartObjectId { get; private set; } = -1;

        // This is used for charts.
        // This stores the series identifier (is -1 if no series is involved)
        internal int ChartSeriesId { get; private set; } = -1;

        // This is used for pivot tables.
        // This stores the pivot table identifier (is -1 if no pivot table is involved, i.e. when the file contains no pivot table)
        internal int PivotTableId { get; private set; } = -1;

        // This is used for conditional formatting.
        // This stores the format condition identifier (is -1 if no conditional formatting is involved)
        internal int FormatConditionId { get; private set; } = -1;

        /// <summary>
        /// Builds a cell-based link node, also used for data validation. Delete has no
        /// DataValidation case, so such nodes reach the default branch and nothing is removed.
        /// </summary>
        public LinkNode(string name, Microsoft.Office.Interop.Excel.Range source, Microsoft.Office.Interop.Excel.Worksheet ws, Microsoft.Office.Interop.Excel.Workbook wb, bool isDataValidation = false)
        {
            ExcelSource = new ExcelItem(source, ws, wb);
            Name = name;
            this.Source = ExcelSource.RangeAddress;
            this.Type = isDataValidation ? LinkType.DataValidation : LinkType.Range;
            this.Tooltip = isDataValidation ? "" : "Delete the Formula from this Cell";
        }

        // Shape
        public LinkNode(string name, Microsoft.Office.Interop.Excel.Shape source, Microsoft.Office.Interop.Excel.Worksheet ws, Microsoft.Office.Interop.Excel.Workbook wb)
        {
            this.Name = name;
            this.ExcelSource = new ExcelItem(source, ws, wb, true, false);
            this.Type = LinkType.Shape;
            this.Source = source.Name;
            this.Tooltip = "Select the shape. The shape's formula appears in the Excel formula bar. Delete the external reference.";
        }

        // Chart
        public LinkNode(string name, Microsoft.Office.Interop.Excel.Worksheet ws, Microsoft.Office.Interop.Excel.Series source, int chartObjectIndex, int chartSeriesIndex)
        {
            this.Name = name;
            this.ExcelSource = new ExcelItem(ws);
            this.ChartObjectId = chartObjectIndex;
            this.ChartSeriesId = chartSeriesIndex;
            this.Type = LinkType.Chart;
            this.Source = source.Name;
            this.Tooltip = "Right - click the chart > Select Data... Click Edit on each series in the Legend Entries (Series) list. " +
                "Remove the external link in the formulas you find there.";
        }

        // Conditional formatting
        public LinkNode(string name, Microsoft.Office.Interop.Excel.Worksheet ws, FormatCondition source, int formatId)
        {
            this.Name = name;
            this.ExcelSource = new ExcelItem(ws);
            this.FormatConditionId = formatId;
            this.Type = LinkType.ConditionalFormatting;
            // External: true makes the address carry the workbook and sheet names as well as the
            // cells, so the shown source tells which file the condition belongs to.
            this.Source = source.AppliesTo.get_Address(ReferenceStyle: XlReferenceStyle.xlA1, External: true);
            this.Tooltip = "Select the cell and open the conditional formatting window(Home > Conditional Formatting). " +
                "Delete the external link from the conditional formatting formula if you see it. " +
                "In some cases, you cannot see external links in the conditional formatting formula. In that scenario, either delete the conditional formatting from the cell, or copy-and-paste a different cell's valid conditional formatting over the top of the affected cell in order to fix the issue.";
        }
        
        // Pivot table
        public LinkNode(string name, Microsoft.Office.Interop.Excel.PivotTable source, Microsoft.Office.Interop.Excel.Worksheet ws, int pivotTableId)
        {
            this.Name = name;
            this.ExcelSource = new ExcelItem(ws);
            this.PivotTableId = pivotTableId;
            this.Type = LinkType.PivotTable;
            // TableRange1 leaves out page fields. Delete removes TableRange2, which includes them,
            // so the range shown here can be smaller than the range deleted.
            this.Source = source.TableRange1.get_Address(ReferenceStyle: XlReferenceStyle.xlA1, External: true);
            this.Tooltip = "Click the PivotTable. In the Excel ribbon, go to Analyze > Change Data Source. Delete the external link from the formula you find there.";
        }

        // Standard links (excels and ole)
        public LinkNode(string name, XlLinkType type)
        {
            this.Name = name;
            this.Type = LinkType.Standard;
            this.Source = name;
            this.XlLinkType = type;
        }

        // named range
        public LinkNode(string name, Microsoft.Office.Interop.Excel.Name source, Microsoft.Office.Interop.Excel.Workbook wb)
        {
            this.Name = name;
            this.Type = LinkType.NamedRange;
            this.ExcelSource = new ExcelItem(source, null, wb);
            // RefersTo is typed object, and Convert.ToString turns null into an empty string
            // rather than throwing.
            this.Source = Convert.ToString(source.RefersTo);
            this.Tooltip = "Open the name manager (Formulas > Name Manager). This named range has been unhidden and you can now delete it manually.";
        }

        /// <summary>
        /// Removes the link in the way its Type requires. Every exception is logged as a soft error
        /// and swallowed, so a caller deleting many nodes continues past one that fails. Each COM
        /// object fetched here is released in a finally block.
        /// </summary>
        public override void Delete()
        {
            try
            {
                switch (this.Type)
                {
                    case LinkType.Standard:
                        Microsoft.Office.Interop.Excel.Workbook wb = ExcelUtil.GetWorkbook();
                        // A lookup that returns null is skipped without notice, here and in the
                        // other branches.
                        if (wb != null)
                        {
                            try
                            {
                                // This will break the external link from the file in two ways:
                                // 1) The formulas themselves will break
                                // 2) The "Edit Links" function in the Data tab of an Excel file will no longer show links to the deleted file
                                wb.BreakLink(this.Name, this.XlLinkType);
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                            }
                        }
                        break;
                    case LinkType.Range:
                        Microsoft.Office.Interop.Excel.Range range = ExcelUtil.GetRange(this.ExcelSource);
                        if (range != null)
                        {
                            try
                            {
                                // An empty Formula empties the cell entirely, so the cell's value
                                // goes along with the external reference.
                                range.Formula = "";
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                            }
                        }
                        break;
                    case LinkType.Shape:
                        Microsoft.Office.Interop.Excel.Shape shape = ExcelUtil.GetShape(this.ExcelSource);
                        object drawingObject = null;
                        if (shape != null)
                        {
                            try
                            {
                                drawingObject = shape.DrawingObject;
                                // This break leaves the switch from inside try. The finally still
                                // runs, so the shape is released on this path too.
                                if (drawingObject == null)
                                {
                                    break;
                                }
                                ((dynamic)drawingObject).Formula = ""; // late bound: reflection sees no members on a COM object
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                                // DrawingObject comes back as a plain object. ReleaseComObject
                                // throws ArgumentException for a value that is not a COM object,
                                // hence the IsComObject check.
                                if (drawingObject != null && System.Runtime.InteropServices.Marshal.IsComObject(drawingObject))
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(drawingObject);
                                }
                            }
                        }
                        break;
                    case LinkType.Chart:
                        // The series is found again from the stored indexes and worksheet name
                        // rather than from the object seen during the scan.
                        Microsoft.Office.Interop.Excel.Series series = ExcelUtil.GetChartSeries(ChartSeriesId, ChartObjectId, this.ExcelSource?.WorksheetName);
                        if (series != null)
                        {
                            try
                            {
                                series.Formula = "";
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(series);
                            }
                        }
                        break;
                    case LinkType.ConditionalFormatting:
                        Microsoft.Office.Interop.Excel.FormatCondition condition = ExcelUtil.GetFormatCondition(this.FormatConditionId, this.ExcelSource?.WorksheetName);
                        if (condition != null)
                        {
                            try
                            {
                                // The whole condition is deleted, not just its formula, because an
                                // external reference inside it is not always visible for editing,
                                // as the tooltip explains.
                                condition.Delete();
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(condition);
                            }
                        }
                        break;
                    case LinkType.PivotTable:
                        Microsoft.Office.Interop.Excel.PivotTable pivotTable = ExcelUtil.GetPivotTable(this.PivotTableId, this.ExcelSource?.WorksheetName);
                        if (pivotTable != null)
                        {
                            Range tableRange = null;
                            try
                            {
                                // TableRange2 covers the pivot table including its page fields,
                                // and deleting that range removes the pivot table itself.
                                tableRange = pivotTable.TableRange2;
                                if (tableRange != null)
                                {
                                    tableRange.Delete();
                                }
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(pivotTable);
                                if (tableRange != null)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tableRange);
                                }
                            }
                        }
                        break;
                    case LinkType.NamedRange:
                        Microsoft.Office.Interop.Excel.Name excelName = ExcelUtil.GetName(this.ExcelSource);
                        if (excelName != null)
                        {
                            try
                            {
                                // This link breaker works by unhiding the name and deleting it manually, as this forces Excel to verify the name
                                // Simply deleting it fails, because if the name still contains a link it will be marked as hiden and stays in the file
                                excelName.Visible = true;
                                excelName.Delete();
                            }
                            finally
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(excelName);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
            }
        }

        /// <summary>
        /// No column has its own tooltip, so every index yields an empty string.
        /// </summary>
        public override string GetTooltip(int columnIndex)
        {
            switch (columnIndex)
            {
                default:
                    return string.Empty;
            }
        }
    }
}
