// Stand-in for Microsoft Excel's calculation: a ClosedXML mirror of the workbook computes formula values, cell texts and Evaluate;
// precedents and dependents come from the references written in the formulas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal class Calc
    {
        private static readonly (XLError e, int code)[] Errors =
        {
            (XLError.NullValue, ErrorCodes.Null), (XLError.DivisionByZero, ErrorCodes.Div0), (XLError.IncompatibleValue, ErrorCodes.Value),
            (XLError.CellReference, ErrorCodes.Ref), (XLError.NameNotRecognized, ErrorCodes.Name), (XLError.NumberInvalid, ErrorCodes.Num), (XLError.NoValueAvailable, ErrorCodes.NA)
        };

        private readonly Workbook _wb;
        private XLWorkbook _x;
        private bool _dirty = true;
        internal Calc(Workbook wb) { _wb = wb; }

        /// <summary>Any change to cells, names or sheets: the mirror is rebuilt at the next read.</summary>
        public void Changed() => _dirty = true;

        private void Ensure()
        {
            if (!_dirty && _x != null) return;
            _x?.Dispose();
            _x = new XLWorkbook();
            var sheets = new Dictionary<Worksheet, IXLWorksheet>();
            foreach (var ws in _wb.WsList)
            {
                var xs = _x.AddWorksheet(ws.Name);
                sheets[ws] = xs;
                foreach (var p in ws.CellMap)
                {
                    var d = p.Value;
                    var xc = xs.Cell(p.Key.Item1, p.Key.Item2);
                    try
                    {
                        if (d.NumberFormat != null) xc.Style.NumberFormat.Format = d.NumberFormat;
                        // a formula into another workbook, which ClosedXML can't compute, stays out with its stored value
                        if (d.Formula != null && !Area.ExternalBooks(d.Formula).Any()) xc.FormulaA1 = d.Formula.Substring(1);
                        else if (d.Value != null) xc.Value = ToXL(d.Value);
                    }
                    catch { /* a formula ClosedXML can't parse is computed as #NAME? below */ }
                }
            }
            foreach (var n in _wb.NameList)
            {
                try
                {
                    var target = Convert.ToString(n.RefersTo).TrimStart('=');
                    if (n.Scope == null) _x.DefinedNames.Add(n.ShortName, target);
                    else sheets[n.Scope].DefinedNames.Add(n.ShortName, target);
                }
                catch { /* names ClosedXML can't hold (external, constants) are left out */ }
            }
            try { _x.RecalculateAllFormulas(); } catch { }
            foreach (var ws in _wb.WsList)
                foreach (var p in ws.CellMap.Where(p => p.Value.Formula != null))
                {
                    try { p.Value.Value = FromXL(sheets[ws].Cell(p.Key.Item1, p.Key.Item2).Value); }
                    catch { p.Value.Value = ErrorCodes.Name; }
                }
            _dirty = false;
        }

        public object Value(Worksheet ws, int r, int c)
        {
            var d = ws.Get(r, c);
            if (d?.Formula != null) Ensure();
            return d?.Value;
        }

        /// <summary>The cell's text as Excel shows it, number formats applied by ClosedXML.</summary>
        public string Text(Worksheet ws, int r, int c)
        {
            var v = Value(ws, r, c);
            switch (v)
            {
                case null: return "";
                case string s: return s;
                case bool b: return b ? "TRUE" : "FALSE";
                case int e when ErrorCodes.ToText(e) != null: return ErrorCodes.ToText(e);
            }
            Ensure();
            try { return _x.Worksheet(ws.Name).Cell(r, c).GetFormattedString(CultureInfo.CurrentCulture); }
            catch { return Range.InputText(v); }
        }

        /// <summary>Computes a formula text in the context of the given sheet (Application.Evaluate).</summary>
        public object Evaluate(string formula, Worksheet ws)
        {
            Ensure();
            try
            {
                var res = ws != null ? _x.Worksheet(ws.Name).Evaluate(formula, "A1") : _x.Evaluate(formula);
                return FromAny(res);
            }
            catch { return ErrorCodes.Name; }
        }

        private static object FromAny(object res)
        {
            switch (res)
            {
                case XLCellValue v: return FromXL(v);
                case XLError e: return Errors.First(x => x.e == e).code;
                // Excel's Evaluate returns a Range object for a reference such as "A1:B2". Here a
                // range result becomes the value of its first cell instead.
                case IXLRange rg when rg.FirstCell() != null: return FromXL(rg.FirstCell().Value);
                case IXLCell cell: return FromXL(cell.Value);
                case DateTime t: return t.ToOADate();
                case null: return null;
                default: return Range.Normalize(res);
            }
        }

        private static XLCellValue ToXL(object v)
        {
            switch (v)
            {
                case double d: return d;
                case bool b: return b;
                case int e when ErrorCodes.ToText(e) != null: return Errors.First(x => x.code == e).e;
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        private static object FromXL(XLCellValue v)
        {
            if (v.IsBlank) return null;
            if (v.IsBoolean) return v.GetBoolean();
            if (v.IsText) return v.GetText();
            if (v.IsError) return Errors.First(x => x.e == v.GetError()).code;
            if (v.IsDateTime) return v.GetDateTime().ToOADate();
            if (v.IsTimeSpan) return v.GetTimeSpan().TotalDays;
            return v.GetNumber();
        }

        /// <summary>Rewrites references to a renamed sheet in formulas and names.</summary>
        public void RenameSheet(string oldName, string newName)
        {
            var pattern = new Regex("(?<![\\w\\.\\]])(?:'" + Regex.Escape(oldName.Replace("'", "''")) + "'|" + Regex.Escape(oldName) + ")!", RegexOptions.IgnoreCase);
            string fix(string f) => f == null ? null : pattern.Replace(f, Area.Prefix(null, newName));
            foreach (var ws in _wb.WsList)
            {
                foreach (var d in ws.CellMap.Values) d.Formula = fix(d.Formula);
                foreach (var s in ws.ShapeList) { s.Formula = fix(s.Formula); foreach (var se in s.Series) se.Formula = fix(se.Formula); }
            }
            foreach (var n in _wb.NameList) n.RefersTo = fix(Convert.ToString(n.RefersTo));
            Changed();
        }

        /// <summary>Ranges the cell's formula refers to (names resolved to their ranges), in formula order.</summary>
        public List<Range> Precedents(Worksheet ws, int r, int c)
        {
            var res = new List<Range>();
            var f = ws.Get(r, c)?.Formula;
            if (f == null) return res;
            foreach (var a in Refs(f, ws))
                if (!res.Any(x => x.Sheet == a.Sheet && x.R1 == a.R1 && x.C1 == a.C1 && x.R2 == a.R2 && x.C2 == a.C2)) res.Add(a);
            return res;
        }

        /// <summary>Cells of the workbook whose formulas refer to the cell, sheet by sheet, row by row.</summary>
        public List<Range> Dependents(Worksheet ws, int r, int c)
        {
            var res = new List<Range>();
            foreach (var s in _wb.WsList)
                foreach (var p in s.CellMap.Where(p => p.Value.Formula != null).OrderBy(p => p.Key.Item1).ThenBy(p => p.Key.Item2))
                    if (Refs(p.Value.Formula, s).Any(a => a.Sheet == ws && a.R1 <= r && a.R2 >= r && a.C1 <= c && a.C2 >= c))
                        res.Add(new Range(s, p.Key.Item1, p.Key.Item2, p.Key.Item1, p.Key.Item2));
            return res;
        }

        private IEnumerable<Range> Refs(string formula, Worksheet home)
        {
            foreach (var a in Area.InFormula(formula))
            {
                if (a.Book != null && !a.Book.Equals(_wb.Name, StringComparison.OrdinalIgnoreCase)) continue;
                var ws = a.Sheet == null ? home : _wb.FindSheet(a.Sheet);
                if (ws != null) yield return new Range(ws, a.R1, a.C1, a.R2, a.C2);
            }
            var text = Regex.Replace(formula, "\"(?:[^\"]|\"\")*\"", "\"\"");
            foreach (Match m in Regex.Matches(text, @"(?<![\w\.\$!:'\]])[A-Za-z_\\][\w\.]*(?![\w\(!])"))
            {
                var n = _wb.NameList.FirstOrDefault(x => x.ShortName.Equals(m.Value, StringComparison.OrdinalIgnoreCase) && (x.Scope == home || x.Scope == null));
                Range rg = null;
                try { rg = n?.RefersToRange; } catch { }
                if (rg != null) yield return rg;
            }
        }
    }
}
