/*
 * Enumerations for link updating: which links an update covers, the kind of linked object, an
 * object's outcome and error state, fixed progress messages that Updateable turns into text, and
 * the progress bar colours used by the status form.
 */
namespace IxreLio.Common.Links.Updating
{
    public enum UpdateMode
    {
        All,
        Single,
    }

    public enum ObjectType
    {
        None,
        PPChart,
        PPImage,
        PPText,
        WordInlineChart,
        WordShapeChart,
        WordInlineImage,
        WordShapeImage,
        WordField,
        TextBox,
        TableCell,
    }

    public enum StatusUpdateType
    {
        None,
        Success,
        Error,
    }

    public enum ErrorType
    {
        None,
        NoError,
        UpdateError,
    }

    public enum KnownStatusUpdates
    {
        ImageCopy,
        BeforeImagePaste,
        CopyingLayout,
        PreparingImageCopy,
    }

    public enum JalmeRiaColor
    {
        Blue,
        Red,
        Green,
    }
}
