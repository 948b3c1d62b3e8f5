// Stand-in for Microsoft Excel: workbooks, their sheets collection and defined names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook : ComObject
    {
        internal readonly _Application App;
        internal readonly List<Worksheet> WsList = new List<Worksheet>();
        internal readonly List<Name> NameList = new List<Name>();
        internal Worksheet ActiveWs;
        internal readonly Window Window;
        internal readonly Calc Calc;
        private string _fullName;

        internal Workbook(_Application app, string name, string fullName)
        {
            App = app; Name = name; _fullName = fullName;
            Window = new Window(this);
            Calc = new Calc(this);
        }

        public string Name { get; private set; }
        /// <summary>The path and name; a workbook never saved has just its name, as in Excel.</summary>
        public string FullName => _fullName ?? Name;
        public string Path => _fullName == null ? "" : System.IO.Path.GetDirectoryName(_fullName);
        public bool Saved { get; set; }
        public _Application Application => App;
        public dynamic Parent => App;
        public dynamic ActiveSheet => ActiveWs;
        public Sheets Worksheets => new Sheets(this);
        public Sheets Sheets => new Sheets(this);
        /// <summary>Chart sheets: the stand-in has none.</summary>
        public Sheets Charts => new Sheets(this, true);
        public Names Names => new Names(this, null);
        public Windows Windows => new Windows(this);
        public Microsoft.Office.Core.OfficeTheme Theme { get; } = new Microsoft.Office.Core.OfficeTheme();

        public void Activate() => App.ActivateBook(this);

        public void Save()
        {
            if (_fullName == null) throw new COMException("The stand-in saves a new workbook only with SaveAs.");
            File.WriteAllText(_fullName, WorkbookFile.Write(this));
            Saved = true;
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            _fullName = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            Name = System.IO.Path.GetFileName(_fullName);
            Save();
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // When SaveChanges is omitted this stub closes without saving. Excel instead asks the
            // user whether to save changes.
            if (SaveChanges is bool b && b) { if (Filename is string f) SaveAs(f); else Save(); }
            App.Books.Remove(this);
            if (App.Active == this) App.ActivateBook(App.Books.LastOrDefault());
        }

        /// <summary>Names of the workbooks (Excel links) that formulas, names and chart series refer to; null when there are none, as in Excel.</summary>
        public dynamic LinkSources(object Type = null)
        {
            if (Type != null && Convert.ToInt32(Type) != (int)XlLinkType.xlLinkTypeExcelLinks) return null;
            var found = FormulaTexts().SelectMany(Area.ExternalBooks).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return found.Length == 0 ? null : found;
        }

        /// <summary>Turns every formula using the linked workbook into its value, as Excel does: a cell keeps its value, a linked picture
        /// its picture, and names and chart series get the values of the link's ranges in place of the references.</summary>
        public void BreakLink(string Name, XlLinkType Type)
        {
            bool hits(string f) => f != null && Area.ExternalBooks(f).Any(b => b.Equals(Name, StringComparison.OrdinalIgnoreCase)
                                                                             || System.IO.Path.GetFileName(b).Equals(System.IO.Path.GetFileName(Name), StringComparison.OrdinalIgnoreCase));
            string values(string f) => !hits(f) ? f : Area.FormulaRef.Replace(f, m => hits(m.Value) ? Constant(Area.Parse(m.Value)) : m.Value);
            foreach (var ws in WsList)
            {
                foreach (var c in ws.CellMap.Values.Where(c => hits(c.Formula)).ToList())
                    c.Formula = null;
                foreach (var s in ws.ShapeList)
                {
                    if (hits(s.Formula)) new Picture(s).Formula = "";
                    foreach (var se in s.Series) se.Formula = values(se.Formula);
                }
            }
            foreach (var n in NameList) n.RefersTo = values(Convert.ToString(n.RefersTo));
            Calc.Changed();
        }

        /// <summary>The values of a range of another workbook as a constant, read where that workbook is open here (the stand-in keeps
        /// no copy of a closed one's values: #REF!).</summary>
        private string Constant(Area a)
        {
            var ws = App.Books.FirstOrDefault(b => b.Name.Equals(a.Book, StringComparison.OrdinalIgnoreCase))?.FindSheet(a.Sheet);
            if (ws == null) return "#REF!";
            string one(int r, int c) { var v = ws.Book.Calc.Value(ws, r, c); return v is string t ? "\"" + t.Replace("\"", "\"\"") + "\"" : Range.InputText(v); }
            if (a.R1 == a.R2 && a.C1 == a.C2) return one(a.R1, a.C1);
            return "{" + string.Join(";", Enumerable.Range(a.R1, a.R2 - a.R1 + 1).Select(r => string.Join(",", Enumerable.Range(a.C1, a.C2 - a.C1 + 1).Select(c => one(r, c))))) + "}";
        }

        internal IEnumerable<string> FormulaTexts()
        {
            foreach (var ws in WsList)
            {
                foreach (var c in ws.CellMap.Values) if (c.Formula != null) yield return c.Formula;
                foreach (var s in ws.ShapeList)
                {
                    if (s.Formula != null) yield return s.Formula;
                    foreach (var f in s.Series) yield return f.Formula;
                }
            }
            foreach (var n in NameList) yield return n.RefersTo;
        }

        internal Worksheet FindSheet(string name) => WsList.FirstOrDefault(w => w.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        internal Worksheet InsertSheet(string name, int index)
        {
            if (name == null) { int n = WsList.Count + 1; while (FindSheet("Sheet" + n) != null) n++; name = "Sheet" + n; }
            var ws = new Worksheet(this, name);
            WsList.Insert(Math.Max(0, Math.Min(index, WsList.Count)), ws);
            if (ActiveWs == null) ActiveWs = ws;
            Saved = false;
            Calc.Changed();
            return ws;
        }
    }

    /// <summary>Worksheets and Sheets of a workbook (the stand-in's sheets are all worksheets).</summary>
    public class Sheets : ComObject, IEnumerable
    {
        private readonly Workbook _wb;
        private readonly bool _charts;
        internal Sheets(Workbook wb, bool charts = false) { _wb = wb; _charts = charts; }
        private List<Worksheet> List => _charts ? new List<Worksheet>() : _wb.WsList;
        public int Count => List.Count;
        public dynamic Parent => _wb;
        [System.Runtime.CompilerServices.IndexerName("_Default")] public dynamic this[object Index] => Item(Index);

        public dynamic Item(object Index)
        {
            var ws = Index is string s ? List.FirstOrDefault(w => w.Name.Equals(s, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= Count ? List[Convert.ToInt32(Index) - 1] : null;
            return ws ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
        }

        /// <summary>Adds a new worksheet after After, before Before, or (neither given) before the active sheet, and activates it.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var list = _wb.WsList;
            // Count and Type are ignored, so each call adds exactly one worksheet. In Excel, Count
            // adds that many sheets and Type can add a chart sheet.
            int idx = After is Worksheet a ? list.IndexOf(a) + 1 : Before is Worksheet b ? list.IndexOf(b)
                : _wb.ActiveWs == null ? list.Count : list.IndexOf(_wb.ActiveWs);
            var ws = _wb.InsertSheet(null, idx);
            _wb.App.ActivateSheet(ws);
            return ws;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    /// <summary>Workbook.Names lists every name of the workbook (sheet-level ones as "Sheet1!x"); Worksheet.Names only that sheet's names.</summary>
    public class Names : ComObject, IEnumerable
    {
        private readonly Workbook _wb;
        private readonly Worksheet _scope;
        internal Names(Workbook wb, Worksheet scope) { _wb = wb; _scope = scope; }
        private List<Name> List => _scope == null ? _wb.NameList.ToList() : _wb.NameList.Where(n => n.Scope == _scope).ToList();
        public int Count => List.Count;

        /// <summary>Adds (or redefines) a name; RefersTo is a Range or a formula text such as "=Sheet1!$A$1".</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            // RefersToR1C1, RefersToR1C1Local, MacroType, ShortcutKey and Category are ignored
            // here. Excel accepts a reference given in R1C1 form, so a name defined only that way
            // gets the bare reference "=" in this stub.
            var name = Convert.ToString(Name ?? NameLocal);
            if (string.IsNullOrWhiteSpace(name) || !System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z_\\][\w\.\\]*$") || Area.Parse(name) != null)
                throw new COMException("The syntax of this name isn't correct.");
            var target = RefersTo ?? RefersToLocal;
            var refersTo = target is Range r ? "=" + Area.Prefix(r.Sheet.Book == _wb ? null : r.Sheet.Book.Name, r.Sheet.Name) + r.get_Address()
                : Convert.ToString(target);
            if (!refersTo.StartsWith("=")) refersTo = "=" + refersTo;
            var n = _wb.NameList.FirstOrDefault(x => x.Scope == _scope && x.ShortName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (n == null) { n = new Name(_wb, _scope, name); _wb.NameList.Add(n); }
            n.RefersTo = refersTo;
            n.Visible = Visible == null || Visible == Type.Missing || Convert.ToBoolean(Visible);
            _wb.Saved = false;
            _wb.Calc.Changed();
            return n;
        }

        /// <summary>By 1-based index or by name (a sheet-level name also by its short name).</summary>
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            var key = Index == null || Index == Type.Missing ? IndexLocal : Index;
            var list = List;
            Name n = null;
            if (key is string s)
                n = list.FirstOrDefault(x => x.Name.Equals(s, StringComparison.OrdinalIgnoreCase))
                    ?? list.FirstOrDefault(x => _scope != null && x.ShortName.Equals(s, StringComparison.OrdinalIgnoreCase));
            else if (key != null && key != Type.Missing) { var i = Convert.ToInt32(key); if (i >= 1 && i <= list.Count) n = list[i - 1]; }
            else if (RefersTo != null) n = list.FirstOrDefault(x => x.RefersTo.Equals(Convert.ToString(RefersTo), StringComparison.OrdinalIgnoreCase));
            return n ?? throw new COMException("Unable to get the Item property of the Names class", unchecked((int)0x800A03EC));
        }

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    /// <summary>Holds Name.Name (C# allows no member named like its class).</summary>
    public abstract class NameBase : ComObject
    {
        internal Worksheet Scope;
        internal string ShortName;
        /// <summary>"x" for a workbook name, "Sheet1!x" for a sheet-level one.</summary>
        public string Name => Scope == null ? ShortName : Area.Prefix(null, Scope.Name) + ShortName;
    }

    public class Name : NameBase
    {
        internal readonly Workbook Book;
        internal Name(Workbook wb, Worksheet scope, string name) { Book = wb; Scope = scope; ShortName = name; }
        public dynamic Parent => Scope != null ? (object)Scope : Book;
        public dynamic RefersTo { get; set; }
        public bool Visible { get; set; } = true;
        public dynamic Value => RefersTo;

        /// <summary>The range the name refers to; a COMException when it refers to no range of an open workbook.</summary>
        public Range RefersToRange
        {
            get
            {
                var a = Area.Parse(Convert.ToString(RefersTo));
                var wb = a?.Book == null ? Book : Book.App.Books.FirstOrDefault(b => b.Name.Equals(a.Book, StringComparison.OrdinalIgnoreCase));
                var ws = a == null || wb == null ? null : a.Sheet == null ? Scope : wb.FindSheet(a.Sheet);
                if (ws == null) throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC));
                return new Range(ws, a.R1, a.C1, a.R2, a.C2);
            }
        }

        public void Delete()
        {
            Book.NameList.Remove(this);
            Book.Saved = false;
            Book.Calc.Changed();
        }
    }
}
