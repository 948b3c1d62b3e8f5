/*
 * Captures an Excel shape, chart, range, defined name or worksheet as plain strings and numbers,
 * so no COM reference outlives construction, and can later bring that location back on screen.
 * Each constructor fills the fields it can reach, routing ranges through GetRangeAddress and
 * sheets through FetchWorksheetDetails. COM objects a constructor obtains itself are released in
 * finally blocks, while objects passed in stay owned by the caller. Activate reverses the path: it
 * finds the sheet by name, activates it, then goes to the stored R1C1 addresses through the
 * application. GetId joins workbook, sheet and A1 range into a key.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;

namespace IxreLio.Excel.Selection
{
    /// <summary>
    /// Setters are private protected, so only this class and derived classes in the same assembly
    /// can fill the snapshot.
    /// </summary>
    internal class ExcelItem : Activateable
    {
        public string WorkbookName { get; private protected set; }
        public string WorksheetName { get; private protected set; }
        public string RangeAddress { get; private protected set; }
        public string RangeAddressR1C1 { get; private protected set; }
        public string CellAddress { get; private protected set; }
        public string CellAddressR1C1 { get; private protected set; }
        public string HighlightRangeAddress { get; private protected set; }
        public string HighlightRangeAddressR1C1 { get; private protected set; }
        public bool WorksheetHidden { get; private protected set; }
        public int ShapeID { get; private protected set; }
        public string ShapeName { get; private protected set; }
        public int Column { get; private protected set; }
        public int Row { get; private protected set; }
        public int CellCount { get; private protected set; }
        public string Name { get; private protected set; }
        public double Top { get; private protected set; }
        public double Left { get; private protected set; }
        public double Width { get; private protected set; }
        public double Height { get; private protected set; }
        public string AlternativeText { get; private protected set; }

        public bool IsGlobalName { get; private protected set; }

        /// <summary>
        /// HasRange is false when no range was read, for example after a chartOnly skip, a failed
        /// name lookup or a null range.
        /// </summary>
        public bool HasRange => !string.IsNullOrEmpty(RangeAddress);
        public bool HasWorksheet => !string.IsNullOrEmpty(WorksheetName);
        public bool HasWorkbook => !string.IsNullOrEmpty(WorkbookName);

        /// <summary>
        /// Leaves every field at its default, so HasRange, HasWorksheet and HasWorkbook all start
        /// false.
        /// </summary>
        internal ExcelItem() { }
        /// <summary>
        /// Copies each of the 21 settable properties; because they are strings and value types, the
        /// copy shares no mutable state with the original.
        /// </summary>
        internal ExcelItem(ExcelItem copy)
        {
            ShapeID = copy.ShapeID;
            ShapeName = copy.ShapeName;
            WorksheetName = copy.WorksheetName;
            WorkbookName = copy.WorkbookName;
            RangeAddress = copy.RangeAddress;
            CellAddress = copy.CellAddress;
            Name = copy.Name;
            IsGlobalName = copy.IsGlobalName;
            RangeAddressR1C1 = copy.RangeAddressR1C1;
            CellAddressR1C1 = copy.CellAddressR1C1;
            HighlightRangeAddress = copy.HighlightRangeAddress;
            HighlightRangeAddressR1C1 = copy.HighlightRangeAddressR1C1;
            WorksheetHidden = copy.WorksheetHidden;
            Column = copy.Column;
            Row = copy.Row;
            CellCount = copy.CellCount;
            Top = copy.Top;
            Left = copy.Left;
            Width = copy.Width;
            Height = copy.Height;
            AlternativeText = copy.AlternativeText;
        }

        internal ExcelItem(Worksheet ws)
        {
            FetchWorksheetDetails(ws);
        }

        internal ExcelItem(Microsoft.Office.Interop.Excel.Shape shape, Worksheet ws, Workbook wb,
            bool fetchShapeDetails = true, bool chartOnly = false)
        {
            // A non-chart shape under chartOnly returns before anything is read, leaving an empty
            // item.
            if (chartOnly)
            {
                if (shape.HasChart != Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return;
                }
            }
            // Alt text and geometry are best effort: if a read throws, the reads after it stay at
            // zero or null and construction carries on.
            try
            {
                AlternativeText = shape.AlternativeText;
                if (fetchShapeDetails)
                {
                    Top = shape.Top;
                    Left = shape.Left;
                    Width = shape.Width;
                    Height = shape.Height;
                }
            }
            catch
            {
                // ignored
            }

            // When details are skipped, ShapeID stays 0.
            if (fetchShapeDetails)
            {
                ShapeID = GetShapeId(shape);
            }

            // Prefers the shape's title and falls back to its name when the title is null or
            // empty.
            ShapeName = string.IsNullOrEmpty(shape.Title) ? shape.Name : shape.Title;

            FetchWorksheetDetails(ws);

            WorkbookName = wb?.Name;

            // The range may be null, which GetRangeAddress ignores; it is released here because
            // this constructor obtained it.
            Range chartRange = shape.GetChartRange();

            try
            {
                GetRangeAddress(chartRange);
            }
            finally
            {
                if (chartRange != null)
                {
                    Marshal.ReleaseComObject(chartRange);
                }
            }
        }

        internal ExcelItem(Range r, string worksheetName, string workbookName = null)
        {
            GetRangeAddress(r);
            WorksheetName = worksheetName;
            WorkbookName = workbookName;
        }

        internal ExcelItem(Range r, Worksheet w, Workbook wb = null) : this(r, w?.Name, wb?.Name)
        {
        }

        internal ExcelItem(Name n, Worksheet ws, Workbook wb)
        {
            Name = n.Name;

            WorksheetName = ws?.Name;
            WorkbookName = wb?.Name;

            // Get local or global name properly

            dynamic parent = null;
            try
            {
                parent = n.Parent;
                // A name whose parent is the workbook is global; otherwise it is sheet-scoped, and
                // when no sheet was passed, the parent's name fills WorksheetName.
                IsGlobalName = parent != null && COMUtil.GetType(parent) == ComType.Workbook;
                if (!IsGlobalName && WorksheetName == null) WorksheetName = parent?.Name;
            }
            catch
            {
                // ignored
            }
            finally
            {
                // parent is dynamic, so it is checked as a COM object before release.
                if (parent != null && Marshal.IsComObject(parent))
                {
                    Marshal.ReleaseComObject(parent);
                }
            }

            Range r = null;
            try
            {
                // RefersToRange throws for names that do not point at a range, such as constants;
                // the catch then leaves the range fields empty.
                r = n.RefersToRange;
                GetRangeAddress(r);
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (r != null)
                {
                    Marshal.ReleaseComObject(r);
                }
            }
        }

        private void FetchWorksheetDetails(Worksheet ws)
        {
            if (ws == null)
            {
                return;
            }

            WorksheetName = ws.Name;
            // Anything other than xlSheetVisible, meaning hidden or very hidden, counts as hidden.
            WorksheetHidden = ws.Visible != XlSheetVisibility.xlSheetVisible;
        }

        /// <summary>
        /// For a chart shape this returns the index of its ChartObject instead of the shape ID, so
        /// the two kinds of ID come from different numbering. Plain shapes and null chart or parent
        /// lookups fall back to shape.ID.
        /// </summary>
        private int GetShapeId(Microsoft.Office.Interop.Excel.Shape shape)
        {
            ChartObject chartObject = null;
            Chart chart = null;

            try
            {
                if (shape.HasChart != Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return shape.ID;
                }

                chart = shape.Chart;
                if (chart == null)
                {
                    return shape.ID;
                }

                // The finally block still releases chart and chartObject after each of these
                // returns.
                chartObject = (ChartObject)chart.Parent;
                if (chartObject == null)
                {
                    return shape.ID;
                }

                return chartObject.Index;
            }
            finally
            {
                if (chartObject != null)
                {
                    Marshal.ReleaseComObject(chartObject);
                }

                if (chart != null)
                {
                    Marshal.ReleaseComObject(chart);
                }
            }
        }

        /// <summary>
        /// fastCheck stores only the A1 RangeAddress, which is enough for HasRange and GetId.
        /// Addresses are absolute, for example $B$2:$C$4 in A1 style and R2C2:R4C3 in R1C1 style.
        /// If a read throws, fields assigned before it keep their new values.
        /// </summary>
        private protected void GetRangeAddress(Range r, bool fastCheck = false)
        {
            if (r == null)
            {
                return;
            }

            Range cells = null;
            try
            {
                RangeAddress = r.Address[true, true, XlReferenceStyle.xlA1];
                if (fastCheck)
                {
                    return;
                }

                RangeAddressR1C1 = r.Address[true, true, XlReferenceStyle.xlR1C1];
                CellAddress = r.Address[true, true, XlReferenceStyle.xlA1];
                CellAddressR1C1 = r.Address[true, true, XlReferenceStyle.xlR1C1];
                HighlightRangeAddressR1C1 = ExcelUtil.GetHighlightRangeAddress(r, XlReferenceStyle.xlR1C1);
                HighlightRangeAddress = ExcelUtil.GetHighlightRangeAddress(r, XlReferenceStyle.xlA1);
                // Row and Column are those of the top-left cell; for $B$2:$C$4 both are 2.
                Row = r.Row;
                Column = r.Column;

                cells = r.Cells;

                if (cells == null)
                {
                    return;
                }

                // For $B$2:$C$4, CellCount is 6.
                CellCount = cells.Count;
            }
            catch
            {
                // Can happen if selection isn't a range or chart
            }
            finally
            {
                if (cells != null)
                {
                    Marshal.ReleaseComObject(cells);
                }
            }
        }

        /// <summary>
        /// Activation runs in three stages, each with its own error handling, so a failure in one
        /// does not stop the next.
        /// </summary>
        internal override void Activate(bool scroll = false, bool withOffset = false)
        {
            Worksheet ws = null;
            try
            {
                // The sheet is found by name only; a null result skips activation without error.
                ws = ExcelUtil.GetWorksheet(WorksheetName, null);
                ws?.Activate();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, nameof(Activate));
            }
            finally
            {
                if (ws != null)
                {
                    Marshal.ReleaseComObject(ws);
                }
            }

            bool release;
            // release tells whether this method owns the app reference and must release it.
            _Application app = ExcelUtil.GetExcelApp(out release);

            if (app == null)
            {
                return;
            }

            try
            {
                // With withOffset, Goto first jumps to the highlight range, passing scroll so that
                // range can be moved to the window's top-left. The later Goto then selects the
                // real range without scrolling.
                if (!string.IsNullOrEmpty(HighlightRangeAddressR1C1) && withOffset)
                {
                    app.Goto(HighlightRangeAddressR1C1, scroll);
                }
            }
            catch
            {
                // could not initially select highlight range
            }

            Range r = null;
            try
            {
                // Returning here still runs the finally block, so ScreenUpdating is restored and
                // app is released.
                if (string.IsNullOrEmpty(RangeAddressR1C1))
                {
                    return;
                }

                try
                {
                    // A failed range activation is ignored because the following Goto selects the
                    // address anyway.
                    r = this.GetRange();
                    r?.Activate();
                }
                catch
                {
                    // ignored
                }

                app?.Goto(RangeAddressR1C1, false);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, nameof(Activate));
            }
            finally
            {
                if (app != null)
                {
                    // ScreenUpdating is forced back on in every path that obtained the app,
                    // whatever its value was before.
                    app.ScreenUpdating = true;
                    if (release)
                    {
                        Marshal.ReleaseComObject(app);
                    }
                }

                if (r != null)
                {
                    Marshal.ReleaseComObject(r);
                }
            }
        }

        /// <summary>
        /// Builds a key such as Book1.xlsx_Sheet1_$A$1:$B$2. Null parts become empty, so an item
        /// with only a sheet yields _Sheet1_, and two items over the same range share a key.
        /// </summary>
        internal string GetId()
        {
            return WorkbookName + "_" + WorksheetName + "_" + RangeAddress;
        }
    }
}
