/*
 * Holds two tab pages, ReconnectFile and RelocateLink. When either page reports a reconnection, it
 * raises OnLinkReconnected with itself as sender. When the selected tab changes, it resizes to
 * that page and raises OnTabPageChanged with the new index and the page's control height. The
 * height is the selected page's ControlHeight plus the tab strip height plus 10.
 */
using System;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions.Tabs;
using IxreLio.Common.Links.Updating;
using IxreLio.Excel.Selection;

namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions
{
    internal class LinkReconnectOptions : TabControl
    {
        /// <summary>
        /// Set only when the selection changes. The cast from SelectedIndex relies on the enum
        /// values following the order in which the pages are added.
        /// </summary>
        internal LinkReconnectOption VisibleTab { get; private set; }

        private readonly ReconnectFile ReconnectFileTab;
        private readonly RelocateLink RelocateLinkTab;

        internal LinkReconnectOptions()
        {
            Dock = DockStyle.Fill;
            AutoSize = true;
            ReconnectFileTab = new ReconnectFile();
            TabPages.Add(ReconnectFileTab);

            RelocateLinkTab = new RelocateLink();
            TabPages.Add(RelocateLinkTab);
            SelectedIndexChanged += LinkReconnectOptions_SelectedIndexChanged;
            ReconnectFileTab.OnLinkReconnected += OnLinkReconnect;
            RelocateLinkTab.OnLinkReconnected += OnLinkReconnect;
            FitHeightToClientSize();
        }

        public event EventHandler<LinkReconnectOptionIndexChangedArgs> OnTabPageChanged;
        public event EventHandler<LinkReconnectedArgs> OnLinkReconnected;
        private void OnLinkReconnect(object sender, LinkReconnectedArgs e)
        {
            OnLinkReconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Fixed heights: 425 for the relocate tab and 225 for the reconnect tab or anything else.
        /// </summary>
        internal Single GetHeight()
        {
            switch (VisibleTab)
            {
                case LinkReconnectOption.ReconnectFile:
                    return 225F; 
                case LinkReconnectOption.Relocate:
                    return 425F;
                default:
                    return 225F; 
            }
        }

        /// <summary>
        /// Both pages are refreshed whichever one is visible, so switching tabs shows current data.
        /// </summary>
        internal void RefreshLink(Updateable link, Boolean fromReconnect)
        {
            ReconnectFileTab.RefreshLink(link, fromReconnect);
            RelocateLinkTab.RefreshLink(link, fromReconnect);
        }

        /// <summary>
        /// Example: a ControlHeight of 200 and a tab strip 18 high set Height to 228 and return
        /// 200. With no selected tab it returns 0 and leaves Height unchanged.
        /// </summary>
        private Int32 FitHeightToClientSize()
        {
            if (SelectedTab == null)
            {
                return 0;
            }
            Int32 controlHeight = ((ReconnectOptionsPage)SelectedTab).ControlHeight;
            Height = controlHeight + 10 + ItemSize.Height;
            return controlHeight;
        }

        private void LinkReconnectOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event reports the page's control height, not the full control height just set.
            Int32 controlHeight = FitHeightToClientSize();
            VisibleTab = (LinkReconnectOption)SelectedIndex;
            OnTabPageChanged?.Invoke(this, new LinkReconnectOptionIndexChangedArgs()
            {
                Index = SelectedIndex,
                Height = controlHeight
            });
        }
    }

    internal class LinkReconnectOptionIndexChangedArgs : EventArgs
    {
        public Int32 Index { get; set; }
        public Int32 Height { get; set; }
    }

    internal class LinkReconnectedArgs : EventArgs
    {
        public Updateable Link { get; set; }
    }
}
