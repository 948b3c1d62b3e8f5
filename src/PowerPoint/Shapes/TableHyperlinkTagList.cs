/*
 * Restores table-cell hyperlinks stored in the shape's table tag. The stored value is split into
 * entries, and each entry is parsed into a TableHyperlinkTag. Valid entries are re-applied, and
 * then the tag is deleted from the shape.
 */
using Microsoft.Office.Interop.PowerPoint;
using IxreLio.Common.UI;
using IxreLio.Common.Util;

namespace IxreLio.PowerPoint.Shapes
{
    internal static class TableHyperlinkTagList
    {
        internal const string TableHyperlinkTagName = "VV_TBLTAGS";
        internal const string TableHyperlinkTagSeparator = ";--TAG--:";

        internal static void CheckReApplyTableTags(Shape sh, Slide slide, Presentation p, int shapeIndex, ProgressForm f)
        {
            Tags tags = null;
            Table table = null;

            try
            {
                if (sh == null)
                    return;

                if (sh.HasTable != Microsoft.Office.Core.MsoTriState.msoTrue)
                    return;

                tags = sh.Tags;

                if (tags == null || tags.Count <= 0)
                    return;

                table = sh.Table;

                if (table == null) return;

                // If the tag is missing, the value is empty and the method returns; if the lookup
                // throws, the catch ends the call.
                string val = tags[TableHyperlinkTagName];

                if (string.IsNullOrEmpty(val)) return;

                // An entry that fails to parse is skipped without stopping the remaining entries.
                string[] tagValues = val.Split(new string[] { TableHyperlinkTagSeparator }, System.StringSplitOptions.None);

                if (tagValues == null || tagValues.Length == 0) return;

                int tagNumber = 0;
                int tagCount = tagValues.Length;

                foreach (string tagValue in tagValues)
                {
                    // Numbering is 1-based, so with three entries progress runs from 1 of 3 to 3
                    // of 3.
                    f?.SetProgress($"Processing table hyperlink {++tagNumber} of {tagCount}...", tagNumber, tagCount);
                    TableHyperlinkTag tableTag = new TableHyperlinkTag(tagValue, table, slide, p, shapeIndex);

                    if (tableTag.IsValid)
                    {
                        tableTag.ReApplyTag();
                    }
                }

                // The tag is deleted only after every entry has been tried; an exception before
                // this point jumps to the catch and leaves the tag in place.
                tags.Delete(TableHyperlinkTagName);
            }
            catch { return; }
            finally
            {
                if (tags != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tags);

                if (table != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(table);
            }
        }
    }
}
