/*
 * Keeps one MethodPerformance per method name and creates it on the first AddMeasurement. A run is
 * recorded only when StopCurrentMeasurement follows with the same name. A second AddMeasurement
 * for a name before its stop replaces the running measurement, so only the later one is recorded,
 * and a stop for an unknown name is ignored.
 */
using System.Collections.Generic;

namespace IxreLio.Common.Performance
{
    internal class PerformanceLogs : Dictionary<string, MethodPerformance>
    {
        internal PerformanceLogs() { }

        internal void AddMeasurement(string methodName)
        {
            if (!TryGetValue(methodName, out MethodPerformance methodPerformance))
            {
                methodPerformance = new MethodPerformance(methodName);
                Add(methodName, methodPerformance);
            }
            methodPerformance.StartNew();
        }

        internal void StopCurrentMeasurement(string methodName)
        {
            if (!TryGetValue(methodName, out MethodPerformance methodPerformance))
            {
                return;
            }
            methodPerformance.StopMeasurement();
        }

    }
}
