/*
 * Creates a single UsageSystemInformation on the first read of Instance and returns that same
 * object afterwards.
 */
using System;

namespace IxreLio.Common.Usage
{
    internal static class UsageSystemProvider
    {
        private static readonly Lazy<UsageSystemInformation> _instance = new Lazy<UsageSystemInformation>(() => new UsageSystemInformation());

        internal static UsageSystemInformation Instance => _instance.Value;
    }
}
