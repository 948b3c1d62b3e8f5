/*
 * Five values naming where a method call is reported as coming from.
 */
namespace IxreLio.Common.Errors
{
    public enum MethodSource
    {
        Library,
        Excel,
        Word,
        PowerPoint,
        ExcelVBA,
    }
}
