/*
 * Implements the "Reconnect file" tab: the user picks an open workbook, then one of its visible
 * worksheets, then a chart on that sheet for chart links, and presses Reconnect to point the
 * current link at that source. RefreshContent drives the setup. It passes the link to
 * ReconnectToFileSourceController, rebuilds the source control in row 3, and fills the file list
 * and then the sheet list. Picking another file refills the sheets, and picking another sheet
 * reloads the chart list through the controller. ConfirmButton_Click collects the selections and
 * hands them to the base class's Reconnect.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Common.Links.ExcelLinks.Reconnect;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions.Tabs
{
    using Excel = Microsoft.Office.Interop.Excel;
    class ReconnectFile : ReconnectOptionsPage
    {
        /// <summary>
        /// Sum of the five fixed row heights set in the constructor: 40 + 30 + 30 + 35 + 30 = 165.
        /// The base constructor reads this virtual property and gets this override, so Content is
        /// capped at 165 pixels high.
        /// </summary>
        internal override int ControlHeight { get { return 165; } }

        /// <summary>
        /// Rebuilt on each fill; the combos receive their contents as arrays.
        /// </summary>
        private System.Collections.Generic.List<ReconnectToFileComboItem> ReconnectToFileComboItems;
        private System.Collections.Generic.List<ReconnectToSheetComboItem> ReconnectToSheetComboItems;

        private readonly ComboBox SourceFileCombo;
        private readonly ComboBox SourceSheetCombo;
        private readonly Label SourceTypeLabel;
        private readonly ReconnectToFileSourceController SourceComboController;
        /// <summary>
        /// The control now in row 3, kept so the next full refresh can remove it before adding its
        /// replacement.
        /// </summary>
        private Control SourceComboControl;
        private readonly Button ConfirmButton;

        internal ReconnectFile() : base("Reconnect file")
        {
            Dock = DockStyle.Fill;
            AutoSize = true;
            Padding = new Padding(0);
            Margin = new Padding(0);

            // Rows: 0 title, 1 file, 2 sheet, 3 source type and source control, 4 Undo and
            // Reconnect. Column 0 holds the labels at a fixed 140 pixels, and column 1 sizes to
            // its content.
            Content.ColumnCount = 2;
            Content.RowCount = 5;

            #region Styles
            Content.RowStyles.Clear();
            Content.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = 40 });
            Content.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = 30 });
            Content.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = 30 });
            Content.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = 35 });
            Content.RowStyles.Add(new RowStyle { SizeType = SizeType.Absolute, Height = 30 });
            Content.ColumnStyles.Clear();
            Content.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = 140 });
            Content.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.AutoSize });
            #endregion

            var titleLabel = LabelFactory.GetLabel("Select Source", LabelFactory.LabelFont.Bold);
            Content.Controls.Add(titleLabel);
            Content.SetColumnSpan(titleLabel, 2);

            SourceFileCombo = new ComboBox() { Dock = DockStyle.Fill };
            // Moves focus off the combo once a value is picked.
            SourceFileCombo.SelectedValueChanged += (s, e) => { SourceTypeLabel.Focus(); };
            Content.Controls.Add(LabelFactory.GetLabel("Select File", LabelFactory.LabelFont.Regular), 0, 1);
            Content.Controls.Add(SourceFileCombo, 1, 1);

            // Stays disabled until FillFileSelect or FillSheets has loaded its items.
            SourceSheetCombo = new ComboBox() { Dock = DockStyle.Fill, Enabled = false };
            Content.Controls.Add(LabelFactory.GetLabel("Select Sheet", LabelFactory.LabelFont.Regular), 0, 2);
            Content.Controls.Add(SourceSheetCombo, 1, 2);

            // Its text switches between Range and Chart in RefreshContent, and it also receives
            // focus after combo changes.
            SourceTypeLabel = LabelFactory.GetLabel("Range", LabelFactory.LabelFont.Regular);
            Content.Controls.Add(SourceTypeLabel, 0, 3);

            // Its control is added to row 3 by RefreshContent rather than here, because GetControl
            // needs the link's type.
            SourceComboController = new ReconnectToFileSourceController();

            ConfirmButton = ButtonFactory.GetButton("Reconnect", ConfirmButton_Click, DockStyle.Right, 90);

            // UndoButton comes from ReconnectOptionsPage, which enables it while the undo queue
            // has entries.
            Content.Controls.Add(UndoButton, 0, 4);
            Content.Controls.Add(ConfirmButton, 1, 4);
        }

        /// <summary>
        /// Pages without a link are ignored. With fromReconnect, the controller only resyncs its
        /// selection to the new source and both lists are kept. Otherwise, the source control is
        /// rebuilt and both lists are reloaded. FillFileSelect must run before FillSheets, since
        /// FillSheets reads the selected file.
        /// </summary>
        public override void RefreshContent(bool fromReconnect)
        {
            if (Updateable == null || Updateable.Link == null) return;

            // Shows the link's sheet name until FillSheets loads the list.
            SourceSheetCombo.Text = Updateable.Link.Sheet;
            SourceTypeLabel.Text = Updateable.Link.Type == LinkType.Chart ? "Chart" : "Range";

            SourceComboController.RefreshLink(Updateable, fromReconnect);

            if (fromReconnect) return;

            // Removing the previous control first keeps a single source control in row 3.
            if (SourceComboControl != null) Content.Controls.Remove(SourceComboControl);
            SourceComboControl = SourceComboController.GetControl();

            Content.Controls.Add(SourceComboControl, 1, 3);

            FillFileSelect();
            FillSheets();
        }

        /// <summary>
        /// Loads the visible worksheets of the selected workbook and preselects the link's sheet.
        /// The combo is disabled first and re-enabled only after a full pass, so any early return
        /// or swallowed error leaves it disabled.
        /// </summary>
        private void FillSheets()
        {
            SourceSheetCombo.Enabled = false;
            SourceSheetCombo.Items.Clear();

            Excel.Workbook wb = null;
            Excel.Sheets wbSheets = null;

            try
            {
                var selectedItem = SourceFileCombo.SelectedItem;
                if (selectedItem == null) return;

                // A direct cast, since FillFileSelect adds only ReconnectToFileComboItem entries.
                var target = (ReconnectToFileComboItem)selectedItem;
                if (target == null || !target.IsValid) return;

                wb = target.GetWorkbook();
                if (wb == null) return;
                var wbName = wb.Name;

                wbSheets = null;
                // firstSheetName ends as the link's sheet when that sheet is visible and valid;
                // otherwise it is the first visible named sheet. currentSheetIndex is the matched
                // sheet's position in the combo, or 0 with no match.
                string firstSheetName = null;
                int currentSheetIndex = 0;

                wbSheets = wb.Worksheets;
                if (wbSheets == null || wbSheets.Count <= 0) return;

                ReconnectToSheetComboItems = new System.Collections.Generic.List<ReconnectToSheetComboItem>();
                // Worksheets is 1-based. Sheets that are not xlSheetVisible are skipped, as are
                // sheets that throw, and each worksheet reference is released in the finally.
                for (int i = 1; i <= wbSheets.Count; i++)
                {
                    Excel.Worksheet ws = null;
                    try
                    {
                        ws = (Excel.Worksheet)wbSheets[i];
                        if (ws == null) continue;
                        if (ws.Visible != Excel.XlSheetVisibility.xlSheetVisible) continue;

                        if (string.IsNullOrEmpty(ws.Name)) continue;
                        var wsName = ws.Name;

                        if (string.IsNullOrEmpty(firstSheetName)) firstSheetName = wsName;

                        var sheetItem = new ReconnectToSheetComboItem(wbName, wsName);
                        if (!sheetItem.IsValid) continue;

                        // Example: visible sheets Data and Summary, with the link on Summary. Data
                        // is added at index 0; Summary then matches while Count = 1, so
                        // currentSheetIndex becomes 1 and firstSheetName becomes "Summary".
                        if (currentSheetIndex <= 0 && wsName.Equals(Updateable.Link.Sheet))
                        {
                            currentSheetIndex = ReconnectToSheetComboItems.Count;
                            firstSheetName = wsName;
                        }

                        ReconnectToSheetComboItems.Add(sheetItem);
                    }
                    catch
                    {
                        // do nothing - we skip the worksheet
                    }
                    finally
                    {
                        if (ws != null) Marshal.ReleaseComObject(ws);
                    }
                }

                SourceSheetCombo.Items.Clear();
                SourceSheetCombo.Items.AddRange(ReconnectToSheetComboItems.ToArray());
                SourceSheetCombo.SelectedIndex = currentSheetIndex;

                SourceSheetCombo.Enabled = true;
                // The chart list is loaded explicitly for the preselected sheet.
                SourceComboController.UpdateChartListToWorksheet(wb.Name, firstSheetName);
                // Detaching before attaching keeps a single subscription across repeated fills.
                SourceSheetCombo.SelectedIndexChanged -= SourceSheetCombo_SelectedIndexChanged;
                SourceSheetCombo.SelectedIndexChanged += SourceSheetCombo_SelectedIndexChanged;
                SourceTypeLabel.Focus();
            }
            catch
            {
            }
            finally
            {
                // Releases the sheets collection and the workbook whether or not the fill
                // succeeded.
                if (wbSheets != null) Marshal.ReleaseComObject(wbSheets);
                if (wb != null) Marshal.ReleaseComObject(wb);
            }

            SourceTypeLabel.Focus();
        }

        /// <summary>
        /// Reloads the chart list for the newly chosen sheet; the controller ignores this for range
        /// links.
        /// </summary>
        private void SourceSheetCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SourceSheetCombo.SelectedItem == null) return;
            var selectedSheet = SourceSheetCombo.SelectedItem as ReconnectToSheetComboItem;
            if (selectedSheet == null) return;

            SourceComboController.UpdateChartListToWorksheet(selectedSheet.WorkbookName, selectedSheet.WorksheetName);
            SourceTypeLabel.Focus();
        }

        /// <summary>
        /// Subscribed by FillFileSelect; a different file refills the sheet list and, through it,
        /// the chart list.
        /// </summary>
        private void SourceFileCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillSheets();
        }

        /// <summary>
        /// Acts only when the file combo is enabled: FillFileSelect disables it at the start of a
        /// load and re-enables it only after the list is filled. The chart is null for range links
        /// or when none is selected. The range address is the link's existing one, so a range link
        /// changes only its workbook and sheet. Any exception becomes a generic error message.
        /// </summary>
        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            if (!SourceFileCombo.Enabled) return;

            try
            {
                var selectedFile = (ReconnectToFileComboItem)SourceFileCombo.SelectedItem;
                if (selectedFile == null)
                {
                    Notifications.ShowError("Please select a Workbook to continue.");
                    return;
                }

                var selectedSheet = (ReconnectToSheetComboItem)SourceSheetCombo.SelectedItem;
                if (selectedSheet == null)
                {
                    Notifications.ShowError("Please select a Worksheet to continue.");
                    return;
                }

                var chart = SourceComboController.GetChartFromComboBox();

                var rangeAddress = SourceComboController.GetRangeAddress();
                Reconnect(rangeAddress, selectedFile.WorkbookName, selectedSheet.WorksheetName, chart);
            }
            catch
            {
                Notifications.ShowError("An error occured.");
            }
        }

        /// <summary>
        /// Lists each open workbook that yields a valid ReconnectToFileComboItem and selects the
        /// first. The release flag from GetExcelApp tells whether this method must release the
        /// Application reference. Both combos and the Reconnect button are disabled before the load
        /// and re-enabled only after the list is filled. The no-workbook return leaves them
        /// disabled with a message in the file combo.
        /// </summary>
        private void FillFileSelect()
        {
            var excel = Common.Util.ExcelUtil.GetExcelApp(out bool release);
            Excel.Workbooks workbooks = null;

            try
            {
                if (excel == null)
                {
                    SourceFileCombo.Text = Notifications.GetKnownErrorMessage(KnownError.ExcelClosed);
                    return;
                }

                SourceFileCombo.Enabled = false;
                SourceSheetCombo.Enabled = false;
                ConfirmButton.Enabled = false;
                workbooks = excel.Workbooks;

                if (workbooks == null || workbooks.Count <= 0)
                {
                    SourceFileCombo.Text = Notifications.GetKnownErrorMessage(KnownError.NoWorkbookOpen);
                    return;
                }

                SourceFileCombo.Items.Clear();
                ReconnectToFileComboItems = new System.Collections.Generic.List<ReconnectToFileComboItem>();
                // Workbooks is 1-based and each workbook reference is released in the finally.
                // There is no catch here, so an exception ends the fill with the controls still
                // disabled.
                for (int i = 1; i <= workbooks.Count; i++)
                {
                    Excel.Workbook workbook = null;

                    try
                    {
                        workbook = workbooks[i];
                        if (workbook == null) continue;

                        if (string.IsNullOrEmpty(workbook.Name)) continue;

                        var fileItem = new ReconnectToFileComboItem(workbook.Name);
                        if (!fileItem.IsValid) continue;

                        ReconnectToFileComboItems.Add(fileItem);
                    }
                    finally
                    {
                        if (workbook != null) Marshal.ReleaseComObject(workbook);
                    }
                }

                SourceFileCombo.Items.AddRange(ReconnectToFileComboItems.ToArray());
                SourceFileCombo.Enabled = true;
                // On the first fill the handler is attached only after this selection, and
                // RefreshContent calls FillSheets itself afterwards. Remove-then-add keeps one
                // subscription on later fills.
                SourceFileCombo.SelectedIndex = 0;
                SourceFileCombo.SelectedIndexChanged -= SourceFileCombo_SelectedIndexChanged;
                SourceFileCombo.SelectedIndexChanged += SourceFileCombo_SelectedIndexChanged;
                SourceSheetCombo.Enabled = true;
                SourceTypeLabel.Focus();
                ConfirmButton.Enabled = true;
            }
            finally
            {
                // Releases the Workbooks collection, and releases the Application only when
                // GetExcelApp reported that it should be released.
                if (workbooks != null) Marshal.ReleaseComObject(workbooks);
                if (excel != null && release) Marshal.ReleaseComObject(excel);
            }
        }
    }
}
