/*
 * Defines sheet and cell go-to targets; Top equals TopLeft, value 0.
 */
namespace IxreLio.Excel.Shortcuts
{
    internal enum GoToSheetType
    {
        First,
        Last,
    }

    internal enum GoToCellType
    {
        TopLeft,
        Top = TopLeft,
        Bottom,
    }
}
