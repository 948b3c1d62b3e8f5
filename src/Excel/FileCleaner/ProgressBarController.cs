/*
 * Drives an optional progress bar, progress label and status text during a long task. A caller
 * runs SetMaximum first, then Increment once per unit of work, then Finish, which hides the bar
 * and label and sets the status to "Ready". Every control may be null, and each method skips the
 * ones that are missing.
 */
using IxreLio.Common.Links.Updating;
using System.Windows.Forms;

namespace IxreLio.Excel.FileCleaner
{
    public class ProgressBarController
    {
        private readonly JalmeRiaProgressBar ProgressBar;
        private readonly Label ProgressLabel;
        private readonly ToolStripStatusLabel StatusLabel;
        private readonly StatusStrip StatusStrip;

        public ProgressBarController(JalmeRiaProgressBar progressBar, Label progressLabel, ToolStripStatusLabel statusLabel,
            StatusStrip statusStrip)

        {
            ProgressBar = progressBar;
            ProgressLabel = progressLabel;
            StatusLabel = statusLabel;
            StatusStrip = statusStrip;
        }

        /// <summary>
        /// Update and Refresh redraw the label at once, so "Waiting..." shows even before the
        /// message loop runs again.
        /// </summary>
        public void SetMaximum(int maximum)
        {
            if (ProgressBar != null)
            {
                ProgressBar.Visible = true;
                ProgressBar.Reset(0, maximum);
            }

            if (ProgressLabel != null)
            {
                ProgressLabel.Visible = true;
                ProgressLabel.Text = "Waiting...";
                ProgressLabel.Update();
                ProgressLabel.Refresh();
            }
        }

        public void Increment()
        {
            ProgressBar?.Increment(1);

            if (ProgressLabel != null)
            {
                // The P format shows the fraction as a percentage, so 0.5 done becomes about
                // "50.00 %"; with no progress bar the value is null and the text is just "
                // processed...".
                ProgressLabel.Text = $@"{ProgressBar?.PercentDone:P} processed...";
                ProgressLabel.Update();
            }
        }

        /// <summary>
        /// The strip is refreshed straight away so the new text appears during work that keeps the
        /// UI thread busy.
        /// </summary>
        public void SetStatus(string text)
        {
            if (StatusLabel != null)
            {
                StatusLabel.Text = text;
            }

            if (StatusStrip != null)
            {
                StatusStrip.Refresh();
                StatusStrip.Update();
            }
            
        }

        public void Finish()
        {
            if (ProgressBar != null)
            {
                ProgressBar.Visible = false;
            }

            if (ProgressLabel != null)
            {
                ProgressLabel.Visible = false;
            }

            if (StatusLabel != null)
            {
                StatusLabel.Text = @"Ready";
            }
        }
    }
}
