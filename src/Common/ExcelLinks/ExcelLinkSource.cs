/*
 * Records where a link's content lives in Excel: the workbook name and path, either a chart
 * (ChartSource) or a defined name (RangeName), and the sheet and address in RefersTo. The two
 * Excel constructors read these values from live COM objects that the scanning code supplies, and
 * the copy constructor duplicates them. GetText, GetRange and the GoTo methods look the workbook
 * and range up again through ExcelUtil on each call, act on them, and release what they obtained.
 * Navigation failures are swallowed or logged, so a workbook or range that cannot be found leaves
 * Excel unchanged.
 */
using System.Linq;
using System.Runtime.InteropServices;
using IxreLio.Common.Links;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;
using System;

namespace IxreLio.Common.ExcelLinks
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal class ExcelLinkSource : ExcelItem
    {
        //Shape Source Variables
        public ExportableChart ChartSource { get; private set; }
        /// <summary>
        /// RangeName is set only by the defined-name constructor, and ChartSource only by the chart
        /// constructor.
        /// </summary>
        public string RangeName { get; private set; }
        public string WorkbookPath { get; private set; }
        public RefersTo RefersTo { get; private set; }

        //Validity check for LinkTypes
        internal bool IsValid(LinkType type)
        {
            // Range needs non-empty WorkbookName and RangeName and a non-empty RefersTo; Chart
            // needs a ChartSource that holds a chart; any other type is invalid. For example, a
            // source built from a chart has a null RangeName, so IsValid(LinkType.Range) is false
            // for it.
            return (type == LinkType.Range) ?
                new[] {WorkbookName, RangeName}.All(x => !string.IsNullOrEmpty(x)) &&
                !RefersTo.IsEmpty :
                type == LinkType.Chart && HasShape;
        }

        //Range properties
        public bool HasRange
        {
            get
            {
                // Unlike IsValid for Range, this does not require RangeName, so a chart source
                // with a parsed address also counts.
                return !RefersTo.IsEmpty && !string.IsNullOrEmpty(WorkbookName);
            }
        }

        //Chart Properties
        public bool HasShape
        {
            get
            {
                return ChartSource != null && ChartSource.HasChart;
            }
        }

        //Copy Constructor
        public ExcelLinkSource(ExcelLinkSource copy)
        {
            // A null argument leaves every property at its default.
            if (copy == null)
            {
                return;
            }

            try
            {
                WorkbookName = copy.WorkbookName;
                WorkbookPath = copy.WorkbookPath;
                RangeName = copy.RangeName;
                ChartSource = copy.ChartSource;
                RefersTo = copy.RefersTo;
            }
            catch
            {
                // Swallow this silently
            }
        }
        
        public ExcelLinkSource(Excel.Workbook wb, Excel.Worksheet ws, Excel.Shape shape, RefersTo refersTo)
        {
            WorkbookName = wb.Name;
            WorkbookPath = wb.FullName;
            ChartSource = new ExportableChart(shape, ws, wb, true);
            RefersTo = refersTo;
        }

        public ExcelLinkSource(Excel.Workbook wb, Excel.Name name, RefersTo refersTo)
        {
            RangeName = name.Name;
            WorkbookName = wb.Name;
            WorkbookPath = wb.FullName;
            RefersTo = refersTo;
        }

        public string GetText()
        {
            // Returns null when there is no address, or when GetRange cannot resolve the sheet and
            // address in the workbook.
            if (!HasRange)
            {
                return null;
            }

            var range = GetRange();

            if (range == null)
            {
                return null;
            }

            try
            {
                return ExcelUtil.GetRangeText(range);
            }
            finally
            {
                Marshal.ReleaseComObject(range);
            }
        }

        /// <summary>
        /// Finds the workbook by name, turns a minimized first window into a maximized one, brings
        /// that window to the foreground and activates the workbook. Errors are logged, and every
        /// COM object is released.
        /// </summary>
        public void GoToFile()
        {
            Excel.Workbook wb = null;
            Excel.Windows windows = null;
            Excel.Window window = null;

            try
            {
                wb = ExcelUtil.GetWorkbook(WorkbookName);

                if (wb == null)
                {
                    return;
                }

                windows = wb.Windows;

                if (windows == null || windows.Count <= 0)
                {
                    return;
                }

                // Excel collections are 1-based, so index 1 is the first window.
                window = windows[1];

                if (window == null)
                {
                    return;
                }

                if (window.WindowState == Excel.XlWindowState.xlMinimized)
                {
                    window.WindowState = Excel.XlWindowState.xlMaximized;
                }

                COMUtil.SetForegroundWindow((IntPtr)window.Hwnd);

                wb.Activate();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, $"GoToFile");
            }
            finally
            {
                if (wb != null)
                {
                    Marshal.ReleaseComObject(wb);
                }

                if (windows != null)
                {
                    Marshal.ReleaseComObject(windows);
                }

                if (window != null)
                {
                    Marshal.ReleaseComObject(window);
                }
            }
        }

        public void GoToChart()
        {
            // Selects the chart's underlying range first and then activates the chart itself.
            GoToRange();

            ChartSource?.Activate(false, true);
        }

        public Excel.Shape GetShape()
        {
            return ExcelUtil.GetShape(ChartSource);
        }
        
        /// <summary>
        /// First tries the highlight address in R1C1 form. If that address is empty or Goto rejects
        /// it, it falls back to the range's own absolute R1C1 address with scrolling turned on.
        /// </summary>
        public void GoToRange()
        {
            bool release;
            var excel = ExcelUtil.GetExcelApp(out release);
            Excel.Range range = null;
            try
            {
                if (excel == null)
                {
                    return;
                }

                range = GetRange();
                
                if (range == null || excel == null)
                {
                    return;
                }

                var address = ExcelUtil.GetHighlightRangeAddress(range, Excel.XlReferenceStyle.xlR1C1);

                if (!string.IsNullOrEmpty(address))
                {
                    try
                    {
                        excel.Goto(address);
                        range.Select();
                        // Returning here skips the fallback Goto below.
                        return;
                    }
                    catch
                    {
                        // Swallow, invalid address, jump to end, not end of the world
                    }   
                }

                try
                {
                    excel.Goto(range.Address[true, true, Excel.XlReferenceStyle.xlR1C1], true);
                }
                catch
                {
                    // Swallow, invalid range, keep it moving
                }
            }
            catch
            {
                // Swallow, range could not be reached
            }
            finally
            {
                if (excel != null && release)
                {
                    Marshal.ReleaseComObject(excel);
                }
                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                }
            }
        }

        /// <summary>
        /// Goes to cell [1,1] of the sheet named in RefersTo; if no cell can be obtained, it only
        /// activates the sheet, if one was found.
        /// </summary>
        public void GoToSheet()
        {
            bool release;
            var excel = ExcelUtil.GetExcelApp(out release);
            Excel.Worksheet ws = null;
            Excel.Range range = null;
            Excel.Range refersToCell = null;
            try
            {
                ws = ExcelUtil.GetWorksheet(RefersTo.Sheet, WorkbookName);

                range = ws?.Cells;

                refersToCell = (Excel.Range)range?[1, 1];

                if (refersToCell == null)
                {
                    ws?.Activate();
                    return;
                }

                excel.Goto(refersToCell);
            }
            catch
            {
                // Swallow, invalid reference
            }
            finally
            {
                if (refersToCell != null)
                {
                    Marshal.ReleaseComObject(refersToCell);
                }

                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                }

                if (excel != null && release)
                {
                    Marshal.ReleaseComObject(excel);
                }

                if (ws != null)
                {
                    Marshal.ReleaseComObject(ws);
                }
            }
        }

        public Excel.Range GetRange()
        {
            // GetText and GoToRange release the returned range themselves.
            return ExcelUtil.GetRange(RefersTo.Sheet, RefersTo.Address, WorkbookName);
        }
    }
}
