/*
 * Shows a list of linked objects (Updateable rows) in an ObjectListView, with Status, Type, Index,
 * Value, Location, go-to-source and source-info columns, under a Refresh button. RefreshPane
 * stores the list and can also rebind the Refresh button to a callback that fetches the list
 * again. RefreshLinks then shows a message for a null or empty list, or fills the grid. Cell
 * events set the font, tooltips and hand cursor, and route clicks to go-to-source, the source-info
 * view or highlighting the link. The constructor configures columns that InitializeComponent
 * creates, so it has to run after that call.
 */
using BrightIdeasSoftware;
using System;
using System.Drawing;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks.Information;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Common.ExcelLinks.Lists
{
    public class LinksOnItemPane : JalmeRiaTaskPane
    {
        private ObjectListView LinkReconnectList;
        private OLVColumn StatusColumn;
        private OLVColumn TypeColumn;
        private OLVColumn ValueColumn;
        private OLVColumn AddressColumn;
        private OLVColumn SourceInfoColumn;
        private OLVColumn PriorityColumn;
        private OLVColumn EndColumn;
        /// <summary>
        /// Last list given to RefreshPane or returned by the refresh callback; passed to
        /// LinkInfoController as the surrounding list when one row's info is shown.
        /// </summary>
        private UpdateablesList Links;
        private OLVColumn GoToSourceColumn;
        private TableLayoutPanel tableLayoutPanel1;
        private Button RefreshButton;
        /// <summary>
        /// Kept so the previous handler can be detached before a new one is attached, leaving only
        /// the newest callback on the button.
        /// </summary>
        private EventHandler RefreshClickHandler;
        /// <summary>
        /// One shared font instance, applied to every cell in FormatCell.
        /// </summary>
        private static readonly Font CellFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);

        public LinksOnItemPane() : base("Linked Objects", 750)
        {
            InitializeComponent();
            ButtonFactory.ApplyStyle(RefreshButton);
            DoubleBuffered = true;
            // Columns holds the visible columns; each loses grouping and gets a light gray header
            // background.
            foreach (OLVColumn column in LinkReconnectList.Columns)
            {
                column.Groupable = false;
                column.HeaderFormatStyle = new HeaderFormatStyle();
                column.HeaderFormatStyle.SetBackColor(Color.FromArgb(240, 240, 240));
            }
                // Type and Status carry both an image and a text aspect: FormatCell blanks the
                // text so only the icon is drawn, and the tooltip handler shows the text instead.
                TypeColumn.ImageAspectName = "TypeImage";
            TypeColumn.AspectName = "TypeString";
            StatusColumn.ImageAspectName = "LinkStatusImage";
            StatusColumn.AspectName = "LinkStatusString";
            LinkReconnectList.UseCellFormatEvents = true;
            LinkReconnectList.UseFiltering = true;
            SourceInfoColumn.IsButton = false;
            SourceInfoColumn.ImageGetter = delegate (Object x) { return VVImages.LinkInfoIcon; };
            // The go-to-source icon is drawn only for rows whose model has a source; other rows
            // leave this cell empty.
            GoToSourceColumn.ImageGetter = delegate (Object x)
            {
                if (((Updateable)x).HasSource)
                {
                    return VVImages.GoToExcelSourceIcon;
                }
                else
                {
                    return null;
                }
            };
            LinkReconnectList.CellClick += LinkReconnectList_CellClick;
            LinkReconnectList.CellOver += LinkReconnectList_CellOver;
            LinkReconnectList.FormatCell += LinkReconnectList_FormatCell;
            LinkReconnectList.CellToolTipShowing += LinkReconnectList_CellToolTipShowing;
            LinkReconnectList.ShowGroups = false;
            LinkReconnectList.HotItemStyle = new HotItemStyle { BackColor = Color.FromArgb(240, 240, 240), ForeColor = Color.FromArgb(29, 41, 98) };
            // Rows whose HasValidLinks is false stay in the model list but are not displayed; this
            // depends on UseFiltering being turned on above.
            LinkReconnectList.ModelFilter = new ModelFilter(delegate (Object x) { return ((Updateable)x).HasValidLinks; });
            LinkReconnectList.UseHotItem = true;
            LinkReconnectList.RowHeight = 24;
            NaturalColumnSorter.ApplySorter(LinkReconnectList);
            OnResizeLayout += LinksOnItemPane_OnResizeLayout;
        }

        /// <summary>
        /// Keeps the list as wide as the pane minus a small margin and the scrollbar width (see
        /// GetWidth).
        /// </summary>
        private void LinksOnItemPane_OnResizeLayout(object sender, EventArgs e)
        {
            LinkReconnectList.SuspendLayout();
            LinkReconnectList.Width = GetWidth();
            LinkReconnectList.ResumeLayout();
        }

        private void LinkReconnectList_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            // Ignores hover over empty space and rows whose model is not an Updateable.
            if (e.Item == null || e.Item.RowObject == null || !(e.Item.RowObject is Updateable))
            {
                return;
            }
            // The Type and Status cells show only icons, so their text is offered as a tooltip;
            // the two action columns get fixed labels.
            if (e.ColumnIndex == TypeColumn.Index)
            {
                e.Text = ((Updateable)e.Item.RowObject).TypeString;
                return;
            }
            if (e.ColumnIndex == StatusColumn.Index)
            {
                e.Text = ((Updateable)e.Item.RowObject).LinkStatusString;
                return;
            }
            if (e.ColumnIndex == GoToSourceColumn.Index)
            {
                e.Text = "Go To Source";
                return;
            }
            if (e.ColumnIndex == SourceInfoColumn.Index)
            {
                e.Text = "Show Source Info";
            }
        }

        private void LinkReconnectList_FormatCell(object sender, FormatCellEventArgs e)
        {
            // Runs once per cell because UseCellFormatEvents is set in the constructor.
            if (e.SubItem == null)
            {
                return;
            }
            e.SubItem.Font = CellFont;
            if (e.ColumnIndex == TypeColumn.Index || e.ColumnIndex == StatusColumn.Index)
            {
                e.SubItem.Text = "";
            }
        }

        private void LinkReconnectList_CellOver(object sender, CellOverEventArgs e)
        {
            if (e.Item == null || e.Item.RowObject == null || !(e.Item.RowObject is Updateable))
            {
                return;
            }
            Updateable link = (Updateable)e.Item.RowObject;
            // The hand cursor marks the clickable cells: go-to-source only when the row has a
            // source, source-info on every row.
            if (e.ColumnIndex == GoToSourceColumn.Index && link.HasSource)
            {
                Cursor = Cursors.Hand;
            } else if (e.ColumnIndex == SourceInfoColumn.Index)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Default;
            }
        }

        private void LinkReconnectList_CellClick(object sender, CellClickEventArgs e)
        {
            // A negative RowIndex means the click was not on a data row, for example on the
            // header.
            if (e.RowIndex < 0)
            {
                return;
            }
            if (e.Item.RowObject == null || !(e.Item.RowObject is Updateable))
            {
                return;
            }
            Updateable link = (Updateable)e.Item.RowObject;
            // The clicked row is wrapped in a one-item list because the info view takes a list;
            // the full Links list is passed alongside it.
            UpdateablesList clickedLinks = new UpdateablesList(UpdateMode.All) { link };
            if (e.ColumnIndex == GoToSourceColumn.Index)
            {
                link.GoToSource();
                return;
            }
            else if (e.ColumnIndex == SourceInfoColumn.Index)
            {
                LinkInfoController.DisplayLinkInfo(clickedLinks, null, Links);
                return;
            }
            // A click on any other column highlights the link.
            link.HighlightLink();
        }

        private int GetWidth()
        {
            // Example: a 750-pixel pane with a 17-pixel scrollbar gives 750 - 4 - 17 = 729.
            return Width - 4 - SystemInformation.VerticalScrollBarWidth;
        }

        private void CreateLinkControls(UpdateablesList links)
        {
            // Clearing comes first, so a null or empty list leaves the grid empty.
            LinkReconnectList.Items.Clear();
            if (links == null || links.Count == 0)
            {
                return;
            }
            // Hiding the list and suspending layout while SetObjects runs avoids a redraw for
            // every row added.
            LinkReconnectList.Visible = false;
            LinkReconnectList.SuspendLayout();
            LinkReconnectList.SetObjects(links);
            LinkReconnectList.Visible = true;
            LinkReconnectList.ResumeLayout();
        }

        /// <summary>
        /// A non-null refreshHandler replaces the Refresh button's handler. That handler shows the
        /// loading message, stores the callback's result in Links and redraws. When refreshHandler
        /// is null, any handler attached earlier stays in place.
        /// </summary>
        internal void RefreshPane(UpdateablesList links, Func<UpdateablesList> refreshHandler = null)
        {
            if (refreshHandler != null)
            {
                if (RefreshClickHandler != null)
                {
                    RefreshButton.Click -= RefreshClickHandler;
                }
                RefreshClickHandler = (sender, e) =>
                {
                    SetLoading();
                    // The assignment updates Links before RefreshLinks runs, so later info views
                    // see the refreshed list.
                    RefreshLinks(Links = refreshHandler());
                };
                RefreshButton.Click += RefreshClickHandler;
            }
            Links = links;
            RefreshLinks(links);
        }

        private void RefreshLinks(UpdateablesList links)
        {
            // A null list and an empty list each get their own message and return before the grid
            // is touched.
            if (links == null)
            {
                SetMessageView(Notifications.GetKnownErrorMessage(KnownError.NoExportSelection));
                return;
            }
            if (links.Count == 0)
            {
                SetMessageView("No linked elements found. Change your selection to another section of this file to view linked elements.");
                return;
            }
            // Runs before the grid is filled; the Index column reads each row's PrettyPriority.
            links.PrettyFormatPriorities();
            // A null message clears any earlier message so the grid is shown again.
            SetMessageView(null);
            CreateLinkControls(links);
            Visible = true;
        }

        internal void SetLoading()
        {
            SetMessageView("Loading, please wait...");
        }

        /// <summary>
        /// Lays out a two-row table: a fixed 30-pixel row with the Refresh button docked right,
        /// then the list filling the rest. The columns are added to AllColumns and Columns in the
        /// same order.
        /// </summary>
        private void InitializeComponent()
        {
            LinkReconnectList = new ObjectListView();
            StatusColumn = new OLVColumn();
            TypeColumn = new OLVColumn();
            PriorityColumn = new OLVColumn();
            ValueColumn = new OLVColumn();
            AddressColumn = new OLVColumn();
            GoToSourceColumn = new OLVColumn();
            SourceInfoColumn = new OLVColumn();
            EndColumn = new OLVColumn();
            tableLayoutPanel1 = new TableLayoutPanel();
            RefreshButton = new Button();
            ((System.ComponentModel.ISupportInitialize)LinkReconnectList).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // LinkReconnectList
            // 
            LinkReconnectList.AllColumns.Add(StatusColumn);
            LinkReconnectList.AllColumns.Add(TypeColumn);
            LinkReconnectList.AllColumns.Add(PriorityColumn);
            LinkReconnectList.AllColumns.Add(ValueColumn);
            LinkReconnectList.AllColumns.Add(AddressColumn);
            LinkReconnectList.AllColumns.Add(GoToSourceColumn);
            LinkReconnectList.AllColumns.Add(SourceInfoColumn);
            LinkReconnectList.AllColumns.Add(EndColumn);
            LinkReconnectList.BorderStyle = BorderStyle.FixedSingle;
            LinkReconnectList.CellEditUseWholeCell = false;
            LinkReconnectList.Columns.AddRange(new ColumnHeader[] { StatusColumn, TypeColumn, PriorityColumn, ValueColumn, AddressColumn, GoToSourceColumn, SourceInfoColumn, EndColumn });
            LinkReconnectList.Cursor = Cursors.Default;
            LinkReconnectList.Dock = DockStyle.Fill;
            LinkReconnectList.HideSelection = false;
            LinkReconnectList.Location = new Point(3, 33);
            LinkReconnectList.Name = "LinkReconnectList";
            LinkReconnectList.RowHeight = 25;
            LinkReconnectList.ShowGroups = false;
            LinkReconnectList.Size = new Size(744, 459);
            LinkReconnectList.TabIndex = 0;
            LinkReconnectList.UseCompatibleStateImageBehavior = false;
            LinkReconnectList.View = View.Details;
            // 
            // StatusColumn
            // 
            StatusColumn.Text = "Status";
            StatusColumn.Width = 50;
            // 
            // TypeColumn
            // 
            TypeColumn.Text = "Type";
            TypeColumn.Width = 40;
            // 
            // PriorityColumn
            // 
            PriorityColumn.AspectName = "PrettyPriority";
            PriorityColumn.Text = "Index";
            PriorityColumn.Width = 40;
            // 
            // ValueColumn
            // 
            ValueColumn.AspectName = "Name";
            ValueColumn.FillsFreeSpace = true;
            ValueColumn.Text = "Value";
            ValueColumn.Width = 150;
            // 
            // AddressColumn
            // 
            AddressColumn.AspectName = "Link.Location";
            AddressColumn.Text = "Location";
            AddressColumn.Width = 200;
            // 
            // GoToSourceColumn
            // 
            GoToSourceColumn.Text = "";
            GoToSourceColumn.Width = 30;
            // 
            // SourceInfoColumn
            // 
            SourceInfoColumn.Sortable = false;
            SourceInfoColumn.Text = "Source";
            SourceInfoColumn.TextAlign = HorizontalAlignment.Right;
            SourceInfoColumn.Width = 100;
            // 
            // EndColumn
            // 
            EndColumn.Text = "";
            EndColumn.Width = 30;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(LinkReconnectList, 0, 1);
            tableLayoutPanel1.Controls.Add(RefreshButton, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(750, 495);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // RefreshButton
            // 
            RefreshButton.Dock = DockStyle.Right;
            RefreshButton.Location = new Point(672, 3);
            RefreshButton.Name = "RefreshButton";
            RefreshButton.Size = new Size(75, 24);
            RefreshButton.TabIndex = 1;
            RefreshButton.Text = "Refresh";
            RefreshButton.UseVisualStyleBackColor = true;
            // 
            // LinkReconnectPane
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            DoubleBuffered = true;
            Name = "LinkReconnectPane";
            Size = new Size(750, 495);
            ((System.ComponentModel.ISupportInitialize)LinkReconnectList).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
