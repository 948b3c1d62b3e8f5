/*
 * Gathers a document's updatable links and runs updates over them. GetUpdateables builds one list
 * from linked fields and then linked pictures, over either the whole document content or the
 * active page. UpdateAll and UpdateSelected both close the reconnection pane, turn off screen
 * updating, collect their list behind a progress form and start the update. Both restore screen
 * updating in a finally block whatever happens.
 */
using System;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.Word.Shapes;

namespace IxreLio.Word.Links.Update
{
    static class WdUpdateController
    {
        /// <summary>
        /// Returns null when no document or range is available, or when any step throws, with the
        /// exception logged. Otherwise it returns a list in update-all mode, which may be empty.
        /// </summary>
        internal static UpdateablesList GetUpdateables(bool onlySinglePage = false, ProgressForm p = null)
        {
            Document d = WordUtil.GetDocument(); Range r = null;
            Bookmarks allbm = null; Bookmark bm = null;
            try
            {
                if (d == null) { return null; }

                UpdateablesList result = new UpdateablesList(UpdateMode.All);

                if (onlySinglePage)
                {
                    r = WordUtil.GetActivePage();
                }
                else
                {
                    r = d.Content;
                }
                if (r == null) { return null; }

                int rStart = r.Start;

                p?.SetProgress("Fetching linked texts...", 40);
                // onlySinglePage is passed as the selection filter, so on a single page only
                // variable fields whose result overlaps the active page range are kept.
                result.AddRange(FieldController.GetFields(r, d, p, onlySinglePage));

                p?.SetProgress("Fetching linked shapes...", 80);
                result.AddRange(ShapeController.GetPictures(r));

                return result;
            }
            catch (Exception ex)
            {
                Common.Errors.ErrorLogger.LogError(ex, Common.Errors.MethodSource.Word);
                return null;
            }
            finally
            {
                if (r != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(r); }
                if (bm != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(bm); }
                if (allbm != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(allbm); }
                if (d != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(d); }
            }
        }

        internal static void UpdateAll(bool onlySinglePage = false)
        {
            // Only a whole-document update asks the user to agree first; declining returns before
            // Word is touched.
            if (!onlySinglePage && !Common.Util.ExcelLinkUtil.GetAgreementToUpdateAll())
            {
                return;
            }

            Microsoft.Office.Interop.Word.Application app = (Application)WordUtil.GetWordApp(out bool createdNew);
            try
            {
                if (app == null) { return; }

                // The reconnection pane is closed before any gathering or updating, and only if it
                // is open.
                Lists.WdLinkedItemsController.Close();
                // Screen updating stays off for both gathering and the update itself. The outer
                // finally turns it back on even when an exception or early return leaves the inner
                // block.
                app.ScreenUpdating = false;
                try
                {
                    UpdateablesList updateables = null;
                    // The progress form is closed and disposed at the end of this using block,
                    // before StartUpdate runs.
                    using (var pf = new ProgressForm(true))
                    {
                        pf.Show();
                        pf.SetProgress("Preparing update...", 10);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        updateables = GetUpdateables(onlySinglePage, pf);
                        pf.SetProgress("Starting update...", 90);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                    // A null list means gathering failed or no document was available; nothing is
                    // updated.
                    if (updateables == null) { return; }

                    updateables.StartUpdate(true);
                }
                catch (Exception ex)
                {
                    // Exceptions from gathering or updating are logged here and not rethrown.
                    Common.Errors.ErrorLogger.LogError(ex, Common.Errors.MethodSource.Word, true);
                }
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (app != null) {
                    app.ScreenUpdating = true;
                    if (createdNew) { System.Runtime.InteropServices.Marshal.ReleaseComObject(app); }
                }
            }
        }

        /// <summary>
        /// Updates the links in the current selection in single mode, with errors shown by the
        /// selection lookup. Unlike UpdateAll, it asks for no confirmation and has no catch, so an
        /// exception thrown by StartUpdate propagates after the finally block restores screen
        /// updating.
        /// </summary>
        internal static void UpdateSelected()
        {
            Microsoft.Office.Interop.Word.Application app = (Application)WordUtil.GetWordApp(out bool createdNew);
            try
            {
                if (app == null) { return; }
                
                Lists.WdLinkedItemsController.Close();
                app.ScreenUpdating = false;

                UpdateablesList updateables = null;
                using (var pf = new ProgressForm(true))
                {
                    pf.Show();
                    pf.SetProgress("Preparing update...", 10);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    updateables = WordSelectionController
                        .GetUpdateablesFromSelection(UpdateMode.Single, true);
                    pf.SetProgress("Starting update...", 90);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
                if (updateables == null) { return; }

                updateables.StartUpdate(true);
            }
            finally
            {
                if (app != null)
                {
                    app.ScreenUpdating = true;
                    if (createdNew) { System.Runtime.InteropServices.Marshal.ReleaseComObject(app); }
                }
            }
        }
    }
}
