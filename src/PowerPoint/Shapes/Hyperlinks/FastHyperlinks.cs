/*
 * Builds a per-slide index of hyperlinks keyed by shape position and character offset, so the
 * links inside a text range can be looked up without walking the slide again. The constructor
 * first runs FetchShapeLocations, which records a PPItem for every text-bearing shape or table
 * cell under ShapeLocations by top and then left coordinate. It then runs
 * MergeHyperlinksWithShapeLocations, which looks up each slide hyperlink's owner under that same
 * top/left key. Each matched link is appended to Hyperlinks, and its index there is stored per
 * character offset in LinkLocations, per shape in HyperlinksForShapes and per collection position
 * in HyperlinksById. When CheckSelection is set, shapes, cells and link text outside the given
 * selection are left out.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using IxreLio.Common.Links.Format;
using IxreLio.Common.UI;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Selection;

namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    internal class FastHyperlinks
    {
        /// <summary>
        /// Matched links in the order they were added; the integers stored in the other maps are
        /// positions in this list.
        /// </summary>
        internal HyperlinkList Hyperlinks { get; private set; }
        /// <summary>
        /// Top coordinate, then left coordinate, then every text item found at that exact position,
        /// since several items can share a position.
        /// </summary>
        internal Dictionary<float, Dictionary<float, List<PPItem>>> ShapeLocations { get; private set; }
        /// <summary>
        /// Top, then left, then a character offset, then the indexes into Hyperlinks of every link
        /// whose text covers that offset.
        /// </summary>
        internal Dictionary<float, Dictionary<float, Dictionary<int, HashSet<int>>>> LinkLocations { get; private set; }
        /// <summary>
        /// Keyed by the parent item's ShapeID; each set holds indexes into Hyperlinks.
        /// </summary>
        internal Dictionary<int, HashSet<int>> HyperlinksForShapes { get; private set; }
        /// <summary>
        /// Maps a link's 1-based position in the slide's Hyperlinks collection to its index in
        /// Hyperlinks.
        /// </summary>
        private Dictionary<int, int> HyperlinksById { get; set; }
        internal Dimensions SelectedShape { get; private set; }
        internal bool CheckSelection { get; private set; }
        /// <summary>
        /// Only counted while CheckSelection is set, once for each selected table cell that is
        /// visited.
        /// </summary>
        internal int SelectedTableCells { get; private set; }

        /// <summary>
        /// Shapes must be indexed before links are merged, because the merge reads ShapeLocations.
        /// The default bounds of -1 count as no text selection.
        /// </summary>
        internal FastHyperlinks(Slide s, Presentation p, int selectionStart = -1, int selectionEnd = -1, Dimensions selectedDims = null, bool checkSelection = false, ProgressForm progress = null)
        {
            this.CheckSelection = checkSelection;
            this.SelectedShape = selectedDims;
            this.FetchShapeLocations(s, p);
            this.MergeHyperlinksWithShapeLocations(s, p,
                                                   selectionStart, selectionEnd, progress);
        }

        /// <summary>
        /// An inclusive overlap test. A missing or inverted selection accepts everything, and so
        /// does a start of 0. For example, a link at 10 with length 5 ends at 15, so a selection of
        /// 15..20 includes it and one of 16..20 does not.
        /// </summary>
        private bool IsTextProbablyIncludedInSelection(int linkStart, int linkLength, int selStart, int selEnd)
        {
            if (!this.CheckSelection) { return true; }

            if (selStart <= 0) { return true; }
            if (selEnd < 0 || selEnd < selStart) { return true; }

            var linkEnd = linkStart + linkLength;

            if (linkStart > selEnd) { return false; }

            if (linkEnd < selStart) { return false; }

            return true;
        }

        /// <summary>
        /// A bounding-box overlap test in which touching edges still count. With CheckSelection set
        /// but no SelectedShape, every shape is rejected.
        /// </summary>
        private bool IsShapeProbablyIncludedInSelection(Dimensions d)
        {
            if (!this.CheckSelection) { return true; }
            if (this.SelectedShape == null) { return false; }
            if (d == null) { return false; }

            if (d.Left > this.SelectedShape.RightBorder) { return false; }
            if (d.RightBorder < this.SelectedShape.Left) { return false; }
            if (this.SelectedShape.BottomBorder < d.Top) { return false; }
            if (this.SelectedShape.Top > d.BottomBorder) { return false; }

            return true;
        }

        /// <summary>
        /// Walks the slide's Hyperlinks collection from 1, and that position becomes the link's id.
        /// A link is kept only if its text and shape pass the selection filters, its shape's
        /// top/left key exists in ShapeLocations, and an item there reports matching start, length
        /// and display text.
        /// </summary>
        private void MergeHyperlinksWithShapeLocations(Slide s, Presentation p, 
            int selectionStart, int selectionEnd, ProgressForm f)
        {
            this.LinkLocations = new Dictionary<float, Dictionary<float, Dictionary<int, HashSet<int>>>>();
            this.Hyperlinks = new HyperlinkList();
            this.HyperlinksById = new Dictionary<int, int>();
            this.HyperlinksForShapes = new Dictionary<int, HashSet<int>>();

            Microsoft.Office.Interop.PowerPoint.Hyperlinks hyps = null;
            try
            {
                hyps = s.Hyperlinks;
                // Returning here still runs the finally block, which releases hyps.
                if (hyps == null || hyps.Count <= 0) { return; }

                for (int i = 1; i <= hyps.Count; i++)
                {
                    f?.SetProgress($"Preparing link {i} of {hyps.Count}, please wait...", i, hyps.Count, false);

                    Microsoft.Office.Interop.PowerPoint.Hyperlink hyp = null;
                    Microsoft.Office.Interop.PowerPoint.TextRange hypTxtRange = null;
                    Microsoft.Office.Interop.PowerPoint.Shape shp = null;

                    try
                    {
                        hyp = hyps[i];
                        if (hyp == null) { continue; }
                        hypTxtRange = PPUtil.GetTextRangeFromHyperlink(hyp);
                        if (hypTxtRange == null) { continue; }
                        var txtStart = hypTxtRange.Start;
                        var txtLength = hypTxtRange.Length;
                        if (!this.IsTextProbablyIncludedInSelection(txtStart, txtLength,
                                                              selectionStart, selectionEnd)) { continue; }
                        shp = PPUtil.GetShapeFromTextRange(hypTxtRange);
                        if (shp == null) { continue; }
                        var dims = new Dimensions(shp, true);
                        if (!this.IsShapeProbablyIncludedInSelection(dims)) { continue; }
                        var linkText = hyp.TextToDisplay;
                        // The keys are matched by exact float equality, so they only match when
                        // Dimensions is built the same way as in FetchShapeLocations.
                        if (!this.ShapeLocations.TryGetValue(dims.Top, out var shapesAtTop)) { continue; }
                        if (!shapesAtTop.TryGetValue(dims.Left, out var shapesAtPosition)) { continue; }
                        foreach (var shapeItem in shapesAtPosition)
                        {
                            if (shapeItem.HasTextAtLocation(txtStart, txtLength, linkText))
                            {
                                this.AddHyperlink(shapeItem, hyp, hypTxtRange, s, p, i);
                                // Stops after the first matching item, so each link is added at
                                // most once; a second add with the same id would make
                                // HyperlinksById.Add throw.
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (hyp != null) { Marshal.ReleaseComObject(hyp); }
                        if (hypTxtRange != null) { Marshal.ReleaseComObject(hypTxtRange); }
                        if (shp != null) { Marshal.ReleaseComObject(shp); }
                    }
                }
            }
            finally
            {
                if (hyps != null) { Marshal.ReleaseComObject(hyps); }
            }
        }

        /// <summary>
        /// Returns null for an id that was never added, such as a link filtered out by the
        /// selection.
        /// </summary>
        internal PPItem GetHyperlinkById(int index)
        {
            if (!this.HyperlinksById.TryGetValue(index, out var hyperlinkIndex)) { return null; }
            return this.Hyperlinks[hyperlinkIndex];
        }

        /// <summary>
        /// Returns null rather than an empty list when the shape has no links. The result follows
        /// the set's enumeration order.
        /// </summary>
        internal List<PPItem> GetHyperlinksForShape(int shapeId)
        {
            if (this.HyperlinksForShapes == null) { return null; }

            if (!this.HyperlinksForShapes.TryGetValue(shapeId, out var hyps)) { return null; }

            var result = new List<PPItem>();
            foreach (var linkIndex in hyps)
            {
                result.Add(this.Hyperlinks[linkIndex]);
            }

            return result;
        }

        /// <summary>
        /// The new index is Count - 1 taken right after the append, and it is stored under the
        /// parent item's position rather than the link's own position.
        /// </summary>
        private void AddHyperlink(PPItem parentShape, Hyperlink link, TextRange r, Slide s, Presentation p, int hyperlinkId)
        {
            var item = new PPItem(parentShape, link, r, s, p, hyperlinkId, false);

            var top = parentShape.Dimensions.Top;
            var left = parentShape.Dimensions.Left;

            if (!this.LinkLocations.ContainsKey(top))
            {
                this.LinkLocations.Add(top, new Dictionary<float, Dictionary<int, HashSet<int>>>());
            }

            if (!this.LinkLocations[top].ContainsKey(left))
            {
                this.LinkLocations[top].Add(left, new Dictionary<int, HashSet<int>>());
            }

            this.Hyperlinks.Add(item);
            var idx = this.Hyperlinks.Count - 1;

            // The bounds are inclusive. A link with TextStart 4 and TextEnd 7 registers the same
            // index at offsets 4, 5, 6 and 7. An error at one offset is swallowed and does not
            // stop the others.
            for (int i = item.TextStart; i <= item.TextEnd; i++)
            {
                try
                {
                    if (!this.LinkLocations[top][left].ContainsKey(i))
                    {
                        this.LinkLocations[top][left].Add(i, new HashSet<int>());
                    }

                    this.LinkLocations[top][left][i].Add(idx);
                }
                catch { }
            }

            if (!this.HyperlinksForShapes.ContainsKey(parentShape.ShapeID))
            {
                this.HyperlinksForShapes.Add(parentShape.ShapeID, new HashSet<int>());
            }

            this.HyperlinksForShapes[parentShape.ShapeID].Add(idx);

            // Dictionary.Add throws if the same hyperlink id is added twice.
            this.HyperlinksById.Add(hyperlinkId, idx);
        }

        /// <summary>
        /// Skips null ranges and shapes, empty text and shapes outside the selection. Table cells
        /// also record their row, column and the table's position in the slide's Shapes collection.
        /// </summary>
        private void AddShapeLocation(TextRange r, Shape sh, Slide s, Presentation p, Dimensions shapeDims, int shapeId, bool inTable, int row = -1, int col = -1)
        {
            if (r == null) { return; }
            if (sh == null) { return; }
            if (string.IsNullOrEmpty(r.Text)) { return; }
            if (!this.IsShapeProbablyIncludedInSelection(shapeDims)) { return; }


            var item = new PPItem(r, sh, s, p, inTable);
            if (inTable) { item.SetTableDetails(row, col, shapeId); }

            if (!this.ShapeLocations.ContainsKey(shapeDims.Top))
            {
                this.ShapeLocations.Add(shapeDims.Top, new Dictionary<float, List<PPItem>>());
            }

            if (!this.ShapeLocations[shapeDims.Top].ContainsKey(shapeDims.Left))
            {
                this.ShapeLocations[shapeDims.Top].Add(shapeDims.Left, new List<PPItem>());
            }

            this.ShapeLocations[shapeDims.Top][shapeDims.Left].Add(item);
        }

        /// <summary>
        /// Visits every cell row by row, starting at 1. Each cell's own shape and dimensions form
        /// its key, so a cell is indexed apart from its table.
        /// </summary>
        private void ProcessTableCells(Shape sh, Slide s, Presentation p, int shapeId)
        {
            Table table = null;
            Rows rws = null;
            Columns cls = null;
            try
            {
                table = sh.Table;
                if (table == null) { return; }
                rws = table.Rows;
                cls = table.Columns;
                if (rws == null || rws.Count <= 0) { return; }
                if (cls == null || cls.Count <= 0) { return; }

                for (int row = 1; row <= rws.Count; row++)
                {
                    for (int col = 1; col <= cls.Count; col++)
                    {
                        Cell cell = null;
                        Shape newShape = null;
                        TextRange txtRange = null;

                        try
                        {
                            cell = table.Cell(row, col);
                            if (cell == null) { continue; }
                            newShape = cell.Shape;
                            if (this.CheckSelection)
                            {
                                // With selection checking on, unselected cells are skipped before
                                // any dimensions or text are read.
                                if (!cell.Selected) { continue; }
                                this.SelectedTableCells++;
                            }
                            var shapeDims = new Dimensions(newShape, true);
                            txtRange = PPUtil.GetTextRangeFromShape(newShape);
                            this.AddShapeLocation(txtRange, newShape, s, p, shapeDims,
                                             shapeId, true, row, col);
                        }
                        finally
                        {
                            if (cell != null) { Marshal.ReleaseComObject(cell); }
                            if (newShape != null) { Marshal.ReleaseComObject(newShape); }
                        }
                  }
                }
            }
            finally
            {
                if (table != null) { Marshal.ReleaseComObject(table); }
                if (rws != null) { Marshal.ReleaseComObject(rws); }
                if (cls != null) { Marshal.ReleaseComObject(cls); }
            }
        }

        /// <summary>
        /// The shape id passed along is the 1-based position i in s.Shapes.
        /// </summary>
        private void FetchShapeLocations(Slide s, Presentation p)
        {
            this.ShapeLocations = new Dictionary<float, Dictionary<float, List<PPItem>>>();

            Microsoft.Office.Interop.PowerPoint.Shapes shps = null; ;
            try
            {
                shps = s.Shapes;
                if (shps == null || shps.Count <= 0) { return; }

                for (int i = 1; i <= shps.Count; i++)
                {
                    Shape sh = null;
                    TextRange shRange = null;
                    try
                    {
                        sh = shps[i];
                        if (sh == null) { continue; }

                        if (sh.HasTable == MsoTriState.msoTrue)
                        {
                            // A table shape gets no entry of its own; only its cells are indexed.
                            this.ProcessTableCells(sh, s, p, i);
                            continue;
                        }

                        var shapeDims = new Dimensions(sh, true);
                        TextRange newRange = null;
                        newRange = PPUtil.GetTextRangeFromShape(sh);
                        this.AddShapeLocation(newRange, sh, s, p, shapeDims, i, false);
                    }
                    finally
                    {
                        if (sh != null) { Marshal.ReleaseComObject(sh); }
                        if (shRange != null) { Marshal.ReleaseComObject(shRange); }
                    }
                }
            }
            finally
            {
                if (shps != null) { Marshal.ReleaseComObject(shps); }
            }
        }
        
        /// <summary>
        /// Returns null when the range bounds are invalid or no link is registered at the range's
        /// top/left position. Otherwise it returns the links found at any offset in the range, with
        /// duplicates removed by GetId.
        /// </summary>
        internal List<PPItem> GetHyperlinksInRange(PPItem range, bool compareText = false, bool entireCell = false)
        {
            var results = new Dictionary<string, PPItem>();

            if (range.TextStart <= 0) { return null; }
            if (range.TextEnd <= 0) { return null; }
            if (range.TextEnd < range.TextStart) { return null; }

            if (!this.LinkLocations.TryGetValue(range.Dimensions.Top, out var linksAtTop)) { return null; }
            if (!linksAtTop.TryGetValue(range.Dimensions.Left, out var linksByPosition)) { return null; }
            TextRange txtRange = null;

            try
            {
                var rangeStart = range.TextStart;
                var rangeEnd = range.TextEnd;
                // This is taken from the original bounds and is not changed by entireCell.
                var totalCount = rangeEnd - rangeStart;
                if (entireCell)
                {
                    // Replaces the bounds with those of the range PPUtil returns. The end is Start
                    // + Length, and the loop below includes it.
                    txtRange = PPUtil.GetTextRange(range, true, 0, false);
                    if (txtRange == null) { return null; }
                    rangeStart = txtRange.Start;
                    rangeEnd = txtRange.Start + txtRange.Length;
                }

                for (int i = rangeStart; i <= rangeEnd; i++)
                {
                    if (linksByPosition.TryGetValue(i, out var linkIndexes))
                    {
                        foreach (var linkIndex in linkIndexes)
                        {
                            var link = this.Hyperlinks[linkIndex];
                            if (link != null)
                            {
                                // When compareText is set, only links that the range's
                                // HasTextAtLocation accepts are kept.
                                if ((compareText && range.HasTextAtLocation(link)) || !compareText)
                                {
                                    // A link is skipped only when all of these hold: it begins
                                    // exactly at i, something is already collected, i is past
                                    // rangeStart, and totalCount is at most 1. For example, with
                                    // range 10..11 and one link already found, a link starting at
                                    // 11 is dropped.
                                    if (link.TextStart != i || results.Count <= 0 || i <= rangeStart || totalCount > 1)
                                    {
                                        if (!results.ContainsKey(link.GetId()))
                                        {
                                            results.Add(link.GetId(), link);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return results.Values.ToList();
            }
            finally
            {
                if (txtRange != null) { Marshal.ReleaseComObject(txtRange); }
            }
        }
    }
}
