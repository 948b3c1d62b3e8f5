/*
 * Five states pairing whether a slide has a title with how the selection stands to it.
 */
namespace IxreLio.PowerPoint.TOC
{
    internal enum SlideTitleState
    {
        NoTitleNoSelection,
        HasTitleNoSelection,
        HasTitleSelectionCanBeUsed,
        NoTitleSelectionCanBeUsed,
        HasTitleIsSelected,
    }
}
