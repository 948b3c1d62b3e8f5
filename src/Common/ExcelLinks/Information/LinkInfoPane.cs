/*
 * A task pane that shows the source of one link together with the options to reconnect it, plus a
 * drop-down for switching to the other links on the page or slide. SetToFirstOrMessage either
 * shows a message or hands the first link to ShowLink. ShowLink replaces the info control in row 1
 * of Content; row 0 holds the selector and row 2 the reconnect control. The drop-down is filled
 * lazily when it is opened, from AllLinks or else the callback. Choosing an entry or finishing a
 * reconnect both go back through ShowLink.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Information
{
    /// <summary>
    /// "Source Info": the source of the selected link and the options to reconnect or relocate it
    /// </summary>
    public class LinkInfoPane : JalmeRiaTaskPane
    {
        private readonly TableLayoutPanel Content;
        private readonly ComboBox LinkSelector;
        private readonly LinkReconnectItem ReconnectItem;
        /// <summary>
        /// A new control is made for each link shown, and the previous one is disposed.
        /// </summary>
        private Control InfoItem;
        private Updateable Current;
        private Func<UpdateablesList> GetAllLinksOnElement;
        /// <summary>
        /// When set, this fixed list takes precedence over GetAllLinksOnElement.
        /// </summary>
        private UpdateablesList AllLinks;

        public LinkInfoPane() : base("Source Info", 720)
        {
            BackColor = Color.White;
            Content = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 1, BackColor = Color.White };
            LinkSelector = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
            LinkSelector.DropDown += LinkSelector_DropDown;
            LinkSelector.SelectionChangeCommitted += LinkSelector_SelectionChangeCommitted;
            ReconnectItem = new LinkReconnectItem(660);
            ReconnectItem.OnLinkReconnected += ReconnectItem_OnLinkReconnected;
            Content.Controls.Add(LinkSelector, 0, 0);
            Content.Controls.Add(ReconnectItem, 0, 2);
            Controls.Add(Content);
        }

        /// <summary>
        /// Shows the first of links, or a message when there is none.
        /// getAllLinksOnElement / allLinks give the other links of the page or slide to choose from.
        /// </summary>
        internal void SetToFirstOrMessage(UpdateablesList links, Func<UpdateablesList> getAllLinksOnElement, UpdateablesList allLinks)
        {
            GetAllLinksOnElement = getAllLinksOnElement;
            AllLinks = allLinks;
            // A null list and an empty list lead to different messages: no selection, or links
            // that could not be read.
            if (links == null)
            {
                SetMessageView(Notifications.GetKnownErrorMessage(KnownError.NoExportSelection));
                return;
            }
            if (links.Count <= 0)
            {
                SetMessageView(Notifications.GetKnownErrorMessage(KnownError.ErrorOnLinkExtraction));
                return;
            }
            LinkSelector.Items.Clear();
            // The items are cleared so that ShowLink seeds the selector with just the shown link.
            // The selector is shown only when some source of other links exists.
            LinkSelector.Visible = AllLinks != null || GetAllLinksOnElement != null;
            ShowLink(links[0]);
        }

        private void ShowLink(Updateable link, bool fromReconnect = false)
        {
            HideMessageView();
            Current = link;
            if (InfoItem != null)
            {
                Content.Controls.Remove(InfoItem);
                InfoItem.Dispose();
            }
            // A null link, or one without Link, gets an empty info item and hides the reconnect
            // options.
            InfoItem = link?.Link != null ? new LinkInfoItem(link.Link) : new LinkInfoItem();
            Content.Controls.Add(InfoItem, 0, 1);
            ReconnectItem.Visible = link?.Link != null;
            if (ReconnectItem.Visible)
            {
                ReconnectItem.RefreshLink(link, fromReconnect);
            }
            // This gives the combo a one-item list with a selection before the full list has been
            // read.
            if (LinkSelector.Items.Count == 0 && link != null)
            {
                LinkSelector.Items.Add(new LinkChoice(link));
                LinkSelector.SelectedIndex = 0;
            }
        }

        private void LinkSelector_DropDown(object sender, EventArgs e)
        {
            // More than one item means the full list has already been read, so it is only read
            // again after the items are cleared.
            if (LinkSelector.Items.Count > 1) return;
            UpdateablesList all = AllLinks ?? GetAllLinksOnElement?.Invoke();
            if (all == null || all.Count == 0) return;
            LinkSelector.Items.Clear();
            foreach (Updateable link in all)
            {
                LinkSelector.Items.Add(new LinkChoice(link));
                // Entries are matched by the text of their Link. After Clear the index is -1, so
                // only the first match is selected.
                if (Current != null && link.Link?.ToString() == Current.Link?.ToString() && LinkSelector.SelectedIndex < 0)
                {
                    LinkSelector.SelectedIndex = LinkSelector.Items.Count - 1;
                }
            }
        }

        private void LinkSelector_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // This is a reference comparison, so choosing the entry already shown does nothing.
            if (LinkSelector.SelectedItem is LinkChoice choice && choice.Link != Current)
            {
                ShowLink(choice.Link);
            }
        }

        private void ReconnectItem_OnLinkReconnected(object sender, LinkReconnectedArgs e)
        {
            // the link changed: show its new source and let the list of the page be read again
            if (AllLinks == null) LinkSelector.Items.Clear();
            // When the event carries no link, the current one is shown again, and RefreshLink is
            // told that the call comes from a reconnect.
            ShowLink(e.Link ?? Current, true);
        }

        private class LinkChoice
        {
            internal readonly Updateable Link;
            internal LinkChoice(Updateable link) { Link = link; }
            /// <summary>
            /// An entry without a source shows its type followed by "No source".
            /// </summary>
            public override string ToString() => $"{Link.TypeString}: {Link.Link?.Location ?? "No source"}";
        }
    }
}
