// Stand-in for Microsoft.Office.Interop.PowerPoint: the application, presentations, windows and the selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Models PowerPoint's application, presentations, layouts, windows and selection in memory.
    /// The application keeps its open presentations, and each presentation has one window that
    /// holds the viewed slide and the selection. Files are read and written through
    /// PresentationFile rather than in PowerPoint's own formats.
    /// </summary>
    public enum PpActionType { ppActionMixed = -2, ppActionNone = 0, ppActionHyperlink = 7 }
    public enum PpMouseActivation { ppMouseClick = 1, ppMouseOver = 2 }
    public enum PpPasteDataType { ppPasteDefault = 0, ppPasteBitmap = 1, ppPasteEnhancedMetafile = 2 }
    public enum PpSelectionType { ppSelectionNone = 0, ppSelectionSlides = 1, ppSelectionShapes = 2, ppSelectionText = 3 }
    public enum PpSlideLayout { ppLayoutTitle = 1, ppLayoutText = 2, ppLayoutTitleOnly = 11, ppLayoutBlank = 12 }
    public enum PpTabStopType { ppTabStopLeft = 1, ppTabStopCenter = 2, ppTabStopRight = 3, ppTabStopDecimal = 4 }
    public enum PpWindowState { ppWindowNormal = 1, ppWindowMinimized = 2, ppWindowMaximized = 3 }

    /// <summary>
    /// The PowerPoint application. Raises HostEvent "WindowSelectionChange" (Selection), "SlideSelectionChanged" (Slide),
    /// "PresentationOpen" and "PresentationClose" (Presentation).
    /// Stand-in only: StandInSelect(target) selects as a user does.
    /// </summary>
    public abstract class _Application : ComObject, IHostEventSource
    {
        public event Action<string, object> HostEvent;
        private DocumentWindow activeWindow;
        protected _Application() { Presentations = new Presentations(this); }

        public Presentations Presentations { get; }
        /// <summary>
        /// With no presentation open, this gives null, and so does ActivePresentation, where
        /// PowerPoint throws a COMException.
        /// </summary>
        public DocumentWindow ActiveWindow => activeWindow != null && Presentations.List.Contains(activeWindow.Presentation) ? activeWindow : Presentations.List.LastOrDefault()?.Window;
        public Presentation ActivePresentation => ActiveWindow?.Presentation;
        /// <summary>
        /// A fixed string here; PowerPoint reports its installed version.
        /// </summary>
        public string Version => "16.0";
        public string OperatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// This is the version of this assembly, not a PowerPoint build number.
        /// </summary>
        public string Build => typeof(_Application).Assembly.GetName().Version.ToString();
        public dynamic LanguageSettings { get; } = new LanguageSettings();

        /// <summary>Stand-in only: select as a user does. target: a Slide, Shape (a table cell's Shape selects that cell),
        /// ShapeRange, TextRange, or null (nothing). replace=false adds a shape to the shape selection. Raises the selection events.</summary>
        public void StandInSelect(object target, bool replace = true)
        {
            DocumentWindow w = target == null ? ActiveWindow : WindowOf(target);
            w?.SetSelection(target, replace);
        }

        /// <summary>Stand-in only: ends the application (closes its presentations, leaves the running-object table).</summary>
        public void Quit()
        {
            foreach (var p in Presentations.List.ToList()) p.Close();
            RunningApplications.Unregister("PowerPoint.Application");
        }

        internal void Raise(string name, object arg) => HostEvent?.Invoke(name, arg);
        internal void Activate(DocumentWindow w) => activeWindow = w;

        private static DocumentWindow WindowOf(object target)
        {
            switch (target)
            {
                case Slide s: return s.Pres.Window;
                case Shape sh: return sh.Slide.Pres.Window;
                case ShapeRange r: return r.Count > 0 ? r[1].Slide.Pres.Window : null;
                case TextRange t: return t.Body.Owner.Slide.Pres.Window;
                default: throw new ArgumentException("Cannot select " + target.GetType().Name);
            }
        }
    }

    public class Application : _Application
    {
        public Application() { RunningApplications.Register("PowerPoint.Application", this); }
    }

    public class Presentations : ComObject, IEnumerable
    {
        internal readonly List<Presentation> List = new List<Presentation>();
        private readonly _Application app;
        private int untitled;
        internal Presentations(_Application app) { this.app = app; }

        public int Count => List.Count;
        /// <summary>By 1-based number or by name / full name.</summary>
        public Presentation this[object index] => index is string s
            ? List.FirstOrDefault(p => string.Equals(p.Name, s, StringComparison.OrdinalIgnoreCase) || string.Equals(p.FullName, s, StringComparison.OrdinalIgnoreCase))
              ?? throw new ArgumentException("No presentation " + s)
            : List[Convert.ToInt32(index) - 1];

        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored here: the file is always read as JSON and
        /// always gets a window, unlike PowerPoint, which honours these arguments.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var p = new Presentation(app, null);
            PresentationFile.Load(p, FileName);
            p.SetPath(System.IO.Path.GetFullPath(FileName));
            Attach(p);
            app.Raise("PresentationOpen", p);
            return p;
        }

        /// <summary>
        /// WithWindow is ignored and no event is raised here, whereas PowerPoint raises
        /// NewPresentation.
        /// </summary>
        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var p = new Presentation(app, "Presentation" + ++untitled);
            Attach(p);
            return p;
        }

        private void Attach(Presentation p) { List.Add(p); app.Activate(p.Window); }
        internal void Remove(Presentation p) { List.Remove(p); }
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public abstract class _Presentation : ComObject
    {
        internal readonly _Application App;
        private string path, untitledName;
        internal int NextSlideId = 256;
        internal float SlideWidth = 960, SlideHeight = 540;

        protected _Presentation(_Application app, string untitledName)
        {
            App = app;
            this.untitledName = untitledName;
            Slides = new Slides((Presentation)this);
            SlideMaster = new Master((Presentation)this);
            Window = new DocumentWindow((Presentation)this);
        }

        public string Name => path == null ? untitledName : System.IO.Path.GetFileName(path);
        public string FullName => path ?? untitledName;
        public string Path => path == null ? "" : System.IO.Path.GetDirectoryName(path);
        public Slides Slides { get; }
        public Master SlideMaster { get; }
        public Tags Tags { get; } = new Tags();
        public dynamic CustomDocumentProperties { get; } = new DocumentProperties();
        internal DocumentWindow Window { get; }

        public void Save()
        {
            if (path == null) throw new InvalidOperationException("The presentation has not been saved yet; use SaveAs.");
            PresentationFile.Save((Presentation)this, path);
        }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored; the file is always written as JSON,
        /// whatever format is asked for.
        /// </summary>
        public void SaveAs(string FileName, object FileFormat = null, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoFalse)
        {
            PresentationFile.Save((Presentation)this, FileName);
            SetPath(System.IO.Path.GetFullPath(FileName));
        }

        public void Close()
        {
            App.Presentations.Remove((Presentation)this);
            App.Raise("PresentationClose", this);
        }

        internal void SetPath(string p) => path = p;
    }

    public class Presentation : _Presentation
    {
        internal Presentation(_Application app, string untitledName) : base(app, untitledName) { }
    }

    public class Master : ComObject
    {
        internal Master(Presentation p)
        {
            // The master always gets these four fixed layouts, whatever the file holds; a
            // PowerPoint master has the layouts of its design.
            CustomLayouts = new CustomLayouts();
            foreach (var (name, type) in new[] { ("Title Slide", PpSlideLayout.ppLayoutTitle), ("Title and Content", PpSlideLayout.ppLayoutText), ("Title Only", PpSlideLayout.ppLayoutTitleOnly), ("Blank", PpSlideLayout.ppLayoutBlank) })
                CustomLayouts.List.Add(new CustomLayout(p, name, type));
        }
        public CustomLayouts CustomLayouts { get; }
    }

    public class CustomLayouts : ComObject, IEnumerable
    {
        internal readonly List<CustomLayout> List = new List<CustomLayout>();
        public int Count => List.Count;
        public CustomLayout this[int index] => List[index - 1];
        internal CustomLayout Find(string name) => List.FirstOrDefault(l => l.Name == name) ?? List[List.Count - 1];
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class CustomLayout : ComObject
    {
        private readonly Presentation pres;
        internal CustomLayout(Presentation p, string name, PpSlideLayout layout) { pres = p; Name = name; Layout = layout; }
        public string Name { get; }
        internal PpSlideLayout Layout { get; }
        public float Width => pres.SlideWidth;
        public float Height => pres.SlideHeight;
    }

    /// <summary>The one window of a presentation; holds the viewed slide and the selection.</summary>
    public class DocumentWindow : ComObject
    {
        private static int nextHwnd = 0x1000;
        internal readonly Presentation Presentation;
        internal Slide ViewSlide;
        internal PpSelectionType SelType = PpSelectionType.ppSelectionNone;
        internal readonly List<Shape> SelShapes = new List<Shape>();
        internal TextRange SelText;

        /// <summary>
        /// HWND is a counter kept by this stub, not the handle of a real window.
        /// </summary>
        internal DocumentWindow(Presentation p) { Presentation = p; HWND = ++nextHwnd; }

        public int HWND { get; }
        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowMaximized;
        public Selection Selection => new Selection(this);
        public View View => new View(this);
        public void Activate() => Presentation.App.Activate(this);

        internal Slide CurrentSlide => ViewSlide != null && ViewSlide.Pres.Slides.List.Contains(ViewSlide) ? ViewSlide : Presentation.Slides.List.FirstOrDefault();

        internal void SetSelection(object target, bool replace, Slide before = null)
        {
            before = before ?? CurrentSlide;
            foreach (var c in SelShapes.Where(s => s.TableData != null).SelectMany(s => s.TableData.Cells.SelectMany(r => r))) c.Selected = false;
            if (replace || !(target is Shape) || SelType != PpSelectionType.ppSelectionShapes) SelShapes.Clear();
            SelText = null;
            switch (target)
            {
                case null: SelType = PpSelectionType.ppSelectionNone; break;
                case Slide s: SelType = PpSelectionType.ppSelectionSlides; ViewSlide = s; break;
                case ShapeRange r: SelType = PpSelectionType.ppSelectionShapes; SelShapes.AddRange(r.List); ViewSlide = r.List[0].Slide; break;
                case Shape sh:
                    SelType = PpSelectionType.ppSelectionShapes;
                    if (sh.Cell != null) sh.Cell.Selected = true;
                    SelShapes.Add(sh.Cell != null ? sh.Container : sh);
                    ViewSlide = sh.Slide;
                    break;
                case TextRange t:
                    SelType = PpSelectionType.ppSelectionText;
                    SelText = t;
                    var owner = t.Body.Owner;
                    if (owner.Cell != null) owner.Cell.Selected = true;
                    SelShapes.Add(owner.Cell != null || owner.Container != null ? owner.Container : owner);
                    ViewSlide = owner.Slide;
                    break;
            }
            Activate();
            var app = Presentation.App;
            if (CurrentSlide != before) app.Raise("SlideSelectionChanged", CurrentSlide);
            app.Raise("WindowSelectionChange", Selection);
        }

        internal void Forget(Shape s)
        {
            if (SelShapes.Remove(s) && SelShapes.Count == 0) SelType = ViewSlide != null ? PpSelectionType.ppSelectionSlides : PpSelectionType.ppSelectionNone;
            if (SelText != null && (SelText.Body.Owner == s || SelText.Body.Owner.Container == s)) { SelText = null; SelType = PpSelectionType.ppSelectionNone; }
        }
    }

    public class View : ComObject
    {
        private readonly DocumentWindow w;
        internal View(DocumentWindow w) { this.w = w; }
        public dynamic Slide => w.CurrentSlide;
        /// <summary>Shows the slide of that index; the selection becomes empty.</summary>
        public void GotoSlide(int Index)
        {
            var s = w.Presentation.Slides[Index];
            Slide before = w.CurrentSlide;
            w.ViewSlide = s;
            w.SetSelection(null, true, before);
        }
    }

    /// <summary>The current selection of a window (read live).</summary>
    public class Selection : ComObject
    {
        private readonly DocumentWindow w;
        internal Selection(DocumentWindow w) { this.w = w; }
        public PpSelectionType Type => w.SelType;
        /// <summary>
        /// Throws InvalidOperationException here, where PowerPoint throws a COMException.
        /// </summary>
        public ShapeRange ShapeRange => w.SelType == PpSelectionType.ppSelectionShapes || w.SelType == PpSelectionType.ppSelectionText
            ? new ShapeRange(w.SelShapes) : throw new InvalidOperationException("Nothing appropriate is currently selected.");
        public TextRange TextRange => w.SelText ?? throw new InvalidOperationException("Nothing appropriate is currently selected.");
    }
}
