namespace IxreLio
{
    // Named only by `using static IxreLio.ErrorHandler;`; error handling lives in Common.Errors.ErrorLogger and Common.Util.ErrorUtil.
    internal static class ErrorHandler
    {
    }
}
