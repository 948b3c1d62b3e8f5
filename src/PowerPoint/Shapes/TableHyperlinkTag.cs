/*
 * Represents a hyperlink tag on text inside a table cell, stored on the table shape as a string so
 * it can be re-applied later. A tag is built either from a live cell item or by parsing the stored
 * string of tag name, tag value, row and column. GetTagValue writes that same four-part form.
 * CombineWithExistingValue appends the entry to the shape's list, and ReApplyTag puts the
 * hyperlink back on the cell's text.
 */
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.PowerPoint.Selection;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Util;
using Tag = IxreLio.Common.ExcelLinks.LinkTag;
using IxreLio.Common.UI;
using IxreLio.PowerPoint.Shapes.Hyperlinks;
using System;

namespace IxreLio.PowerPoint.Shapes
{
    internal class TableHyperlinkTag
    {
        /// <summary>
        /// Separates the four fields within one entry; entries themselves are separated by the
        /// different separator in TableHyperlinkTagList.
        /// </summary>
        private const string Separator = "##TABLETAGVALUE##";

        public Tag LinkTag { get; private set; }
        public PPItem LinkTarget { get; private set; }
        public bool HasCell { get { return LinkTarget != null; } }
        public float Top { get; private set; }
        public float Left { get; private set; }
        /// <summary>
        /// An item is valid only with a text-type target and a valid tag; otherwise GetTagValue
        /// returns null and ReApplyTag returns false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return HasCell && LinkTag != null && LinkTag.Valid &&
                    LinkTarget.Type == PPItemType.Text;
            }
        }

        /// <summary>
        /// Returns the value for the Tag in PowerPoint.
        /// </summary>
        /// <returns></returns>
        public string GetTagValue()
        {
            if (!IsValid) return null;

            // For row 2 and column 3, this yields the name, value, 2 and 3 joined by Separator, in
            // the order the parsing constructor reads them back.
            return string.Join(Separator, LinkTag.TagName, LinkTag.Tag, LinkTarget?.TableRow.ToString(), LinkTarget?.TableColumn.ToString());
        }

        /// <summary>
        /// Creates a hyperlink tag from the provided target cell and tag.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="tag"></param>
        public TableHyperlinkTag(PPItem target, Tag tag)
        {
            LinkTag = tag;
            LinkTarget = target;

            Top = target.Dimensions.Top;
            Left = target.Dimensions.Left;
        }

        /// <summary>
        /// Creates a TableHyperlinkTag from the value stored in the Tag with the VV_TBLTAGS tag name
        /// </summary>
        /// <param name="value">Tag name, tag value, row number and column number, joined by the separator</param>
        /// <param name="table"></param>
        public TableHyperlinkTag(string value, Table table, Slide slide, Presentation p, int shapeIndex)
        {
            // Any parse or lookup failure leaves LinkTarget null, so IsValid is false; callers
            // check IsValid instead of catching.
            if (string.IsNullOrEmpty(value)) return;
            if (table == null) return;

            string[] data = value.Split(new string[] { Separator }, StringSplitOptions.None);

            // Exactly four fields are required, so an entry containing extra separators is
            // ignored.
            if (data == null || data.Length != 4) return;

            int row;
            int column;

            if (!int.TryParse(data[2], out row)) return;
            if (!int.TryParse(data[3], out column)) return;

            LinkTag = new Tag(data[0], data[1]);

            if (!LinkTag.Valid) return;

            Cell cell = null;
            Shape sh = null;
            TextRange tr = null;

            try
            {
                cell = table.Cell(row, column);

                if (cell == null) return;

                sh = cell.Shape;

                tr = PPUtil.GetTextRangeFromShape(sh);
                if (tr == null) return;

                this.Top = sh.Top;
                this.Left = sh.Left;

                // The target records row, column and the table's shape index so that GetTagValue
                // can write them back.
                LinkTarget = new PPItem(tr, sh, slide, p, true);
                LinkTarget.SetTableDetails(row, column, shapeIndex);
            }
            catch { return; }
            finally
            {
                if (cell != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cell);

                if (sh != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(sh);

                if (tr != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tr);
            }
        }

        public void CombineWithExistingValue(Tags tags)
        {
            string val = string.Empty;

            try
            {
                // If reading the tag throws, val stays empty and the next step starts a new list.
                val = tags[TableHyperlinkTagList.TableHyperlinkTagName];
            }
            catch { }

            if (string.IsNullOrEmpty(val))
            {
                tags.Add(TableHyperlinkTagList.TableHyperlinkTagName, GetTagValue());
            }
            else
            {
                // Existing entries are kept, this entry is appended after
                // TableHyperlinkTagSeparator, and the combined string is written under the same
                // name.
                tags.Add(TableHyperlinkTagList.TableHyperlinkTagName, val + TableHyperlinkTagList.TableHyperlinkTagSeparator + GetTagValue());
            }
        }

        /// <summary>
        /// Attempts to find and link this item in the shape
        /// </summary>
        /// <returns>True, if found; False, if not found</returns>
        public bool ReApplyTag()
        {
            if (!IsValid) return false;

            // The text range is found again from the stored cell position, and a missing range
            // makes this return false.
            TextRange tr = PPUtil.GetTextRange(LinkTarget, true);

            if (tr == null) return false;

            try
            {
                return HyperlinkController.AddHyperlinkFromTag(tr, LinkTag);
            }
            finally
            {
                if (tr != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tr);
            }
        }

        public void SetTableMetadata(int row, int column, int shapeIndex)
        {
            LinkTarget?.SetTableDetails(row, column, shapeIndex);
        }
    }
}
