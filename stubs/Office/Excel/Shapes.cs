// Stand-in for Microsoft Excel: shapes, pictures and embedded charts of a worksheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : ComObject, IEnumerable
    {
        private readonly Worksheet _ws;
        internal Shapes(Worksheet ws) { _ws = ws; }
        public int Count => _ws.ShapeList.Count;
        public dynamic Parent => _ws;

        /// <summary>By 1-based index or by name.</summary>
        public Shape Item(object Index)
        {
            var s = Index is string n ? _ws.ShapeList.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= Count ? _ws.ShapeList[Convert.ToInt32(Index) - 1] : null;
            return s ?? throw new COMException("The index into the specified collection is out of bounds.", unchecked((int)0x80070057));
        }

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            // Every AutoShape type is stored as kind "rectangle", so its default name is always
            // "Rectangle N". Excel names a new shape after its type, for example "Oval 1".
            var s = new Shape(_ws, "rectangle", null) { Left = Left, Top = Top, Width = Width, Height = Height, AutoShapeType = (int)Type };
            _ws.ShapeList.Add(s);
            _ws.Book.Saved = false;
            return s;
        }

        /// <summary>Stand-in only (for a host or test building input): adds an embedded chart whose series have the given
        /// formulas, e.g. "=SERIES(Sheet1!$B$1,Sheet1!$A$2:$A$4,Sheet1!$B$2:$B$4,1)".</summary>
        public Shape StandInAddChart(string name, float left, float top, float width, float height, params string[] seriesFormulas)
        {
            var s = new Shape(_ws, "chart", name) { Left = left, Top = top, Width = width, Height = height };
            foreach (var f in seriesFormulas) s.Series.Add(new Series(s) { Formula = f });
            _ws.ShapeList.Add(s);
            _ws.Book.Saved = false;
            _ws.Book.Calc.Changed();
            return s;
        }

        public IEnumerator GetEnumerator() => _ws.ShapeList.ToList().GetEnumerator();
    }

    public class Shape : ComObject
    {
        internal readonly Worksheet Sheet;
        /// <summary>"chart", "picture", "linkedPicture", "rectangle", "group", "diagram", "media" or "textbox".</summary>
        internal string Kind;
        internal readonly List<Series> Series = new List<Series>();
        internal readonly List<Shape> Items = new List<Shape>();
        internal string Formula;        // a linked picture's source, e.g. "=Sheet1!$A$1:$B$3"
        internal ClipItem Clip;         // what a pasted picture shows
        internal int AutoShapeType = 1;
        private ChartObject _co;
        private Chart _chart;

        internal Shape(Worksheet ws, string kind, string name)
        {
            Sheet = ws; Kind = kind;
            ID = ws.NextShapeId++;
            Name = name ?? (kind == "chart" ? "Chart " : kind == "picture" || kind == "linkedPicture" ? "Picture " : kind == "group" ? "Group " : "Rectangle ") + ID % 1024;
        }

        public string Name { get; set; }
        public int ID { get; internal set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string AlternativeText { get; set; } = "";
        public string Title { get; set; } = "";
        public dynamic Parent => Sheet;
        public FillFormat Fill { get; } = new FillFormat();
        public LineFormat Line { get; } = new LineFormat();

        public MsoShapeType Type
        {
            get
            {
                switch (Kind)
                {
                    case "chart": return MsoShapeType.msoChart;
                    case "picture": return MsoShapeType.msoPicture;
                    case "linkedPicture": return MsoShapeType.msoLinkedPicture;
                    case "group": return MsoShapeType.msoGroup;
                    case "diagram": return MsoShapeType.msoDiagram;
                    case "media": return MsoShapeType.msoMedia;
                    case "textbox": return MsoShapeType.msoTextBox;
                    default: return MsoShapeType.msoAutoShape;
                }
            }
        }

        public MsoTriState HasChart => Kind == "chart" ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Chart Chart => Kind == "chart" ? _chart ?? (_chart = new Chart(this)) : throw new COMException("This member can only be accessed for a chart object.", unchecked((int)0x80070057));
        internal ChartObject ChartObject => _co ?? (_co = new ChartObject(this));
        public GroupShapes GroupItems => Kind == "group" ? new GroupShapes(this) : throw new COMException("This member can only be accessed for a group.", unchecked((int)0x80070057));

        /// <summary>A chart's ChartObject, or the picture/drawing object whose Formula is the link source.</summary>
        public dynamic DrawingObject => Kind == "chart" ? (object)ChartObject : new Picture(this);

        public Range TopLeftCell { get { int r = Sheet.RowAt(Top), c = Sheet.ColAt(Left); return new Range(Sheet, r, c, r, c); } }
        public Range BottomRightCell { get { int r = Sheet.RowAt(Top + Height), c = Sheet.ColAt(Left + Width); return new Range(Sheet, r, c, r, c); } }

        /// <summary>"[Book.xlsx]Sheet1!Chart 1"</summary>
        internal string Source => "[" + Sheet.Book.Name + "]" + Sheet.Name + "!" + Name;

        public void CopyPicture(object Appearance = null, object Format = null)
        {
            // Appearance and Format are ignored here, so every call puts the same picture item on
            // the clipboard. Excel distinguishes screen from printer appearance and picture from
            // bitmap format.
            OfficeStandIn.Clipboard.SetPicture(new ClipItem { Kind = "picture", Source = Clip?.Source ?? Source, Cells = Clip?.Cells ?? new List<List<string>>(), Text = Name, Width = Width, Height = Height });
        }

        public void Delete()
        {
            if (!Sheet.ShapeList.Remove(this)) foreach (var g in Sheet.ShapeList) g.Items.Remove(this);
            Sheet.Book.Saved = false;
            Sheet.Book.Calc.Changed();
        }

        /// <summary>
        /// Replace is ignored and the selection is always replaced. In Excel, Replace set to false
        /// adds the shape to the current selection.
        /// </summary>
        public void Select(object Replace = null) => Sheet.Book.App.Select(this, true);
    }

    /// <summary>The drawing object behind a picture or drawing shape; a linked picture's Formula is its source range.</summary>
    public class Picture : ComObject
    {
        private readonly Shape _s;
        internal Picture(Shape s) { _s = s; }
        public string Name => _s.Name;
        public string Formula { get => _s.Formula ?? ""; set { _s.Formula = string.IsNullOrEmpty(value) ? null : value; if (_s.Kind == "linkedPicture" && _s.Formula == null) _s.Kind = "picture"; } }
    }

    public class GroupShapes : ComObject, IEnumerable
    {
        private readonly Shape _g;
        internal GroupShapes(Shape g) { _g = g; }
        public int Count => _g.Items.Count;
        /// <summary>
        /// A name lookup here is case-sensitive and a missing name throws InvalidOperationException
        /// from First. Excel raises a COM error instead.
        /// </summary>
        public Shape Item(object Index) => Index is string n ? _g.Items.First(x => x.Name == n) : _g.Items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _g.Items.GetEnumerator();
    }

    public class FillFormat : ComObject
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; } = new ColorFormat();
    }

    public class LineFormat : ComObject
    {
        public ColorFormat ForeColor { get; } = new ColorFormat();
        public float Weight { get; set; } = 0.75f;
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public class ColorFormat : ComObject
    {
        public int RGB { get; set; }
    }

    public class ChartObjects : ComObject, IEnumerable
    {
        private readonly Worksheet _ws;
        internal ChartObjects(Worksheet ws) { _ws = ws; }
        internal List<Shape> Charts => _ws.ShapeList.Where(s => s.Kind == "chart").ToList();
        public int Count => Charts.Count;

        /// <summary>By 1-based index among the sheet's charts, or by name.</summary>
        public dynamic Item(object Index)
        {
            var list = Charts;
            var s = Index is string n ? list.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= list.Count ? list[Convert.ToInt32(Index) - 1] : null;
            return s?.ChartObject ?? throw new COMException("Unable to get the Item property of the ChartObjects class", unchecked((int)0x800A03EC));
        }

        public IEnumerator GetEnumerator() => Charts.Select(s => s.ChartObject).GetEnumerator();
    }

    public class ChartObject : ComObject
    {
        internal readonly Shape Shape;
        internal ChartObject(Shape s) { Shape = s; }
        public string Name { get => Shape.Name; set => Shape.Name = value; }
        public int Index => new ChartObjects(Shape.Sheet).Charts.IndexOf(Shape) + 1;
        public Chart Chart => Shape.Chart;
        public dynamic Parent => Shape.Sheet;
        public double Left { get => Shape.Left; set => Shape.Left = (float)value; }
        public double Top { get => Shape.Top; set => Shape.Top = (float)value; }
        public double Width { get => Shape.Width; set => Shape.Width = (float)value; }
        public double Height { get => Shape.Height; set => Shape.Height = (float)value; }
        public Range TopLeftCell => Shape.TopLeftCell;
        public Range BottomRightCell => Shape.BottomRightCell;
        public dynamic CopyPicture(object Appearance = null, object Format = null) { Shape.CopyPicture(Appearance, Format); return true; }
        public dynamic Delete() { Shape.Delete(); return null; }
        public dynamic Select(object Replace = null) { Shape.Sheet.Book.App.Select(this, true); return null; }
    }

    public class Chart : ComObject
    {
        internal readonly Shape Shape;
        internal Chart(Shape s) { Shape = s; }
        /// <summary>"Sheet1 Chart 1", as Excel names an embedded chart.</summary>
        public string Name => Shape.Sheet.Name + " " + Shape.Name;
        public dynamic Parent => Shape.ChartObject;

        public dynamic SeriesCollection(object Index = null)
        {
            var sc = new SeriesCollection(Shape);
            return Index == null || Index == Type.Missing ? sc : (object)sc.Item(Index);
        }

        public void CopyPicture(object Appearance = null, object Format = null, object Size = null) => Shape.CopyPicture(Appearance, Format);
    }

    public class SeriesCollection : ComObject, IEnumerable
    {
        private readonly Shape _s;
        internal SeriesCollection(Shape s) { _s = s; }
        public int Count => _s.Series.Count;
        /// <summary>
        /// As with GroupShapes, a missing series name throws InvalidOperationException from First
        /// here rather than the COM error Excel raises.
        /// </summary>
        public Series Item(object Index) => Index is string n ? _s.Series.First(x => x.Name == n)
            : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= Count ? _s.Series[Convert.ToInt32(Index) - 1]
            : throw new COMException("Invalid Parameter", unchecked((int)0x80070057));
        public IEnumerator GetEnumerator() => _s.Series.GetEnumerator();
    }

    public class Series : ComObject
    {
        private readonly Shape _chart;
        internal Series(Shape chart) { _chart = chart; }
        /// <summary>"=SERIES(name, categories, values, order)"</summary>
        public string Formula { get; set; }

        /// <summary>The first SERIES argument: the text of the cell it refers to, or the quoted text.</summary>
        public string Name
        {
            get
            {
                var args = Args();
                var first = args.Count > 0 ? args[0].Trim() : "";
                if (first.StartsWith("\"")) return first.Trim('"').Replace("\"\"", "\"");
                var a = first.Length > 0 ? Area.Parse(first) : null;
                var ws = a == null ? null : a.Sheet == null ? _chart.Sheet : _chart.Sheet.Book.FindSheet(a.Sheet);
                if (ws != null && a.Book == null) return Convert.ToString(new Range(ws, a.R1, a.C1, a.R1, a.C1).Text);
                return "Series" + (_chart.Series.IndexOf(this) + 1);
            }
        }

        internal List<string> Args()
        {
            var f = Formula ?? "";
            int open = f.IndexOf('('), close = f.LastIndexOf(')');
            var res = new List<string>();
            if (open < 0 || close < open) return res;
            int depth = 0, start = open + 1;
            bool quoted = false;
            for (int i = open + 1; i < close; i++)
            {
                var ch = f[i];
                if (ch == '"' || ch == '\'') quoted = !quoted;
                else if (!quoted && ch == '(') depth++;
                else if (!quoted && ch == ')') depth--;
                else if (!quoted && depth == 0 && ch == ',') { res.Add(f.Substring(start, i - start)); start = i + 1; }
            }
            res.Add(f.Substring(start, close - start));
            return res;
        }
    }
}
