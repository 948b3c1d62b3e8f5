/*
 * Maps the add-in's current Office host to the matching MethodSource value for error logging.
 * Word, PowerPoint and Excel map to their own values, and any other host falls back to Library.
 * The short LogError overload uses this to tag its entries.
 */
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
            MethodSource source = MethodSource.Library;
            switch (ThisAddIn.Instance.HostType)
            {
                case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                    source = MethodSource.Word;
                    break;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                    source = MethodSource.PowerPoint;
                    break;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:
                    source = MethodSource.Excel;
                    break;
            }
            return source;
        }
    }
}
