// Stand-in for Microsoft Excel: ranges of cells (addresses, values, formulas, formats, find, copy/paste, insert/delete, trace arrows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind { Cells, Rows, Columns }

    /// <summary>Cells copied with Range.Copy: what PasteSpecial/Paste put back.</summary>
    internal class CellsClip : ClipItem
    {
        public CellData[,] Data;
        public double[] ColWidths;
    }

    public class Range : ComObject, IEnumerable
    {
        internal readonly Worksheet Sheet;
        internal readonly int R1, C1, R2, C2;
        internal readonly RangeKind Kind;
        /// <summary>The areas of a range of several blocks (SpecialCells), the first one being this range; null for one block.</summary>
        internal List<Range> AreaList;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2, RangeKind kind = RangeKind.Cells)
        {
            Sheet = ws; R1 = r1; C1 = c1; R2 = r2; C2 = c2; Kind = kind;
        }

        private int RowCount => R2 - R1 + 1;
        private int ColCount => C2 - C1 + 1;
        private bool IsCell => R1 == R2 && C1 == C2;
        private _Application App => Sheet.Book.App;
        private IEnumerable<(int r, int c)> Positions() { for (int r = R1; r <= R2; r++) for (int c = C1; c <= C2; c++) yield return (r, c); }
        /// <summary>Cells of the range that hold anything (cheap on whole rows/columns/sheets).</summary>
        private List<(int, int)> UsedKeys() => Sheet.CellMap.Keys.Where(k => k.Item1 >= R1 && k.Item1 <= R2 && k.Item2 >= C1 && k.Item2 <= C2).ToList();
        private IEnumerable<(int, int)> Targets() => (long)RowCount * ColCount <= 100000 ? Positions() : UsedKeys();

        // ---- addresses ----
        /// <summary>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External].</summary>
        public Indexed<string> Address => new Indexed<string>(a => get_Address(a.Length > 0 ? a[0] : null, a.Length > 1 ? a[1] : null, a.Length > 2 ? a[2] : null, a.Length > 3 ? a[3] : null));

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
        {
            bool flag(object o, bool d) => o == null || o == Type.Missing ? d : Convert.ToBoolean(o);
            bool r1c1 = ReferenceStyle != null && ReferenceStyle != Type.Missing && Convert.ToInt32(ReferenceStyle) == (int)XlReferenceStyle.xlR1C1;
            var s = Area.Format(R1, C1, R2, C2, flag(RowAbsolute, true), flag(ColumnAbsolute, true), r1c1);
            return flag(External, false) ? Area.Prefix(Sheet.Book.Name, Sheet.Name) + s : s;
        }

        // ---- shape of the range ----
        public Range Cells => new Range(Sheet, R1, C1, R2, C2);
        public Range Rows => new Range(Sheet, R1, C1, R2, C2, RangeKind.Rows);
        public Range Columns => new Range(Sheet, R1, C1, R2, C2, RangeKind.Columns);
        public Range EntireRow => new Range(Sheet, R1, 1, R2, Area.MaxCol, RangeKind.Rows);
        public Range EntireColumn => new Range(Sheet, 1, C1, Area.MaxRow, C2, RangeKind.Columns);
        public Areas Areas => new Areas(AreaList ?? new List<Range> { this });
        public int Row => R1;
        public int Column => C1;
        public Worksheet Worksheet => Sheet;
        public dynamic Parent => Sheet;
        public _Application Application => App;

        /// <summary>Number of cells, of every area (rows for Rows, columns for Columns, of the first area); overflows like Excel on a whole sheet.</summary>
        public int Count => Kind == RangeKind.Rows ? RowCount : Kind == RangeKind.Columns ? ColCount : AreaList != null ? AreaList.Sum(a => a.RowCount * a.ColCount) : checked(RowCount * ColCount);
        /// <summary>Count without the overflow: up to a whole sheet's 17,179,869,184 cells.</summary>
        public dynamic CountLarge => Kind == RangeKind.Rows ? RowCount : Kind == RangeKind.Columns ? ColCount : (long)RowCount * ColCount;

        /// <summary>Cells[row, column] relative to the top left cell; one index counts cells row by row (or rows/columns of Rows/Columns).</summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (ColumnIndex != null && ColumnIndex != Type.Missing)
                {
                    int r = R1 + Convert.ToInt32(RowIndex) - 1;
                    int c = ColumnIndex is string cs ? Area.ColNumber(cs) : C1 + Convert.ToInt32(ColumnIndex) - 1;
                    return Cell(r, c);
                }
                if (RowIndex is string addr) return Sheet.get_Range(addr);
                int i = Convert.ToInt32(RowIndex) - 1;
                if (Kind == RangeKind.Rows) return new Range(Sheet, R1 + i, C1, R1 + i, C2, RangeKind.Rows);
                if (Kind == RangeKind.Columns) return new Range(Sheet, R1, C1 + i, R2, C1 + i, RangeKind.Columns);
                return Cell(R1 + i / ColCount, C1 + i % ColCount);
            }
        }

        private Range Cell(int r, int c)
        {
            if (r < 1 || c < 1 || r > Area.MaxRow || c > Area.MaxCol) throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
            return new Range(Sheet, r, c, r, c);
        }

        public Indexed<Range> Resize => new Indexed<Range>(a =>
        {
            int rows = a.Length > 0 && a[0] != null && a[0] != Type.Missing ? Convert.ToInt32(a[0]) : RowCount;
            int cols = a.Length > 1 && a[1] != null && a[1] != Type.Missing ? Convert.ToInt32(a[1]) : ColCount;
            if (rows < 1 || cols < 1) throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
            return Checked(R1, C1, R1 + rows - 1, C1 + cols - 1);
        });

        public Indexed<Range> Offset => new Indexed<Range>(a =>
        {
            int dr = a.Length > 0 && a[0] != null && a[0] != Type.Missing ? Convert.ToInt32(a[0]) : 0;
            int dc = a.Length > 1 && a[1] != null && a[1] != Type.Missing ? Convert.ToInt32(a[1]) : 0;
            return Checked(R1 + dr, C1 + dc, R2 + dr, C2 + dc);
        });

        private Range Checked(int r1, int c1, int r2, int c2)
        {
            if (r1 < 1 || c1 < 1 || r2 > Area.MaxRow || c2 > Area.MaxCol) throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
            return new Range(Sheet, r1, c1, r2, c2, Kind);
        }

        // ---- content ----
        /// <summary>A value (one cell) or a 1-based object[rows, columns]; formulas are computed by ClosedXML.</summary>
        public dynamic Value2 { get => Read(c => Sheet.Book.Calc.Value(Sheet, c.Item1, c.Item2)); set => Write(value); }
        /// <summary>
        /// Value returns the same as Value2 here, so a date comes back as its serial number;
        /// Excel's Value gives a DateTime for a date-formatted cell and a decimal for currency.
        /// </summary>
        public dynamic Value { get => Value2; set => Write(value); }

        /// <summary>The formula ("=A1*2"), or the constant as text; a string starting with "=" sets a formula, other text is entered as Excel would.</summary>
        public dynamic Formula
        {
            get => Read(c => { var d = Sheet.Get(c.Item1, c.Item2); return d?.Formula ?? InputText(d?.Value); });
            set => Write(value);
        }

        public dynamic Text => IsCell ? Sheet.Book.Calc.Text(Sheet, R1, C1) : (object)(AllSame(c => Sheet.Book.Calc.Text(Sheet, c.Item1, c.Item2)) ?? DBNull.Value);

        public dynamic NumberFormat
        {
            get => IsCell ? Sheet.Get(R1, C1)?.NumberFormat ?? "General" : AllSame(c => Sheet.Get(c.Item1, c.Item2)?.NumberFormat ?? "General");
            set { foreach (var p in Targets()) Sheet.GetOrAdd(p.Item1, p.Item2).NumberFormat = Convert.ToString(value) == "General" ? null : Convert.ToString(value); Changed(); }
        }

        public dynamic HasFormula => Tri(c => Sheet.Get(c.Item1, c.Item2)?.Formula != null);
        public dynamic Locked { get => Tri(c => Sheet.Get(c.Item1, c.Item2)?.Locked ?? true); set { foreach (var p in Targets()) Sheet.GetOrAdd(p.Item1, p.Item2).Locked = Convert.ToBoolean(value); } }
        public dynamic FormulaHidden { get => Tri(c => Sheet.Get(c.Item1, c.Item2)?.FormulaHidden ?? false); set { foreach (var p in Targets()) Sheet.GetOrAdd(p.Item1, p.Item2).FormulaHidden = Convert.ToBoolean(value); } }

        private object Tri(Func<(int, int), bool> f)
        {
            var keys = (long)RowCount * ColCount <= 100000 ? Positions().ToList() : UsedKeys();
            bool all = keys.All(k => f(k)), none = keys.All(k => !f(k));
            return all ? true : none ? false : (object)null;
        }

        private object AllSame(Func<(int, int), object> f)
        {
            // Only the first 100,000 positions are compared here, so a difference beyond them goes
            // unseen, whereas Excel considers the whole range.
            var vals = Positions().Take(100000).Select(f).Distinct().ToList();
            return vals.Count == 1 ? vals[0] : null;
        }

        private object Read(Func<(int, int), object> f)
        {
            if (IsCell) return f((R1, C1));
            var arr = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColCount }, new[] { 1, 1 });
            for (int r = 1; r <= RowCount; r++) for (int c = 1; c <= ColCount; c++) arr[r, c] = f((R1 + r - 1, C1 + c - 1));
            return arr;
        }

        private void Write(object v)
        {
            // A one-dimensional array takes the other path here, and each cell gets the array's
            // ToString text, whereas Excel spreads a one-dimensional array across a row.
            if (v is Array a && a.Rank == 2)
            {
                int lr = a.GetLowerBound(0), lc = a.GetLowerBound(1);
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColCount; c++)
                        SetInput(R1 + r, C1 + c, r < a.GetLength(0) && c < a.GetLength(1) ? a.GetValue(lr + r, lc + c) : ErrorCodes.NA);
            }
            else foreach (var p in Targets().ToList()) SetInput(p.Item1, p.Item2, v);
            Changed();
        }

        private void SetInput(int r, int c, object v)
        {
            Sheet.CheckEditable(r, c);
            var d = Sheet.GetOrAdd(r, c);
            if (v is string s && s.StartsWith("=") && s.Length > 1) { d.Formula = s; d.Value = null; return; }
            d.Formula = null;
            d.Value = Normalize(v);
        }

        /// <summary>Text typed into a cell becomes a number or logical value where Excel would make it one.</summary>
        internal static object Normalize(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s:
                    if (s.Length == 0) return null;
                    // Only invariant-culture numbers and TRUE/FALSE are recognised, so text such
                    // as "10%", a date, or an entry with a leading apostrophe stays text as typed.
                    // Excel turns the first two into numbers and drops the apostrophe.
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
                    if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
                    if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
                    return (object)ErrorCodes.FromText(s) ?? s;
                case bool b: return b;
                case DateTime t: return t.ToOADate();
                case int i: return i < -2146826000 && ErrorCodes.ToText(i) != null ? (object)i : (double)i;
                case DBNull _: return null;
                default: return v is IConvertible ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : (object)v.ToString();
            }
        }

        internal static string InputText(object v) => v == null ? "" : v is double d ? Area.Num(d) : v is bool b ? (b ? "TRUE" : "FALSE")
            : v is int e && ErrorCodes.ToText(e) != null ? ErrorCodes.ToText(e) : Convert.ToString(v, CultureInfo.InvariantCulture);

        private void Changed() { Sheet.Book.Saved = false; Sheet.Book.Calc.Changed(); }

        // ---- rows, columns and geometry ----
        /// <summary>Whether the range's entire rows (Rows/EntireRow) or columns (Columns/EntireColumn) are hidden.</summary>
        public dynamic Hidden
        {
            get => ByColumns ? Enumerable.Range(C1, ColCount).All(Sheet.HiddenCols.Contains) : Enumerable.Range(R1, RowCount).All(Sheet.HiddenRows.Contains);
            set
            {
                // Any range is accepted here and its rows or columns are hidden, whereas Excel
                // raises an error when the range is not made of entire rows or columns.
                bool h = Convert.ToBoolean(value);
                var set = ByColumns ? Sheet.HiddenCols : Sheet.HiddenRows;
                for (int i = ByColumns ? C1 : R1; i <= (ByColumns ? C2 : R2); i++) if (h) set.Add(i); else set.Remove(i);
                Sheet.Book.Saved = false;
            }
        }

        private bool ByColumns => Kind == RangeKind.Columns || (R1 == 1 && R2 == Area.MaxRow && !(C1 == 1 && C2 == Area.MaxCol));

        public dynamic RowHeight
        {
            get => AllSame(p => Sheet.RowHeights.TryGetValue(p.Item1, out var h) ? h : 15.0);
            // Setting RowHeight or ColumnWidth leaves Book.Saved unchanged here, unlike Excel,
            // which marks the workbook as changed.
            set { for (int r = R1; r <= R2; r++) Sheet.RowHeights[r] = Convert.ToDouble(value); }
        }

        public dynamic ColumnWidth
        {
            get { var ws = Enumerable.Range(C1, ColCount).Select(c => Sheet.ColWidthChars(c)).Distinct().ToList(); return ws.Count == 1 ? ws[0] : (object)null; }
            set { for (int c = C1; c <= C2; c++) Sheet.ColWidths[c] = Convert.ToDouble(value); }
        }

        internal double LeftPt => Sheet.ColLeft(C1);
        internal double TopPt => Sheet.RowTop(R1);
        public dynamic Left => LeftPt;
        public dynamic Top => TopPt;
        public dynamic Width => Sheet.ColLeft(C2 + 1) - LeftPt;
        public dynamic Height => Sheet.RowTop(R2 + 1) - TopPt;

        // ---- formats ----
        public Interior Interior => new Interior(StyleOf("Interior."));
        public Font Font => new Font(StyleOf("Font."));
        public Borders Borders => new Borders(StyleOf("Borders."));
        public Validation Validation => new Validation(Sheet.Get(R1, C1)?.Validation);
        public FormatConditions FormatConditions => new FormatConditions(Sheet, this);

        /// <summary>
        /// Style values are read from the top-left cell only, whereas Excel gives Null for a
        /// property such as Font.Bold when the cells differ.
        /// </summary>
        private StyleBag StyleOf(string prefix) => new StyleBag(prefix,
            k => Sheet.Get(R1, C1)?.Style.TryGetValue(k, out var v) == true ? v : null,
            (k, v) => { foreach (var p in Targets().ToList()) Sheet.GetOrAdd(p.Item1, p.Item2).Style[k] = v; Sheet.Book.Saved = false; });

        // ---- actions ----
        public dynamic Activate() { App.Select(this, true); Sheet.Book.Window.ShowCell(R1, C1); return true; }
        public dynamic Select() { App.Select(this, true); return true; }

        public dynamic Clear()
        {
            foreach (var k in UsedKeys()) { Sheet.CheckEditable(k.Item1, k.Item2); Sheet.CellMap.Remove(k); }
            Changed();
            return true;
        }

        public dynamic ClearContents()
        {
            foreach (var k in UsedKeys()) { Sheet.CheckEditable(k.Item1, k.Item2); var d = Sheet.CellMap[k]; d.Formula = null; d.Value = null; }
            Changed();
            return true;
        }

        /// <summary>Copies the cells to Destination, or puts them on the stand-in clipboard (Kind "cells").</summary>
        public dynamic Copy(object Destination = null)
        {
            var clip = new CellsClip { Kind = "cells", Source = "[" + Sheet.Book.Name + "]" + Sheet.Name + "!" + get_Address(), Data = new CellData[RowCount, ColCount], ColWidths = new double[ColCount] };
            for (int r = 0; r < RowCount; r++) for (int c = 0; c < ColCount; c++) clip.Data[r, c] = Sheet.Get(R1 + r, C1 + c)?.Clone();
            for (int c = 0; c < ColCount; c++) clip.ColWidths[c] = Sheet.ColWidthChars(C1 + c);
            FillTexts(clip);
            clip.Width = Width; clip.Height = Height;
            if (Destination is Range dest) dest.PasteCells(clip, XlPasteType.xlPasteAll);
            else OfficeStandIn.Clipboard.Current = clip;
            return true;
        }

        private void FillTexts(ClipItem clip)
        {
            int rows = Math.Min(RowCount, 1000), cols = Math.Min(ColCount, 200);
            for (int r = 0; r < rows; r++) clip.Cells.Add(Enumerable.Range(0, cols).Select(c => (string)Sheet.Book.Calc.Text(Sheet, R1 + r, C1 + c)).ToList());
            clip.Text = string.Join("\n", clip.Cells.Select(row => string.Join("\t", row)));
        }

        /// <summary>Puts a picture of the range on the stand-in clipboard: Kind "picture", Source "[Book.xlsx]Sheet1!$A$1:$B$2", the cell texts.</summary>
        public dynamic CopyPicture(object Appearance = null, object Format = null)
        {
            var clip = new ClipItem { Kind = "picture", Source = "[" + Sheet.Book.Name + "]" + Sheet.Name + "!" + get_Address(), Width = Width, Height = Height };
            FillTexts(clip);
            OfficeStandIn.Clipboard.SetPicture(clip);
            return true;
        }

        /// <summary>
        /// Operation, SkipBlanks and Transpose are ignored here, so none of the arithmetic, blank
        /// skipping or transposing that Excel performs takes place.
        /// </summary>
        public dynamic PasteSpecial(object Paste = null, object Operation = null, object SkipBlanks = null, object Transpose = null)
        {
            if (!(OfficeStandIn.Clipboard.Current is CellsClip clip)) throw new COMException("PasteSpecial method of Range class failed", unchecked((int)0x800A03EC));
            PasteCells(clip, Paste == null || Paste == Type.Missing ? XlPasteType.xlPasteAll : (XlPasteType)Convert.ToInt32(Paste));
            return true;
        }

        internal void PasteCells(CellsClip clip, XlPasteType type)
        {
            int rows = clip.Data.GetLength(0), cols = clip.Data.GetLength(1);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    int tr = R1 + r, tc = C1 + c;
                    if (type == XlPasteType.xlPasteColumnWidths) { if (r == 0) Sheet.ColWidths[tc] = clip.ColWidths[c]; continue; }
                    Sheet.CheckEditable(tr, tc);
                    var src = clip.Data[r, c];
                    var d = Sheet.GetOrAdd(tr, tc);
                    bool formats = type == XlPasteType.xlPasteAll || type == XlPasteType.xlPasteFormats || type == XlPasteType.xlPasteAllExceptBorders;
                    bool numFormats = formats || type == XlPasteType.xlPasteValuesAndNumberFormats || type == XlPasteType.xlPasteFormulasAndNumberFormats;
                    if (type == XlPasteType.xlPasteAll || type == XlPasteType.xlPasteFormulas || type == XlPasteType.xlPasteFormulasAndNumberFormats)
                    { d.Formula = src?.Formula; d.Value = src?.Value; }
                    if (type == XlPasteType.xlPasteValues || type == XlPasteType.xlPasteValuesAndNumberFormats)
                    { d.Formula = null; d.Value = src?.Value; }
                    if (numFormats) d.NumberFormat = src?.NumberFormat;
                    if (formats)
                    {
                        d.Style = src == null ? new Dictionary<string, object>() : new Dictionary<string, object>(src.Style);
                        d.Locked = src?.Locked ?? true; d.FormulaHidden = src?.FormulaHidden ?? false;
                    }
                    if (type == XlPasteType.xlPasteAll) d.Validation = src?.Validation;
                }
            Changed();
        }

        /// <summary>Shifts cells down (or right) to make room; whole rows/columns move with their hidden state and size.</summary>
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            // CopyOrigin is ignored, so inserted cells start without formatting, whereas Excel by
            // default takes the format of the cells above or to the left.
            bool right = Shift != null && Shift != Type.Missing ? Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftToRight : ByColumns;
            Move(right, right ? ColCount : RowCount);
            return true;
        }

        public dynamic Delete(object Shift = null)
        {
            bool left = Shift != null && Shift != Type.Missing ? Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft : ByColumns;
            foreach (var k in UsedKeys()) Sheet.CellMap.Remove(k);
            Move(left, -(left ? ColCount : RowCount));
            return true;
        }

        /// <summary>
        /// Moved cells keep their formula text as it is, whereas Excel rewrites references to the
        /// shifted cells.
        /// </summary>
        private void Move(bool horizontal, int by)
        {
            bool whole = horizontal ? R1 == 1 && R2 == Area.MaxRow : C1 == 1 && C2 == Area.MaxCol;
            int from = horizontal ? C1 : R1;
            var moved = new Dictionary<(int, int), CellData>();
            foreach (var p in Sheet.CellMap.ToList())
            {
                int r = p.Key.Item1, c = p.Key.Item2;
                bool inBand = horizontal ? r >= R1 && r <= R2 : c >= C1 && c <= C2;
                int pos = horizontal ? c : r;
                if (!inBand || pos < from) { moved[p.Key] = p.Value; continue; }
                if (by < 0 && pos < from - by) continue;
                var np = pos + by;
                if (np < 1 || np > (horizontal ? Area.MaxCol : Area.MaxRow)) continue;
                moved[horizontal ? (r, np) : (np, c)] = p.Value;
            }
            Sheet.CellMap.Clear();
            foreach (var p in moved) Sheet.CellMap[p.Key] = p.Value;
            if (whole)
            {
                var hidden = horizontal ? Sheet.HiddenCols : Sheet.HiddenRows;
                var sizes = horizontal ? Sheet.ColWidths : Sheet.RowHeights;
                var h = hidden.ToList(); hidden.Clear();
                foreach (var i in h) if (i < from) hidden.Add(i); else if (by > 0 || i >= from - by) hidden.Add(i + by);
                var s = sizes.ToList(); sizes.Clear();
                foreach (var p in s) if (p.Key < from) sizes[p.Key] = p.Value; else if (by > 0 || p.Key >= from - by) sizes[p.Key + by] = p.Value;
            }
            Changed();
        }

        /// <summary>Searches the range's non-empty cells from After (exclusive, wrapping) by rows or columns, next or previous;
        /// What may hold * and ? wildcards. Returns null when nothing matches.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            bool given(object o) => o != null && o != Type.Missing;
            var what = Convert.ToString(What);
            bool whole = given(LookAt) && Convert.ToInt32(LookAt) == (int)XlLookAt.xlWhole;
            bool formulas = !given(LookIn) || Convert.ToInt32(LookIn) == (int)XlFindLookIn.xlFormulas;
            bool byCols = given(SearchOrder) && Convert.ToInt32(SearchOrder) == (int)XlSearchOrder.xlByColumns;
            bool prev = given(SearchDirection) && Convert.ToInt32(SearchDirection) == (int)XlSearchDirection.xlPrevious;
            var pattern = "^" + (whole ? "" : ".*") + System.Text.RegularExpressions.Regex.Escape(what).Replace("\\*", ".*").Replace("\\?", ".") + (whole ? "" : ".*") + "$";
            var re = new System.Text.RegularExpressions.Regex(pattern, (given(MatchCase) && Convert.ToBoolean(MatchCase) ? 0 : System.Text.RegularExpressions.RegexOptions.IgnoreCase) | System.Text.RegularExpressions.RegexOptions.Singleline);
            var hits = UsedKeys().Where(k =>
            {
                var d = Sheet.CellMap[k];
                var text = formulas ? d.Formula ?? InputText(d.Value) : (string)Sheet.Book.Calc.Text(Sheet, k.Item1, k.Item2);
                return text.Length > 0 && re.IsMatch(text);
            }).OrderBy(k => byCols ? k.Item2 : k.Item1).ThenBy(k => byCols ? k.Item1 : k.Item2).ToList();
            if (hits.Count == 0) return null;
            var after = After as Range;
            (int, int) start = after != null ? (after.R1, after.C1) : (R1, C1);
            long key((int, int) k) => byCols ? (long)k.Item2 * 2000000 + k.Item1 : (long)k.Item1 * 20000 + k.Item2;
            var hit = prev ? hits.LastOrDefault(k => key(k) < key(start)) : hits.FirstOrDefault(k => key(k) > key(start));
            if (hit == default((int, int))) hit = prev ? hits.Last() : hits.First();
            return new Range(Sheet, hit.Item1, hit.Item2, hit.Item1, hit.Item2);
        }

        /// <summary>xlCellTypeAllValidation: the cells with data validation, as blocks of rows whose cells in a row follow each other
        /// (the first block, with the others in Areas); COMException when there is none.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // Value is ignored, so constants and formulas are not narrowed to numbers, text,
            // logicals or errors as in Excel. Any other type, xlCellTypeBlanks included, gives the
            // non-empty cells.
            Func<CellData, bool> f;
            switch (Type)
            {
                case XlCellType.xlCellTypeAllValidation: f = d => d.Validation != null; break;
                case XlCellType.xlCellTypeFormulas: f = d => d.Formula != null; break;
                case XlCellType.xlCellTypeConstants: f = d => d.Formula == null && d.Value != null; break;
                default: f = d => !d.IsEmpty; break;
            }
            var keys = UsedKeys().Where(k => f(Sheet.CellMap[k])).ToList();
            if (keys.Count == 0) throw new COMException("No cells were found.", unchecked((int)0x800A03EC));
            var areas = new List<Range>();
            foreach (var k in keys.OrderBy(k => k.Item1).ThenBy(k => k.Item2))
            {
                var run = areas.LastOrDefault(a => a.R2 == k.Item1 && a.C2 == k.Item2 - 1);   // the cell goes on a run of its row
                if (run != null) areas[areas.IndexOf(run)] = new Range(Sheet, run.R1, run.C1, run.R2, k.Item2);
                else areas.Add(new Range(Sheet, k.Item1, k.Item2, k.Item1, k.Item2));
            }
            foreach (var a in areas.ToList())   // a run under one of the same columns joins its block
            {
                var above = areas.FirstOrDefault(b => b.R2 == a.R1 - 1 && b.C1 == a.C1 && b.C2 == a.C2);
                if (above != null) { areas[areas.IndexOf(above)] = new Range(Sheet, above.R1, above.C1, a.R2, a.C2); areas.Remove(a); }
            }
            var first = new Range(Sheet, areas[0].R1, areas[0].C1, areas[0].R2, areas[0].C2);
            if (areas.Count > 1) first.AreaList = new List<Range> { first }.Concat(areas.Skip(1)).ToList();
            return first;
        }

        // ---- trace arrows ----
        private bool _arrowsShown;
        public dynamic ShowPrecedents(object Remove = null) { _arrowsShown = !(Remove is bool b && b); return true; }
        public dynamic ShowDependents(object Remove = null) { _arrowsShown = !(Remove is bool b && b); return true; }

        /// <summary>Follows a trace arrow of the top left cell: arrows are the referenced (or referring) ranges on the same sheet, one each,
        /// then one arrow whose links are those on other sheets. Selects and returns the cell reached; past the last arrow (or link)
        /// it returns the cell itself, as Excel does.</summary>
        public dynamic NavigateArrow(object TowardPrecedent = null, object ArrowNumber = null, object LinkNumber = null)
        {
            bool toPrec = TowardPrecedent != null && TowardPrecedent != Type.Missing && Convert.ToBoolean(TowardPrecedent);
            int arrow = ArrowNumber == null || ArrowNumber == Type.Missing ? 1 : Convert.ToInt32(ArrowNumber);
            int link = LinkNumber == null || LinkNumber == Type.Missing ? 1 : Convert.ToInt32(LinkNumber);
            var related = toPrec ? Sheet.Book.Calc.Precedents(Sheet, R1, C1) : Sheet.Book.Calc.Dependents(Sheet, R1, C1);
            var same = related.Where(x => x.Sheet == Sheet).ToList();
            var other = related.Where(x => x.Sheet != Sheet).ToList();
            Range hit = null;
            if (arrow >= 1 && arrow <= same.Count) hit = link == 1 ? same[arrow - 1] : null;
            else if (arrow == same.Count + 1 && other.Count > 0) hit = link >= 1 && link <= other.Count ? other[link - 1] : null;
            hit = hit ?? new Range(Sheet, R1, C1, R1, C1);
            App.Select(hit, false);
            return hit;
        }

        public IEnumerator GetEnumerator()
        {
            if (Kind == RangeKind.Rows) for (int r = R1; r <= R2; r++) yield return new Range(Sheet, r, C1, r, C2, RangeKind.Rows);
            else if (Kind == RangeKind.Columns) for (int c = C1; c <= C2; c++) yield return new Range(Sheet, R1, c, R2, c, RangeKind.Columns);
            else foreach (var p in Positions()) yield return new Range(Sheet, p.r, p.c, p.r, p.c);
        }
    }

    /// <summary>The blocks of a range.</summary>
    public class Areas : ComList<Range>
    {
        internal Areas(List<Range> areas) : base(areas) { }
    }

    public class Validation : ComObject
    {
        private readonly string _f;
        /// <summary>
        /// A cell without validation gives "" here, whereas Excel raises an error when Formula1 is
        /// read on such a cell.
        /// </summary>
        internal Validation(string formula1) { _f = formula1; }
        /// <summary>The validation's first formula or list ("" for a cell without validation).</summary>
        public string Formula1 => _f ?? "";
    }
}
