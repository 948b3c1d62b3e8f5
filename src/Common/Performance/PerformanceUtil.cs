/*
 * Formats TimeSpan ticks as minutes, seconds and milliseconds, so 12,345,678 ticks give
 * "00:01.234" and any hours are left out.
 */
using System;

namespace IxreLio.Common.Performance
{
    internal static class PerformanceUtil
    {
        internal static string FormatTicksToReadable(long ticks)
        {
            return new TimeSpan(ticks).ToString(@"mm\:ss\.fff");
        }
    }
}
