/*
 * Describes one Excel export, either a cell range or a chart, and collects exports into a
 * per-workbook list keyed by ID. Each ExcelExport constructor reads what it can from the COM
 * object, swallows failures and sets IsValid last, so a partly read object stays invalid.
 * ExcelExportList.AddExport drops invalid exports and any whose ID is already present. That second
 * case sets HasDuplicates, which the pane uses to show its warning.
 */
using BrightIdeasSoftware;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using IxreLio.Common.Links;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;

namespace IxreLio.Excel.LinkHighlighting
{


    /// <summary>
    /// Constructors decide Type and IsValid; properties such as Value and TypeImage are derived for
    /// list columns.
    /// </summary>
    public class ExcelExport
    {

        /// <summary>
        /// Dictionary key in ExcelExportList, e.g. "$B$2" + "Cell" gives "$B$2Cell". The worksheet
        /// name is not part of it, so the same address and type on two sheets share one ID.
        /// </summary>
        public string ID { get { return this.Address + this.TypeString; } }

        public System.Drawing.Bitmap TypeImage
        {
            get
            {
                switch (this.Type)
                {
                    case ExcelExportType.Cell: return Common.UI.VVImages.CellIcon;
                    case ExcelExportType.Chart: return Common.UI.VVImages.ChartIcon;
                    default: return Common.UI.VVImages.RangeIcon;
                }
            }
        }

        public string TypeString { get { return Enum.GetName(typeof(ExcelExportType), this.Type); } }

        /// <summary>
        /// Shows "-" when no value was read, so the Value column never shows an empty cell.
        /// </summary>
        public string Value { get { return string.IsNullOrEmpty(this.InternalValue) ? "-" : this.InternalValue; } }

        private string InternalValue { get; set; }
        public string WorksheetName { get; private set; }
        public string WorkbookName { get; private set; }
        internal ExportableChart Chart { get; private set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public ExcelExportType Type { get; private set; }
        public bool IsValid { get; private set; }
        public double Left { get; private set; }
        public double Top { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public string HighlightTopLeftCellAddress { get; set; }
        internal ExcelItem Location { get; private set; }

        /// <summary>
        /// A range export starts as Range and becomes Cell when the range has at most one cell.
        /// </summary>
        public ExcelExport(Microsoft.Office.Interop.Excel.Range range, Worksheet ws)
        {
            this.IsValid = false;
            try
            {
                this.Name = range.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                this.Type = ExcelExportType.Range;
                this.WorksheetName = ws.Name;
                this.SetRange(range);
                this.Location = new ExcelItem(range, ws, null);
                // Name, sheet and absolute address must all be non-empty; if any read above threw,
                // IsValid stays false.
                this.IsValid = !string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(this.WorksheetName) && !string.IsNullOrEmpty(this.Address);

            }
            catch { }
            // Cells is its own COM object, released in finally whether or not Count succeeded.
            Microsoft.Office.Interop.Excel.Range cells = null;
            try
            {
                cells = range.Cells;
                if (cells.Count <= 1) this.Type = ExcelExportType.Cell;
            }
            catch
            {

            }
            finally
            {
                if (cells != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
            }
            // The result array is indexed from 1, hence [1, 1] for the first value.
            object[,] values = ExcelUtil.GetRangeContent(range, 1, 1, 0, 0, ContentType.Values);
            // If no content can be read, the export keeps its validity but Value shows "-".
            if (values == null) return;
            this.InternalValue = Convert.ToString(values[1, 1]).Trim();
        }

        /// <summary>
        /// Only shapes that hold a chart become exports; other shapes return early with IsValid
        /// false.
        /// </summary>
        public ExcelExport(Shape shape, Worksheet ws, Workbook wb)
        {
            this.IsValid = false;
            if (shape == null) return;
            if (!shape.HasChart.Equals(Microsoft.Office.Core.MsoTriState.msoTrue)) return;

            this.Chart = new ExportableChart(shape, ws, wb, true);
            if (!this.Chart.IsValid) return;
            this.Name = this.Chart.Name;
            this.Type = ExcelExportType.Chart;
            // A chart has no range of its own, so Address and geometry come from the cell under
            // its top-left corner.
            this.SetRange(shape.TopLeftCell);
            // Chart validity depends only on the sheet being present once the chart itself is
            // valid.
            this.IsValid = ws != null;
            this.InternalValue = "-";
        }

        public Microsoft.Office.Interop.Excel.Range GetRange()
        {
            return ExcelUtil.GetRange(this.WorksheetName, this.Address, this.WorkbookName);
        }

        /// <summary>
        /// The two try blocks are separate, so a failed address read still lets size and position
        /// be read; the highlight address is computed even if both fail.
        /// </summary>
        private void SetRange(Microsoft.Office.Interop.Excel.Range range)
        {
            try
            {
                this.Address = range.get_Address(true, true, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
            }
            catch { }
            try
            {
                this.Height = Convert.ToDouble(range.Height);
                this.Width = Convert.ToDouble(range.Width);
                this.Left = Convert.ToDouble(range.Left);
                this.Top = Convert.ToDouble(range.Top);
            }
            catch { }
            this.HighlightTopLeftCellAddress = ExcelUtil.GetHighlightRangeAddress(range, XlReferenceStyle.xlA1);
        }
    }

    public class ExcelExportList
    {

        public bool HasDuplicates { get; private set; }
        public int Count { get { return this.Content.Count; } }
        /// <summary>
        /// Keyed by ExcelExport.ID; the first export added for an ID is the one kept.
        /// </summary>
        private readonly Dictionary<string, ExcelExport> Content = new Dictionary<string, ExcelExport>();
        public string WorkbookName { get; private set; }

        /// <summary>
        /// If FullName cannot be read, WorkbookName stays null.
        /// </summary>
        public ExcelExportList(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            try
            {
                this.WorkbookName = wb.FullName;
            }
            catch { }
        }

        public void AddExports(List<ExcelExport> exports)
        {
            if (exports == null || exports.Count <= 0) return;
            foreach (ExcelExport export in exports)
                this.AddExport(export);
        }

        public void AddExport(ExcelExport export)
        {
            if (export == null) return;
            if (!export.IsValid) return;
            // A repeated ID is not added but is recorded so the pane can warn that duplicates were
            // shown once.
            if (this.Content.ContainsKey(export.ID))
            {
                this.HasDuplicates = true;
                return;
            }
            this.Content.Add(export.ID, export);
        }

        public List<ExcelExport> GetContent()
        {
            return this.Content.Values.ToList();
        }
    }
}
