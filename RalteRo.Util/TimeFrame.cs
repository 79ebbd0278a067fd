/*
 * An immutable, serializable interval between two DateTime values that cannot start after it ends.
 * Factory methods build frames from a point and a duration, or span the whole DateTime range.
 * Intersection clamps a missing overlap to a zero-length frame. Parsing reads start and end
 * strings as UTC by appending a Z. A case-insensitive regex finds a fromTime/toTime pair in a URL
 * so a frame can be read from it or written back into it.
 */
namespace RalteRo.Util
{
    using System;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;

    [DataContract]
    public struct TimeFrame : IEquatable<TimeFrame>
    {
        [DataMember]
        public readonly DateTime StartAt;

        [DataMember]
        public readonly DateTime EndAt;

        public TimeFrame(DateTime startAt, DateTime endAt)
        {
            // Equal bounds are allowed and give a zero-length frame; only reversed bounds throw.
            if (startAt > endAt)
            {
                throw new NotSupportedException($"TimeFrame cannot capture negative intervals: {startAt} to {endAt}");
            }

            this.StartAt = startAt;
            this.EndAt = endAt;
        }

        public bool Equals(TimeFrame other)
        {
            // DateTime.Equals compares ticks and ignores Kind, so a UTC frame and a Local frame
            // with the same ticks are equal.
            return this.StartAt.Equals(other.StartAt) && this.EndAt.Equals(other.EndAt);
        }

        public override int GetHashCode()
        {
            // The multiplier keeps swapped bounds from hashing alike.
            return (this.StartAt.GetHashCode() * 397) ^ this.EndAt.GetHashCode();
        }

        public static bool operator ==(TimeFrame left, TimeFrame right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TimeFrame left, TimeFrame right)
        {
            return !left.Equals(right);
        }

        public static TimeFrame operator &(TimeFrame left, TimeFrame right)
        {
            return left.Intersect(right);
        }

        /// <summary>The intersection of two timeframes</summary>
        public TimeFrame Intersect(TimeFrame other)
        {
            // For 10:00–12:00 and 11:00–13:00 the result is 11:00–12:00. For the disjoint
            // 10:00–11:00 and 12:00–13:00, start is 12:00 and end 11:00, so the end is clamped to
            // 12:00 and the constructor does not throw.
            DateTime start = this.StartAt < other.StartAt ? other.StartAt : this.StartAt;
            DateTime end = this.EndAt < other.EndAt ? this.EndAt : other.EndAt;
            return new TimeFrame(start, end > start ? end : start);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is TimeFrame && this.Equals((TimeFrame)obj);
        }

        /// <summary>The timeframe in a neutral format - with full timezone</summary>
        public override string ToString()
        {
            return $"{TimeFormat.ToTotalString(this.StartAt)}-{TimeFormat.ToTotalString(this.EndAt)}";
        }

        public static TimeFrame All(DateTimeKind kind = DateTimeKind.Utc)
        {
            // Both bounds are rebuilt from raw ticks so they carry the requested Kind instead of
            // Unspecified.
            return new TimeFrame(new DateTime(DateTime.MinValue.Ticks, kind), new DateTime(DateTime.MaxValue.Ticks, kind));
        }

        public static TimeFrame Empty(DateTime at = default(DateTime), DateTimeKind kind = DateTimeKind.Utc)
        {
            // A caller passing DateTime.MinValue also lands here, because it equals the default.
            if (at == default(DateTime)) at = new DateTime(DateTime.MinValue.Ticks, kind);
            return new TimeFrame(at, at);
        }

        /// <summary>From some start, of some duration</summary>
        public static TimeFrame Starting(DateTime startsAt, TimeSpan duration)
        {
            // A negative duration puts the end before the start, and the constructor throws.
            return new TimeFrame(startsAt, startsAt + duration);
        }

        /// <summary>To some ending, of some duraction</summary>
        public static TimeFrame Ending(DateTime endingAt, TimeSpan duration)
        {
            return new TimeFrame(endingAt - duration, endingAt);
        }

        /// <summary>Of some timespan centered at some central point</summary>
        public static TimeFrame CenteredAt(DateTime center, TimeSpan duration)
        {
            // The duration is applied on each side, so the frame is twice as long; center 12:00
            // with one hour gives 11:00–13:00.
            return new TimeFrame(center - duration, center + duration);
        }

        private static string setTimeZoneZ(string s)
        {
            // Null passes through unchanged, and DateTime.TryParse then returns false.
            return s == null || s.EndsWith("Z") ? s : s + "Z";
        }

        public static bool TryParseUtc(string startAt, string endAt, out TimeFrame timeFrame)
        {
            if (!DateTime.TryParse(setTimeZoneZ(startAt), out DateTime start) || !DateTime.TryParse(setTimeZoneZ(endAt), out DateTime end))
            {
                timeFrame = default(TimeFrame);
                return false;
            }

            // TryParse turns a Z-suffixed string into local time, so ToUniversalTime brings it
            // back to UTC. A reversed pair throws here rather than returning false.
            timeFrame = new TimeFrame(start.ToUniversalTime(), end.ToUniversalTime());
            return true;
        }

        public static TimeFrame FromUtc(string startAt, string endAt)
        {
            if (!TimeFrame.TryParseUtc(startAt, endAt, out TimeFrame tf))
            {
                throw new NotSupportedException(string.Format("Unable to parse timeFrame from {0} and {1}", startAt, endAt));
            }
            return tf;
        }

        /// <summary>Identifies the pattern of fromTime=XXXChars ZChar toTime=XXXChars including any delimiter content, i.e. a&lt;amp%20;</summary>
        static Regex _urlTimeFrame = new Regex(@"fromTime=([0-9\-:\.T]+Z?)(.*)toTime=([0-9\-:\.T]+Z?)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool TryParseUrl(string url, out TimeFrame timeFrame)
        {
            // Group 1 holds the start, group 2 whatever lies between the two parameters, and group
            // 3 the end.
            var match = _urlTimeFrame.Match(url);
            if (!match.Success)
            {
                timeFrame = default(TimeFrame);
                return false;
            }

            return TryParseUtc(match.Groups[1].Value, match.Groups[3].Value, out timeFrame);
        }

        public static string ReplaceTimeFrame(string url, TimeFrame timeFrame)
        {
            // Every match is rewritten with the "o" round-trip format, and group 2 is copied back
            // so the delimiter between the parameters survives.
            return _urlTimeFrame.Replace(url, m => $"fromTime={timeFrame.StartAt:o}{m.Groups[2]}toTime={timeFrame.EndAt:o}");
        }

        public static TimeFrame FromUrl(string url)
        {
            if (!TimeFrame.TryParseUrl(url, out TimeFrame tf))
            {
                throw new NotSupportedException($"Cannot guess TimeFrame from {url}");
            }
            return tf;
        }
    }
}
