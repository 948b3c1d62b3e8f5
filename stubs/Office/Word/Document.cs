// Stand-in for Microsoft.Office.Interop.Word: documents, ranges, fields, variables, shapes, bookmarks and tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Characters [Start, End) of a document's text that move with edits.</summary>
    internal class Span
    {
        internal int Start, End;
        internal bool Deleted;
    }

    /// <summary>
    /// The document's text holds field results as shown (field codes are kept beside them) and one U+FFFC character
    /// per inline shape; paragraphs end with '\r', manual page breaks are '\f'.
    /// </summary>
    public abstract class _Document : ComObject
    {
        internal const char InlineMark = '\uFFFC';
        internal readonly Application App;
        private string path, untitledName;
        internal string Text = "\r";
        internal readonly List<FieldData> FieldList = new List<FieldData>();
        internal readonly List<InlineShape> InlineList = new List<InlineShape>();
        internal readonly List<Shape> ShapeList = new List<Shape>();
        internal readonly Dictionary<string, Span> BookmarkList = new Dictionary<string, Span>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Span> TableList = new List<Span>();
        internal readonly List<KeyValuePair<string, string>> VariableList = new List<KeyValuePair<string, string>>();
        private readonly List<WeakReference<Span>> liveRanges = new List<WeakReference<Span>>();

        protected _Document(Application app, string untitledName)
        {
            App = app;
            this.untitledName = untitledName;
            ActiveWindow = new Window((Document)this);
        }

        public Application Application => App;
        public string Name => path == null ? untitledName : System.IO.Path.GetFileName(path);
        public string FullName => path ?? untitledName;
        public string Path => path == null ? "" : System.IO.Path.GetDirectoryName(path);
        public Window ActiveWindow { get; }
        public Range Content => Range();
        public Range Range(object Start = null, object End = null)
        {
            int s = Start == null || Start is System.Reflection.Missing ? 0 : Convert.ToInt32(Start);
            int e = End == null || End is System.Reflection.Missing ? Text.Length : Convert.ToInt32(End);
            return new Range((Document)this, s, e);
        }
        public Fields Fields => Content.Fields;
        public Variables Variables => new Variables((Document)this);
        public InlineShapes InlineShapes => Content.InlineShapes;
        public Shapes Shapes => new Shapes(ShapeList.ToList());
        public Tables Tables => Content.Tables;
        public Paragraphs Paragraphs => Content.Paragraphs;
        public Bookmarks Bookmarks => new Bookmarks((Document)this);

        public void Save()
        {
            // A document that was never saved makes Save throw here, whereas Word shows the Save
            // As dialog for it.
            if (path == null) throw new InvalidOperationException("The document has not been saved yet; use SaveAs.");
            DocumentFile.Save((Document)this, path);
        }

        /// <summary>
        /// FileFormat is ignored: every SaveAs goes through DocumentFile.Save in one format,
        /// whereas Word writes the format that FileFormat names.
        /// </summary>
        public void SaveAs(object FileName, object FileFormat = null)
        {
            string file = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            DocumentFile.Save((Document)this, file);
            path = file;
        }

        /// <summary>
        /// SaveChanges is ignored, so the document is dropped unsaved, whereas Word saves, discards
        /// or prompts according to it.
        /// </summary>
        public void Close(object SaveChanges = null)
        {
            App.Raise("DocumentBeforeClose", this);
            App.Documents.Remove((Document)this);
        }

        internal void SetPath(string p) => path = p;

        internal Span Track(int start, int end)
        {
            start = Math.Max(0, Math.Min(start, Text.Length));
            var s = new Span { Start = start, End = Math.Max(start, Math.Min(end, Text.Length)) };
            liveRanges.RemoveAll(w => !w.TryGetTarget(out _));
            liveRanges.Add(new WeakReference<Span>(s));
            return s;
        }

        internal string Variable(string name) => VariableList.FirstOrDefault(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>Replaces characters [start, end) by s and moves every field, shape, bookmark, table and live range with the edit.</summary>
        internal void Replace(int start, int end, string s)
        {
            start = Math.Max(0, Math.Min(start, Text.Length));
            end = Math.Max(start, Math.Min(end, Text.Length));
            int removed = end - start, ins = s.Length, delta = ins - removed;
            Text = Text.Remove(start, removed).Insert(start, s);
            foreach (var i in InlineList.ToList())
            {
                if (removed > 0 && i.Span.Start >= start && i.Span.Start < end) { i.Span.Deleted = true; InlineList.Remove(i); continue; }
                if (i.Span.Start >= end) { i.Span.Start += delta; i.Span.End += delta; }
            }
            foreach (var f in FieldList.ToList())
            {
                // an empty field at either edge of the edit lies outside it (Word keeps its code there)
                bool inside = removed > 0 && f.Span.Start >= start && f.Span.End <= end && !(f.Span.Start == start && f.Span.End == end)
                    && !(f.Span.Start == f.Span.End && (f.Span.Start == start || f.Span.Start == end));
                if (inside) { f.Span.Deleted = true; FieldList.Remove(f); } else Move(f.Span, start, end, ins);
            }
            var others = ShapeList.Select(x => x.Anchor_).Concat(BookmarkList.Values).Concat(TableList)
                .Concat(liveRanges.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null));
            foreach (var sp in others.ToList()) Move(sp, start, end, ins);
        }

        private static void Move(Span sp, int a, int e, int ins)
        {
            int removed = e - a, delta = ins - removed, s = sp.Start, t = sp.End;
            bool covers = removed > 0 ? s <= a && t >= e : s < a && t > a;
            int ns = covers || s < a || s == t && s == a && removed > 0 ? s : s >= e ? s + delta : a + ins;
            int ne = covers ? t + delta : t <= a ? t : t >= e ? t + delta : a;
            sp.Start = ns;
            sp.End = Math.Max(ns, ne);
        }

        /// <summary>
        /// Pages are counted only from manual page breaks ('\f') before pos, whereas Word also
        /// counts the pages that text flows onto by layout.
        /// </summary>
        internal int PageAt(int pos) => 1 + Text.Take(Math.Min(pos, Text.Length)).Count(c => c == '\f');
    }

    public class Document : _Document
    {
        internal Document(Application app, string untitledName) : base(app, untitledName) { }
    }

    /// <summary>A live range of a document; Field.Code gives a range whose Text is the field's code.</summary>
    public class Range : ComObject
    {
        internal readonly Document Doc;
        internal readonly Span Span;
        internal readonly FieldData CodeOf;
        internal Range(Document d, int start, int end, FieldData codeOf = null) { Doc = d; Span = d.Track(start, end); CodeOf = codeOf; }

        public Document Document => Doc;
        public int Start => Span.Start;
        public int End => Span.End;
        public string Text
        {
            get => CodeOf != null ? CodeOf.Code : Doc.Text.Substring(Start, End - Start);
            set
            {
                if (CodeOf != null) { CodeOf.Code = value ?? ""; return; }
                int s = Start;
                Doc.Replace(s, End, value ?? "");
                Span.Start = s; Span.End = s + (value ?? "").Length;
            }
        }
        public Characters Characters => new Characters(this);
        public Fields Fields => new Fields(Doc, Doc.FieldList.Where(f => f.Span.Start >= Start && f.Span.End <= End && !(f.Span.Start == End && End > Start)).ToList());
        public InlineShapes InlineShapes => new InlineShapes(Doc.InlineList.Where(i => i.Span.Start >= Start && i.Span.Start < End).OrderBy(i => i.Span.Start).ToList());
        public dynamic ShapeRange => new ShapeRange(Doc.ShapeList.Where(s => s.Anchor_.Start >= Start && s.Anchor_.Start <= End).ToList());
        public Tables Tables => new Tables(Doc.TableList.Count(t => t.Start < Math.Max(End, Start + 1) && t.End > Start));
        public Paragraphs Paragraphs => new Paragraphs(this);
        public Indexed<object> Information => new Indexed<object>(a => get_Information((WdInformation)Convert.ToInt32(a[0])));

        public object get_Information(WdInformation Type)
        {
            switch (Type)
            {
                case WdInformation.wdActiveEndPageNumber: return Doc.PageAt(End);
                case WdInformation.wdNumberOfPagesInDocument: return Doc.PageAt(Doc.Text.Length);
                case WdInformation.wdWithInTable: return Doc.TableList.Any(t => t.Start <= Start && t.End >= End);
                case WdInformation.wdInFieldCode: return CodeOf != null;
                case WdInformation.wdInFieldResult: return Doc.FieldList.Any(f => f.Span.Start <= Start && f.Span.End >= End && (f.Span.End > Start || f.Span.Start == f.Span.End));
                // Only the five listed WdInformation values are answered and any other throws
                // here, whereas Word answers many more, such as line and column numbers.
                default: throw new ArgumentException("Information not known: " + Type);
            }
        }

        public void Collapse(ref object Direction)
        {
            bool toStart = Direction == null || Direction is System.Reflection.Missing || Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseStart;
            if (toStart) Span.End = Span.Start; else Span.Start = Span.End;
        }

        /// <summary>Moves the end by Count (default 1) characters, paragraphs or to the end of the story; returns the units moved.</summary>
        public int MoveEnd(ref object Unit, ref object Count)
        {
            // Units other than wdStory and wdParagraph move by single characters here, whereas
            // Word moves the end by words, sentences, lines and the like.
            int unit = Unit == null || Unit is System.Reflection.Missing ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            int count = Count == null || Count is System.Reflection.Missing ? 1 : Convert.ToInt32(Count);
            int before = End, moved = 0;
            for (int n = 0; n < Math.Abs(count); n++, moved++)
            {
                int e = Span.End;
                if (unit == (int)WdUnits.wdStory) e = count > 0 ? Doc.Text.Length : 0;
                else if (unit == (int)WdUnits.wdParagraph) e = count > 0 ? Math.Min(Doc.Text.Length, Doc.Text.IndexOf('\r', e) < 0 ? Doc.Text.Length : Doc.Text.IndexOf('\r', e) + 1) : Math.Max(0, Doc.Text.LastIndexOf('\r', Math.Max(0, e - 2)) + 1);
                else e = Math.Max(0, Math.Min(Doc.Text.Length, e + Math.Sign(count)));
                if (e == Span.End) break;
                Span.End = e;
                if (Span.Start > e) Span.Start = e;
            }
            return before == End ? 0 : moved * Math.Sign(count);
        }

        /// <summary>Pastes the stand-in clipboard at the start of the range (the range's text stays; the range then holds
        /// what was pasted): a picture becomes an inline shape (Placement wdInLine) or a floating shape anchored here (wdFloatOverText).</summary>
        public void PasteSpecial(ref object IconIndex, ref object Link, ref object Placement, ref object DisplayAsIcon, ref object DataType, ref object IconLabel, ref object IconFileName)
        {
            // IconIndex, Link, DisplayAsIcon, IconLabel and IconFileName are never read, so
            // nothing is linked or shown as an icon, as Word would do when they ask for it.
            var clip = Clipboard.ForPaste();
            int s = Start;
            bool inline = Placement == null || Placement is System.Reflection.Missing || Convert.ToInt32(Placement) == (int)WdOLEPlacement.wdInLine;
            bool asText = DataType != null && !(DataType is System.Reflection.Missing) && Convert.ToInt32(DataType) == (int)WdPasteDataType.wdPasteText;
            var pic = new ClipItem { Kind = clip.Kind, Source = clip.Source, Text = clip.Text, Width = clip.Width, Height = clip.Height, Cells = clip.Cells.Select(r => r.ToList()).ToList() };
            // A clip without a size is given a fixed 200 by 100 points here, whereas Word sizes a
            // pasted picture from the picture itself.
            float w = clip.Width > 0 ? (float)clip.Width : 200, h = clip.Height > 0 ? (float)clip.Height : 100;
            string ins = asText || clip.Kind == "text" ? clip.Text ?? "" : inline ? _Document.InlineMark.ToString() : "";
            Doc.Replace(s, s, ins);
            if (ins == _Document.InlineMark.ToString()) Doc.InlineList.Add(new InlineShape(Doc, s) { Width = w, Height = h, Picture = pic });
            else if (ins.Length == 0) Doc.ShapeList.Add(new Shape(Doc, s) { Width = w, Height = h, Picture = pic });
            Span.Start = s; Span.End = s + ins.Length;
        }

        /// <summary>Selects the range in its document's window.</summary>
        public void Select() => Doc.App.StandInSelect(this);
    }

    public class Characters : ComObject, IEnumerable
    {
        private readonly Range r;
        internal Characters(Range r) { this.r = r; }
        /// <summary>As in Word, a collapsed range counts the one character after it.</summary>
        public int Count => r.End > r.Start ? r.End - r.Start : r.Start < r.Doc.Text.Length ? 1 : 0;
        public Range this[int index] => index >= 1 && index <= Count ? new Range(r.Doc, r.Start + index - 1, r.Start + index) : throw new ArgumentOutOfRangeException(nameof(index));
        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return this[i]; }
    }

    public class Paragraphs : ComObject, IEnumerable
    {
        private readonly List<Paragraph> list = new List<Paragraph>();
        internal Paragraphs(Range r)
        {
            string t = r.Doc.Text;
            int s = r.Start == 0 ? 0 : t.LastIndexOf('\r', r.Start - 1) + 1;
            do
            {
                int e = t.IndexOf('\r', s);
                e = e < 0 ? t.Length : e + 1;
                list.Add(new Paragraph(new Range(r.Doc, s, e)));
                s = e;
            } while (s < r.End && s < t.Length);
        }
        public int Count => list.Count;
        public Paragraph First => list[0];
        public Paragraph Last => list[list.Count - 1];
        public Paragraph this[int index] => list[index - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Paragraph : ComObject
    {
        internal Paragraph(Range r) { Range = r; }
        public Range Range { get; }
    }

    public class Tables : ComObject, IEnumerable
    {
        internal Tables(int count) { Count = count; }
        public int Count { get; }
        /// <summary>
        /// Enumeration yields no tables even when Count is above zero, whereas Word enumerates each
        /// table in the range.
        /// </summary>
        public IEnumerator GetEnumerator() { yield break; }
    }

    /// <summary>Named ranges; "\Page" is Word's built-in bookmark for the page holding the selection.</summary>
    public class Bookmarks : ComObject, IEnumerable
    {
        private readonly Document d;
        internal Bookmarks(Document d) { this.d = d; }
        public int Count => d.BookmarkList.Count;
        public bool Exists(string Name) => d.BookmarkList.ContainsKey(Name);
        public Bookmark Item(ref object Index) => this[Index];
        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Bookmark this[object Index]
        {
            get
            {
                if (Index is string n && n.Equals("\\Page", StringComparison.OrdinalIgnoreCase))
                {
                    int page = d.PageAt(d.ActiveWindow.Selection.Range.End), s = 0, e;
                    for (int p = 1; p < page; p++) s = d.Text.IndexOf('\f', s) + 1;
                    e = d.Text.IndexOf('\f', s);
                    return new Bookmark(n, new Range(d, s, e < 0 ? d.Text.Length : e + 1));
                }
                var kv = Index is string name ? d.BookmarkList.First(b => b.Key.Equals(name, StringComparison.OrdinalIgnoreCase)) : d.BookmarkList.ElementAt(Convert.ToInt32(Index) - 1);
                return new Bookmark(kv.Key, new Range(d, kv.Value.Start, kv.Value.End));
            }
        }
        public IEnumerator GetEnumerator() => d.BookmarkList.Keys.ToList().Select(k => this[k]).GetEnumerator();
    }

    public class Bookmark : ComObject
    {
        internal Bookmark(string name, Range r) { Name = name; Range = r; }
        public string Name { get; }
        public Range Range { get; }
    }

    internal class FieldData
    {
        internal Span Span;
        internal string Code;
        internal WdFieldType Type
        {
            get
            {
                string kw = (Code ?? "").Trim().Split(' ')[0].ToUpperInvariant();
                return kw == "REF" ? WdFieldType.wdFieldRef : kw == "DOCVARIABLE" ? WdFieldType.wdFieldDocVariable : WdFieldType.wdFieldEmpty;
            }
        }
        /// <summary>The first argument of the code (variable or bookmark name).</summary>
        internal string Argument => (Code ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).TakeWhile(a => !a.StartsWith("\\")).FirstOrDefault() ?? "";
    }

    /// <summary>The fields in a range, in document order.</summary>
    public class Fields : ComObject, IEnumerable
    {
        private readonly Document d;
        private readonly List<FieldData> list;
        internal Fields(Document d, List<FieldData> l) { this.d = d; list = l.OrderBy(f => f.Span.Start).ToList(); }

        public int Count => list.Count;
        public Field this[int index] => new Field(d, list[index - 1]);

        /// <summary>Puts a field in place of the range: code " KEYWORD Text \* MERGEFORMAT " (Type wdFieldEmpty: Text alone), then updates it.</summary>
        public Field Add(Range Range, ref object Type, ref object Text, ref object PreserveFormatting)
        {
            var type = Type == null || Type is System.Reflection.Missing ? WdFieldType.wdFieldEmpty : (WdFieldType)Convert.ToInt32(Type);
            string text = Text == null || Text is System.Reflection.Missing ? "" : Convert.ToString(Text);
            bool preserve = PreserveFormatting == null || PreserveFormatting is System.Reflection.Missing || Convert.ToBoolean(PreserveFormatting);
            string kw = type == WdFieldType.wdFieldRef ? "REF" : type == WdFieldType.wdFieldDocVariable ? "DOCVARIABLE" : "";
            string code = " " + (kw + " " + text).Trim() + " " + (preserve ? "\\* MERGEFORMAT " : "");
            int s = Range.Start;
            Range.Doc.Replace(s, Range.End, "");
            var f = new FieldData { Span = new Span { Start = s, End = s }, Code = code };
            Range.Doc.FieldList.Add(f);
            var field = new Field(Range.Doc, f);
            field.Update();
            return field;
        }

        public IEnumerator GetEnumerator() => list.Select(f => new Field(d, f)).ToList().GetEnumerator();
    }

    public class Field : ComObject
    {
        private readonly Document d;
        internal readonly FieldData Data;
        internal Field(Document d, FieldData f) { this.d = d; Data = f; }

        private FieldData Live => Data.Span.Deleted ? throw new InvalidOperationException("The field has been deleted.") : Data;
        public Range Code => new Range(d, Live.Span.Start, Live.Span.Start, Data);
        public Range Result => new Range(d, Live.Span.Start, Live.Span.End);
        /// <summary>1-based position among all fields of the document.</summary>
        public int Index => d.FieldList.Where(f => f.Span.Start < Live.Span.Start || f.Span.Start == Data.Span.Start && d.FieldList.IndexOf(f) < d.FieldList.IndexOf(Data)).Count() + 1;
        public WdFieldType Type => Live.Type;

        /// <summary>Recomputes the result: a DOCVARIABLE shows the variable's value, a REF the bookmark's text; other fields keep theirs.</summary>
        public bool Update()
        {
            string result;
            switch (Live.Type)
            {
                case WdFieldType.wdFieldDocVariable:
                    result = d.Variable(Data.Argument) ?? "Error! No document variable supplied.";
                    break;
                case WdFieldType.wdFieldRef:
                    result = Data.Argument == "" ? "Error! No bookmark name given."
                        : d.BookmarkList.TryGetValue(Data.Argument, out var b) ? d.Text.Substring(b.Start, b.End - b.Start) : "Error! Reference source not found.";
                    break;
                // Fields other than DOCVARIABLE and REF keep their old result here, whereas Word
                // recomputes fields such as DATE or PAGE on Update.
                default: return true;
            }
            int s = Data.Span.Start;
            d.Replace(s, Data.Span.End, result);
            Data.Span.Start = s; Data.Span.End = s + result.Length;
            return true;
        }

        /// <summary>Replaces the field by its result text.</summary>
        public void Unlink() { d.FieldList.Remove(Live); Data.Span.Deleted = true; }
        public void Delete() { int s = Live.Span.Start, e = Data.Span.End; d.FieldList.Remove(Data); Data.Span.Deleted = true; d.Replace(s, e, ""); }
    }

    public class Variables : ComObject, IEnumerable
    {
        private readonly Document d;
        internal Variables(Document d) { this.d = d; }
        public int Count => d.VariableList.Count;
        public Variable this[object index] => index is string n
            ? (d.Variable(n) != null ? new Variable(d, d.VariableList.First(v => v.Key.Equals(n, StringComparison.OrdinalIgnoreCase)).Key) : throw new ArgumentException("No variable " + n))
            : new Variable(d, d.VariableList[Convert.ToInt32(index) - 1].Key);
        public Variable Add(string Name, ref object Value)
        {
            if (d.Variable(Name) != null) throw new InvalidOperationException("The variable " + Name + " exists already.");
            d.VariableList.Add(new KeyValuePair<string, string>(Name, Value == null || Value is System.Reflection.Missing ? "" : Convert.ToString(Value)));
            return new Variable(d, Name);
        }
        public IEnumerator GetEnumerator() => d.VariableList.Select(v => new Variable(d, v.Key)).ToList().GetEnumerator();
    }

    public class Variable : ComObject
    {
        private readonly Document d;
        internal Variable(Document d, string name) { this.d = d; Name = name; }
        public string Name { get; }
        public int Index => d.VariableList.FindIndex(v => v.Key == Name) + 1;
        public string Value
        {
            get => d.Variable(Name) ?? throw new InvalidOperationException("The variable has been deleted.");
            set { int i = Index - 1; if (i < 0) throw new InvalidOperationException("The variable has been deleted."); d.VariableList[i] = new KeyValuePair<string, string>(Name, value ?? ""); }
        }
        public void Delete() => d.VariableList.RemoveAll(v => v.Key == Name);
    }

    /// <summary>A picture in the text: one U+FFFC character at Span.Start.</summary>
    public class InlineShape : ComObject
    {
        internal readonly Document Doc;
        internal readonly Span Span;
        internal ClipItem Picture;
        internal InlineShape(Document d, int pos) { Doc = d; Span = new Span { Start = pos, End = pos + 1 }; }

        public string AlternativeText { get; set; } = "";
        public float Width { get; set; }
        public float Height { get; set; }
        public Range Range => new Range(Doc, Span.Start, Span.End);
        public void Select() => Doc.App.StandInSelect(this);
        public void Delete()
        {
            if (Span.Deleted) throw new InvalidOperationException("The shape has been deleted.");
            Doc.Replace(Span.Start, Span.End, "");
        }
    }

    public class InlineShapes : ComList<InlineShape>
    {
        internal InlineShapes(List<InlineShape> l) : base(l) { }
    }

    /// <summary>A floating picture anchored at a text position.</summary>
    public class Shape : ComObject
    {
        internal readonly Document Doc;
        internal readonly Span Anchor_;
        internal ClipItem Picture;
        internal Shape(Document d, int anchor) { Doc = d; Anchor_ = new Span { Start = anchor, End = anchor }; }

        public string AlternativeText { get; set; } = "";
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoTrue;
        public int ZOrderPosition => Doc.ShapeList.IndexOf(this) + 1;
        /// <summary>The paragraph the shape is anchored to.</summary>
        public Range Anchor => new Range(Doc, Anchor_.Start, Anchor_.Start).Paragraphs.First.Range;
        /// <summary>
        /// The Replace argument is ignored and the shape always becomes the selection, whereas
        /// Word, given False, adds the shape to the current selection.
        /// </summary>
        public void Select(ref object Replace) => Doc.App.StandInSelect(this);
        public void Delete() => Doc.ShapeList.Remove(this);
    }

    public class Shapes : ComList<Shape>
    {
        internal Shapes(List<Shape> l) : base(l) { }
    }

    public class ShapeRange : ComList<Shape>
    {
        internal ShapeRange(List<Shape> l) : base(l) { }
    }
}
