/*
 * Represents a length of time as a count of some unit and handles parsing it from strings like
 * "15m", formatting it back, arithmetic, comparison and packing it into a single long. All factory
 * methods end in milliseconds, and most arithmetic, division and serialization only accept that
 * unit; other units are handled by converting through TimeSpan. TimeStamp and TimeFrame use an
 * interval as a fixed grid step, so an index picks the n-th slot after an epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RalteRo.Util
{
    public struct Interval : IComparable<Interval>, IEquatable<Interval>
    {
        public const long TicksPerMs = TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// Count is read in terms of Unit; both fields are public and mutable, so a default value
        /// has whatever unit the enum's zero value is.
        /// </summary>
        public IntervalUnit Unit;
        public long Count;

        public Interval(IntervalUnit unit, long count)
        {
            Unit = unit;
            Count = count;
        }

        public static Interval FromMillis(long milliseconds)
        {
            return new Interval(IntervalUnit.Milliseconds, milliseconds);
        }

        public static Interval FromSeconds(long seconds)
        {
            // The checked multiply throws OverflowException instead of wrapping. For example,
            // FromHours(2) goes through FromMinutes(120) and FromSeconds(7200) and ends as
            // 7,200,000 ms.
            return FromMillis(checked(seconds * 1000));
        }

        public static Interval FromMinutes(long minutes)
        {
            return FromSeconds(checked(minutes * 60));
        }

        public static Interval FromHours(long hours)
        {
            return FromMinutes(checked(hours * 60));
        }

        public static Interval FromTicks(long ticks)
        {
            // A millisecond is 10,000 ticks, so 20,000 ticks gives 2 ms, while 15,000 ticks would
            // lose half a millisecond and is rejected.
            if (ticks % TicksPerMs == 0)
            {
                return FromMillis(ticks / TicksPerMs);
            }
            throw new ArgumentException("Cannot convert ticks to ms without loss", "ticks");
        }

        public static Interval FromTimeSpan(TimeSpan span)
        {
            var ticks = span.Ticks;
            if (ticks % TicksPerMs == 0)
            {
                return FromMillis(ticks / TicksPerMs);
            }
            throw new ArgumentException(string.Format("Cannot convert span: {0} to ms without loss", span), "span");
        }

        public static Interval FromDays(long days)
        {
            // Days become minutes here, so 1 day is 1440 minutes and then 86,400,000 ms.
            return FromMinutes(checked(24 * 60 * days));
        }

        /// <summary>
        /// Maps each unit suffix accepted by TryParse to the factory that turns the parsed number
        /// into milliseconds; the regex below is built from these keys.
        /// </summary>
        public static IDictionary<string, Func<long, Interval>> IntervalStringParsers = new Dictionary<string, Func<long, Interval>>
            {
                {"ms", FromMillis}, {"s", FromSeconds}, {"m", FromMinutes}, {"h", x => FromMinutes(x*60)}, {"d", FromDays}, {"w", x => FromDays(x*7)}
            };

        /// <summary>
        /// The pattern is one or more digits followed by one of the keys joined as alternatives. It
        /// is not anchored, so the first such run anywhere in the input is used, and a leading sign
        /// is never captured.
        /// </summary>
        public static Regex IntervalParseRegex = new Regex(string.Format("([0-9]+)({0})", string.Join("|", IntervalStringParsers.Keys)), RegexOptions.Compiled);

        public static bool TryParse(string interval, out Interval parsed)
        {
            // On every failure path the out value is left as the default interval.
            parsed = new Interval();

            var match = IntervalParseRegex.Match(interval);
            if (!match.Success)
            {
                return false;
            }

            var unit = match.Groups[2].ToString();

            long value;
            Func<long, Interval> creator;
            // long.TryParse rejects a digit run too large for a long, so such input returns false
            // instead of throwing.
            if (!IntervalStringParsers.TryGetValue(unit, out creator) || !long.TryParse(match.Groups[1].ToString(), out value))
            {
                return false;
            }

            parsed = creator(value);
            return true;
        }

        public static Interval FromString(string interval)
        {
            Interval parsed;
            if (!TryParse(interval, out parsed))
            {
                throw new ArgumentException(string.Format("Invalid interval specification: {0}", interval), "interval");
            }

            return parsed;
        }

        public override bool Equals(object obj)
        {
            return obj is Interval && Equals((Interval)obj);
        }

        public override string ToString()
        {
            return AsString();
        }

        public string AsString()
        {
            // Picks the largest unit that divides Count exactly. For example, 7,200,000 ms gives
            // "2h", while 90,000 ms is not a whole number of minutes and gives "90s".
            switch (Unit)
            {
                case IntervalUnit.Unknown:
                    // Unknown-unit intervals are shown as TimeSpan text; any unit other than
                    // Unknown and Milliseconds falls through to NotSupportedException.
                    return IntervalExtensions.AsTimeSpan(this).ToString();

                case IntervalUnit.Milliseconds:
                    if (Count == 0)
                    {
                        return string.Format("0ms");
                    }
                    if (Count % 604800000L == 0)
                    {
                        return string.Format("{0}w", Count / 604800000L);
                    }
                    if (Count % 86400000L == 0)
                    {
                        return string.Format("{0}d", Count / 86400000L);
                    }
                    if (Count % 3600000L == 0)
                    {
                        return string.Format("{0}h", Count / 3600000L);
                    }
                    if (Count % 60000L == 0)
                    {
                        return string.Format("{0}m", Count / 60000L);
                    }
                    if (Count % 1000L == 0)
                    {
                        return string.Format("{0}s", Count / 1000L);
                    }

                    return string.Format("{0}ms", Count);
            }

            throw new NotSupportedException();
        }

        public override int GetHashCode()
        {
            // Hashing goes through the TimeSpan so that values which Equals treats as equal across
            // different units also hash alike.
            return IntervalExtensions.AsTimeSpan(this).GetHashCode();
        }

        public static implicit operator TimeSpan(Interval interval)
        {
            return IntervalExtensions.AsTimeSpan(interval);
        }

        public static bool operator !=(Interval interval1, Interval interval2)
        {
            return !(interval1 == interval2);
        }

        public static bool operator ==(Interval interval1, Interval interval2)
        {
            // Unlike Equals, this needs the same Unit and Count, so two intervals of equal length
            // in different units are not == here.
            return interval1.Unit == interval2.Unit && interval1.Count == interval2.Count;
        }

        public static Interval operator -(Interval interval, long amount)
        {
            // The amount is taken in the interval's own unit, so FromSeconds(1) - 5 is 995 ms.
            return new Interval(interval.Unit, checked(interval.Count - amount));
        }

        public Interval Subtract(long amount)
        {
            return this - amount;
        }

        public static Interval operator +(Interval interval, long times)
        {
            return new Interval(interval.Unit, checked(interval.Count + times));
        }

        public Interval Add(long amount)
        {
            return this + amount;
        }

        public static bool operator <(Interval interval1, Interval interval2)
        {
            return interval1.CompareTo(interval2) < 0;
        }

        public static bool operator >(Interval interval1, Interval interval2)
        {
            return interval1.CompareTo(interval2) > 0;
        }

        public static bool operator <=(Interval interval1, Interval interval2)
        {
            return interval1.CompareTo(interval2) <= 0;
        }

        public static bool operator >=(Interval interval1, Interval interval2)
        {
            return interval1.CompareTo(interval2) >= 0;
        }

        public static Interval operator *(Interval interval, long amount)
        {
            return interval.Multiply(amount);
        }

        public static long operator /(Interval dividend, Interval divisor)
        {
            // Truncation is not allowed, so 5s / 2s throws ArithmeticException, while 5s % 2s
            // returns 1000.
            return dividend.Divide(divisor, false);
        }

        public static long operator %(Interval dividend, Interval divisor)
        {
            return dividend.Modulo(divisor);
        }

        public Interval Multiply(long amount)
        {
            return new Interval(Unit, checked(Count * amount));
        }

        /// <summary>
        /// Compute the number of intervals contains by this interval
        /// </summary>
        /// <param name="divisor">The interval size to divide by</param>
        /// <param name="allowTruncation">If it is allowed to truncate when doing the division. If true, any fractional part will not result in a runtime error being thrown.</param>
        /// <returns></returns>
        /// <exception cref="ArithmeticException">In case truncation is not allowed AND the divisor <paramref name="divisor"/> does not divide this interval.</exception>
        public long Divide(Interval divisor, bool allowTruncation = false)
        {
            long remainder;
            var result = Divide(divisor, out remainder);
            if (!allowTruncation && remainder != 0)
            {
                throw new ArithmeticException("Truncation not allowed in interval division");
            }

            return result;
        }

        public long Divide(Interval divisor, out long remainder)
        {
            // Only millisecond-by-millisecond division is handled; a zero divisor Count makes the
            // long division throw DivideByZeroException.
            if (Unit == IntervalUnit.Milliseconds && divisor.Unit == IntervalUnit.Milliseconds)
            {
                remainder = Count % divisor.Count;
                return Count / divisor.Count;
            }
            throw new NotSupportedException();
        }

        public long Modulo(Interval divisor)
        {
            long remainder;
            Divide(divisor, out remainder);
            return remainder;
        }

        public int CompareTo(Interval other)
        {
            // Counts are compared directly only when both units match; otherwise the two TimeSpans
            // are compared.
            return other.Unit != Unit ? IntervalExtensions.AsTimeSpan(this).CompareTo(IntervalExtensions.AsTimeSpan(other)) : Count.CompareTo(other.Count);
        }

        public bool Equals(Interval other)
        {
            // Falls back to comparing TimeSpans when units differ, so equality here is by length
            // of time.
            return other.Unit == Unit ? other.Count == Count : IntervalExtensions.AsTimeSpan(other) == IntervalExtensions.AsTimeSpan(this);
        }

        public static bool TryDeserialize(long encoded, out Interval interval)
        {
            // The top 16 bits hold the unit and the low 48 bits hold the count, mirroring
            // TrySerialize.
            var unit = (encoded >> 48) & 0xFFFF;

            if (unit == (int)IntervalUnit.Milliseconds)
            {
                // Masking keeps only the low 48 bits as the millisecond count.
                interval = FromMillis(encoded & 0xFFFF_FFFF_FFFF);
            }
            else
            {
                interval = new Interval();
                return false;
            }

            return true;
        }

        public static Interval Deserialize(long encoded)
        {
            Interval interval;
            if (!TryDeserialize(encoded, out interval))
            {
                throw new ArgumentException(string.Format("Unsupported encoded interval: {0}", encoded), "encoded");
            }

            return interval;
        }

        public static bool TrySerialize(Interval interval, out long encoded)
        {
            // Zero and negative counts are rejected, as are counts that do not fit under the
            // 48-bit mask, so every encoded value round-trips through TryDeserialize.
            if (interval.Count > 0 && interval.Unit == IntervalUnit.Milliseconds && interval.Count < 0xFFFF_FFFF_FFFFL)
            {
                // The unit goes into bits 48 to 63, and the count, already known to be below 2^48,
                // fills the lower bits without overlap.
                encoded = ((long)(ushort)interval.Unit << 48) | interval.Count;
                return true;
            }
            encoded = 0;
            return false;
        }

        public long SerializeInt64()
        {
            long serialized;
            if (!TrySerialize(this, out serialized))
            {
                throw new NotSupportedException(string.Format("Unsupported encoding of interval: {0}", this));
            }
            return serialized;
        }

        public static DateTime DefaultEpoch(DateTimeKind kind = DateTimeKind.Utc)
        {
            // A fixed epoch used whenever TimeStamp is given no epoch; its kind defaults to UTC.
            return new DateTime(2000, 1, 1, 0, 0, 0, kind);
        }

        public DateTime TimeStamp(long index, DateTime epoch = new DateTime())
        {
            // default(DateTime) marks "no epoch given", so passing DateTime.MinValue explicitly
            // also falls back to DefaultEpoch in UTC.
            if (epoch == new DateTime())
            {
                epoch = DefaultEpoch();
            }
            if (Unit == IntervalUnit.Milliseconds)
            {
                // Slot index n starts at epoch + n * Count ms. For example, a 15m interval at
                // index 4 is 60 minutes after the epoch. The checked product throws
                // OverflowException on overflow.
                return epoch.AddTicks(checked(Count * index * TicksPerMs));
            }
            throw new NotSupportedException();
        }

        public TimeFrame TimeFrame(long index, DateTime epoch = new DateTime())
        {
            var begin = TimeStamp(index, epoch);
            // The frame ends one interval after its start, using the implicit TimeSpan conversion,
            // so consecutive indexes give adjacent frames.
            return new TimeFrame(begin, begin + this);
        }
    }
}
