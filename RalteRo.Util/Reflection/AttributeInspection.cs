/*
 * Collects attributes of type T from every method on the caller's call stack and from each
 * method's declaring type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace RalteRo.Util.Reflection
{
    public static class AttributeInspection
    {
        public static IEnumerable<T> GetCurrentAttributes<T>(Boolean inherit = true)
            where T : Attribute
        {
            // Skipping one frame leaves out this method itself; frames are captured now, but
            // attribute lookup is deferred until enumeration, innermost caller first.
            var frames = new StackTrace(1, false).GetFrames();
            if (frames == null)
                return Enumerable.Empty<T>();

            return frames.Where(x => x != null).Select(x => x.GetMethod())
                .SelectMany(m => m.GetCustomAttributes<T>().Concat(m.DeclaringType == null ? Enumerable.Empty<T>() : m.DeclaringType.GetCustomAttributes<T>(inherit)));
        }
    }
}
