/*
 * Typed readers over a NameValueCollection such as appSettings. Each returns the default only when
 * the key is absent (the indexer gives null). A value that is present but does not parse,
 * including an empty string, throws ArgumentException naming the key and value.
 */
using System;

namespace RalteRo.Util
{
    public static class ConfigurationManagerExtensions
    {
        public static TimeSpan TimeSpan(this System.Collections.Specialized.NameValueCollection appSettings, string name, TimeSpan defaultTo)
        {
            var value = appSettings[name];
            if (value == null) return defaultTo;
            Interval interval;
            // Interval.TryParse gets the first try. A value that it rejects but that parses as a
            // double is taken as seconds, so "1.5" can mean 1.5 seconds.
            if (Interval.TryParse(value, out interval))
                return interval.AsTimeSpan();
            double seconds;
            // double.TryParse without a culture argument uses the current culture, so the accepted
            // decimal separator depends on the machine settings.
            if (double.TryParse(value, out seconds))
                return System.TimeSpan.FromSeconds(seconds);
            throw new ArgumentException(String.Format("Cannot parse configuration key {0}={1} as TimeSpan", name, value), "name");
        }
        public static int Int(this System.Collections.Specialized.NameValueCollection appSettings, string name, int defaultTo)
        {
            var value = appSettings[name];
            if (value == null) return defaultTo;
            int i;
            if (Int32.TryParse(value, out i))
                return i;
            throw new ArgumentException(String.Format("Cannot parse configuration key {0}={1} as Int", name, value), "name");
        }
        public static long Long(this System.Collections.Specialized.NameValueCollection appSettings, string name, long defaultTo)
        {
            var value = appSettings[name];
            if (value == null) return defaultTo;
            long i;
            if (Int64.TryParse(value, out i))
                return i;
            throw new ArgumentException(String.Format("Cannot parse configuration key {0}={1} as Long", name, value), "name");
        }
        public static bool Bool(this System.Collections.Specialized.NameValueCollection appSettings, string name, bool defaultTo)
        {
            var value = appSettings[name];
            if (value == null) return defaultTo;
            bool i;
            // Boolean.TryParse accepts "true" and "false" in any case, with surrounding white
            // space, but not "1" or "0".
            if (Boolean.TryParse(value, out i))
                return i;
            throw new ArgumentException(String.Format("Cannot parse configuration key {0}={1} as Bool", name, value), "name");
        }
        public static double Double(this System.Collections.Specialized.NameValueCollection appSettings, string name, double defaultTo)
        {
            var value = appSettings[name];
            if (value == null) return defaultTo;
            double d;
            if (double.TryParse(value, out d))
                return d;
            throw new ArgumentException(String.Format("Cannot parse configuration key {0}={1} as Double", name, value), "name");
        }
    }
}
