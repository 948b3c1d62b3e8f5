/*
 * Base tab for reconnect options: derived pages build their controls in Content and call Reconnect
 * with the chosen source, and this class relocates the link, keeps an undo history and notifies
 * listeners. RefreshLink stores the Updateable before calling the virtual RefreshContent, so a
 * derived page sees the new link. Reconnect snapshots the current link before relocating it and
 * queues that snapshot only after the relocation succeeds. Undo replays the newest snapshot and
 * drops it only on success. Both paths end in AfterReconnect, which refreshes and updates the link
 * and raises OnLinkReconnected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Common.Links;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Util;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions.Tabs
{
    using Excel = Microsoft.Office.Interop.Excel;
    class ReconnectOptionsPage : TabPage
    {
        /// <summary>
        /// Raised after each successful reconnect or undo, carrying the updated link.
        /// </summary>
        public event EventHandler<LinkReconnectedArgs> OnLinkReconnected;

        /// <summary>
        /// Read by this class's constructor to cap Content's height. The base value 0 leaves the
        /// height unconstrained; derived pages override it.
        /// </summary>
        internal virtual int ControlHeight { get { return 0; } }

        protected bool CanUndo
        {
            get
            {
                return UndoQueue != null && UndoQueue.Count > 0;
            }
        }
        /// <summary>
        /// Used as a stack: Reconnect appends the pre-change snapshot, and Undo takes and removes
        /// the last entry.
        /// </summary>
        private readonly List<ReconnectLinkData> UndoQueue = new List<ReconnectLinkData>();

        protected internal Updateable Updateable;
        protected internal readonly TableLayoutPanel Content;
        protected internal readonly Button UndoButton;

        internal ReconnectOptionsPage(string title)
        {
            Text = title;
            BackColor = Color.White;

            Content = new TableLayoutPanel
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(Content);
            // ControlHeight is virtual and resolves to the derived override even inside this base
            // constructor, for example 165 for ReconnectFile.
            Content.MaximumSize = new Size(0, ControlHeight);

            // Created here but placed by the derived page; it is enabled only while the undo queue
            // has entries.
            UndoButton = ButtonFactory.GetButton("Undo", (s, e) => { Undo(); }, DockStyle.None, 90);
            UndoButton.Enabled = false;
        }

        /// <summary>
        /// When silent is set, nothing is shown; otherwise error chooses between an error and an
        /// information notification.
        /// </summary>
        protected internal void ShowMessage(string msg, bool error = true, bool silent = false)
        {
            if (silent) return;
            if (error)
            {
                Notifications.ShowError(msg);
            }
            else
            {
                Notifications.ShowInformation(msg);
            }
        }

        /// <summary>
        /// Null or invalid snapshots are dropped, so a successful reconnect can leave nothing to
        /// undo; the Undo button then follows CanUndo.
        /// </summary>
        private void AddToUndoQueue(ReconnectLinkData undoItem)
        {
            if (undoItem == null)
                return;
            if (!undoItem.IsValid)
                return;

            UndoQueue.Add(undoItem);
        }

        /// <summary>
        /// Points the current link at a new source while showing a progress window. It stops
        /// without changes when the workbook can't be obtained, when CheckNameCountForUserApproval
        /// returns false, when the new source equals the current one, or when it is empty for this
        /// link. The workbook is used only for these checks and is released in the finally.
        /// Exceptions are logged without a message to the user.
        /// </summary>
        internal void Reconnect(string rangeAddress, string workbookName, string worksheetName, ExportableChart chart)
        {
            Excel.Workbook wb = null;
            using (ProgressForm progress = new ProgressForm(true, false, false))
            {
                progress.Show();

                try
                {
                    progress.SetProgress("Preparing link update...", 25);
                    wb = ExcelUtil.GetWorkbook(workbookName);
                    if (wb == null) return;
                    if (!ExcelUtil.CheckNameCountForUserApproval(wb)) return;

                    progress.SetProgress("Building new link...", 50);
                    // Snapshot of the link before any change; it joins the undo queue only once
                    // RelocateLink succeeds.
                    ReconnectLinkData undoItem = new ReconnectLinkData(Updateable);
                    ReconnectLinkData newLink = new ReconnectLinkData(rangeAddress, workbookName, worksheetName, chart);
                    if (newLink.IsIdentical(undoItem))
                    {
                        Notifications.ShowInformation("Please select a source for your link that is not identical to the current one.");
                        return;
                    }
                    if (newLink.IsEmpty(Updateable))
                    {
                        Notifications.ShowKnownError(KnownError.EmptyCellValueForTextExport);
                        return;
                    }

                    progress.SetProgress("Updating link...", 75);
                    if (!Updateable.RelocateLink(newLink))
                    {
                        Notifications.ShowError("Item could not be relinked. Please try again with another file or recreate the link from scratch.");
                        return;
                    }

                    AddToUndoQueue(undoItem);
                    UndoButton.Enabled = CanUndo;

                    progress.SetProgress("Saving new link...", 75);
                    Updateable.UpdateAlternativeTextToLinkId();
                    AfterReconnect(progress);
                }
                catch (Exception e)
                {
                    e.LogError();
                    return;
                }
                finally
                {
                    if (wb != null) Marshal.ReleaseComObject(wb);
                }
            }

        }

        internal void RefreshLink(Updateable link, bool fromReconnect)
        {
            Updateable = link;
            RefreshContent(fromReconnect);
        }

        public virtual void RefreshContent(bool fromReconnect) { }

        /// <summary>
        /// Reverts the most recent reconnect. A normal snapshot is relocated back. One marked
        /// IsUnlinkedLink goes through RevertLink instead, and the user is told the linked data
        /// shows the change only after the original file is refreshed. On failure, the entry stays
        /// queued so the undo can be retried.
        /// </summary>
        public void Undo()
        {
            using (ProgressForm progress = new ProgressForm(true, false, false))
            {
                progress.Show();

                // An enabled button with an empty queue is switched off here.
                if (!CanUndo)
                {
                    UndoButton.Enabled = false;
                    return;
                }

                ReconnectLinkData lastItem = UndoQueue.Last();

                progress.SetProgress("Undoing last operation...", 50);
                bool result;
                if (!lastItem.IsUnlinkedLink)
                {
                    result = Updateable.RelocateLink(lastItem);
                }
                else
                {
                    result = Updateable.RevertLink(lastItem);
                    if (result)
                    {
                        Notifications.ShowInformation("Your update has been undone. Please note that this will not currently be displayed in the linked data. For this, you need to open the original file and do a refresh.");
                    }
                }

                if (!result)
                {
                    Notifications.ShowError("There was an error undoing your last operating. Please try again.");
                    return;
                }

                Updateable.UpdateAlternativeTextToLinkId();
                AfterReconnect(progress);
                // Removed only after the revert succeeded and the follow-up refresh has run.
                UndoQueue.RemoveAt(UndoQueue.Count - 1);
                UndoButton.Enabled = CanUndo;

                // For PPText and WordField objects the add-in's own Undo is skipped; for all other
                // types it runs after the link has been reverted.
                if (Updateable.Type == ObjectType.PPText || Updateable.Type == ObjectType.WordField)
                {
                    return;
                }

                ThisAddIn.Instance.Undo();
            }
        }

        /// <summary>
        /// Shared ending of Reconnect and Undo. It asks the add-in to postpone its next possible
        /// event by five seconds, then refreshes and updates the link with the given progress
        /// window, then raises OnLinkReconnected.
        /// </summary>
        private void AfterReconnect(ProgressForm progress)
        {
            ThisAddIn.Instance.PostponeNextPossibleEventTo(TimeSpan.FromSeconds(5));
            Updateable.Refresh();
            Updateable.Update(true, progress);
            OnLinkReconnected?.Invoke(this, new LinkReconnectedArgs() { Link = Updateable });
        }
    }

}
