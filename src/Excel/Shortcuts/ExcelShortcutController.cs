/*
 * Moves the Excel view to a chosen sheet or cell. One method activates the first or last sheet of
 * the workbook that ExcelUtil returns. The other activates and goes to cell (1,1), or to the cell
 * at ExcelUtil's last row and column, on the current worksheet. Each method gets COM objects from
 * ExcelUtil and steps down to the sheet or cell it needs. It releases the objects it holds in a
 * finally block, so returns on null or empty results still release them.
 */
using IxreLio.Common.Util;

namespace IxreLio.Excel.Shortcuts
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class ExcelShortcutController
    {
        internal static void GoToSheet(GoToSheetType type)
        {
            var workbook = ExcelUtil.GetWorkbook();

            Excel.Sheets sheets = null;
            dynamic sheet = null;

            try
            {
                if (workbook == null)
                    return;

                sheets = workbook.Sheets;

                if (sheets == null || sheets.Count <= 0)
                    return;

                // Sheets is indexed from 1, so with 3 sheets Last selects sheets[3] and any other
                // type selects sheets[1].
                sheet = sheets[type == GoToSheetType.Last ? sheets.Count : 1];

                if (sheet == null)
                {
                    return;
                }

                sheet.Activate();
            }
            finally
            {
                if (sheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                }

                if (sheets != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sheets);
                }

                if (workbook != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook);
                }
            }
        }

        internal static void GoToCell(GoToCellType type)
        {
            var excel = ExcelUtil.GetExcelApp(out var release);
            var worksheet = ExcelUtil.GetWorksheet();
            Excel.Range targetCell = null;
            Excel.Range range = null;

            try
            {
                if (worksheet == null)
                    return;

                range = worksheet.Cells;
                if (range == null)
                    return;

                // Any type other than TopLeft uses the last row and column from ExcelUtil, so 20
                // and 5 give cell (20,5).
                var row = type == GoToCellType.TopLeft ? 1 : ExcelUtil.GetLastRow(worksheet);
                var col = type == GoToCellType.TopLeft ? 1 : ExcelUtil.GetLastColumn(worksheet);

                targetCell = range[row, col];
                if (targetCell == null)
                    return;

                targetCell.Activate();
                excel.Goto(targetCell);
            }
            finally
            {
                // The application object is released only when GetExcelApp sets release to true.
                if (excel != null && release)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);

                if (targetCell != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(targetCell);

                if (range != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);

                if (worksheet != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
            }
        }
    }
}
