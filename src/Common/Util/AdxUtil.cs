using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Util
{
    internal static class AdxUtil
    {
        public static MethodSource MapHostToMethodSource()
        {
            MethodSource ms = MethodSource.Library;
            switch (ThisAddIn.Instance.HostType)
            {
                case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                    ms = MethodSource.Word;
                    break;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                    ms = MethodSource.PowerPoint;
                    break;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:
                    ms = MethodSource.Excel;
                    break;
            }
            return ms;
        }
    }
}
