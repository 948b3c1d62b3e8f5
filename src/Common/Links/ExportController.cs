/*
 * Exports a selected Excel range or chart into a Word document or a PowerPoint slide, either as a
 * pasted metafile picture tagged with a link id or, for a single cell the user chooses to send as
 * text, as text held in a Word document variable or a PowerPoint hyperlink. The public PushRange
 * and ExportChart overloads turn the selection into an Excel range or chart shape, name it through
 * ExportIDController and build an ExcelLink. They then hand off to the host-aware ExportRange and
 * ExportChart methods, which copy the picture to the clipboard with retries and paste it through
 * PastePowerPointImage, PasteWordShape or PasteWordInlineShape. The Updateable instance is shared
 * state: the paste methods record success or failure on it, its Type picks the Word paste kind and
 * the resize branch, and its Status decides what the export methods return. Errors pile up in
 * Notifications and are shown only when ShowErrors is called, and most COM wrappers obtained along
 * the way are released in finally blocks.
 */
using AddinExpress.MSO;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Format;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using IxreLio.PowerPoint.Selection;
using IxreLio.Word.Shapes;
using Characters = Microsoft.Office.Interop.Word.Characters;
using Hyperlink = Microsoft.Office.Interop.PowerPoint.Hyperlink;
using Range = Microsoft.Office.Interop.Word.Range;
using Shape = Microsoft.Office.Interop.Excel.Shape;

namespace IxreLio.Common.Links
{
    internal partial class ExportController
    {
        /// <summary>
        /// Collects known errors raised during an export; nothing is shown until ShowErrors runs,
        /// so several failures from one run can be reported together.
        /// </summary>
        internal Notifications Notifications { get; set; } = new Notifications();

        /// <summary>
        /// Shared status object for the export: paste methods call SetSuccess or SetFailure on it,
        /// its Type chooses floating or inline Word pasting and the resize branch, and its Status
        /// decides the result of ExportRange and ExportChart.
        /// </summary>
        internal Updateable Updateable { get; set; } = new Updateable();

        internal ExportController()
        {
        }

        /// <summary>
        /// Lets the caller supply the Updateable that receives status reports, for example one tied
        /// to a link being refreshed; a fresh Notifications starts the run with no errors.
        /// </summary>
        internal ExportController(Updateable i)
        {
            Updateable = i;
            Notifications = new Notifications();
        }

        /// <summary>
        /// Shows the collected notifications only when at least one error was recorded; with a null
        /// Notifications it returns without doing anything.
        /// </summary>
        internal void ShowErrors()
        {
            if (Notifications == null)
            {
                return;
            }
            if (Notifications.HasError)
            {
                Notifications.Show();
            }
        }

