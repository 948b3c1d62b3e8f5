/*
 * Builds and refreshes a table-of-contents slide in the active PowerPoint presentation, and works
 * out whether the current slide's title can be set from the selection. A TOC slide is recognised
 * by a marker in its name or by a tag that lists, separated by ';', the GUIDs of the slides it
 * covers; each covered slide keeps its own GUID in another tag, so entries follow slides when they
 * move. A refresh names or creates a title box and a body text box. It fills the body with one
 * "title, tab, number" line per tagged slide in slide-number order, then sets a right tab stop,
 * the font and the paragraph format. Most methods release every COM object they obtain in a
 * finally block, including the slide handed to RefreshTocSlide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Util;
using IxreLio.Common.UX;
using PPUtil = IxreLio.Common.Util.PPUtil;

namespace IxreLio.PowerPoint.TOC
{
    using Shapes = Microsoft.Office.Interop.PowerPoint.Shapes;
    public static class TocController
    {
        /// <summary>
        /// Shape name given to the body text box that holds the entries; GetNamedShape finds that
        /// box again by this name on later refreshes.
        /// </summary>
        private const string TocID = "VV_TOC";
        /// <summary>
        /// Prefix of a TOC slide's Name; GetTocSlideName appends a GUID, and IsTocSlide looks for
        /// the prefix with Contains.
        /// </summary>
        private const string TocID_Slide = "VV_TOC_SLIDE";
        /// <summary>
        /// Tag key under which each slide stores its own GUID, written by SetTocIdForSlide.
        /// </summary>
        private const string TocID_SlideID = "VV_TOC_SLIDEID";
        /// <summary>
        /// Shape name given to the TOC title; GetTocTextRange skips a shape with this name, so the
        /// title is never taken as the body or deleted.
        /// </summary>
        private const string TocID_Title = "VV_TOC_TITLE";
        /// <summary>
        /// Tag key on the TOC slide that holds the ';'-joined GUIDs of the slides to list; a
        /// non-empty value also makes IsTocSlide return true.
        /// </summary>
        private const string TocID_SlidesIncludes = "VV_TOC_SLIDERANGE";
        private const char SlideRangeSeparator = ';';

        /// <summary>
        /// Cached result of UpdateSlideTitleState; HandleSetAsSlideTitleBtnClick branches on it
        /// without recomputing, so it reflects whatever the last update saw.
        /// </summary>
        internal static SlideTitleState SlideTitleState { get; private set; }
        /// <summary>
        /// Cases, in order: no slide gives NoTitleNoSelection. With no selected shape, the result
        /// depends only on whether a title shape exists. If the title itself is selected, the
        /// result is HasTitleIsSelected. A title plus a selection without text counts as
        /// HasTitleNoSelection. A title with empty text plus selected text gives
        /// NoTitleSelectionCanBeUsed. A title with text plus selected text gives
        /// HasTitleSelectionCanBeUsed. No title plus selected text gives NoTitleSelectionCanBeUsed.
        /// </summary>
        internal static void UpdateSlideTitleState()
        {
            var slide = PPUtil.GetSlide();
            Shape titleShape = null;
            var selectedShape = PPUtil.GetFirstSelectedShape();
            TextRange titleTextRange = null;
            TextRange selectionTextRange = null;

            if (slide == null)
            {
                SlideTitleState = SlideTitleState.NoTitleNoSelection;
                return;
            }

            try
            {
                titleShape = PPUtil.GetSlideTitleShape(slide);
                if (selectedShape == null)
                {
                    if (titleShape != null)
                    {
                        SlideTitleState = SlideTitleState.HasTitleNoSelection;
                        return;
                    }

                    SlideTitleState = SlideTitleState.NoTitleNoSelection;
                    return;
                }

                selectionTextRange = PPUtil.GetTextRangeFromShape(selectedShape);
                bool hasSelectionTextRangeWithText =
                    selectionTextRange != null && !string.IsNullOrEmpty(selectionTextRange.Text);

                if (titleShape != null)
                {
                    // A matching Id means the user has selected the title shape itself, so there
                    // is nothing to copy.
                    if (selectedShape.Id == titleShape.Id)
                    {
                        SlideTitleState = SlideTitleState.HasTitleIsSelected;
                        return;
                    }

                    if (!hasSelectionTextRangeWithText)
                    {
                        SlideTitleState = SlideTitleState.HasTitleNoSelection;
                        return;
                    }

                    titleTextRange = PPUtil.GetTextRangeFromShape(titleShape);
                    // A title shape whose text is empty is treated as no title, so the selection
                    // may fill it without a replace prompt.
                    if (titleTextRange == null || string.IsNullOrEmpty(titleTextRange.Text))
                    {
                        SlideTitleState = SlideTitleState.NoTitleSelectionCanBeUsed;
                        return;
                    }

                    SlideTitleState = SlideTitleState.HasTitleSelectionCanBeUsed;
                    return;
                }

                if (hasSelectionTextRangeWithText)
                {
                    SlideTitleState = SlideTitleState.NoTitleSelectionCanBeUsed;
                    return;
                }


                SlideTitleState = SlideTitleState.NoTitleNoSelection;
            }
            finally
            {
                // Release happens in finally so that every early return above frees the wrappers
                // it created.
                if (slide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                if (titleTextRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(titleTextRange);
                if (titleShape != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(titleShape);
                if (selectedShape != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectedShape);
                if (selectionTextRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectionTextRange);
            }
        }
        /// <summary>
        /// The tag check also recognises a slide that carries a slide-range tag but whose name
        /// lacks the marker.
        /// </summary>
        internal static bool IsTocSlide(Slide s)
        {
            if (s == null) return false;
            if (s.Name.Contains(TocID_Slide)) return true;
            if (!string.IsNullOrEmpty(GetTocSlideRangeTagFromSlide(s))) return true;
            return false;
        }
        public static bool CurrentSlideIsTocSlide()
        {
            var slide = PPUtil.GetSlide();
            if (slide == null) return false;
            return IsTocSlide(slide);
        }

        private static void ShowTocSlideSettingsPane(Slide s, Presentation p, bool isCreation = false)
        {
            // The pane receives the slide and presentation with isCreation passed through; a null
            // pane is ignored.
            TaskPaneController.WithTaskPane(ThisAddIn.Instance.TocSlidePane, delegate (TocPropertyPane pane)
            {
                if (pane == null) return;
                pane.UpdateSlide(s, p, isCreation);
            });
        }
        public static void AdjustTocSlideSettings(bool fromSelectionChange = false)
        {
            var slide = PPUtil.GetSlide();
            var presentation = PPUtil.GetPresentation();
            if (slide == null || presentation == null) return;

            try
            {
                if (!IsTocSlide(slide))
                {
                    // When triggered by a selection change, the message appears inside the pane
                    // instead of a pop-up notification, so browsing slides doesn't raise dialogs.
                    if (fromSelectionChange)
                    {
                        TaskPaneController.WithTaskPane(ThisAddIn.Instance.TocSlidePane, delegate (TocPropertyPane pane)
                        {
                            if (pane == null) return;
                            pane.SetMessageView(Notifications.GetKnownErrorMessage(KnownError.NoTocSlideSelected));
                        });
                    }
                    else
                    {
                        Notifications.ShowKnownError(KnownError.NoTocSlideSelected);
                    }

                    return;
                }
                ShowTocSlideSettingsPane(slide, presentation);
            }
            finally
            {
                if (slide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                if (presentation != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(presentation);
            }
        }
        /// <summary>
        /// Inserts a new TOC slide and opens the settings pane in creation mode; if no slide could
        /// be created, the pane is not opened.
        /// </summary>
        public static void AddNewToCSlide()
        {
            var tocSlide = CreateTOCSlide();
            var presentation = PPUtil.GetPresentation();
            try
            {
                if (tocSlide == null) return;
                ShowTocSlideSettingsPane(tocSlide, presentation, isCreation: true);
            }
            finally
            {
                if (tocSlide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(tocSlide);
                if (presentation != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(presentation);
            }
            // Runs after the COM objects are released and also when creation returned null, so the
            // dynamic buttons re-evaluate in either case.
            ThisAddIn.Instance.InvalidateDynamicButtons();
        }
        public static void UpdateTOC()
        {
            var tocSlide = PPUtil.GetSlide();
            if (tocSlide == null) return;

            // initialSetUp is false, so an existing non-empty title text is kept on refresh.
            RefreshTocSlide(tocSlide, false); // releases tocSlide
        }
        /// <summary>
        /// True only when the selected text is non-empty and at most 200 characters; any COM
        /// exception while reading the text falls through to false.
        /// </summary>
        internal static bool CanSetCurrentShapeAsSlideTitle()
        {
            var s = PPUtil.GetSlide();
            var range = PPUtil.GetSelectedTextRange();
            try
            {
                if (range == null) return false;
                if (string.IsNullOrEmpty(range.Text)) return false;
                // Example: a 201-character selection returns false, and a 200-character one
                // returns true.
                if (range.Text.Length < 0 || range.Text.Length > 200) return false;
                return true;
            }
            catch { }
            finally
            {
                if (s != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                if (range != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
            }
            return false;
        }
        /// <summary>
        /// Acts on the cached SlideTitleState. HasTitleNoSelection selects the existing title.
        /// NoTitleSelectionCanBeUsed promotes the selected shape through PPUtil.
        /// HasTitleSelectionCanBeUsed copies text into the title after confirmations. Any other
        /// state does nothing.
        /// </summary>
        internal static void HandleSetAsSlideTitleBtnClick()
        {
            var s = PPUtil.GetSlide();
            var range = PPUtil.GetSelectedTextRange();
            var shape = PPUtil.GetFirstSelectedShape();
            Shapes shapes = null;
            TextRange titleRange = null;
            TextRange shapeRange = null;

            try
            {
                if (s == null) return;
                var title = PPUtil.GetSlideTitleShape(s);

                switch (SlideTitleState)
                {
                    case SlideTitleState.HasTitleNoSelection:
                        if (title == null) return;
                        title.Select();
                        break;
                    case SlideTitleState.NoTitleSelectionCanBeUsed:
                        PPUtil.ReplaceCurrentTitleWithSelectedShape();
                        // The cache is set directly so the UI sees the new title as selected
                        // without calling UpdateSlideTitleState again.
                        SlideTitleState = SlideTitleState.HasTitleIsSelected;
                        break;
                    case SlideTitleState.HasTitleSelectionCanBeUsed:
                        if (range == null) return;
                        shapes = s.Shapes;
                        if (shapes == null) return;
                        var text = range.Text;
                        // When the selected text range is empty, the full text of the first
                        // selected shape is used instead; if that is empty too, the user is told
                        // and nothing changes.
                        if (string.IsNullOrEmpty(text))
                        {
                            shapeRange = PPUtil.GetTextRangeFromShape(shape);
                            text = shapeRange?.Text;
                            if (string.IsNullOrEmpty(text))
                            {
                                Notifications.ShowInformation("The shape you have selected does not have a text.");
                                return;
                            }
                        }

                        // Over 100 characters needs confirmation. Together with the 200 limit in
                        // CanSetCurrentShapeAsSlideTitle, lengths 101 to 200 prompt and shorter
                        // texts go straight through.
                        if (text.Length > 100 && MessageBox.Show("The text you have selected appears to be very long. Are you sure you want to set this as the slide title?", "Title is very long", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                        // Without a title placeholder the selected shape itself becomes the title,
                        // so no replace prompt is needed.
                        if (shapes.HasTitle != Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            PPUtil.ReplaceCurrentTitleWithSelectedShape();
                            return;
                        }


                        if (MessageBox.Show("This slide already has a title, are you sure you want to replace the current title?", "Slide already has a title", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
                            DialogResult.Yes) return;
                        // The title is read again from Shapes; if it or its text range is missing,
                        // a new title carrying the text is added.
                        title = shapes.Title;
                        if (title == null)
                        {
                            PPUtil.AddNewTitleToSlide(s, text);
                            return;
                        }

                        titleRange = PPUtil.GetTextRangeFromShape(title);
                        if (titleRange == null)
                        {
                            PPUtil.AddNewTitleToSlide(s, text);
                            return;
                        }
                        // Only the text is copied; the selected shape stays on the slide
                        // unchanged.
                        titleRange.Text = text;
                        break;
                }
            }
            finally
            {
                if (shapeRange != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shapeRange);
                if (shape != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                if (s != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                if (range != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                if (shapes != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                if (titleRange != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(titleRange);
            }
        }
        /// <summary>
        /// Takes ownership of slide and releases it in finally, so callers must not use it
        /// afterwards. With initialSetUp true the title text is always reset; with false a
        /// non-empty title is kept.
        /// </summary>
        internal static void RefreshTocSlide(Slide slide, bool initialSetUp = true)
        {
            TextRange toc = null;

            try
            {
                if (slide == null)
                {
                    Notifications.ShowError("The Slide for the Table of Contents could not be created. Please check if it already exists.");
                    return;
                }

                if (!IsTocSlide(slide))
                {
                    Notifications.ShowKnownError(KnownError.NoTocSlideSelected);
                    return;
                }

                // The title must be named TocID_Title before GetTocTextRange scans the slide,
                // because that scan skips only that name and deletes other shapes after the first
                // text shape.
                CreateTOCTitle(slide, initialSetUp);
                toc = CreateTocTextRange(slide);

                if (toc == null)
                {
                    Notifications.ShowError("The Table of Contents could not be created. Please try again.");
                    return;
                }

                FillTOC(toc, slide);
                LayoutTOC(toc, slide);
                Notifications.ShowInformation("Table of Contents have been updated.");
            }
            finally
            {
                if (slide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                if (toc != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(toc);
            }
            // Runs after the slide is released and also after the early error returns, so button
            // states are refreshed in each case.
            ThisAddIn.Instance.InvalidateDynamicButtons();
        }
        /// <summary>
        /// Uses the slide's existing title or creates a text box at the top edge, then names it
        /// TocID_Title. The default heading is written on initial setup or when the title is empty.
        /// </summary>
        private static void CreateTOCTitle(Slide tocSlide, bool initialSetUp = true)
        {
            TextRange title = PPUtil.GetSlideTitle(tocSlide);

            try
            {
                if (title == null) title = CreateTextBox(tocSlide, 0);
                NameTextRange(title, TocID_Title);
                if (title == null) return;
                if (!initialSetUp && !string.IsNullOrEmpty(title.Text)) return;
                title.Text = @"TABLE OF CONTENTS";
            }
            finally
            {
                if (title != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(title);
            }
        }
        /// <summary>
        /// Lookup order: first the shape named TocID. Otherwise it scans all shapes, skips the
        /// title, and takes the first placeholder or text box that has a text range, deleting every
        /// later non-title shape. With no candidate it creates a text box at 10% of the layout
        /// height, e.g. height 540 gives top 54. Shapes before the first candidate are kept.
        /// </summary>
        private static TextRange GetTocTextRange(Slide slide)
        {            
            var named = GetNamedShape(slide, TocID);
            if (named != null) return named;

            Shapes shapes = null;
            CustomLayout layout = null;

            try
            {
                var hasTextRange = false;
                TextRange textRange = null;

                shapes = slide.Shapes;
                layout = slide.CustomLayout;

                if (shapes == null || shapes.Count <= 0) return CreateTextBox(slide, layout.Height * 0.1f);
                var shapeCount = shapes.Count;
                for (var i = 1; i <= shapeCount; i++)
                {
                    Shape s = null;
                    try
                    {
                        s = shapes[i];
                        if (s == null) continue;
                        if (s.Name.Equals(TocID_Title)) continue;
                        if (hasTextRange)
                        {
                            // Deleting shifts later shapes down by one, so the index and count
                            // step back to revisit the same slot. Example: four shapes with text
                            // at 2; at i=3 shape 3 is deleted, the count becomes 3, and the next
                            // pass checks slot 3 again, which is the former shape 4.
                            s.Delete();
                            shapeCount--;
                            i--;
                            continue;
                        }

                        // Only placeholders and text boxes are candidates; other shape types
                        // before the first match are left alone.
                        if (s.Type != Microsoft.Office.Core.MsoShapeType.msoPlaceholder &&
                            s.Type != Microsoft.Office.Core.MsoShapeType.msoTextBox) continue;
                        textRange = PPUtil.GetTextRangeFromShape(s);
                        if (textRange == null) continue;
                        hasTextRange = true;
                    }
                    finally
                    {
                        if (s != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                    }
                }

                if (textRange == null) return CreateTextBox(slide, layout.Height*0.1f);
                return textRange;
            }
            finally
            {
                if (shapes != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                if (layout != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(layout);
            }
        }
        private static TextRange CreateTocTextRange(Slide tocSlide)
        {
            var toc = GetTocTextRange(tocSlide);
            if (toc == null) return null;
            // Naming the shape TocID lets the next refresh find it at once through GetNamedShape,
            // skipping the scan and deletions.
            NameTextRange(toc, TocID);

            return toc;
        }
        private static void LayoutTOC(TextRange toc, Slide slide)
        {
            
            AdjustTOCTextPaddingRuler(toc, slide);
            AdjustTOCParagraphFormat(toc);
        }

        internal static string GetTocIdFromSlide(Slide s)
        {
            // Returns the slide's own GUID tag, which SetTocIdForSlide or GetSlideIdsForTocIds
            // writes.
            return PPUtil.GetTagValue(s, TocID_SlideID);
        }

        internal static string SetTocIdForSlide(Slide slide)
        {
            // A fresh GUID on every call, which overwrites any earlier tag value on the slide.
            var id = Guid.NewGuid().ToString();
            PPUtil.SetTagValue(slide, TocID_SlideID, id);

            return id;
        }
        /// <summary>
        /// Maps each slide's GUID to its current index and writes GUIDs where they are missing or
        /// repeated, so it changes tags as a side effect. Example: slides A(g1), B(untagged), C(g1)
        /// give {g1:1, new:2, new:3}.
        /// </summary>
        internal static Dictionary<string, int> GetSlideIdsForTocIds(Presentation p)
        {
            Slides slides = null;
            var result = new Dictionary<string, int>();
            try
            {
                slides = p.Slides;
                if (slides == null) return result;
                if (slides.Count<=0) return result;
                // Count is read on each pass of the loop.
                for (var i = 1; i <= slides.Count; i++)
                {
                    Slide s = null;
                    try
                    {
                      s = slides[i];
                      if (s == null) continue;
                      var id = PPUtil.GetTagValue(s, TocID_SlideID);
                      // On a repeated GUID the earlier slide keeps it and the later one gets a new
                      // GUID, so a range naming that GUID points at the earlier slide. Keys are
                      // never empty.
                      if (string.IsNullOrEmpty(id) || result.ContainsKey(id)) id = SetTocIdForSlide(s);
                      result.Add(id, PPUtil.GetSlideIndex(s));

                    }
                    finally
                    {
                        if (s != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                    }

                }

                return result;
            }
            finally
            {
                if (slides != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
            }
        }

        internal static void SetTocSlideRangeForTocSlide(Slide slide, List<TocSlide> slides)
        {
            var tocSlideIds = new List<string>();

            foreach (var s in slides)
            {
                tocSlideIds.Add(s.TocID);
            }
            // Stores the IDs in list order, e.g. ["a","b"] becomes "a;b"; FillTOC re-sorts by
            // slide number, so this order does not affect the output.
            PPUtil.SetTagValue(slide, TocID_SlidesIncludes, string.Join(SlideRangeSeparator.ToString(), tocSlideIds));
        }
        internal static string GetTocSlideRangeTagFromSlide(Slide slide)
        {
            return PPUtil.GetTagValue(slide, TocID_SlidesIncludes);
        }
        /// <summary>
        /// Returns null when the tag is missing or empty. Splitting non-empty text always yields at
        /// least one item; an empty item from "a;;b" matches no key, because GUIDs are never empty.
        /// </summary>
        internal static List<string> GetTocSlideRangeFromTocSlide(Slide slide)
        {
            var value = GetTocSlideRangeTagFromSlide(slide);
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                var values = value.Split(new []{SlideRangeSeparator});
                if (values.Length == 0) return null;
                return values.ToList();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Clears the body first, so it ends up empty when there are no IDs. Each ID found in the
        /// map adds the line "title, tab, slide number"; IDs that are not found and slides with no
        /// or empty title are skipped. Lines are then appended in slide-number order, whatever
        /// order the tag holds.
        /// </summary>
        private static void FillTOC(TextRange toc, Slide tocSlide)
        {
            toc.Text = "";
            var p = PPUtil.GetPresentation();
            Slides slides = null;
            // Runs before the range check, so every slide gets a GUID tag even when this TOC lists
            // none.
            var slideIndexes = GetSlideIdsForTocIds(p);
            var tocIds = GetTocSlideRangeFromTocSlide(tocSlide);
            var slideNumbers = new Dictionary<int, string>();
            if (tocIds == null || tocIds.Count <= 0) return;
            try
            {
                slides = p?.Slides;
                if (slides == null || slides.Count <= 0) return;
                foreach (var tocId in tocIds)
                {
                    Slide s = null;
                    TextRange titleRange = null;
                    try
                    {
                        if (!slideIndexes.TryGetValue(tocId, out var index)) continue;
                        // Indices come from the map built in this same call, so they match the
                        // current slide order.
                        s = slides[index];
                        if (s == null) continue;
                        titleRange = PPUtil.GetSlideTitle(s);
                        if (titleRange == null) continue;
                        var title = titleRange.Text;
                        if (string.IsNullOrEmpty(title)) continue;
                        // Example: title "Results" on slide 7 adds "Results\t7\n"; the tab lines
                        // the number up with the right tab stop set in AdjustTOCTextPaddingRuler.
                        slideNumbers.Add(s.SlideNumber, $"{title}\t{s.SlideNumber}\n");
                    }
                    finally
                    {
                        if (s != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                        if (titleRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(titleRange);
                    }


                }
                foreach (var tocLine in from entry in slideNumbers orderby entry.Key select entry)
                {
                    toc.Text += tocLine.Value;
                }
            }
            finally
            {
                if (p != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
                if (slides != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
            }
        }

        
        private static string GetTocSlideName()
        {
            // Example: the prefix followed by a hyphenated GUID, which keeps each TOC slide name
            // unique while IsTocSlide still finds the prefix.
            return $"{TocID_Slide}{Guid.NewGuid()}";
        }
        /// <summary>
        /// Inserts a TOC slide, names and selects it, and returns it unreleased; the caller owns
        /// it. A null presentation or the lack of a layout yields null.
        /// </summary>
        private static Slide CreateTOCSlide()
        {
            var selectedSlide = PPUtil.GetSlide();
            var p = PPUtil.GetPresentation();
            Slides slides = null;
            Master master = null;
            CustomLayouts layouts = null;
            CustomLayout layout= null;

            try
            {
                if (p == null) return null;
                master = p.SlideMaster;
                layouts = master?.CustomLayouts;

                // Uses the second custom layout when there are at least two, otherwise the first.
                // Example: a master with one layout uses layouts[1].
                layout = layouts != null && layouts.Count >= 2 ? layouts[2] : layouts.Count > 0 ? layouts[1] : null;
                if (layout == null) return null;

                slides = p.Slides;

                // Position: the selected slide's index, which pushes that slide down; with no
                // selection, the count when there are at most two slides (at least 1), else 3.
                // Examples: 0 slides gives 1, 2 slides give 2, 5 slides give 3.
                var slideIndex = 1;
                if (selectedSlide != null)
                {
                    slideIndex = selectedSlide.SlideIndex;
                }
                else if (slides != null)
                {
                    if (slides.Count <= 2)
                    {
                        slideIndex = Math.Max(1, slides.Count);
                    }
                    else {
                       slideIndex = 3; 
                    }
                }
                var newSlide = slides.AddSlide(slideIndex, layout);
                newSlide.Name = GetTocSlideName();
                newSlide.Select();
                return newSlide;

            }
            finally
            {
                if (selectedSlide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(selectedSlide);
                if (p != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
                if (slides != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
                if (master != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(master);
                if (layouts != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(layouts);
                if (layout != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(layout);

            }
        }
        /// <summary>
        /// Returns the text range of the first shape whose name matches exactly and has text, or
        /// null. The shape wrapper is released but the text range goes to the caller.
        /// </summary>
        private static TextRange GetNamedShape(Slide s, string name)
        {
            Shapes shapes = null;
            try
            {
                shapes = s.Shapes;
                if (shapes == null || shapes.Count <= 0) return null;
                for (var i = 1; i <= shapes.Count; i++)
                {
                    Shape shape = null;
                    try
                    {
                      shape = shapes[i];
                      if (shape == null) continue;
                      if (!shape.Name.Equals(name)) continue;
                      var textRange = PPUtil.GetTextRangeFromShape(shape);
                      if (textRange == null) continue;
                      return textRange;

                    }
                    finally
                    {
                        if (shape != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shape);
                    }
                }

                return null;
            }
            finally
            {
                if (shapes != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
            }
        }

        /// <summary>
        /// Adds a right-aligned tab stop 15 points inside the layout width, so numbers after the
        /// tab sit at the right edge; e.g. width 960 gives 945.
        /// </summary>
        private static void AdjustTOCTextPaddingRuler(TextRange toc, Slide slide)
        {
            TextFrame textFrame = null;
            Ruler ruler = null;
            TabStops tabStops = null;
            CustomLayout layout = null;
            TabStop tab = null;
            try
            {
                // The ruler belongs to the text frame, which is reached through the range's
                // Parent.
                textFrame = (TextFrame)toc.Parent;
                ruler = textFrame?.Ruler;
                tabStops = ruler?.TabStops;
                layout = slide.CustomLayout;
                if (tabStops == null) return;

                if (layout == null) return;
                tab = tabStops.Add(PpTabStopType.ppTabStopRight, layout.Width - 15);
                tab.Position = layout.Width - 15;
            }
            finally
            {
                if (tab != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(tab);
                if (textFrame != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(textFrame);
                if (ruler != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ruler);
                if (tabStops != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(tabStops);
                if (layout != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(layout);
            }
        }
        private static void AdjustFont(TextRange range)
        {
            Microsoft.Office.Interop.PowerPoint.Font font = null;
            try
            {
                if (range == null) return;
                font = range.Font;
                if (font == null) return;
                // Applied to the whole body range: 12 pt, not bold.
                font.Size = 12;
                font.Bold = Microsoft.Office.Core.MsoTriState.msoFalse;
            }
            finally
            {
                if (font != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(font);
            }
        }
        private static void AdjustParagraphFormat(TextRange r)
        {
            Microsoft.Office.Interop.PowerPoint.ParagraphFormat pf = null;
            try
            {
                if (r == null) return;
                pf = r.ParagraphFormat;
                if (pf == null) return;
                // Applied to every paragraph in the range, then bullets are hidden on the same
                // format object.
                pf.SpaceBefore = 0.6f;
                AdjustBulletFormat(pf);
            }
            finally
            {
                if (pf != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(pf);
            }
        }
        private static void AdjustBulletFormat(ParagraphFormat p)
        {
            BulletFormat bullet = null;
            try
            {
                if (p == null) return;
                bullet = p.Bullet;
                if (bullet == null) return;
                // Hides bullets so entries in a bulleted body placeholder show no bullet marks.
                bullet.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            }
            finally
            {
                if (bullet != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(bullet);
            }
        }
        private static void AdjustTOCParagraphFormat(TextRange toc)
        {
           AdjustFont(toc);
           AdjustParagraphFormat(toc);
           
        }
        

        /// <summary>
        /// Renames the shape that holds t; if that shape can't be resolved, nothing changes.
        /// </summary>
        private static void NameTextRange(TextRange t, string name)
        {
            Shape s = null;
            try
            {
                s = PPUtil.GetShapeFromTextRange(t);
                if (s == null) return;
                s.Name = name;
            }
            finally
            {
                if (s != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
            }
        }
        private static TextRange CreateTextBox(Slide slide, float top)
        {
            Shapes shapes = null;
            Shape box = null;
            CustomLayout layout = null;

            try
            {
                shapes = slide?.Shapes;
                layout = slide?.CustomLayout;
                // Horizontal box with left at 2.5% and width 95% of the layout width, 100 points
                // high at the given top; e.g. width 960 gives left 24 and width 912.
                box = shapes?.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, (layout?.Width ?? 0) * 0.025f, top, (layout?.Width ?? 0) * 0.95f, 100);
                // The box wrapper is released in finally, but its text range is returned to the
                // caller.
                return PPUtil.GetTextRangeFromShape(box);
            }
            finally
            {
                if (shapes != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                if (box != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(box);
                if (layout != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(layout);
            }
        }
    }
}
