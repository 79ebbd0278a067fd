/*
 * Interval arithmetic on TimeFrame values: membership and overlap tests, set-like operations (hull
 * union, intersection, subtraction, inversion), splitting onto an Interval grid, and conversion
 * between frames and flat lists of start/end stamps. TimeStamps flattens frames into start/end
 * pairs, and Frames rebuilds them by pairing stamps, dropping empty pairs and merging adjacent
 * ones; Invert reuses that round trip. A frame counts as empty when StartAt is not before EndAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;

namespace RalteRo.Util
{
    // Advanced conversions
    public static class TimeFrameExtensions
    {
        // Contains overloads

        public static bool Contains(this TimeFrame timeFrame, DateTime timeStamp)
        {
            // Half-open test: StartAt is inside the frame, EndAt is not.
            return timeFrame.StartAt <= timeStamp && timeFrame.EndAt > timeStamp;
        }

        public static bool Contains(this TimeFrame timeFrame, TimeFrame containedTimeFrame)
        {
            // Both ends are inclusive here, so a frame contains itself and an empty frame sitting
            // on either of its boundaries.
            return timeFrame.StartAt <= containedTimeFrame.StartAt
                   && containedTimeFrame.EndAt <= timeFrame.EndAt;
        }


        public static bool Overlaps(this TimeFrame timeFrame, TimeFrame otherFrame)
        {
            // Strict comparisons: frames that only touch, such as [1,3) and [3,5), do not overlap.
            return timeFrame.EndAt > otherFrame.StartAt
                && timeFrame.StartAt < otherFrame.EndAt;
        }

        // Range and algebraic transforms et. al.
        public static TimeFrame MultiplyMid(this TimeFrame timeFrame, double factor)
        {
            TimeSpan span = timeFrame.Span();

            // The center is StartAt plus half the span; the second argument is ceil(span * factor
            // / 2) ticks, e.g. a 10-tick span with factor 3 gives center StartAt+5 and 15 ticks.
            return TimeFrame.CenteredAt(
                timeFrame.StartAt + new TimeSpan(span.Ticks / 2),
                new TimeSpan
                    ((long)System.Math.Ceiling(span.Ticks * factor / 2))
            );
        }

        public static TimeFrame Except(this TimeFrame timeFrame, TimeFrame expect)
        {
            // Case order matters: once the strict inner case is ruled out, any remaining partial
            // overlap must cover one end. Example on [0,10): except [5,20) gives [0,5), except
            // [-5,3) gives [3,10), except [0,10) gives the empty [0,0).
            if (expect.StartAt > timeFrame.StartAt && expect.EndAt < timeFrame.EndAt)
            {
                throw new InvalidOperationException(
                    $"Excepting proper sub-interval would produce 2 intervals ({timeFrame} except {expect})");
            }

            if (expect.StartAt <= timeFrame.StartAt && expect.EndAt >= timeFrame.EndAt
            ) // expect frame covers or equals this frame: return empty,
            {
                return new TimeFrame(timeFrame.StartAt, timeFrame.StartAt);
            }

            if (expect.EndAt <= timeFrame.StartAt || expect.StartAt >= timeFrame.EndAt) // no overlap: keep this frame
            {
                return timeFrame;
            }

            if (expect.StartAt > timeFrame.StartAt) // expect covers the end of this frame: keep first part
            {
                return new TimeFrame(timeFrame.StartAt, expect.StartAt);
            }

            return new TimeFrame(expect.EndAt, timeFrame.EndAt); // expect covers the start: keep last part
        }


        public static bool IsEmpty(this TimeFrame timeFrame) => timeFrame.StartAt >= timeFrame.EndAt;

        public static bool IsEmpty(this IEnumerable<TimeFrame> timeFrames) =>
            timeFrames == null || timeFrames.All(IsEmpty);

        public static IEnumerable<TimeFrame>
            Split(this TimeFrame frame, Interval resolution, bool backward = false, DateTime startAt = default)
        {
            // The first cut is aligned to the resolution grid via Truncate (backward: Ceil of EndAt). Every piece is
            // intersected with the frame, so the first and last pieces may be shorter than the
            // resolution.
            var here = backward ? resolution.Ceil(frame.EndAt, startAt) : resolution.Truncate(frame.StartAt, startAt);
            // Each pass steps one resolution toward the far end of the frame and stops once the
            // cursor reaches it.
            while (backward ? here > frame.StartAt : here < frame.EndAt)
            {
                var from = here;
                if (backward)
                    here = here - (TimeSpan)resolution;
                else
                    here = here + (TimeSpan)resolution;
                // Intersect clips the grid cell to the frame; backward mode builds the cell as
                // [here, from) so its start stays before its end.
                yield return frame.Intersect(backward ? new TimeFrame(here, from) : new TimeFrame(from, here));
            }
        }

        public static TimeSpan Span(this TimeFrame frame) => frame.EndAt - frame.StartAt;

        public static IEnumerable<DateTime> TimeStamps(this IEnumerable<TimeFrame> frames)
        {
            foreach (var frame in frames)
            {
                yield return frame.StartAt;
                yield return frame.EndAt;
            }
        }

        static IEnumerable<TimeFrame> _frames(this IEnumerable<DateTime> timeStamps)
        {
            using var it = timeStamps.GetEnumerator();
            while (it.MoveNext())
            {
                var iStampLeft = it.Current;
                // Stamps are consumed in pairs; an odd count throws only when enumeration reaches
                // the last stamp, after earlier frames were already yielded.
                if (!it.MoveNext()) throw new InvalidOperationException("Uneven number of timeStamps to create frames");
                var frame = new TimeFrame(iStampLeft, it.Current);
                if (!frame.IsEmpty())
                    yield return frame;
            }
        }

        public static IEnumerable<TimeFrame> Frames(this IEnumerable<DateTime> timeStamps)
        {
            // Pairs become non-empty frames, and touching or overlapping neighbours are then
            // merged.
            return _frames(timeStamps).JoinAdjacent();
        }

        public static IEnumerable<TimeFrame> Invert(this IEnumerable<TimeFrame> frames)
        {
            // Gaps between frames become frames: for [1,3) and [5,7) the stamps Min,1,3,5,7,Max
            // pair into [Min,1), [3,5), [7,Max). Empty gaps, such as the one before a frame
            // starting at MinValue, are dropped.
            return frames.TimeStamps()
                .Prefix(DateTime.MinValue).Postfix(DateTime.MaxValue)
                .Frames();
        }

        public static IEnumerable<TimeFrame> JoinAdjacent(this IEnumerable<TimeFrame> frames)
        {
            using var it = frames.GetEnumerator();
            bool first = true;
            TimeFrame frame = default;
            // Merging only compares each frame with the running merged frame, so it relies on
            // frames ordered by start; touching frames merge, e.g. [1,3),[3,5),[7,8) gives
            // [1,5),[7,8).
            while (it.MoveNext())
            {
                var x = it.Current;
                if (first)
                {
                    frame = x;
                    first = false;
                }
                else if (x.StartAt <= frame.EndAt && x.EndAt >= frame.StartAt)
                {
                    frame = frame.Union(x);
                }
                else
                {
                    yield return frame;
                    frame = x;
                }
            }

            // No frame is yielded for empty input.
            if (!first)
                yield return frame;
        }

        public static TimeFrame IntersectAll(this IEnumerable<TimeFrame> frames)
        {
            using var it = frames.GetEnumerator();
            if (!it.MoveNext())
                return TimeFrame.Empty();

            var frame = it.Current;
            // The loop stops early once the running intersection is empty; an empty sequence gives
            // TimeFrame.Empty().
            for (;
                it.MoveNext() && !frame.IsEmpty();
                frame = frame.Intersect(it.Current))
            {
            }

            return frame;
        }

        /// <summary>
        /// Returns the covering hull, including any gap: [1,2) with [5,6) gives [1,6).
        /// </summary>
        public static TimeFrame Union(this TimeFrame left, TimeFrame right) => new TimeFrame(
            left.StartAt <= right.StartAt ? left.StartAt : right.StartAt,
            left.EndAt >= right.EndAt ? left.EndAt : right.EndAt);

        public static TimeFrame UnionAll(this IEnumerable<TimeFrame> frames)
        {
            using var it = frames.GetEnumerator();
            if (!it.MoveNext())
                return TimeFrame.Empty();

            var frame = it.Current;
            while (it.MoveNext())
                frame = frame.Union(it.Current);

            return frame;
        }

        // Interval/epoch Binning and extension (does not neccessarily yield "full" TimeFrame.Empties).

        public static TimeFrame ExtendToInterval(this TimeFrame timeFrame, Interval interval, DateTime epoch = default)
        {
            // The start is floored and the end ceiled on the interval grid counted from epoch.
            return new TimeFrame(
                interval.Floor(timeFrame.StartAt, epoch),
                interval.Ceil(timeFrame.EndAt, epoch));
        }

        public static TimeFrame CeilToInterval(this TimeFrame timeFrame, Interval interval, DateTime epoch = default)
        {
            // Both ends use Ceil here, whereas ExtendToInterval floors the start.
            return new TimeFrame(
                interval.Ceil(timeFrame.StartAt, epoch),
                interval.Ceil(timeFrame.EndAt, epoch));
        }
    }
}
