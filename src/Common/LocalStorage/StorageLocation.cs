/*
 * Defines nine named local storage locations, from License and Log through Temp.
 */
namespace IxreLio.Common.LocalStorage
{
    internal enum StorageLocation
    {
        License,
        Log,
        Usage,
        PPHelp,
        ExcelHelp,
        WordHelp,
        ExcelLock,
        DebuggingTarget,
        Temp,
    }
}
