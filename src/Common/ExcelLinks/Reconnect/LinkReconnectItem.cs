/*
 * Wraps a LinkReconnectOptions tab control in a white group box. It passes that control's
 * tab-change and link-reconnected events on through its own events, and forwards RefreshLink calls
 * down to it. During work it can swap the tabs for an indeterminate progress bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;

namespace IxreLio.Common.ExcelLinks.Reconnect
{
    internal class LinkReconnectItem : GroupBox
    {
        /// <summary>
        /// Created only by ToggleLoading, which disposes and removes any existing bar on every
        /// call.
        /// </summary>
        private JalmeRiaProgressBar Progress;
        private readonly LinkReconnectOptions LinkReconnectOptions;

        internal LinkReconnectItem(Int32 width)
        {
            Anchor = AnchorStyles.Top;
            BackColor = Color.White;
            AutoSize = true;
            Dock = DockStyle.Fill;
            DoubleBuffered = true;
            LinkReconnectOptions = new LinkReconnectOptions();
            LinkReconnectOptions.OnTabPageChanged += LinkReconnectOptions_OnTabPageChanged;
            LinkReconnectOptions.OnLinkReconnected += OnLinkReconnect;
            Controls.Add(LinkReconnectOptions);
            // Fixes the minimum width and leaves the minimum height at 0, so AutoSize can grow the
            // box vertically.
            MinimumSize = new Size(width, 0);
            Text = "Reconnect or relocate Link";
        }

        /// <summary>
        /// true hides the options and adds a new progress bar at the top; false (the default) only
        /// removes the bar and shows the options again. Removing the old bar first keeps at most
        /// one bar in place.
        /// </summary>
        public void ToggleLoading(Boolean enable = false)
        {
            LinkReconnectOptions.Visible = !enable;
            if (Progress != null)
            {
                Progress.Dispose();
                Controls.Remove(Progress);
            }
            if (!enable)
            {
                return;
            }
            Progress = new JalmeRiaProgressBar { Dock = DockStyle.Top };
            Progress.ToggleInfiniteScroll(enable);
            Controls.Add(Progress);
        }

        public event EventHandler<LinkReconnectOptionIndexChangedArgs> OnReconnectOptionChange;

        public event EventHandler<LinkReconnectedArgs> OnLinkReconnected;
        /// <summary>
        /// The original sender is passed through unchanged.
        /// </summary>
        private void OnLinkReconnect(object sender, LinkReconnectedArgs e)
        {
            OnLinkReconnected?.Invoke(sender, e);
        }

        private void LinkReconnectOptions_OnTabPageChanged(object sender, LinkReconnectOptionIndexChangedArgs e)
        {
            OnReconnectOptionChange?.Invoke(sender, e);
        }

        internal void RefreshLink(Updateable link, Boolean fromReconnect = false)
        {
            LinkReconnectOptions.RefreshLink(link, fromReconnect);
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing) Progress?.Dispose();
            base.Dispose(disposing);
        }
    }
}
