/*
 * Maps DateTimes onto fixed-size buckets counted from an epoch, and derives spans, boundaries and
 * splits from those buckets. Index is the core: Truncate, Ceil, Diff and the counting methods all
 * build on its floor-division bucket number. Only millisecond intervals are handled, and other
 * units throw NotSupportedException. A default epoch argument is replaced by Interval.DefaultEpoch
 * for the time's kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;
using RalteRo.Util.Math;

namespace RalteRo.Util
{
    public static class IntervalExtensions
    {
        public static TimeSpan AsTimeSpan(this Interval interval)
        {
            return interval.Unit switch
            {
                IntervalUnit.Milliseconds => TimeSpan.FromMilliseconds(interval.Count),
                _ => throw new NotSupportedException($"Unit {interval.Unit} not supported")
            };
        }

        public static long Diff(this Interval interval, DateTime first, DateTime last, DateTime epoch = default)
        {
            // Counts bucket boundaries crossed, not elapsed time: with Count 1000, 900 ms to 1100
            // ms gives 1, while 100 ms to 900 ms gives 0. The checked block makes an overflowing
            // difference throw.
            return checked(interval.Index(last, epoch) - interval.Index(first, epoch));
        }

        public static long Length(this Interval interval, TimeFrame timeFrame)
        {
            return interval.Diff(timeFrame.StartAt, timeFrame.EndAt);
        }

        public static DateTime Truncate(this Interval interval, DateTime t, DateTime epoch = default)
        {
            if (epoch == default)
                epoch = Interval.DefaultEpoch(t.Kind);

            // Rounds down to the bucket's start, also before the epoch: with Count 1000, -1500 ms
            // becomes -2000 ms.
            switch (interval.Unit)
            {
                case IntervalUnit.Milliseconds:
                    // With Count 1000 and t 2500 ms after the epoch, the index 2 becomes 2000 ms,
                    // which is returned as the epoch plus 2000 ms.
                    long newTick = interval.Index(t, epoch) * interval.Count;
                    return epoch.AddTicks(newTick * TimeSpan.TicksPerMillisecond); // DateTime ticks are 100 ns
                default:
                    throw new NotSupportedException($"Unsupported interval trunction: {interval.Unit}");
            }
        }

        public static DateTime Floor(this Interval interval, DateTime t, DateTime epoch = default)
        {
            return interval.Truncate(t, epoch);
        }

        public static DateTime Ceil(this Interval interval, DateTime t, DateTime epoch = default)
        {
            if (epoch == default)
                epoch = Interval.DefaultEpoch(t.Kind);

            DateTime truncated = interval.Truncate(t, epoch);
            // A time already on a bucket start is its own ceiling.
            if (truncated == t
            ) //  previous truncation happened to be exactly in the boundary of next bucket, we can return the same result
                return t;
            // Saturates instead of overflowing: near DateTime.MaxValue the result is MaxValue in
            // t's kind.
            if (DateTime.MaxValue - (TimeSpan)interval < truncated)
                //  truncated + interval would more than the maximum interval, return the maxValue.
                return new DateTime(DateTime.MaxValue.Ticks, t.Kind);

            // With Count 1000, a time 2500 ms after the epoch gives 3000 ms.
            return truncated + (TimeSpan)interval; // we don't want bucket on "truncated" border to be dropped
        }

        /// <summary>
        /// With Count 1000, 2500 ms after the epoch is index 2; before the epoch the index rounds
        /// down too, so 1500 ms before it is index -2.
        /// </summary>
        public static long Index(this Interval interval, DateTime t, DateTime epoch = default)
        {
            if (epoch == default)
                epoch = Interval.DefaultEpoch(t.Kind);
            switch (interval.Unit)
            {
                case IntervalUnit.Milliseconds:
                    long ticks = (t - epoch).Ticks, bucket = TimeSpan.TicksPerMillisecond * interval.Count;
                    // Floor division: C#'s division truncates toward zero.
                    return ticks / bucket - (ticks % bucket < 0 ? 1 : 0);
                default:
                    throw new NotSupportedException();
            }
        }

        public static Interval LeastCommonMultiple(this IEnumerable<Interval> intervals)
        {
            // The lambda rejects any non-millisecond interval before the tick values are combined.
            long result = intervals.Do(x =>
                {
                    if (x.Unit != IntervalUnit.Milliseconds)
                        throw new NotSupportedException("Only ms resolution is supported");
                })
                .Select(x => x.AsTimeSpan().Ticks)
                .LeastCommonMultiple();
            // A non-positive result is rejected with ArgumentException.
            if (result <= 0)
                throw new ArgumentException("Cannot find common multiple", nameof(intervals));

            // Ticks convert back to whole milliseconds: for 2000 ms and 3000 ms, 60,000,000 ticks
            // becomes 6000 ms.
            return Interval.FromMillis((long)new TimeSpan(result).TotalMilliseconds);
        }

        public static IEnumerable<TimeFrame> BreakFrame(this Interval interval, TimeFrame timeFrame, int count,
            DateTime epoch = default)
        {
            //  first, convert to index:
            var totalInterval = interval.IndexCount(timeFrame, epoch);

            // Integer division sets the part size, so the frame can yield more than count parts:
            // 10 buckets with count 3 give parts of 3, 3, 3 and 1 bucket. A count of 0 throws
            // DivideByZeroException.
            var intervalPerPart = totalInterval / count;
            // Because this is an iterator, the exception surfaces on the first MoveNext, not at
            // the call.
            if (intervalPerPart <= 0)
                throw new ArgumentException($"Cannot break {timeFrame} into {count} times {interval}");

            for (var start = timeFrame.StartAt; start < timeFrame.EndAt;)
            {
                DateTime end = start + (TimeSpan)(interval * intervalPerPart);
                // The last part is clipped to the frame's end.
                if (end > timeFrame.EndAt)
                    end = timeFrame.EndAt;
                yield return new TimeFrame(start, end);
                start = end;
            }
        }

        public static long IndexCount(this Interval interval, TimeSpan timeSpan, DateTime epoch = default)
        {
            // Counts the buckets crossed from the epoch to the epoch plus timeSpan.
            return interval.Diff(epoch, epoch + timeSpan, epoch);
        }

        public static long IndexCount(this Interval interval, TimeFrame timeFrame, DateTime epoch = default)
        {
            return interval.Diff(timeFrame.StartAt, timeFrame.EndAt, epoch);
        }
    }
}
