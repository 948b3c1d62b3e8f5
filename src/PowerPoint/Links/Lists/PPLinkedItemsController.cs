/*
 * Opens or refreshes the reconnection pane with the linked items of the active slide. It remembers
 * the last scanned slide index so that selection events on the same slide skip a rescan. A
 * finalized presentation gets a message instead of the pane. Event-driven calls do nothing while
 * the pane is closed.
 */
using System.Linq;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Finalize;
using IxreLio.PowerPoint.Links.Information;
using IxreLio.PowerPoint.Links.Update;
using PP = Microsoft.Office.Interop.PowerPoint;


namespace IxreLio.PowerPoint.Links.Lists
{
    internal static class PPLinkedItemsController
    {
        /// <summary>
        /// Holds the 1-based SlideIndex that was last scanned, or -1 when no slide was active; each
        /// call compares against it to decide whether to rescan.
        /// </summary>
        internal static int CurrentSlide { get; private set; } = -1;

        internal static void ShowReconnectionPane(bool isFromSelectionChange = false, bool isFromFinalizeStateChange = false)
        {
            if ((isFromFinalizeStateChange | isFromSelectionChange) && ReconnectionController.IsClosed())
                return;

            if (FinalizeController.IsCurrentFileFinal())
            {
                ReconnectionController.ShowDocumentIsFinalMessage(FinalizePresentationController.ToggleFinalizeEvent, VVImages.ReleasePPTIcon);
                return;
            }

            PP.Slide s = PPUtil.GetSlide();
            PP.Presentation p = PPUtil.GetPresentation();

            UpdateablesList updateables;

            try
            {
                if (s == null)
                {
                    // Resetting to -1 makes the next call with any slide count as a slide change,
                    // so it always rescans.
                    CurrentSlide = -1;
                    return;
                }

                if (s.SlideIndex != CurrentSlide)
                {
                    CurrentSlide = s.SlideIndex;
                }
                else if (isFromSelectionChange && !isFromFinalizeStateChange)
                {
                    // If from selectionchange, and no slide change, then no need to refresh below
                    return;
                }

                // Passing true makes GetUpdateablesInSlide show a progress form during the scan;
                // the list is built before the COM objects are released in the finally block.
                updateables = PPUpdateController.GetUpdateablesInSlide(s, true);
            }
            finally
            {
                if (p != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(p);

                if (s != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
            }

            ReconnectionController.ShowReconnectionPane(updateables, isFromSelectionChange, PPLinkInfoController.GetUpdateablesInCurrentSlide);
        }

        internal static void Close()
        {
            ReconnectionController.Close();
        }
    }
}
