/*
 * Times one run: the stopwatch starts in the constructor, and Start records the local wall-clock
 * time at creation. Ticks stays 0 until StopMeasurement stores Elapsed.Ticks. These are TimeSpan
 * ticks of 100 ns, not raw Stopwatch ticks, so PerformanceUtil can read them directly.
 */
using System;
using System.Diagnostics;

namespace IxreLio.Common.Performance
{
    internal class PerformanceMeasurement
    {
        internal long Ticks { get; private set; }
        private Stopwatch Watch { get; } = new Stopwatch();
        internal string Duration => PerformanceUtil.FormatTicksToReadable(Ticks);
        internal DateTime Start { get; } = DateTime.Now;

        internal PerformanceMeasurement()
        {
            Watch.Start();
        }
        internal void StopMeasurement()
        {
            Watch.Stop();
            Ticks = Watch.Elapsed.Ticks;
        }

        public override string ToString()
        {
            return $"{Start:s} >>> {Duration}";
        }
    }
}
