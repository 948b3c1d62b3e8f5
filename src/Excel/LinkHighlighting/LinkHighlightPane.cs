/*
 * Task pane that lists the exports of a workbook with type icon, location and value, and
 * highlights an export when its row is clicked. SetExports fills the list from an ExcelExportList
 * and keeps it so that IsSameOrigin can compare workbook names later. Event handlers blank the
 * Type column text so only its icon shows, supply that text as a tooltip instead, and make the
 * Location column look and act like a link.
 */
using BrightIdeasSoftware;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;

namespace IxreLio.Excel.LinkHighlighting
{

    public class LinkHighlightPane : JalmeRiaTaskPane
    {

        /// <summary>
        /// Last list passed to SetExports, kept even when it was empty or null.
        /// </summary>
        private ExcelExportList CurrentExports;

        private ObjectListView LinkedElementsList;
        private OLVColumn TypeColumn;
        private OLVColumn LocationColumn;
        private OLVColumn ValueColumn;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;

        #region UI
        public LinkHighlightPane()
            : base("Exports", 450)
        {

            InitializeComponent();

            // Set after InitializeComponent, which leaves this column's AspectName empty.
            this.TypeColumn.ImageAspectName = "TypeImage";
            this.TypeColumn.AspectName = "TypeString";

            this.LinkedElementsList.ShowGroups = false;
            this.LinkedElementsList.UseCellFormatEvents = true;
            this.LinkedElementsList.UseHotItem = true;
            this.LinkedElementsList.RowHeight = 24;
            // Handlers wired here rely on the column fields created by InitializeComponent.
            this.LinkedElementsList.CellToolTipShowing += LinkedElementsList_CellToolTipShowing;
            this.LinkedElementsList.FormatCell += LinkedElementsList_FormatCell;
            this.LinkedElementsList.CellClick += LinkedElementsList_CellClick;
            this.LinkedElementsList.CellOver += LinkedElementsList_CellOver;
            this.LinkedElementsList.HotItemStyle = new HotItemStyle
            {
                BackColor = Color.FromArgb(240, 240, 240),
                ForeColor = Color.FromArgb(29, 41, 98)
            };

        }

        protected internal override void OnAfterCreate()
        {
            base.OnAfterCreate();

            // The sorter is applied before the first sort so Location is ordered by it.
            NaturalColumnSorter.ApplySorter(this.LinkedElementsList);
            foreach (OLVColumn column in LinkedElementsList.Columns)
            {
                column.Groupable = false;
                HeaderFormatStyle headerStyle = new HeaderFormatStyle();
                headerStyle.SetBackColor(Color.FromArgb(240, 240, 240));
                column.HeaderFormatStyle = headerStyle;
            }

            this.LinkedElementsList.Sort(this.LocationColumn, SortOrder.Ascending);
        }
        #endregion

        /// <summary>
        /// Only the Type column gets a tooltip, since its text is hidden by FormatCell.
        /// </summary>
        private void LinkedElementsList_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            if (e.ColumnIndex != this.TypeColumn.Index) return;
            if (e.Item == null || e.Item.RowObject == null || !(e.Item.RowObject is ExcelExport)) return;
            e.Text = ((ExcelExport)e.Item.RowObject).TypeString;
        }

        private void LinkedElementsList_FormatCell(object sender, FormatCellEventArgs e)
        {
            if (e.SubItem == null) return;

            // A new font is created for each formatted cell; Location is underlined to look like a
            // link.
            e.SubItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, e.ColumnIndex == this.LocationColumn.Index ? System.Drawing.FontStyle.Underline : System.Drawing.FontStyle.Regular);

