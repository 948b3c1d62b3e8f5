namespace IxreLio.Common.Util
{
    internal enum NameSource
    {
        App,
        Workbook,
        Worksheet,
    }

    internal enum ContentType
    {
        Values,
        Formulas,
    }

    //Passed on as Range.Find SearchOrder (xlByRows, xlByColumns)
    internal enum LastCellType
    {
        /// <summary>
        /// Row = 1 and Column = 2 equal xlByRows and xlByColumns, so they must not be renumbered.
        /// </summary>
        Row = 1,
        Column = 2,
    }
}
