/*
 * Routes selection queries to the controller for Word or PowerPoint, chosen from the running
 * add-in's host type. Excel and any other host report no linked selection and ignore GoToSource.
 */
using AddinExpress.MSO;

namespace IxreLio.Common.Selection
{
    internal static class SelectionController
    {
        internal static bool IsSelectionLinked()
        {
            switch ( ThisAddIn.Instance.HostType )
            {
                case ADXOfficeHostApp.ohaWord:
                    return IxreLio.Word.Shapes.WordSelectionController.IsLinked;

                case ADXOfficeHostApp.ohaPowerPoint:
                    return PowerPoint.Selection.PPSelectionController.IsLinked;

                case ADXOfficeHostApp.ohaExcel:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Requires ThisAddIn.Instance to be set, since the host type is read from it without a
        /// null check.
        /// </summary>
        internal static void GoToSource()
        {
            switch ( ThisAddIn.Instance.HostType )
            {
                case ADXOfficeHostApp.ohaWord:
                    Word.Shapes.WordSelectionController.GoToSource();
                    break;

                case ADXOfficeHostApp.ohaPowerPoint:
                    PowerPoint.Selection.PPSelectionController.GoToSource();
                    break;

                case ADXOfficeHostApp.ohaExcel:
                default:
                    break; 
            }
        }
    }
}
