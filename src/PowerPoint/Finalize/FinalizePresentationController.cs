/*
 * Flips a presentation's final flag on request and brings its hyperlinks in line with it.
 * ToggleFinalize refuses presentations without a saved location and inverts the stored status
 * through FinalizeController. It then calls ApplyFinalizeStatus, refreshes the add-in's dynamic
 * buttons and shows the reconnection pane, in that order.
 */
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
        /// <summary>
        /// The flag is read through IsCurrentFileFinal, which looks up the presentation under a
        /// null key rather than using p. The hyperlinks that get changed are those of p.
        /// </summary>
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
            PPInterop.Presentation presentation = PPUtil.GetPresentation(null);
            try
            {
                // The presentation passes when its FullName is a file on disk or a location that
                // SharePointUtil reports as saved on the web. Otherwise the user sees the error
                // and the flag is left untouched.
                if (string.IsNullOrEmpty(presentation.FullName) || (!System.IO.File.Exists(presentation.FullName) && !SharePointUtil.IsSavedOnWeb(presentation.FullName)))
                {
                    Notifications.ShowError("Please save your presentation first.");
                    return;
                }

                // The read and the write both resolve the presentation again from its FullName
                // inside FinalizeController.
                if (FinalizeController.GetIsFinalStatus(presentation))
                {
                    FinalizeController.SetIsFinalStatus(presentation, false);
                }
                else
                {
                    FinalizeController.SetIsFinalStatus(presentation, true);
                }

                FinalizePresentationController.ApplyFinalizeStatus(presentation);
                ThisAddIn.Instance.InvalidateDynamicButtons();

                PPLinkedItemsController.ShowReconnectionPane(true, true);
            }
            finally
            {
                if (presentation != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(presentation); }
            }
        }

        /// <summary>
        /// Adapts ToggleFinalize to an event-handler signature; the sender and arguments are
        /// ignored.
        /// </summary>
        internal static void ToggleFinalizeEvent(object sender, EventArgs e)
        {
            ToggleFinalize();
        }
    }
}
