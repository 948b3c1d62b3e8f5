/*
 * Wraps one Excel worksheet as an entry in an export list. The constructor reads the sheet's
 * visibility and name, then asks LinkHighlightController for the sheet's export links to set the
 * two flags. The read-only getters turn those flags into an icon or text for display. Activate
 * finds the sheet again through ExcelUtil and releases that COM reference afterwards.
 */
#region

using System.Drawing;
using IxreLio.Common.UI;
using IxreLio.Common.Util;
using IxreLio.Excel.LinkHighlighting;
using IxreLio.Excel.Selection;
using static IxreLio.Common.UI.VVImages;
using static IxreLio.ErrorHandler;

#endregion

namespace IxreLio.Excel.Export
{    
    using Excel = Microsoft.Office.Interop.Excel;
    using _Worksheet = Microsoft.Office.Interop.Excel._Worksheet;

    internal class HardCopySheet : ExcelItem
    {
        public bool IsSelected { get; set; }
        public bool HasJalmeRiaRange { get; set; }

        public Bitmap IsExported
        {
            get
            {
                if(!IsSelected)
                    return null;
                return SuccessIcon;            
            }
        }
        public Bitmap HasExportImage
        {
            get
            {
                if(!HasJalmeRiaRange)
                    return null;
                return SuccessGrayscale;
            }
        }

        public string HasExportText
        {
            get
            {
                if(!HasJalmeRiaRange)
                    return "";
                return "Yes";
            }
        }

        public bool IsVisible { get; private set; }

        public int Rows { get; private set; }
        public int Columns { get; private set; }
        
        /// <summary>
        /// Hidden sheets and sheets with an empty name return early with IsVisible false, both
        /// flags false and Rows and Columns at zero.
        /// </summary>
        internal HardCopySheet(Excel.Worksheet ws, Excel.Workbook wb)
        {
            IsVisible = ws.Visible == Excel.XlSheetVisibility.xlSheetVisible;
            if (!IsVisible)
                return;
            WorksheetName = ws.Name;
            if (string.IsNullOrEmpty(WorksheetName))
            {
                IsVisible = false;
                return;
            }
            ExcelExportList exports = LinkHighlightController.GetLinksInSheet(ws, wb, true, true);
            // A null list counts the same as an empty one, so such sheets show no export mark.
            HasJalmeRiaRange = exports != null && exports.Count > 0;
            // Sheets that have export ranges start out selected.
            IsSelected = HasJalmeRiaRange;
        }

        internal void Activate()
        {
            Excel.Worksheet ws = ExcelUtil.GetWorksheet(this);
            if (ws == null)
                return;
            // The finally block releases the COM reference even when Activate throws.
            try
            {
                ((_Worksheet) ws).Activate();
            }
            finally
            {
                if (ws != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
            }
        }
    }
}
