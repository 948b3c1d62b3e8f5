// Stand-in for Microsoft Excel: worksheets (cells, rows and columns, names, tab, protection) and their pivot tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>What one cell holds.</summary>
    internal class CellData
    {
        public string Formula;          // "=..." or null
        public object Value;            // double, string, bool, error number (int) or null; a formula's last computed value
        public string NumberFormat;     // null = General
        public string Validation;       // data validation Formula1, null = none
        public bool Locked = true, FormulaHidden;
        public Dictionary<string, object> Style = new Dictionary<string, object>();
        public bool IsEmpty => Formula == null && Value == null && NumberFormat == null && Validation == null && Style.Count == 0 && Locked && !FormulaHidden;
        public CellData Clone() => new CellData { Formula = Formula, Value = Value, NumberFormat = NumberFormat, Validation = Validation, Locked = Locked, FormulaHidden = FormulaHidden, Style = new Dictionary<string, object>(Style) };
    }

    public abstract class _Worksheet : ComObject
    {
        internal readonly Workbook Book;
        internal readonly Dictionary<(int, int), CellData> CellMap = new Dictionary<(int, int), CellData>();
        internal readonly HashSet<int> HiddenRows = new HashSet<int>(), HiddenCols = new HashSet<int>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>(), ColWidths = new Dictionary<int, double>();
        internal readonly List<Shape> ShapeList = new List<Shape>();
        internal readonly List<object> FormatConditionList = new List<object>();
        internal int NextShapeId;
        internal Range Selected;
        internal string Password;
        private string _name;

        /// <summary>As in Excel, a sheet numbers its shapes from its own block of 1024 IDs: 1025 up on the first sheet.</summary>
        internal _Worksheet(Workbook wb, string name) { Book = wb; _name = name; Selected = new Range((Worksheet)this, 1, 1, 1, 1); NextShapeId = 1024 * (wb.WsList.Count + 1) + 1; }
        internal Worksheet Self => (Worksheet)this;

        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.Length > 31 || value.IndexOfAny(new[] { '[', ']', ':', '*', '?', '/', '\\' }) >= 0
                    || Book.WsList.Any(w => w != this && w.Name.Equals(value, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("You typed an invalid name for a sheet or chart.", unchecked((int)0x800A03EC));
                var old = _name;
                _name = value;
                if (old != null) Book.Calc.RenameSheet(old, value);
            }
        }

        public int Index => Book.WsList.IndexOf(Self) + 1;
        public dynamic Parent => Book;
        public _Application Application => Book.App;
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public bool ProtectContents { get; private set; }
        public bool AutoFilterMode { get; set; }
        public Tab Tab { get; } = new Tab();
        public Range Cells => new Range(Self, 1, 1, Area.MaxRow, Area.MaxCol);
        public Range Rows => new Range(Self, 1, 1, Area.MaxRow, Area.MaxCol, RangeKind.Rows);
        public Range Columns => new Range(Self, 1, 1, Area.MaxRow, Area.MaxCol, RangeKind.Columns);
        public Names Names => new Names(Book, Self);
        public Shapes Shapes => new Shapes(Self);

        /// <summary>Worksheet.Range["A1"], Range["A1", "B2"] or Range[cell1, cell2].</summary>
        public Indexed<Range> Range => new Indexed<Range>(a => get_Range(a[0], a.Length > 1 ? a[1] : null));

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range one(object o) => o as Range ?? (Area.Parse(Convert.ToString(o)) is Area a && (a.Sheet == null || a.Sheet.Equals(Name, StringComparison.OrdinalIgnoreCase))
                ? new Range(Self, a.R1, a.C1, a.R2, a.C2) : ByName(Convert.ToString(o)));
            var r1 = one(Cell1);
            if (Cell2 == null || Cell2 == Type.Missing) return r1;
            var r2 = one(Cell2);
            return new Range(Self, Math.Min(r1.R1, r2.R1), Math.Min(r1.C1, r2.C1), Math.Max(r1.R2, r2.R2), Math.Max(r1.C2, r2.C2));
        }

        private Range ByName(string name)
        {
            var n = Book.NameList.FirstOrDefault(x => x.Scope == this && x.ShortName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    ?? Book.NameList.FirstOrDefault(x => x.Scope == null && x.ShortName.Equals(name, StringComparison.OrdinalIgnoreCase));
            return n?.RefersToRange ?? throw new COMException("Method 'Range' of object '_Worksheet' failed", unchecked((int)0x800A03EC));
        }

        /// <summary>From A1 (as Excel's used range usually does here) to the last row and column holding anything.</summary>
        public Range UsedRange
        {
            get
            {
                var used = CellMap.Where(p => !p.Value.IsEmpty).Select(p => p.Key).ToList();
                if (used.Count == 0) return new Range(Self, 1, 1, 1, 1);
                return new Range(Self, used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2));
            }
        }

        public dynamic ChartObjects(object Index = null)
        {
            var cos = new ChartObjects(Self);
            return Index == null || Index == Type.Missing ? cos : (object)cos.Item(Index);
        }

        /// <summary>The stand-in keeps no pivot tables: an empty collection.</summary>
        public dynamic PivotTables(object Index = null)
        {
            var pts = new PivotTables();
            return Index == null || Index == Type.Missing ? pts : (object)pts.Item(Index);
        }

        public void Activate() => Book.App.ActivateSheet(Self);
        /// <summary>
        /// Replace is ignored. In Excel, Replace:=False adds the sheet to the current selection
        /// instead of replacing it.
        /// </summary>
        public void Select(object Replace = null) => Book.App.ActivateSheet(Self);

        public void Delete()
        {
            // Unlike Excel with alerts on, the stub deletes without asking the user for
            // confirmation.
            if (Book.WsList.Count(w => w.Visible == XlSheetVisibility.xlSheetVisible) <= 1 && Visible == XlSheetVisibility.xlSheetVisible)
                throw new COMException("A workbook must contain at least one visible worksheet.", unchecked((int)0x800A03EC));
            var i = Book.WsList.IndexOf(Self);
            Book.WsList.Remove(Self);
            Book.NameList.RemoveAll(n => n.Scope == this);
            if (Book.ActiveWs == this) Book.ActiveWs = Book.WsList[Math.Min(i, Book.WsList.Count - 1)];
            Book.Saved = false;
            Book.Calc.Changed();
        }

        /// <summary>
        /// Only Password is used. DrawingObjects, Contents, UserInterfaceOnly and every Allow
        /// option are ignored, while Excel honours them; for instance, Contents:=False there leaves
        /// locked cells editable.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null,
            object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null,
            object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            if (ProtectContents) return;
            ProtectContents = true;
            this.Password = Password as string;
        }

        public void Unprotect(object Password = null)
        {
            // When the sheet has a password and none is passed, this stub throws at once. Excel
            // prompts the user for the password.
            if (ProtectContents && !string.IsNullOrEmpty(this.Password) && this.Password != Password as string)
                throw new COMException("The password you supplied is not correct.", unchecked((int)0x800A03EC));
            ProtectContents = false;
            this.Password = null;
        }

        /// <summary>Pastes the clipboard: a picture becomes a new picture shape at the active cell (or Destination) holding the ClipItem;
        /// copied cells are pasted to Destination or the selection.</summary>
        public void Paste(object Destination = null, object Link = null)
        {
            var clip = OfficeStandIn.Clipboard.Current ?? throw new COMException("Paste method of Worksheet class failed", unchecked((int)0x800A03EC));
            // Link is ignored. In Excel, Link:=True pastes a link to the copied source.
            var at = Destination as Range ?? Selected;
            if (clip is CellsClip cc) { at.PasteCells(cc, XlPasteType.xlPasteAll); return; }
            var s = new Shape(Self, "picture", null) { Left = (float)at.LeftPt, Top = (float)at.TopPt, Width = (float)clip.Width, Height = (float)clip.Height, Clip = clip };
            if (s.Width <= 0) s.Width = 100;
            if (s.Height <= 0) s.Height = 50;
            ShapeList.Add(s);
            Book.Saved = false;
            Book.App.Select(s, false);
        }

        internal void CheckEditable(int r, int c)
        {
            if (ProtectContents && (!CellMap.TryGetValue((r, c), out var d) || d.Locked))
                throw new COMException("The cell or chart you're trying to change is on a protected sheet.", unchecked((int)0x800A03EC));
        }

        internal CellData Get(int r, int c) => CellMap.TryGetValue((r, c), out var d) ? d : null;

        internal CellData GetOrAdd(int r, int c)
        {
            if (!CellMap.TryGetValue((r, c), out var d)) CellMap[(r, c)] = d = new CellData();
            return d;
        }

        /// <summary>
        /// The defaults are fixed: 15 pt rows and 8.43-character columns, which give
        /// Math.Round(8.43 × 7 + 5) = 64 px, that is 48 pt. Excel derives both from the workbook's
        /// standard font.
        /// </summary>
        internal double RowHeight(int r) => HiddenRows.Contains(r) ? 0 : RowHeights.TryGetValue(r, out var h) ? h : 15;
        internal double ColWidthChars(int c) => ColWidths.TryGetValue(c, out var w) ? w : 8.43;
        internal double ColWidthPt(int c) => HiddenCols.Contains(c) ? 0 : Math.Round(ColWidthChars(c) * 7 + 5) * 0.75; // whole pixels, as Excel

        internal double RowTop(int r)
        {
            double y = (r - 1) * 15.0;
            foreach (var k in HiddenRows.Concat(RowHeights.Keys).Distinct().Where(k => k < r)) y += RowHeight(k) - 15;
            return y;
        }

        internal double ColLeft(int c)
        {
            double x = (c - 1) * 48.0;
            foreach (var k in HiddenCols.Concat(ColWidths.Keys).Distinct().Where(k => k < c)) x += ColWidthPt(k) - 48;
            return x;
        }

        internal int RowAt(double y) { int r = 1; double t = 0; while (r < Area.MaxRow && t + RowHeight(r) <= y) t += RowHeight(r++); return r; }
        internal int ColAt(double x) { int c = 1; while (c < Area.MaxCol && ColLeft(c + 1) <= x) c++; return c; }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook wb, string name) : base(wb, name) { }
    }

    public class Tab : ComObject
    {
        /// <summary>The tab colour as an RGB number, or false (xlNone) when the tab has none.</summary>
        public dynamic Color { get; set; } = false;
        /// <summary>
        /// Any colour reads back as index 1, and setting any index other than -4142 is ignored.
        /// Excel returns the nearest palette index and applies the index that is set.
        /// </summary>
        public dynamic ColorIndex { get => Color is bool ? -4142 : (object)1; set { if (Convert.ToInt32(value) == -4142) Color = false; } }
    }

    public class PivotTables : ComObject, IEnumerable
    {
        public int Count => 0;
        public PivotTable Item(object Index) => throw new COMException("Unable to get the PivotTables property of the Worksheet class", unchecked((int)0x800A03EC));
        public IEnumerator GetEnumerator() { yield break; }
    }

    public class PivotTable : ComObject
    {
        public dynamic SourceData { get; internal set; }
        public Range TableRange1 { get; internal set; }
        public Range TableRange2 { get; internal set; }
    }
}
