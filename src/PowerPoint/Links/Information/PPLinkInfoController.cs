/*
 * Gathers the linked items in the current PowerPoint selection and passes them to the shared
 * link-information display. It also passes a callback that can rescan the whole active slide when
 * needed. The slide COM object is released once that scan finishes.
 */
using IxreLio.Common.ExcelLinks.Information;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Links.Update;
using IxreLio.PowerPoint.Selection;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.Links.Information
{
    internal static class PPLinkInfoController
    {
        internal static UpdateablesList GetUpdateablesInCurrentSlide()
        {
            PP.Slide s = PPUtil.GetSlide();

            try
            {                      
                // GetUpdateablesInSlide returns null for a null slide, so this yields null when no
                // slide is active.
                return PPUpdateController.GetUpdateablesInSlide(s);
            }
            finally
            {
                if (s != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
            }
        }

        internal static void DisplayLinkInformation(bool fromSelectionChange = false)
        {
            PPSelectionController.RefreshSelection();

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            UpdateablesList linksToCheck = PPSelectionController.GetLinksFromSelection();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            LinkInfoController.DisplayLinkInfo(linksToCheck, GetUpdateablesInCurrentSlide, null, fromSelectionChange);
        }
    }
}
