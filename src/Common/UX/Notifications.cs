/*
 * Collects user-facing messages in a list of strings and shows them together in one Windows Forms
 * message box. The static Show* helpers each build a one-item instance and call Show at once,
 * while callers can also fill an instance with several messages and call Show themselves. AddError
 * and AddKnownError set HasError, which switches Show to numbered output, an error caption and the
 * error icon. Known errors and titles are mapped to fixed text by the two switch lookups.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.UI;

namespace IxreLio.Common.UX
{
    /// <summary>
    /// ClassInterfaceType.None stops COM interop from generating a class interface for this type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Notifications : List<string>
    {
        public static void ShowKnownInformation(KnownError error)
        {
            // The collection initializer calls List.Add directly, so HasError stays false and the
            // box uses the information icon and caption.
            Notifications n = new Notifications
            {
                GetKnownErrorMessage(error)
            };

            n.Show();
        }

        public static void ShowInformation(string message)
        {
            Notifications n = new Notifications
            {
                message
            };

            n.Show();
        }

        public static void ShowError(string message)
        {
            Notifications n = new Notifications();
            // AddError is used instead of a plain Add so that HasError is set and Show uses the
            // error icon and caption.
            n.AddError(message);
            n.Show();
        }

        public static void ShowKnownError(KnownError error, KnownTitle title = KnownTitle.None)
        {
            Notifications n = new Notifications();
            n.AddKnownError(error, title);
            n.Show();
        }

        /// <summary>
        /// Only AddKnownError sets this, and Show uses it as the caption only when exactly one
        /// message is held.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Once set, it stays true for the whole instance, so information messages added later are
        /// also numbered and shown under the error caption.
        /// </summary>
        public bool HasError { get; private set; }

        public void AddError(string message)
        {
            HasError = true;

            Add(message);
        }

        /// <summary>
        /// Every call overwrites Title. With the default KnownTitle.None the title becomes empty,
        /// which clears a title set by an earlier call. The method returns false on every call.
        /// </summary>
        public bool AddKnownError(KnownError error, KnownTitle title = KnownTitle.None)
        {
            AddError(GetKnownErrorMessage(error));

            Title = GetKnownTitle(title);

            return false;
        }

        /// <summary>
        /// Only LinksAreFinalized has a caption, and every other value gives an empty string, which
        /// makes Show fall back to the default caption.
        /// </summary>
        private static string GetKnownTitle(KnownTitle t)
        {
            switch (t)
            {
                case KnownTitle.LinksAreFinalized:
                    return "Links are finalized";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Most messages are fixed literals. PPClosed and ExcelClosed are looked up through
        /// VVLabelsFactory.GetLabel instead, and any value without a case gets the generic apology
        /// text.
        /// </summary>
        public static string GetKnownErrorMessage(KnownError e)
        {
            switch (e)
            {
                case KnownError.NoLinks:
                    return "No Links found.";
                case KnownError.HardCopyCannotBeGeneratedFromThisWorkbook:
                    return "A hard copy cannot be generated from this workbook. " +
                        "Please make sure that the workbook is not empty and contains at least one visible sheet.";
                case KnownError.EmptyCellValueForTextExport:
                    return "The new value for your text export is empty. " +
                        "Please make sure that the cell you are trying to update to " +
                        "contains a value in E.";
                case KnownError.NoSelection:
                    return "Please select a linkable element first.";
                case KnownError.LinksAreFinalized:
                    return "Please mark links in your active file as standard " +
                        "using the button in your ribbon before using this feature.";
                case KnownError.NoActiveWordDocument:
                    return "There is currently no Word document active. Please open at least one Word document.";
                case KnownError.NoCellSelection:
                    return "There is currently no cell selected. " +
                        "Please select a cell with a formula to start the formula audit.";
                case KnownError.HiddenCellSelected:
                    return "The sheet you are currently on is protected and the formula of the current cell is hidden. " +
                        "Please remove the protection to continue.";
                case KnownError.MultipleCellsSelected:
                    return "Please select only a single cell.";
                case KnownError.LinkInfoLinkInTable:
                    return "The link information is in a table. Please select a cell outside of the table.";
                case KnownError.NoTocSlideSelected:
                    return "Please select a table of contents slide.";
                case KnownError.PPClosed:
                    return VVLabelsFactory
                        .GetLabel(VVString.ErrorMessagePPClosed);
                case KnownError.WordClosed:
                    return "Please open at least one Word document before using this feature.";
                case KnownError.FileNotSaved:
                    return "This feature only works with saved files. Please save this file and try again.";
                case KnownError.NoWorkbookOpen:
                    return "It seems that there is no open Excel File. " +
                        "Please open at least one of the files used to create the links in your current file.";
                case KnownError.ClipboardFull:
                    return "Excel was unable to copy your selection. " +
                        "This sometimes happens when the clipboard is full. " +
                        "The clipboard has been emptied. Please try again.";
                case KnownError.ExcelClosed:
                    return VVLabelsFactory
                        .GetLabel(VVString.ErrorMessageExcelClosed);
                case KnownError.NoExportSelection:
                    return "Please select one of the linkeable shapes(Text, Image, Chart).";
                case KnownError.ErrorOnLinkExtraction:
                    return "There was an error extracting a link from your selection.";
                case KnownError.SelectionNotLinked:
                    return "Please select a linked item.";
                case KnownError.MultipleLinksSelected:
                    return "You have selected multiple linked objects. Please only select one.";
                case KnownError.ExportErrorChart:
                    return "There was an error exporting your chart object. " +
                        "Please make sure you are not in edit mode and try again.";
                case KnownError.ExportErrorRange:
                    return "There was an error exporting your selected range. " +
                        "Please make sure you are not in edit mode and try again.";
                case KnownError.PasteFailure:
                    return "There was an error pasting from the Clipboard. " +
                        "Excel was unable to copy the exported object. Please try again.";
                case KnownError.SelectionNotSupported:
                    return "Please select one of the supported data types (Chart, Range, Text) to use this feature.";
                case KnownError.NoSlide:
                    return "Please add a slide to the current presentation before using this feature.";
                case KnownError.LinkNotOpen:
                    return "This link was not found in any of the open workbooks. " +
                        "Please open the file the link originates from.";
                default:
                    return "Oops! We are sorry, an error occured. Please try again.";
            }
        }

        public void Show()
        {
            // An empty list shows nothing at all.
            if (Count > 0)
            {
                // Starting from null works because C# string concatenation treats null as empty.
                string message = null;

                // The header and the numbering only appear for two or more messages with HasError
                // set. A single error is shown as its plain text.
                if (HasError && Count > 1)
                {
                    message += "The following errors occured: \n\n";
                }

                int i = 1;

                foreach (string s in this)
                {
                    // For example, two errors produce the header, then "1) first", then "2)
                    // second", each followed by a blank line.
                    if (HasError && Count > 1)
                        message += string.Format("{0}) ", i);

                    message += s + "\n\n";

                    i++;
                }

                // The caption is Title only when exactly one message is held and Title is
                // non-empty. Otherwise it is "JalmeRia Error" or "JalmeRia" depending on HasError.
                // For example, a single known error with KnownTitle.LinksAreFinalized gets "Links
                // are finalized", but two errors get "JalmeRia Error" whatever Title holds.
                MessageBox.Show
                    (
                    message,
                    Count > 1 || string.IsNullOrEmpty(Title) == true
                       ? (HasError
                           ? "JalmeRia Error"
                           : "JalmeRia")
                       : Title,
                    MessageBoxButtons.OK,
                    HasError
                      ? MessageBoxIcon.Error
                      : MessageBoxIcon.Information
                    );
            }
        }
    }
}
