/*
 * Walks the shapes of a slide and turns linked content into Updateables. GetLinkedShapes iterates
 * over the slide's shapes and calls GetSingle for each one. GetSingle sends tables to
 * TableController, recurses over group items, wraps shapes without a text frame as a PPItem, and
 * scans text shapes for hyperlinks. TableController runs each cell through GetSingle, then adds
 * the hyperlinks recorded against the table's shape id. COM objects fetched inside a loop are
 * released in the same iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Links.Update;
using IxreLio.PowerPoint.Selection;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.Shapes
{
    internal static class ShapeController
    {
        /// <summary>
        /// GetSingle uses this result only to test for msoGroup, so a placeholder is never handled
        /// as a group.
        /// </summary>
        internal static Microsoft.Office.Core.MsoShapeType GetTypeOfShape(PP.Shape s)
        {
            // Only placeholders get a more specific type
            if (s.Type != Microsoft.Office.Core.MsoShapeType.msoPlaceholder)
                return s.Type;

            // A placeholder without a text frame is treated as a picture
            if (s.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoFalse)
                return Microsoft.Office.Core.MsoShapeType.msoPicture;

            // A placeholder with a text frame is treated as a text box
            return Microsoft.Office.Core.MsoShapeType.msoTextBox;
        }

        internal static UpdateablesList GetLinkedShapes(PP.Shapes shapes, PP.Slide slide, FastHyperlinks fastHl, ProgressForm progress = null)
        {
            // Returns null rather than an empty list when the collection is null or empty.
            if (shapes == null || shapes.Count <= 0) return null;

            UpdateablesList updateables = new UpdateablesList(UpdateMode.All);

            // Shape indexes are 1-based. The index also serves as the shapeId passed to GetSingle
            // and, through it, to the table hyperlink lookup.
            for (int shapeIndex = 1; shapeIndex <= shapes.Count; shapeIndex++)
            {
                progress?.SetProgress($"Checking shape {shapeIndex} of {shapes.Count}...", shapeIndex, shapes.Count);

                PP.Shape sh = null;

                try
                {
                    sh = shapes[shapeIndex];

                    // A null item is skipped; the finally block still runs but has nothing to
                    // release.
                    if (sh == null) continue;

                    updateables.AddRange(GetSingle(sh, slide, shapeIndex, fastHl, progress));
                }
                finally
                {
                    if (sh != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);
                }
            }

            // The progress form passed in is closed here, after the last shape has been checked.
            progress?.Close();

            return updateables;
        }

        /// <summary>
        /// Returns an empty list for null arguments but null when no presentation is available. The
        /// table and text branches return the collector's list directly instead of the local one.
        /// </summary>
        internal static UpdateablesList GetSingle(PP.Shape s, PP.Slide slide, int shapeId, FastHyperlinks fastHl, ProgressForm f = null)
        {
            UpdateablesList updateables = new UpdateablesList(UpdateMode.All);

            if (s == null || slide == null)
                return updateables;

            Microsoft.Office.Core.MsoShapeType type = GetTypeOfShape(s);
            PP.GroupShapes gs = null;
            PP.TextRange r = null;
            PP.Presentation p = null;

            try
            {
                p = PPUtil.GetPresentation();

                if (p == null) return null;

                // Tables are checked before the group test, and their branch returns
                // TableController's list as is.
                if (s.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return TableController.GetUpdateablesFromTable(s, slide, p, shapeId, fastHl, f);
                }

                if (type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                {
                    gs = s.GroupItems;

                    if (gs == null || gs.Count <= 0) return updateables;

                    // Group items are 1-based. Each child recurses with the parent's shapeId, so
                    // nested shapes share the top-level shape index.
                    for (int i = 1; i <= gs.Count; i++)
                    {
                        PP.Shape item = null;

                        try
                        {
                            item = gs[i];

                            if (item == null) continue;
                            updateables.AddRange(GetSingle(item, slide, shapeId, fastHl, f));
                        }
                        finally
                        {
                            if (item != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                        }
                    }
                    return updateables;
                }

                // A shape without a text frame is wrapped as a PPItem and kept only if its
                // Updateable reports valid links.
                if (s.HasTextFrame != Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    Updateable updateable = new Updateable(new PPItem(s, slide, p));
                    if (updateable.HasValidLinks)
                        updateables.Add(updateable);

                    return updateables;
                }

                // Text shapes are searched for hyperlinks; a null text range means there is
                // nothing to collect.
                r = PPUtil.GetTextRangeFromShape(s);

                if (r == null) return updateables;

                return HyperlinkController.GetLinks(s, r, slide, p, fastHl, false);
            }
            finally
            {
                if (gs != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(gs);

                if (r != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);

                if (p != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(p);
            }
        }
    }

    internal static class TableController
    {
        /// <summary>
        /// Returns an empty list when the shape is null, has no table, or the table has no rows or
        /// columns. Otherwise it visits every cell and then appends the hyperlinks recorded for
        /// shapeId.
        /// </summary>
        internal static UpdateablesList GetUpdateablesFromTable(PP.Shape sh, PP.Slide slide, PP.Presentation p, int shapeId, FastHyperlinks fastHl, ProgressForm f = null)
        {
            UpdateablesList updateables = new UpdateablesList(UpdateMode.All);

            if (sh == null)
                return updateables;

            if (sh.HasTable != Microsoft.Office.Core.MsoTriState.msoTrue)
                return updateables;

            PP.Table t = null;
            PP.Rows rs = null;
            PP.Columns cs = null;

            try
            {
                t = sh.Table;
                if (t == null) return updateables;

                rs = t.Rows;
                cs = t.Columns;
                if (rs == null || rs.Count <= 0) return updateables;
                if (cs == null || cs.Count <= 0) return updateables;

                int cellCount = 0;

                for (int r = 1; r <= rs.Count; r++)
                {
                    for (int c = 1; c <= cs.Count; c++)
                    {
                        cellCount++; // Special because we don't know the index
                        f?.SetProgress($"Fetching links from table cell {cellCount}...", cellCount, r * c);

                        PP.Cell cell = null;
                        PP.Shape cellShape = null;

                        try
                        {
                            // Cell takes 1-based indexes, row first and then column.
                            cell = t.Cell(r, c);

                            if (cell == null) continue;

                            cellShape = cell.Shape;
                            if (cellShape == null) continue;

                            // Cells whose shape has a text frame are skipped, so only cell shapes
                            // reporting no text frame go through GetSingle.
                            if (cellShape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue) continue;

                            updateables.AddRange(ShapeController.GetSingle(cellShape, slide, shapeId, fastHl, f));
                        }
                        finally
                        {
                            if (cell != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);

                            if (cellShape != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(cellShape);
                        }
                    }
                }

                // Add any links that are anchored to this table
                updateables.AddRange(HyperlinkController.GetStableHyperlinksForShape(shapeId, fastHl, slide));
            }
            finally
            {
                // The Table, Rows and Columns wrappers are released here, while the shape itself
                // stays with the caller.
                if (t != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(t);

                if (rs != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rs);

                if (cs != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cs);
            }

            return updateables;
        }
    }
}
