// Stand-in for Microsoft.Office.Interop.PowerPoint: slides, shapes, tags, tables and pictures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Slides : ComObject, IEnumerable
    {
        internal readonly List<Slide> List = new List<Slide>();
        private readonly Presentation pres;
        internal Slides(Presentation p) { pres = p; }

        public int Count => List.Count;
        /// <summary>
        /// Only a 1-based number works here, whereas PowerPoint's Slides also accept a slide name.
        /// </summary>
        public Slide this[object index] => List[Convert.ToInt32(index) - 1];

        /// <summary>Inserts a slide at index with the layout's placeholders (title, and body for "Title and Content").</summary>
        public Slide AddSlide(int Index, CustomLayout pCustomLayout)
        {
            var s = Insert(Index, pCustomLayout, pres.NextSlideId);
            if (pCustomLayout.Layout != PpSlideLayout.ppLayoutBlank) s.Shapes.AddTitle();
            // Only ppLayoutText and ppLayoutTitle get a second placeholder; other layouts get just
            // a title, unlike PowerPoint, which adds each of the layout's placeholders.
            if (pCustomLayout.Layout == PpSlideLayout.ppLayoutText || pCustomLayout.Layout == PpSlideLayout.ppLayoutTitle)
            {
                var body = s.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, pres.SlideWidth * 0.07f, pres.SlideHeight * 0.3f, pres.SlideWidth * 0.86f, pres.SlideHeight * 0.6f);
                body.Placeholder = "body";
                body.Name = (pCustomLayout.Layout == PpSlideLayout.ppLayoutTitle ? "Subtitle " : "Content Placeholder ") + body.Id;
            }
            return s;
        }

        internal Slide Insert(int index, CustomLayout layout, int id)
        {
            var s = new Slide(pres, id, layout);
            pres.NextSlideId = Math.Max(pres.NextSlideId, id + 1);
            List.Insert(Math.Max(0, Math.Min(index - 1, List.Count)), s);
            s.Name = "Slide" + List.Count;
            return s;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public abstract class _Slide : ComObject
    {
        internal readonly Presentation Pres;
        internal int NextShapeId = 2;
        protected _Slide(Presentation p, int id, CustomLayout layout) { Pres = p; SlideID = id; CustomLayout = layout; Shapes = new Shapes((Slide)this); }

        public int SlideID { get; }
        public int SlideIndex => Pres.Slides.List.IndexOf((Slide)this) + 1;
        public int SlideNumber => SlideIndex;
        public string Name { get; set; }
        public Shapes Shapes { get; }
        public Tags Tags { get; } = new Tags();
        public CustomLayout CustomLayout { get; set; }
        /// <summary>Setting it gives the slide the master's layout of that kind (its shapes stay as they are).</summary>
        public PpSlideLayout Layout
        {
            get => CustomLayout.Layout;
            set => CustomLayout = Pres.SlideMaster.CustomLayouts.List.FirstOrDefault(l => l.Layout == value) ?? throw new ArgumentException("No layout " + value);
        }
        /// <summary>The hyperlinks in the text of all shapes (table cells and group items included), in shape order.</summary>
        public Hyperlinks Hyperlinks => new Hyperlinks(Shapes.List.SelectMany(s => s.AllBodies()).SelectMany(b => b.Links.OrderBy(l => l.Start).Select(l => Hyperlink.Of(b, l))).ToList());
        public void Select() => Pres.Window.SetSelection(this, true);
        internal Shape NewShape(string kind, string name, float left, float top, float width, float height)
        {
            int id = NextShapeId++;
            return new Shape((Slide)this, null, kind) { Id = id, Name = name + " " + (id - 1), Left = left, Top = top, Width = width, Height = height };
        }
    }

    public class Slide : _Slide
    {
        internal Slide(Presentation p, int id, CustomLayout layout) : base(p, id, layout) { }
    }

    public class Tags : ComObject
    {
        internal readonly List<KeyValuePair<string, string>> List = new List<KeyValuePair<string, string>>();
        public int Count => List.Count;
        /// <summary>The value of a tag; "" for a missing one.</summary>
        public string this[string Name] => List.FirstOrDefault(t => t.Key == Name.ToUpperInvariant()).Value ?? "";
        public void Add(string Name, string Value)
        {
            string key = Name.ToUpperInvariant();
            int i = List.FindIndex(t => t.Key == key);
            var kv = new KeyValuePair<string, string>(key, Value ?? "");
            if (i >= 0) List[i] = kv; else List.Add(kv);
        }
        public void Delete(string Name) => List.RemoveAll(t => t.Key == Name.ToUpperInvariant());
        public string Name(int Index) => List[Index - 1].Key;
        public string Value(int Index) => List[Index - 1].Value;
    }

    public class Shapes : ComObject, IEnumerable
    {
        internal readonly List<Shape> List = new List<Shape>();
        private readonly Slide slide;
        internal Shapes(Slide s) { slide = s; }

        public int Count => List.Count;
        /// <summary>By 1-based number or by name.</summary>
        public Shape this[object index] => index is string n ? List.FirstOrDefault(s => s.Name == n) ?? throw new ArgumentException("No shape " + n) : List[Convert.ToInt32(index) - 1];
        public MsoTriState HasTitle => TitleShape != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Shape Title => TitleShape ?? throw new InvalidOperationException("The slide has no title.");
        public Placeholders Placeholders => new Placeholders(List.Where(s => s.Placeholder != null).ToList());
        private Shape TitleShape => List.FirstOrDefault(s => s.Placeholder == "title");

        /// <summary>
        /// Orientation is ignored here, so vertical text is not recorded.
        /// </summary>
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
            => Add(slide.NewShape("text", "TextBox", Left, Top, Width, Height));

        public Shape AddTitle()
        {
            if (TitleShape != null) throw new InvalidOperationException("The slide already has a title.");
            var p = slide.Pres;
            var s = slide.NewShape("text", "Title", p.SlideWidth * 0.07f, p.SlideHeight * 0.05f, p.SlideWidth * 0.86f, p.SlideHeight * 0.2f);
            s.Placeholder = "title";
            List.Insert(0, s);
            return s;
        }

        /// <summary>Pastes what is on the stand-in clipboard as a picture, centred on the slide.</summary>
        public ShapeRange PasteSpecial(PpPasteDataType DataType = PpPasteDataType.ppPasteDefault, MsoTriState DisplayAsIcon = MsoTriState.msoFalse, string IconFileName = "", int IconIndex = 0, string IconLabel = "", MsoTriState Link = MsoTriState.msoFalse)
        {
            // DataType, the icon arguments and Link are ignored, so the result is always a picture
            // shape, whereas PowerPoint pastes text, an embedded object or a link as asked.
            var clip = Clipboard.ForPaste();
            float w = clip.Width > 0 ? (float)clip.Width : 200, h = clip.Height > 0 ? (float)clip.Height : 100;
            var s = slide.NewShape("picture", "Picture", (slide.Pres.SlideWidth - w) / 2, (slide.Pres.SlideHeight - h) / 2, w, h);
            s.Picture = new ClipItem { Kind = clip.Kind, Source = clip.Source, Text = clip.Text, Width = w, Height = h, Cells = clip.Cells.Select(r => r.ToList()).ToList() };
            return new ShapeRange(new List<Shape> { Add(s) });
        }

        internal Shape Add(Shape s) { List.Add(s); return s; }
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class ShapeRange : ComObject, IEnumerable
    {
        internal readonly List<Shape> List;
        internal ShapeRange(List<Shape> list) { List = list.ToList(); }
        public int Count => List.Count;
        public Shape this[object index] => index is string n ? List.First(s => s.Name == n) : List[Convert.ToInt32(index) - 1];
        public Tags Tags => List[0].Tags;
        public void Select(MsoTriState Replace = MsoTriState.msoTrue) => List[0].Slide.Pres.Window.SetSelection(this, Replace != MsoTriState.msoFalse);
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Placeholders : ComList<Shape>
    {
        internal Placeholders(List<Shape> l) : base(l) { }
    }

    public class GroupShapes : ComList<Shape>
    {
        internal GroupShapes(List<Shape> l) : base(l) { }
    }

    /// <summary>A shape: kind "text" (text box or text placeholder), "picture", "table" or "group"; a table cell's shape has Cell set.</summary>
    public class Shape : ComObject
    {
        internal readonly Slide Slide;
        internal readonly Shape Container;
        internal readonly string Kind;
        internal string Placeholder;
        internal Cell Cell;
        internal readonly TextBody Body;
        internal ClipItem Picture;
        internal Crop CropData;
        internal Table TableData;
        internal readonly List<Shape> Items = new List<Shape>();
        private float width, height;

        internal Shape(Slide slide, Shape container, string kind)
        {
            Slide = slide; Container = container; Kind = kind;
            if (kind == "text" || kind == "cell") Body = new TextBody(this);
        }

        public int Id { get; internal set; }
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get => width; set { if (CropData != null && width > 0) CropData.PictureWidth *= value / width; width = value; } }
        public float Height { get => height; set { if (CropData != null && height > 0) CropData.PictureHeight *= value / height; height = value; } }
        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;
        public string AlternativeText { get; set; } = "";
        public string Title { get; set; } = "";
        public Tags Tags { get; } = new Tags();

        /// <summary>Set by Delete: as in PowerPoint, the deleted shape's object no longer works.</summary>
        internal bool Deleted;
        public MsoShapeType Type => Deleted ? throw new InvalidOperationException("The shape has been deleted.") : Placeholder != null ? MsoShapeType.msoPlaceholder : ContainedType;
        internal MsoShapeType ContainedType => Kind == "picture" ? MsoShapeType.msoPicture : Kind == "table" ? MsoShapeType.msoTable : Kind == "group" ? MsoShapeType.msoGroup : MsoShapeType.msoTextBox;
        public MsoTriState HasTable => Kind == "table" ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public MsoTriState HasTextFrame => Body != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public TextFrame TextFrame => Body != null ? new TextFrame(this) : throw new InvalidOperationException("This shape has no text frame.");
        public Table Table => TableData ?? throw new InvalidOperationException("This shape has no table.");
        public GroupShapes GroupItems => Kind == "group" ? new GroupShapes(Items) : throw new InvalidOperationException("This shape is not a group.");
        public PlaceholderFormat PlaceholderFormat => Placeholder != null ? new PlaceholderFormat(this) : throw new InvalidOperationException("This shape is not a placeholder.");
        public PictureFormat PictureFormat => new PictureFormat(this);
        public int ZOrderPosition => Slide.Shapes.List.IndexOf(Container ?? this) + 1;

        public void Delete()
        {
            if (Container != null) throw new InvalidOperationException("A table cell or group item cannot be deleted alone.");
            Slide.Shapes.List.Remove(this);
            Deleted = true;
            Slide.Pres.Window.Forget(this);
        }

        public void Select(MsoTriState Replace = MsoTriState.msoTrue) => Slide.Pres.Window.SetSelection(this, Replace != MsoTriState.msoFalse);

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            var l = Slide.Shapes.List;
            int i = l.IndexOf(this);
            if (i < 0) return;
            l.RemoveAt(i);
            switch (ZOrderCmd)
            {
                case MsoZOrderCmd.msoBringToFront: l.Add(this); break;
                case MsoZOrderCmd.msoSendToBack: l.Insert(0, this); break;
                case MsoZOrderCmd.msoBringForward: l.Insert(Math.Min(i + 1, l.Count), this); break;
                default: l.Insert(Math.Max(i - 1, 0), this); break;
            }
        }

        internal IEnumerable<TextBody> AllBodies()
        {
            if (Body != null) yield return Body;
            if (TableData != null) foreach (var c in TableData.Cells.SelectMany(r => r)) yield return c.Shape.Body;
            foreach (var b in Items.SelectMany(s => s.AllBodies())) yield return b;
        }
    }

    public class PlaceholderFormat : ComObject
    {
        private readonly Shape s;
        internal PlaceholderFormat(Shape s) { this.s = s; }
        public MsoShapeType ContainedType => s.ContainedType;
    }

    /// <summary>Crop of a picture: CropLeft etc. are how far the picture reaches past the shape's edges.</summary>
    public class PictureFormat : ComObject
    {
        private readonly Shape s;
        internal PictureFormat(Shape s) { this.s = s; }
        public Crop Crop
        {
            get
            {
                if (s.Kind != "picture") throw new InvalidOperationException("This shape is not a picture.");
                var c = s.CropData ?? (s.CropData = new Crop { PictureWidth = s.Width, PictureHeight = s.Height });
                c.ShapeLeft = s.Left; c.ShapeTop = s.Top; c.ShapeWidth = s.Width; c.ShapeHeight = s.Height;
                return c;
            }
        }
        /// <summary>
        /// CropLeft and the other crops are read-only here; in PowerPoint they can be set to crop
        /// the picture.
        /// </summary>
        public float CropLeft => (Crop.PictureWidth - s.Width) / 2 - Crop.PictureOffsetX;
        public float CropRight => (Crop.PictureWidth - s.Width) / 2 + Crop.PictureOffsetX;
        public float CropTop => (Crop.PictureHeight - s.Height) / 2 - Crop.PictureOffsetY;
        public float CropBottom => (Crop.PictureHeight - s.Height) / 2 + Crop.PictureOffsetY;
    }

    public class Table : ComObject
    {
        internal readonly List<List<Cell>> Cells = new List<List<Cell>>();
        internal Table(Shape owner, int rows, int cols)
        {
            for (int r = 1; r <= rows; r++)
            {
                var row = new List<Cell>();
                for (int c = 1; c <= cols; c++)
                {
                    var sh = new Shape(owner.Slide, owner, "cell") { Name = owner.Name + " cell " + r + "," + c };
                    row.Add(sh.Cell = new Cell(sh));
                }
                Cells.Add(row);
            }
        }
        /// <summary>
        /// Enumerating Rows or Columns yields 1-based numbers here, not the Row and Column objects
        /// PowerPoint gives.
        /// </summary>
        public Rows Rows => new Rows(Cells.Count);
        public Columns Columns => new Columns(Cells.Count > 0 ? Cells[0].Count : 0);
        public Cell Cell(int Row, int Column) => Cells[Row - 1][Column - 1];
    }

    public class Cell : ComObject
    {
        internal Cell(Shape s) { Shape = s; }
        public Shape Shape { get; }
        public bool Selected { get; internal set; }
    }

    public class Rows : ComObject, IEnumerable
    {
        internal Rows(int n) { Count = n; }
        public int Count { get; }
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).GetEnumerator();
    }

    public class Columns : ComObject, IEnumerable
    {
        internal Columns(int n) { Count = n; }
        public int Count { get; }
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).GetEnumerator();
    }
}
