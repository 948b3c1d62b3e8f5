// Stand-in for ObjectListView (BrightIdeasSoftware): delegates, filters, columns, items and event arguments.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate string CellToolTipGetterDelegate(OLVColumn column, object modelObject);
    public delegate void SortDelegate(OLVColumn column, SortOrder order);
    public delegate object ImageGetterDelegate(object rowObject);
    public delegate object AspectGetterDelegate(object rowObject);

    public interface IModelFilter { bool Filter(object modelObject); }

    public class ModelFilter : IModelFilter
    {
        public ModelFilter(Predicate<object> predicate) { Predicate = predicate; }
        public Predicate<object> Predicate { get; set; }
        public virtual bool Filter(object modelObject) => Predicate == null || Predicate(modelObject);
    }

    /// <summary>
    /// ObjectListView's HeaderFormatStyle keeps separate Normal, Hot and Pressed styles, and its
    /// SetBackColor sets the colour on all three. This stub keeps a single BackColor, so the header
    /// looks the same in every state.
    /// </summary>
    public class HeaderFormatStyle : Component
    {
        public Color BackColor { get; private set; } = Color.Empty;
        public void SetBackColor(Color c) { BackColor = c; }
    }

    public class HotItemStyle : Component
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
    }

    public class OLVColumn : ColumnHeader
    {
        public enum ButtonSizingMode { FixedBounds, CellBounds, TextBounds }

        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }
        public string ImageAspectName { get; set; }
        public ImageGetterDelegate ImageGetter { get; set; }
        public ButtonSizingMode ButtonSizing { get; set; } = ButtonSizingMode.TextBounds;
        public bool CheckBoxes { get; set; }
        public bool TriStateCheckBoxes { get; set; }
        public bool FillsFreeSpace { get; set; }
        public bool Groupable { get; set; } = true;
        public bool IsButton { get; set; }
        public bool IsEditable { get; set; } = true;
        public bool Sortable { get; set; } = true;
        public int MinimumWidth { get; set; } = -1;
        public HeaderFormatStyle HeaderFormatStyle { get; set; }

        /// <summary>The aspect of the model shown in this column: AspectGetter, else the (dotted) AspectName.</summary>
        public object GetValue(object rowObject)
        {
            if (AspectGetter != null) return AspectGetter(rowObject);
            return Evaluate(rowObject, AspectName);
        }

        public object GetImage(object rowObject)
        {
            if (ImageGetter != null) return ImageGetter(rowObject);
            return string.IsNullOrEmpty(ImageAspectName) ? null : Evaluate(rowObject, ImageAspectName);
        }

        public string GetStringValue(object rowObject) => CheckBoxes ? "" : Convert.ToString(GetValue(rowObject));

        /// <summary>Writes a value to the (last part of the) AspectName of the model, as a check box click does.</summary>
        public void PutValue(object rowObject, object value)
        {
            if (rowObject == null || string.IsNullOrEmpty(AspectName)) return;
            int dot = AspectName.LastIndexOf('.');
            object target = dot < 0 ? rowObject : Evaluate(rowObject, AspectName.Substring(0, dot));
            if (target == null) return;
            string name = AspectName.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo p = target.GetType().GetProperty(name, flags);
            if (p != null && p.CanWrite) { p.SetValue(target, value, null); return; }
            target.GetType().GetField(name, flags)?.SetValue(target, value);
        }

        internal static object Evaluate(object o, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (string name in path.Split('.'))
            {
                if (o == null) return null;
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(name, flags, null, null, Type.EmptyTypes, null);
                if (p != null) { o = p.GetValue(o, null); continue; }
                FieldInfo f = t.GetField(name, flags);
                if (f != null) { o = f.GetValue(o); continue; }
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m == null) return null;
                o = m.Invoke(o, null);
            }
            return o;
        }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object model, OLVListSubItem[] subItems) : base(subItems, -1) { RowObject = model; }
        public object RowObject { get; }
        internal int Depth;
        internal bool CanExpand, IsExpanded;
    }

    public class OLVListSubItem : ListViewItem.ListViewSubItem
    {
        /// <summary>The image drawn before the text (an Image), from OLVColumn.ImageGetter/ImageAspectName.</summary>
        public object ImageSelector { get; set; }
    }

    public class CellEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public object Model { get; internal set; }
        public int ColumnIndex { get; internal set; } = -1;
        public OLVColumn Column { get; internal set; }
        public int RowIndex { get; internal set; } = -1;
        public OLVListItem Item { get; internal set; }
        public OLVListSubItem SubItem { get; internal set; }
        public Point Location { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CellClickEventArgs : CellEventArgs { public int ClickCount { get; internal set; } = 1; }
    public class CellOverEventArgs : CellEventArgs { }
    public class ToolTipShowingEventArgs : CellEventArgs { public string Text { get; set; } }

    public class FormatRowEventArgs : EventArgs
    {
        public ObjectListView ListView { get; internal set; }
        public OLVListItem Item { get; internal set; }
        public object Model => Item?.RowObject;
        public int RowIndex { get; internal set; }
    }

    public class FormatCellEventArgs : FormatRowEventArgs
    {
        public int ColumnIndex { get; internal set; }
        public OLVColumn Column { get; internal set; }
        public OLVListSubItem SubItem { get; internal set; }
        public object CellValue => SubItem == null ? null : Column?.GetValue(Model);
    }

    public class TreeBranchExpandedEventArgs : EventArgs
    {
        public TreeBranchExpandedEventArgs(object model, OLVListItem item) { Model = model; Item = item; }
        public object Model { get; }
        public OLVListItem Item { get; }
    }
}
