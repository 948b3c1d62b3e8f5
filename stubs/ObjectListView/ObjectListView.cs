// Stand-in for ObjectListView (BrightIdeasSoftware): ObjectListView, VirtualObjectListView, FastObjectListView on a plain WinForms ListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>A ListView filled with one OLVListItem per model; cells come from the OLVColumns' aspects.</summary>
    public class ObjectListView : ListView, ISupportInitialize
    {
        private List<object> objects = new List<object>();
        private IModelFilter modelFilter;
        private bool useFiltering;
        private int rowHeight = -1;
        private OLVListItem overItem;
        private int overColumn = -1;
        private bool selecting, rebuildPending;
        private IList pressed;
        private readonly ToolTip cellToolTip = new ToolTip();

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            OwnerDraw = true;
        }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        public Color AlternateRowBackColor { get; set; } = Color.Empty;
        public bool UseAlternatingBackColors { get; set; }
        /// <summary>
        /// Only stored here: this stub has no cell editing, unlike ObjectListView, where it decides
        /// whether the cell editor covers the whole cell.
        /// </summary>
        public bool CellEditUseWholeCell { get; set; }
        public CellToolTipGetterDelegate CellToolTipGetter { get; set; }
        public SortDelegate CustomSorter { get; set; }
        /// <summary>
        /// Both are only stored: this stub never draws a hot item, unlike ObjectListView, which
        /// styles the row under the mouse with HotItemStyle when UseHotItem is set.
        /// </summary>
        public HotItemStyle HotItemStyle { get; set; }
        public bool UseHotItem { get; set; }
        public bool UseCellFormatEvents { get; set; }
        public OLVColumn PrimarySortColumn { get; set; }
        public SortOrder PrimarySortOrder { get; set; } = SortOrder.None;

        public int RowHeight
        {
            get => rowHeight;
            set { rowHeight = value; if (value > 0) SmallImageList = new ImageList { ImageSize = new Size(1, Math.Min(value, 256)) }; }
        }

        public IModelFilter ModelFilter { get => modelFilter; set { modelFilter = value; if (useFiltering) BuildList(); } }
        public bool UseFiltering { get => useFiltering; set { useFiltering = value; BuildList(); } }

        /// <summary>Every model given to the list, whether the filter shows it or not.</summary>
        public virtual IEnumerable Objects { get => objects; set => SetObjects(value); }

        public event EventHandler<CellClickEventArgs> CellClick;
        public event EventHandler<CellClickEventArgs> ButtonClick;
        public event EventHandler<CellOverEventArgs> CellOver;
        public event EventHandler<ToolTipShowingEventArgs> CellToolTipShowing;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler SelectionChanged;

        public virtual void SetObjects(IEnumerable collection)
        {
            objects = collection == null ? new List<object>() : collection.Cast<object>().ToList();
            BuildList();
        }

        public virtual void AddObjects(ICollection models) { objects.AddRange(models.Cast<object>()); BuildList(); }
        public virtual void RemoveObjects(ICollection models) { foreach (object m in models) objects.Remove(m); BuildList(); }
        public void RefreshObject(object model) => RefreshObjects(new[] { model });
        public virtual void RefreshObjects(IList models)
        {
            foreach (OLVListItem item in Items.Cast<OLVListItem>().Where(i => models.Contains(i.RowObject)).ToList())
                FillItem(item);
            Invalidate();
        }

        /// <summary>Shows the columns of AllColumns in the list.</summary>
        public void RebuildColumns()
        {
            BeginUpdate();
            Columns.Clear();
            Columns.AddRange(AllColumns.ToArray());
            EndUpdate();
            BuildList();
        }

        public OLVColumn GetColumn(int index) => index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
        public object GetModelObject(int index) => index >= 0 && index < Items.Count ? ((OLVListItem)Items[index]).RowObject : null;
        public OLVListItem GetItem(int index) => index >= 0 && index < Items.Count ? (OLVListItem)Items[index] : null;
        public OLVListItem ModelToItem(object model) => Items.Cast<OLVListItem>().FirstOrDefault(i => Equals(i.RowObject, model));

        public OLVListItem SelectedItem
        {
            get => SelectedItems.Count > 0 ? (OLVListItem)SelectedItems[0] : null;
            set { SelectedObject = value?.RowObject; }
        }

        public object SelectedObject
        {
            get => SelectedItem?.RowObject;
            set => SelectedObjects = value == null ? new object[0] : new[] { value };
        }

        public IList SelectedObjects
        {
            get => SelectedItems.Cast<OLVListItem>().Select(i => i.RowObject).ToList();
            set
            {
                var wanted = value ?? new object[0];
                // A selection handler may refill the list; mono's ListViewItem still needs its list after the event: refill after.
                selecting = true;
                try
                {
                    foreach (OLVListItem item in Items.Cast<OLVListItem>().ToList())
                    {
                        bool sel = wanted.Contains(item.RowObject);
                        if (item.ListView == this && item.Selected != sel) item.Selected = sel;
                    }
                }
                finally { selecting = false; }
                if (rebuildPending) { rebuildPending = false; BuildList(); }
            }
        }

        /// <summary>The rows to show, in order, with their tree depth.</summary>
        protected virtual IEnumerable<KeyValuePair<object, int>> GetRows()
        {
            foreach (object m in objects)
                if (!useFiltering || modelFilter == null || modelFilter.Filter(m)) yield return new KeyValuePair<object, int>(m, 0);
        }

        protected virtual bool CanExpand(object model) => false;
        protected virtual bool IsExpanded(object model) => false;

        /// <summary>Fills the list anew from the models, keeping the selection and the sort.</summary>
        public virtual void BuildList()
        {
            if (selecting) { rebuildPending = true; return; }
            var selected = SelectedObjects;
            BeginUpdate();
            try
            {
                // No groups are built, so ShowGroups has no effect here, unlike ObjectListView,
                // which groups the rows by the sort column when ShowGroups is on.
                Items.Clear();
                var items = new List<ListViewItem>();
                foreach (var row in GetRows().ToList())
                {
                    var item = new OLVListItem(row.Key, Columns.Cast<ColumnHeader>().Select(c => new OLVListSubItem()).DefaultIfEmpty(new OLVListSubItem()).ToArray())
                    { Depth = row.Value, UseItemStyleForSubItems = false };
                    item.CanExpand = CanExpand(row.Key);
                    item.IsExpanded = item.CanExpand && IsExpanded(row.Key);
                    items.Add(item);
                }
                Items.AddRange(items.ToArray());
                foreach (OLVListItem item in Items) FillItem(item);
                if (PrimarySortColumn != null && PrimarySortOrder != SortOrder.None && ListViewItemSorter != null) base.Sort();
                foreach (OLVListItem item in Items) if (selected.Contains(item.RowObject)) item.Selected = true;
            }
            finally { EndUpdate(); }
            ResizeFreeSpaceFillingColumns();
        }

        /// <summary>Sets the cells' texts and images from the model, then raises FormatRow and FormatCell.</summary>
        protected void FillItem(OLVListItem item)
        {
            object model = item.RowObject;
            Color back = UseAlternatingBackColors && item.Index % 2 == 1 && !AlternateRowBackColor.IsEmpty ? AlternateRowBackColor : BackColor;
            item.BackColor = back;
            item.ForeColor = ForeColor;
            for (int i = 0; i < Columns.Count && i < item.SubItems.Count; i++)
            {
                var sub = (OLVListSubItem)item.SubItems[i];
                var col = Columns[i] as OLVColumn;
                sub.Text = col == null ? "" : col.GetStringValue(model);
                sub.ImageSelector = col?.GetImage(model);
            }
            var rowArgs = new FormatRowEventArgs { ListView = this, Item = item, RowIndex = item.Index };
            OnFormatRow(rowArgs);
            for (int i = 0; i < item.SubItems.Count; i++)
            {
                var sub = (OLVListSubItem)item.SubItems[i];
                sub.BackColor = item.BackColor;
                sub.ForeColor = item.ForeColor;
                sub.Font = item.Font;
                if (UseCellFormatEvents)
                    OnFormatCell(new FormatCellEventArgs { ListView = this, Item = item, RowIndex = item.Index, ColumnIndex = i, Column = GetColumn(i), SubItem = sub });
            }
        }

        /// <summary>Sorts by the column: CustomSorter if given (it sets ListViewItemSorter), else by the column's values.</summary>
        public virtual void Sort(OLVColumn columnToSort, SortOrder order)
        {
            if (columnToSort == null || order == SortOrder.None) return;
            PrimarySortColumn = columnToSort;
            PrimarySortOrder = order;
            if (CustomSorter != null) CustomSorter(columnToSort, order);
            else ListViewItemSorter = new ColumnComparer(columnToSort, order);
            base.Sort();
        }

        private class ColumnComparer : IComparer
        {
            private readonly OLVColumn column; private readonly SortOrder order;
            public ColumnComparer(OLVColumn c, SortOrder o) { column = c; order = o; }
            public int Compare(object x, object y)
            {
                object a = column.GetValue(((OLVListItem)x).RowObject), b = column.GetValue(((OLVListItem)y).RowObject);
                int r = a is IComparable ca && b != null && a.GetType() == b.GetType() ? ca.CompareTo(b)
                    : string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCultureIgnoreCase);
                return order == SortOrder.Descending ? -r : r;
            }
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            var col = GetColumn(e.Column);
            if (col == null || !col.Sortable) return;
            Sort(col, col == PrimarySortColumn && PrimarySortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
        }

        /// <summary>Resizes every column to its content; columns that fill free space share what is left.</summary>
        public void AutoResizeColumns()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                var col = GetColumn(i);
                if (col != null && col.FillsFreeSpace) continue;
                int w = TextRenderer.MeasureText(Columns[i].Text, Font).Width + 12;
                foreach (OLVListItem item in Items)
                {
                    var sub = (OLVListSubItem)item.SubItems[i];
                    int iw = col != null && col.CheckBoxes ? 20 : TextRenderer.MeasureText(sub.Text, sub.Font ?? Font).Width + 12;
                    if (sub.ImageSelector is Image img) iw += Math.Min(img.Width, 16) + 4;
                    if (i == 0 && this is TreeListView) iw += 16 * (item.Depth + 1);
                    w = Math.Max(w, iw);
                }
                Columns[i].Width = Math.Max(w, col?.MinimumWidth ?? 0);
            }
            ResizeFreeSpaceFillingColumns();
        }

        protected void ResizeFreeSpaceFillingColumns()
        {
            var fill = Columns.OfType<OLVColumn>().Where(c => c.FillsFreeSpace).ToList();
            if (fill.Count == 0) return;
            int free = ClientSize.Width - Columns.Cast<ColumnHeader>().Where(c => !fill.Contains(c)).Sum(c => c.Width);
            foreach (var c in fill) c.Width = Math.Max(Math.Max(c.MinimumWidth, 30), free / fill.Count);
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); ResizeFreeSpaceFillingColumns(); }

        // Mono lays the rows out over the column headers when the items change while the list is hidden; lay the header out anew when shown.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible) return;
            var style = HeaderStyle;
            HeaderStyle = ColumnHeaderStyle.None;
            HeaderStyle = style;
        }

        /// <summary>The row and column under a point of the client area.</summary>
        protected T HitCell<T>(Point p) where T : CellEventArgs, new()
        {
            var args = new T { ListView = this, Location = p };
            if (!(GetItemAt(p.X, p.Y) is OLVListItem item)) { item = Items.Cast<OLVListItem>().FirstOrDefault(i => i.Bounds.Top <= p.Y && p.Y < i.Bounds.Bottom); }
            if (item == null) return args;
            args.Item = item; args.RowIndex = item.Index; args.Model = item.RowObject;
            int x = item.Bounds.Left;
            foreach (ColumnHeader c in Columns.Cast<ColumnHeader>().OrderBy(c => c.DisplayIndex))
            {
                if (p.X >= x && p.X < x + c.Width) { args.ColumnIndex = c.Index; break; }
                x += c.Width;
            }
            args.Column = GetColumn(args.ColumnIndex);
            if (args.ColumnIndex >= 0 && args.ColumnIndex < item.SubItems.Count) args.SubItem = (OLVListSubItem)item.SubItems[args.ColumnIndex];
            return args;
        }

        /// <summary>A press on a button cell selects no row, as in ObjectListView: mono's selection of it is given back at the release.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            var args = HitCell<CellClickEventArgs>(e.Location);
            pressed = args.Item != null && args.Column != null && args.Column.IsButton ? SelectedObjects : null;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (pressed != null) foreach (OLVListItem item in Items) item.Selected = pressed.Contains(item.RowObject);
            pressed = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var args = HitCell<CellClickEventArgs>(e.Location);
            args.ClickCount = e.Clicks;
            if (args.Item != null && args.ColumnIndex == 0 && OnExpanderClick(args.Item, e.X)) return;
            if (args.Column != null && args.Column.CheckBoxes && args.Column.IsEditable)
            {
                args.Column.PutValue(args.Model, !(args.Column.GetValue(args.Model) is bool b && b));
                FillItem(args.Item);
                Invalidate();
            }
            OnCellClick(args);
            if (args.Column != null && args.Column.IsButton && args.Item != null) OnButtonClick(args);
        }

        /// <summary>Handles a click at x on a row's first cell; true if it toggled a tree branch.</summary>
        protected virtual bool OnExpanderClick(OLVListItem item, int x) => false;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var args = HitCell<CellOverEventArgs>(e.Location);
            if (args.Item == overItem && args.ColumnIndex == overColumn) return;
            overItem = args.Item; overColumn = args.ColumnIndex;
            OnCellOver(args);
            string text = null;
            if (args.Item != null && args.Column != null)
            {
                var tip = new ToolTipShowingEventArgs { ListView = this, Item = args.Item, RowIndex = args.RowIndex, Model = args.Model, ColumnIndex = args.ColumnIndex, Column = args.Column, SubItem = args.SubItem, Location = e.Location };
                // The tooltip text is asked for each time the mouse enters another cell and is
                // shown by a plain ToolTip, whereas ObjectListView raises CellToolTipShowing when
                // its own tooltip is about to appear.
                tip.Text = CellToolTipGetter?.Invoke(args.Column, args.Model);
                OnCellToolTipShowing(tip);
                text = tip.Text;
            }
            cellToolTip.SetToolTip(this, text ?? "");
        }

        protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); OnSelectionChanged(e); }

        /// <summary>Mono raises this inside the item's selection and goes on with the item: a rebuild asked for meanwhile runs after it.</summary>
        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            if (pressed != null) return;
            bool outer = selecting;
            selecting = true;
            try { base.OnItemSelectionChanged(e); }
            finally { selecting = outer; }
            if (!outer && rebuildPending) BeginInvoke((Action)(() => { if (rebuildPending) { rebuildPending = false; BuildList(); } }));
        }

        protected virtual void OnSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);
        protected virtual void OnCellClick(CellClickEventArgs args) => CellClick?.Invoke(this, args);
        protected virtual void OnButtonClick(CellClickEventArgs args) => ButtonClick?.Invoke(this, args);
        protected virtual void OnCellOver(CellOverEventArgs args) => CellOver?.Invoke(this, args);
        protected virtual void OnCellToolTipShowing(ToolTipShowingEventArgs args) => CellToolTipShowing?.Invoke(this, args);
        protected virtual void OnFormatRow(FormatRowEventArgs args) => FormatRow?.Invoke(this, args);
        protected virtual void OnFormatCell(FormatCellEventArgs args) => FormatCell?.Invoke(this, args);

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; base.OnDrawColumnHeader(e); }
        protected override void OnDrawItem(DrawListViewItemEventArgs e) { e.DrawDefault = false; base.OnDrawItem(e); }

        /// <summary>Draws a cell: tree indent and expander, check box, button, image, then text.</summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            var item = e.Item as OLVListItem;
            var sub = e.SubItem as OLVListSubItem;
            var col = e.Header as OLVColumn;
            if (item == null || sub == null) { e.DrawDefault = true; return; }
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            bool sel = item.Selected;
            using (var b = new SolidBrush(sel ? SystemColors.Highlight : sub.BackColor)) g.FillRectangle(b, r);
            if (e.ColumnIndex == 0 && this is TreeListView)
            {
                r.X += 16 * item.Depth; r.Width -= 16 * item.Depth;
                if (item.CanExpand)
                {
                    var box = new Rectangle(r.X + 3, r.Y + (r.Height - 9) / 2, 9, 9);
                    g.DrawRectangle(SystemPens.ControlDark, box);
                    g.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.X + 6, box.Y + 4);
                    if (!item.IsExpanded) g.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Y + 6);
                }
                r.X += 16; r.Width -= 16;
            }
            if (col != null && col.CheckBoxes)
            {
                bool on = col.GetValue(item.RowObject) is bool v && v;
                ControlPaint.DrawCheckBox(g, new Rectangle(r.X + 2, r.Y + (r.Height - 13) / 2, 13, 13), on ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
                return;
            }
            if (col != null && col.IsButton && !string.IsNullOrEmpty(sub.Text))
                ControlPaint.DrawButton(g, Rectangle.Inflate(r, -1, -1), ButtonState.Normal);
            if (sub.ImageSelector is Image img)
            {
                int h = Math.Min(img.Height, r.Height - 2), w = img.Height == 0 ? 0 : img.Width * h / img.Height;
                g.DrawImage(img, r.X + 2, r.Y + (r.Height - h) / 2, w, h);
                r.X += w + 4; r.Width -= w + 4;
            }
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis
                | (col != null && col.IsButton ? TextFormatFlags.HorizontalCenter
                : col?.TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right
                : col?.TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
            TextRenderer.DrawText(g, sub.Text, sub.Font ?? Font, r, sel && !(col?.IsButton ?? false) ? SystemColors.HighlightText : sub.ForeColor, flags);
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void Dispose(bool disposing) { if (disposing) cellToolTip.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>In ObjectListView a virtual list; here the same plain list (VirtualMode is only remembered).</summary>
    public class VirtualObjectListView : ObjectListView
    {
        public new bool VirtualMode { get; set; }
    }

    public class FastObjectListView : VirtualObjectListView { }
}
