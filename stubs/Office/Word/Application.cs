// Stand-in for Microsoft.Office.Interop.Word: the application, documents, windows and the selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Word
{
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdFieldShading { wdFieldShadingNever = 0, wdFieldShadingAlways = 1, wdFieldShadingWhenSelected = 2 }
    public enum WdFieldType { wdFieldEmpty = -1, wdFieldRef = 3, wdFieldDocVariable = 64 }
    public enum WdInformation { wdActiveEndPageNumber = 3, wdNumberOfPagesInDocument = 4, wdWithInTable = 12, wdInFieldCode = 44, wdInFieldResult = 45 }
    public enum WdOLEPlacement { wdInLine = 0, wdFloatOverText = 1 }
    public enum WdPasteDataType { wdPasteText = 2, wdPasteMetafilePicture = 3, wdPasteBitmap = 4, wdPasteEnhancedMetafile = 9 }
    public enum WdSelectionType { wdNoSelection = 0, wdSelectionIP = 1, wdSelectionNormal = 2, wdSelectionInlineShape = 7, wdSelectionShape = 8 }
    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1, wdWindowStateMinimize = 2 }
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdParagraph = 4, wdStory = 6 }

    /// <summary>
    /// The Word application. Raises HostEvent "WindowSelectionChange" (Selection), "DocumentOpen" and "DocumentBeforeClose" (Document).
    /// Stand-in only: StandInSelect(start, end) or StandInSelect(Shape | InlineShape | Range) selects as a user does.
    /// </summary>
    public abstract class _Application : ComObject, IHostEventSource
    {
        public event Action<string, object> HostEvent;
        private Window activeWindow;
        protected _Application() { Documents = new Documents((Application)this); }

        public Documents Documents { get; }
        public Window ActiveWindow => activeWindow != null && Documents.List.Contains(activeWindow.Document) ? activeWindow : Documents.List.LastOrDefault()?.ActiveWindow;
        public Document ActiveDocument => ActiveWindow?.Document;
        public Selection Selection => ActiveWindow?.Selection;
        public bool ScreenUpdating { get; set; } = true;
        /// <summary>
        /// A fixed string in this stub, unlike Word, which reports the version that is installed.
        /// </summary>
        public string Version => "16.0";
        public string OperatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// Gives this assembly's version, not Word's build number as Word does.
        /// </summary>
        public string Build => typeof(_Application).Assembly.GetName().Version.ToString();
        public dynamic LanguageSettings { get; } = new LanguageSettings();

        /// <summary>Stand-in only: selects characters [start, end) of the active document and raises WindowSelectionChange.</summary>
        public void StandInSelect(int start, int end) => ActiveWindow?.SetSelection(ActiveDocument.Range(start, end), null);

        /// <summary>Stand-in only: selects a floating Shape, an InlineShape or a Range (in its document's window).</summary>
        public void StandInSelect(object target)
        {
            switch (target)
            {
                case Shape s: s.Doc.ActiveWindow.SetSelection(s.Doc.Range(s.Anchor_.Start, s.Anchor_.Start), s); break;
                case InlineShape i: i.Doc.ActiveWindow.SetSelection(i.Doc.Range(i.Span.Start, i.Span.End), null); break;
                case Range r: r.Doc.ActiveWindow.SetSelection(r.Doc.Range(r.Start, r.End), null); break;
                default: throw new ArgumentException("Cannot select " + target);
            }
        }

        /// <summary>Stand-in only: ends the application (closes its documents, leaves the running-object table).</summary>
        public void Quit()
        {
            foreach (var d in Documents.List.ToList()) d.Close();
            RunningApplications.Unregister("Word.Application");
        }

        internal void Raise(string name, object arg) => HostEvent?.Invoke(name, arg);
        internal void Activate(Window w) => activeWindow = w;
    }

    public class Application : _Application
    {
        public Application() { RunningApplications.Register("Word.Application", this); }
    }

    public class Documents : ComObject, IEnumerable
    {
        internal readonly List<Document> List = new List<Document>();
        private readonly Application app;
        private int untitled;
        internal Documents(Application app) { this.app = app; }

        public int Count => List.Count;
        public Document this[object index] => index is string s
            ? List.FirstOrDefault(d => string.Equals(d.Name, s, StringComparison.OrdinalIgnoreCase) || string.Equals(d.FullName, s, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("No document " + s)
            : List[Convert.ToInt32(index) - 1];

        /// <summary>
        /// ConfirmConversions, ReadOnly and AddToRecentFiles are ignored here, unlike Word, which
        /// can open the file read-only when asked.
        /// </summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null)
        {
            string file = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            var d = new Document(app, null);
            DocumentFile.Load(d, file);
            d.SetPath(file);
            Attach(d);
            app.Raise("DocumentOpen", d);
            return d;
        }

        /// <summary>
        /// Template and the other arguments are ignored here, unlike Word, which bases the new
        /// document on the given template.
        /// </summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var d = new Document(app, "Document" + ++untitled);
            Attach(d);
            return d;
        }

        private void Attach(Document d) { List.Add(d); app.Activate(d.ActiveWindow); }
        internal void Remove(Document d) => List.Remove(d);
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    /// <summary>The one window of a document; holds its view and selection.</summary>
    public class Window : ComObject
    {
        private static int nextHwnd = 0x2000;
        internal readonly Document Document;
        internal Range SelRange;
        internal Shape SelShape;

        internal Window(Document d) { Document = d; Hwnd = ++nextHwnd; View = new View(); }

        /// <summary>
        /// A counter in this stub, not an operating-system window handle as Word gives.
        /// </summary>
        public int Hwnd { get; }
        public View View { get; }
        public WdWindowState WindowState { get; set; } = WdWindowState.wdWindowStateMaximize;
        public Selection Selection => new Selection(this);
        public void Activate() => Document.App.Activate(this);

        internal void SetSelection(Range r, Shape shape)
        {
            SelRange = r;
            SelShape = shape;
            Activate();
            Document.App.Raise("WindowSelectionChange", Selection);
        }
    }

    public class View : ComObject
    {
        public WdFieldShading FieldShading { get; set; } = WdFieldShading.wdFieldShadingWhenSelected;
        public bool ShowFieldCodes { get; set; }
    }

    /// <summary>The current selection of a window; a new document's selection is the insertion point at its start.</summary>
    public class Selection : ComObject
    {
        private readonly Window w;
        internal Selection(Window w) { this.w = w; }
        private Range Current => w.SelRange ?? (w.SelRange = w.Document.Range(0, 0));

        public Range Range => w.Document.Range(Current.Start, Current.End);
        public WdSelectionType Type
        {
            get
            {
                if (w.SelShape != null && w.Document.ShapeList.Contains(w.SelShape)) return WdSelectionType.wdSelectionShape;
                var r = Current;
                if (r.End - r.Start == 1 && w.Document.InlineList.Any(i => i.Span.Start == r.Start)) return WdSelectionType.wdSelectionInlineShape;
                return r.Start == r.End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;
            }
        }
    }
}
