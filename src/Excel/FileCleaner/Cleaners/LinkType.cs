/*
 * Defines LinkType with eight link kinds and LinkTarget with seven workbook parts, such as cells,
 * charts and names.
 */
namespace IxreLio.Excel.FileCleaner.Cleaners
{
    public enum LinkType
    {
        Standard,
        Range,
        DataValidation,
        Shape,
        Chart,
        ConditionalFormatting,
        PivotTable,
        NamedRange,
    }

    internal enum LinkTarget
    {
        Cells,
        Charts,
        ConditionalFormatting,
        DataValidation,
        Names,
        PivotTables,
        Shapes,
    }
}
