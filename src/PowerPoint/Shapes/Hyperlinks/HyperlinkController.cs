/*
 * Converts hyperlinks in a presentation between two forms. FinalizeHyperlinks copies each valid
 * hyperlink's details into a tag on its shape and then deletes the hyperlink. ReleaseHyperlinks
 * reads those tags back, sets the sub address and screen tip on the hyperlink of the matching
 * text, and removes each applied tag. Both walk slides, shapes and tags through 1-based COM
 * collections, report progress in a ProgressForm and release each COM object within the pass that
 * took it. The remaining methods turn the index held by a FastHyperlinks object into lists of
 * StableHyperlink and Updateable objects for an item, a range or a shape.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Selection;
using PPU = IxreLio.Common.Util.PPUtil;

namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    static class HyperlinkController
    {
        /// <summary>
        /// Any exception is logged and ends the whole pass, leaving slides that were already
        /// processed as they are; the progress form is closed in the finally block and disposed by
        /// the using block.
        /// </summary>
        internal static void FinalizeHyperlinks(Presentation pres)
        {
            Slides slides = null;

            using (ProgressForm pf = new ProgressForm(true, false, true))
            {
                try
                {
                    slides = pres.Slides;

                    if (slides == null || slides.Count <= 0)
                    {
                        return;
                    }
                    pf.Show();
                    for (int slideIndex = 1; slideIndex <= slides.Count; slideIndex++)
                    {
                        pf.SetProgressTextPrefix($"Finalizing slide {slideIndex} of {slides.Count}, ");
                        pf.SetProgress("...", slideIndex, slides.Count);
                        Slide slide = null;
                        Microsoft.Office.Interop.PowerPoint.Hyperlinks hyperlinks = null;

                        try
                        {
                            slide = slides[slideIndex];
                            if (slide == null)
                            {
                                continue;
                            }
                            // The slide's hyperlink index is built before any hyperlink is
                            // deleted, and it is looked up below by the original ordinal
                            // innerCounter.
                            FastHyperlinks fastHl = new FastHyperlinks(slide, pres, -1, -1, null, false, pf);

                            if (fastHl.Hyperlinks == null || fastHl.Hyperlinks.Count <= 0)
                            {
                                continue;
                            }
                            hyperlinks = slide.Hyperlinks;
                            int length = hyperlinks.Count;
                            // outerCounter indexes the live collection and steps back after each
                            // deletion, while innerCounter keeps counting original positions. With
                            // three links, deleting the first sets outerCounter to 0 and length to
                            // 2. The next pass then reads live index 1, formerly link 2, with
                            // innerCounter 2.
                            int outerCounter = 0;
                            int innerCounter = 0;
                            int total = length;
                            while (++outerCounter <= length)
                            {
                                innerCounter++;
                                pf.SetText($"Finalizing link {innerCounter} of {total}...");
                                Hyperlink h = null;
                                Shape s = null;
                                PPItem item = null;
                                Tags tags = null;

                                try
                                {
                                    h = hyperlinks[outerCounter];
                                    item = fastHl.GetHyperlinkById(innerCounter);
                                    if (h == null || item == null)
                                    {
                                        continue;
                                    }
                                    // Links that lack display text or a screen tip stay in place
                                    // untouched.
                                    if (!item.HasValidHyperlink())
                                    {
                                        continue;
                                    }
                                    bool tagAdded = false;
                                    LinkTag tag = new LinkTag(item);
                                    s = PPUtil.GetShape(item);
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    // A failure while writing the tag is swallowed and leaves
                                    // tagAdded false, so a hyperlink is deleted only after its
                                    // details are stored on the shape.
                                    try
                                    {
                                        tags = s.Tags;

                                        // For table items, TableHyperlinkTag merges the tag with
                                        // the value already stored on the table shape; other items
                                        // add it under the tag's own name.
                                        if (item.IsInTable)
                                        {
                                            TableHyperlinkTag tagged = new TableHyperlinkTag(item, tag);
                                            tagged.CombineWithExistingValue(tags);
                                        }
                                        else
                                        {
                                            tags.Add(tag.TagName, tag.Tag);
                                        }
                                        tagAdded = true;
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    if (!tagAdded)
                                    {
                                        continue;
                                    }

                                    // The count is compared rather than assumed, so the indices
                                    // step back only when the delete actually removed an entry.
                                    int initialCount = hyperlinks.Count;
                                    h.Delete();

                                    if (hyperlinks.Count < initialCount)
                                    {
                                        outerCounter--;
                                        length--;
                                    }

                                }
                                finally
                                {
                                    // This finally also runs on each continue, releasing the
                                    // hyperlink, shape and tags of every pass.
                                    if (h != null) Marshal.ReleaseComObject(h);
                                    if (s != null) Marshal.ReleaseComObject(s);
                                    if (tags != null) Marshal.ReleaseComObject(tags);
                                }
                            }
                        }
                        finally
                        {
                            if (hyperlinks != null) Marshal.ReleaseComObject(hyperlinks);
                            if (slide != null) Marshal.ReleaseComObject(slide);
                        }
                    }
                    return;
                }
                catch (Exception e)
                {
                    ErrorLogger.LogError(e, false, "FinalizeHyperlinks");
                    return;
                }
                finally
                {
                    pf.Close();
                    if (slides != null)
                        Marshal.ReleaseComObject(slides);
                }
            }
        }

        /// <summary>
        /// Only try/finally surrounds the loops, so a failure outside the per-tag handler
        /// propagates to the caller after the form is closed and the slides are released.
        /// </summary>
        internal static void ReleaseHyperlinks(Presentation p)
        {
            Slides slides = null;

            using (ProgressForm pf = new ProgressForm(true, false, true))
            {
                try
                {
                    slides = p.Slides;

                    if (slides == null || slides.Count <= 0)
                    {
                        return;
                    }
                    pf.Show();
                    for (int slideIndex = 1; slideIndex <= slides.Count; slideIndex++)
                    {
                        pf.SetProgressTextPrefix($"Releasing slide {slideIndex} of {slides.Count}, ");
                        pf.SetProgress("...", slideIndex, slides.Count);
                        Slide slide = null;
                        Microsoft.Office.Interop.PowerPoint.Shapes shs = null;

                        try
                        {
                            slide = slides[slideIndex];
                            if (slide == null)
                            {
                                continue;
                            }
                            shs = slide.Shapes;

                            if (shs == null || shs.Count <= 0)
                            {
                                continue;
                            }

                            for (int shapeIndex = 1; shapeIndex <= shs.Count; shapeIndex++)
                            {
                                string progressText = $"processing shape {shapeIndex} of {shs.Count}";
                                pf.SetProgress(progressText + "...", shapeIndex, shs.Count, false);
                                Shape s = null;
                                Tags tags = null;
                                TextRange r = null;

                                try
                                {
                                    s = shs[shapeIndex];
                                    if (s == null)
                                    {
                                        continue;
                                    }

                                    if(s.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        // Table shapes are handed as a whole to
                                        // TableHyperlinkTagList and skip the per-tag loop below.
                                        TableHyperlinkTagList.CheckReApplyTableTags(s, slide, p, shapeIndex, pf);
                                        continue;
                                    }

                                    // Shapes without a text range are skipped before their tags
                                    // are read.
                                    r = PPU.GetTextRangeFromShape(s);
                                    if (r == null)
                                    {
                                        continue;
                                    }
                                    tags = s.Tags;

                                    if (tags == null || tags.Count <= 0)
                                    {
                                        continue;
                                    }

                                    int length = tags.Count;
                                    int counter = 0;
                                    // Deleting a tag shifts later tags down one index, so counter
                                    // and length step back together. With tags A, B and C where A
                                    // is applied, B moves to index 1 and is read there on the next
                                    // pass.
                                    while (++counter <= length)
                                    {
                                        pf.SetProgress($"{progressText}, tag {counter} of {length}...", counter, length, false);

                                        try
                                        {
                                            string name = Convert.ToString(tags.Name(counter));
                                            string value = Convert.ToString(tags.Value(counter));
                                            LinkTag linkAttribute = new LinkTag(name, value);
                                            if (!linkAttribute.Valid)
                                            {
                                                continue;
                                            }
                                            // The tag is deleted only after the hyperlink was
                                            // applied, so a failed application keeps the tag on
                                            // the shape.
                                            if (AddHyperlinkFromTag(r, linkAttribute))
                                            {
                                                tags.Delete(name);
                                                --counter;
                                                --length;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Errors are logged per tag, and the loop moves on to
                                            // the next index.
                                            ErrorLogger.LogError(e, false, "ReleaseHyperlinks");
                                        }
                                    }

                                }
                                finally
                                {
                                    if (s != null) Marshal.ReleaseComObject(s);
                                    if (tags != null) Marshal.ReleaseComObject(tags);
                                    if (r != null) Marshal.ReleaseComObject(r);
                                }
                            }
                        }
                        finally
                        {
                            if (shs != null) Marshal.ReleaseComObject(shs);
                            if (slide != null) Marshal.ReleaseComObject(slide);
                        }
                    }
                }
                finally
                {
                    pf.Close();

                    if (slides != null)
                        Marshal.ReleaseComObject(slides);
                }
            }
        }

        /// <summary>
        /// The item and entireCell go to the range query of the index, and each match is wrapped as
        /// an Updateable.
        /// </summary>
        internal static UpdateablesList GetLinks(PPItem item, Slide slide, FastHyperlinks fastHl, bool entireCell)
        {
            List<StableHyperlink> links = GetHyperlinksFromText(item, fastHl, entireCell);
            return GetUpdateablesFromLinks(links, slide, fastHl.Hyperlinks);
        }
        internal static UpdateablesList GetUpdateablesFromLinks(List<StableHyperlink> links, Slide slide, HyperlinkList allLinks)
        {
            // Always returns a list, empty when there are no links. It keeps only updateables that
            // report valid links, each built with the slide's full hyperlink list.
            UpdateablesList updateables = new UpdateablesList(UpdateMode.All);

            if (links == null || links.Count <= 0)
            {
                return updateables;
            }
            foreach (StableHyperlink link in links)
            {
                Updateable updateable = new Updateable(link, slide, allLinks);
                if (updateable.HasValidLinks)
                {
                    updateables.Add(updateable);
                }
            }
            return updateables;
        }

        internal static UpdateablesList GetLinks(Shape sh, TextRange r, Slide slide, Presentation p, FastHyperlinks fastHl, bool entireCell)
        {
            // The range is wrapped in a full PPItem, which reads slide metadata, link details and
            // the selected table cell before the query.
            PPItem selection = new PPItem(r, sh, slide, p);
            return GetLinks(selection, slide, fastHl, entireCell);
        }
        internal static List<StableHyperlink> GetHyperlinksFromText(PPItem text, FastHyperlinks fastHl, bool entireCell)
        {
            List<PPItem> links = fastHl.GetHyperlinksInRange(text, true, entireCell);
            return GetStableHyperlinks(links);
        }
        internal static List<StableHyperlink> GetStableHyperlinks(List<PPItem> items)
        {
            // Returns null rather than an empty list for no items; GetUpdateablesFromLinks accepts
            // that.
            if (items == null || items.Count <= 0)
            {
                return null;
            }

            List<StableHyperlink> slideLinks = new List<StableHyperlink>();

            foreach (PPItem link in items)
            {
                slideLinks.Add(new StableHyperlink(link));
            }
            return slideLinks;
        }

        internal static bool AddHyperlinkFromTag(TextRange r, LinkTag tag)
        {
            TextRange found = null;
            Hyperlink h = null;
            try
            {
                if (r == null || !tag.Valid)
                {
                    return false;
                }
                // The search ignores case and whole-word matching and starts after position
                // tag.Start, so the first occurrence after the stored position is used.
                found = r.Find(tag.OriginalValue, tag.Start, MsoTriState.msoFalse, MsoTriState.msoFalse);
                if (found == null)
                {
                    return false;
                }
                h = PPU.GetHyperlink(found);
                if (h == null)
                {
                    return false;
                }
                // The screen tip receives LinkID, which PPItem reads back as its LinkID when this
                // text is fetched again.
                h.SubAddress = LinkConstants.PP_SUBADDRESS;
                h.ScreenTip = tag.LinkID;
                return true;
            }
            catch (Exception)
            {
                // Any COM failure counts as not applied, so ReleaseHyperlinks keeps the tag.
                return false;
            }
            finally
            {
                if (found != null)
                    Marshal.ReleaseComObject(found);
                if (h != null)
                    Marshal.ReleaseComObject(h);
            }
        }

        internal static UpdateablesList GetStableHyperlinksForShape(int shapeId, FastHyperlinks fastHl, Slide slide)
        {
            // Same pipeline as GetLinks, but the items are selected by shape id instead of by a
            // text range.
            List<PPItem> links = fastHl.GetHyperlinksForShape(shapeId);
            List<StableHyperlink> stableLinks = GetStableHyperlinks(links);
            return GetUpdateablesFromLinks(stableLinks, slide, fastHl.Hyperlinks);
        }
    }
}
