/*
 * Adds a LogError extension on exceptions that forwards to ErrorLogger and fills in the calling
 * member's name automatically.
 */
using System;
using System.Runtime.CompilerServices;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Util
{
    internal static class ErrorUtil
    {
        internal static void LogError(this Exception e, bool hardError = false, [CallerMemberName] string function = "")
        {
            ErrorLogger.LogError(e, hardError, function);
        }
    }
}
