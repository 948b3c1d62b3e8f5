/*
 * Packs a hyperlink's screen tip, text, start and length into one "*_*"-separated tag with a
 * position-based tag name, and parses such a pair back, accepting it only when all four parts are
 * present and usable.
 */
using IxreLio.PowerPoint.Selection;

namespace IxreLio.Common.ExcelLinks
{
    internal class LinkTag
    {
        private const string PropertySeparator = "*_*";
        private const string TagNameStart = "VVHYPERLINK_TAG_";
        private const int Properties = 4;

        public string LinkID { get; }
        public string Tag { get; }
        public string OriginalValue { get; }
        public int Start { get; } = -1;
        public int Length { get; } = -1;

        public string TagName { get; }

        public bool Valid { get; }

        public LinkTag(PPItem item)
        {
            // Start is stored 0-based while TagName uses the raw value. For example, tip "L1",
            // text "Sales", TextStart 5 and TextLength 3 give "L1*_*Sales*_*4*_*3" and the name
            // "VVHYPERLINK_TAG_5_3".
            Tag = string.Join(PropertySeparator, item.HyperlinkScreenTip, item.HyperlinkText, $"{item.TextStart - 1}", $"{item.TextLength}");
            TagName = $"{TagNameStart}{item.TextStart}_{item.TextLength}";
            Valid = true;
        }

        public LinkTag(string name, string tag)
        {
            // A name without the prefix is rejected before the tag is parsed.
            Valid = name.Contains(TagNameStart);

            if (!Valid)
            {
                return;
            }

            var parts = tag.Split(new[] {PropertySeparator}, System.StringSplitOptions.None);
            if (parts == null || parts.Length != Properties)
            {
                return;
            }

            LinkID = parts[0];
            OriginalValue = parts[1];

            int result;
            if (int.TryParse(parts[2], out result))
            {
                Start = result;
            }

            if (int.TryParse(parts[3], out result))
            {
                Length = result;
            }

            // Start and Length keep -1 when parsing fails, so a non-numeric part makes the tag
            // invalid.
            Valid = !string.IsNullOrEmpty(LinkID) && !string.IsNullOrEmpty(OriginalValue) &&
                Length > -1 && Start > -1;
        }
    }
}
