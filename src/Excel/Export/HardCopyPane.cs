/*
 * A task pane that lists a workbook's sheets with check boxes and passes the checked ones, the
 * workbook name and a keep-cell-location flag to HardCopyController. SetHardCopyItems fills Sheets
 * and the list together, one item per sheet in the same order, so list index i refers to
 * Sheets[i], which the check and double-click handlers rely on. Each sheet's IsSelected follows
 * its check box and is what CreateHardCopy filters on.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Excel.Export
{
    /// <summary>
    /// "Create Hard Copy": choose the sheets to copy as values into a new workbook
    /// </summary>
    public class HardCopyPane : JalmeRiaTaskPane
    {
        private readonly CheckedListBox SheetList;
        private readonly CheckBox MaintainCellLocation;
        private readonly Button CreateButton;
        private readonly Label WorkbookLabel;
        /// <summary>
        /// Starts empty, so the handlers and CreateHardCopy work before any sheets are set.
        /// </summary>
        private List<HardCopySheet> Sheets = new List<HardCopySheet>();
        private string WorkbookName;

        public HardCopyPane() : base("Create Hard Copy", 500)
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, BackColor = Color.White };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Only the sheet list row stretches; the label, hint, checkbox and button rows size to
            // their content.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            WorkbookLabel = LabelFactory.GetLabel("", LabelFactory.LabelFont.Bold);
            var hint = LabelFactory.GetLabel("Sheets to copy as values (sheets with JalmeRia exports are preselected):");
            SheetList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            // ItemCheck fires before the check state changes, so NewValue, not the list's current
            // state, is copied into IsSelected.
            SheetList.ItemCheck += (s, e) => Sheets[e.Index].IsSelected = e.NewValue == CheckState.Checked;
            // SelectedIndex is -1 when nothing is selected, hence the guard.
            SheetList.DoubleClick += (s, e) => { if (SheetList.SelectedIndex >= 0) Sheets[SheetList.SelectedIndex].Activate(); };
            MaintainCellLocation = new CheckBox { Text = "Keep hidden rows and columns as blanks (cells keep their location)", AutoSize = true, Dock = DockStyle.Fill };
            CreateButton = ButtonFactory.GetButton("Create hard copy", (s, e) => CreateHardCopy(), DockStyle.None, 150);

            layout.Controls.Add(WorkbookLabel, 0, 0);
            layout.Controls.Add(hint, 0, 1);
            layout.Controls.Add(SheetList, 0, 2);
            layout.Controls.Add(MaintainCellLocation, 0, 3);
            layout.Controls.Add(CreateButton, 0, 4);
            Controls.Add(layout);
        }

        internal void SetHardCopyItems(List<HardCopySheet> sheets, string workbookName)
        {
            HideMessageView();
            // A null list becomes empty, which leaves the pane with no items and makes
            // CreateHardCopy report that nothing is selected.
            Sheets = sheets ?? new List<HardCopySheet>();
            WorkbookName = workbookName;
            WorkbookLabel.Text = workbookName;
            SheetList.BeginUpdate();
            SheetList.Items.Clear();
            foreach (HardCopySheet s in Sheets)
            {
                // Sheets with exports get a suffix, for example Sales shows as "Sales  (exports)",
                // and each item starts checked when its IsSelected is true.
                SheetList.Items.Add(s.HasJalmeRiaRange ? $"{s.WorksheetName}  (exports)" : s.WorksheetName, s.IsSelected);
            }
            SheetList.EndUpdate();
        }

        /// <summary>
        /// Creates the hard copy of the selected sheets
        /// </summary>
        internal void CreateHardCopy()
        {
            // Reads IsSelected instead of the list's checked items, relying on the ItemCheck
            // handler to have kept the two equal.
            List<HardCopySheet> selection = Sheets.Where(s => s.IsSelected).ToList();
            if (selection.Count == 0)
            {
                Notifications.ShowError("Please select at least one sheet.");
                return;
            }
            // Passes the workbook name stored by SetHardCopyItems together with the selection and
            // the checkbox state.
            HardCopyController.CreateHardCopy(selection, WorkbookName, MaintainCellLocation.Checked);
        }
    }
}
