/*
 * Turns the selected PowerPoint shape into the slide's title: its text goes into the title
 * placeholder, which takes the shape's position and size, and then the shape is deleted. The
 * finally block releases each COM object obtained inside the try, whether the method returns
 * early, finishes, or logs an exception.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Util
{
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;

    internal static partial class PPUtil
    {
        /// <summary>
        /// Makes the selected shape the slide title: the title placeholder (added if missing) takes
        /// the shape's text and place, and the shape is removed
        /// </summary>
        internal static void ReplaceCurrentTitleWithSelectedShape()
        {
            PowerPoint.Slide slide = GetSlide();
            PowerPoint.Shape selected = GetFirstSelectedShape();
            PowerPoint.Shapes shapes = null;
            PowerPoint.Shape title = null;
            PowerPoint.TextRange from = null, to = null;

            try
            {
                if (slide == null || selected == null) { return; }

                from = GetTextRangeFromShape(selected);
                // Stops when the shape has no text range or its text is empty, leaving the
                // existing title untouched.
                if (from == null || string.IsNullOrEmpty(from.Text)) { return; }

                shapes = slide.Shapes;
                // a blank layout has no title placeholder
                if (shapes.HasTitle != MsoTriState.msoTrue && slide.Layout == PpSlideLayout.ppLayoutBlank) { slide.Layout = PpSlideLayout.ppLayoutTitleOnly; }
                title = GetSlideTitleShape(slide) ?? shapes.AddTitle();
                // If the selected shape already is the title, copying it onto itself and then
                // deleting it would remove the title, so the method stops here.
                if (title == null || title.Id == selected.Id) { return; }

                to = GetTextRangeFromShape(title);
                if (to == null) { return; }

                // The text and geometry are copied before the selected shape is deleted, because
                // its Text, Left, Top, Width and Height are read in these lines.
                to.Text = from.Text;
                title.Left = selected.Left;
                title.Top = selected.Top;
                title.Width = selected.Width;
                title.Height = selected.Height;
                selected.Delete();
                // Leaves the selection on the title that took the deleted shape's place.
                title.Select();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.PowerPoint, false, "ReplaceCurrentTitleWithSelectedShape");
            }
            finally
            {
                // Runs on every exit path, including the early returns, and releases each
                // reference taken above.
                if (to != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(to);
                if (from != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(from);
                if (title != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(title);
                if (shapes != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(shapes);
                if (selected != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(selected);
                if (slide != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
            }
        }
    }
}
