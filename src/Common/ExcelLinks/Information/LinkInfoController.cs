/*
 * Shows the details of one selected link in the link info task pane. While the pane is closed,
 * DisplayLinkInfo checks the list first. A null, empty or multi-link list raises a known error
 * notification, or is silently ignored when the call comes from a selection change. While the pane
 * is open, any list, null included, goes straight to the pane. DisplayLinkInfo and SetPaneLoading
 * both hand TaskPaneController a pane action and a callback that puts the pane into its loading
 * message view.
 */
using System;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Information
{
    static class LinkInfoController
    {
        internal static void DisplayLinkInfo(UpdateablesList links, Func<UpdateablesList> getAllLinksOnElement = null, UpdateablesList allLinks = null, bool fromSelectionChange = false)
        {
            // Validation only runs while the pane is closed; an open pane receives the list as
            // given and decides what to show itself.
            if (IsClosed())
            {
                if (links == null)
                {
                    if (fromSelectionChange) return;
                    UX.Notifications.ShowKnownError(KnownError.NoExportSelection, KnownTitle.None);
                    return;
                }

                if (links.Count <= 0)
                {
                    if (fromSelectionChange) return;
                    UX.Notifications.ShowKnownError(KnownError.ErrorOnLinkExtraction, KnownTitle.None);
                    return;
                }

                if (links.Count > 1)
                {
                    if (fromSelectionChange) return;
                    UX.Notifications.ShowKnownError(KnownError.MultipleLinksSelected, KnownTitle.None);
                    return;
                }
            }

            TaskPaneController.WithTaskPane(ThisAddIn.Instance.LinkInfoPane, delegate (LinkInfoPane pane)
            {
                pane?.SetToFirstOrMessage(links, getAllLinksOnElement, allLinks);
            }, false, true, delegate (LinkInfoPane pane)
            {
                pane.SetMessageView("Please wait, loading...", null, null, null, true);
            });
        }

        internal static bool IsClosed()
        {
            return TaskPaneController.IsPaneClosed(ThisAddIn.Instance.LinkInfoPane);
        }

        internal static void SetPaneLoading()
        {
            TaskPaneController.WithTaskPane(ThisAddIn.Instance.LinkInfoPane, delegate (LinkInfoPane pane)
            {

            }, false, true, delegate (LinkInfoPane pane)
            {
                pane.SetMessageView("Please wait, loading...", null, null, null, true);
            });
        }
    }
}
