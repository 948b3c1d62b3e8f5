/*
 * Small helpers for Excel links: checking whether an id refers to a valid link, and asking the
 * user to confirm updating all links.
 */
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using XLWB = Microsoft.Office.Interop.Excel.Workbook;
using IxreLio.Common.ExcelLinks;

namespace IxreLio.Common.Util
{
    internal static class ExcelLinkUtil
    {

        /// <summary>
        /// A null or empty id returns false without building an ExcelLink; otherwise the link's own
        /// IsValid decides.
        /// </summary>
        internal static bool IsValidLink(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            return new ExcelLink(id).IsValid;
        }

        /// <summary>
        /// Returns true only when the user clicks Yes.
        /// </summary>
        internal static bool GetAgreementToUpdateAll()
        {
            return MessageBox.Show("Are you sure? This might take a while to complete depending on the amount of links to be updated.",
                               "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
