/*
 * Distinguishes three export kinds: a single cell, a range, a chart.
 */
namespace IxreLio.Excel.LinkHighlighting
{
    public enum ExcelExportType
    {
        Cell,
        Range,
        Chart,
    }
}
