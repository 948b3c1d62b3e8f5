/*
 * Collects timed runs of one named method and derives statistics from them. StartNew begins a
 * PerformanceMeasurement, and StopMeasurement stops it and appends it, so runs are listed in the
 * order they finished. All tick values are TimeSpan ticks, and each statistic is recomputed from
 * the list on every read, with the string versions passed through PerformanceUtil. ToString
 * compares the average of the earlier half of the runs with that of the later half to show whether
 * the method has slowed down.
 */
using System;
using System.Collections.Generic;

namespace IxreLio.Common.Performance
{
    internal class MethodPerformance : List<PerformanceMeasurement>
    {
        internal string Name { get; private set; }
        /// <summary>
        /// The running measurement. Each StartNew replaces it, and it stays set after it is
        /// stopped.
        /// </summary>
        private PerformanceMeasurement CurrentMeasurement { get; set; }

        internal long TotalTicks
        {
            get
            {
                if (Count == 0)
                {
                    return 0;
                }
                long total = 0;
                foreach (PerformanceMeasurement measurement in this)
                {
                    total += measurement.Ticks;
                }
                return total;
            }
        }
        internal string TotalDuration => PerformanceUtil.FormatTicksToReadable(TotalTicks);
        internal long MinimumTicks
        {
            get
            {
                // With no runs the loop never executes, so the minimum comes back as
                // long.MaxValue; MaximumTicks gives 0 in that case.
                long minimum = long.MaxValue;
                foreach (PerformanceMeasurement measurement in this)
                {
                    if (measurement.Ticks < minimum)
                    {
                        minimum = measurement.Ticks;
                    }
                }
                return minimum;
            }
        }
        internal long MaximumTicks
        {
            get
            {
                long maximum = 0;
                foreach (PerformanceMeasurement measurement in this)
                {
                    if (measurement.Ticks > maximum)
                    {
                        maximum = measurement.Ticks;
                    }
                }
                return maximum;
            }
        }
        internal string Minimum => PerformanceUtil.FormatTicksToReadable(MinimumTicks);
        internal string Maximum => PerformanceUtil.FormatTicksToReadable(MaximumTicks);

        internal string LastDuration
        {
            get
            {
                if (Count == 0)
                {
                    return string.Empty;
                }
                return this[Count - 1].Duration;
            }
        }
        internal string FirstDuration
        {
            get
            {
                if (Count == 0)
                {
                    return string.Empty;
                }
                return this[0].Duration;
            }
        }

        internal long AverageTicks
        {
            get
            {
                if (Count == 0)
                {
                    return 0;
                }
                long total = 0;
                foreach (PerformanceMeasurement measurement in this)
                {
                    total += measurement.Ticks;
                }
                return total / Count;
            }
        }
        internal string AverageDuration => PerformanceUtil.FormatTicksToReadable(AverageTicks);

        /// <summary>
        /// Averages the runs before the middle index. With five runs of 10, 20, 30, 40 and 50 ticks
        /// the middle is 2, so runs 0 and 1 give 15. One or two runs give the first run alone.
        /// </summary>
        internal long FirstHalfAverageTicks
        {
            get
            {
                if (Count == 0)
                {
                    return 0;
                }
                if (Count <= 2)
                {
                    return this[0].Ticks;
                }

                int middleIndex = Count / 2;
                long total = 0;
                for (int i = 0; i < middleIndex; i++)
                {
                    total += this[i].Ticks;
                }
                return total / middleIndex;
            }
        }
        internal string FirstHalfAverageDuration => PerformanceUtil.FormatTicksToReadable(FirstHalfAverageTicks);

        /// <summary>
        /// Averages from the middle index to the end, so the later half gets the extra run when the
        /// count is odd: the five runs above give (30+40+50)/3 = 40. One or two runs give the last
        /// run alone.
        /// </summary>
        internal long LastHalfAverageTicks
        {
            get
            {
                if (Count == 0)
                {
                    return 0;
                }
                if (Count <= 2)
                {
                    return this[Count - 1].Ticks;
                }

                int middleIndex = Count / 2;
                long total = 0;
                for (int i = middleIndex; i < Count; i++)
                {
                    total += this[i].Ticks;
                }
                return total / (Count - middleIndex);
            }
        }
        internal string LastHalfAverageDuration => PerformanceUtil.FormatTicksToReadable(LastHalfAverageTicks);

        /// <summary>
        /// Interpolates linearly between sorted values at the one-based rank (n - 1) * p + 1. For
        /// sorted ticks 10, 20, 30, 40 and p = 0.5 the rank is 2.5, so the result is 20 + 0.5 * (30
        /// - 20) = 25; p = 0.9 gives rank 3.7 and 37. A single run gives rank 1 and returns that
        /// run.
        /// </summary>
        private long Percentile(double percentile)
        {
            List<long> ticks = new List<long>();
            foreach (PerformanceMeasurement measurement in this)
            {
                ticks.Add(measurement.Ticks);
            }
            long[] sortedTicks = ticks.ToArray();

            Array.Sort(sortedTicks);

            var count = sortedTicks.Length;

            var rank = ((double) (count - 1) * percentile) + 1;

            if (rank == 1)
            {
                return sortedTicks[0];
            }
            if (rank == count)
            {
                return sortedTicks[count - 1];
            }

            var lowerRank = (int) rank;
            var decimalPart = rank - lowerRank;

            // The cast to long truncates the interpolated value toward zero.
            return (long) (sortedTicks[lowerRank - 1] + (decimalPart * (sortedTicks[lowerRank] - sortedTicks[lowerRank - 1])));
        }

        internal long FiftiethPercentileTicks => Percentile(0.5);
        internal long NinetiethPercentileTicks => Percentile(0.9);
        internal long TenthPercentileTicks => Percentile(0.1);

        /// <summary>
        /// Relative change of the later-half average against the earlier half, formatted with "P"
        /// under the current culture. Averages of 15 and 40 give 40 / 15 - 1, about 166.67 percent.
        /// Both zero gives "0%", and a later half of zero against a positive earlier half gives
        /// "-100%".
        /// </summary>
        internal string DurationIncrease
        {
            get
            {
                if (LastHalfAverageTicks == 0 && FirstHalfAverageTicks == 0)
                {
                    return "0%";
                }
                if (LastHalfAverageTicks == 0 && FirstHalfAverageTicks > 0)
                {
                    return "-100%";
                }
                return ((double) LastHalfAverageTicks / FirstHalfAverageTicks - 1).ToString("P");
            }
        }

        internal string FiftiethPercentileDuration => PerformanceUtil.FormatTicksToReadable(FiftiethPercentileTicks);
        internal string NinetiethPercentileDuration => PerformanceUtil.FormatTicksToReadable(NinetiethPercentileTicks);
        internal string TenthPercentileDuration => PerformanceUtil.FormatTicksToReadable(TenthPercentileTicks);

        internal MethodPerformance(string name)
        {
            Name = name;
        }
        internal void StartNew()
        {
            CurrentMeasurement = new PerformanceMeasurement();
        }
        /// <summary>
        /// Without a prior StartNew there is nothing to stop, and no entry is added.
        /// </summary>
        internal void StopMeasurement()
        {
            if (CurrentMeasurement == null)
            {
                return;
            }
            CurrentMeasurement.StopMeasurement();
            Add(CurrentMeasurement);
        }
        public override string ToString()
        {
            return Name + " > " + FirstHalfAverageDuration + " : " + LastHalfAverageDuration + " (" + DurationIncrease + ")";
        }
    }
}
