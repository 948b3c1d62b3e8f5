/*
 * Wraps a chart, a workbook name or a worksheet name as items for reconnect selection lists. Each
 * item has an IsValid flag and a ToString that supplies the displayed text. Only the chart item
 * touches Excel when it is built. The workbook and sheet items store names and look up the live
 * objects by name only when GetWorkbook or GetWorksheet is called.
 */
using System.Windows.Forms;
using XLChart = Microsoft.Office.Interop.Excel.Chart;
using XLShape = Microsoft.Office.Interop.Excel.Shape;
using XLSheet = Microsoft.Office.Interop.Excel.Worksheet;
using XLWB = Microsoft.Office.Interop.Excel.Workbook;

namespace IxreLio.Common.Links.ExcelLinks.Reconnect
{
    internal class ReconnectToChartComboItem
    {
        internal ExportableChart Chart;
        internal bool IsValid;
        internal string ChartName;

        /// <summary>
        /// With a null shape nothing is set, so IsValid stays false and ToString returns null. A
        /// chart counts as valid only if it reports a non-empty name and HasChart is true.
        /// </summary>
        internal ReconnectToChartComboItem(XLShape shape, XLSheet ws, XLWB wb)
        {
            if (shape == null)
                return;
            Chart = new ExportableChart(shape, ws, wb, true);

            if (Chart == null)
                return;
            ChartName = Chart.GetChartName();
            IsValid = !string.IsNullOrEmpty(ChartName) && Chart.HasChart;
        }

        public override string ToString()
        {
            return ChartName;
        }
    }
    internal class ReconnectToFileComboItem : Excel.Selection.ExcelItem
    {
        internal bool IsValid;

        internal ReconnectToFileComboItem(string wbName)
        {
            IsValid = !string.IsNullOrEmpty(wbName);
            WorkbookName = wbName;
        }
        internal XLWB GetWorkbook()
        {
            return Util.ExcelUtil.GetWorkbook(WorkbookName);
        }

        public override string ToString()
        {
            return WorkbookName;
        }
    }
    internal class ReconnectToSheetComboItem : Excel.Selection.ExcelItem
    {
        internal bool IsValid;

        internal ReconnectToSheetComboItem(string wb, string ws)
        {
            IsValid = !string.IsNullOrEmpty(wb) && !string.IsNullOrEmpty(ws);
            WorkbookName = wb;
            WorksheetName = ws;
        }
        public XLSheet GetWorksheet()
        {
            return Util.ExcelUtil.GetWorksheet(WorksheetName, WorkbookName);
        }

        public override string ToString()
        {
            return WorksheetName;
        }
    }
}
