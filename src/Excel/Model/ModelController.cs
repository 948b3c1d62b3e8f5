using System.Runtime.InteropServices;
using IxreLio.Common.Util;

namespace IxreLio.Excel.Model
{
    internal static class ModelController
    {
        /// <summary>
        /// Protects / unprotects a sheet of the active (model) workbook with the models' sheet password
        /// </summary>
        internal static void SetSheetLock(string worksheetName, bool @lock)
        {
            var ws = ExcelUtil.GetWorksheet(worksheetName);
            if (ws == null) return;

            try
            {
                var password = ThisAddIn.Instance.GetSheetPassword();

                if (@lock)
                    ws.Protect(password);
                else
                    ws.Unprotect(password);
            }
            finally
            {
                // Released even if Protect or Unprotect throws.
                Marshal.ReleaseComObject(ws);
            }
        }
    }
}
