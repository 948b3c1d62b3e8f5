/*
 * Fixed dialog that follows a link update. SetCount fixes the bar's maximum, and UpdateProgressBar
 * advances the bar and the status line. Report fills the summary table and the failure list from
 * an UpdateablesList. Once the list says the update is done, Report turns the bar and the status
 * text red or green, fills the bar and enables Close, which stays disabled until then. Each change
 * is painted at once through Repaint.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using IxreLio.Common.UI.TaskPanes;

namespace IxreLio.Common.Links.Updating
{
    /// <summary>
    /// Shows the progress of an update and, when it is done, its counts (UpdateResult rows) and the failures
    /// </summary>
    internal class UpdateStatusForm : Form
    {
        private readonly JalmeRiaProgressBar Progress;
        private readonly Label StatusText;
        private readonly ObjectListView Numbers;
        private readonly ListBox Messages;
        private readonly Button CloseButton;
        /// <summary>
        /// Count is the announced total shown in the status text; Done accumulates the reported
        /// steps and is reset by SetCount.
        /// </summary>
        private int Count;
        private int Done;

        internal UpdateStatusForm(UpdateMode mode)
        {
            Text = mode == UpdateMode.All ? "JalmeRia - Updating all links" : "JalmeRia - Updating selection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            ClientSize = new Size(460, 340);

            // Five stacked rows: the status line is 28 px high, the bar 22, the summary table 110,
            // the failure list takes the remaining height and the Close row is 34.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(8) };
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 110));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));

            StatusText = new Label { Dock = DockStyle.Fill, Text = "Updating...", TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Arial", 9, FontStyle.Bold) };
            Progress = new JalmeRiaProgressBar { Dock = DockStyle.Fill };
            Numbers = new ObjectListView { Dock = DockStyle.Fill, View = View.Details, ShowGroups = false, HideSelection = true };
            // Each AspectName must match a property of the row objects (Name, Success, Failure,
            // Total), because ObjectListView reads every cell by that name.
            foreach (var c in new[] { new OLVColumn { Text = "Type", AspectName = "Name", Width = 130 },
                                      new OLVColumn { Text = "Updated", AspectName = "Success", Width = 90 },
                                      new OLVColumn { Text = "Failed", AspectName = "Failure", Width = 90 },
                                      new OLVColumn { Text = "Total", AspectName = "Total", Width = 90 } })
            {
                // Each column is added to both AllColumns and Columns, so ObjectListView both
                // knows it and shows it.
                Numbers.AllColumns.Add(c);
                Numbers.Columns.Add(c);
            }
            Messages = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, ForeColor = Color.FromArgb(215, 8, 68) };
            CloseButton = ButtonFactory.GetButton("Close", (s, e) => Close(), DockStyle.None, 90);
            CloseButton.Anchor = AnchorStyles.Right;
            // Close stays disabled until Report sees a finished update; DialogResult OK plus
            // AcceptButton let Enter close the dialog once it is enabled.
            CloseButton.Enabled = false;
            CloseButton.DialogResult = DialogResult.OK;

            layout.Controls.Add(StatusText, 0, 0);
            layout.Controls.Add(Progress, 0, 1);
            layout.Controls.Add(Numbers, 0, 2);
            layout.Controls.Add(Messages, 0, 3);
            layout.Controls.Add(CloseButton, 0, 4);
            Controls.Add(layout);
            AcceptButton = CloseButton;
        }

        /// <summary>
        /// Number of objects that will be updated (the maximum of the bar)
        /// </summary>
        internal void SetCount(int count)
        {
            Count = count;
            Done = 0;
            // The maximum is kept at least 1, so a count of 0 gives Maximum 1 while the text still
            // says "of 0".
            Progress.Maximum = count < 1 ? 1 : count;
        }

        internal void UpdateProgressBar(int step)
        {
            // Steps accumulate: with Count 10, calls with 3 and then 2 give Done 5 and "Updating 5
            // of 10...".
            Done += step;
            Progress.IncrementTo(Done);
            StatusText.Text = $"Updating {Done} of {Count}...";
            Repaint();
        }

        /// <summary>
        /// Shows the current state of the list: counts, failures and, once done, the final message
        /// </summary>
        internal void Report(UpdateablesList list)
        {
            if (list == null) return;
            // When the update is done, the latest node holds the final message, which goes to the
            // status line rather than to the failure list.
            Updateable last = list.UpdateDone ? list.LatestNode : null;
            Numbers.SetObjects(list.GetNumbers());
            Messages.BeginUpdate();
            Messages.Items.Clear();
            // Only nodes with Error status and a non-empty message are listed, and the list is
            // rebuilt from scratch on every call.
            foreach (Updateable u in list.Where(x => x != last && x.Status == StatusUpdateType.Error && !string.IsNullOrEmpty(x.Message)))
            {
                Messages.Items.Add(u.Message);
            }
            Messages.EndUpdate();
            if (list.UpdateDone)
            {
                StatusText.Text = last?.Message ?? "DONE";
                // Red when any node failed (HasError), green otherwise, for both the text and the
                // bar.
                StatusText.ForeColor = list.HasError ? Color.FromArgb(215, 8, 68) : Color.FromArgb(10, 187, 84);
                Progress.ChangeBarColor(list.HasError ? JalmeRiaColor.Red : JalmeRiaColor.Green);
                // Fills the bar however many steps were reported before.
                Progress.IncrementTo(Progress.Maximum);
                CloseButton.Enabled = true;
            }
            Repaint();
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            // under Mono a form shown, hidden and then shown modal (StartUpdate) comes up disabled
            if (Visible && Modal && !Enabled) Enabled = true;
            base.OnVisibleChanged(e);
        }

        private void Repaint()
        {
            // Refresh forces an immediate repaint; it is skipped while the form is hidden or
            // disposed, such as before it is shown or after Close.
            if (Visible && !IsDisposed)
            {
                Refresh();
            }
        }
    }
}
