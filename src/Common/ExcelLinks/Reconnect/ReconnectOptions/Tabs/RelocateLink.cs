/*
 * Provides the reconnect page that moves an existing link to a new source picked in the running
 * Excel instance. GetMetadataFromExcel reads the active workbook, the active worksheet and the
 * current selection. It checks the selection against the link's type, a cell range or a chart, and
 * stores the result in the Selected* fields and the read-only text boxes. It runs silently from
 * RefreshContent and with messages from the Fetch Selection button. ConfirmButton_Click reads
 * those same fields and passes them to Reconnect, so a fetch has to happen before confirming.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using IxreLio.Common.Links;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Util;

using Range = Microsoft.Office.Interop.Excel.Range;
using Sheets = Microsoft.Office.Interop.Excel.Sheets;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions.Tabs
{
    class RelocateLink : ReconnectOptionsPage
    {
        internal RelocateLink() : base("Relocate link")
        {
            Padding = new Padding(0);
            Margin = new Padding(0);
            Dock = DockStyle.Fill;
            AutoSize = true;
            // Grid of 8 rows by 3 columns: row 0 is step one, row 1 is step two with the fetch
            // button, and row 2 is step three. Rows 3 to 6 hold the file, worksheet, target and
            // value fields, and row 7 holds the undo and Reconnect buttons.
            Content.RowCount = 8;
            Content.ColumnCount = 3;

            //Set along fixed column widths
            Content.ColumnStyles.Clear();
            // Columns are 140 px for labels, the remaining width for text boxes, and 140 px on the
            // right, which matches the 140 px width given to the fetch button.
            Content.ColumnStyles.Add(new ColumnStyle
            {
                SizeType = SizeType.Absolute,
                Width = 140
            });
            Content.ColumnStyles.Add(new ColumnStyle
            {
                SizeType = SizeType.Percent,
                Width = 100
            });
            Content.ColumnStyles.Add(new ColumnStyle
            {
                SizeType = SizeType.Absolute,
                Width = 140
            });

            RelocateToSelectionButton = ButtonFactory.GetButton(FetchSelection, RelocateToSelectionButton_Click, DockStyle.Right, 140);
            Content.Controls.Add(RelocateToSelectionButton, 2, 1);

            //Fixed row heights
            Content.RowStyles.Clear();
            // The eight heights add up to 35+35+35+30+30+35+35+30 = 265, the value ControlHeight
            // reports, so the two have to change together.
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 35
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 35
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 35
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 30
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 30
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 35
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 35
            });
            Content.RowStyles.Add(new RowStyle
            {
                SizeType = SizeType.Absolute,
                Height = 30
            });

            // The text boxes are disabled so they only display fetched values and can't be typed
            // into; each spans the two right-hand columns.
            RelocationTargetText = GetTextBox();
            RelocationSheetText = GetTextBox();
            RelocationWorkbookText = GetTextBox();
            RelocationTargetValue = GetTextBox();

            Content.Controls.Add(RelocationWorkbookText, 1, 3);
            Content.Controls.Add(RelocationSheetText, 1, 4);
            Content.Controls.Add(RelocationTargetText, 1, 5);
            Content.Controls.Add(RelocationTargetValue, 1, 6);

            Content.SetColumnSpan(RelocationWorkbookText, 2);
            Content.SetColumnSpan(RelocationSheetText, 2);
            Content.SetColumnSpan(RelocationTargetText, 2);
            Content.SetColumnSpan(RelocationTargetValue, 2);

            var instructionLabel1 = LabelFactory.GetLabel(StepOneLabel);
            Content.Controls.Add(instructionLabel1, 0, 0);
            Content.SetColumnSpan(instructionLabel1, 3);

            var instructionLabel2 = LabelFactory.GetLabel(StepTwoLabel);
            Content.Controls.Add(instructionLabel2, 0, 1);
            // Spans only columns 0 and 1, so the fetch button can sit in column 2 of the same row.
            Content.SetColumnSpan(instructionLabel2, 2);

            var instructionLabel3 = LabelFactory.GetLabel(StepThreeLabel);
            Content.Controls.Add(instructionLabel3, 0, 2);
            Content.SetColumnSpan(instructionLabel3, 3);

            Content.Controls.Add(LabelFactory.GetLabel(LocationFile), 0, 3);
            Content.Controls.Add(LabelFactory.GetLabel(LocationSheet), 0, 4);

            RelocateTargetLabel = LabelFactory.GetLabel(LabelRange);
            Content.Controls.Add(RelocateTargetLabel, 0, 5);

            Content.Controls.Add(UndoButton, 0, 7);

            ConfirmButton = ButtonFactory.GetButton("Reconnect", ConfirmButton_Click, DockStyle.Right, 90);
            var valueLabel = LabelFactory.GetLabel(LabelValue);
            Content.Controls.Add(valueLabel, 0, 6);
            Content.Controls.Add(ConfirmButton, 2, 7);

            // Fills the fields straight away when an Updateable with a link is already set;
            // otherwise RefreshContent returns without touching the controls.
            RefreshContent(false);
        }

        public override void RefreshContent(bool fromReconnect)
        {
            // Without a link there is no type to check against, so the page is left as is.
            // Otherwise the target label reads Chart or Range to match the link type.
            if (Updateable?.Link == null) return;
            RelocateTargetLabel.Text = Updateable.Link.Type == LinkType.Chart ? LabelChart : LabelRange;

            // silent is true here, so a failure reading the active sheet returns quietly instead
            // of reaching the error message further down.
            GetMetadataFromExcel(true);
        }

        private TextBox GetTextBox()
        {
            return new TextBox
            {
                Dock = DockStyle.Fill,
                Enabled = false,
            };
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            // Workbook and worksheet names are required. SelectedRange and SelectedChart are
            // passed as they are, and the last fetch sets at most one of them. Any exception from
            // the checks or from Reconnect ends in a generic error message.
            try
            {
                if (string.IsNullOrEmpty(SelectedWorkbook))
                {
                    ShowMessage("Please select a Workbook to continue.", true, false);
                    return;
                }

                if (string.IsNullOrEmpty(SelectedWorksheet))
                {
                    ShowMessage("Please select a Worksheet to continue.", true, false);
                    return;
                }

                Reconnect(SelectedRange, SelectedWorkbook, SelectedWorksheet, SelectedChart);
            }
            catch
            {
                ShowMessage("An error occured", true, false);
                return;
            }
        }

        /// <summary>
        /// Reads the active workbook, sheet and selection from Excel into the Selected* fields and
        /// text boxes. The target text, SelectedRange and SelectedChart are cleared first.
        /// SelectedWorkbook and SelectedWorksheet are only overwritten when they are read
        /// successfully, so they can keep names from an earlier fetch. Every early return still
        /// runs the finally block that releases the COM objects.
        /// </summary>
        private void GetMetadataFromExcel(bool silent = false)
        {
            // appNeedsDisposed says whether this call must release the application reference in
            // the finally block.
            var app = ExcelUtil.GetExcelApp(out var appNeedsDisposed);
            if (app == null) return;

            Range range = null, cells = null, selectedCell = null;
            Worksheet sheet = null;
            Workbook wb = null;
            Sheets worksheets = null;
            try
            {
                RelocationTargetText.Text = TextDash;
                SelectedRange = null;
                SelectedChart = null;
                try
                {
                    wb = app.ActiveWorkbook;
                    if (wb == null) return;
                    SelectedWorkbook = wb.Name;
                    RelocationWorkbookText.Text = wb.FullName;
                }
                catch { }

                try
                {
                    //When Excel starts, ActiveSheet is null, but if we call app.Worksheets - it will somehow get set on this object
                    worksheets = app.Worksheets;
                    // If the cast or the COM call throws, the catch below decides whether to stop
                    // or carry on.
                    sheet = (Worksheet)app.ActiveSheet;
                    if (sheet == null) return;
                    SelectedWorksheet = sheet.Name;
                    RelocationSheetText.Text = SelectedWorksheet;
                }
                catch
                {
                    // Silent calls stop here; non-silent calls fall through to the null check
                    // below, which shows the error.
                    if (silent)
                    {
                        return;
                    }
                }

                if (wb == null || sheet == null)
                {
                    ShowMessage("There was an error fetching your selection from E. Please restart E.", true, silent);
                    return;
                }

                try
                {
                    dynamic selection = app.Selection;
                    
                    // Range links need a cell selection and chart links a chart. Any other link
                    // type only gets a message, leaving SelectedRange and SelectedChart null.
                    if (Updateable.Link.Type == LinkType.Range)
                    {
                        if (COMUtil.IsRange(selection))
                        {
                            range = (Range)selection;
                            cells = range.Cells;
                        }
                        else
                        {
                            ShowMessage("Please select a range of cells in Excel to match your export type and try again.", true, silent);
                            return;
                        }

                        if (range == null || cells == null)
                        {
                            ShowMessage("Your selection does not include any cells. Please select a range of cells in E.", true, silent);
                            return;
                        }

                        // The top-left cell of the selection, used only for the value preview.
                        selectedCell = (Range)cells[1, 1];

                        // Text exports (PPText and WordField) need exactly one cell. Selecting
                        // A1:B2 gives cells.Count 4 and is rejected, while other object types
                        // accept a range of any size.
                        switch (Updateable.Type)
                        {
                            case ObjectType.PPText:
                            case ObjectType.WordField:
                                if (cells.Count != 1)
                                {
                                    ShowMessage("Please only select a single cell to relocate your text export.", true, silent);
                                    return;
                                }
                                break;
                        }

                        // get_Address() with no arguments gives Excel's default absolute A1-style
                        // address, such as $A$1:$B$2.
                        SelectedRange = range.get_Address();

                        // The match compares only the address text and the sheet name, not the
                        // workbook. The message is shown with its second argument false and the
                        // fetch continues, so reconnecting to the same cell is still allowed.
                        if (SelectedRange.Equals(Updateable.Link.Address) && SelectedWorksheet == Updateable.Link.Sheet)
                        {
                            ShowMessage("You have selected the same cell as the current version of your link refers to. You can still proceed, if this is what you intended, however it is not strictly necessary.", false, silent);
                        }

                        RelocationTargetText.Text = SelectedRange;

                        // Preview of the top-left cell's displayed text: an empty cell shows
                        // (BLANK), and any error reading it leaves a dash.
                        var value = TextDash;
                        try
                        {
                            value = Convert.ToString(selectedCell.Text);
                            if (string.IsNullOrEmpty(value)) value = TextBlank;
                        }
                        catch
                        {
                            value = TextDash;
                        }
                        RelocationTargetValue.Text = value;
                    }
                    else if (Updateable.Link.Type == LinkType.Chart)
                    {
                        if (!COMUtil.IsChart(selection))
                        {
                            ShowMessage("Please select a chart in Excel to match your export type and try again.", true, silent);
                            return;
                        }
                        // The dynamic selection is wrapped as an ExportableChart. Its name and
                        // range value fill the target and value boxes only once IsValid passes.
                        SelectedChart = new ExportableChart(selection);
                        if (!SelectedChart.IsValid)
                        {
                            ShowMessage("The selected chart is invalid, please check your selection.", true, silent);
                            return;
                        }

                        RelocationTargetText.Text = SelectedChart.Name;
                        RelocationTargetValue.Text = SelectedChart.GetRangeValue();
                    }
                    else
                    {
                        ShowMessage("Please select a matching type to your export and try again.", true, silent);
                    }
                }
                catch
                {
                    //Ignore some cases
                }
            }
            finally
            {
                // Releases each COM reference obtained above; the application object is released
                // only when GetExcelApp reported that this call must dispose of it.
                if (cells != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                if (selectedCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectedCell);
                if (appNeedsDisposed && app != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                if (sheet != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                if (wb != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(wb);
                if (range != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                if (worksheets != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheets);
            }
        }

        /// <summary>
        /// Event tied to the Fetch button, it will attempt to get the relocation info at that point.
        /// </summary>
        private void RelocateToSelectionButton_Click(object sender, EventArgs e)
        {
            // Uses the default silent = false, so problems with the selection are shown to the
            // user.
            GetMetadataFromExcel();
        }

        #region Fields and Constants

        #region Labels
        private const string FetchSelection = "Fetch Selection";

        private const string LabelValue = "Value";

        private const string LabelChart = "Chart";
        private const string LabelRange = "Range";

        private const string LocationSheet = "Worksheet";
        private const string LocationFile = "File";
        #endregion

        private const string StepOneLabel = "1) Select your new link source in Excel and return to PowerPoint";
        private const string StepTwoLabel = "2) Pull your selection from Excel with this button";
        private const string StepThreeLabel = "3) Your Selection:";

        private const string TextBlank = "(BLANK)";
        private const string TextDash = "-";

        /// <summary>
        /// Shared state: GetMetadataFromExcel writes these fields and ConfirmButton_Click reads
        /// them.
        /// </summary>
        private string SelectedWorkbook;
        private string SelectedWorksheet;
        private string SelectedRange;
        private ExportableChart SelectedChart;

        private readonly Button RelocateToSelectionButton, ConfirmButton;

        private readonly TextBox RelocationWorkbookText, RelocationSheetText, RelocationTargetText, RelocationTargetValue;
        private readonly Label RelocateTargetLabel;

        internal override int ControlHeight => 265;

        #endregion
    }
}
