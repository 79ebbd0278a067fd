/*
 * Tests Interval, a length with a unit. It parses from and formats to strings such as 5m,
 * serializes to one long, supports checked arithmetic, and divides a timeline into buckets. Floor,
 * Ceil, Truncate, Index and TimeStamp work on bucket boundaries counted from DefaultEpoch unless
 * another epoch is passed. BreakFrame cuts a TimeFrame into runs of whole buckets.
 */
using System;
using System.Linq;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U22_IntervalsTests
    {
        /// <summary>
        /// Fixed UTC instant at 12:07:30, between the 5-minute boundaries 12:05 and 12:10.
        /// </summary>
        static readonly DateTime T = new DateTime(2020, 3, 4, 12, 7, 30, DateTimeKind.Utc);

        [Fact]
        public void U22_Interval_ParseFormatAndBucket()
        {
            // Parsing finds the number and unit inside surrounding text.
            var five = Interval.FromString("every 5m please");
            Assert.Equal(Interval.FromMinutes(5), five);
            Assert.Equal("5m", five.ToString());
            Assert.Equal(new DateTime(2020, 3, 4, 12, 5, 0, DateTimeKind.Utc), five.Floor(T));
            Assert.Equal(new DateTime(2020, 3, 4, 12, 10, 0, DateTimeKind.Utc), five.Ceil(T));
            Assert.Equal(TimeSpan.FromMinutes(5), (TimeSpan)five);
        }

        [Fact]
        public void Parse_UnitsAndFailures()
        {
            Assert.Equal(Interval.FromMillis(5), Interval.FromString("5ms"));
            Assert.Equal(Interval.FromHours(2), Interval.FromString("2h"));
            Assert.Equal(Interval.FromDays(14), Interval.FromString("2w"));
            // A failed TryParse leaves the default Interval in its out value.
            Assert.False(Interval.TryParse("-x", out var none));
            Assert.Equal(new Interval(), none);
            // A count too large for a long makes TryParse fail rather than overflow.
            Assert.False(Interval.TryParse("99999999999999999999s", out _));
            Assert.Throws<ArgumentException>(() => Interval.FromString("soon"));
            // 15000 ticks is 1.5 ms, not a whole millisecond, so it is refused; 20000 ticks is
            // exactly 2 ms.
            Assert.Throws<ArgumentException>(() => Interval.FromTicks(15000));
            Assert.Equal(Interval.FromMillis(2), Interval.FromTimeSpan(TimeSpan.FromTicks(20000)));
        }

        [Fact]
        public void Format_ShortestUnit()
        {
            // Formatting picks the largest unit that divides the length exactly. For example,
            // 90000 ms is 90 s but not a whole number of minutes, and 72 h is 3 d.
            Assert.Equal("1w", Interval.FromDays(7).AsString());
            Assert.Equal("90s", Interval.FromMillis(90000).AsString());
            Assert.Equal("1500ms", Interval.FromMillis(1500).AsString());
            Assert.Equal("0ms", Interval.FromMillis(0).AsString());
            Assert.Equal("3d", Interval.FromHours(72).AsString());
        }

        [Fact]
        public void Serialize_RoundTripAndLimits()
        {
            var i = Interval.FromSeconds(5);
            // The low part carries 5000 for 5 s and bit 48 is set. A value with 2 in those high
            // bits is refused by Deserialize.
            Assert.Equal((1L << 48) | 5000, i.SerializeInt64());
            Assert.Equal(i, Interval.Deserialize(i.SerializeInt64()));
            // A zero length cannot be serialized, and a negative one throws.
            Assert.False(Interval.TrySerialize(Interval.FromMillis(0), out _));
            Assert.Throws<NotSupportedException>(() => Interval.FromMillis(-1).SerializeInt64());
            Assert.Throws<ArgumentException>(() => Interval.Deserialize((2L << 48) | 5));
        }

        [Fact]
        public void Arithmetic_AndComparison()
        {
            var h = Interval.FromHours(1);
            // Division must be exact: 60 min / 15 min = 4, while 60 min / 7 min leaves a remainder
            // and throws. Passing true accepts the inexact quotient, truncated to 8, and % returns
            // the 4-minute remainder as 240000 ms.
            Assert.Equal(4, h / Interval.FromMinutes(15));
            Assert.Throws<ArithmeticException>(() => h / Interval.FromMinutes(7));
            Assert.Equal(8, h.Divide(Interval.FromMinutes(7), true));
            Assert.Equal(240000, h % Interval.FromMinutes(7));
            // Adding or subtracting a plain number counts milliseconds: 1800000 ms is 30 minutes.
            Assert.Equal(Interval.FromMinutes(90), h + 1800000);
            Assert.Equal(Interval.FromMinutes(30), h.Subtract(1800000));
            Assert.Equal(Interval.FromHours(3), h * 3);
            // Multiplication is checked and throws on overflow.
            Assert.Throws<OverflowException>(() => h * long.MaxValue);
            Assert.True(Interval.FromMinutes(1) < Interval.FromSeconds(61));
            Assert.True(h >= Interval.FromMinutes(60) && h <= Interval.FromMinutes(60));
            // An interval with the Unknown unit cannot be divided.
            Assert.Throws<NotSupportedException>(() => new Interval(IntervalUnit.Unknown, 1).Divide(h, false));
        }

        [Fact]
        public void Buckets_IndexDiffTimeStamps()
        {
            var s = Interval.FromSeconds(1);
            var epoch = Interval.DefaultEpoch();
            // 2500 ms after the epoch falls in one-second bucket 2. 1500 ms before the epoch
            // truncates down to the bucket starting at -2 s, not toward the epoch.
            Assert.Equal(2, s.Index(epoch.AddMilliseconds(2500)));
            Assert.Equal(epoch.AddSeconds(-2), s.Truncate(epoch.AddMilliseconds(-1500)));
            // An instant already on a boundary ceils to itself.
            Assert.Equal(T, s.Ceil(T));
            var m5 = Interval.FromMinutes(5);
            // 12:07:30 lies in the 12:05 bucket and 14 minutes later, 12:21:30, lies in the 12:20
            // bucket, so the difference is 3.
            Assert.Equal(3, m5.Diff(T, T.AddMinutes(14)));
            Assert.Equal(12, m5.IndexCount(TimeSpan.FromHours(1)));
            // Bucket 3 of 5 minutes starts 15 minutes after the epoch, and its TimeFrame spans
            // that one bucket.
            Assert.Equal(epoch.AddMinutes(15), m5.TimeStamp(3));
            Assert.Equal(TimeFrame.Starting(epoch.AddMinutes(15), TimeSpan.FromMinutes(5)), m5.TimeFrame(3));
            // Ceil near DateTime.MaxValue clamps to MaxValue instead of overflowing.
            Assert.Equal(DateTime.MaxValue, Interval.FromDays(1).Ceil(DateTime.MaxValue.AddHours(-1)));
        }

        [Fact]
        public void Buckets_RoundDownBeforeTheEpoch()
        {
            var m = Interval.FromMinutes(1);
            var t = new DateTime(1999, 12, 31, 23, 59, 30, DateTimeKind.Utc);
            // Before the epoch, Floor still rounds toward earlier time, and Ceil goes to the next
            // minute, which is the epoch itself.
            Assert.Equal(t.AddSeconds(-30), m.Floor(t));
            Assert.Equal(Interval.DefaultEpoch(), m.Ceil(t));
            // An explicit epoch at 11:00 gives the same minute boundaries, so 10:38:12 floors to
            // 10:38.
            Assert.Equal(T.Date.AddHours(10).AddMinutes(38), m.Floor(T.Date.AddHours(10).AddMinutes(38).AddSeconds(12), T.Date.AddHours(11)));
            // IndexCount counts whole buckets only: 90 s holds one minute.
            Assert.Equal(1, m.IndexCount(TimeSpan.FromSeconds(90)));
        }

        [Fact]
        public void BreakFrame_PartsClippedToEnd()
        {
            var start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Ten hours in groups of 3 one-hour buckets gives parts of 3, 3 and 3 hours, then a
            // last part cut to 1 hour at the frame end.
            var parts = Interval.FromHours(1).BreakFrame(TimeFrame.Starting(start, TimeSpan.FromHours(10)), 3).ToList();
            Assert.Equal(new[] { 3.0, 3, 3, 1 }, parts.Select(p => p.Span().TotalHours));
            Assert.Equal(start.AddHours(10), parts.Last().EndAt);
            // A 2-hour frame with groups of 3 buckets is refused.
            Assert.Throws<ArgumentException>(() =>
                Interval.FromHours(1).BreakFrame(TimeFrame.Starting(start, TimeSpan.FromHours(2)), 3).ToList());
            // 00:30-03:15 holds 2 buckets counted from a 00:20 epoch (3 from the default one)
            var offset = TimeFrame.Starting(start.AddMinutes(30), TimeSpan.FromMinutes(165));
            Assert.Equal(2, Interval.FromHours(1).BreakFrame(offset, 1, start.AddMinutes(20)).Count());
        }
    }
}
