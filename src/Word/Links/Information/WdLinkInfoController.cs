/*
 * Connects Word's selection and active page to the shared link-information pane. It marks the pane
 * as loading, gathers at most one link from the selection under a wait cursor, then hands that
 * list and a page-level lookup to the pane.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.ExcelLinks.Information;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using IxreLio.Word.Links.Update;
using IxreLio.Word.Shapes;

namespace IxreLio.Word.Links.Information
{
    static class WdLinkInfoController
    {
        internal static UpdateablesList GetUpdateablesOnCurrentPage()
        {
            // Passed to the pane as a callback so the pane can fetch the active page's links
            // itself.
            return WdUpdateController.GetUpdateables(onlySinglePage: true, p: null);
        }


        internal static void DisplayLinkInformation()
        {
            LinkInfoController.SetPaneLoading();

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            UpdateablesList selectedField = WordSelectionController.GetUpdateablesFromSelection(onlyOneLink: true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            LinkInfoController.DisplayLinkInfo(
                selectedField, GetUpdateablesOnCurrentPage);
        }
    }
}
