using IxreLio.Common.Links;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Selection;
using static IxreLio.Common.Errors.ErrorLogger;

namespace IxreLio.Common.ExcelLinks
{
    using Word = Microsoft.Office.Interop.Word;

    public static class LinkConstants
    {
        //Hyperlink address
        public const string PP_SUBADDRESS = @"-1,-1,FIRST";
        public const string WORD_SUBADDRESS = @"_top";

        //PowerPoint Tag Constants
        public const string PPTAG_LINKNAME = @"$$JALMERIALINK$$";
        public const string PPTAG_WORKBOOK_PATH = @"$$JALMERIAWBPATH$$";
        public const string PPTAG_RANGE_NAME = @"$$JALMERIARNGNAME$$";

        //Name Prefixes
        public const string RANGE_NAME_PREFIX = @"___VVRNG_";
        public const string CHART_NAME_PREFIX = @"___VVCHRT";

        //Hyperlink indicator, and delimiter (for chart/shape name)
        public const string HYPERLINK_VV_INDICATOR = @"$$__LINKEDTOVV__$$";
        public const char HYPERLINK_VV_NAME_SEPRATOR = '>';

        //Tag Locations
        public const int REQUIRED_TAG_COUNT = 1;
        public const int TOTAL_TAG_COUNT = 1;

        public const Word.WdFieldType LinkedWordFieldType = Word.WdFieldType.wdFieldRef;
        public const Word.WdFieldType LinkedWordFieldVariableType = Word.WdFieldType.wdFieldDocVariable;


        /// <summary>
        /// True when the text contains either name prefix anywhere, so a match is only a hint and
        /// not proof of a link. Null or empty text gives false.
        /// </summary>
        public static bool IsProbablyLinked(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }

                // Either prefix is enough; ranges and charts are named with different prefixes.
                return text.Contains(RANGE_NAME_PREFIX) ||
                    text.Contains(CHART_NAME_PREFIX);
            }
            catch
            {
                //Something went terribly wrong, but the IsProbablyLinked isn't try/catched
                //throughout the code so I don't know if the call to this function is wrapped
                //in a try/catch
            }

            // Any failure in the check also reports the text as not linked.
            return false;
        }
    }
}
