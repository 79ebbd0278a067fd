/*
 * Tests TimeFrame, a start and end instant with the end excluded, and its helpers. These cover
 * reading and replacing fromTime and toTime in a URL, parsing UTC text, set operations, merging,
 * gaps, and alignment to Interval buckets. xUnit creates one instance per test, so the constructor
 * pins the invariant culture for each test and Dispose restores the previous one, keeping
 * formatted strings independent of the machine. H gives an hour offset from a fixed UTC midnight,
 * and F gives the frame between two such offsets.
 */
using System;
using System.Globalization;
using System.Linq;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U23_TimeFramesTests : IDisposable
    {
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        public U23_TimeFramesTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        public void Dispose() => CultureInfo.CurrentCulture = _culture;

        static DateTime H(double hours) => new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(hours);
        static TimeFrame F(double from, double to) => new TimeFrame(H(from), H(to));

        [Fact]
        public void U23_TimeFrame_FromUrlFormatAndReplace()
        {
            const string url = "http://localhost/r?fromTime=2020-01-01T10:00:00Z&x=1&toTime=2020-01-01T11:30:00.5Z";
            var tf = TimeFrame.FromUrl(url);
            Assert.Equal(F(10, 11.5).StartAt, tf.StartAt);
            Assert.Equal(DateTimeKind.Utc, tf.StartAt.Kind);
            // ToString drops the T and Z and prints fractional seconds only when present.
            Assert.Equal("2020-01-01 10:00:00-2020-01-01 11:30:00.5", tf.ToString());
            // Replacement rewrites both parameters in round-trip format with seven fractional
            // digits and leaves the other parameters in place.
            Assert.Equal("http://localhost/r?fromTime=2020-01-01T12:00:00.0000000Z&x=1&toTime=2020-01-01T13:00:00.0000000Z",
                TimeFrame.ReplaceTimeFrame(url, F(12, 13)));
        }

        [Fact]
        public void Parse_UtcTextAndFailures()
        {
            Assert.Equal(F(10, 11), TimeFrame.FromUtc("2020-01-01 10:00", "2020-01-01T11:00:00Z"));
            // A null bound makes TryParseUtc return false. NotSupportedException is thrown by
            // FromUtc on unparsable text, by FromUrl without the time parameters, and by the
            // constructor when the end precedes the start.
            Assert.False(TimeFrame.TryParseUtc(null, "2020-01-01", out _));
            Assert.Throws<NotSupportedException>(() => TimeFrame.FromUtc("2020-01-01", "later"));
            Assert.Throws<NotSupportedException>(() => TimeFrame.FromUrl("http://localhost/?from=1"));
            Assert.Throws<NotSupportedException>(() => new TimeFrame(H(2), H(1)));
        }

        [Fact]
        public void Construct_StartingEndingCenteredMultiplyMid()
        {
            Assert.Equal(F(10, 12), TimeFrame.Starting(H(10), TimeSpan.FromHours(2)));
            Assert.Equal(F(8, 10), TimeFrame.Ending(H(10), TimeSpan.FromHours(2)));
            // CenteredAt takes a half-width: one hour on each side of 12.
            Assert.Equal(F(11, 13), TimeFrame.CenteredAt(H(12), TimeSpan.FromHours(1)));
            // MultiplyMid scales around the midpoint: 0..10 has its middle at 5 and length 10,
            // halved to 5, giving 2.5..7.5.
            Assert.Equal(F(2.5, 7.5), F(0, 10).MultiplyMid(0.5));
            Assert.Equal("2000-01-01 12:00:00.5", new DateTime(2000, 1, 1, 12, 0, 0, 500).ToTotalString());
            // Ticks below a millisecond are not printed.
            Assert.Equal("2000-01-01 12:00:00", new DateTime(2000, 1, 1, 12, 0, 0).AddTicks(3).ToTotalString());
        }

        [Fact]
        public void IntersectUnionAndAll()
        {
            Assert.Equal(F(11, 12), F(10, 12) & F(11, 13));
            // Disjoint frames intersect to an empty frame at the later start.
            Assert.Equal(F(12, 12), F(10, 11).Intersect(F(12, 13)));
            Assert.Equal(F(10, 13), F(12, 13).Union(F(10, 11)));
            // UnionAll spans from the earliest start to the latest end, gaps included.
            Assert.Equal(F(1, 9), new[] { F(3, 4), F(1, 2), F(8, 9) }.UnionAll());
            Assert.Equal(F(3, 4), new[] { F(1, 5), F(3, 9), F(2, 4) }.IntersectAll());
            // An empty intersection reports IsEmpty, and an empty list gives TimeFrame.Empty for
            // both operations.
            Assert.True(new[] { F(1, 2), F(3, 4), F(0, 9) }.IntersectAll().IsEmpty());
            Assert.Equal(TimeFrame.Empty(), new TimeFrame[0].IntersectAll());
            Assert.Equal(TimeFrame.Empty(), new TimeFrame[0].UnionAll());
        }

        [Fact]
        public void Except_AllBranches()
        {
            var f = F(10, 20);
            // Removing a middle part would leave two pieces, so Except throws. A covering frame
            // leaves an empty frame at the start, a frame that only touches the end changes
            // nothing, and an overlap at either end trims that end.
            Assert.Throws<InvalidOperationException>(() => f.Except(F(12, 14)));
            Assert.Equal(F(10, 10), f.Except(F(5, 25)));
            Assert.Equal(f, f.Except(F(20, 25)));
            Assert.Equal(F(10, 15), f.Except(F(15, 20)));
            Assert.Equal(F(15, 20), f.Except(F(5, 15)));
        }

        [Fact]
        public void OverlapsContainsAndJoin()
        {
            // Frames that share only an end point do not overlap, because the end is excluded.
            Assert.False(F(1, 2).Overlaps(F(2, 3)));
            Assert.True(F(1, 3).Overlaps(F(2, 4)));
            Assert.True(F(1, 2).Contains(H(1)) && !F(1, 2).Contains(H(2)));
            Assert.True(F(1, 5).Contains(F(2, 5)));
            // JoinAdjacent merges overlapping or touching frames regardless of input order, so
            // 1..3, 3..10 and 2..5 become 1..10, while 11..12 stays separate.
            Assert.Equal(new[] { F(1, 10), F(11, 12) }, new[] { F(1, 3), F(3, 10), F(2, 5), F(11, 12) }.JoinAdjacent());
            Assert.Empty(new TimeFrame[0].JoinAdjacent());
        }

        [Fact]
        public void StampsFramesAndInvert()
        {
            Assert.Equal(new[] { H(1), H(2), H(3), H(4) }, new[] { F(1, 2), F(3, 4) }.TimeStamps());
            // Frames reads the stamps as start and end pairs: (1,2) and (2,3) join into 1..3, the
            // empty pair (4,4) is dropped, and (5,6) stays.
            Assert.Equal(new[] { F(1, 3), F(5, 6) }, new[] { H(1), H(2), H(2), H(3), H(4), H(4), H(5), H(6) }.Frames());
            // An odd number of stamps throws once the result is enumerated.
            Assert.Throws<InvalidOperationException>(() => new[] { H(1), H(2), H(3) }.Frames().ToList());
            var gaps = new[] { F(1, 2), F(3, 4) }.Invert().ToList();
            // Invert gives the gaps around the frames, bounded by DateTime.MinValue and
            // DateTime.MaxValue.
            Assert.Equal(new[] { DateTime.MinValue, H(2), H(4) }, gaps.Select(g => g.StartAt));
            Assert.Equal(new[] { H(1), H(3), DateTime.MaxValue }, gaps.Select(g => g.EndAt));
        }

        [Fact]
        public void IntervalAlignment_CeilExtendSplit()
        {
            var h = Interval.FromHours(1);
            // ExtendToInterval widens to the enclosing hour boundaries. CeilToInterval shrinks to
            // the boundaries inside, giving an empty frame at 11 when no whole hour fits.
            Assert.Equal(F(10, 12), F(10.25, 11.5).ExtendToInterval(h));
            Assert.Equal(F(11, 12), F(10.25, 11.5).CeilToInterval(h));
            Assert.Equal(F(11, 11), F(10.25, 10.5).CeilToInterval(h));
            // Split cuts at each hour boundary and keeps the partial ends; backward lists the same
            // pieces from the end.
            Assert.Equal(new[] { F(10.5, 11), F(11, 12), F(12, 12.5) }, F(10.5, 12.5).Split(h));
            Assert.Equal(new[] { F(12, 12.5), F(11, 12), F(10.5, 11) }, F(10.5, 12.5).Split(h, backward: true));
        }
    }
}
