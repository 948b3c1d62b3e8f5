/*
 * Captures a PowerPoint shape, text range, table cell or hyperlink as plain strings and integers,
 * so the COM objects it was read from can be released right after construction. Each constructor
 * runs a fixed sequence of Fetch helpers that fill the private-set properties. The fast flags skip
 * the metadata, link and title reads and leave those properties at their defaults.
 * FetchTableDetails records the first selected cell, and FetchTextFromShape then reads text from
 * that cell instead of from the whole shape.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links.Format;
using IxreLio.Common.Links.Updating;

using PPU = IxreLio.Common.Util.PPUtil;
using IxreLio.Common.UI;
using System.Windows.Forms;

namespace IxreLio.PowerPoint.Selection
{
    class PPItem
    {
        internal string ShapeName { get; private set; }
        internal string SlideName { get; private set; }
        internal string SlideTitle { get; private set; }
        internal int ShapeID { get; private set; }
        internal string LinkID { get; private set; }
        internal Dimensions Dimensions { get; private set; }
        internal bool ShapeHasTable { get; private set; }
        internal string ShapeTitle { get; private set; }
        internal int SlideID { get; private set; }
        internal int SlideNumber { get; private set; }
        internal string ShapeText { get; private set; }
        internal string RangeText { get; private set; }
        internal int TextStart { get; private set; }
        internal int TextLength { get; private set; }
        internal int TextEnd { get; private set; }
        internal bool IsInTable { get; private set; } = false;
        internal string PresentationName { get; private set; }
        internal int HyperlinkIndex { get; private set; }
        internal string HyperlinkText { get; private set; }
        internal string HyperlinkScreenTip { get; private set; }
        internal PPItemType Type { get; private set; }
        /// <summary>
        /// Row and column stay at -1 when no selected cell is recorded; once set they are 1-based,
        /// like PowerPoint table indices.
        /// </summary>
        internal int TableColumn { get; private set; } = -1;
        internal int TableRow { get; private set; } = -1;


        public PPItem() { }

        public PPItem(Slide slide, Presentation p)
        {
            FetchDetailsFromMetadata(slide, p);
        }

        /// <summary>
        /// Text position comes from the range, but row, column, ShapeID, the table flag and
        /// Dimensions are copied from the parent, so the parent must already be filled. fastFetch
        /// skips the lookup of the range's own hyperlink, which also leaves LinkID unset.
        /// </summary>
        public PPItem(PPItem parent, Hyperlink h, TextRange t, Slide slide, Presentation p, int hyperlinkId, bool fastFetch = false)
        {
            HyperlinkText = h.TextToDisplay;
            HyperlinkScreenTip = h.ScreenTip;
            FetchDetailsFromTextRange(t, fastFetch);
            FetchDetailsFromMetadata(slide, p);
            SetTableDetails(parent.TableRow, parent.TableColumn, parent.ShapeID);
            Type = PPItemType.Text;
            IsInTable = parent.IsInTable;
            Dimensions = parent.Dimensions;
            HyperlinkIndex = hyperlinkId;
        }

        /// <summary>
        /// Text is read before FetchTableDetails runs, while IsInTable is still false, so ShapeText
        /// holds the text of the shape as a whole rather than that of a selected cell.
        /// </summary>
        public PPItem(Shape shape, Slide slide, Presentation p)
        {
            FetchDetailsFromShape(shape, slide);
            FetchDetailsFromMetadata(slide, p);
            FetchTextFromShape(shape);
            Type = PPItemType.Shape;
            FetchTableDetails(shape);
        }

        /// <summary>
        /// With isInTable set, only the slide index, dimensions and text position are read, and
        /// ShapeID is left for a later SetTableDetails call. Otherwise full details are read and
        /// FetchTableDetails decides whether the shape is a table. ShapeText is read last because
        /// the path it takes depends on IsInTable.
        /// </summary>
        public PPItem(TextRange text, Shape shape, Slide slide, Presentation p, bool isInTable = false)
        {
            FetchDetailsFromShape(shape, slide:slide, fast: isInTable, idGetsSetLater: isInTable);
            FetchDetailsFromMetadata(slide, p, isInTable);
            FetchDetailsFromTextRange(text, isInTable);
            Type = PPItemType.Text;
            if (isInTable)
            {
                IsInTable = true;
            }
            else
            {
                FetchTableDetails(shape);
            }
            FetchTextFromShape(shape);
        }

        internal void SetTableDetails(int row, int col, int tableShapeIndex)
        {
            TableColumn = col;
            TableRow = row;
            ShapeID = tableShapeIndex;
        }

        private void FetchTextFromShape(Shape s, bool forceNotInTable = false)
        {
            // The forced flag serves the recursive call below: without it, the cell shape would
            // take the table branch again and recurse without end.
            if (!this.IsInTable | forceNotInTable)
            {
                TextRange r = null;
                try
                {
                    r = PPU.GetTextRangeFromShape(s);
                    this.ShapeText = r?.Text;
                }
                finally
                {
                    if (r != null)
                    {
                        Marshal.ReleaseComObject(r);
                    }
                }
                return;
            }

            // For table items the text comes from the cell that GetTableCell resolves for this
            // item; when that returns null, ShapeText stays unset.
            Shape tableShape = PPU.GetTableCell(this);
            if (tableShape == null)
            {
                return;
            }
            this.FetchTextFromShape(tableShape, true);

            Marshal.ReleaseComObject(tableShape);

           
        }

        private void FetchLinkDetailsFromShape(Shape s)
        {
            LinkID = PPU.GetTagValue(s, LinkConstants.PPTAG_LINKNAME);
        }

        private void FetchLinkDetailsFromText(TextRange r)
        {
            Hyperlink h = PPU.GetHyperlink(r);
            if (h == null)
            {
                return;
            }

            try
            {
                HyperlinkText = h.TextToDisplay;
                HyperlinkScreenTip = h.ScreenTip;

                // The screen tip carries the link identifier, and AddHyperlinkFromTag in the
                // controller writes LinkID into the screen tip, so the two stay in step.
                LinkID = h.ScreenTip;
            }
            finally
            {
                if (h != null)
                {
                    Marshal.ReleaseComObject(h);
                }
            }


        }

        /// <summary>
        /// SlideID is read in every mode; in fast mode SlideNumber, PresentationName, SlideName and
        /// SlideTitle keep their defaults.
        /// </summary>
        private void FetchDetailsFromMetadata(Slide s, Presentation p, bool fast = false)
        {
            this.SlideID = PPU.GetSlideIndex(s);
            if (fast)
                return;

            this.SlideNumber = s.SlideNumber;
            this.PresentationName = p.Name;
            this.SlideName = s.Name;
            FetchTitleFromSlide(s);
        }

        private void FetchTitleFromSlide(Slide s)
        {
            TextRange r = PPU.GetSlideTitleRange(s);

            if (r == null)
            {
                return;
            }

            try
            {
                SlideTitle = r.Text;
            }
            finally
            {
                if (r != null)
                {
                    Marshal.ReleaseComObject(r);
                }
            }
        }

        private void FetchDetailsFromShape(Shape s, Slide slide, bool fast=false, bool idGetsSetLater = false)
        {
            this.Dimensions = new Dimensions(s, fast);
            // Index lookup failures are swallowed, which leaves ShapeID at its previous value, 0
            // on a new item.
            try
            {
                if (!idGetsSetLater)
                {
                    this.ShapeID = PPU.GetShapeIndex(s, slide);
                }
            } catch (Exception) { }

            if (fast)
                return;

            this.FetchLinkDetailsFromShape(s);
            try
            {
                this.ShapeName = s.Name;
                this.ShapeTitle = s.Title;
            } catch (Exception) { }
            try
            {
                this.ShapeHasTable = (s.HasTable == MsoTriState.msoTrue);
            } catch (Exception) { }
        }

        internal void FetchDetailsFromTextRange(TextRange r, bool fast = false)
        {
            if (!fast)
            {
                FetchLinkDetailsFromText(r);
            }
            this.TextStart = r.Start;
            // An empty or caret range is widened to length 1 so that TextEnd always lies past
            // TextStart. For example, Start 5 with Length 0 gives TextLength 1 and TextEnd 6.
            this.TextLength = (r.Length <= 0) ? 1 : r.Length;
            this.TextEnd = this.TextStart + this.TextLength;
            this.RangeText = r.Text;
        }

        private void FetchTableDetails(Shape s)
        {
            if (s.HasTable != MsoTriState.msoTrue)
                return;
            // IsInTable is set before the cell scan, so a table shape with no selected cell still
            // counts as in a table, with row and column left at -1.
            this.IsInTable = true;
            Table ppTable = null;
            Rows rows = null;
            Columns cols = null;
            if (s == null) return;

            try
            {
                if (s.HasTable != MsoTriState.msoTrue)
                {
                    return;
                }
                ppTable = s.Table;
                if (ppTable == null)
                {
                    return;
                }

                rows = ppTable.Rows;
                cols = ppTable.Columns;

                if (rows == null || rows.Count <= 0)
                {
                    return;
                }
                if (cols == null || cols.Count <= 0)
                {
                    return;
                }

                // Columns form the outer loop, so the first selected cell in column order wins.
                // With row 1 column 2 and row 2 column 1 both selected, the item records row 2,
                // column 1.
                for (int c = 1; c <= cols.Count; c++)
                {
                    for (int r = 1; r <= rows.Count; r++)
                    {
                        Cell ppCell = ppTable.Cell(r, c);
                        Shape shape = null;
                        try
                        {
                            if (ppCell == null)
                            {
                                continue;
                            }
                            if (!ppCell.Selected)
                            {
                                continue;
                            }
                            shape = ppCell.Shape;
                            if (shape == null)
                            {
                                continue;
                            }
                            this.Dimensions = new Dimensions(shape, true);
                            this.TableRow = r;
                            this.TableColumn = c;
                            return;
                        }
                        finally
                        {
                            // This finally also runs on each continue and on the return above, so
                            // every visited cell and its shape are released.
                            if (ppCell != null)
                            {
                                Marshal.ReleaseComObject(ppCell);
                            }
                            if (shape != null)
                            {
                                Marshal.ReleaseComObject(shape);
                            }
                        }
                    }
                }

            }
            finally
            {
                if (ppTable != null)
                {
                    Marshal.ReleaseComObject(ppTable);
                }
                if (rows != null)
                {
                    Marshal.ReleaseComObject(rows);
                }
                if (cols != null)
                {
                    Marshal.ReleaseComObject(cols);
                }
            }
        }

        public bool HasTextAtLocation(PPItem other)
        {
            return HasTextAtLocation(other.TextStart, other.TextLength, other.RangeText);
        }

        public bool HasTextAtLocation(int start, int length, string text)
        {
            // ShapeText is preferred because it holds the whole shape or cell text, while
            // RangeText is only the selected run; start is 1-based, as in PowerPoint text ranges.
            string itemText = string.IsNullOrEmpty(this.ShapeText) ? this.RangeText : this.ShapeText;
            int localStart = start - 1;
            if (string.IsNullOrEmpty(itemText))
            {
                return false;
            }
            if (itemText.Length < length)
            {
                return false;
            }
            if (start <= 0)
            {
                return false;
            }
            // For the text "Revenue total", start 9 with length 5 gives localStart 8, which ends
            // exactly at 13 and passes. Start 10 with the same length ends at 14 and is rejected.
            if (itemText.Length < localStart +length)
            {
                return false;
            }
            string textAtLocation = itemText.Substring(localStart, length);
            if (string.IsNullOrEmpty(textAtLocation))
            {
                return false;
            }
            // The comparison is ordinal and ignores case, so the substring "total" from the
            // example above matches "TOTAL".
            return textAtLocation.Equals(text, StringComparison.OrdinalIgnoreCase);
        }

        public bool HasValidHyperlink()
        {
            // Both the screen tip, which carries the link ID, and the display text must be
            // non-empty.
            return !string.IsNullOrEmpty(HyperlinkScreenTip)
                 && !string.IsNullOrEmpty(HyperlinkText);
        }

        public string GetId()
        {
            // With TextStart 5, TextEnd 9, ShapeID 3, SlideID 2 and PresentationName Deck.pptx,
            // the result is 5_9_3_2_Deck.pptx. Items built in fast mode have a null
            // PresentationName, which interpolates as an empty last segment.
            return $"{TextStart}_{TextEnd}_{ShapeID}_{SlideID}_{PresentationName}";
        }

    }
}
