/*
 * Enumerates error and title codes with None as zero, so a default value of either enum means no
 * error or no title.
 */
namespace IxreLio.Common.UX
{
    public enum KnownError
    {
        None = 0,
        /// <summary>
        /// Later members take consecutive values from 1 upward, so NoLinks is 1 and UnexpectedError
        /// is 28; inserting a member shifts every later value.
        /// </summary>
        NoLinks,
        HardCopyCannotBeGeneratedFromThisWorkbook,
        EmptyCellValueForTextExport,
        NoSelection,
        LinksAreFinalized,
        NoActiveWordDocument,
        NoCellSelection,
        HiddenCellSelected,
        MultipleCellsSelected,
        LinkInfoLinkInTable,
        NoTocSlideSelected,
        PPClosed,
        WordClosed,
        FileNotSaved,
        NoWorkbookOpen,
        ClipboardFull,
        ExcelClosed,
        NoExportSelection,
        ErrorOnLinkExtraction,
        SelectionNotLinked,
        MultipleLinksSelected,
        ExportErrorChart,
        ExportErrorRange,
        PasteFailure,
        SelectionNotSupported,
        NoSlide,
        LinkNotOpen,
        UnexpectedError,
    }

    public enum KnownTitle
    {
        None = 0,
        LinksAreFinalized,
    }
}
