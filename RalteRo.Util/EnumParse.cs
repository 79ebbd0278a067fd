/*
 * Parses strings into enum values of T, with case-insensitive names unless honorCase is set. Parse
 * throws ArgumentException naming the value and type on failure, while TryParse returns null
 * instead.
 */
#region Using Directives

using System;

#endregion

namespace RalteRo.Util {
    public class EnumParse {
        public static T Parse<T>(string s, bool honorCase = false) where T : struct
        {
            T res;
            // Names match case-sensitively only when honorCase is set; numeric strings are accepted.
            if (Enum.TryParse(s, !honorCase, out res)) return res;
            throw new ArgumentException(string.Format("Value {0} is not in enum {1}", s, typeof(T)), "s");
        }
        public static T? TryParse<T>(string s, bool honorCase = false) where T : struct
        {
            T res;
            // A null or unmatched string gives null, so a null result always means the parse
            // failed.
            if (Enum.TryParse(s, !honorCase, out res)) return res;
            return null;
        }
    }
}
