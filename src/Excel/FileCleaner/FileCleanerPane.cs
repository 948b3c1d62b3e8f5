/*
 * A task pane that lets the user pick one of three cleaners, scan the workbook with it, browse and
 * filter the findings in a list, and delete the checked entries. Analyze resets the filters and
 * the search box, rebuilds the list's columns and context-menu filter items from the chosen
 * CleaningNodeView, and then loads that cleaner's nodes while the progress controller reports.
 * DeleteChecked deletes the checked nodes that pass the active filters and then calls Analyze
 * again, so the list follows the workbook. Typing in the search box adds or removes one filter on
 * the node Name, and the status label is recounted from the list's objects after analysis, after
 * removing all filters and after clicks in the first column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Excel.FileCleaner.Cleaners;

namespace IxreLio.Excel.FileCleaner
{
    /// <summary>
    /// "File Cleaning": lists the names, external links or images of the workbook and deletes the checked ones
    /// </summary>
    public class FileCleanerPane : JalmeRiaTaskPane
    {
        /// <summary>
        /// The key of the one filter owned by the search box; SearchText_TextChanged adds and
        /// removes the filter under this title, so no other filter should use it.
        /// </summary>
        private const string SearchFilterTitle = "Name contains";

        private readonly ComboBox ViewSelector;
        private readonly TextBox SearchText;
        private readonly Button AnalyzeButton;
        private readonly Button DeleteButton;
        private readonly FlowLayoutPanel ActiveFilters;
        private readonly FastObjectListView List;
        private readonly ContextMenuStrip FilterMenu;
        private readonly JalmeRiaProgressBar Progress;
        private readonly Label ProgressLabel;
        private readonly StatusStrip StatusStrip;
        private readonly ToolStripStatusLabel StatusLabel;
        private readonly FilterController Filter;
        private readonly ProgressBarController ProgressController;
        /// <summary>
        /// One cleaner per ViewSelector entry, in the same order, because Analyze picks by
        /// SelectedIndex; adding an entry to one list and not the other would open the wrong
        /// cleaner. The same instances are reused by every analysis.
        /// </summary>
        private readonly CleaningNodeView[] Views = { new NameCleaningController(), new LinkCleaningController(), new ImageCleaningController() };
        /// <summary>
        /// The cleaner of the last Analyze, null before the first; changing ViewSelector alone does
        /// not change it.
        /// </summary>
        private CleaningNodeView View;

        public FileCleanerPane() : base("File Cleaning", 720)
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
            // Rows from top to bottom: toolbar, active filter chips, the list taking all spare
            // height, progress row, status strip; the controls are added below by these row
            // indexes.
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var toolbar = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = true };
            ViewSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
            ViewSelector.Items.AddRange(new object[] { "Names", "External links", "Images" });
            ViewSelector.SelectedIndex = 0;
            AnalyzeButton = ButtonFactory.GetButton("Analyze", (s, e) => Analyze(), DockStyle.None, 90);
            DeleteButton = ButtonFactory.GetButton("Delete checked", (s, e) => DeleteChecked(), DockStyle.None, 120);
            SearchText = new TextBox { Width = 180 };
            SearchText.TextChanged += SearchText_TextChanged;
            toolbar.Controls.AddRange(new Control[] { ViewSelector, AnalyzeButton, DeleteButton, new Label { Text = "Search:", AutoSize = true, Margin = new Padding(8, 8, 0, 0) }, SearchText });

            // The minimum height keeps a small gap between toolbar and list while no filter is
            // shown.
            ActiveFilters = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, MinimumSize = new Size(0, 4) };

            List = new FastObjectListView
            {
                Dock = DockStyle.Fill,
                View = System.Windows.Forms.View.Details,
                ShowGroups = false,
                FullRowSelect = true,
                HideSelection = false,
                CellEditUseWholeCell = false,
                UseCompatibleStateImageBehavior = false,
                RowHeight = 22
            };
            List.CellClick += List_CellClick;
            List.CellToolTipShowing += List_CellToolTipShowing;
            FilterMenu = new ContextMenuStrip();
            // The list's right-click menu is the filter menu; Analyze refills it for each cleaner.
            List.ContextMenuStrip = FilterMenu;

            var progressPanel = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 2 };
            progressPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            progressPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            Progress = new JalmeRiaProgressBar { Dock = DockStyle.Fill, Height = 16, Visible = false };
            ProgressLabel = new Label { Dock = DockStyle.Fill, Visible = false, TextAlign = ContentAlignment.MiddleLeft };
            progressPanel.Controls.Add(Progress, 0, 0);
            progressPanel.Controls.Add(ProgressLabel, 1, 0);

            StatusStrip = new StatusStrip { Dock = DockStyle.Fill, SizingGrip = false };
            StatusLabel = new ToolStripStatusLabel { Text = "Choose what to analyze and click Analyze" };
            StatusStrip.Items.Add(StatusLabel);

            layout.Controls.Add(toolbar, 0, 0);
            layout.Controls.Add(ActiveFilters, 0, 1);
            layout.Controls.Add(List, 0, 2);
            layout.Controls.Add(progressPanel, 0, 3);
            layout.Controls.Add(StatusStrip, 0, 4);
            Controls.Add(layout);

            Filter = new FilterController(ActiveFilters, List, StatusLabel, this);
            ProgressController = new ProgressBarController(Progress, ProgressLabel, StatusLabel, StatusStrip);
        }

        /// <summary>
        /// Scans the workbook with the chosen cleaner and lists what it found
        /// </summary>
        public void Analyze()
        {
            // Falls back to the first cleaner when SelectedIndex is -1 (nothing selected).
            View = Views[Math.Max(0, ViewSelector.SelectedIndex)];
            Filter.RemoveAll();
            // Clearing the text with the handler attached would run SearchText_TextChanged, which
            // looks up the search filter that RemoveAll has just dropped; detaching keeps the
            // reset silent.
            SearchText.TextChanged -= SearchText_TextChanged;
            SearchText.Text = "";
            SearchText.TextChanged += SearchText_TextChanged;

            // Both Columns and AllColumns are emptied so that no column of the previous cleaner
            // survives; a null column list leaves the list without columns.
            List.Columns.Clear();
            List.AllColumns.Clear();
            foreach (OLVColumn c in View.GetViewColumns() ?? new List<OLVColumn>())
            {
                c.Groupable = false;
                List.AllColumns.Add(c);
                List.Columns.Add(c);
            }

            FilterMenu.Items.Clear();
            ToolStripMenuItem[] filters = View.GetFilterItems(Filter);
            // The separator appears only when the cleaner has its own filters; "Remove all
            // filters" is always the last entry.
            if (filters != null && filters.Length > 0)
            {
                FilterMenu.Items.AddRange(filters);
                FilterMenu.Items.Add(new ToolStripSeparator());
            }
            // RemoveAll alone does not recount, so this entry refreshes the status label itself.
            FilterMenu.Items.Add("Remove all filters", null, (s, e) => { Filter.RemoveAll(); UpdateStatusLabelToItemCount(); });

            ProgressController.SetStatus("Analyzing...");
            Cursor = Cursors.WaitCursor;
            // If GetItems throws, the finally block still restores the cursor and ends the
            // progress display, but the exception goes on and the status label is not recounted.
            try
            {
                List.SetObjects(View.GetItems(ProgressController) ?? new List<CleaningNode>());
            }
            finally
            {
                Cursor = Cursors.Default;
                ProgressController.Finish();
            }
            UpdateStatusLabelToItemCount();
        }

        /// <summary>
        /// Enumerates the list's objects anew on each use, so every count below sees the current
        /// list.
        /// </summary>
        private IEnumerable<CleaningNode> Nodes => List.Objects?.OfType<CleaningNode>() ?? Enumerable.Empty<CleaningNode>();

        /// <summary>
        /// With no filter active every node counts as shown, whatever its IsDisplayed holds.
        /// </summary>
        private bool IsShown(CleaningNode n) => Filter.Count == 0 || n.IsDisplayed;

        public void UpdateStatusLabelToItemCount()
        {
            // Example: 10 nodes, a filter shows 4, 2 of these are checked: the label reads "4 of
            // 10 items, 2 checked"; checked nodes hidden by a filter are not counted.
            int total = Nodes.Count();
            int shown = Nodes.Count(IsShown);
            int check = Nodes.Count(n => n.DeleteItem && IsShown(n));
            StatusLabel.Text = shown == total ? $"{total} items" : $"{shown} of {total} items";
            if (check > 0) StatusLabel.Text += $", {check} checked";
        }

        /// <summary>
        /// Deletes the checked (and shown) items in Excel, then analyzes again
        /// </summary>
        public void DeleteChecked()
        {
            // Checked nodes hidden by a filter are left alone, matching the count in the status
            // label.
            List<CleaningNode> toDelete = Nodes.Where(n => n.DeleteItem && IsShown(n)).ToList();
            if (toDelete.Count == 0)
            {
                StatusLabel.Text = "Check the items to delete first";
                return;
            }
            if (MessageBox.Show($"Do you really want to delete {toDelete.Count} item(s)? This cannot be undone.", "Delete items",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            // The maximum equals the item count because each deletion steps the bar once.
            ProgressController.SetMaximum(toDelete.Count);
            ProgressController.SetStatus("Deleting...");
            foreach (CleaningNode n in toDelete)
            {
                // If a Delete throws, the loop stops at that node, and Finish and the re-analysis
                // do not run.
                n.Delete();
                ProgressController.Increment();
            }
            ProgressController.Finish();
            // The rescan drops the deleted items from the list, and it also clears all filters and
            // the search text.
            Analyze();
        }

        private void SearchText_TextChanged(object sender, EventArgs e)
        {
            // An emptied box removes the search filter and disposes its FilterItem; TryGetValue
            // makes this a no-op when no search filter exists.
            if (string.IsNullOrEmpty(SearchText.Text))
            {
                if (Filter.TryGetValue(SearchFilterTitle, out FilterItem item))
                {
                    Filter.RemoveFilter(SearchFilterTitle);
                    item.Dispose();
                }
                return;
            }
            // Called on each keystroke with the whole text, under the same title each time.
            Filter.AddFilter(SearchFilterTitle, nameof(CleaningNode.Name), SearchText.Text, SearchText.Text, true);
        }

        private void List_CellClick(object sender, CellClickEventArgs e)
        {
            // A negative row index means the click hit no row.
            if (e.RowIndex < 0 || !(e.Item?.RowObject is CleaningNode node)) return;
            // A click in the first column only recounts, so the status label follows a change of
            // the checked state; a click in any other column activates the node.
            if (e.ColumnIndex == 0)
            {
                UpdateStatusLabelToItemCount();
                return;
            }
            node.Activate();
        }

        private void List_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            if (!(e.Item?.RowObject is CleaningNode node)) return;
            string text = node.GetTooltip(e.ColumnIndex);
            // The column's own text wins; only when it is empty does the node-wide tooltip apply,
            // and only if the node has one.
            e.Text = string.IsNullOrEmpty(text) && node.HasTooltip ? node.Tooltip : text;
        }
    }
}