        /// <summary>
        /// Inserts a Word field of the given type at r and returns it, or null if the document has
        /// no Fields collection or every attempt fails. The caller owns the returned Field and must
        /// release it; only the Fields collection is released here.
        /// </summary>
        internal static Field PasteField(Document d, Range r, WdFieldType type, string text = null)
        {
            // Counts calls to Fields.Add; the loop below stops after the fifth call or at the
            // first call that returns a field.
            int attempts = 0;
            Fields fields = null;
            Field field = null;
            Field result;
            try
            {
                fields = d.Fields;
                if (fields == null)
                {
                    result = null;
                    return result;
                }
                do
                {
                    try
                    {
                        // Fields.Add takes its arguments by ref as object, so the enum value and
                        // text are boxed into locals first.
                        object fieldType = type;
                        object fieldText = text;
                        // Missing.Value leaves the PreserveFormatting argument at Word's default.
                        object preserveFormatting = Missing.Value;
                        field = fields.Add(r, ref fieldType, ref fieldText, ref preserveFormatting);
                    }
                    catch
                    {
                        if (field != null)
                        {
                            Marshal.ReleaseComObject(field);
                        }
                        field = null;
                    }
                    // Example: if the first two calls throw and the third succeeds, attempts is 3
                    // and field is non-null, so the loop ends and the field is returned.
                    attempts++;
                }
                while (attempts < 5 && field == null);
                result = field;
            }
            finally
            {
                if (fields != null)
                {
                    Marshal.ReleaseComObject(fields);
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts the text of a single-cell export into Word as a document variable plus two
        /// fields at the start of wordRange: a REF field that carries the link id and a DOCVARIABLE
        /// field that shows the variable's value. Returns metadata holding both field indices, or
        /// null when the document or range is null, the variable cannot be obtained, or either
        /// field cannot be inserted.
        /// </summary>
        internal static FieldWithMetadata PushTextToWord(string text, Document document, Range wordRange, ExcelLink link)
        {
            if (document == null || wordRange == null)
            {
                return null;
            }
            // The application is held so that ScreenUpdating can be switched back on in finally,
            // whatever path the method takes.
            Microsoft.Office.Interop.Word.Application application = null;
            Variable variable = null;
            Field refField = null;
            Field variableField = null;
            Range range = null;
            FieldWithMetadata result;
            try
            {
                application = document.Application;
                if (application != null)
                {
                    application.ScreenUpdating = false;
                }
                // The link name serves both as the variable name and as the DOCVARIABLE field's
                // text, so that field displays the value stored in this variable.
                string name = link.Name;
                variable = AddLinkVariable(document, name);
                if (variable == null)
                {
                    result = null;
                }
                else
                {
                    // The text is stored in the variable before any field exists, so the
                    // DOCVARIABLE field shows it as soon as it is inserted.
                    variable.Value = text;
                    object direction = WdCollapseDirection.wdCollapseStart;
                    try
                    {
                        // Collapsing to the start makes the fields insert at a point instead of
                        // replacing the selected content; if Collapse throws, the range is used
                        // unchanged.
                        wordRange.Collapse(ref direction);
                    }
                    catch
                    {
                    }
                    // The REF field goes in first; if it cannot be added, the only change made so
                    // far is the variable.
                    refField = PasteField(document, wordRange, WdFieldType.wdFieldRef, null);
                    if (refField == null)
                    {
                        result = null;
                    }
                    else
                    {
                        // If the DOCVARIABLE field cannot be added, the REF field already inserted
                        // is deleted so no half-built pair is left in the document.
                        variableField = PasteField(document, wordRange, WdFieldType.wdFieldDocVariable, name);
                        if (variableField == null)
                        {
                            try
                            {
                                refField.Delete();
                            }
                            catch
                            {
                            }
                            result = null;
                        }
                        else
                        {
                            // The link id is stored on the REF field only, so the REF field is the
                            // one that identifies the link later.
                            ExportIDController.AddLinkIdToWordField(refField, link);
                            range = variableField.Result;
                            if (range != null)
                            {
                                direction = Missing.Value;
                                object missing = Missing.Value;
                                // Moves the end of the field's result range using Word's default
                                // unit and count before the range is released in finally.
                                range.MoveEnd(ref direction, ref missing);
                            }
                            // The result pairs the two field indices with the link and document
                            // names so both fields can be found again.
                            result = new FieldWithMetadata(refField.Index, variableField.Index, link.Name, document.Name, link.ToString());
                        }
                    }
                }
            }
            finally
            {
                if (variable != null)
                {
                    Marshal.ReleaseComObject(variable);
                }
                if (refField != null)
                {
                    Marshal.ReleaseComObject(refField);
                }
                if (variableField != null)
                {
                    Marshal.ReleaseComObject(variableField);
                }
                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                }
                if (application != null)
                {
                    // Screen updating is restored even when an earlier step failed, provided the
                    // application was obtained at the start.
                    application.ScreenUpdating = true;
                    Marshal.ReleaseComObject(application);
                }
            }
            return result;
        }

        /// <summary>
        /// Word entry point: forwards to PushRangeFromSelection with the Word host flag and null
        /// PowerPoint arguments.
        /// </summary>
        internal bool PushRange(Document document, Range range, dynamic selection)
        {
            return PushRangeFromSelection(ADXOfficeHostApp.ohaWord, document, range, null, null, selection);
        }

        /// <summary>
        /// PowerPoint entry point: forwards with the PowerPoint host flag and null Word document
        /// and range.
        /// </summary>
        internal bool PushRange(Microsoft.Office.Interop.PowerPoint._Application pp, Slide slide, dynamic selection)
        {
            return PushRangeFromSelection(ADXOfficeHostApp.ohaPowerPoint, null, null, pp, slide, selection);
        }

        /// <summary>
        /// Turns the current Excel selection into a named export and an ExcelLink, then either
        /// exports it as a picture or, for a single cell the user agrees to send as text, pushes
        /// the cell's text to the host. Returns false with a known error in Notifications on a null
        /// selection, a range without worksheet or workbook, an empty export name or an invalid
        /// link.
        /// </summary>
        private bool PushRangeFromSelection(ADXOfficeHostApp host, Document document, Range wordRange, Microsoft.Office.Interop.PowerPoint._Application pp, Slide slide, dynamic selection)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            bool result;
            try
            {
                if (selection == null)
                {
                    Notifications.AddKnownError(KnownError.NoExportSelection);
                    result = false;
                }
                else
                {
                    try
                    {
                        // selection is dynamic, so the cast fails at run time for selections that
                        // are not Excel ranges; that failure is logged and then handled as having
                        // no range.
                        range = (Microsoft.Office.Interop.Excel.Range)selection;
                    }
                    catch (Exception handledException)
                    {
                        Errors.ErrorLogger.LogError(handledException, Errors.MethodSource.Library);
                        range = null;
                    }
                    // A selection that is not a range returns false here without adding a
                    // notification; the cast failure was only logged.
                    if (range == null)
                    {
                        result = false;
                    }
                    else
                    {
                        worksheet = range?.Worksheet;
                        // The worksheet's Parent is cast to the workbook; both are needed to name
                        // the export and to build the link's file path and names.
                        workbook = (Microsoft.Office.Interop.Excel.Workbook)worksheet?.Parent;
                        if (worksheet == null || workbook == null)
                        {
                            Notifications.AddKnownError(KnownError.NoExportSelection);
                            result = false;
                        }
                        else
                        {
                            // Names the range for export; the resulting name and address go into
                            // the link so the same cells can be found again.
                            ExportIDController.NamedExport namedExport = ExportIDController.NameExportRange(range, worksheet, workbook, LinkType.Range);
                            if (namedExport.IsEmpty)
                            {
                                Notifications.AddKnownError(KnownError.ExportErrorRange);
                                result = false;
                            }
                            else
                            {
                                ExcelLink excelLink = new ExcelLink(workbook.FullName, workbook.Name, worksheet.Name, namedExport.Name, namedExport.Address, LinkType.Range);

                                // An invalid link stops the export before anything is copied or
                                // pasted.
                                if (!excelLink.IsValid)
                                {
                                    Notifications.AddKnownError(KnownError.ExportErrorRange);
                                    result = false;
                                }
                                else if (!ConfirmDoExportAsText(range))
                                {
                                    result = ExportRange(host, range, wordRange, slide, excelLink, false, null, null, null);
                                }
                                else
                                {
                                    // Text path: an empty cell text returns false without adding a
                                    // notification.
                                    string rangeText = ExcelUtil.GetRangeText(range);
                                    if (string.IsNullOrEmpty(rangeText))
                                    {
                                        result = false;
                                    }
                                    else if (host == ADXOfficeHostApp.ohaWord)
                                    {
                                        result = (PushTextToWord(rangeText, document, wordRange, excelLink) != null);
                                    }
                                    else
                                    {
                                        result = PushTextToPowerPoint(rangeText, slide, excelLink);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The range, worksheet and workbook wrappers are released in finally, whichever
                // branch set the result.
                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                }
                if (worksheet != null)
                {
                    Marshal.ReleaseComObject(worksheet);
                }
                if (workbook != null)
                {
                    Marshal.ReleaseComObject(workbook);
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts single-cell text into PowerPoint as hyperlinked text, either into the current
        /// text selection or into a new 100 by 100 point textbox at the slide's top-left corner.
        /// </summary>
        private bool PushTextToPowerPoint(string text, Slide slide, ExcelLink link)
        {
            PPSelection selection = new PPSelection(true);
            TextRange textRange = null;
            Microsoft.Office.Interop.PowerPoint.Shapes shapes = null;
            Microsoft.Office.Interop.PowerPoint.Shape shape = null;
            try
            {
                // Only a text selection that exposes a text range is appended to; a shape or slide
                // selection falls through to creating a textbox.
                if (selection != null && selection.HasTextRange && selection.Type == PpSelectionType.ppSelectionText)
                {
                    textRange = PPUtil.GetTextRange(selection, 0, true);
                }
                else
                {
                    shapes = slide.Shapes;
                    // The textbox is horizontal and placed at the origin of the slide; its size
                    // and position are left for the user to change.
                    shape = shapes?.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0f, 0f, 100f, 100f);
                    textRange = PPUtil.GetTextRangeFromShape(shape);
                }
                AppendHyperlinkToText(textRange, link, text);
            }
            finally
            {
                if (textRange != null)
                {
                    Marshal.ReleaseComObject(textRange);
                }
                if (shape != null)
                {
                    Marshal.ReleaseComObject(shape);
                }
                if (shapes != null)
                {
                    Marshal.ReleaseComObject(shapes);
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the text to the end of textRange, turns just the appended characters into a
        /// hyperlink carrying the link id, and moves the insertion point past them.
        /// </summary>
        private void AppendHyperlinkToText(TextRange textRange, ExcelLink link, string text)
        {
            textRange.Text += text;
            TextRange appendedText = null;
            Hyperlink hyperlink = null;
            try
            {
                // Characters is 1-based: with 5 existing characters and 3 appended, the new length
                // is 8 and the range starts at 8 - 3 + 1 = 6 with length 3, covering exactly the
                // appended text.
                appendedText = textRange.Characters(textRange.Length - text.Length + 1, text.Length);
                if (appendedText != null)
                {
                    hyperlink = PPUtil.GetHyperlink(appendedText);
                    if (hyperlink != null)
                    {
                        // The hyperlink gets a fixed sub-address and no other target here; the
                        // Excel link identity is attached separately by the next call.
                        hyperlink.SubAddress = "-1,-1,FIRST";
                        ExportIDController.AddLinkIdToPpHyperlink(hyperlink, link);
                        // Selecting the position one past the end puts the insertion point after
                        // the hyperlink, so text typed next does not become part of it.
                        textRange.Characters(textRange.Length + 1).Select();
                    }
                }
            }
            finally
            {
                if (appendedText != null)
                {
                    Marshal.ReleaseComObject(appendedText);
                }
                if (hyperlink != null)
                {
                    Marshal.ReleaseComObject(hyperlink);
                }
            }
        }

        /// <summary>
        /// Returns the document variable named linkName, reusing one found by
        /// FindExistingTextDocVariable or else adding a new one; returns null when neither is
        /// possible. Reuse means a later export under the same name writes into the existing
        /// variable instead of adding a second one.
        /// </summary>
        internal static Variable AddLinkVariable(Document d, string linkName)
        {
            Variables variables = null;
            Variable result;
            try
            {
                Variable variable = FindExistingTextDocVariable(d, linkName);
                if (variable == null)
                {
                    variables = d.Variables;
                    object missing = Missing.Value;
                    // Variables.Add takes the initial value by ref; Missing.Value leaves it unset
                    // because PushTextToWord assigns Value right after.
                    variable = variables?.Add(linkName, ref missing);
                }
                result = variable;
            }
            finally
            {
                if (variables != null)
                {
                    Marshal.ReleaseComObject(variables);
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the user whether a single-cell selection should be sent as text instead of a
        /// picture. The conditions short-circuit, so the dialog appears only when Cells is
        /// available and holds exactly one cell; any other count returns false without prompting.
        /// </summary>
        private bool ConfirmDoExportAsText(Microsoft.Office.Interop.Excel.Range r)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            bool result;
            try
            {
                range = r.Cells;
                result = (range != null && range.Count == 1 && MessageBox.Show("You have selected a single cell. Do you want to export its contents as text instead of an image?", "Single cell selected", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
            }
            finally
            {
                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                }
            }
            return result;
        }

        /// <summary>
        /// Word overload for a chart selection; the chart is inserted at the given range.
        /// </summary>
        internal bool ExportChart(dynamic selection, Range range)
        {
            return ExportChartFromSelection(ADXOfficeHostApp.ohaWord, selection, range);
        }

        /// <summary>
        /// PowerPoint overload for a chart selection; the chart is placed on the given slide.
        /// </summary>
        internal bool ExportChart(dynamic selection, Slide slide)
        {
            return ExportChartFromSelection(ADXOfficeHostApp.ohaPowerPoint, selection, null, slide);
        }

        /// <summary>
        /// Refresh path for PowerPoint: update is true and the previous shape is passed so its size
        /// and position carry over to the new picture.
        /// </summary>
        internal bool ExportChart(Shape chart, Slide slide, ExcelLink link, Microsoft.Office.Interop.PowerPoint.Shape previousShape)
        {
            return ExportChart(ADXOfficeHostApp.ohaPowerPoint, chart, null, slide, link, true, null, null, previousShape);
        }

        /// <summary>
        /// Refresh path for Word: the previous inline or floating shape is passed so its layout
        /// carries over to the new picture.
        /// </summary>
        internal bool ExportChart(Shape chart, Range wordRange, ExcelLink link, InlineShape previousInlineShape, Microsoft.Office.Interop.Word.Shape previousShape)
        {
            return ExportChart(ADXOfficeHostApp.ohaWord, chart, wordRange, null, link, true, previousInlineShape, previousShape, null);
        }

        /// <summary>
        /// Word range export; update defaults to false, which makes the pasted picture selected
        /// instead of copying a previous layout.
        /// </summary>
        internal bool ExportRange(Range word, Microsoft.Office.Interop.Excel.Range range, ExcelLink link, bool update = false, InlineShape previousInlineShape = null, Microsoft.Office.Interop.Word.Shape previousShape = null)
        {
            return ExportRange(ADXOfficeHostApp.ohaWord, range, word, null, link, update, previousInlineShape, previousShape, null);
        }

        /// <summary>
        /// PowerPoint range export; the previous shape, when given, supplies the dimensions used on
        /// update.
        /// </summary>
        internal bool ExportRange(Slide slide, Microsoft.Office.Interop.Excel.Range range, ExcelLink link, bool update = false, Microsoft.Office.Interop.PowerPoint.Shape previousShape = null)
        {
            return ExportRange(ADXOfficeHostApp.ohaPowerPoint, range, null, slide, link, update, null, null, previousShape);
        }

        /// <summary>
        /// Exports a chart shape as a picture: copies it to the clipboard, pastes it with the
        /// host-specific method, then selects the result on a new export or copies the previous
        /// object's layout on an update. Returns false when the copy fails, true after a successful
        /// update, and otherwise whether Updateable's status is not Error.
        /// </summary>
        private bool ExportChart(ADXOfficeHostApp host, Shape chart, Range wordRange, Slide slide, ExcelLink link, bool update = false, InlineShape previousWordInlineShape = null, Microsoft.Office.Interop.Word.Shape previousWordShape = null, Microsoft.Office.Interop.PowerPoint.Shape previousPpShape = null)
        {
            ReportKnownStatusUpdate(KnownStatusUpdates.ImageCopy);
            bool copied = CopyImage(chart);
            Microsoft.Office.Interop.PowerPoint.ShapeRange shapeRange = null;
            InlineShape inlineShape = null;
            Microsoft.Office.Interop.Word.Shape shape = null;
            bool result;
            try
            {
                // Resets the shared status to not successful, so only the paste method's own
                // SetSuccess call can mark this run as successful.
                Updateable.SetSuccess(false);
                // Dimensions are read from the old object before pasting, because the PowerPoint
                // and inline paste paths may delete that object during the paste.
                Dimensions prevDimensions = GetDimensions(host, previousWordInlineShape, previousWordShape, previousPpShape);
                if (!copied)
                {
                    ReportStatusUpdate("There was an error copying the image...", true, true);
                    result = false;
                }
                else
                {
                    ReportKnownStatusUpdate(KnownStatusUpdates.BeforeImagePaste);
                    if (host == ADXOfficeHostApp.ohaPowerPoint)
                    {
                        shapeRange = PastePowerPointImage(previousPpShape, slide, link, prevDimensions);
                    }
                    else if (Updateable.Type == ObjectType.WordShapeImage)
                    {
                        shape = PasteWordShape(wordRange, link);
                    }
                    else
                    {
                        inlineShape = PasteWordInlineShape(previousWordInlineShape, wordRange, link);
                    }
                    // A new export selects the pasted object so the user sees it; an update leaves
                    // the current selection alone.
                    if (!update)
                    {
                        if (shapeRange != null)
                        {
                            shapeRange.Select(MsoTriState.msoTrue);
                        }
                        else if (shape != null)
                        {
                            object missing = Missing.Value;
                            shape.Select(ref missing);
                        }
                        else if (inlineShape != null)
                        {
                            inlineShape.Select();
                        }
                    }
                    // Layout is copied only on an update whose paste reported success; the case on
                    // Type picks the matching kind of previous object, and other types skip
                    // resizing.
                    if (Updateable.Status == StatusUpdateType.Success && update)
                    {
                        ReportKnownStatusUpdate(KnownStatusUpdates.CopyingLayout);
                        switch (Updateable.Type)
                        {
                            case ObjectType.PPImage:
                            case ObjectType.PPChart:
                                ResizePreviousPowerPointShape(update, previousPpShape, shapeRange, prevDimensions);
                                break;
                            case ObjectType.WordShapeImage:
                            case ObjectType.WordShapeChart:
                                ResizePreviousWordShape(update, wordRange, previousWordShape, shape, prevDimensions);
                                break;
                            case ObjectType.WordInlineImage:
                            case ObjectType.WordInlineChart:
                                ResizePreviousWordInlineShape(update, inlineShape, prevDimensions);
                                break;
                        }
                        result = true;
                    }
                    else
                    {
                        result = (Updateable.Status != StatusUpdateType.Error);
                    }
                }
            }
            finally
            {
                if (shapeRange != null)
                {
                    Marshal.ReleaseComObject(shapeRange);
                }
                if (shape != null)
                {
                    Marshal.ReleaseComObject(shape);
                }
                if (inlineShape != null)
                {
                    Marshal.ReleaseComObject(inlineShape);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the selected chart step by step, failing with ExportErrorChart for no chart,
        /// NoExportSelection for an invalid chart, and ExportErrorChart when naming, the workbook
        /// lookup, the shape lookup or the link fails. On success it hands off to the picture
        /// export as a new export with no previous shapes.
        /// </summary>
        private bool ExportChartFromSelection(ADXOfficeHostApp host, dynamic selection, Range wordRange = null, Slide ppSlide = null)
        {
            ExportableChart exportableChart = new ExportableChart(selection);
            if (!exportableChart.HasChart)
            {
                Notifications.AddKnownError(KnownError.ExportErrorChart);
                return false;
            }
            if (!exportableChart.IsValid)
            {
                Notifications.AddKnownError(KnownError.NoExportSelection);
                return false;
            }
            // Names the chart for export; the name and address are stored in the link so the chart
            // can be found again.
            ExportIDController.NamedExport namedExport = ExportIDController.NameExportChart(exportableChart);
            if (namedExport.IsEmpty)
            {
                Notifications.AddKnownError(KnownError.ExportErrorChart);
                return false;
            }
            // The workbook is looked up by the chart's workbook name only to supply its full path
            // for the link, and is released in finally.
            Microsoft.Office.Interop.Excel.Workbook workbook = ExcelUtil.GetWorkbook(exportableChart.WorkbookName);
            Shape shape = null;
            bool result;
            try
            {
                if (workbook == null)
                {
                    Notifications.AddKnownError(KnownError.ExportErrorChart);
                    result = false;
                }
                else
                {
                    shape = exportableChart.GetShape();
                    if (shape == null)
                    {
                        Notifications.AddKnownError(KnownError.ExportErrorChart);
                        result = false;
                    }
                    else
                    {
                        // The link takes its workbook and sheet names from the chart itself, and
                        // the full path from the workbook just looked up.
                        ExcelLink excelLink = new ExcelLink(workbook.FullName, exportableChart.WorkbookName, exportableChart.WorksheetName, namedExport.Name, namedExport.Address, LinkType.Chart);
                        if (!excelLink.IsValid)
                        {
                            Notifications.AddKnownError(KnownError.ExportErrorChart);
                            result = false;
                        }
                        else
                        {
                            result = ExportChart(host, shape, wordRange, ppSlide, excelLink, false, null, null, null);
                        }
                    }
                }
            }
            finally
            {
                if (workbook != null)
                {
                    Marshal.ReleaseComObject(workbook);
                }
                if (shape != null)
                {
                    Marshal.ReleaseComObject(shape);
                }
            }
            return result;
        }

        /// <summary>
        /// Exports a range as a picture. It hides the active window's gridlines and turns off
        /// Excel's error triangles through ExcelErrorTriangleController so neither appears in the
        /// picture, then copies, pastes and resizes as the chart export does. Both settings are
        /// restored on the copy-failure path and after pasting. Returns false when no Excel
        /// application is available or r is null.
        /// </summary>
        internal bool ExportRange(ADXOfficeHostApp host, Microsoft.Office.Interop.Excel.Range r, Range wordRange, Slide slide, ExcelLink link, bool update = false, InlineShape previousWordInlineShape = null, Microsoft.Office.Interop.Word.Shape previousWordShape = null, Microsoft.Office.Interop.PowerPoint.Shape previousPpShape = null)
        {
            // wasCreated decides in finally whether this reference to the application is released;
            // when it is false the reference is not released here.
            Microsoft.Office.Interop.Excel._Application excelApp = ExcelUtil.GetExcelApp(out bool wasCreated);
            if (excelApp == null)
            {
                return false;
            }
            if (r == null)
            {
                return false;
            }
            Microsoft.Office.Interop.Excel.Window window = null;
            bool result;
            try
            {
                window = excelApp.ActiveWindow;
                // Defaults to true so that, without an active window, nothing is changed or
                // restored; otherwise the current setting is saved before gridlines are hidden.
                bool displayGridlines = true;
                if (window != null)
                {
                    displayGridlines = window.DisplayGridlines;
                    window.DisplayGridlines = false;
                }
                ReportKnownStatusUpdate(KnownStatusUpdates.PreparingImageCopy);
                // Disable and RevertState are paired on both the copy-failure path and the paste
                // path, so Excel's error-checking setting is put back either way.
                ExcelErrorTriangleController excelErrorTriangleController = new ExcelErrorTriangleController(excelApp);
                excelErrorTriangleController.Disable(excelApp);
                ReportKnownStatusUpdate(KnownStatusUpdates.ImageCopy);
                bool copied = CopyImage(r);
                Microsoft.Office.Interop.PowerPoint.ShapeRange shapeRange = null;
                InlineShape inlineShape = null;
                Microsoft.Office.Interop.Word.Shape shape = null;
                // Read before pasting, for the same reason as in ExportChart: the paste may delete
                // the previous object.
                Dimensions prevDimensions = GetDimensions(host, previousWordInlineShape, previousWordShape, previousPpShape);
                if (!copied)
                {
                    ReportStatusUpdate("There was an error copying the image...", true, true);
                    excelErrorTriangleController.RevertState(excelApp);
                    if (window != null)
                    {
                        window.DisplayGridlines = displayGridlines;
                    }
                    result = false;
                }
                else
                {
                    ReportKnownStatusUpdate(KnownStatusUpdates.BeforeImagePaste);
                    if (host == ADXOfficeHostApp.ohaPowerPoint)
                    {
                        shapeRange = PastePowerPointImage(previousPpShape, slide, link, prevDimensions);
                    }
                    else if (Updateable.Type == ObjectType.WordShapeImage)
                    {
                        shape = PasteWordShape(wordRange, link);
                    }
                    else
                    {
                        inlineShape = PasteWordInlineShape(previousWordInlineShape, wordRange, link);
                    }
                    if (!update)
                    {
                        // Null-conditional calls select whichever object was pasted; at most one
                        // of the three is non-null, since only one paste method runs.
                        shapeRange?.Select(MsoTriState.msoTrue);
                        if (shape != null)
                        {
                            object missing = Missing.Value;
                            shape.Select(ref missing);
                        }
                        inlineShape?.Select();
                    }
                    // Unlike ExportChart, the result here is always taken from Updateable.Status
                    // after the settings are restored, including after an update.
                    if (Updateable.Status == StatusUpdateType.Success && update)
                    {
                        ReportKnownStatusUpdate(KnownStatusUpdates.CopyingLayout);
                        switch (Updateable.Type)
                        {
                            case ObjectType.PPImage:
                            case ObjectType.PPChart:
                                ResizePreviousPowerPointShape(update, previousPpShape, shapeRange, prevDimensions);
                                break;
                            case ObjectType.WordShapeImage:
                            case ObjectType.WordShapeChart:
                                ResizePreviousWordShape(update, wordRange, previousWordShape, shape, prevDimensions);
                                break;
                            case ObjectType.WordInlineImage:
                            case ObjectType.WordInlineChart:
                                ResizePreviousWordInlineShape(update, inlineShape, prevDimensions);
                                break;
                        }
                    }
                    excelErrorTriangleController.RevertState(excelApp);
                    if (window != null)
                    {
                        window.DisplayGridlines = displayGridlines;
                    }
                    result = (Updateable.Status != StatusUpdateType.Error);
                }
            }
            finally
            {
                if (excelApp != null & wasCreated)
                {
                    Marshal.ReleaseComObject(excelApp);
                }
                if (window != null)
                {
                    Marshal.ReleaseComObject(window);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the previous object's dimensions for the host: for PowerPoint the previous
        /// shape's, for Word a floating shape's ahead of an inline shape's when both are given.
        /// Returns null when no previous object of the host's kind is passed, as on a new export.
        /// </summary>
        private Dimensions GetDimensions(ADXOfficeHostApp host, InlineShape prevWordInlineShape = null, Microsoft.Office.Interop.Word.Shape prevWordShape = null, Microsoft.Office.Interop.PowerPoint.Shape prevPpShape = null)
        {
            if (host != ADXOfficeHostApp.ohaWord)
            {
                if (host == ADXOfficeHostApp.ohaPowerPoint && prevPpShape != null)
                {
                    return new Dimensions(prevPpShape, false);
                }
            }
            else if (prevWordInlineShape != null || prevWordShape != null)
            {
                if (prevWordShape != null)
                {
                    return new Dimensions(prevWordShape);
                }
                if (prevWordInlineShape != null)
                {
                    return new Dimensions(prevWordInlineShape);
                }
            }
            return null;
        }

        /// <summary>
        /// On update, applies the old dimensions to the first pasted shape and deletes the old
        /// shape unless the dimensions belong to a placeholder. Exceptions are logged rather than
        /// thrown, so a failed resize does not fail the export.
        /// </summary>
        private void ResizePreviousPowerPointShape(bool update, Microsoft.Office.Interop.PowerPoint.Shape prevPpShape, Microsoft.Office.Interop.PowerPoint.ShapeRange newPpShapeRange, Dimensions d = null)
        {
            try
            {
                if (!update)
                {
                    return;
                }
                // Unless the dimensions come from a placeholder, there must be an old shape to
                // delete, otherwise nothing is done.
                if (d == null || !d.IsPlaceholderDimensions)
                {
                    if (prevPpShape == null)
                    {
                        return;
                    }
                }
                if (newPpShapeRange != null && newPpShapeRange.Count > 0 && d != null)
                {
                    // ShapeRange is 1-based; only its first shape receives the old dimensions.
                    d.ApplyDimensions(newPpShapeRange[1]);
                }
                // For placeholder dimensions the old shape is not deleted here;
                // PastePowerPointImage deletes it when it finds a placeholder at the same
                // location.
                if (!d.IsPlaceholderDimensions)
                {
                    prevPpShape.Delete();
                }
            }
            catch (Exception ex)
            {
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
            }
        }

        /// <summary>
        /// On update, gives the new inline shape the old object's width; the height is not set
        /// here. Exceptions are logged and not thrown.
        /// </summary>
        private void ResizePreviousWordInlineShape(bool update, InlineShape newWordShape = null, Dimensions d = null)
        {
            try
            {
                if (!update)
                {
                    return;
                }
                new Dimensions(newWordShape);
                if (newWordShape != null && d != null)
                {
                    newWordShape.Width = d.Width;
                }
            }
            catch (Exception ex)
            {
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
            }
        }

        /// <summary>
        /// On update with an old shape present, moves the new floating shape to the old top and
        /// left, gives it the old width and then deletes the old shape. When IsSimilarSize holds,
        /// the aspect ratio is unlocked and the old height is applied too. Otherwise the lock stays
        /// on, and the width change sets the height in proportion.
        /// </summary>
        private void ResizePreviousWordShape(bool update, Range wordRange = null, Microsoft.Office.Interop.Word.Shape prevWordShape = null, Microsoft.Office.Interop.Word.Shape newWordShape = null, Dimensions d = null)
        {
            try
            {
                if (!update)
                {
                    return;
                }
                if (prevWordShape == null)
                {
                    return;
                }
                Dimensions dimensions = new Dimensions(newWordShape);
                if (newWordShape != null && d != null)
                {
                    if (d.IsSimilarSize(dimensions))
                    {
                        // Unlocking first lets Height and the later Width be set on their own;
                        // with the lock on, the Width assignment would rescale the height again.
                        newWordShape.LockAspectRatio = MsoTriState.msoFalse;
                        newWordShape.Height = d.Height;
                    }
                    newWordShape.Top = d.Top;
                    newWordShape.Left = d.Left;
                    newWordShape.Width = d.Width;
                    // The old shape is deleted only after the new one has been placed; without a
                    // new shape or old dimensions the old shape is kept.
                    prevWordShape.Delete();
                }
            }
            catch (Exception ex)
            {
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
            }
        }

        /// <summary>
        /// Copies a range or chart to the clipboard as a picture, trying up to ten times until the
        /// clipboard holds an enhanced metafile. Each try clears the clipboard first, so data left
        /// from an earlier try cannot count as success. An exception outside the per-try catch
        /// clears the clipboard, records ClipboardFull and returns false.
        /// </summary>
        private bool CopyImage(dynamic export)
        {
            try
            {
                int maxAttempts = 10;
                int attempt = 0;
                do
                {
                    try
                    {
                        Clipboard.Clear();
                        // export is dynamic, so both an Excel Range and an Excel Shape work here;
                        // CopyPicture with xlScreen and xlPicture puts a metafile of the on-screen
                        // look on the clipboard, and its errors are ignored for that try.
                        export.CopyPicture(XlPictureAppearance.xlScreen, XlCopyPictureFormat.xlPicture);
                    }
                    catch
                    {
                    }
                    if (Clipboard.ContainsData(DataFormats.EnhancedMetafile))
                    {
                        break;
                    }
                    // Example: if the metafile first appears after the third call, the loop breaks
                    // with attempt at 2; after ten misses attempt reaches 10 and the loop ends.
                    attempt++;
                }
                while (attempt < maxAttempts);
            }
            catch (Exception ex)
            {
                Clipboard.Clear();
                Notifications.AddKnownError(KnownError.ClipboardFull);
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
                return false;
            }
            // The result is checked again here, so ten misses return false.
            return Clipboard.ContainsData(DataFormats.EnhancedMetafile);
        }

        /// <summary>
        /// Pastes the clipboard metafile onto the slide, tags the pasted range with the link, and
        /// reports success only if that tag can be read back. When the previous shape is a picture
        /// placeholder, it first searches the slide's placeholders for one at the old location,
        /// deleting the old shape when it finds one, and selects a shape before pasting. Returns
        /// null when the slide or its Shapes is null.
        /// </summary>
        internal Microsoft.Office.Interop.PowerPoint.ShapeRange PastePowerPointImage(Microsoft.Office.Interop.PowerPoint.Shape previousShape, Slide slide, ExcelLink link, Dimensions prevDimensions)
        {
            int retries = 5;
            int attempt = 0;
            bool pasted = false;
            Microsoft.Office.Interop.PowerPoint.ShapeRange pastedRange = null;
            Microsoft.Office.Interop.PowerPoint.Shapes shapes = null;
            Placeholders placeholders = null;
            Microsoft.Office.Interop.PowerPoint.Shape shape = null;
            Tags tags = null;
            Microsoft.Office.Interop.PowerPoint.ShapeRange result;
            try
            {
                shapes = slide.Shapes;
                // attempt starts at 0 and the loop runs while attempt <= retries, so there are at
                // most six paste attempts, numbered 0 to 5.
                do
                {
                    try
                    {
                        if (PPUtil.IsPlaceholderPicture(previousShape))
                        {
                            int placeholderCount = 0;
                            placeholders = shapes?.Placeholders;
                            // Placeholders is 1-based; the loop stops at the first placeholder
                            // whose location matches the old dimensions.
                            for (int i = 1; i <= placeholders.Count; i++)
                            {
                                Microsoft.Office.Interop.PowerPoint.Shape placeholder = null;
                                try
                                {
                                    placeholder = placeholders?[i];
                                    if (placeholder == null)
                                    {
                                        continue;
                                    }
                                    placeholderCount++;
                                    Dimensions other = new Dimensions(placeholder, false);
                                    // Placeholders at other locations are skipped; only one at the
                                    // old location leads to deleting the old shape.
                                    if (!other.IsSameLocation(prevDimensions))
                                    {
                                        continue;
                                    }
                                    previousShape.Delete();
                                    previousShape = null;
                                    break;
                                }
                                finally
                                {
                                    if (placeholder != null)
                                    {
                                        Marshal.ReleaseComObject(placeholder);
                                    }
                                }
                            }
                            // placeholderCount is the number of non-null placeholders visited
                            // before the loop stopped; for example, a match at the third
                            // placeholder gives 3 and selects shape 3 of the slide's Shapes. A
                            // failed selection is ignored.
                            if (placeholderCount > 0)
                            {
                                try
                                {
                                    shape = shapes[placeholderCount];
                                    if (shape != null)
                                    {
                                        shape.Select(MsoTriState.msoTrue);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        if (slide == null || shapes == null)
                        {
                            result = null;
                            return result;
                        }
                        // Pastes as an enhanced metafile, not as a link and not as an icon.
                        pastedRange = shapes.PasteSpecial(PpPasteDataType.ppPasteEnhancedMetafile, MsoTriState.msoFalse, "", 0, "", MsoTriState.msoFalse);
                        pasted = true;
                    }
                    catch (Exception ex)
                    {
                        Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
                        pasted = false;
                    }
                    if (pasted)
                    {
                        break;
                    }
                    attempt++;
                }
                while (attempt <= retries);
                // Tagging runs on the result even when every attempt failed and pastedRange is
                // null.
                ExportIDController.AddTagToPpShape(pastedRange, link);
                tags = pastedRange?.Tags;
                // Success needs a pasted range with at least one tag and a non-empty value under
                // the fixed tag key checked here; a paste that cannot be tagged counts as not
                // successful.
                Updateable.SetSuccess(pastedRange != null && tags != null && tags.Count >= 1 && !string.IsNullOrEmpty(tags["$$JALMERIALINK$$"]));
                // The pasted range is not released here; the caller owns it, and ExportRange and
                // ExportChart release it in finally.
                result = pastedRange;
            }
            finally
            {
                if (shapes != null)
                {
                    Marshal.ReleaseComObject(shapes);
                }
                if (placeholders != null)
                {
                    Marshal.ReleaseComObject(placeholders);
                }
                if (shape != null)
                {
                    Marshal.ReleaseComObject(shape);
                }
                if (tags != null)
                {
                    Marshal.ReleaseComObject(tags);
                }
            }
            return result;
        }

        /// <summary>
        /// Pastes the clipboard metafile at wordRange as a floating shape over the text, with up to
        /// six attempts, then finds the pasted shape through WordUtil.GetPastedShape, tags it with
        /// the link and records the tag result on Updateable. An exception outside the retry loop
        /// marks failure, adds PasteFailure and returns null.
        /// </summary>
        internal Microsoft.Office.Interop.Word.Shape PasteWordShape(Range wordRange, ExcelLink link)
        {
            try
            {
                int retries = 5;
                int attempt = 0;
                bool success = false;
                Microsoft.Office.Interop.Word.Shape wordShape;
                object missing;
                do
                {
                    try
                    {
                        missing = Missing.Value;
                        object pasteAsLink = false;
                        object placement = WdOLEPlacement.wdFloatOverText;
                        object displayAsIcon = Missing.Value;
                        object dataType = WdPasteDataType.wdPasteEnhancedMetafile;
                        object iconLabel = Missing.Value;
                        object missFilename = Missing.Value;
                        // PasteSpecial arguments are all passed by ref as objects; wdFloatOverText
                        // makes the picture a floating shape rather than an inline one.
                        wordRange.PasteSpecial(ref missing, ref pasteAsLink, ref placement, ref displayAsIcon, ref dataType, ref iconLabel, ref missFilename);
                        success = true;
                    }
                    catch (Exception handledException)
                    {
                        Errors.ErrorLogger.LogError(handledException, Errors.MethodSource.Library);
                        success = false;
                    }
                    if (success)
                    {
                        break;
                    }
                    attempt++;
                }
                while (attempt <= retries);
                missing = Missing.Value;
                object missing2 = Missing.Value;
                // Moves the end of wordRange with Word's default unit and count before the pasted
                // shape is looked up from it.
                wordRange.MoveEnd(ref missing, ref missing2);
                wordShape = WordUtil.GetPastedShape(wordRange);
                // From here success reflects the tagging step, so a shape that cannot be found or
                // tagged is reported as not successful.
                success = ExportIDController.AddTagToWordShapeOrInlineShape(link, wordShape, null);
                Updateable.SetSuccess(success, false);
                return wordShape;
            }
            catch (Exception handledException)
            {
                Errors.ErrorLogger.LogError(handledException, Errors.MethodSource.Library);
                Updateable.SetFailure();
                Notifications.AddKnownError(KnownError.PasteFailure);
            }
            return null;
        }

        /// <summary>
        /// Pastes the clipboard metafile inline at one character position, with up to six attempts,
        /// deletes the old inline picture when allowed, then finds, tags and reports the pasted
        /// inline shape. Any exception marks failure, adds PasteFailure and returns null; all
        /// paragraph and range wrappers are released in finally.
        /// </summary>
        internal InlineShape PasteWordInlineShape(InlineShape previousShape, Range wordRange, ExcelLink link)
        {
            Paragraphs paragraphs = null;
            Paragraph paragraph = null;
            Characters characters = null;
            Range paragraphRange = null;
            Range pasteRange = null;
            InlineShape result;
            InlineShape inlineShape;
            try
            {
                try
                {
                    paragraphs = wordRange.Paragraphs;
                    paragraph = paragraphs?.First;
                    paragraphRange = paragraph?.Range;
                    characters = paragraphRange?.Characters;
                    // Picks the first paragraph's character that ends where wordRange ends: with
                    // the paragraph starting at 100 and wordRange ending at 104, Characters[4]
                    // spans 103 to 104.
                    pasteRange = characters?[wordRange.End - paragraphRange.Start];
                }
                catch
                {
                    // If the paragraph-based lookup throws, the first character of wordRange is
                    // used as the paste position.
                    pasteRange = wordRange.Characters[1];
                }
                int retries = 5;
                int attempt = 0;
                bool success = false;
                do
                {
                    try
                    {
                        object missing = Missing.Value;
                        object pasteAsLink = false;
                        // wdInLine places the picture in the text flow as an inline shape.
                        object placement = WdOLEPlacement.wdInLine;
                        object displayAsIcon = Missing.Value;
                        object dataType = WdPasteDataType.wdPasteEnhancedMetafile;
                        object iconLabel = Missing.Value;
                        object missFilename = Missing.Value;
                        pasteRange.PasteSpecial(ref missing, ref pasteAsLink, ref placement, ref displayAsIcon, ref dataType, ref iconLabel, ref missFilename);
                        success = true;
                    }
                    catch
                    {
                        success = false;
                    }
                    if (success)
                    {
                        break;
                    }
                    attempt++;
                }
                while (attempt <= retries);
                // The old inline picture is deleted only after a successful paste and only when
                // the range is not in a table; inside a table it is left in place.
                if (success && wordRange != null && !ImageIsInTable(wordRange) && previousShape != null)
                {
                    previousShape.Delete();
                }
                // The pasted inline shape is looked up from wordRange, not from the
                // single-character paste range.
                inlineShape = WordUtil.GetPastedInlineShape(wordRange);
                success = ExportIDController.AddTagToWordShapeOrInlineShape(link, null, inlineShape);
                Updateable.SetSuccess(success, false);
                result = inlineShape;
            }
            catch (Exception ex)
            {
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
                Updateable.SetFailure();
                Notifications.AddKnownError(KnownError.PasteFailure);
                result = null;
            }
            finally
            {
                if (paragraphs != null)
                {
                    Marshal.ReleaseComObject(paragraphs);
                }
                if (paragraph != null)
                {
                    Marshal.ReleaseComObject(paragraph);
                }
                if (characters != null)
                {
                    Marshal.ReleaseComObject(characters);
                }
                if (paragraphRange != null)
                {
                    Marshal.ReleaseComObject(paragraphRange);
                }
                if (pasteRange != null)
                {
                    Marshal.ReleaseComObject(pasteRange);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true when r overlaps at least one table; an error reading Tables is logged and
        /// counts as not in a table.
        /// </summary>
        internal bool ImageIsInTable(Range r)
        {
            Tables tables = null;
            bool result;
            try
            {
                tables = r.Tables;
                result = (tables?.Count > 0);
            }
            catch (Exception ex)
            {
                Errors.ErrorLogger.LogError(ex, Errors.MethodSource.Library);
                result = false;
            }
            finally
            {
                if (tables != null)
                {
                    Marshal.ReleaseComObject(tables);
                }
            }
            return result;
        }

        /// <summary>
        /// Null or empty messages are dropped; others go to Updateable with the status-bar and
        /// error flags.
        /// </summary>
        private void ReportStatusUpdate(string message, bool moveStatusBar = true, bool isError = false)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Updateable.ReportStatusUpdate(message, moveStatusBar, isError);
            }
        }

        /// <summary>
        /// Forwards a predefined status step to Updateable so progress is reported in one place.
        /// </summary>
        private void ReportKnownStatusUpdate(KnownStatusUpdates s)
        {
            Updateable.ReportKnownStatusUpdate(s);
        }
    }
}
