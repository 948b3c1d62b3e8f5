/*
 * Opens or closes the reconnection pane for the active page of the active Word document. Two
 * static fields remember the last page number and document path shown, so a repeated request for
 * the same page can return early. After that check, the page's linked items are gathered behind a
 * progress form and passed to the pane, together with a callback for re-reading the page.
 */
using Microsoft.Office.Interop.Word;
using System;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Word.Links.Information;
using IxreLio.Word.Links.Update;

namespace IxreLio.Word.Links.Lists
{
    static class WdLinkedItemsController
    {
        /// <summary>
        /// These are set only after the page and path were read, and before the items are fetched.
        /// </summary>
        static int CurrentPage = 0; static string CurrentFile = "";

        internal static void ShowReconnectionPane(bool isFromSelectionChange = false,
            bool dontRefreshOnSamePage = false)
        {
            if (isFromSelectionChange)
            {
                // A selection change never reopens a pane that is closed.
                if (ReconnectionController.IsClosed()) { return; }
            }

            Range r = Common.Util.WordUtil.GetActivePage();
            try
            {
                if (r == null) { return; }

                string thisFilename = GetFilenameFromPage(r);
                if (string.IsNullOrEmpty(thisFilename)) { return; }

                int thisPage = Convert.ToInt32(r.Information[WdInformation.wdActiveEndPageNumber]);
                // Skipping needs all three conditions: the flag set, the same page and the same
                // document path. For example, a second request for page 3 of the same path with
                // the flag set returns early.
                if (thisPage == CurrentPage & dontRefreshOnSamePage & thisFilename.Equals(CurrentFile)) { return; }

                CurrentFile = thisFilename;
                CurrentPage = thisPage;
            }
            finally
            {
                if (r != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(r); }
            }

            UpdateablesList updateables = null;
            using (var p = new ProgressForm(true))
            {
                p.Show();
                updateables = WdUpdateController.GetUpdateables(true, p);
                p.Close();
            }

            ReconnectionController.ShowReconnectionPane(updateables, isFromSelectionChange,
                WdLinkInfoController.GetUpdateablesOnCurrentPage);
        }

        internal static void Close()
        {
            if (ReconnectionController.IsClosed()) { return; }

            ReconnectionController.Close();
        }

        /// <summary>
        /// Returns the full path of the range's document, or null when it cannot be read.
        /// </summary>
        private static string GetFilenameFromPage(Range r)
        {
            if (r == null) { return null; }

            Document d = null;
            try
            {
                d = r.Document;
                if (d == null) { return null; }

                return d.FullName;
            }
            catch { }
            finally
            {
                if (d != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(d); }
            }
            return null;
        }
    }
}