            if (e.ColumnIndex == this.LocationColumn.Index)
            {
                e.SubItem.ForeColor = Color.FromArgb(29, 41, 98);
            }
            else
            {
                // The Type aspect gives text for sorting and tooltips, but the cell shows only its
                // image.
                if (e.ColumnIndex == this.TypeColumn.Index)
                    e.SubItem.Text = "";
            }
        }

        /// <summary>
        /// Hand cursor only over the Location column, matching its link styling.
        /// </summary>
        private void LinkedElementsList_CellOver(object sender, CellOverEventArgs e)
        {
            if (e.ColumnIndex != this.LocationColumn.Index)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
            else
            {
                this.Cursor = System.Windows.Forms.Cursors.Hand;
            }

        }

        /// <summary>
        /// Clicking any column of a row highlights the export, not only Location.
        /// </summary>
        private void LinkedElementsList_CellClick(object sender, CellClickEventArgs e)
        {
            // A negative row index means the click was not on a data row.
            if (e.RowIndex < 0) return;
            if (e.Item == null || e.Item.RowObject == null) return;
            if (!(e.Item.RowObject is ExcelExport)) return;

            ExcelExport export = (ExcelExport)e.Item.RowObject;
            if (export == null) return;

            LinkHighlightController.Highlight(export);
        }

        private void InitializeComponent()
        {
            this.LinkedElementsList = new BrightIdeasSoftware.ObjectListView();
            this.TypeColumn = new BrightIdeasSoftware.OLVColumn();
            this.LocationColumn = new BrightIdeasSoftware.OLVColumn();
            this.ValueColumn = new BrightIdeasSoftware.OLVColumn();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.DuplicateLinkWarningLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.LinkedElementsList)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LinkedElementsList
            // 
            this.LinkedElementsList.AllColumns.Add(this.TypeColumn);
            this.LinkedElementsList.AllColumns.Add(this.LocationColumn);
            this.LinkedElementsList.AllColumns.Add(this.ValueColumn);
            this.LinkedElementsList.CellEditUseWholeCell = false;
            this.LinkedElementsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TypeColumn,
            this.LocationColumn,
            this.ValueColumn});
            this.tableLayoutPanel1.SetColumnSpan(this.LinkedElementsList, 2);
            this.LinkedElementsList.Cursor = System.Windows.Forms.Cursors.Default;
            this.LinkedElementsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LinkedElementsList.HideSelection = false;
            this.LinkedElementsList.Location = new System.Drawing.Point(3, 63);
            this.LinkedElementsList.Name = "LinkedElementsList";
            this.LinkedElementsList.ShowGroups = false;
            this.LinkedElementsList.Size = new System.Drawing.Size(722, 626);
            this.LinkedElementsList.TabIndex = 0;
            this.LinkedElementsList.UseCompatibleStateImageBehavior = false;
            this.LinkedElementsList.View = System.Windows.Forms.View.Details;
            // 
            // TypeColumn
            // 
            this.TypeColumn.AspectName = "";
            this.TypeColumn.Groupable = false;
            this.TypeColumn.Text = "Type";
            // 
            // LocationColumn
            // 
            this.LocationColumn.AspectName = "Address";
            this.LocationColumn.Groupable = false;
            this.LocationColumn.Text = "Location";
            this.LocationColumn.Width = 150;
            // 
            // ValueColumn
            // 
            this.ValueColumn.AspectName = "Value";
            this.ValueColumn.FillsFreeSpace = true;
            this.ValueColumn.Groupable = false;
            this.ValueColumn.Text = "Value";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.DuplicateLinkWarningLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.LinkedElementsList, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(728, 667);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // DuplicateLinkWarningLabel
            // 
            this.DuplicateLinkWarningLabel.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.DuplicateLinkWarningLabel, 2);
            this.DuplicateLinkWarningLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DuplicateLinkWarningLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DuplicateLinkWarningLabel.Location = new System.Drawing.Point(3, 30);
            this.DuplicateLinkWarningLabel.Name = "DuplicateLinkWarningLabel";
            this.DuplicateLinkWarningLabel.Size = new System.Drawing.Size(722, 30);
            this.DuplicateLinkWarningLabel.TabIndex = 2;
            this.DuplicateLinkWarningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(722, 30);
            this.label1.TabIndex = 1;
            this.label1.Text = "List of all Ranges and Charts that have been exported from this Worksheet (click to" +
    " highlight):";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LinkHighlightPane
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LinkHighlightPane";
            this.Size = new System.Drawing.Size(728, 667);
            ((System.ComponentModel.ISupportInitialize)(this.LinkedElementsList)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// False when either list is missing; otherwise compares the workbook full names.
        /// </summary>
        internal bool IsSameOrigin(ExcelExportList exports)
        {
            if (this.CurrentExports == null || exports == null) return false;
            return (this.CurrentExports.WorkbookName.Equals(exports.WorkbookName));
        }

        internal void SetExports(ExcelExportList exports)
        {
            this.CurrentExports = exports;
            // An empty list replaces the grid with a message and leaves the old rows and warning
            // text as they were.
            if (exports == null || (exports.Count == 0))
            {
                this.SetMessageView("No Exports available.");
                return;
            }
            this.HideMessageView();
            this.LinkedElementsList.Items.Clear();

            if (exports == null) return;
            List<ExcelExport> content = exports.GetContent();
            if (content == null || content.Count == 0) return;
            // Set before the rows are loaded, from the flag ExcelExportList sets when it dropped a
            // repeated ID.
            DuplicateLinkWarningLabel.Text = exports.HasDuplicates
                ? "Some of your exports are referenced multiple times. We will only show these once in the list." : "";
            LinkedElementsList.SetObjects(content);
        }

        private Label DuplicateLinkWarningLabel;
    }
}
