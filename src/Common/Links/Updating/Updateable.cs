/*
 * Represents one Excel-linked object in a PowerPoint slide or Word document, or a message row with
 * Type None. Each kind of object has its own constructor, which reads the link id from where that
 * kind stores it and records a location and a TargetPriority string. Update checks the link and
 * dispatches by Type to a PowerPoint or Word routine that exports the Excel source again through
 * an ExportController. It ends in Finish, which sets the status and reports to the owning
 * UpdateablesList and to an optional ProgressForm. HighlightLink selects the object, and
 * RelocateLink, RevertLink and UpdateAlternativeTextToLinkId change the link and write it back
 * into the document.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using IxreLio.Common.Errors;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.UI;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using IxreLio.PowerPoint.Selection;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using IxreLio.Word.Shapes;
using PP = Microsoft.Office.Interop.PowerPoint;
using WD = Microsoft.Office.Interop.Word;
using XL = Microsoft.Office.Interop.Excel;

namespace IxreLio.Common.Links.Updating
{
    /// <summary>
    /// A linked object in a PowerPoint presentation or Word document (picture, chart, hyperlinked text or field),
    /// or a message row of an update
    /// </summary>
    internal class Updateable
    {
        /// <summary>
        /// Set by SetParent; Report forwards each status change to it, and without a parent only
        /// the progress form is told.
        /// </summary>
        private UpdateablesList Parent;
        /// <summary>
        /// Replaced on each Update call; it is null when Update gets no form, and then no text is
        /// shown.
        /// </summary>
        private ProgressForm Progress;
        /// <summary>
        /// Locates PowerPoint objects (slide, shape and text position); it stays null for Word
        /// objects.
        /// </summary>
        private PPItem Item;
        /// <summary>
        /// AllHyperlinks is used only for PPText, to find and measure the hyperlink again; Field is
        /// used only for WordField, to find its fields again.
        /// </summary>
        private HyperlinkList AllHyperlinks;
        private FieldWithMetadata Field;

        public ExcelLinkList Link { get; private set; }
        public ObjectType Type { get; private set; } = ObjectType.None;
        public StatusUpdateType Status { get; private set; } = StatusUpdateType.None;
        public ErrorType ErrorType { get; private set; } = ErrorType.None;
        /// <summary>
        /// True once Update has found a valid link, even if the export then fails; false when the
        /// link is missing or invalid.
        /// </summary>
        public bool WasUpdatedAndIsLinked { get; private set; }
        public string Message { get; private set; }
        public bool IsInfo { get; private set; }
        public int Index { get; private set; }
        /// <summary>
        /// Text key built by each constructor from the object's position; its format differs per
        /// kind, as each constructor shows.
        /// </summary>
        public string TargetPriority { get; private set; } = "";
        public int PrettyPriority { get; private set; }
        public string Name { get; private set; }
        public StableHyperlink Hyperlink { get; private set; }
        public string WDRangeText { get; private set; }

        // Word location: a shape is found by its index in Range(WDRangeStart, WDRangeEnd).ShapeRange, an inline shape
        // by its index in Range(WDShapeCollectionRangeStart, WDShapeCollectionRangeEnd).InlineShapes, else by its alternative text
        public int WDShapeIndex { get; private set; }
        public int WDRangeStart { get; private set; }
        public int WDRangeEnd { get; private set; }
        public int WDInlineShapeIndex { get; private set; }
        public int WDShapeCollectionRangeStart { get; private set; }
        public int WDShapeCollectionRangeEnd { get; private set; }
        public string WDShapeAlternativeText { get; private set; }
        public string DocumentName { get; private set; }

        public bool HasSource => Link != null && Link.HasSources;
        public bool HasValidLinks => Link != null && Link.IsValid;
        private bool IsChart => Type == ObjectType.PPChart || Type == ObjectType.WordInlineChart || Type == ObjectType.WordShapeChart;
        private bool IsText => Type == ObjectType.PPText || Type == ObjectType.WordField;
        private bool IsInline => Type == ObjectType.WordInlineChart || Type == ObjectType.WordInlineImage;

        /// <summary>
        /// "Chart" for the three chart types, "Text" for PowerPoint text and Word fields, "Image"
        /// for the rest and an empty string for message rows; TypeImage follows the same split.
        /// </summary>
        public string TypeString => Type == ObjectType.None ? "" : IsChart ? "Chart" : IsText ? "Text" : "Image";
        public Bitmap TypeImage => Type == ObjectType.None ? null : IsChart ? VVImages.ChartIcon : IsText ? VVImages.CellIcon : VVImages.RangeIcon;

        public string LinkStatusString
        {
            get
            {
                // The checks run in order and the first failure wins: for a link to an open file
                // with duplicate sources, the duplicates are reported even if its first source is
                // also invalid.
                if (!HasValidLinks) return "No valid link";
                if (!Link.FileIsOpen) return $"Source file {Link.Filename} is not open";
                if (Link.HasDuplicates) return "More than one source found";
                if (!Link.FirstSourceIsValid) return "Source is not valid";
                return "Linked";
            }
        }
        /// <summary>
        /// The success icon needs CanUpdate, which Update also checks before exporting.
        /// </summary>
        public Bitmap LinkStatusImage => HasValidLinks && Link.CanUpdate ? VVImages.SuccessIcon : VVImages.ErrorIcon;

        internal Updateable() { }

        /// <summary>
        /// A picture (range or chart) on a slide; its link is in the shape tag
        /// </summary>
        internal Updateable(PPItem item)
        {
            Item = item;
            Link = ReadLink(item.LinkID);
            // Only a Chart link gives PPChart; a missing link or any other link type gives
            // PPImage.
            Type = Link?.Type == LinkType.Chart ? ObjectType.PPChart : ObjectType.PPImage;
            Name = item.ShapeName;
            DocumentName = item.PresentationName;
            // Example: slide id 256 and shape id 4 give "256_4_0".
            TargetPriority = $"{item.SlideID}_{item.ShapeID}_0";
        }

        /// <summary>
        /// A hyperlinked text on a slide; its link is in the hyperlink's screen tip
        /// </summary>
        internal Updateable(StableHyperlink h, PP.Slide slide, HyperlinkList allLinks)
        {
            Hyperlink = h;
            Item = h.Source;
            AllHyperlinks = allLinks;
            Link = ReadLink(h.ScreenTip);
            Type = ObjectType.PPText;
            Name = h.Text;
            DocumentName = Item?.PresentationName;
            // Prefers the slide's index, then the item's slide id, then 0; slide index 3, shape id
            // 7 and text start 12 give "3_7_12".
            TargetPriority = $"{slide?.SlideIndex ?? Item?.SlideID ?? 0}_{Item?.ShapeID ?? 0}_{Item?.TextStart ?? 0}";
        }

        /// <summary>
        /// A linked text in Word: a DOCVARIABLE field whose link is in the code of its REF field
        /// </summary>
        internal Updateable(WD.Field f, FieldWithMetadata m)
        {
            Field = m;
            Type = ObjectType.WordField;
            DocumentName = m.DocumentName;
            Link = ReadLink(m.LinkId);
            // If the result can't be read, WDRangeText and Name stay null and the range stays
            // 0..0, which gives the key "0_0".
            WD.Range r = null;
            try
            {
                r = f?.Result;
                WDRangeText = r?.Text;
                WDRangeStart = r?.Start ?? 0;
                WDRangeEnd = r?.End ?? 0;
            }
            catch
            {
                // the field result can't be read
            }
            finally
            {
                if (r != null) Marshal.ReleaseComObject(r);
            }
            Name = WDRangeText;
            TargetPriority = $"{WDRangeStart}_0";
        }

        /// <summary>
        /// A picture in Word (inline shape or shape) whose link is in its alternative text, at index in the range start..end
        /// </summary>
        internal Updateable(object shape, bool inline, int index, int start, int end, string documentName)
        {
            // Late bound because AlternativeText exists on both WD.InlineShape and WD.Shape, and
            // the object may be either.
            dynamic s = shape;
            DocumentName = documentName;
            WDShapeAlternativeText = s.AlternativeText;
            Link = ReadLink(WDShapeAlternativeText);
            bool chart = Link?.Type == LinkType.Chart;
            int position = start;
            WD.Range r = null;
            try
            {
                // The position in the key is the inline shape's own range start or the floating
                // shape's anchor start; the given range start is kept if reading it fails.
                r = inline ? ((WD.InlineShape)shape).Range : ((WD.Shape)shape).Anchor;
                position = r?.Start ?? start;
            }
            catch
            {
                // position unknown, keep the range start
            }
            finally
            {
                if (r != null) Marshal.ReleaseComObject(r);
            }
            // Inline shapes fill the InlineShapes fields and floating shapes the ShapeRange
            // fields, matching the location fields described above; the other set stays 0.
            if (inline)
            {
                WDInlineShapeIndex = index;
                WDShapeCollectionRangeStart = start;
                WDShapeCollectionRangeEnd = end;
                Type = chart ? ObjectType.WordInlineChart : ObjectType.WordInlineImage;
            }
            else
            {
                WDShapeIndex = index;
                WDRangeStart = start;
                WDRangeEnd = end;
                Type = chart ? ObjectType.WordShapeChart : ObjectType.WordShapeImage;
            }
            // For example, a chart at index 3 gets the Name "Chart 3", and at position 120 the key
            // "120_3".
            Name = $"{TypeString} {index}";
            TargetPriority = $"{position}_{index}";
        }

        private static ExcelLinkList ReadLink(string linkId)
        {
            // A null or empty id gives no link, so HasValidLinks is false and Update ends with "No
            // valid link found.".
            return string.IsNullOrEmpty(linkId) ? null : new ExcelLinkList(linkId);
        }

        internal void SetPrettyPriority(int p)
        {
            PrettyPriority = p;
        }

        internal void SetParent(UpdateablesList parent, int index)
        {
            Parent = parent;
            Index = index;
        }

        /// <summary>
        /// Unlike SetSuccess, this does not report to the parent or the progress form.
        /// </summary>
        internal void SetMessage(string text, bool success, bool info)
        {
            Message = text;
            Status = success ? StatusUpdateType.Success : StatusUpdateType.Error;
            IsInfo = info;
        }

        internal void SetFailure()
        {
            Status = StatusUpdateType.Error;
        }

        /// <summary>
        /// Reports without moving the bar; passing report false skips reporting.
        /// </summary>
        internal void SetSuccess(bool success, bool report = true)
        {
            Status = success ? StatusUpdateType.Success : StatusUpdateType.Error;
            if (report)
            {
                Report(false);
            }
        }

        /// <summary>
        /// isError can only set Error; passing false leaves an earlier Error in place.
        /// </summary>
        internal void ReportStatusUpdate(string message, bool moveStatusBar, bool isError)
        {
            Message = message;
            if (isError)
            {
                Status = StatusUpdateType.Error;
            }
            Report(moveStatusBar);
        }

        /// <summary>
        /// Each known update is informational: it moves no bar and sets no error, and values
        /// without a case are ignored.
        /// </summary>
        internal void ReportKnownStatusUpdate(KnownStatusUpdates s)
        {
            switch (s)
            {
                case KnownStatusUpdates.PreparingImageCopy:
                    ReportStatusUpdate("Preparing the image copy...", false, false);
                    break;
                case KnownStatusUpdates.ImageCopy:
                    ReportStatusUpdate("Copying the image from Excel...", false, false);
                    break;
                case KnownStatusUpdates.BeforeImagePaste:
                    ReportStatusUpdate("Pasting the image...", false, false);
                    break;
                case KnownStatusUpdates.CopyingLayout:
                    ReportStatusUpdate("Copying the layout of the previous image...", false, false);
                    break;
            }
        }

        private void Report(bool moveStatusBar)
        {
            // The list is told first; the progress form only gets non-empty messages, so an empty
            // one keeps its previous text.
            Parent?.Report(moveStatusBar);
            if (!string.IsNullOrEmpty(Message))
            {
                Progress?.SetText(Message);
            }
        }

        /// <summary>
        /// Copies the source from Excel again into the object
        /// </summary>
        internal void Update(bool fromReconnect, ProgressForm p = null)
        {
            Progress = p;
            // Reset first, so an early return reports the object as not updated.
            WasUpdatedAndIsLinked = false;
            try
            {
                if (!HasValidLinks)
                {
                    Finish(false, "No valid link found.");
                    return;
                }
                WasUpdatedAndIsLinked = true;
                if (fromReconnect)
                {
                    // Refreshed before the checks below, so that after a reconnection HasSource
                    // and CanUpdate see the new state.
                    Link.Refresh();
                }
                if (!HasSource)
                {
                    Finish(false, $"{TypeString} {Name}: the source was not found, please open {Link.Filename} in Excel.");
                    return;
                }
                if (!Link.CanUpdate)
                {
                    // Each failed check calls Finish with its own message and returns; this one
                    // reuses LinkStatusString, for example "Chart Sales: Source is not valid.".
                    Finish(false, $"{TypeString} {Name}: {LinkStatusString}.");
                    return;
                }

                ExportController c = new ExportController(this);
                // Cleared so that an Error left from an earlier run can't fail this one.
                Status = StatusUpdateType.None;
                bool ok;
                switch (Type)
                {
                    case ObjectType.PPImage:
                    case ObjectType.PPChart:
                        ok = UpdatePowerPointPicture(c);
                        break;
                    case ObjectType.PPText:
                        ok = UpdatePowerPointText(c);
                        break;
                    case ObjectType.WordField:
                        ok = UpdateWordField(c);
                        break;
                    // The default case covers the four Word picture types.
                    default:
                        ok = UpdateWordPicture(c);
                        break;
                }
                // A true result still fails if this object was marked Error while the export ran,
                // for example through ReportStatusUpdate with isError.
                ok = ok && Status != StatusUpdateType.Error;
                // The export's notifications, joined with spaces, replace the generic text;
                // GetSourceText adds one when the cell is empty.
                string error = c.Notifications.Count > 0 ? string.Join(" ", c.Notifications) : "the update failed.";
                Finish(ok, ok ? $"{TypeString} {Name} updated from {Link.Location}." : $"{TypeString} {Name}: {error}");
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into a failed result, so the object still
                // gets a status and a message.
                ErrorLogger.LogError(e, MethodSource.Library, false, "Update");
                Finish(false, $"{TypeString} {Name}: the update failed.");
            }
        }

        private void Finish(bool success, string message)
        {
            // Each exit path of Update ends here; reporting with moveStatusBar true lets the list
            // advance the progress for this object.
            Status = success ? StatusUpdateType.Success : StatusUpdateType.Error;
            ErrorType = success ? ErrorType.NoError : ErrorType.UpdateError;
            Message = message;
            Report(true);
        }

        private bool UpdatePowerPointPicture(ExportController c)
        {
            PP.Slide slide = PPUtil.GetSlide(Item);
            PP.Shape previous = PPUtil.GetShape(Item);
            try
            {
                // Both the slide and the shape being replaced must still exist; otherwise the
                // update fails before any Excel call.
                if (slide == null || previous == null)
                {
                    return false;
                }
                // Chart links export the Excel chart shape and all other links the source range;
                // in both cases the existing picture is handed to the export along with the new
                // source.
                if (Link.Type == LinkType.Chart)
                {
                    XL.Shape chart = Link.Source.GetShape();
                    try
                    {
                        return chart != null && c.ExportChart(chart, slide, Link, previous);
                    }
                    finally
                    {
                        if (chart != null) Marshal.ReleaseComObject(chart);
                    }
                }
                XL.Range r = Link.Source.GetRange();
                try
                {
                    return r != null && c.ExportRange(slide, r, Link, true, previous);
                }
                finally
                {
                    if (r != null) Marshal.ReleaseComObject(r);
                }
            }
            finally
            {
                if (previous != null) Marshal.ReleaseComObject(previous);
                if (slide != null) Marshal.ReleaseComObject(slide);
            }
        }

        private bool UpdateWordPicture(ExportController c)
        {
            // IsInline decides which one of the two lookups is made; the export target is then the
            // inline shape's range or the floating shape's anchor.
            WD.InlineShape previousInline = IsInline ? WordUtil.GetInlineShape(this) : null;
            WD.Shape previous = IsInline ? null : WordUtil.GetShape(this);
            WD.Range target = null;
            try
            {
                if (previousInline == null && previous == null)
                {
                    return false;
                }
                target = previousInline != null ? previousInline.Range : previous.Anchor;
                if (Link.Type == LinkType.Chart)
                {
                    XL.Shape chart = Link.Source.GetShape();
                    try
                    {
                        return chart != null && c.ExportChart(chart, target, Link, previousInline, previous);
                    }
                    finally
                    {
                        if (chart != null) Marshal.ReleaseComObject(chart);
                    }
                }
                XL.Range r = Link.Source.GetRange();
                try
                {
                    return r != null && c.ExportRange(target, r, Link, true, previousInline, previous);
                }
                finally
                {
                    if (r != null) Marshal.ReleaseComObject(r);
                }
            }
            finally
            {
                if (target != null) Marshal.ReleaseComObject(target);
                if (previousInline != null) Marshal.ReleaseComObject(previousInline);
                if (previous != null) Marshal.ReleaseComObject(previous);
            }
        }

        private string GetSourceText(ExportController c)
        {
            string text = Link.Source.GetText();
            if (string.IsNullOrEmpty(text))
            {
                // Records why the text update fails, so that Update's message carries this error
                // instead of the generic one.
                c.Notifications.AddKnownError(KnownError.EmptyCellValueForTextExport);
            }
            return text;
        }

        private bool UpdatePowerPointText(ExportController c)
        {
            string text = GetSourceText(c);
            if (string.IsNullOrEmpty(text) || Item == null)
            {
                return false;
            }
            // Finds the hyperlink's current text position again among all hyperlinks of the slide
            // before Item's text range is read.
            Hyperlink.FetchCurrentTextLocation(Hyperlink.Text, AllHyperlinks);
            PP.TextRange r = PPUtil.GetTextRange(Item), shapeText = null, newText = null;
            PP.Hyperlink h = null;
            try
            {
                if (r == null)
                {
                    return false;
                }
                int start = Item.TextStart;
                // The new text can differ in length, so its characters are read again from the
                // shape's whole text at the old start with the new length; start 12 and text
                // "1,234" take 5 characters from position 12.
                r.Text = text;
                shapeText = PPUtil.GetTextRangeOfShape(Item);
                newText = PPUtil.GetCharacters(shapeText, start, text.Length);
                h = newText == null ? null : PPUtil.GetHyperlink(newText);
                // Without a hyperlink on the new text the link id can't be stored, so the update
                // fails.
                if (h == null)
                {
                    return false;
                }
                h.SubAddress = "-1,-1,FIRST";
                // The link id is written back into the hyperlink, and then Item and the slide's
                // hyperlink list take the new position and end.
                ExportIDController.AddLinkIdToPpHyperlink(h, Link);
                Item.FetchDetailsFromTextRange(newText);
                try
                {
                    AllHyperlinks?.UpdateTextEndForHyperlink(Item, Item.TextEnd);
                }
                catch
                {
                    // the hyperlink is not in the slide's list
                }
                Name = text;
                return true;
            }
            finally
            {
                if (h != null) Marshal.ReleaseComObject(h);
                if (newText != null) Marshal.ReleaseComObject(newText);
                if (shapeText != null) Marshal.ReleaseComObject(shapeText);
                if (r != null) Marshal.ReleaseComObject(r);
            }
        }

        private bool UpdateWordField(ExportController c)
        {
            string text = GetSourceText(c);
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            WD.Document d = WordUtil.GetDocument(DocumentName);
            WD.Variable v = null;
            WD.Field f = null;
            WD.Range r = null;
            try
            {
                // AddLinkVariable returns the variable named after the link, and it gets the
                // source text as its value.
                v = d == null ? null : ExportController.AddLinkVariable(d, Link.Name);
                if (v == null)
                {
                    return false;
                }
                v.Value = text;
                f = WordUtil.GetFieldVariableAtIndex(Field);
                // Updating the DOCVARIABLE field makes its result show the new variable value.
                f?.Update();
                r = f?.Result;
                // If the field or its result can't be found, the source text is kept as the shown
                // text.
                WDRangeText = r?.Text ?? text;
                Name = WDRangeText;
                return true;
            }
            finally
            {
                if (r != null) Marshal.ReleaseComObject(r);
                if (f != null) Marshal.ReleaseComObject(f);
                if (v != null) Marshal.ReleaseComObject(v);
                if (d != null) Marshal.ReleaseComObject(d);
            }
        }

        internal void GoToSource()
        {
            Link?.GoToSource(SourceType.Item, false);
        }

        /// <summary>
        /// Selects the object in the document
        /// </summary>
        internal void HighlightLink()
        {
            try
            {
                switch (Type)
                {
                    case ObjectType.PPImage:
                    case ObjectType.PPChart:
                    case ObjectType.PPText:
                        HighlightOnSlide();
                        break;
                    case ObjectType.WordField:
                        WD.Field f = WordUtil.GetFieldVariableAtIndex(Field);
                        WD.Range r = f?.Result;
                        r?.Select();
                        if (r != null) Marshal.ReleaseComObject(r);
                        if (f != null) Marshal.ReleaseComObject(f);
                        break;
                    case ObjectType.WordInlineChart:
                    case ObjectType.WordInlineImage:
                        WD.InlineShape i = WordUtil.GetInlineShape(this);
                        i?.Select();
                        if (i != null) Marshal.ReleaseComObject(i);
                        break;
                    case ObjectType.WordShapeChart:
                    case ObjectType.WordShapeImage:
                        WD.Shape s = WordUtil.GetShape(this);
                        // Word's Shape.Select takes an optional by-ref argument, which is passed
                        // as Missing.Value so that its default is used.
                        object missing = Missing.Value;
                        s?.Select(ref missing);
                        if (s != null) Marshal.ReleaseComObject(s);
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, "HighlightLink");
            }
        }

        private void HighlightOnSlide()
        {
            if (Item == null)
            {
                return;
            }
            // release tells whether this call owns the application reference; only then is it
            // released.
            PP._Application app = PPUtil.GetPowerPointApp(out bool release);
            PP.DocumentWindow w = null;
            PP.View v = null;
            try
            {
                w = app?.ActiveWindow;
                v = w?.View;
                // Goes to the slide first, then selects the text range for text links and the
                // shape for all others.
                v?.GotoSlide(Item.SlideID);
                if (Type == ObjectType.PPText)
                {
                    PP.TextRange t = PPUtil.GetTextRange(Item);
                    t?.Select();
                    if (t != null) Marshal.ReleaseComObject(t);
                    return;
                }
                PP.Shape s = PPUtil.GetShape(Item);
                s?.Select();
                if (s != null) Marshal.ReleaseComObject(s);
            }
            finally
            {
                if (v != null) Marshal.ReleaseComObject(v);
                if (w != null) Marshal.ReleaseComObject(w);
                if (app != null && release) Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Points the link at the target of d (a new range or chart, or the previous one on undo)
        /// </summary>
        internal bool RelocateLink(ReconnectLinkData d)
        {
            // False when there is no link; otherwise the result of Link.Relocate.
            return Link != null && Link.Relocate(d);
        }

        /// <summary>
        /// Restores the link as it was before the last reconnection (for links whose source was not open)
        /// </summary>
        internal bool RevertLink(ReconnectLinkData d)
        {
            // Also false when d or its UnlinkedLink is missing, and then nothing is reverted.
            return Link != null && d?.UnlinkedLink != null && Link.Revert(d.UnlinkedLink);
        }

        internal void Refresh()
        {
            Link?.Refresh();
        }

        /// <summary>
        /// Writes the link back to the object: shape tag, hyperlink screen tip, Word fields or alternative text
        /// </summary>
        internal void UpdateAlternativeTextToLinkId()
        {
            if (Link == null)
            {
                return;
            }
            try
            {
                // Each kind stores the link where its constructor reads it: the shape tag, the
                // hyperlink, the Word fields or the alternative text.
                switch (Type)
                {
                    case ObjectType.PPImage:
                    case ObjectType.PPChart:
                        PP.Shape s = PPUtil.GetShape(Item);
                        ExportIDController.AddTagToPpShape(s, Link);
                        if (s != null) Marshal.ReleaseComObject(s);
                        break;
                    case ObjectType.PPText:
                        PP.Hyperlink h = Hyperlink?.GetHyperlink();
                        if (h != null)
                        {
                            ExportIDController.AddLinkIdToPpHyperlink(h, Link);
                            Marshal.ReleaseComObject(h);
                        }
                        break;
                    case ObjectType.WordField:
                        UpdateWordFieldLink();
                        break;
                    case ObjectType.WordInlineChart:
                    case ObjectType.WordInlineImage:
                        WD.InlineShape i = WordUtil.GetInlineShape(this);
                        ExportIDController.AddTagToWordShapeOrInlineShape(Link, null, i);
                        if (i != null) Marshal.ReleaseComObject(i);
                        // The cached alternative text is kept in step with the document, because
                        // it is the last way of finding the shape.
                        WDShapeAlternativeText = Link.ToString();
                        break;
                    default:
                        WD.Shape ws = WordUtil.GetShape(this);
                        ExportIDController.AddTagToWordShapeOrInlineShape(Link, ws, null);
                        if (ws != null) Marshal.ReleaseComObject(ws);
                        WDShapeAlternativeText = Link.ToString();
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, "UpdateAlternativeTextToLinkId");
            }
        }

        private void UpdateWordFieldLink()
        {
            // A RefFieldIndex of 0 or less means there is no REF field to update.
            WD.Field refField = Field.RefFieldIndex > 0 ? WordUtil.GetRefFieldAtIndex(Field) : null;
            WD.Field varField = WordUtil.GetFieldVariableAtIndex(Field);
            WD.Range code = null;
            WD.Document d = WordUtil.GetDocument(DocumentName);
            WD.Variable v = null;
            try
            {
                if (refField != null)
                {
                    ExportIDController.AddLinkIdToWordField(refField, Link);
                }
                code = varField?.Code;
                if (code != null)
                {
                    // The DOCVARIABLE code is rewritten to the link's current name; for example,
                    // the name L1 gives " DOCVARIABLE L1 \* MERGEFORMAT ".
                    code.Text = $" DOCVARIABLE {Link.Name} \\* MERGEFORMAT ";
                }
                // Makes sure that a variable with that name exists for the rewritten field to
                // read; the reference is released at once.
                v = d == null ? null : ExportController.AddLinkVariable(d, Link.Name);
            }
            finally
            {
                if (v != null) Marshal.ReleaseComObject(v);
                if (d != null) Marshal.ReleaseComObject(d);
                if (code != null) Marshal.ReleaseComObject(code);
                if (varField != null) Marshal.ReleaseComObject(varField);
                if (refField != null) Marshal.ReleaseComObject(refField);
            }
        }
    }
}
