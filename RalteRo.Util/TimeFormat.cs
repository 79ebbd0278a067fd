/*
 * Formats a DateTime with fixed patterns; fractional seconds are added only when Millisecond is
 * nonzero, and the F specifiers drop trailing zeros, e.g. .250 becomes .25.
 */
using System;

namespace RalteRo.Util
{
    public static class TimeFormat
    {

        // Format indipendent from OS formatting
        const string NoMsFormat = @"yyyy-MM-dd HH:mm:ss";
        const string MsFormat = @"yyyy-MM-dd HH:mm:ss.FFFFFF";

        public static string ToTotalString(this DateTime t)
        {
            return t.ToString(t.Millisecond == 0 ? NoMsFormat : MsFormat);
        }
    }
}
