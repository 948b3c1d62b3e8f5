using System;
using IxreLio.Common.Links;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using IxreLio.PowerPoint.Links.Lists;
using PPInterop = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.Finalize
{
    static class FinalizePresentationController
    {
        internal static void ApplyFinalizeStatus(PPInterop.Presentation p)
        {
            if (FinalizeController.IsCurrentFileFinal())
            {
                HyperlinkController.FinalizeHyperlinks(p);
            }
            else
            {
                HyperlinkController.ReleaseHyperlinks(p);
            }
        }

        internal static void ToggleFinalize()
        {
            PPInterop.Presentation workbook = PPUtil.GetPresentation(null);
            try
            {
                if (string.IsNullOrEmpty(workbook.FullName) || (!System.IO.File.Exists(workbook.FullName) && !SharePointUtil.IsSavedOnWeb(workbook.FullName)))
                {
                    Notifications.ShowError("Please save your presentation first.");
                    return;
                }

                if (FinalizeController.GetIsFinalStatus(workbook))
                {
                    FinalizeController.SetIsFinalStatus(workbook, false);
                }
                else
                {
                    FinalizeController.SetIsFinalStatus(workbook, true);
                }

                FinalizePresentationController.ApplyFinalizeStatus(workbook);
                ThisAddIn.Instance.InvalidateDynamicButtons();

                PPLinkedItemsController.ShowReconnectionPane(true, true);
            }
            finally
            {
                if (workbook != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook); }
            }
        }

        internal static void ShowStandardLinkedTextsEvent(object sender, EventArgs e)
        {
            ToggleFinalize();
        }
    }
}
