/*
 * Defines two language values, English and Dutch, and four VVString entries.
 */
namespace IxreLio.Common.UI
{
    public enum Language
    {
        English,
        Dutch,
    }

    public enum VVString
    {
        LogIn,
        LogOut,
        ErrorMessageExcelClosed,
        ErrorMessagePPClosed,
    }
}
