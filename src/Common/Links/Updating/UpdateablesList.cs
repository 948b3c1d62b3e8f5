using IxreLio.Common.UI;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.UX;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static IxreLio.Common.Util.ExcelUtil;
using static IxreLio.Common.Util.ErrorUtil;
using static IxreLio.Common.UX.Notifications;
using System.Runtime.InteropServices;
namespace IxreLio.Common.Links.Updating
{
    /// <summary>
    /// A list of objects to be updated
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal class UpdateablesList : List<Updateable>
    {
        /// <summary>
        ///  Holds stats for the update
        /// </summary>
        private readonly UpdateResult Total, Charts, Images, Texts;

        /// <summary>
        ///     The form the list is reporting back to - it is created during the update
        /// </summary>
        private UpdateStatusForm Form { get; set; }

        /// <summary>
        /// True if a known error occurred or any updated linked object ended in error
        /// </summary>
        internal bool HasError
        {
            get
            {
                if(HasKnownError)
                {
                    return true;
                }
                // Only updated, linked entries can mark the list as failed.
                foreach (Updateable x in this)
                {
                    if (x.WasUpdatedAndIsLinked && x.Status == StatusUpdateType.Error)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// An update may  fail due to some known conditions (e.g. sheet / waiting too long)
        /// </summary>
        internal bool HasKnownError
        {
            get
            {
                return KnownError != KnownError.None;
            }
        }

        /// <summary>
        /// All the update can carry this flag to True as a signal for other operations
        /// </summary>
        internal bool UpdateDone { get; set; }
        /// <summary>
        /// The known error that stopped the update, if any
        /// </summary>
        internal KnownError KnownError { get; private set; }

        /// <summary>
        /// The last element of the list, if there is one
        /// </summary>
        internal Updateable LatestNode
        {
            get
            {
                if (Count > 0)
                {
                    return this[Count - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Mode of the update
        /// </summary>
        internal UpdateMode UpdateMode { get; private set; } = UpdateMode.All;

        /// <summary>
        /// Initialize the list
        /// </summary>
        /// <param name="m">the mode of the list</param>
        internal UpdateablesList(UpdateMode m = UpdateMode.All) : base()
        {
            UpdateMode = m;
            Total = new UpdateResult("Total");
            Charts = new UpdateResult("Charts");
            Images = new UpdateResult("Images");
            Texts = new UpdateResult("Texts");
        }

        /// <summary>
        /// Sorts the list by priority and numbers the priorities of all elements
        /// </summary>
        internal void PrettyFormatPriorities()
        {
            // Natural ordering puts "2" before "10". List.Sort is not stable, so entries with
            // equal priority may swap places.
            Sort((Updateable a, Updateable b) =>
            {
             return NaturalColumnSorter.CompareStringsLogical(a.TargetPriority, b.TargetPriority);
            }
                );
            for (int i = 0; i < Count; i++)
            {
                // Pretty priorities start at 1 and follow the sorted order.
                this[i].SetPrettyPriority(i + 1);
            }
        }

        /// <summary>
        /// Update entry-point for the Update module
        /// </summary>
        internal void StartUpdate(bool keepFormOpen = true, bool fromReconnect = false)
        {
            // Return before any form or Excel instance is created.
            if (Count == 0)
            {
                ShowInformation("No links found.");
                return;
            }
            using (Form = new UpdateStatusForm(UpdateMode))
            {
                Form.SetCount(Count);
                _Application App = GetExcelApp(out bool openedNewInstance);
                Workbooks Workbooks = null;
                try
                {
                    if (App == null)
                    {
                        AddError(KnownError.ExcelClosed);
                        return;
                    }
                    Workbooks = App.Workbooks;
                    if (Workbooks == null || Workbooks.Count <= 0)
                    {
                        AddError(KnownError.NoWorkbookOpen);
                        return;
                    }
                    Form.Show();
                    // Positions passed to SetParent are 1-based, matching the count given to the
                    // form.
                    int i = 1;
                    foreach (Updateable u in this)
                    {
                        u.SetParent(this, i);
                        u.Update(fromReconnect);
                        i++;
                    }
                    ReportUpdateFinished();
                }
                finally
                {
                    // Release the application object only when this call opened a new Excel
                    // instance. Workbooks is released whenever it was obtained.
                    if (openedNewInstance && App != null)
                    {
                        Marshal.ReleaseComObject(App);
                    }
                    if (Workbooks != null)
                    {
                        Marshal.ReleaseComObject(Workbooks);
                    }
                    if (keepFormOpen)
                    {
                        // ShowDialog cannot be called on a form that is already visible, so hide
                        // the form shown during the update first. This runs after early returns
                        // too, so a known-error entry is still shown in the dialog.
                        Form.Visible = false; //don't make it show, just wait until it ends
                        Form.ShowDialog();
                    }
                }
            }
        }

        internal void AddError(KnownError e)
        {
            Updateable u = new Updateable();
            u.SetMessage(GetKnownErrorMessage(e), false, false);
            u.SetFailure();
            // Mark the update as done so other operations see it as ended even though no object
            // was updated.
            UpdateDone = true;
            KnownError = e;
            Add(u);
            // Form must already exist, so this is only usable while StartUpdate holds the form
            // open. Each call adds one entry, and KnownError keeps only the latest error.
            Form.Report(this);
        }


        /// <summary>
        /// Marks the update as done and reports the final message
        /// </summary>
        internal void ReportUpdateFinished()
        {
            UpdateDone = true;
            string message = null;
            if (UpdateMode == UpdateMode.All)
            {
                message = HasError ? "ALL DONE, ERRORS PRESENT" : "ALL DONE";
            }
            else if (Count > 0)
            {
                // In other modes the first entry's message becomes the final message. It stays
                // null only when the list is empty.
                message = this[0].Message;
            }
            // HasError is read before the final entry is added to the list.
            ReportCustom(message, success: !HasError);
        }

        /// <summary>
        /// Adds a message entry and reports it
        /// </summary>
        /// <param name="text">text to send</param>
        /// <param name="success">result</param>
        /// <param name="info">info</param>
        private void ReportCustom(string text, bool success, bool info = false)
        {
            Updateable r = new Updateable();
            r.SetMessage(text, success, info);
            Add(r);
            Form.Report(this);
        }
        /// <summary>
        /// Report called by objects
        /// </summary>
        internal void Report(bool moveStatusBar = false)
        {
            if (moveStatusBar)
            {
                // Advance the progress bar by one step per reporting object.
                Form.UpdateProgressBar(1);
            }
            Form.Report(this);
        }

        internal void UpdateNumbers()
        {
            // Counts are rebuilt from scratch on each call, so repeated calls never double count.
            Total.Clear();
            Charts.Clear();
            Images.Clear();
            Texts.Clear();
            foreach (Updateable u in this)
            {
                IncrementCounter(u);
            }
        }


        private void IncrementCounter(Updateable i)
        {
            // Only updated, linked entries with a set ErrorType and Type are counted. Success
            // means any status other than Error.
            if (!i.WasUpdatedAndIsLinked || i.ErrorType == ErrorType.None || i.Type == ObjectType.None)
            {
                return;
            }
            switch (i.Type)
            {
                case ObjectType.PPChart:
                case ObjectType.WordInlineChart:
                case ObjectType.WordShapeChart:
                    Charts.Increment(i.Status != StatusUpdateType.Error);
                    break;
                case ObjectType.PPImage:
                case ObjectType.WordInlineImage:
                case ObjectType.WordShapeImage:
                    Images.Increment(i.Status != StatusUpdateType.Error);
                    break;
                case ObjectType.PPText:
                case ObjectType.WordField:
                    Texts.Increment(i.Status != StatusUpdateType.Error);
                    break;
            }
            // Total counts every counted entry, including types outside the three groups.
            Total.Increment(i.Status != StatusUpdateType.Error);
        }

        internal IEnumerable GetNumbers()
        {
            UpdateNumbers();
            List<UpdateResult> list = new List<UpdateResult>();
            // Return an empty list when nothing was counted, so no group rows appear. Otherwise
            // groups with entries come first and Total is always last.
            if (Total.Total <= 0)
            {
                return list;
            }
            if (Images.Total > 0)
            {
                list.Add(Images);
            }
            if (Charts.Total > 0)
            {
                list.Add(Charts);
            }
            if (Texts.Total > 0)
            {
                list.Add(Texts);
            }
            list.Add(Total);
            return list;
        }

    }
}
