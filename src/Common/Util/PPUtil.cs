/*
 * Finds PowerPoint objects through COM interop: the application, presentations, slides, shapes,
 * table cells, text ranges, hyperlinks and tags. Lookups build on each other. A PPItem or
 * PPSelection resolves to a slide by index in a named or active presentation, then to a shape by
 * index, then to the shape's text range, and finally to a span of characters. Each method releases
 * the intermediate COM objects it obtains with Marshal.ReleaseComObject in a finally block, and
 * hands the object it returns to the caller, who then owns its release. The application object is
 * released only when it came from the COMUtil fallback rather than the add-in host. Most lookups
 * answer null on missing pieces, but only some of them catch exceptions.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.Common.ExcelLinks;
using IxreLio.PowerPoint.Selection;

namespace IxreLio.Common.Util
{
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;

    internal static partial class PPUtil
    {
        /// <summary>
        /// Prefers the add-in's host application and otherwise falls back to COMUtil.GetCOMObject.
        /// The out flag tells the caller whether it owns the returned object and must release it.
        /// The flag is true whenever the host was unavailable, even if the fallback also yields
        /// null, so callers test app != null as well.
        /// </summary>
        internal static PowerPoint._Application GetPowerPointApp(out bool release)
        {
            PowerPoint._Application app = ThisAddIn.Instance?.HostApplication as PowerPoint._Application;
            // The flag is set before the fallback is tried: only a fallback-obtained object is the
            // caller's to release; the host's reference is shared with the add-in.
            release = app == null;
            return app ?? COMUtil.GetCOMObject<PowerPoint._Application>(COMNames.PowerPoint);
        }

        /// <summary>
        /// Returns the active window's Selection, or null when there is no application or window.
        /// The window is always released, and the application only when it came from the fallback.
        /// The Selection is left for the caller to release. There is no catch, so an exception from
        /// ActiveWindow propagates after the finally runs.
        /// </summary>
        internal static PowerPoint.Selection GetCurrentSelection()
        {
            PowerPoint._Application app = GetPowerPointApp(out bool release);
            PowerPoint.DocumentWindow pptWin = null;

            try
            {
                if (app == null)
                {
                    return null;
                }

                pptWin = app.ActiveWindow;
                if (pptWin == null)
                {
                    return null;
                }

                return pptWin.Selection;
            }
            finally
            {
                // The finally runs after the return expression is evaluated, so the Selection has
                // already been read from the window before the window is released.
                if (release && app != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }

                if (pptWin != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pptWin);
                }
            }
        }

        /// <summary>
        /// With a null or empty name, returns the active presentation. Otherwise it indexes the
        /// Presentations collection by name. Every exception, including a name that matches
        /// nothing, is swallowed by the empty catch and ends in the null at the bottom. The
        /// returned presentation is the caller's to release.
        /// </summary>
        internal static PowerPoint.Presentation GetPresentation(string name = null)
        {
            PowerPoint._Application app = GetPowerPointApp(out bool release);
            PowerPoint.Presentations presentations = null;

            try
            {
                if (app == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(name))
                {
                    return app.ActivePresentation;
                }

                presentations = app.Presentations;

                // Guards against indexing an empty collection; a name lookup is only attempted
                // when at least one presentation is open.
                if (presentations == null || presentations.Count <= 0)
                {
                    return null;
                }

                return presentations[name];
            }
            catch
            {
            }
            finally
            {
                if (release && app != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }

                if (presentations != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(presentations);
                }
            }

            // Reached only when the empty catch swallowed an exception from one of the lookups
            // above.
            return null;
        }

        /// <summary>
        /// Adds a title placeholder to the slide and writes the text into it. Returns true only
        /// when every step succeeded, and false on a blank layout or on any null along Shapes, the
        /// new title shape, its text frame and text range. Exceptions from AddTitle are not caught.
        /// The slide itself belongs to the caller and is not released.
        /// </summary>
        private static bool HandleAddingNewTitleToSlideInternal(PowerPoint.Slide slide, string title)
        {
            PowerPoint.Shapes shapes = null;
            PowerPoint.Shape titleShape = null;
            PowerPoint.TextFrame txtShapeFrame = null;
            PowerPoint.TextRange txtRange = null;

            try
            {
                // Blank-layout slides are rejected before AddTitle is called, so this method never
                // tries to add a title to them.
                if (slide.Layout == PpSlideLayout.ppLayoutBlank)
                {
                    return false;
                }

                shapes = slide.Shapes;
                if (shapes == null)
                {
                    return false;
                }

                titleShape = shapes.AddTitle();
                if (titleShape == null)
                {
                    return false;
                }

                if (titleShape.HasTextFrame != MsoTriState.msoTrue)
                {
                    return false;
                }

                txtShapeFrame = titleShape.TextFrame;
                if (txtShapeFrame == null)
                {
                    return false;
                }

                txtRange = txtShapeFrame.TextRange;
                if (txtRange == null)
                {
                    return false;
                }

                txtRange.Text = title;
                return true;
            }
            finally
            {
                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }

                if (titleShape != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(titleShape);
                }

                if (txtShapeFrame != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtShapeFrame);
                }

                if (txtRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtRange);
                }
            }
        }

        /// <summary>
        /// Tries to insert a fresh title first. Only when that attempt reports false does it fall
        /// back to ReplaceCurrentTitleWithSelectedShape, which receives neither the slide nor the
        /// title text.
        /// </summary>
        internal static void AddNewTitleToSlide(PowerPoint.Slide slide, string title)
        {
            if (HandleAddingNewTitleToSlideInternal(slide, title))
            {
                return;
            }

            ReplaceCurrentTitleWithSelectedShape();
        }

        /// <summary>
        /// Returns the first shape of the selection when shapes or text are selected, and null for
        /// every other selection type or an empty ShapeRange. The Selection and ShapeRange are
        /// released; the returned shape is the caller's.
        /// </summary>
        internal static PowerPoint.Shape GetFirstSelectedShape()
        {
            PowerPoint.Selection sel = GetCurrentSelection();
            PowerPoint.ShapeRange shapeRange = null;

            try
            {
                if (sel == null)
                {
                    return null;
                }

                switch (sel.Type)
                {
                    case PpSelectionType.ppSelectionShapes:
                    case PpSelectionType.ppSelectionText:
                        shapeRange = sel.ShapeRange;

                        if (shapeRange == null || shapeRange.Count <= 0)
                        {
                            return null;
                        }

                        // PowerPoint collections are 1-based, so index 1 is the first selected
                        // shape.
                        return shapeRange[1];
                }

                return null;
            }
            finally
            {
                if (sel != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sel);
                }

                if (shapeRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapeRange);
                }
            }
        }

        /// <summary>
        /// Walks from a text range up to its TextFrame and then to the frame's parent, returning
        /// that parent only when it is a Shape. The TextFrame is always released. Any exception,
        /// including a failed cast of textRange.Parent or a null textRange, yields null.
        /// </summary>
        internal static PowerPoint.Shape GetShapeFromTextRange(PowerPoint.TextRange textRange)
        {
            PowerPoint.TextFrame txtFrame = null;
            object txtFrameParent = null;
            bool releaseParent = false;

            try
            {
                txtFrame = (PowerPoint.TextFrame)textRange.Parent;
                if (txtFrame == null)
                {
                    return null;
                }

                txtFrameParent = txtFrame.Parent;

                if (txtFrameParent is PowerPoint.Shape shape)
                {
                    return shape;
                }

                // Only a non-shape parent is marked for release; when the parent is a Shape it is
                // the return value and must stay alive for the caller.
                releaseParent = true;
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (txtFrame != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtFrame);
                }

                if (releaseParent && txtFrameParent != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtFrameParent);
                }
            }
        }

        /// <summary>
        /// Goes from a hyperlink to its owning ActionSetting and returns that setting's parent. The
        /// caller treats that parent as either a TextRange or an ActionSettings collection. The
        /// ActionSetting is released; the returned parent is not. A failed cast is not caught here.
        /// </summary>
        private static object GetActionSettingParent(PowerPoint.Hyperlink hyperlink)
        {
            PowerPoint.ActionSetting actionSetting = null;

            try
            {
                if (hyperlink == null)
                {
                    return null;
                }

                actionSetting = (PowerPoint.ActionSetting)hyperlink.Parent;
                if (actionSetting == null)
                {
                    return null;
                }

                return actionSetting.Parent;
            }
            finally
            {
                if (actionSetting != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSetting);
                }
            }
        }

        /// <summary>
        /// Recovers the text range a hyperlink is attached to. If the action setting's parent is
        /// already a TextRange it is returned directly. Otherwise the parent is cast to
        /// ActionSettings and its own Parent is checked for a TextRange. If the parent is neither
        /// type, the cast throws and nothing here catches it.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRangeFromHyperlink(PowerPoint.Hyperlink hyperlink)
        {
            object actionSettingParent = null;
            object textRangeParent = null;
            bool shouldRelease = false;
            bool needParentRelease = false;

            try
            {
                actionSettingParent = GetActionSettingParent(hyperlink);

                if (actionSettingParent == null)
                {
                    return null;
                }

                // shouldRelease is still false on this path, so the returned TextRange is not
                // released by the finally block.
                if (actionSettingParent is PowerPoint.TextRange tr)
                {
                    // dont feel like deep diving this
                    return tr;
                }

                textRangeParent = ((PowerPoint.ActionSettings)actionSettingParent).Parent;
                // From here the ActionSettings object is only an intermediate, so it is released
                // whether or not a TextRange is found above it.
                shouldRelease = true;

                if (textRangeParent is PowerPoint.TextRange range)
                {
                    return range;
                }

                // A parent that is not a TextRange is discarded and released; a TextRange parent
                // is returned unreleased.
                needParentRelease = true;
                return null;
            }
            finally
            {
                if (textRangeParent != null && needParentRelease)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(textRangeParent);
                }

                if (actionSettingParent != null && shouldRelease)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSettingParent);
                }
            }
        }

        /// <summary>
        /// Returns the whole text range of a shape, or null for a null shape or one whose
        /// HasTextFrame is not msoTrue. The TextFrame is released, while the passed shape stays
        /// owned by the caller.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRangeFromShape(PowerPoint.Shape shape)
        {
            PowerPoint.TextFrame txtFrame = null;

            try
            {
                if (shape == null)
                {
                    return null;
                }

                if (shape.HasTextFrame != MsoTriState.msoTrue)
                {
                    return null;
                }

                txtFrame = shape.TextFrame;
                if (txtFrame == null)
                {
                    return null;
                }

                return txtFrame.TextRange;
            }
            finally
            {
                if (txtFrame != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtFrame);
                }
            }
        }

        /// <summary>
        /// With shapes selected, returns the text range of the first shape in selection order that
        /// has a text frame. For example, with a picture followed by a text box, the picture is
        /// skipped and the text box's range is returned. With text selected, returns the
        /// Selection's own TextRange. Every other selection type yields null.
        /// </summary>
        internal static PowerPoint.TextRange GetSelectedTextRange()
        {
            PowerPoint.Selection sel = GetCurrentSelection();
            PowerPoint.ShapeRange shapeRange = null;

            try
            {
                if (sel == null)
                {
                    return null;
                }

                switch (sel.Type)
                {
                    case PpSelectionType.ppSelectionShapes:
                        shapeRange = sel.ShapeRange;

                        if (shapeRange == null || shapeRange.Count <= 0)
                        {
                            return null;
                        }

                        for (int i = 1; i <= shapeRange.Count; i++)
                        {
                            PowerPoint.Shape thisShape = null;

                            try
                            {
                                thisShape = shapeRange[i];

                                if (thisShape == null)
                                {
                                    continue;
                                }

                                PowerPoint.TextRange r = GetTextRangeFromShape(thisShape);
                                if (r == null)
                                {
                                    continue;
                                }

                                // Returning from inside the inner try still runs its finally,
                                // which releases the shape; the text range was already obtained
                                // from it and is returned to the caller.
                                return r;
                            }
                            finally
                            {
                                if (thisShape != null)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(thisShape);
                                }
                            }
                        }

                        return null;

                    case PpSelectionType.ppSelectionText:
                        return sel.TextRange;
                }

                return null;
            }
            finally
            {
                if (sel != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sel);
                }

                if (shapeRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapeRange);
                }
            }
        }

        /// <summary>
        /// Writes a tag on any object reached through dynamic binding that exposes a Tags property,
        /// such as a slide or shape. If the target has no Tags member, the binder throws, and that
        /// exception is not caught here.
        /// </summary>
        internal static void SetTagValue(dynamic withTags, string tagName, string value)
        {
            PowerPoint.Tags tags = null;

            try
            {
                tags = withTags.Tags;
                if (tags == null)
                {
                    return;
                }

                tags.Add(tagName, value);
            }
            finally
            {
                if (tags != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tags);
                }
            }
        }

        /// <summary>
        /// Reads a named tag and turns an empty value into null. Every failure, including a target
        /// without Tags or a binder error, also yields null. Callers therefore cannot tell a
        /// missing tag from a failed read.
        /// </summary>
        internal static string GetTagValue(dynamic withTags, string tagName)
        {
            PowerPoint.Tags tags = null;

            try
            {
                tags = withTags.Tags;
                if (tags == null)
                {
                    return null;
                }

                string val = tags[tagName];
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }

                return val;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (tags != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tags);
                }
            }
        }

        /// <summary>
        /// Resolves the slide's title shape, releases it, and returns that shape's text range;
        /// yields null when the slide has no title.
        /// </summary>
        internal static PowerPoint.TextRange GetSlideTitle(PowerPoint.Slide slide)
        {
            PowerPoint.Shape sh = GetSlideTitleShape(slide);

            try
            {
                return GetTextRangeFromShape(sh);
            }
            finally
            {
                if (sh != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                }
            }
        }

        /// <summary>
        /// Returns the slide's title placeholder, or null when the slide has no shapes or HasTitle
        /// is not msoTrue. The Shapes collection is released; the title shape is the caller's.
        /// </summary>
        internal static PowerPoint.Shape GetSlideTitleShape(PowerPoint.Slide slide)
        {
            PowerPoint.Shapes shapes = null;

            try
            {
                shapes = slide.Shapes;

                if (shapes == null || shapes.Count <= 0)
                {
                    return null;
                }

                if (shapes.HasTitle != MsoTriState.msoTrue)
                {
                    return null;
                }

                return shapes.Title;
            }
            finally
            {
                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }
            }
        }

        /// <summary>
        /// Performs the same lookup as GetSlideTitle, but composes the two calls in one expression,
        /// without a local for the title shape.
        /// </summary>
        internal static PowerPoint.TextRange GetSlideTitleRange(PowerPoint.Slide slide)
        {
            return GetTextRangeFromShape(GetSlideTitleShape(slide));
        }

        /// <summary>
        /// Reads the mouse-click ActionSetting of the range and returns its Hyperlink. Both action
        /// objects are released, and the hyperlink is left for the caller. A null textRange is not
        /// guarded against.
        /// </summary>
        internal static PowerPoint.Hyperlink GetHyperlink(PowerPoint.TextRange textRange)
        {
            PowerPoint.ActionSetting actionSetting = null;
            PowerPoint.ActionSettings actionSettings = null;

            try
            {
                actionSettings = textRange.ActionSettings;
                if (actionSettings == null)
                {
                    return null;
                }

                actionSetting = actionSettings[PpMouseActivation.ppMouseClick];
                if (actionSetting == null)
                {
                    return null;
                }

                return actionSetting.Hyperlink;
            }
            finally
            {
                if (actionSetting != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSetting);
                }

                if (actionSettings != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSettings);
                }
            }
        }

        /// <summary>
        /// Returns the entire text of the item's shape, using its shape and slide indexes. It never
        /// narrows to the item's character span or table cell.
        /// </summary>
        internal static PowerPoint.TextRange GetShapeTextRange(PPItem item)
        {
            return GetTextRangeFromShape(GetShape(item));
        }

        #region Getting SELECTED TextRange
        /// <summary>
        /// Rejects a null or empty selection, then resolves its stored item as a character span,
        /// never as an entire table cell.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRange(PPSelection selection, int startOffset = 0, bool allowZeroCharWidth = false)
        {
            if (selection == null)
            {
                return null;
            }

            if (selection.IsEmpty)
            {
                return null;
            }

            return GetTextRange(selection.Selection, false, startOffset, allowZeroCharWidth);
        }

        /// <summary>
        /// Outside a table, resolves the span through the shape and slide indexes. Inside a table,
        /// it first resolves the cell's shape. With entireCell it returns the whole cell text;
        /// otherwise it returns a sub-span. Example: TextStart 5, startOffset 2 and TextLength 3
        /// give Characters(7, 3).
        /// </summary>
        internal static PowerPoint.TextRange GetTextRange(PPItem item, bool entireCell = false, int startOffset = 0, bool allowZeroCharWidth = false)
        {
            if (item == null)
            {
                return null;
            }

            // if its not in a table then's its easy! Use other method.
            if (!item.IsInTable)
            {
                return GetTextRange(item.TextStart + startOffset, item.TextLength, item.ShapeID, item.SlideID, item.PresentationName, allowZeroCharWidth);
            }

            PowerPoint.Shape cellShape = null;
            PowerPoint.TextRange r = null;

            try
            {
                cellShape = GetTableCell(item);
                r = GetTextRangeFromShape(cellShape);

                if (entireCell)
                {
                    return r;
                }

                return GetCharacters(r, item.TextStart + startOffset, item.TextLength, allowZeroCharWidth);
            }
            finally
            {
                // In entireCell mode r is itself the return value, so it is released only when a
                // narrower span was returned instead.
                if (r != null && !entireCell)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);
                }

                if (cellShape != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cellShape);
                }
            }
        }

        /// <summary>
        /// Resolves the shape holding the item's table and returns the Shape of the cell at
        /// TableRow and TableColumn. These are passed straight to Table.Cell. Null comes back when
        /// the item is not marked as in a table, or when the shape has no table. The shape, table
        /// and cell are released; the cell's shape is the caller's.
        /// </summary>
        internal static PowerPoint.Shape GetTableCell(PPItem item)
        {
            if (item == null)
            {
                return null;
            }

            if (!item.IsInTable)
            {
                return null;
            }

            PowerPoint.Shape shape = null;
            PowerPoint.Table table = null;
            PowerPoint.Cell cell = null;

            try
            {
                shape = GetShape(item);
                if (shape == null)
                {
                    return null;
                }

                if (shape.HasTable != MsoTriState.msoTrue)
                {
                    return null;
                }

                table = shape.Table;
                if (table == null)
                {
                    return null;
                }

                cell = table.Cell(item.TableRow, item.TableColumn);
                if (cell == null)
                {
                    return null;
                }

                return cell.Shape;
            }
            finally
            {

                if (shape != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                }
                if (table != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(table);
                }
                if (cell != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);
                }
            }
        }

        /// <summary>
        /// Locates the item's text by content rather than by position: it searches the shape's
        /// whole text for RangeText. The start is pulled back by the item's length, clamped at 0.
        /// Example: TextStart 40 and TextLength 10 pass 30 as Find's second argument, while
        /// TextStart 4 and TextLength 10 pass 0. The whole range is released; the found range is
        /// returned.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRangeByText(PPItem item)
        {
            PowerPoint.TextRange range = GetShapeTextRange(item);

            try
            {
                if (range == null)
                {
                    return null;
                }

                int startPos = item.TextStart > item.TextLength ? item.TextStart - item.TextLength : 0;
                return range.Find(item.RangeText, startPos);
            }
            finally
            {
                if (range != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                }
            }
        }

        /// <summary>
        /// Cuts a span out of a range. When allowZeroCharWidth is set and the length is exactly 1,
        /// length 0 is requested instead. For example, start 12 with length 1 yields Characters(12,
        /// 0), a zero-length range at position 12, while length 2 stays Characters(12, 2). The
        /// &amp; evaluates both sides, which gives the same result as &amp;&amp; for these bools.
        /// </summary>
        internal static PowerPoint.TextRange GetCharacters(PowerPoint.TextRange textRange, int start, int length, bool allowZeroCharWidth = false)
        {
            if (textRange == null)
            {
                return null;
            }

            return textRange.Characters(start, length == 1 & allowZeroCharWidth ? 0 : length);
        }

        /// <summary>
        /// The shape and slide arguments are positions, used as indexes into the Shapes and Slides
        /// collections. A negative slide index means the active view's slide. A failed shape lookup
        /// returns before the try. Otherwise both the shape and its full text range are released,
        /// and only the character span is returned.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRange(int start,
            int length,
            int shapeIndex,
            int slideIndex,
            string presentation = null,
            bool allowZeroCharWidth = false)
        {
            PowerPoint.Shape sh = GetShape(shapeIndex, slideIndex, presentation);
            PowerPoint.TextRange r = null;
            if (sh == null)
            {
                return null;
            }

            try
            {
                r = GetTextRangeFromShape(sh);
                if (r == null)
                {
                    return null;
                }

                return GetCharacters(r, start, length, allowZeroCharWidth);
            }
            finally
            {
                if (sh != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                }

                if (r != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);
                }
            }
        }

        /// <summary>
        /// Rejects a null or empty selection and resolves the shape from the selection's stored
        /// item by index.
        /// </summary>
        internal static PowerPoint.Shape GetShape(PPSelection sel)
        {
            if (sel == null)
            {
                return null;
            }

            if (sel.IsEmpty)
            {
                return null;
            }

            return GetShape(sel.Selection);
        }

        /// <summary>
        /// Maps each shape's Id to its 1-based position on the slide. For example, shapes with Ids
        /// 2, 5 and 9 give {2:1, 5:2, 9:3}. Those positions are the indexes GetShape expects. An
        /// empty slide yields an empty map, and a repeated Id would make Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<int, int> GetShapeIndexMapForSlide(PowerPoint.Slide slide)
        {
            var map = new Dictionary<int, int>();

            PowerPoint.Shapes shapes = null;

            try
            {
                shapes = slide.Shapes;
                if (shapes == null || shapes.Count <= 0)
                {
                    return map;
                }

                for (int i = 1; i <= shapes.Count; i++)
                {
                    PowerPoint.Shape sh = null;

                    try
                    {
                        sh = shapes[i];
                        if (sh == null)
                        {
                            continue;
                        }

                        map.Add(sh.Id, i);
                    }
                    finally
                    {
                        if (sh != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                        }
                    }
                }

                return map;
            }
            finally
            {
                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }
            }
        }

        /// <summary>
        /// Finds the 1-based position of the shape on the slide by comparing Ids one by one.
        /// Returns -1 when the slide has no shapes or no Id matches. Neither argument is released.
        /// </summary>
        internal static int GetShapeIndex(PowerPoint.Shape shape, PowerPoint.Slide slide)
        {
            PowerPoint.Shapes shapes = null;

            try
            {
                shapes = slide.Shapes;
                if (shapes == null || shapes.Count <= 0)
                {
                    return -1;
                }

                for (int i = 1; i <= shapes.Count; i++)
                {
                    PowerPoint.Shape sh = null;

                    try
                    {
                        sh = shapes[i];
                        if (sh == null)
                        {
                            continue;
                        }

                        if (sh.Id != shape.Id)
                        {
                            continue;
                        }

                        return i;
                    }
                    finally
                    {
                        if (sh != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                        }
                    }
                }

                return -1;
            }
            finally
            {
                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }
            }
        }

        /// <summary>
        /// Resolves the item's shape by its stored shape and slide indexes in its named
        /// presentation; a null item yields null.
        /// </summary>
        internal static PowerPoint.Shape GetShape(PPItem item)
        {
            if (item == null)
            {
                return null;
            }

            return GetShape(item.ShapeID, item.SlideID, item.PresentationName);
        }

        /// <summary>
        /// Index values of 0 or below are rejected before any COM call. The slide is resolved
        /// through GetSlide, so a negative slideIndex selects the slide shown in the active window.
        /// The slide and Shapes collection are released; the shape is returned to the caller.
        /// </summary>
        internal static PowerPoint.Shape GetShape(int shapeIndex, int slideIndex, string presentation = null)
        {
            if (shapeIndex <= 0)
            {
                return null;
            }

            PowerPoint.Slide slide = GetSlide(slideIndex, presentation);
            if (slide == null)
            {
                return null;
            }

            PowerPoint.Shapes shapes = null;

            try
            {
                shapes = slide.Shapes;
                if (shapes == null || shapes.Count <= 0)
                {
                    return null;
                }

                return shapes[shapeIndex];
            }
            finally
            {
                // The slide is no longer needed once its Shapes collection was read, so it is
                // released even when a shape is returned.
                if (slide != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                }

                if (shapes != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                }
            }
        }

        /// <summary>
        /// Resolves the item's character span first, then reads the hyperlink of its mouse-click
        /// action. The span and both action objects are released, and only the Hyperlink is
        /// returned.
        /// </summary>
        internal static PowerPoint.Hyperlink GetHyperlinkFromTextRange(PPItem item)
        {
            PowerPoint.TextRange range = GetTextRange(item);
            if (range == null)
            {
                return null;
            }

            PowerPoint.ActionSettings settings = null;
            PowerPoint.ActionSetting setting = null;

            try
            {
                settings = range.ActionSettings;
                if (settings == null)
                {
                    return null;
                }

                setting = settings[PpMouseActivation.ppMouseClick];
                if (setting == null)
                {
                    return null;
                }

                return setting.Hyperlink;
            }
            finally
            {
                if (setting != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(setting);
                }

                if (settings != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(settings);
                }

                if (range != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                }
            }
        }

        #endregion

        #region Getting Specific items by index
        /// <summary>
        /// First tries the slide at the item's stored index and accepts it only if its Name equals
        /// SlideName. Otherwise it scans every slide of the item's presentation and returns the
        /// first one with that name. This still finds the slide when its position has changed. The
        /// item must not be null.
        /// </summary>
        internal static PowerPoint.Slide GetSlide(PPItem item)
        {
            PowerPoint.Slide slide = GetSlide(item.SlideID, item.PresentationName);

            bool slideNeedsToBeReleased = false;
            PowerPoint.Presentation presentation = null;
            PowerPoint.Slides slides = null;

            try
            {
                if (slide != null && slide.Name == item.SlideName)
                {
                    return slide;
                }

                // Once the fast path has failed, the slide found by index is only an intermediate
                // and is released in the finally.
                slideNeedsToBeReleased = true;

                presentation = GetPresentation(item.PresentationName);
                slides = presentation?.Slides;

                if (slides == null || slides.Count <= 0)
                {
                    return null;
                }

                for (int i = 1; i <= slides.Count; i++)
                {
                    PowerPoint.Slide thisSlide = null;
                    // Every slide visited in the scan is released except the one that matches,
                    // which becomes the return value.
                    bool needToRelease = true;

                    try
                    {
                        thisSlide = slides[i];
                        if (thisSlide == null)
                        {
                            continue;
                        }

                        if (thisSlide.Name != item.SlideName)
                        {
                            continue;
                        }

                        needToRelease = false;
                        return thisSlide;
                    }
                    finally
                    {
                        if (needToRelease && thisSlide != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(thisSlide);
                        }
                    }
                }

                return null;
            }
            finally
            {
                if (slideNeedsToBeReleased && slide != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                }

                if (slides != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
                }

                if (presentation != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(presentation);
                }
            }
        }

        /// <summary>
        /// Rejects a null selection, an empty one, or one without a stored item, then resolves the
        /// slide by the item's index. Unlike the PPItem overload, it does not verify the slide
        /// name.
        /// </summary>
        internal static PowerPoint.Slide GetSlide(PPSelection selection)
        {
            if (selection == null)
            {
                return null;
            }

            if (selection.IsEmpty)
            {
                return null;
            }

            if (selection.Selection == null)
            {
                return null;
            }

            return GetSlide(selection.Selection.SlideID, selection.Selection.PresentationName);
        }

        /// <summary>
        /// A negative index (the default) returns the slide of the active window's view, regardless
        /// of the presentation argument. Zero or a positive index goes to the Slides indexer of the
        /// named or active presentation. The presentation is fetched and released on both paths, as
        /// are the window and view.
        /// </summary>
        internal static PowerPoint.Slide GetSlide(int slideIndex = -1, string presentation = null)
        {
            PowerPoint.Presentation pres = GetPresentation(presentation);
            bool releasePpt = false;
            PowerPoint.Slides slides = null;
            PowerPoint._Application app = null;
            PowerPoint.DocumentWindow active = null;
            PowerPoint.View view = null;

            try
            {
                if (slideIndex < 0)
                {
                    app = GetPowerPointApp(out releasePpt);
                    active = app?.ActiveWindow;
                    view = active?.View;
                    if (view == null)
                    {
                        return null;
                    }

                    return (PowerPoint.Slide)view.Slide;
                }

                slides = pres?.Slides;
                if (slides == null || slides.Count <= 0)
                {
                    return null;
                }

                return slides[slideIndex];
            }
            finally
            {
                if (pres != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pres);
                }

                if (slides != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
                }

                if (active != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(active);
                }

                if (view != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(view);
                }

                // Matches the ownership rule of GetPowerPointApp: the application is released only
                // when it came from the fallback, never when it is the add-in's host.
                if (releasePpt && app != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }
            }
        }
        #endregion

        /// <summary>
        /// Recognizes a picture placeholder. The shape must be a placeholder without a text frame.
        /// Its contained type must be a picture or a linked picture, and its PictureFormat must be
        /// available. Any failed test yields false, and a null shape yields false at once.
        /// </summary>
        internal static bool IsPlaceholderPicture(PowerPoint.Shape sh)
        {
            PowerPoint.PlaceholderFormat placeholderFormat = null;
            PowerPoint.PictureFormat pictureFormat = null;

            try
            {
                if (sh == null)
                {
                    return false;
                }

                if (sh.Type != MsoShapeType.msoPlaceholder)
                {
                    return false;
                }

                if (sh.HasTextFrame == MsoTriState.msoTrue)
                {
                    return false;
                }

                placeholderFormat = sh.PlaceholderFormat;
                if (placeholderFormat == null)
                {
                    return false;
                }

                if (placeholderFormat.ContainedType != MsoShapeType.msoPicture && sh.PlaceholderFormat.ContainedType != MsoShapeType.msoLinkedPicture)
                {
                    return false;
                }

                pictureFormat = sh.PictureFormat;
                if (pictureFormat == null)
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (pictureFormat != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pictureFormat);
                }

                if (placeholderFormat != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(placeholderFormat);
                }
            }
        }

        /// <summary>
        /// Reads a link stored in the screen tip of a range's click hyperlink. probablyLinked is
        /// true for a Mixed action, where the range covers text with differing actions, and the
        /// link is then null. Otherwise the action must be Hyperlink with a non-empty ScreenTip.
        /// The ExcelLink built from that tip is returned even when it is invalid, and
        /// probablyLinked mirrors its IsValid.
        /// </summary>
        internal static ExcelLink GetLinkFromTextRange(PowerPoint.TextRange textRange, out bool probablyLinked)
        {
            probablyLinked = false;

            if (textRange == null)
            {
                return null;
            }

            PowerPoint.ActionSettings actionSettings = null;
            PowerPoint.ActionSetting actionSetting = null;
            PowerPoint.Hyperlink hyperlink = null;

            try
            {
                actionSettings = textRange.ActionSettings;
                if (actionSettings == null)
                {
                    return null;
                }

                actionSetting = actionSettings[PpMouseActivation.ppMouseClick];
                if (actionSetting == null)
                {
                    return null;
                }

                // A Mixed action cannot be inspected as one hyperlink, so it is reported as a
                // likely link without parsing anything.
                if (actionSetting.Action == PpActionType.ppActionMixed)
                {
                    probablyLinked = true;
                    return null;
                }

                if (actionSetting.Action != PpActionType.ppActionHyperlink)
                {
                    return null;
                }

                hyperlink = actionSetting.Hyperlink;
                if (hyperlink == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(hyperlink.ScreenTip))
                {
                    return null;
                }

                var link = new ExcelLink(hyperlink.ScreenTip);
                probablyLinked = link.IsValid;

                return link;
            }
            finally
            {
                if (actionSetting != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSetting);
                }

                if (actionSettings != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSettings);
                }

                if (hyperlink != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(hyperlink);
                }
            }
        }

        /// <summary>
        /// Returns the slide's current 1-based position in its presentation, which changes when
        /// slides move; a null slide is not guarded against.
        /// </summary>
        internal static int GetSlideIndex(PowerPoint.Slide slide)
        {
            return slide.SlideIndex;
        }

        /// <summary>
        /// Returns the whole text of the item's table cell or shape, choosing by IsInTable. The
        /// intermediate shape is released. The source item must not be null, because IsInTable is
        /// read before any check.
        /// </summary>
        internal static PowerPoint.TextRange GetTextRangeOfShape(PPItem source)
        {
            PowerPoint.Shape sh = null;

            try
            {
                sh = source.IsInTable ? GetTableCell(source) : GetShape(source);
                return GetTextRangeFromShape(sh);
            }
            finally
            {
                if (sh != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                }
            }
        }
    }
}
