/*
 * Provides static entry points that drive the LinksOnItemPane held by ThisAddIn.Instance through
 * TaskPaneController. They show a loading state with a wait cursor, show an edit-mode message,
 * fill the pane with links, and close the pane or check whether it is closed. Each pane access
 * goes through WithTaskPane and does nothing when the callback gets a null pane, except the
 * edit-mode message, which falls back to a notification.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks.Lists;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Reconnect
{
    internal static class ReconnectionController
    {
        internal static void SetLoading()
        {
            Cursor.Current = Cursors.WaitCursor;
            TaskPaneController.WithTaskPane<LinksOnItemPane>(ThisAddIn.Instance.LinksOnItemPane, pane =>
            {
                if (pane == null)
                {
                    return;
                }

                pane.SetLoading();
            });
        }

        /// <summary>
        /// Only restores the cursor; the pane's loading message is not cleared here.
        /// </summary>
        internal static void StopLoading()
        {
            Cursor.Current = Cursors.Default;
        }

        internal static void ShowDocumentIsFinalMessage(EventHandler action, Bitmap icon)
        {
            TaskPaneController.WithTaskPane<LinksOnItemPane>(ThisAddIn.Instance.LinksOnItemPane, pane =>
            {
                String toDisplay = "Please switch back to edit mode before using this feature.";
                if (pane == null)
                {
                    Notifications.ShowInformation(toDisplay);
                    return;
                }

                // Shows the message in the pane together with a button that runs the given action.
                pane.SetMessageView(toDisplay, actionText: "Switch to edit mode", action: action, icon: icon);
            });
        }

        /// <summary>
        /// For an explicit request, a null or empty list shows the NoLinks notice and stops. Calls
        /// from a selection change go through even when empty, so the pane shows its own message.
        /// Only explicit requests pass getAllElements as the refresh callback; selection-change
        /// calls leave any handler attached earlier in place.
        /// </summary>
        internal static void ShowReconnectionPane(UpdateablesList links, Boolean isFromSelectionChange, Func<UpdateablesList> getAllElements)
        {
            new Notifications();
            if (!isFromSelectionChange)
            {
                if (links == null || links.Count <= 0)
                {
                    Notifications.ShowKnownInformation(KnownError.NoLinks);
                    return;
                }
            }

            TaskPaneController.WithTaskPane<LinksOnItemPane>(ThisAddIn.Instance.LinksOnItemPane, pane =>
            {
                if (pane == null)
                {
                    return;
                }

                pane.RefreshPane(links, isFromSelectionChange ? null : getAllElements);
            });
        }

        internal static void Close()
        {
            TaskPaneController.ToggleTaskPane(ThisAddIn.Instance.LinksOnItemPane, false);
        }

        internal static Boolean IsClosed()
        {
            return TaskPaneController.IsPaneClosed(ThisAddIn.Instance.LinksOnItemPane);
        }
    }
}
