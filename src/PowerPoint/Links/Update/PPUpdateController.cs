/*
 * Collects linked items from the active presentation and starts their update, either across all
 * slides, on the current slide only, or for the current selection. Each path first refuses to run
 * on a finalized file. It then gathers items into an UpdateablesList through ShapeController or
 * HyperlinkController and calls StartUpdate. Every COM object is released in a finally block in
 * the same method that fetched it. GetUpdateablesInSlide is also the per-slide scanner used by the
 * link-information and reconnection code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Finalize;
using IxreLio.PowerPoint.Selection;
using IxreLio.PowerPoint.Shapes;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.Links.Update
{
    internal static class PPUpdateController
    {
        internal static void UpdateAll(bool onlyCurrentSlide = false)
        {
            if (FinalizeController.IsCurrentFileFinal())
            {
                Notifications.ShowKnownError(KnownError.LinksAreFinalized, KnownTitle.LinksAreFinalized);
                return;
            }

            PP.Presentation p = PPUtil.GetPresentation();

            try
            {
                // UpdateMode.All is used for both the current-slide path and the
                // whole-presentation path, while UpdateSingle uses UpdateMode.Single.
                UpdateablesList updateables = new UpdateablesList(UpdateMode.All);

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                try
                {
                    if (onlyCurrentSlide)
                    {
                        PP.Slide s = PPUtil.GetSlide();
                        try
                        {
                            // Passing true shows a progress form inside GetUpdateablesInSlide,
                            // because this path has no outer progress form.
                            updateables.AddRange(GetUpdateablesInSlide(s, true));
                        }
                        finally
                        {
                            if (s != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                        }
                    }
                    else
                    {
                        // Whole-presentation updates need the user's agreement first; if the user
                        // declines, this returns, and the enclosing finally blocks still reset the
                        // cursor and release the presentation.
                        if (!ExcelLinkUtil.GetAgreementToUpdateAll()) return;

                        using (ProgressForm f = new ProgressForm())
                        {
                            f.Show();

                            PP.Slides slides = null;

                            try
                            {
                                // With no presentation, slides stays null and slideCount becomes
                                // 0, so the loop is skipped and StartUpdate still runs on an empty
                                // list.
                                slides = p?.Slides;

                                int slideCount = slides?.Count ?? 0;

                                // PowerPoint collections are 1-based, so the loop runs from 1 to
                                // Count inclusive; with 12 slides, progress reads 1 of 12 through
                                // 12 of 12.
                                for (int slideIndex = 1; slideIndex <= slideCount; slideIndex++)
                                {
                                    PP.Slide currentSlide = null;

                                    try
                                    {
                                        currentSlide = slides[slideIndex];

                                        f.SetProgress($"Fetching links from slide {slideIndex} of {slideCount}...", slideIndex, slideCount);

                                        // No progress flag is passed here, so the per-shape
                                        // progress form stays hidden while the outer form reports
                                        // slide progress.
                                        updateables.AddRange(GetUpdateablesInSlide(currentSlide));
                                    }
                                    finally
                                    {
                                        if (currentSlide != null)
                                            System.Runtime.InteropServices.Marshal.ReleaseComObject(currentSlide);
                                    }
                                }
                            }
                            finally
                            {
                                if (slides != null)
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);

                                f.Close();
                            }
                        }
                    }
                }
                finally
                {
                    // The cursor is reset in a finally block so that an exception during
                    // collection does not leave the wait cursor showing.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }

                // Updating starts only after every slide has been scanned and the progress form
                // has been closed.
                updateables.StartUpdate(true);

            }
            catch (Exception e)
            {
                e.LogError(true, "UpdateAll");
            }
            finally
            {
                if (p != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
            }
        }

        internal static void UpdateSingle(bool updateTableCell = false)
        {
            if (FinalizeController.IsCurrentFileFinal())
            {
                Notifications.ShowKnownError(KnownError.LinksAreFinalized, KnownTitle.LinksAreFinalized);
                return;
            }

            PPSelectionController.RefreshSelection();

            // If GetErrorFromSelection returns false, the call ends here before any COM objects
            // are fetched.
            if (!PPSelectionController.GetErrorFromSelection()) return;

            PP.Slide s = PPUtil.GetSlide();
            PP.Shape sp = null;
            PP.TextRange r = null;
            PP.Presentation p = PPUtil.GetPresentation();

            try
            {
                if (p == null)
                {
                    Notifications.ShowKnownError(KnownError.PPClosed);
                    return;
                }

                if (s == null)
                {
                    Notifications.ShowKnownError(KnownError.NoSlide);
                    return;
                }

                sp = PPUtil.GetShape(PPSelectionController.Current);

                if (sp == null)
                {
                    Notifications.ShowKnownError(KnownError.NoSelection);
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                UpdateablesList updateables = new UpdateablesList(UpdateMode.Single);

                // One FastHyperlinks instance is built for this slide and presentation and passed
                // to the hyperlink lookup.
                FastHyperlinks fastHl = new FastHyperlinks(s, p);

                switch (PPSelectionController.Current.Type)
                {
                    // Selected shapes become a single Updateable built from the whole selection.
                    // Selected text is searched for hyperlinks, with updateTableCell passed
                    // through. Any other selection type adds nothing, and an empty list is
                    // started.
                    case PP.PpSelectionType.ppSelectionShapes:
                        updateables.Add(new Updateable(PPSelectionController.Current.Selection));
                        break;
                    case PP.PpSelectionType.ppSelectionText:
                        updateables.AddRange(HyperlinkController.GetLinks(PPSelectionController.Current.Selection, s, fastHl, updateTableCell));
                        break;
                    default:
                        break;
                }

                Cursor.Current = Cursors.Default;

                updateables.StartUpdate(true);
            }
            catch (Exception exc)
            {
                exc.LogError(true, "UpdateSingle");
            }
            finally
            {
                if (s != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);

                if (r != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);

                if (sp != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sp);

                if (p != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
            }
        }

        /// <summary>
        /// Returns null for a null slide and an empty UpdateMode.All list for a slide with no
        /// shapes. Otherwise it returns the result of ShapeController.GetLinkedShapes, which closes
        /// the progress form it is given.
        /// </summary>
        internal static UpdateablesList GetUpdateablesInSlide(PP.Slide slide, bool showProgress = false)
        {
            if (slide == null)
                return null;

            PP.Presentation p = PPUtil.GetPresentation();
            FastHyperlinks fastHl = new FastHyperlinks(slide, p);

            PP.Shapes shs = null;

            try
            {
                shs = slide.Shapes;

                if (shs == null || shs.Count <= 0) return new UpdateablesList(UpdateMode.All);

                using (ProgressForm pf = new ProgressForm())
                {
                    if (showProgress)
                        pf.Show();

                    // The form is created even when it stays hidden, so the using block owns its
                    // disposal; it is passed on only when showProgress is true.
                    return ShapeController.GetLinkedShapes(shs, slide, fastHl, showProgress ? pf : null);
                }
            }
            finally
            {
                if (p != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(p);

                if (shs != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shs);
            }
        }
    }
}
