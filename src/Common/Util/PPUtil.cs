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
        internal static PowerPoint._Application GetPowerPointApp(out bool release)
        {
            PowerPoint._Application app = ThisAddIn.Instance?.HostApplication as PowerPoint._Application;
            release = app == null;
            return app ?? COMUtil.GetCOMObject<PowerPoint._Application>(COMNames.PowerPoint);
        }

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

                if (presentations == null || presentations.Count <= 0)
                {
                    return null;
                }

                return presentations[(object)name];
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

            return null;
        }

        private static bool HandleAddingNewTitleToSlideInternal(PowerPoint.Slide s, string title)
        {
            PowerPoint.Shapes shapes = null;
            PowerPoint.Shape sh = null;
            PowerPoint.TextFrame txtShapeFrame = null;
            PowerPoint.TextRange txtRange = null;

            try
            {
                if (s.Layout == PpSlideLayout.ppLayoutBlank)
                {
                    return false;
                }

                shapes = s.Shapes;
                if (shapes == null)
                {
                    return false;
                }

                sh = shapes.AddTitle();
                if (sh == null)
                {
                    return false;
                }

                if (sh.HasTextFrame != MsoTriState.msoTrue)
                {
                    return false;
                }

                txtShapeFrame = sh.TextFrame;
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

                if (sh != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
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

        internal static void AddNewTitleToSlide(PowerPoint.Slide s, string title)
        {
            if (HandleAddingNewTitleToSlideInternal(s, title))
            {
                return;
            }

            ReplaceCurrentTitleWithSelectedShape();
        }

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

        internal static PowerPoint.Shape GetShapeFromTextRange(PowerPoint.TextRange r)
        {
            PowerPoint.TextFrame txtFrame = null;
            object txtFrameParent = null;
            bool weNeedToReleaseThatThingToo = false;

            try
            {
                txtFrame = (PowerPoint.TextFrame)r.Parent;
                if (txtFrame == null)
                {
                    return null;
                }

                txtFrameParent = txtFrame.Parent;

                if (txtFrameParent is PowerPoint.Shape shape)
                {
                    return shape;
                }

                weNeedToReleaseThatThingToo = true;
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

                if (weNeedToReleaseThatThingToo && txtFrameParent != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(txtFrameParent);
                }
            }
        }

        private static object GetTextRangeFromHyperlinkFast(PowerPoint.Hyperlink l)
        {
            PowerPoint.ActionSetting actionSetting = null;

            try
            {
                if (l == null)
                {
                    return null;
                }

                actionSetting = (PowerPoint.ActionSetting)l.Parent;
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

        internal static PowerPoint.TextRange GetTextRangeFromHyperlink(PowerPoint.Hyperlink l)
        {
            object actionSettingParent = null;
            object textRangeParent = null;
            bool shouldRelease = false;
            bool needParentRelease = false;

            try
            {
                actionSettingParent = GetTextRangeFromHyperlinkFast(l);

                if (actionSettingParent == null)
                {
                    return null;
                }

                if (actionSettingParent is PowerPoint.TextRange tr)
                {
                    // dont feel like deep diving this
                    return tr;
                }

                textRangeParent = ((PowerPoint.ActionSettings)actionSettingParent).Parent;
                shouldRelease = true;

                if (textRangeParent is PowerPoint.TextRange range)
                {
                    return range;
                }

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

        internal static PowerPoint.TextRange GetTextRangeFromShape(PowerPoint.Shape s)
        {
            PowerPoint.TextFrame txtFrame = null;

            try
            {
                if (s == null)
                {
                    return null;
                }

                if (s.HasTextFrame != MsoTriState.msoTrue)
                {
                    return null;
                }

                txtFrame = s.TextFrame;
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

        internal static PowerPoint.TextRange GetSlideTitle(PowerPoint.Slide s)
        {
            PowerPoint.Shape sh = GetSlideTitleShape(s);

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

        internal static PowerPoint.Shape GetSlideTitleShape(PowerPoint.Slide s)
        {
            PowerPoint.Shapes shapes = null;

            try
            {
                shapes = s.Shapes;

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

        internal static PowerPoint.TextRange GetSlideTitleRange(PowerPoint.Slide s)
        {
            return GetTextRangeFromShape(GetSlideTitleShape(s));
        }

        internal static PowerPoint.Hyperlink GetHyperlink(PowerPoint.TextRange r)
        {
            PowerPoint.ActionSetting actionSetting = null;
            PowerPoint.ActionSettings actionSettingThings = null;

            try
            {
                actionSettingThings = r.ActionSettings;
                if (actionSettingThings == null)
                {
                    return null;
                }

                actionSetting = actionSettingThings[PpMouseActivation.ppMouseClick];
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

                if (actionSettingThings != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(actionSettingThings);
                }
            }
        }

        internal static PowerPoint.TextRange GetShapeTextRange(PPItem p)
        {
            return GetTextRangeFromShape(GetShape(p));
        }

        #region Getting SELECTED TextRange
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

        internal static PowerPoint.TextRange GetTextRange(PPItem i, bool entireCell = false, int startOffset = 0, bool allowZeroCharWidth = false)
        {
            if (i == null)
            {
                return null;
            }

            // if its not in a table then's its easy! Use other method.
            if (!i.IsInTable)
            {
                return GetTextRange(i.TextStart + startOffset, i.TextLength, i.ShapeID, i.SlideID, i.PresentationName, allowZeroCharWidth);
            }

            PowerPoint.Shape cellShape = null;
            PowerPoint.TextRange r = null;

            try
            {
                cellShape = GetTableCell(i);
                r = GetTextRangeFromShape(cellShape);

                if (entireCell)
                {
                    return r;
                }

                return GetCharacters(r, i.TextStart + startOffset, i.TextLength, allowZeroCharWidth);
            }
            finally
            {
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

        internal static PowerPoint.Shape GetTableCell(PPItem i)
        {
            if (i == null)
            {
                return null;
            }

            if (!i.IsInTable)
            {
                return null;
            }

            PowerPoint.Shape shape = null;
            PowerPoint.Table table = null;
            PowerPoint.Cell cell = null;

            try
            {
                shape = GetShape(i);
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

                cell = table.Cell(i.TableRow, i.TableColumn);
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

        internal static PowerPoint.TextRange GetTextRangeByText(PPItem p)
        {
            PowerPoint.TextRange range = GetShapeTextRange(p);

            try
            {
                if (range == null)
                {
                    return null;
                }

                int startPos = p.TextStart > p.TextLength ? p.TextStart - p.TextLength : 0;
                return range.Find(p.RangeText, startPos);
            }
            finally
            {
                if (range != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                }
            }
        }

        internal static PowerPoint.TextRange GetCharacters(PowerPoint.TextRange r, int start, int length, bool allowZeroCharWidth = false)
        {
            if (r == null)
            {
                return null;
            }

            return r.Characters(start, length == 1 & allowZeroCharWidth ? 0 : length);
        }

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

        internal static Dictionary<int, int> GetSHapeIndexMapForSlide(PowerPoint.Slide slide)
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

        internal static int GetShapeIndex(PowerPoint.Shape s, PowerPoint.Slide slide)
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

                        if (sh.Id != s.Id)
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

        internal static PowerPoint.Shape GetShape(PPItem p)
        {
            if (p == null)
            {
                return null;
            }

            return GetShape(p.ShapeID, p.SlideID, p.PresentationName);
        }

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

        internal static PowerPoint.Hyperlink GetHyperlinkFromTextRange(PPItem i)
        {
            PowerPoint.TextRange range = GetTextRange(i);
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
                    bool needToRelesase = true;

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

                        needToRelesase = false;
                        return thisSlide;
                    }
                    finally
                    {
                        if (needToRelesase && thisSlide != null)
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

                if (releasePpt && app != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }
            }
        }
        #endregion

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

        internal static ExcelLink GetLinkFromTextRange(PowerPoint.TextRange r, out bool probablyLinked)
        {
            probablyLinked = false;

            if (r == null)
            {
                return null;
            }

            PowerPoint.ActionSettings actionSettings = null;
            PowerPoint.ActionSetting actionSetting = null;
            PowerPoint.Hyperlink h = null;

            try
            {
                actionSettings = r.ActionSettings;
                if (actionSettings == null)
                {
                    return null;
                }

                actionSetting = actionSettings[PpMouseActivation.ppMouseClick];
                if (actionSetting == null)
                {
                    return null;
                }

                if (actionSetting.Action == PpActionType.ppActionMixed)
                {
                    probablyLinked = true;
                    return null;
                }

                if (actionSetting.Action != PpActionType.ppActionHyperlink)
                {
                    return null;
                }

                h = actionSetting.Hyperlink;
                if (h == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(h.ScreenTip))
                {
                    return null;
                }

                var l = new ExcelLink(h.ScreenTip);
                probablyLinked = l.IsValid;

                return l;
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

                if (h != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(h);
                }
            }
        }

        internal static int GetSlideIndex(PowerPoint.Slide s)
        {
            return s.SlideIndex;
        }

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
