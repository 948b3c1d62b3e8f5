using System;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.Links.Updating;

namespace IxreLio.Common.UI
{
    /// <summary>
    /// Small non-modal window showing the progress of a long running operation
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly JalmeRiaProgressBar Progress;
        private readonly JalmeRiaProgressBar SubProgress;
        private readonly Label ProgressText;
        private string ProgressTextPrefix = "";

        public ProgressForm() : this(false)
        {
        }

        public ProgressForm(bool topMost) : this(topMost, false, false)
        {
        }

        /// <param name="topMost">keep the window above the office window</param>
        /// <param name="showInTaskbar">show the window in the taskbar</param>
        /// <param name="showSubProgress">show a second bar for the inner steps (SetProgress(..., mainBar: false))</param>
        public ProgressForm(bool topMost, bool showInTaskbar, bool showSubProgress)
        {
            Text = "JalmeRia";
            TopMost = topMost;
            ShowInTaskbar = showInTaskbar;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // The window is taller when the second bar is shown.
            ClientSize = new Size(420, showSubProgress ? 100 : 75);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(8) };
            // Long messages are cut with an ellipsis instead of wrapping.
            ProgressText = new Label { Dock = DockStyle.Fill, Text = "Please wait...", TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Height = 24 };
            Progress = new JalmeRiaProgressBar { Dock = DockStyle.Fill, Height = 18, Maximum = 100 };
            layout.Controls.Add(ProgressText, 0, 0);
            layout.Controls.Add(Progress, 0, 1);
            if (showSubProgress)
            {
                // SubProgress stays null when it is not shown, and SetProgress then moves the main
                // bar instead.
                SubProgress = new JalmeRiaProgressBar { Dock = DockStyle.Fill, Height = 12, Maximum = 100 };
                layout.Controls.Add(SubProgress, 0, 2);
            }
            Controls.Add(layout);
        }

        /// <summary>
        /// Text placed in front of every progress text until changed
        /// </summary>
        public void SetProgressTextPrefix(string prefix)
        {
            // A null prefix becomes "", so the concatenation in SetProgress never sees null.
            ProgressTextPrefix = prefix ?? "";
        }

        public void SetTitle(string title)
        {
            Text = title;
            Repaint();
        }

        /// <summary>
        /// Unlike SetProgress, this sets the text without the prefix.
        /// </summary>
        public void SetText(string text)
        {
            ProgressText.Text = text;
            Repaint();
        }

        /// <summary>
        /// Sets the text and the bar to a percentage
        /// </summary>
        public void SetProgress(string text, int percent)
        {
            SetProgress(text, percent, 100);
        }

        /// <summary>
        /// Sets the text and the bar to value of max; mainBar false moves the second bar (if shown)
        /// </summary>
        public void SetProgress(string text, int value, int max, bool mainBar = true)
        {
            ProgressText.Text = ProgressTextPrefix + text;
            JalmeRiaProgressBar bar = mainBar || SubProgress == null ? Progress : SubProgress;
            // The maximum is at least 1, so a max of 0 or less becomes 1.
            bar.IncrementTo(value, Math.Max(1, max));
            Repaint();
        }

        /// <summary>
        /// Moves the main bar to value, keeping text and maximum
        /// </summary>
        public void SetProgress(int value)
        {
            Progress.IncrementTo(value);
            Repaint();
        }

        private void Repaint()
        {
            // Refresh paints immediately. It is skipped while the form is hidden or after it is
            // disposed.
            if (Visible && !IsDisposed)
            {
                Refresh();
            }
        }
    }
}
