/*
 * Wraps an Excel chart shape together with its worksheet and workbook identity (kept by ExcelItem)
 * so that it can be exported or found again later. An instance is built from a shape directly,
 * from a chart selection, or as a copy. A selection is resolved to its chart object and then to
 * the worksheet shape that has the same name. GetShape and GetChart look the shape up again on
 * each call instead of holding a COM reference.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;

namespace IxreLio.Common.Links
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// An Excel chart that can be exported (or is the source of a link)
    /// </summary>
    internal class ExportableChart : ExcelItem
    {
        /// <summary>
        /// Comes from the shape's HasChart tri-state; the copy constructor can clear it when the
        /// shape is gone.
        /// </summary>
        public bool HasChart { get; private set; }

        /// <summary>
        /// The empty instance from the private constructor keeps HasChart false and so is never
        /// valid.
        /// </summary>
        public bool IsValid => HasChart && HasWorkbook && HasWorksheet && !string.IsNullOrEmpty(ShapeName);

        /// <summary>
        /// Empty result that FromSelection returns when the selection is not a chart or can't be
        /// resolved.
        /// </summary>
        private ExportableChart() { }

        internal ExportableChart(Excel.Shape s, Excel.Worksheet ws, Excel.Workbook wb, bool fetchShapeDetails = true)
            : base(s, ws, wb, fetchShapeDetails, true)
        {
            // Only msoTrue counts; any other tri-state value gives false.
            HasChart = s.HasChart == MsoTriState.msoTrue;
        }

        /// <summary>
        /// The chart of an Excel selection (chart object, chart area or plot area)
        /// </summary>
        internal ExportableChart(dynamic selection) : this(FromSelection((object)selection), false) { }

        /// <summary>
        /// Copy; with checkShape the chart only counts as present if its shape can still be found
        /// </summary>
        internal ExportableChart(ExportableChart copy, bool checkShape) : base(copy)
        {
            HasChart = copy.HasChart;
            // Without checkShape, or when there was no chart, the copy keeps the copied values and
            // makes no COM call.
            if (!checkShape || !HasChart)
            {
                return;
            }
            // The shape is used only as an existence test and released at once; if it can't be
            // found, HasChart and therefore IsValid become false.
            Excel.Shape s = GetShape();
            HasChart = s != null;
            if (s != null)
            {
                Marshal.ReleaseComObject(s);
            }
        }

        private static ExportableChart FromSelection(object selection)
        {
            // Late bound because the selection can be a chart object, chart area or plot area,
            // which share no interop type here.
            dynamic sel = selection, chart = null, chartObject = null;
            Excel.Worksheet ws = null;
            Excel.Workbook wb = null;
            Excel.Shapes shapes = null;
            try
            {
                switch (COMUtil.GetType(selection))
                {
                    case ComType.ChartObject:
                        chartObject = sel;
                        break;
                    case ComType.ChartArea:
                    case ComType.PlotArea:
                        // A chart or plot area climbs two Parents, area to chart to chart object,
                        // to reach the same object a ChartObject selection already is.
                        chart = sel.Parent;
                        chartObject = chart.Parent;
                        break;
                    default:
                        return new ExportableChart();
                }
                // The chart object's Parent is its worksheet and the worksheet's Parent is its
                // workbook.
                ws = (Excel.Worksheet)chartObject.Parent;
                wb = (Excel.Workbook)ws.Parent;
                string name = chartObject.Name;
                shapes = ws.Shapes;
                // COM collections are 1-based, so the loop runs from 1 to Count inclusive; the
                // first shape whose name matches the chart object wins.
                for (int i = 1; i <= shapes.Count; i++)
                {
                    Excel.Shape s = shapes.Item(i);
                    try
                    {
                        if (s != null && s.Name == name)
                        {
                            // The finally below still releases s after this return.
                            return new ExportableChart(s, ws, wb, true);
                        }
                    }
                    finally
                    {
                        if (s != null) Marshal.ReleaseComObject(s);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged without rethrowing, and the empty instance is returned
                // instead.
                Errors.ErrorLogger.LogError(e, Errors.MethodSource.Excel, false, "ExportableChart");
            }
            finally
            {
                if (chart != null) Marshal.ReleaseComObject(chart);
                // The chart object is released only when it was obtained through chart.Parent; in
                // the ChartObject case it is the caller's selection and is left alone.
                if (chartObject != null && chart != null) Marshal.ReleaseComObject(chartObject);
                if (shapes != null) Marshal.ReleaseComObject(shapes);
                if (ws != null) Marshal.ReleaseComObject(ws);
                if (wb != null) Marshal.ReleaseComObject(wb);
            }
            // Reached when no shape matches the name or when an exception was logged.
            return new ExportableChart();
        }

        /// <summary>
        /// Each call returns a new shape reference; the callers shown release it when done.
        /// </summary>
        internal Excel.Shape GetShape()
        {
            return ExcelUtil.GetShape(this);
        }

        internal Excel.Chart GetChart()
        {
            Excel.Shape s = GetShape();
            try
            {
                // The shape is released and only its Chart is returned; a missing shape gives
                // null.
                return s?.Chart;
            }
            finally
            {
                if (s != null) Marshal.ReleaseComObject(s);
            }
        }

        internal bool IsEqual(ExportableChart c)
        {
            // Compares shape id, shape name (via ToString), sheet name and workbook name.
            return c != null && c.ShapeID == ShapeID && c.ToString() == ToString()
                && c.WorksheetName == WorksheetName && c.WorkbookName == WorkbookName;
        }

        internal string GetChartName()
        {
            return ShapeName;
        }

        /// <summary>
        /// Text of the top left cell of the chart's source range
        /// </summary>
        internal string GetRangeValue()
        {
            // Resolves the cell by workbook name, worksheet name and the RangeAddress kept by the
            // base item.
            return ExcelUtil.GetTopLeftCellValue(WorkbookName, WorksheetName, RangeAddress);
        }

        public override string ToString()
        {
            return ShapeName ?? string.Empty;
        }
    }
}
