// Stand-in for Microsoft Excel: the application, its workbooks collection and workbook windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public abstract class _Application : ComObject, IHostEventSource
    {
        public event Action<string, object> HostEvent;
        internal readonly List<Workbook> Books = new List<Workbook>();
        internal Workbook Active;
        private object _selection;

        protected _Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => Active;
        public dynamic ActiveSheet => Active?.ActiveSheet;
        public Window ActiveWindow => Active?.Window;
        public dynamic Selection => _selection;
        public Names Names => Active?.Names;
        public Sheets Worksheets => Active?.Worksheets;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool AskToUpdateLinks { get; set; } = true;
        /// <summary>false restores Excel's own status text; a string shows it.</summary>
        public dynamic StatusBar { get; set; } = false;
        /// <summary>
        /// A fixed version string, where Excel reports the version actually installed.
        /// </summary>
        public string Version => "16.0";
        public string Build => "16.0.0";
        public string OperatingSystem => Environment.OSVersion.ToString();
        public string Name => "Microsoft Excel";
        public dynamic LanguageSettings { get; } = new LanguageSettings();
        public ErrorCheckingOptions ErrorCheckingOptions { get; } = new ErrorCheckingOptions();

        /// <summary>Stand-in only (the host or a test acting as the user): selects a Range (activating its sheet and workbook)
        /// or a Shape/ChartObject, sets Selection, and raises SheetSelectionChange (and SheetActivate/WorkbookActivate when they change)
        /// unless EnableEvents is false.</summary>
        public void StandInSelect(object rangeOrShape) => Select(rangeOrShape, true);

        internal void Select(object target, bool events)
        {
            Worksheet ws = target is Range r ? r.Sheet : target is Shape s ? s.Sheet : target is ChartObject co ? co.Shape.Sheet : null;
            if (ws != null) ActivateSheet(ws, events);
            _selection = target;
            if (target is Range rr) ws.Selected = rr;
            if (events && EnableEvents && target is Range) HostEvent?.Invoke("SheetSelectionChange", target);
        }

        internal void ActivateBook(Workbook wb, bool events = true)
        {
            if (Active == wb) return;
            Active = wb;
            _selection = wb?.ActiveWs?.Selected;
            if (events && EnableEvents && wb != null) HostEvent?.Invoke("WorkbookActivate", wb);
        }

        internal void ActivateSheet(Worksheet ws, bool events = true)
        {
            ActivateBook(ws.Book, events);
            if (ws.Book.ActiveWs == ws) return;
            ws.Book.ActiveWs = ws;
            _selection = ws.Selected;
            if (events && EnableEvents) HostEvent?.Invoke("SheetActivate", ws);
        }

        internal void Raise(string name, object o) { if (EnableEvents) HostEvent?.Invoke(name, o); }

        /// <summary>A reference ("Sheet1!A1", "[Book.xlsx]Sheet1!$A$1:$B$2", a name) gives a Range; any other text is
        /// computed by ClosedXML on the active workbook. Errors come back as Excel's error numbers.</summary>
        public dynamic Evaluate(object Name)
        {
            var text = Convert.ToString(Name)?.Trim() ?? "";
            if (text.StartsWith("=")) text = text.Substring(1);
            var r = ResolveReference(text, false);
            if (r != null) return r;
            return Active == null ? (object)ErrorCodes.Name : Active.Calc.Evaluate(text, Active.ActiveWs);
        }

        /// <summary>Finds the Range a reference text names (in A1 or, with r1c1, R1C1 style), or a defined name's range.</summary>
        internal Range ResolveReference(string text, bool r1c1)
        {
            var wb = Active;
            if (wb == null || string.IsNullOrEmpty(text)) return null;
            var ws0 = wb.ActiveWs;
            var a = Area.Parse(text, r1c1, ws0?.Selected?.Row ?? 1, ws0?.Selected?.Column ?? 1) ?? (r1c1 ? Area.Parse(text) : null);
            if (a != null)
            {
                if (a.Book != null) wb = Books.FirstOrDefault(b => b.Name.Equals(a.Book, StringComparison.OrdinalIgnoreCase));
                var ws = a.Sheet == null ? wb?.ActiveWs : wb?.FindSheet(a.Sheet);
                return ws == null ? null : new Range(ws, a.R1, a.C1, a.R2, a.C2);
            }
            var n = wb.NameList.FirstOrDefault(x => x.Name.Equals(text, StringComparison.OrdinalIgnoreCase) && x.Scope == null)
                    ?? wb.NameList.FirstOrDefault(x => x.Name.Equals(text, StringComparison.OrdinalIgnoreCase));
            try { return n?.RefersToRange; } catch (COMException) { return null; }
        }

        /// <summary>Selects the destination (a Range, or a reference in R1C1 or A1 style); with Scroll its top left cell becomes the window's top left.</summary>
        public void Goto(object Reference = null, object Scroll = null)
        {
            // A Reference left out gives an empty text here, which resolves to nothing and throws;
            // Excel instead goes back to the range last selected by Goto.
            var r = Reference as Range ?? ResolveReference(Convert.ToString(Reference), true);
            if (r == null) throw new COMException("Reference is not valid.");
            Select(r, true);
            if (Scroll is bool b && b) { r.Sheet.Book.Window.ScrollRow = r.Row; r.Sheet.Book.Window.ScrollColumn = r.Column; }
            else r.Sheet.Book.Window.ShowCell(r.Row, r.Column);
        }

        /// <summary>
        /// Only removes the registration, and the workbooks stay open in Books, unlike Excel, which
        /// closes its workbooks and ends.
        /// </summary>
        public void Quit() { RunningApplications.Unregister("Excel.Application"); }
    }

    public class Application : _Application
    {
        /// <summary>Starts the stand-in Excel and registers it as the running "Excel.Application".</summary>
        public Application() { RunningApplications.Register("Excel.Application", this); }
    }

    public class ErrorCheckingOptions : ComObject
    {
        /// <summary>Whether Excel marks cells with error triangles.</summary>
        public bool BackgroundChecking { get; set; } = true;
    }

    internal static class ErrorCodes
    {
        public const int Null = -2146826288, Div0 = -2146826281, Value = -2146826273, Ref = -2146826265, Name = -2146826259, Num = -2146826252, NA = -2146826246;
        private static readonly Dictionary<string, int> ByText = new Dictionary<string, int>
        { ["#NULL!"] = Null, ["#DIV/0!"] = Div0, ["#VALUE!"] = Value, ["#REF!"] = Ref, ["#NAME?"] = Name, ["#NUM!"] = Num, ["#N/A"] = NA };
        public static int? FromText(string t) => t != null && ByText.TryGetValue(t, out var c) ? c : (int?)null;
        public static string ToText(int code) => ByText.FirstOrDefault(p => p.Value == code).Key;
    }

    public class Workbooks : ComObject, IEnumerable
    {
        private readonly _Application _app;
        internal Workbooks(_Application app) { _app = app; }
        public int Count => _app.Books.Count;
        public _Application Application => _app;
        [System.Runtime.CompilerServices.IndexerName("_Default")] public Workbook this[object Index] => Item(Index);

        public Workbook Item(object Index)
        {
            if (Index is string s)
                return _app.Books.FirstOrDefault(b => b.Name.Equals(s, StringComparison.OrdinalIgnoreCase) || b.FullName.Equals(s, StringComparison.OrdinalIgnoreCase))
                       ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
            var i = Convert.ToInt32(Index);
            if (i < 1 || i > Count) throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
            return _app.Books[i - 1];
        }

        /// <summary>A new workbook "BookN" with one sheet "Sheet1"; it becomes the active workbook.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored here, while Excel bases the new workbook on the template file or
            // sheet type it is given.
            int n = 1;
            while (_app.Books.Any(b => b.Name == "Book" + n)) n++;
            var wb = new Workbook(_app, "Book" + n, null);
            wb.InsertSheet("Sheet1", 0);
            wb.Saved = true;
            _app.Books.Add(wb);
            _app.ActivateBook(wb);
            return wb;
        }

        /// <summary>Opens a workbook saved in the stand-in's JSON format (see WorkbookFile.cs), whatever its extension.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            // Every argument but Filename is ignored, so ReadOnly, Password, UpdateLinks and the
            // others have no effect, unlike in Excel.
            var full = System.IO.Path.GetFullPath(Filename);
            var open = _app.Books.FirstOrDefault(b => string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null) { _app.ActivateBook(open); return open; }
            if (!File.Exists(full)) throw new COMException("Sorry, we couldn't find " + Filename + ".");
            var wb = new Workbook(_app, System.IO.Path.GetFileName(full), full);
            WorkbookFile.Read(wb, File.ReadAllText(full));
            wb.Saved = true;
            _app.Books.Add(wb);
            _app.ActivateBook(wb);
            return wb;
        }

        public IEnumerator GetEnumerator() => _app.Books.ToList().GetEnumerator();
    }

    public class Window : ComObject
    {
        /// <summary>The stand-in's window shows this many rows and columns from ScrollRow/ScrollColumn.</summary>
        internal const int VisibleRows = 30, VisibleCols = 15;
        private static int _nextHwnd = 0x1000;
        internal readonly Workbook Book;
        internal Window(Workbook wb) { Book = wb; Hwnd = _nextHwnd += 4; }
        public int Hwnd { get; }
        public bool DisplayGridlines { get; set; } = true;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlMaximized;
        public int ScrollRow { get; set; } = 1;
        public int ScrollColumn { get; set; } = 1;
        public string Caption => Book.Name;
        public Workbook Parent => Book;
        public dynamic ActiveSheet => Book.ActiveSheet;
        public Range VisibleRange => Book.ActiveWs == null ? null
            : new Range(Book.ActiveWs, ScrollRow, ScrollColumn, Math.Min(Area.MaxRow, ScrollRow + VisibleRows - 1), Math.Min(Area.MaxCol, ScrollColumn + VisibleCols - 1));

        public dynamic SmallScroll(object Down = null, object Up = null, object ToRight = null, object ToLeft = null)
        {
            int n(object o) => o == null || o == Type.Missing ? 0 : Convert.ToInt32(o);
            ScrollRow = Math.Max(1, ScrollRow + n(Down) - n(Up));
            ScrollColumn = Math.Max(1, ScrollColumn + n(ToRight) - n(ToLeft));
            return null;
        }

        public void Activate() => Book.Activate();

        internal void ShowCell(int row, int col)
        {
            if (row < ScrollRow || row >= ScrollRow + VisibleRows) ScrollRow = row;
            if (col < ScrollColumn || col >= ScrollColumn + VisibleCols) ScrollColumn = col;
        }
    }

    public class Windows : ComObject, IEnumerable
    {
        private readonly Workbook _wb;
        internal Windows(Workbook wb) { _wb = wb; }
        /// <summary>
        /// A workbook has exactly one window in this stub, while Excel can open more windows on a
        /// workbook, and Count then grows.
        /// </summary>
        public int Count => 1;
        public Window this[object Index] => Convert.ToInt32(Index) == 1 ? _wb.Window : throw new COMException("Subscript out of range");
        public IEnumerator GetEnumerator() { yield return _wb.Window; }
    }
}
