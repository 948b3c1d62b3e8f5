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
        internal HyperlinkList Hyperlinks { get; private set; }
        internal Dictionary<float, Dictionary<float, List<PPItem>>> ShapeLocations { get; private set; }
        internal Dictionary<float, Dictionary<float, Dictionary<int, HashSet<int>>>> LinkLocations { get; private set; }
        internal Dictionary<int, HashSet<int>> HyperlinksForShapes { get; private set; }
        private Dictionary<int, int> HyperlinksById { get; set; }
        internal Dimensions SelectedShape { get; private set; }
        internal bool CheckSelection { get; private set; }
        internal int SelectedTableCells { get; private set; }

        internal FastHyperlinks(Slide s, Presentation p, int selectionStart = -1, int selectionEnd = -1, Dimensions selectedDims = null, bool checkSelection = false, ProgressForm progress = null)
        {
            this.CheckSelection = checkSelection;
            this.SelectedShape = selectedDims;
            this.FetchShapeLocations(s, p);
            this.MergeHyperlinksWithShapeLocations(s, p,
                                                   selectionStart, selectionEnd, progress);
        }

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
                        var t = hyp.TextToDisplay;
                        if (!this.ShapeLocations.TryGetValue(dims.Top, out var l)) { continue; }
                        if (!l.TryGetValue(dims.Left, out var v)) { continue; }
                        foreach (var el in v)
                        {
                            if (el.HasTextAtLocation(txtStart, txtLength, t))
                            {
                                this.AddHyperlink(el, hyp, hypTxtRange, s, p, i);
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

        internal PPItem GetHyperlinkById(int index)
        {
            if (!this.HyperlinksById.TryGetValue(index, out var hyperlinkIndex)) { return null; }
            return this.Hyperlinks[hyperlinkIndex];
        }

        internal List<PPItem> GetHyperlinksForShape(int shapeId)
        {
            if (this.HyperlinksForShapes == null) { return null; }

            if (!this.HyperlinksForShapes.TryGetValue(shapeId, out var hyps)) { return null; }

            var result = new List<PPItem>();
            foreach (var h in hyps)
            {
                result.Add(this.Hyperlinks[h]);
            }

            return result;
        }

        private void AddHyperlink(PPItem parentShape, Hyperlink link, TextRange r, Slide s, Presentation p, int hyperlinkdId)
        {
            var t = new PPItem(parentShape, link, r, s, p, hyperlinkdId, false);

            var t1 = parentShape.Dimensions.Top;
            var t2 = parentShape.Dimensions.Left;

            if (!this.LinkLocations.ContainsKey(t1))
            {
                this.LinkLocations.Add(t1, new Dictionary<float, Dictionary<int, HashSet<int>>>());
            }

            if (!this.LinkLocations[t1].ContainsKey(t2))
            {
                this.LinkLocations[t1].Add(t2, new Dictionary<int, HashSet<int>>());
            }

            this.Hyperlinks.Add(t);
            var idx = this.Hyperlinks.Count - 1;

            for (int i = t.TextStart; i <= t.TextEnd; i++)
            {
                try
                {
                    if (!this.LinkLocations[t1][t2].ContainsKey(i))
                    {
                        this.LinkLocations[t1][t2].Add(i, new HashSet<int>());
                    }

                    this.LinkLocations[t1][t2][i].Add(idx);
                }
                catch { }
            }

            if (!this.HyperlinksForShapes.ContainsKey(parentShape.ShapeID))
            {
                this.HyperlinksForShapes.Add(parentShape.ShapeID, new HashSet<int>());
            }

            this.HyperlinksForShapes[parentShape.ShapeID].Add(idx);

            this.HyperlinksById.Add(hyperlinkdId, idx);
        }

        private void AddShapeLocation(TextRange r, Shape sh, Slide s, Presentation p, Dimensions shapeDims, int shapeId, bool inTable, int row = -1, int col = -1)
        {
            if (r == null) { return; }
            if (sh == null) { return; }
            if (string.IsNullOrEmpty(r.Text)) { return; }
            if (!this.IsShapeProbablyIncludedInSelection(shapeDims)) { return; }


            var t = new PPItem(r, sh, s, p, inTable);
            if (inTable) { t.SetTableDetails(row, col, shapeId); }

            if (!this.ShapeLocations.ContainsKey(shapeDims.Top))
            {
                this.ShapeLocations.Add(shapeDims.Top, new Dictionary<float, List<PPItem>>());
            }

            if (!this.ShapeLocations[shapeDims.Top].ContainsKey(shapeDims.Left))
            {
                this.ShapeLocations[shapeDims.Top].Add(shapeDims.Left, new List<PPItem>());
            }

            this.ShapeLocations[shapeDims.Top][shapeDims.Left].Add(t);
        }

        private void ProcessTableCells(Shape sh, Slide s, Presentation p, int shapeId)
        {
            Table t = null;
            Rows rws = null;
            Columns cls = null;
            try
            {
                t = sh.Table;
                if (t == null) { return; }
                rws = t.Rows;
                cls = t.Columns;
                if (rws == null || rws.Count <= 0) { return; }
                if (cls == null || cls.Count <= 0) { return; }

                for (int j = 1; j <= rws.Count; j++)
                {
                    for (int k = 1; k <= cls.Count; k++)
                    {
                        Cell c = null;
                        Shape newShape = null;
                        TextRange txtRange = null;

                        try
                        {
                            c = t.Cell(j, k);
                            if (c == null) { continue; }
                            newShape = c.Shape;
                            if (this.CheckSelection)
                            {
                                if (!c.Selected) { continue; }
                                this.SelectedTableCells++;
                            }
                            var shapeDims = new Dimensions(newShape, true);
                            txtRange = PPUtil.GetTextRangeFromShape(newShape);
                            this.AddShapeLocation(txtRange, newShape, s, p, shapeDims,
                                             shapeId, true, j, k);
                        }
                        finally
                        {
                            if (c != null) { Marshal.ReleaseComObject(c); }
                            if (newShape != null) { Marshal.ReleaseComObject(newShape); }
                        }
                  }
                }
            }
            finally
            {
                if (t != null) { Marshal.ReleaseComObject(t); }
                if (rws != null) { Marshal.ReleaseComObject(rws); }
                if (cls != null) { Marshal.ReleaseComObject(cls); }
            }
        }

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
        
        internal List<PPItem> GetHyperlinksInRange(PPItem range, bool compareText = false, bool entireCell = false)
        {
            var results = new Dictionary<string, PPItem>();

            if (range.TextStart <= 0) { return null; }
            if (range.TextEnd <= 0) { return null; }
            if (range.TextEnd < range.TextStart) { return null; }

            if (!this.LinkLocations.TryGetValue(range.Dimensions.Top, out var l)) { return null; }
            if (!l.TryGetValue(range.Dimensions.Left, out var d)) { return null; }
            TextRange txtRange = null;

            try
            {
                var rangeStart = range.TextStart;
                var rangeEnd = range.TextEnd;
                var totalCount = rangeEnd - rangeStart;
                if (entireCell)
                {
                    txtRange = PPUtil.GetTextRange(range, true, 0, false);
                    if (txtRange == null) { return null; }
                    rangeStart = txtRange.Start;
                    rangeEnd = txtRange.Start + txtRange.Length;
                }

                for (int i = rangeStart; i <= rangeEnd; i++)
                {
                    if (d.TryGetValue(i, out var e))
                    {
                        foreach (var ind in e)
                        {
                            var link = this.Hyperlinks[ind];
                            if (link != null)
                            {
                                if ((compareText && range.HasTextAtLocation(link)) || !compareText)
                                {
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
